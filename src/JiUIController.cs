/*
 * Switches a UI between a start, a game and a rest panel, showing one at a time, in response to
 * the static state-change event of IxroDorManager. Awake fills in any panel, button or text
 * reference left empty in the Inspector by looking up children by name, and binds the start
 * button. Start shows the start panel at once but subscribes to the event a few frames later.
 * After that, each state change picks the matching panel, the start button and the Android back
 * key call into the manager, and other scripts can push countdown values into the two timer texts.
 * OnDestroy removes the event subscription and the button listeners.
 */
using UnityEngine;
using System.Collections;
using DG.Tweening;
using TMPro;
using UnityEngine.UI;

/// <summary>
/// UI控制器 - 管理三个UI界面的动态切换
/// </summary>
public class JiUIController : MonoBehaviour
{
    /// <summary>
    /// Every show and hide call targets these panels through SetPanelActive. Any left empty are
    /// looked up in InitializeUI as direct children named StartPanel, GamePanel and RestPanel. A
    /// panel that is still null is quietly skipped by every switch.
    /// </summary>
    [Header("UI面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject restPanel;
    
    /// <summary>
    /// If left empty, this becomes the first Button found under the start panel, so which button is
    /// chosen depends on the panel's hierarchy order.
    /// </summary>
    [Header("开始面板组件")]
    [SerializeField] private Button startButton;
    
    /// <summary>
    /// If left empty, this is looked up as a child named TimerText under the game panel;
    /// UpdateGameTimer and ResetUI write to it.
    /// </summary>
    [Header("游戏面板组件")]
    [SerializeField] private TextMeshProUGUI gameTimerText;
    
    /// <summary>
    /// If left empty, these are looked up as RestTimerText and RestTipText under the rest panel,
    /// but only when the rest panel itself was found.
    /// </summary>
    [Header("休息面板组件")]
    [SerializeField] private TextMeshProUGUI restTimerText;
    [SerializeField] private TextMeshProUGUI restTipText;
    
    /// <summary>
    /// Awake runs before any Start, so references and the button listener are in place before Start
    /// makes its first panel switch.
    /// </summary>
    private void Awake()
    {
        InitializeUI();
    }
    
    /// <summary>
    /// ShowStartPanel runs in this same frame, while the coroutine attaches the state handler only
    /// later, so the start panel is visible before any state event can arrive.
    /// </summary>
    private void Start()
    {
        Debug.Log("JiUIController Start() 方法被调用");
        
        // 延迟订阅事件，确保 IxroDorManager 已经初始化
        StartCoroutine(SimpleEventSubscription());
        
        // 默认显示开始面板
        ShowStartPanel();
    }
    
    /// <summary>
    /// 简单的事件订阅，延迟执行确保 IxroDorManager 已初始化
    /// </summary>
    private System.Collections.IEnumerator SimpleEventSubscription()
    {
        // 等待一帧确保其他脚本已初始化
        yield return null;
        // Three frames pass before subscribing, so a IxroDorManager created in its own Start or a
        // frame later still exists; a state change raised in those frames is not seen here.
        yield return null;
        yield return null; // 多等几帧确保 IxroDorManager 单例已创建
        
        // 订阅游戏状态改变事件
        IxroDorManager.OnStateChanged -= OnGameStateChanged; // 先取消订阅避免重复订阅
        // The event is static, so the handler is attached even when no manager instance exists
        // yet. The Instance check below only logs; it never retries and never removes the
        // subscription.
        IxroDorManager.OnStateChanged += OnGameStateChanged;
        Debug.Log("✅ 已订阅游戏状态改变事件");
        
        // 检查 IxroDorManager 是否存在
        if (IxroDorManager.Instance == null)
        {
            // When Instance is null but FindObjectOfType finds a manager, the result is only
            // logged, not kept. The start button does its own lookup when clicked.
            Debug.LogError("❌ IxroDorManager.Instance 为 null！");
            
            // 尝试查找场景中的 IxroDorManager
            var gameManager = FindObjectOfType<IxroDorManager>();
            if (gameManager != null)
            {
                Debug.Log("✅ 通过 FindObjectOfType 找到了 IxroDorManager");
            }
            else
            {
                Debug.LogError("💥 无法找到 IxroDorManager，请检查场景设置！");
            }
        }
        else
        {
            Debug.Log($"✅ IxroDorManager.Instance 已存在，当前状态：{IxroDorManager.Instance.GetCurrentState()}");
        }
    }
    
    /// <summary>
    /// The back key is checked only on Android, where Unity reports the back button as
    /// KeyCode.Escape.
    /// </summary>
    private void Update()
    {
        // Android返回键处理
        if (Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleAndroidBackButton();
            }
        }
    }
    
    /// <summary>
    /// RemoveAllListeners clears every listener added by script to the button, not only
    /// OnStartButtonClicked. Listeners set up in the Inspector are not affected.
    /// </summary>
    private void OnDestroy()
    {
        Debug.Log("🧹 JiUIController 正在销毁，清理事件订阅...");
        
        // 取消订阅游戏状态改变事件
        IxroDorManager.OnStateChanged -= OnGameStateChanged;
        Debug.Log("✅ 游戏状态事件订阅已清理");
        
        // 清理按钮事件
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            Debug.Log("✅ 开始按钮事件订阅已清理");
        }
    }
    
    /// <summary>
    /// 初始化UI组件
    /// </summary>
    private void InitializeUI()
    {
        // A reference set in the Inspector is always kept; only null ones are searched for, and
        // each outcome is logged. The panel lookups must come first, because the button and the
        // texts are searched inside the panels.
        Debug.Log("开始初始化UI组件...");
        
        // 自动查找UI组件（如果没有在Inspector中分配）
        if (startPanel == null)
        {
            startPanel = transform.Find("StartPanel")?.gameObject;
            Debug.Log(startPanel != null ? "找到 StartPanel" : "未找到 StartPanel");
        }
        else
        {
            Debug.Log("StartPanel 已手动分配");
        }
        
        // 验证其他 UI 组件
        if (gamePanel == null)
        {
            gamePanel = transform.Find("GamePanel")?.gameObject;
            Debug.Log(gamePanel != null ? "找到 GamePanel" : "未找到 GamePanel");
        }
        else
        {
            Debug.Log("GamePanel 已手动分配");
        }
        
        if (restPanel == null)
        {
            restPanel = transform.Find("RestPanel")?.gameObject;
            Debug.Log(restPanel != null ? "找到 RestPanel" : "未找到 RestPanel");
        }
        else
        {
            Debug.Log("RestPanel 已手动分配");
        }
        
        // 查找并设置按钮（添加额外的安全检查）
        if (startButton == null && startPanel != null)
        {
            // GetComponentInChildren also checks the panel object itself before its children.
            startButton = startPanel.GetComponentInChildren<Button>();
            Debug.Log(startButton != null ? "找到开始按钮" : "未找到开始按钮");
        }
        else if (startButton != null)
        {
            Debug.Log("开始按钮已手动分配");
        }
        
        // 查找并设置文本（添加额外的安全检查）
        if (gameTimerText == null && gamePanel != null)
        {
            gameTimerText = gamePanel.transform.Find("TimerText")?.GetComponent<TextMeshProUGUI>();
            Debug.Log(gameTimerText != null ? "找到游戏计时器文本" : "未找到游戏计时器文本");
        }
        else if (gameTimerText != null)
        {
            Debug.Log("游戏计时器文本已手动分配");
        }
        
        // Without a rest panel, neither rest text is searched for. The tip text, if found, gets
        // its fixed label further down.
        if (restPanel != null)
        {
            if (restTimerText == null)
            {
                restTimerText = restPanel.transform.Find("RestTimerText")?.GetComponent<TextMeshProUGUI>();
                Debug.Log(restTimerText != null ? "找到休息计时器文本" : "未找到休息计时器文本");
            }
            else
            {
                Debug.Log("休息计时器文本已手动分配");
            }
            
            if (restTipText == null)
            {
                restTipText = restPanel.transform.Find("RestTipText")?.GetComponent<TextMeshProUGUI>();
                Debug.Log(restTipText != null ? "找到休息提示文本" : "未找到休息提示文本");
            }
            else
            {
                Debug.Log("休息提示文本已手动分配");
            }
        }
        
        // 绑定按钮事件（添加额外的安全检查）
        if (startButton != null)
        {
            // The listener is added here once, because Awake runs once per component.
            startButton.onClick.AddListener(OnStartButtonClicked);
            Debug.Log("开始按钮点击事件已绑定");
        }
        else
        {
            Debug.LogError("开始按钮为 null，无法绑定点击事件！");
        }
        
        // 设置静态文本内容
        if (restTipText != null)
        {
            restTipText.text = "距离下次训练：";
            Debug.Log("休息提示文本已设置");
        }
        
        Debug.Log("UI组件初始化完成");
    }
    
    /// <summary>
    /// 响应游戏状态变化
    /// </summary>
    /// <param name="newState">新的游戏状态</param>
    private void OnGameStateChanged(IxroDorManager.GameState newState)
    {
        // Any state other than Start, Playing and Rest leaves the panels as they are.
        switch (newState)
        {
            case IxroDorManager.GameState.Start:
                ShowStartPanel();
                break;
                
            case IxroDorManager.GameState.Playing:
                ShowGamePanel();
                break;
                
            case IxroDorManager.GameState.Rest:
                ShowRestPanel();
                break;
        }
    }
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(restPanel, false);
        
        Debug.Log("显示开始面板");
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(restPanel, false);
        
        Debug.Log("显示游戏面板");
    }
    
    /// <summary>
    /// 显示休息面板
    /// </summary>
    public void ShowRestPanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(restPanel, true);
        
        Debug.Log("显示休息面板");
    }
    
    /// <summary>
    /// 设置面板激活状态
    /// </summary>
    /// <param name="panel">目标面板</param>
    /// <param name="active">是否激活</param>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // A null panel is skipped instead of throwing, so the remaining panels are still switched.
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }
    
    /// <summary>
    /// 更新游戏计时器显示
    /// </summary>
    /// <param name="remainingTime">剩余时间（秒）</param>
    public void UpdateGameTimer(float remainingTime)
    {
        if (gameTimerText != null)
        {
            // Rounding up means 12.3 shows "13s" and 0.2 shows "1s". The text reaches "0s" only
            // when the remaining time is 0 or less.
            int seconds = Mathf.CeilToInt(remainingTime);
            gameTimerText.text = $"{seconds}s";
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
            // Same rounding as the game timer, so the rest display also counts down to "0s" only
            // at zero.
            int seconds = Mathf.CeilToInt(remainingTime);
            restTimerText.text = $"{seconds}s";
        }
    }
    
    /// <summary>
    /// 开始按钮点击事件
    /// </summary>
    private void OnStartButtonClicked()
    {
        Debug.Log("🎮 开始按钮被点击");
        
        // The singleton is tried first. FindObjectOfType is only a fallback, and the object it
        // finds is used for this one click without being stored.
        if (IxroDorManager.Instance != null)
        {
            Debug.Log("✅ 通过单例调用 StartGame()");
            IxroDorManager.Instance.StartGame();
        }
        else
        {
            Debug.LogWarning("⚠️ IxroDorManager.Instance 为 null，尝试直接查找...");
            
            // 如果单例不存在，尝试直接查找
            var gameManager = FindObjectOfType<IxroDorManager>();
            if (gameManager != null)
            {
                Debug.Log("✅ 直接找到 IxroDorManager，调用 StartGame()");
                gameManager.StartGame();
            }
            else
            {
                Debug.LogError("💥 无法找到 IxroDorManager 组件！");
                Debug.LogError("请确保场景中存在带有 IxroDorManager 脚本的游戏对象");
                
                // 显示用户友好的错误提示
                ShowErrorMessage("无法找到游戏管理器，请检查场景设置");
            }
        }
    }
    
    /// <summary>
    /// 显示错误消息给用户
    /// </summary>
    /// <param name="message">错误消息</param>
    private void ShowErrorMessage(string message)
    {
        // The message goes only to the error log; nothing is shown on screen.
        Debug.LogError($"用户错误提示：{message}");
    }
    
    /// <summary>
    /// 处理Android返回键
    /// </summary>
    private void HandleAndroidBackButton()
    {
        // Without Instance the back key does nothing; unlike the start button, there is no
        // FindObjectOfType fallback here.
        if (IxroDorManager.Instance == null) return;
        
        var currentState = IxroDorManager.Instance.GetCurrentState();
        
        switch (currentState)
        {
            // On the start screen the back key quits the application. In Playing and Rest it asks
            // the manager to reset, and any panel change then comes through OnGameStateChanged, if
            // the manager raises the event.
            case IxroDorManager.GameState.Start:
                // 在开始界面按返回键退出游戏
                Application.Quit();
                break;
                
            case IxroDorManager.GameState.Playing:
                // 游戏中按返回键回到开始界面
                IxroDorManager.Instance.ResetGame();
                break;
                
            case IxroDorManager.GameState.Rest:
                // 休息中按返回键也回到开始界面
                IxroDorManager.Instance.ResetGame();
                break;
        }
    }
    
    /// <summary>
    /// 获取当前激活的UI面板
    /// </summary>
    /// <returns>当前激活的面板</returns>
    public GameObject GetActivePanel()
    {
        // Panels are checked in the order start, game, rest, so if several are active the first
        // one wins. activeInHierarchy counts a panel under an inactive parent as hidden. Null is
        // returned when none is visible.
        if (startPanel != null && startPanel.activeInHierarchy)
            return startPanel;
        if (gamePanel != null && gamePanel.activeInHierarchy)
            return gamePanel;
        if (restPanel != null && restPanel.activeInHierarchy)
            return restPanel;
            
        return null;
    }
    
    /// <summary>
    /// 隐藏所有面板
    /// </summary>
    public void HideAllPanels()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(restPanel, false);
    }
    
    /// <summary>
    /// 重置UI到初始状态
    /// </summary>
    public void ResetUI()
    {
        // The start panel is shown first. The timer texts then get the fixed values 60s and 30s,
        // which are not read from any timer setting in this class.
        ShowStartPanel();
        
        // 重置计时器显示
        if (gameTimerText != null)
        {
            gameTimerText.text = "60s";
        }
        
        if (restTimerText != null)
        {
            restTimerText.text = "30s";
        }
    }
    
    /// <summary>
    /// UI更新优化
    /// </summary>
    private void OptimizeUIUpdates()
    {
        var canvas = GetComponent<Canvas>();
        if (canvas != null)
        {
            canvas.pixelPerfect = false; // 关闭像素完美以提升性能
        }
    }
}
