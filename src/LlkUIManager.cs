/*
 * Drives the game's screens. It switches among start, gameplay, game-over and level-win panels,
 * keeps the timer and level labels current, and empties the card container. Start caches the
 * parent Canvas and the LlkGameManager, shows the start panel, wires the two buttons and
 * configures the CanvasScaler for the current screen. Button clicks call into LlkGameManager,
 * while the Show, Update and Clear methods are public entry points for other code.
 * currentPanelState records which screen is showing, so Escape in Update can step back to the
 * start panel or, from there, quit.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// UI管理器
/// 负责连连看游戏的所有UI界面的显示和隐藏
/// 包括开始界面、游戏界面、结束界面和关卡胜利界面
/// </summary>
public class LlkUIManager : MonoBehaviour
{
    #region 类型定义
    /// <summary>
    /// UI面板状态枚举
    /// </summary>
    private enum PanelState
    {
        Start,      // 开始界面
        Game,       // 游戏界面
        GameOver,   // 游戏结束界面
        LevelWin    // 关卡胜利界面
    }
    #endregion

    #region 序列化字段 - 面板引用
    [Header("面板引用")]
    [Tooltip("开始游戏面板")]
    public GameObject startPanel;          // 开始游戏面板
    [Tooltip("游戏面板")]
    public GameObject gamePanel;           // 游戏面板
    [Tooltip("游戏结束面板")]
    public GameObject gameOverPanel;       // 游戏结束面板
    [Tooltip("胜利提示面板")]
    public GameObject levelWinPanel;       // 胜利提示面板

    [Header("游戏面板元素")]
    [Tooltip("计时器文本")]
    public Text timerText;                 // 计时器文本
    [Tooltip("关卡文本")]
    public Text levelText;                // 关卡文本
    [Tooltip("卡片容器")]
    public Transform cardContainer;       // 卡片容器

    [Header("开始面板元素")]
    [Tooltip("开始游戏按钮")]
    public Button startButton;            // 开始游戏按钮

    [Header("结束面板元素")]
    [Tooltip("游戏结束文本")]
    public Text gameOverText;             // 游戏结束文本
    [Tooltip("重新开始按钮")]
    public Button retryButton;            // 重新开始按钮
    #endregion

    #region 私有字段
    private Canvas mainCanvas;                // 主Canvas组件
    private CanvasScaler canvasScaler;        // Canvas缩放器组件
    private LlkGameManager gameManager;     // 游戏管理器引用
    /// <summary>
    /// Written by the Show methods and read by HandleAndroidBackButton to decide what Escape does.
    /// It starts as Start, the enum's default value. ShowLevelWinPanel sets it only when its panel
    /// exists.
    /// </summary>
    private PanelState currentPanelState;     // 当前面板状态
    #endregion

    #region Unity生命周期方法
    void Start()
    {
        // Must run first: SetupCanvasForMobile returns early while canvasScaler is null, and the
        // click handlers rely on the cached gameManager.
        CacheComponents();
        ShowStartPanel();
        SetupButtonListeners();
        SetupCanvasForMobile();
    }

    /// <summary>
    /// 缓存组件引用
    /// </summary>
    private void CacheComponents()
    {
        // Searches this object and its ancestors. Without a Canvas, no scaler is cached and mobile
        // scaling is skipped.
        mainCanvas = GetComponentInParent<Canvas>();
        if (mainCanvas != null)
        {
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
        }
        // May be null here; both click handlers search again when it is.
        gameManager = FindObjectOfType<LlkGameManager>();
    }

    /// <summary>
    /// 设置按钮监听器
    /// </summary>
    private void SetupButtonListeners()
    {
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClick);
        }
        
        if (retryButton != null)
        {
            retryButton.onClick.AddListener(OnRetryButtonClick);
        }
    }

    void Update()
    {
        // 处理Android返回键
        HandleAndroidBackButton();
    }

    /// <summary>
    /// 处理Android返回键
    /// </summary>
    private void HandleAndroidBackButton()
    {
        // From any in-game panel, Escape only swaps back to the start panel and calls nothing on
        // the game manager. On the start panel it quits, which has no effect in the editor.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (currentPanelState)
            {
                case PanelState.Game:
                    ShowStartPanel();
                    break;
                case PanelState.GameOver:
                case PanelState.LevelWin:
                    ShowStartPanel();
                    break;
                case PanelState.Start:
                    Application.Quit();
                    break;
            }
        }
    }

    /// <summary>
    /// 清理按钮监听器
    /// </summary>
    void OnDestroy()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(OnStartButtonClick);
        }
        
        if (retryButton != null)
        {
            retryButton.onClick.RemoveListener(OnRetryButtonClick);
        }
    }
    #endregion

    #region UI显示方法
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        SetPanelStates(true, false, false, false);
        currentPanelState = PanelState.Start;
    }

    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelStates(false, true, false, false);
        currentPanelState = PanelState.Game;
    }

    /// <summary>
    /// 显示游戏结束面板
    /// </summary>
    public void ShowGameOverPanel()
    {
        // The label text and colour are overwritten on every call, replacing whatever the scene
        // set.
        SetPanelStates(false, false, true, false);
        currentPanelState = PanelState.GameOver;
        
        if (gameOverText != null)
        {
            gameOverText.text = "游戏失败";
            gameOverText.color = Color.red;
        }
        
        // 确保重试按钮文本设置为"再来一局"
        if (retryButton != null && retryButton.GetComponentInChildren<Text>() != null)
        {
            retryButton.GetComponentInChildren<Text>().text = "再来一局";
        }
    }

    /// <summary>
    /// 显示关卡胜利面板
    /// </summary>
    public void ShowLevelWinPanel()
    {
        // Unlike the other Show methods, this only turns the win panel on and leaves the others as
        // they are, so it overlays the current screen. Without the panel the state stays
        // unchanged, and Escape keeps acting on the previous screen.
        if (levelWinPanel != null)
        {
            levelWinPanel.SetActive(true);
            currentPanelState = PanelState.LevelWin;
        }
    }

    /// <summary>
    /// 隐藏关卡胜利面板
    /// </summary>
    public void HideLevelWinPanel()
    {
        // Leaves currentPanelState as LevelWin until another Show method runs, so Escape still
        // treats the screen that way.
        if (levelWinPanel != null)
        {
            levelWinPanel.SetActive(false);
        }
    }

    /// <summary>
    /// 统一设置面板状态
    /// </summary>
    private void SetPanelStates(bool startActive, bool gameActive, bool gameOverActive, bool levelWinActive)
    {
        if (startPanel != null)
        {
            startPanel.SetActive(startActive);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(gameActive);
        }
        
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(gameOverActive);
        }
        
        if (levelWinPanel != null)
        {
            levelWinPanel.SetActive(levelWinActive);
        }
    }
    #endregion

    #region 手机平台UI适配
    /// <summary>
    /// 设置Canvas缩放器，使UI在手机屏幕上表现最佳
    /// </summary>
    private void SetupCanvasForMobile()
    {
        // Without a CanvasScaler on the parent Canvas, scaling stays as configured in the scene.
        if (canvasScaler == null) return;
        
        // 设置为基于屏幕尺寸缩放
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        
        // 设置参考分辨率（16:9比例）
        canvasScaler.referenceResolution = new Vector2(1920, 1080);
        
        // 根据屏幕宽高比调整缩放模式
        float screenAspect = (float)Screen.width / Screen.height;
        // Example: 2400x1080 gives 2.22, above 1.78, so height is matched (1). A 1080x1920
        // portrait screen gives 0.5625 and matches width (0). The 0.5 branch needs a float ratio
        // equal to 16/9, as 1920x1080 gives.
        float referenceAspect = 16f / 9f;
        
        if (screenAspect > referenceAspect)
        {
            // 屏幕更宽，基于高度缩放
            canvasScaler.matchWidthOrHeight = 1f;
        }
        else if (screenAspect < referenceAspect)
        {
            // 屏幕更窄，基于宽度缩放
            canvasScaler.matchWidthOrHeight = 0f;
        }
        else
        {
            // 16:9比例，均匀缩放
            canvasScaler.matchWidthOrHeight = 0.5f;
        }
        
        // 调试信息
        Debug.Log($"屏幕分辨率: {Screen.width}x{Screen.height}, 宽高比: {screenAspect:F2}, 匹配模式: {canvasScaler.matchWidthOrHeight}");
    }
    #endregion

    #region UI更新方法
    /// <summary>
    /// 更新计时器显示
    /// </summary>
    /// <param name="timeLeft">剩余时间（秒）</param>
    public void UpdateTimer(float timeLeft)
    {
        if (timerText == null) return;
        
        // Example: 95.7 gives minutes 1 and seconds floor(35.7) = 35, shown as 01:35. An hour or
        // more shows minutes above 59: 3700 gives 61:40.
        int minutes = Mathf.FloorToInt(timeLeft / 60);
        int seconds = Mathf.FloorToInt(timeLeft % 60);
        
        timerText.text = $"{minutes:00}:{seconds:00}";
        
        // 时间紧张时改变文字颜色（剩余30秒及以下时显示红色）
        Color newColor = timeLeft <= 30 ? Color.red : Color.white;
        // Example: 30.4 shows 00:30 but stays white; 30.0 turns red.
        if (timerText.color != newColor)
        {
            timerText.color = newColor;
        }
    }

    /// <summary>
    /// 更新关卡显示
    /// </summary>
    /// <param name="level">当前关卡</param>
    public void UpdateLevel(int level)
    {
        if (levelText != null)
        {
            levelText.text = $"关卡: {level}";
        }
    }
    #endregion

    #region 游戏界面清理
    /// <summary>
    /// 清空卡片容器
    /// </summary>
    public void ClearCardContainer()
    {
        if (cardContainer == null) return;
        
        // 倒序删除以避免索引变化问题
        for (int i = cardContainer.childCount - 1; i >= 0; i--)
        {
            // DestroyImmediate removes each child at once, so childCount drops during the loop.
            // Walking down from the last index keeps every remaining index valid, and the
            // container is empty before the method returns.
            DestroyImmediate(cardContainer.GetChild(i).gameObject);
        }
        GC.Collect();
    }
    #endregion

    #region 按钮事件处理
    /// <summary>
    /// 处理开始按钮点击事件
    /// </summary>
    private void OnStartButtonClick()
    {
        // 使用缓存的引用，如果缓存失效则重新查找
        if (gameManager != null)
        {
            // The cached reference compares equal to null once the manager is destroyed. The else
            // branch then searches again and caches what it finds. The retry handler below follows
            // the same pattern.
            gameManager.StartGame();
        }
        else
        {
            gameManager = FindObjectOfType<LlkGameManager>();
            if (gameManager != null)
            {
                gameManager.StartGame();
            }
        }
    }

    /// <summary>
    /// 处理重试按钮点击事件
    /// </summary>
    private void OnRetryButtonClick()
    {
        // 使用缓存的引用，如果缓存失效则重新查找
        if (gameManager != null)
        {
            gameManager.RetryCurrentLevel();
        }
        else
        {
            gameManager = FindObjectOfType<LlkGameManager>();
            if (gameManager != null)
            {
                gameManager.RetryCurrentLevel();
            }
        }
    }
    #endregion
}
