/*
 * Drives the Go game's screen flow. It listens to GoGameManager events and maps the game state and
 * result onto one of three panels, a win image, a status text and a level label. It also sends
 * start and restart button clicks back to the manager. Start subscribes to the manager, wires the
 * buttons and shows the start panel, and SwitchToPanel keeps one tracked panel active at a time
 * while the win view is laid over the game panel. On Android, a hint text flashes white for a
 * cached duration whenever the back-key event fires, and OnDestroy undoes the subscriptions and
 * listeners.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 围棋游戏UI管理器 - 处理所有UI界面的显示和交互
/// </summary>
public class GoUIManager : MonoBehaviour
{
    [Header("UI面板")]
    [Tooltip("开始游戏面板")]
    public GameObject startPanel;
    [Tooltip("游戏中面板")]
    public GameObject gamePanel;
    [Tooltip("失败面板")]
    public GameObject losePanel;
    
    [Header("UI元素")]
    [Tooltip("游戏状态文本")]
    public Text gameStateText;
    [Tooltip("难度等级文本")]
    public Text levelText;
    [Tooltip("开始游戏按钮")]
    public Button startButton;
    [Tooltip("游戏中重新开始按钮")]
    public Button restartButton;
    [Tooltip("失败面板上的重新开始按钮")]
    public Button loseRestartButton;
    [Tooltip("胜利图片（在游戏面板中）")]
    public GameObject winImage;
    
    [Header("移动端UI设置")]
    [Tooltip("安卓返回键提示文本")]
    public Text backKeyHintText;
    [Tooltip("显示返回键提示")]
    public bool showBackKeyHint = true;
    [Tooltip("返回键提示显示时间")]
    public float backKeyHintDuration = 2f;
    
    [Header("引用")]
    [Tooltip("棋盘引用")]
    public GoBoard board;
    
    /// <summary>
    /// Found on this object or a parent at Start. It only gates the ForceUpdateCanvases calls,
    /// which are static and refresh every canvas.
    /// </summary>
    private Canvas mainCanvas;
    /// <summary>
    /// The one panel SwitchToPanel last showed. Only this panel is hidden on the next switch, so
    /// panels toggled by other code are not tracked here.
    /// </summary>
    private GameObject currentActivePanel;
    /// <summary>
    /// Handle of the running hint coroutine, kept so a new back-key press can stop the old run
    /// before starting again. The coroutine clears it when it ends.
    /// </summary>
    private Coroutine backKeyHintCoroutine;
    
    void Start()
    {
        // 获取Canvas引用
        mainCanvas = GetComponentInParent<Canvas>();
        
        // 初始化
        backKeyHintWait = new WaitForSeconds(backKeyHintDuration);
        // Seeding the last known size here keeps the first Update from treating the starting
        // resolution as a change.
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
        
        // 订阅游戏状态变化事件
        if (GoGameManager.Instance != null)
        {
            // Subscriptions are made only if the manager singleton already exists when Start runs;
            // without it this UI never receives state, level, reset or back-key events.
            GoGameManager.Instance.OnGameStateChanged += UpdateGameStateUI;
            GoGameManager.Instance.OnLevelChanged += UpdateLevelText;
            GoGameManager.Instance.OnGameReset += OnGameReset;
            
            // 订阅安卓返回键事件
            GoGameManager.Instance.OnAndroidBackKeyPressed += OnAndroidBackKeyPressed;
        }
        
        // 设置按钮事件
        SetupButtonEvents();
        
        // 初始化显示
        UpdateLevelText(GoGameManager.Instance != null ? GoGameManager.Instance.CurrentLevel : 1);
        
        // 初始化返回键提示
        InitializeBackKeyHint();
        
        // 显示开始界面
        ShowStartPanel();
        
        // 刷新UI布局
        if (mainCanvas != null)
        {
            Canvas.ForceUpdateCanvases();
        }
    }
    
    /// <summary>
    /// Polls every frame because no resize event is used; when nothing changed, the check is just
    /// two comparisons.
    /// </summary>
    private void Update()
    {
        // 检测屏幕变化（用于安卓横竖屏切换等情况）
        CheckScreenSizeChange();
    }
    
    private void CheckScreenSizeChange()
    {
        // A change in either dimension counts, e.g. 1080x1920 rotating to 1920x1080. The stored
        // size is updated first so the refresh runs once per change.
        if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
        {
            lastScreenWidth = Screen.width;
            lastScreenHeight = Screen.height;
            
            // 屏幕变化时刷新UI布局
            if (mainCanvas != null)
            {
                Canvas.ForceUpdateCanvases();
            }
        }
    }
    
    /// <summary>
    /// 设置按钮事件
    /// </summary>
    private void SetupButtonEvents()
    {
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClick);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartButtonClick);
        }
        
        if (loseRestartButton != null)
        {
            // Both restart buttons share one handler, so restarting from the lose panel and from
            // the game panel make the same call.
            loseRestartButton.onClick.AddListener(OnRestartButtonClick);
        }
    }
    
    /// <summary>
    /// 初始化返回键提示
    /// </summary>
    private void InitializeBackKeyHint()
    {
        if (backKeyHintText != null)
        {
            // The hint text is set and shown only on Android, following showBackKeyHint; on other
            // platforms it is hidden from the start.
            if (Application.platform == RuntimePlatform.Android)
            {
                backKeyHintText.text = "按返回键重新开始游戏";
                backKeyHintText.gameObject.SetActive(showBackKeyHint);
            }
            else
            {
                backKeyHintText.gameObject.SetActive(false);
            }
        }
    }
    
    /// <summary>
    /// 安卓返回键按下事件处理
    /// </summary>
    private void OnAndroidBackKeyPressed()
    {
        // 显示返回键提示（可选）
        if (backKeyHintText != null && showBackKeyHint)
        {
            ShowBackKeyHint();
        }
    }
    
    /// <summary>
    /// 显示返回键提示
    /// </summary>
    private void ShowBackKeyHint()
    {
        // Stopping the previous run lets repeated presses restart the full display time instead of
        // stacking coroutines.
        if (backKeyHintCoroutine != null)
        {
            StopCoroutine(backKeyHintCoroutine);
        }
        backKeyHintCoroutine = StartCoroutine(ShowBackKeyHintCoroutine());
    }
    
    /// <summary>
    /// 显示返回键提示协程
    /// </summary>
    private IEnumerator ShowBackKeyHintCoroutine()
    {
        if (backKeyHintText != null)
        {
            backKeyHintText.gameObject.SetActive(true);
            
            // The colour in place before the flash is put back after the wait.
            Color originalColor = backKeyHintText.color;
            backKeyHintText.color = Color.white;
            
            // 使用缓存的WaitForSeconds对象减少GC压力
            yield return backKeyHintWait;
            
            backKeyHintText.color = originalColor;
            
            // Checked after the wait, so turning the hint off during the flash still hides it once
            // the time runs out.
            if (!showBackKeyHint)
            {
                backKeyHintText.gameObject.SetActive(false);
            }
        }
        
        // Clearing the handle tells ShowBackKeyHint there is nothing left to stop.
        backKeyHintCoroutine = null;
    }
    
    /// <summary>
    /// 显示开始界面
    /// </summary>
    private void ShowStartPanel()
    {
        // The status text is shared: here it prompts the player to start, and on the lose panel it
        // carries the result message.
        SwitchToPanel(startPanel);
        
        if (gameStateText != null)
        {
            gameStateText.text = "点击开始游戏";
            gameStateText.gameObject.SetActive(true);
        }
        
        SetWinImageActive(false);
    }
    
    /// <summary>
    /// 显示游戏界面
    /// </summary>
    private void ShowGamePanel()
    {
        SwitchToPanel(gamePanel);
        
        if (gameStateText != null)
        {
            gameStateText.gameObject.SetActive(false);
        }
        
        SetWinImageActive(false);
    }
    
    /// <summary>
    /// 显示胜利状态（在游戏面板中显示胜利图片）
    /// </summary>
    private void ShowWinState()
    {
        // 确保游戏面板是激活的
        if (gamePanel != null && !gamePanel.activeSelf)
        {
            // Turned on directly instead of through SwitchToPanel, so currentActivePanel keeps
            // whatever panel it had recorded.
            gamePanel.SetActive(true);
        }
        
        // 显示胜利图片
        SetWinImageActive(true);
        
        // 隐藏游戏状态文本
        if (gameStateText != null)
        {
            gameStateText.gameObject.SetActive(false);
        }
    }
    
    /// <summary>
    /// 显示失败面板
    /// </summary>
    private void ShowLosePanel(string message)
    {
        SwitchToPanel(losePanel);
        
        if (gameStateText != null)
        {
            gameStateText.text = message;
            gameStateText.gameObject.SetActive(true);
        }
        
        SetWinImageActive(false);
    }
    
    /// <summary>
    /// 切换到指定面板（优化版本）
    /// </summary>
    private void SwitchToPanel(GameObject targetPanel)
    {
        // 如果是同一个面板，无需切换
        if (currentActivePanel == targetPanel)
        {
            // The same panel, including null after null, means there is nothing to hide or show.
            return;
        }
        
        // 隐藏当前激活的面板
        if (currentActivePanel != null)
        {
            currentActivePanel.SetActive(false);
        }
        
        // 显示目标面板并更新引用
        if (targetPanel != null)
        {
            targetPanel.SetActive(true);
            currentActivePanel = targetPanel;
        }
        else
        {
            // A null target hides the current panel and leaves none tracked, so the next switch
            // has nothing to hide.
            currentActivePanel = null;
        }
    }
    
    /// <summary>
    /// 设置胜利图片显示状态（优化版本）
    /// </summary>
    private void SetWinImageActive(bool active)
    {
        // Skips SetActive when the image is already in the wanted state.
        if (winImage != null && winImage.activeSelf != active)
        {
            winImage.SetActive(active);
        }
    }
    
    /// <summary>
    /// 更新游戏状态UI
    /// </summary>
    private void UpdateGameStateUI(GoGameManager.GameState state, GoGameManager.GameResult result)
    {
        // NotStarted and Playing map to their own panels. GameOver looks at the result: BlackWin
        // shows the win image over the game panel, while WhiteWin and Draw both open the lose
        // panel with different text. Any other state or result leaves the UI as it is.
        switch (state)
        {
            case GoGameManager.GameState.NotStarted:
                ShowStartPanel();
                break;
                
            case GoGameManager.GameState.Playing:
                ShowGamePanel();
                break;
                
            case GoGameManager.GameState.GameOver:
                switch (result)
                {
                    case GoGameManager.GameResult.BlackWin:
                        ShowWinState();
                        break;
                    case GoGameManager.GameResult.WhiteWin:
                        ShowLosePanel("你输了！");
                        break;
                    case GoGameManager.GameResult.Draw:
                        ShowLosePanel("平局！");
                        break;
                }
                break;
        }
    }
    
    /// <summary>
    /// 更新难度等级文本
    /// </summary>
    private void UpdateLevelText(int level)
    {
        if (levelText != null)
        {
            // For example, level 3 is shown as 挑战：3.
            levelText.text = $"挑战：{level}";
        }
    }
    
    /// <summary>
    /// 游戏重置时的处理
    /// </summary>
    private void OnGameReset()
    {
        // 清空棋盘
        if (board != null)
        {
            // Reset only clears the board and the win image; panel changes come through the
            // state-changed event instead.
            board.ClearBoard();
        }
        
        // 确保胜利图片被隐藏
        SetWinImageActive(false);
    }
    
    /// <summary>
    /// 开始按钮点击事件
    /// </summary>
    private void OnStartButtonClick()
    {
        if (GoGameManager.Instance != null)
        {
            GoGameManager.Instance.StartNewGame();
        }
    }
    
    /// <summary>
    /// 重新开始按钮点击事件
    /// </summary>
    private void OnRestartButtonClick()
    {
        if (GoGameManager.Instance != null)
        {
            // The UI only forwards clicks; what start and restart actually do is decided by
            // GoGameManager.
            GoGameManager.Instance.RestartCurrentLevel();
        }
    }
    
    
    /// <summary>
    /// 设置返回键提示显示状态
    /// </summary>
    public void SetBackKeyHintEnabled(bool enabled)
    {
        showBackKeyHint = enabled;
        
        // Visibility is applied only on Android, matching InitializeBackKeyHint; on other
        // platforms only the flag changes.
        if (backKeyHintText != null && Application.platform == RuntimePlatform.Android)
        {
            backKeyHintText.gameObject.SetActive(enabled);
        }
    }
    
    /// <summary>
    /// 强制刷新UI布局
    /// </summary>
    public void RefreshUILayout()
    {
        if (mainCanvas != null)
        {
            Canvas.ForceUpdateCanvases();
        }
    }
    
    #region 新增的清理方法
    
    /// <summary>
    /// Unsubscribes from the manager singleton so its events stop calling into this destroyed
    /// component, then drops button listeners and references.
    /// </summary>
    void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消Invoke调用
        CancelInvoke();
        
        // 移除事件订阅
        if (GoGameManager.Instance != null)
        {
            GoGameManager.Instance.OnGameStateChanged -= UpdateGameStateUI;
            GoGameManager.Instance.OnLevelChanged -= UpdateLevelText;
            GoGameManager.Instance.OnGameReset -= OnGameReset;
            GoGameManager.Instance.OnAndroidBackKeyPressed -= OnAndroidBackKeyPressed;
        }
        
        // 移除按钮监听器
        RemoveButtonListeners();
        
        // 清空引用
        mainCanvas = null;
        currentActivePanel = null;
        board = null;
        
        Debug.Log("[GoUIManager] UI资源已完全清理");
    }
    
    /// <summary>
    /// 移除按钮监听器
    /// </summary>
    private void RemoveButtonListeners()
    {
        if (startButton != null)
        {
            // RemoveAllListeners clears listeners added at runtime by any script, not only the
            // ones SetupButtonEvents added.
            startButton.onClick.RemoveAllListeners();
            startButton = null;
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton = null;
        }
        
        if (loseRestartButton != null)
        {
            loseRestartButton.onClick.RemoveAllListeners();
            loseRestartButton = null;
        }
    }
    
    #endregion
    
    #region UI工具方法
    
    /// <summary>
    /// Last seen screen size, seeded in Start and compared every frame by CheckScreenSizeChange.
    /// </summary>
    private float lastScreenWidth;
    private float lastScreenHeight;
    /// <summary>
    /// Built once in Start from backKeyHintDuration and reused by every flash, so changing the
    /// duration afterwards does not change the wait.
    /// </summary>
    private WaitForSeconds backKeyHintWait;
    
    #endregion
}
