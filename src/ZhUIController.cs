/*
 * Drives the panel-based interface by resolving its three panels, start button and timer texts,
 * then switching which panel is visible and writing remaining seconds into the game or rest text.
 * References come from serialized fields or, failing that, from searches of the scene and this
 * object's children. The lookups run twice, in Awake and again one frame after Start, and each
 * pass fills only fields that are still null, so Inspector assignments are kept. ZhTimerSystem
 * pushes values through UpdateGameTimer and UpdateRestTimer. Clicks on the start button go to
 * ZhGameManager.StartGame, and teardown clears listeners, pending invokes and texts.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// UI控制器 - 负责游戏界面的显示和交互
/// </summary>
public class ZhUIController : MonoBehaviour
{
    [Header("面板引用")]
    [SerializeField] private GameObject startPanel;     // 开始面板
    [SerializeField] private GameObject gamePanel;      // 游戏面板  
    [SerializeField] private GameObject restPanel;      // 休息面板
    
    [Header("开始面板UI")]
    [SerializeField] private Button startButton;        // 开始按钮
    
    [Header("游戏面板UI")]
    [SerializeField] private TextMeshProUGUI gameTimerText;  // 游戏计时器文本

    [Header("休息面板UI")]
    [SerializeField] private TextMeshProUGUI restTimerText;  // 休息计时器文本
    [SerializeField] private TextMeshProUGUI restTipText;    // 休息提示文本
    
    [Header("UI设置")]
    [SerializeField] private string gameTimerFormat = "训练时间：{0:00}秒";
    [SerializeField] private string restTimerFormat = "距离下次训练：{0:00}秒";
    [SerializeField] private string restTipMessage = "请休息，准备下一轮训练";
    
    /// <summary>
    /// Only DelayedInitialization sets this, at its very end; Start checks it, and
    /// OnApplicationPause re-enables the start button on resume only once it is true.
    /// </summary>
    private bool isInitialized = false;     // 是否已初始化
    private Canvas mainCanvas;              // 主画布引用

    #region Unity生命周期方法

    /// <summary>
    /// Unity生命周期方法 - 组件首次创建时调用
    /// </summary>
    private void Awake()
    {
        InitializeUI();
    }
    
    /// <summary>
    /// Unity生命周期方法 - 第一次帧更新前调用
    /// </summary>
    private void Start()
    {
        // Awake never sets the flag, so the first Start always launches the delayed pass.
        if (!isInitialized)
        {
            StartCoroutine(DelayedInitialization());
        }
    }
    
    /// <summary>
    /// 延迟初始化 - 确保所有组件都已加载
    /// </summary>
    private IEnumerator DelayedInitialization()
    {
        // 等待一帧确保所有组件都已初始化
        yield return null;
        
        Debug.Log("[ZhUIController] 开始延迟初始化...");
        
        // 重新尝试查找UI组件
        CachePanelReferences();
        // This second pass only fills references still null after Awake, so anything found earlier
        // or assigned in the Inspector is left as it is.
        CacheUIComponents();
        
        // 重新设置按钮事件
        SetupButtonEvents();
        
        // 确保初始状态正确
        ShowStartPanel();
        
        // 验证UI组件
        bool isValid = ValidateUIComponents();
        if (isValid)
        {
            Debug.Log("[ZhUIController] UI组件验证成功");
        }
        else
        {
            Debug.LogError("[ZhUIController] UI组件验证失败，请检查场景设置");
        }
        
        // SetupButtonEvents is called only from this delayed pass, so the start button has no
        // click handler until one frame after Start, and the flag is set even when validation
        // failed.
        isInitialized = true;
        Debug.Log("[ZhUIController] 延迟初始化完成");
    }
    
    /// <summary>
    /// 初始化UI - Awake阶段
    /// </summary>
    private void InitializeUI()
    {
        // 获取主画布引用
        mainCanvas = GetComponentInParent<Canvas>();
        // GetComponentInParent checks this object and then its ancestors; when none of them has a
        // Canvas, the first Canvas found in the scene is used instead.
        if (mainCanvas == null)
        {
            // 尝试查找场景中的Canvas
            mainCanvas = FindObjectOfType<Canvas>();
        }
        
        // Resolving references already in Awake lets SetInitialTexts fill the rest tip straight
        // away when the rest panel's second text can be found at this point.
        CachePanelReferences();
        CacheUIComponents();
        SetInitialTexts();
    }
    
    /// <summary>
    /// 缓存面板引用
    /// </summary>
    private void CachePanelReferences()
    {
        // Each panel is tried in turn: a scene-wide search by its English name, then by a second
        // name, then a direct child of this object. GameObject.Find returns only active objects,
        // so a panel that starts inactive can be found only through the child lookup or the
        // Inspector.
        if (startPanel == null)
        {
            startPanel = GameObject.Find("StartPanel");
            if (startPanel == null)
            {
                startPanel = GameObject.Find("开始面板");
            }
            if (startPanel == null && transform.Find("StartPanel") != null)
            {
                startPanel = transform.Find("StartPanel").gameObject;
            }
            Debug.Log($"[ZhUIController] 开始面板查找结果: {(startPanel != null ? "成功" : "失败")}");
        }
        
        if (gamePanel == null)
        {
            gamePanel = GameObject.Find("GamePanel");
            if (gamePanel == null)
            {
                gamePanel = GameObject.Find("游戏面板");
            }
            if (gamePanel == null && transform.Find("GamePanel") != null)
            {
                gamePanel = transform.Find("GamePanel").gameObject;
            }
            Debug.Log($"[ZhUIController] 游戏面板查找结果: {(gamePanel != null ? "成功" : "失败")}");
        }
        
        if (restPanel == null)
        {
            restPanel = GameObject.Find("RestPanel");
            if (restPanel == null)
            {
                restPanel = GameObject.Find("休息面板");
            }
            if (restPanel == null && transform.Find("RestPanel") != null)
            {
                restPanel = transform.Find("RestPanel").gameObject;
            }
            Debug.Log($"[ZhUIController] 休息面板查找结果: {(restPanel != null ? "成功" : "失败")}");
        }
    }
    
    /// <summary>
    /// 缓存UI组件引用
    /// </summary>
    private void CacheUIComponents()
    {
        if (startButton == null && startPanel != null)
        {
            // The first Button found on the panel or its children is taken, so when there are
            // several buttons, hierarchy order decides which one starts the game.
            startButton = startPanel.GetComponentInChildren<Button>();
            Debug.Log($"[ZhUIController] 开始按钮查找结果: {(startButton != null ? "成功" : "失败")}");
        }
        
        if (gameTimerText == null && gamePanel != null)
        {
            gameTimerText = gamePanel.GetComponentInChildren<TextMeshProUGUI>();
            Debug.Log($"[ZhUIController] 游戏计时器文本查找结果: {(gameTimerText != null ? "成功" : "失败")}");
        }
        
        if (restTimerText == null && restPanel != null)
        {
            // The rest panel's texts are assigned by hierarchy order, the first as the countdown
            // and the second as the tip. With a single text there is no tip, and with two or more,
            // restTipText is replaced here even if it was set in the Inspector.
            var texts = restPanel.GetComponentsInChildren<TextMeshProUGUI>();
            if (texts.Length > 0) restTimerText = texts[0];
            if (texts.Length > 1) restTipText = texts[1];
            
            Debug.Log($"[ZhUIController] 休息面板文本查找结果: 找到{texts.Length}个文本组件");
        }
    }
    
    /// <summary>
    /// 设置初始文本
    /// </summary>
    private void SetInitialTexts()
    {
        if (restTipText != null)
        {
            // This runs only from Awake, so a tip text found for the first time in the delayed
            // pass keeps whatever text the scene gave it.
            restTipText.text = restTipMessage;
        }
    }
    
    /// <summary>
    /// 设置按钮事件
    /// </summary>
    private void SetupButtonEvents()
    {
        // 清理旧的事件监听器
        if (startButton != null)
        {
            // Clearing the code-added listeners first keeps OnStartButtonClicked from being
            // attached twice if this runs again; persistent listeners set in the Inspector are not
            // removed.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClicked);
            
            // 确保按钮可以接收事件
            if (startButton.GetComponent<Button>() != null)
            {
                startButton.targetGraphic = startButton.GetComponent<Image>();
            }
        }
    }
    #endregion
    
    #region 面板切换
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        // Every switch sets all three panels, so at most one of the found panels is visible; a
        // missing panel is logged as an error and does not throw.
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(restPanel, false);
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        Debug.Log("[ZhUIController] ShowGamePanel方法被调用");
        Debug.Log($"[ZhUIController] 面板状态检查: 开始面板={startPanel != null}, 游戏面板={gamePanel != null}, 休息面板={restPanel != null}");
        
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(restPanel, false);
        
        Debug.Log("[ZhUIController] 游戏面板显示完成");
    }
    
    /// <summary>
    /// 显示休息面板
    /// </summary>
    public void ShowRestPanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(restPanel, true);
    }
    
    /// <summary>
    /// 安全设置面板激活状态
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // activeSelf reflects only this object's own flag and not its parents, so a panel under an
        // inactive parent is treated as already active and is skipped.
        if (panel != null)
        {
            // 防止重复设置相同状态
            if (panel.activeSelf != active)
            {
                Debug.Log($"[ZhUIController] 设置面板 {panel.name} 激活状态为: {active}");
                panel.SetActive(active);
            }
            else
            {
                Debug.Log($"[ZhUIController] 面板 {panel.name} 已经是 {active} 状态，跳过设置");
            }
        }
        else
        {
            Debug.LogError($"[ZhUIController] 错误：尝试设置空面板的激活状态为 {active}");
        }
    }
    
    #endregion

    #region UI更新方法

    /// <summary>
    /// 更新游戏计时器显示
    /// </summary>
    /// <param name="remainingTime">剩余时间（秒）</param>
    public void UpdateGameTimer(float remainingTime)
    {
        // The same format string as the field default is used, so 59.7 seconds shows as 60.
        if (gameTimerText != null)
        {
            // 格式化时间显示
            gameTimerText.text = string.Format(gameTimerFormat, remainingTime);
        }
    }
    
    /// <summary>
    /// 更新休息计时器显示
    /// </summary>
    /// <param name="remainingTime">剩余时间（秒）</param>
    public void UpdateRestTimer(float remainingTime)
    {
        if (restTimerText != null)
        {
            // 格式化时间显示
            restTimerText.text = string.Format(restTimerFormat, remainingTime);
        }
    }

    #endregion

    #region 按钮事件处理

    /// <summary>
    /// 开始按钮点击事件处理
    /// </summary>
    private void OnStartButtonClicked()
    {
        Debug.Log("[ZhUIController] 开始按钮被点击！");
        
        // 禁用按钮防止重复点击
        if (startButton != null)
        {
            // The button is disabled before StartGame is called, so further clicks are ignored
            // until EnableStartButton runs.
            startButton.interactable = false;
            Debug.Log("[ZhUIController] 已禁用开始按钮，防止重复点击");
        }
        else
        {
            Debug.LogError("[ZhUIController] 错误：开始按钮引用为空！");
        }
        
        // 通知游戏管理器开始游戏
        if (ZhGameManager.Instance != null)
        {
            Debug.Log("[ZhUIController] 正在调用游戏管理器开始游戏...");
            ZhGameManager.Instance.StartGame();
        }
        else
        {
            Debug.LogError("[ZhUIController] 错误：游戏管理器实例为空！无法开始游戏");
        }
        
        // 延迟重新启用按钮
        if (startButton != null)
        {
            // Invoke runs on scaled game time, so the re-enable waits longer if timeScale is
            // lowered; CancelInvoke in CleanupUI drops it when teardown comes first.
            Invoke(nameof(EnableStartButton), 0.5f);
        }
    }
    
    /// <summary>
    /// 重新启用开始按钮
    /// </summary>
    private void EnableStartButton()
    {
        if (startButton != null)
        {
            startButton.interactable = true;
        }
    }
    
    #endregion

    #region UI验证和清理

    /// <summary>
    /// 验证UI组件引用是否完整
    /// </summary>
    public bool ValidateUIComponents()
    {
        // Only the three panels are checked; a missing button or timer text does not fail
        // validation.
        bool isValid = true;
        
        // 检查面板引用
        if (startPanel == null)
        {
            Debug.LogWarning("开始面板引用丢失");
            isValid = false;
        }
        
        if (gamePanel == null)
        {
            Debug.LogWarning("游戏面板引用丢失");
            isValid = false;
        }
        
        if (restPanel == null)
        {
            Debug.LogWarning("休息面板引用丢失");
            isValid = false;
        }
        
        return isValid;
    }
    
    /// <summary>
    /// 重置UI状态到初始值
    /// </summary>
    public void ResetUIState()
    {
        // 启用开始按钮
        if (startButton != null)
        {
            startButton.interactable = true;
        }
        
        // 重置计时器显示
        if (gameTimerText != null)
        {
            // The int 0 goes through the same format strings, so both timers read 00 seconds.
            gameTimerText.text = string.Format(gameTimerFormat, 0);
        }
        
        if (restTimerText != null)
        {
            restTimerText.text = string.Format(restTimerFormat, 0);
        }
    }
    
    /// <summary>
    /// 清理资源和事件监听器
    /// </summary>
    public void CleanupUI()
    {
        // 停止所有Invoke调用
        CancelInvoke();
        
        // 清理按钮监听器
        if (startButton != null)
        {
            // RemoveAllListeners clears only listeners added from code, not the persistent ones
            // configured in the Inspector.
            startButton.onClick.RemoveAllListeners();
        }
        
        // 清理文本引用
        if (gameTimerText != null)
        {
            gameTimerText.text = "";
        }
        
        if (restTimerText != null)
        {
            restTimerText.text = "";
        }
        
        if (restTipText != null)
        {
            restTipText.text = "";
        }
        
        // 清理画布引用
        mainCanvas = null;
    }
    
    #endregion

    #region Unity生命周期方法
    
    /// <summary>
    /// Unity生命周期方法 - 组件被销毁时调用
    /// </summary>
    private void OnDestroy()
    {
        CleanupUI();
    }
    
    /// <summary>
    /// 应用程序暂停/恢复时的处理
    /// </summary>
    /// <param name="pauseStatus">暂停状态</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background always makes the start button non-interactable. On return, it is
        // re-enabled once the delayed initialization has finished, whatever its state was before
        // the pause.
        if (pauseStatus)
        {
            // 应用暂停时禁用交互
            if (startButton != null)
            {
                startButton.interactable = false;
            }
        }
        else
        {
            // 应用恢复时重新启用交互（如果已初始化）
            if (startButton != null && isInitialized)
            {
                startButton.interactable = true;
            }
        }
    }
    
    #endregion
}
