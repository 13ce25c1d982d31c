/*
 * Binds one play-history entry to a list row. The row shows the entry's name and play time,
 * highlights itself when played, and forwards play and delete clicks. Awake fills in unassigned UI
 * references by child name, hooks up both buttons and finds the scene's BfSelectPanel, and the
 * clicks do nothing until Initialize supplies a VideoHistory. Play passes the entry's videoPath to
 * the select panel; delete removes that path through the BfHistoryManager singleton and asks the
 * select panel to refresh the list.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 历史记录列表项脚本 - 用于显示单个历史记录项
/// 挂载到历史记录列表的每个Item Prefab上
/// </summary>
public class BfHistoryItem : MonoBehaviour
{
    [Header("UI组件引用")]
    [SerializeField] private Text videoNameText;        // 视频名文本框
    /// <summary>
    /// Shows historyData.playTime exactly as stored, with no formatting.
    /// </summary>
    [SerializeField] private Text playTimeText;         // 播放次数文本框
    [SerializeField] private Button playButton;         // 播放按钮
    
    [SerializeField] private Button deleteButton;       // 删除按钮
    [SerializeField] private Image backgroundImage;     // 背景图片组件
    
    [Header("颜色设置")]
    [SerializeField] private Color normalColor = Color.white;    // 正常状态颜色
    [SerializeField] private Color selectedColor = Color.yellow; // 选中状态颜色
    
    /// <summary>
    /// Null until Initialize runs. Both click handlers and UpdateDisplay do nothing while it is
    /// null.
    /// </summary>
    private BfHistoryManager.VideoHistory historyData;  // 绑定的历史数据
    private BfSelectPanel selectPanel;                  // 选择面板引用
    
    #region Unity生命周期方法
    
    private void Awake()
    {
        // 自动获取组件引用（如果未手动赋值）
        if (videoNameText == null)
        {
            // Transform.Find with a bare name searches direct children only, so these elements
            // must sit right under the row's root.
            videoNameText = transform.Find("VideoNameText")?.GetComponent<Text>();
        }
        
        if (playTimeText == null)
        {
            playTimeText = transform.Find("PlayTimeText")?.GetComponent<Text>();
        }
        
        if (playButton == null)
        {
            playButton = transform.Find("PlayButton")?.GetComponent<Button>();
        }
        
        
        if (deleteButton == null)
        {
            deleteButton = transform.Find("DeleteButton")?.GetComponent<Button>();
        }
        
        if (backgroundImage == null)
        {
            // The background is this object's own Image, not a child's.
            backgroundImage = GetComponent<Image>();
        }
        
        // 添加按钮点击事件
        if (playButton != null)
        {
            // Listeners are added once here, and OnDestroy removes every listener on both buttons.
            playButton.onClick.AddListener(OnPlayButtonClick);
        }
        
        
        if (deleteButton != null)
        {
            deleteButton.onClick.AddListener(OnDeleteButtonClick);
        }
        
        // 获取选择面板引用
        selectPanel = FindObjectOfType<BfSelectPanel>();
    }
    
    #endregion
    
    #region 初始化方法
    
    /// <summary>
    /// 初始化历史记录项
    /// </summary>
    public void Initialize(BfHistoryManager.VideoHistory history)
    {
        // Initializing again with new data also clears the highlight, because UpdateDisplay
        // restores the normal color.
        historyData = history;
        UpdateDisplay();
    }
    
    /// <summary>
    /// 更新显示内容
    /// </summary>
    private void UpdateDisplay()
    {
        if (historyData == null) return;
        
        // 更新视频名显示
        if (videoNameText != null)
        {
            string displayName = historyData.videoName;
            // Names longer than 25 characters are cut to 22 plus "...", so the label is at most 25
            // long. For example, a 30-character name shows its first 22 characters.
            if (displayName.Length > 25)
            {
                displayName = displayName.Substring(0, 22) + "...";
            }
            videoNameText.text = displayName;
        }
        
        // 更新播放次数显示
        if (playTimeText != null)
        {
            playTimeText.text = historyData.playTime;
        }
        
        // 重置背景颜色
        ResetToNormalColor();
    }
    
    #endregion
    
    #region 按钮事件处理
    
    /// <summary>
    /// 播放按钮点击处理
    /// </summary>
    private void OnPlayButtonClick()
    {
        // Needs both bound data and a select panel. This row is highlighted before playback
        // starts, and other rows' colors are not changed here.
        if (historyData != null && selectPanel != null)
        {
            // 设置当前项为选中状态
            SetSelectedColor();
            
            // 播放历史视频
            selectPanel.PlayHistoryVideo(historyData.videoPath);
            
            Debug.Log($"点击播放历史视频: {historyData.videoName}");
        }
    }
    
    
    /// <summary>
    /// 删除按钮点击处理
    /// </summary>
    private void OnDeleteButtonClick()
    {
        if (historyData != null)
        {
            // 从历史记录中删除
            if (BfHistoryManager.Instance != null)
            {
                // The entry is identified by its videoPath.
                BfHistoryManager.Instance.RemoveHistory(historyData.videoPath);
            }
            
            // 刷新列表显示
            if (selectPanel != null)
            {
                // The list is refreshed even if no history manager exists.
                selectPanel.RefreshHistoryList();
            }
            
            Debug.Log($"删除历史记录: {historyData.videoName}");
        }
    }
    
    #endregion
    
    #region 颜色管理方法
    
    /// <summary>
    /// 设置为选中颜色
    /// </summary>
    public void SetSelectedColor()
    {
        if (backgroundImage != null)
        {
            backgroundImage.color = selectedColor;
        }
    }
    
    /// <summary>
    /// 恢复正常颜色
    /// </summary>
    public void ResetToNormalColor()
    {
        if (backgroundImage != null)
        {
            backgroundImage.color = normalColor;
        }
    }
    
    #endregion
    
    #region 数据访问方法
    
    /// <summary>
    /// 获取绑定的历史数据
    /// </summary>
    public BfHistoryManager.VideoHistory GetHistoryData()
    {
        return historyData;
    }
    
    #endregion
    
    #region 清理方法
    
    void OnDestroy()
    {
        // 清理按钮事件监听
        if (playButton != null)
        {
            // RemoveAllListeners also drops any listeners other code added to these buttons.
            playButton.onClick.RemoveAllListeners();
        }
        
        if (deleteButton != null)
        {
            deleteButton.onClick.RemoveAllListeners();
        }
    }
    
    #endregion
}
