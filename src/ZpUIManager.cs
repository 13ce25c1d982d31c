/*
 * Drives the screen flow of three panels, start, in-game and game over, and forwards button clicks
 * to ZpGameManager.Instance. Start runs InitializeUI, which fills fixed texts and shows the start
 * panel. It then runs BindButtonEvents, then OptimizeForMobile, which finds the parent Canvas and
 * attaches a ZpButtonTouchEffect to each of the three buttons. The public panel, level, time and
 * error methods share one StringBuilder and one error message coroutine held on this component.
 * OnDestroy calls CleanupUIManager, which stops coroutines and removes the code-added listeners
 * from the three buttons.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 找朋友游戏UI管理器 - Optimized版本
/// 负责管理用户界面、按钮事件、反馈显示等功能
/// </summary>
public class ZpUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    
    [Header("开始面板UI")]
    public Button startButton;
    public Text titleText;
    
    [Header("游戏面板UI")]
    public Text levelText;           // 显示关卡
    public Text timeText;            // 显示时间
    public GameObject errorMessagePanel;
    public Text errorText;           // 显示"答错了！"

    [Header("结束面板UI")]
    public Text finalScoreText;      // 显示"通过了n关"
    public Button restartButton;     // 重新开始按钮
    public Button quitButton;        // 退出游戏按钮
    
    [Header("错误提示设置")]
    public float errorMessageDuration = 1.0f; // "答错了！"显示时间
    
    [Header("移动端UI设置")]
    public float touchButtonScale = 1.1f; // 触摸按钮缩放倍数
    public float touchAnimationDuration = 0.1f; // 触摸动画持续时间
    
    // 移动端适配相关
    private RectTransform canvasRectTransform;
    private Canvas canvas;
    
    // 性能优化：缓存字符串构建
    private System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder();
    
    // 错误提示协程引用
    private Coroutine errorMessageCoroutine;

    void Start()
    {
        InitializeUI();
        BindButtonEvents();
        OptimizeForMobile();
    }
    
    /// <summary>
    /// 为移动端优化UI设置
    /// </summary>
    void OptimizeForMobile()
    {
        // Searches this object and its parents for a Canvas; if none is found, canvasRectTransform
        // stays null.
        canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvasRectTransform = canvas.GetComponent<RectTransform>();
        }
        
        // 添加移动端触摸效果
        AddMobileTouchEffects();
    }
    
    /// <summary>
    /// 添加移动端触摸效果
    /// </summary>
    private void AddMobileTouchEffects()
    {
        // 为所有按钮添加触摸反馈效果
        Button[] allButtons = {startButton, restartButton, quitButton};
        
        // Only these three buttons get the effect; other buttons in the panels are left unchanged.
        foreach (Button button in allButtons)
        {
            if (button != null)
            {
                AddButtonTouchEffect(button);
            }
        }
    }
    
    /// <summary>
    /// 为按钮添加触摸效果
    /// </summary>
    /// <param name="button">目标按钮</param>
    private void AddButtonTouchEffect(Button button)
    {
        if (button == null) return;
        
        // 添加触摸效果组件
         ZpButtonTouchEffect touchEffect = button.GetComponent<ZpButtonTouchEffect>();
         if (touchEffect == null)
         {
             touchEffect = button.gameObject.AddComponent<ZpButtonTouchEffect>();
         }
        
        // 配置触摸效果参数
        touchEffect.scaleMultiplier = touchButtonScale;
        touchEffect.animationDuration = touchAnimationDuration;
    }

    /// <summary>
    /// 初始化UI状态
    /// </summary>
    void InitializeUI()
    {
        // 设置标题
        if (titleText != null)
            titleText.text = "找朋友";
            
        // 设置错误提示文本
        if (errorText != null)
            errorText.text = "答错了！请重新选择";
            
        // 初始化错误提示面板为隐藏状态
        if (errorMessagePanel != null)
            errorMessagePanel.SetActive(false);
            
        // 默认显示开始面板
        ShowStartPanel();
    }
    
    /// <summary>
    /// 绑定按钮事件
    /// </summary>
    void BindButtonEvents()
    {
        if (startButton != null)
            startButton.onClick.AddListener(() => {
                // Each listener checks Instance at click time, so a click made while no
                // ZpGameManager instance exists does nothing.
                PlayButtonClickSound();
                if (ZpGameManager.Instance != null)
                    ZpGameManager.Instance.StartGame();
            });
            
        if (restartButton != null)
            restartButton.onClick.AddListener(() => {
                PlayButtonClickSound();
                if (ZpGameManager.Instance != null)
                    ZpGameManager.Instance.RestartGame();
            });
            
        if (quitButton != null)
            quitButton.onClick.AddListener(() => {
                PlayButtonClickSound();
                if (ZpGameManager.Instance != null)
                    ZpGameManager.Instance.QuitGame();
            });
    }
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
        
        // 隐藏错误提示
        if (errorMessagePanel != null)
            errorMessagePanel.SetActive(false);
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
        
        // 隐藏错误提示
        if (errorMessagePanel != null)
            errorMessagePanel.SetActive(false);
    }
    
    /// <summary>
    /// 显示游戏结束面板
    /// </summary>
    /// <param name="finalLevel">最终关卡</param>
    public void ShowGameOverPanel(int finalLevel)
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, true);
        
        // 性能优化：使用StringBuilder构建文本
        if (finalScoreText != null)
        {
            stringBuilder.Clear();
            // Example: a finalLevel of 3 produces "通过了 3 关".
            stringBuilder.Append("通过了 ").Append(finalLevel).Append(" 关");
            finalScoreText.text = stringBuilder.ToString();
        }
        
        // 确保错误提示被隐藏
        if (errorMessagePanel != null)
            errorMessagePanel.SetActive(false);
    }
    
    /// <summary>
    /// 更新关卡显示
    /// </summary>
    /// <param name="level">当前关卡</param>
    public void UpdateLevelText(int level)
    {
        if (levelText != null)
        {
            // 性能优化：使用StringBuilder构建文本
            stringBuilder.Clear();
            // Example: level 5 produces "第 5 关".
            stringBuilder.Append("第 ").Append(level).Append(" 关");
            levelText.text = stringBuilder.ToString();
        }
    }

    /// <summary>
    /// 更新时间显示
    /// </summary>
    /// <param name="remainingTime">剩余时间</param>
    public void UpdateTimeText(float remainingTime)
    {
        if (timeText != null)
        {
            // Example: 75.6 seconds gives 1 minute and 15 seconds, shown as "01:15"; 600 gives
            // "10:00".
            int minutes = Mathf.FloorToInt(remainingTime / 60f);
            int seconds = Mathf.FloorToInt(remainingTime % 60f);
            // 性能优化：使用StringBuilder构建文本
            stringBuilder.Clear();
            stringBuilder.Append(minutes.ToString("00")).Append(":").Append(seconds.ToString("00"));
            timeText.text = stringBuilder.ToString();
            
            // 时间紧急时改变颜色
            if (remainingTime <= 10f)
            {
                timeText.color = Color.red;
            }
            else
            {
                timeText.color = Color.white;
            }
        }
    }
    
    /// <summary>
    /// 显示错误提示
    /// </summary>
    public void ShowErrorMessage()
    {
        if (errorMessagePanel != null)
        {
            // 停止之前的错误提示协程
            if (errorMessageCoroutine != null)
            {
                // Restarting on each call keeps the message up for errorMessageDuration after the
                // latest error; a second error 0.5 s into a 1 s display keeps it visible until 1 s
                // after that second call.
                StopCoroutine(errorMessageCoroutine);
            }
            
            // 开始新的错误提示协程
            errorMessageCoroutine = StartCoroutine(ShowErrorMessageCoroutine());
        }
    }
    
    /// <summary>
    /// 显示错误提示协程
    /// </summary>
    private System.Collections.IEnumerator ShowErrorMessageCoroutine()
    {
        errorMessagePanel.SetActive(true);
        
        // 等待指定时间后隐藏
        yield return new WaitForSeconds(errorMessageDuration);
        
        errorMessagePanel.SetActive(false);
        
        // 清理协程引用
        errorMessageCoroutine = null;
    }
    
    /// <summary>
    /// 设置面板激活状态
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // SetActive is skipped when the panel is already in the requested state, and unassigned
        // panels are ignored.
        if (panel != null && panel.activeSelf != active)
            panel.SetActive(active);
    }
    
    /// <summary>
    /// 设置按钮可交互状态
    /// </summary>
    private void SetButtonInteractable(Button button, bool interactable)
    {
        if (button != null)
            button.interactable = interactable;
    }
    
    /// <summary>
    /// 播放按钮点击音效
    /// </summary>
    public void PlayButtonClickSound()
    {
    }
    
    /// <summary>
    /// 播放错误提示音效
    /// </summary>
    public void PlayErrorSound()
    {
    }
    
    /// <summary>
    /// 播放成功提示音效
    /// </summary>
    public void PlaySuccessSound()
    {
    }
    
    /// <summary>
    /// 清理UI管理器资源
    /// </summary>
    public void CleanupUIManager()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 停止错误提示协程
        if (errorMessageCoroutine != null)
        {
            // StopAllCoroutines has already ended the error coroutine, so this branch mainly
            // clears the stored reference.
            StopCoroutine(errorMessageCoroutine);
            errorMessageCoroutine = null;
        }
        
        // 清除按钮事件监听
        if (startButton != null)
            startButton.onClick.RemoveAllListeners();
        
        if (restartButton != null)
            restartButton.onClick.RemoveAllListeners();
            
        if (quitButton != null)
            quitButton.onClick.RemoveAllListeners();
        
        // 使用StringBuilder清理
        if (stringBuilder != null)
            stringBuilder.Clear();
            
        Debug.Log("UIManager已清理完成");
    }
    
    /// <summary>
    /// 对象销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        CleanupUIManager();
    }
}
