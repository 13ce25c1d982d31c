/*
 * Drives the matching game's UI as a single static Instance. It switches between the start and
 * game panels so that one is shown at a time, overlays the victory panel on demand, and forwards
 * start, restart and back-to-menu presses to DxGameManager. On its first Awake it sets the
 * CanvasScaler to scale from a 1920 by 1080 reference and locks the screen to landscape. It
 * repeats that setup whenever the aspect ratio later moves by more than 0.1.
 */
using UnityEngine;
using UnityEngine.UI;

public class DxUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject victoryPanel;

    [Header("UI元素")]
    public Button startButton;
    public Text levelText;

    [Header("屏幕适配设置")]
    public CanvasScaler canvasScaler;

    // 单例实例
    public static DxUIManager Instance { get; private set; }

    // 优化：UI面板状态管理
    private GameObject currentActivePanel;
    /// <summary>
    /// Width over height as of the last adaptation. OnRectTransformDimensionsChange compares
    /// against it.
    /// </summary>
    private float currentScreenRatio;
    private readonly Vector2 baseResolution = new Vector2(1920, 1080);

    /// <summary>
    /// Only the first instance runs screen adaptation, and later ones destroy their GameObject. The
    /// button listener and the first panel are set up in Start.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            InitializeScreenAdaptation();
            return;
        }

        Destroy(gameObject);
    }

    private void Start()
    {
        InitializeUI();
    }

    /// <summary>
    /// Picks the match value against the reference ratio of about 1.78, with a 10% band on each
    /// side. Above about 1.96 (2400 by 1080 gives 2.22) it matches height, below 1.6 (1024 by 768
    /// gives 1.33) it matches width, and in between it blends both at 0.5.
    /// </summary>
    private void InitializeScreenAdaptation()
    {
        // 优化：获取当前屏幕比例
        currentScreenRatio = (float)Screen.width / Screen.height;

        // 确保CanvasScaler存在并正确设置
        if (canvasScaler == null)
        {
            canvasScaler = GetComponent<CanvasScaler>();
        }

        if (canvasScaler != null)
        {
            // 使用缩放模式以适应不同屏幕尺寸
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = baseResolution;

            // 计算最佳匹配方向
            float screenRatio = baseResolution.x / baseResolution.y;
            if (currentScreenRatio > screenRatio * 1.1f)
            {
                // 如果屏幕更宽，则以高度为基准
                canvasScaler.matchWidthOrHeight = 1f;
            }
            else if (currentScreenRatio < screenRatio * 0.9f)
            {
                // 如果屏幕更高，则以宽度为基准
                canvasScaler.matchWidthOrHeight = 0f;
            }
            else
            {
                // 如果比例接近，则平衡宽高
                canvasScaler.matchWidthOrHeight = 0.5f;
            }
        }

        // 优化：设置屏幕方向
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        // Autorotation is allowed only between the two landscape orientations.
        Screen.autorotateToLandscapeLeft = true;
        Screen.autorotateToLandscapeRight = true;
        Screen.autorotateToPortrait = false;
        Screen.autorotateToPortraitUpsideDown = false;
    }

    /// <summary>
    /// DxGameManager's Menu state also calls ShowStartPanel, which is harmless because ShowPanel
    /// returns early when the panel is already current.
    /// </summary>
    private void InitializeUI()
    {
        // 添加按钮事件
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClicked);
            // 优化：确保按钮适配触摸
            OptimizeButtonForTouch(startButton);
        }

        // 初始化UI状态
        ShowStartPanel();
    }

    /// <summary>
    /// 优化按钮以适应触摸屏
    /// </summary>
    private void OptimizeButtonForTouch(Button button)
    {
        if (button == null)
            return;

        // 确保按钮足够大以适应触摸
        RectTransform rect = button.GetComponent<RectTransform>();

        if (rect != null)
        {
            Vector2 sizeDelta = rect.sizeDelta;
            float minTouchSize = 120f; // 最小触摸尺寸

            // Grows the button by one uniform factor, the smaller of the two needed, so its aspect
            // ratio is kept even if one side stays under 120. Example: 100 by 60 needs 1.2 and
            // 2.0, so it becomes 120 by 72. When both sides are zero, the factor is infinite and
            // the size is left alone.
            if (sizeDelta.x < minTouchSize ||
                sizeDelta.y < minTouchSize)
            {
                // 计算比例缩放
                float scaleX = Mathf.Max(1f, minTouchSize / sizeDelta.x);
                float scaleY = Mathf.Max(1f, minTouchSize / sizeDelta.y);
                float scale = Mathf.Min(scaleX, scaleY);

                if (!float.IsInfinity(scale))
                    rect.sizeDelta = sizeDelta * scale;
            }
        }

        // 优化按钮颜色过渡
        ColorBlock colors = button.colors;
        colors.fadeDuration = 0.1f; // 加快颜色过渡以提高响应性
        button.colors = colors;
    }

    public void ShowStartPanel()
    {
        ShowPanel(startPanel);
    }

    public void ShowGamePanel()
    {
        ShowPanel(gamePanel);
    }

    public void ShowVictoryPanel()
    {
        SetPanelActive(victoryPanel, true);
    }

    public void HideVictoryPanel()
    {
        SetPanelActive(victoryPanel, false);
    }

    /// <summary>
    /// The victory panel is never stored as currentActivePanel. It is forced off whenever another
    /// panel is shown, so switching to the game or start panel also ends a victory overlay.
    /// </summary>
    private void ShowPanel(GameObject targetPanel)
    {
        // 优化：避免重复显示相同的面板
        if (targetPanel == currentActivePanel)
            return;

        // 优化：使用更高效的面板状态管理
        if (currentActivePanel != null)
        {
            SetPanelActive(currentActivePanel, false);
        }

        SetPanelActive(targetPanel, true);
        currentActivePanel = targetPanel;

        // 优化：确保胜利面板不会错误地显示
        if (targetPanel != victoryPanel)
        {
            SetPanelActive(victoryPanel, false);
        }
    }

    public void UpdateLevelText(int level)
    {
        if (levelText != null)
        {
            // 优化：文本未变化时不重复赋值
            string newText = $"第 {level} 关";

            if (levelText.text != newText)
            {
                levelText.text = newText;
            }
        }
    }

    /// <summary>
    /// 安全地设置面板激活状态
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // Reading activeSelf first avoids calling SetActive with the value the panel already has.
        // Null panels are ignored.
        if (panel != null && panel.activeSelf != active)
        {
            panel.SetActive(active);
        }
    }

    // 按钮事件处理
    private void OnStartButtonClicked()
    {
        if (DxGameManager.Instance != null)
        {
            DxGameManager.Instance.SetGameState(DxGameManager.GameState.Playing);
        }
    }

    // 游戏中重新挑战按钮处理
    public void OnRestartButtonClicked()
    {
        if (DxGameManager.Instance != null)
        {
            DxGameManager.Instance.RestartLevel();
        }
    }

    // 返回主页按钮处理
    public void OnBackToMenuButtonClicked()
    {
        if (DxGameManager.Instance != null)
        {
            DxGameManager.Instance.BackToMenu();
        }
    }

    /// <summary>
    /// 监听屏幕分辨率变化
    /// </summary>
    private void OnRectTransformDimensionsChange()
    {
        // 优化：检测屏幕尺寸变化并重新适配
        if (Screen.width > 0 && Screen.height > 0)
        {
            // Unity calls this when this object's RectTransform changes size. A ratio change from
            // 1.78 to 2.0 (a difference of 0.22) re-runs the adaptation, while jitter under 0.1 is
            // ignored.
            float newRatio = (float)Screen.width / Screen.height;

            // 检查比例是否发生显著变化
            if (Mathf.Abs(newRatio - currentScreenRatio) > 0.1f)
            {
                currentScreenRatio = newRatio;
                InitializeScreenAdaptation();
            }
        }
    }

    /// <summary>
    /// 优化：获取当前活跃面板
    /// </summary>
    public GameObject GetCurrentActivePanel()
    {
        return currentActivePanel;
    }

    /// <summary>
    /// 优化：检查面板是否处于活跃状态
    /// </summary>
    public bool IsPanelActive(GameObject panel)
    {
        return panel != null && panel.activeSelf;
    }

    /// <summary>
    /// Clears the static Instance only when it is this object. RemoveAllListeners drops listeners
    /// added from code, such as the one from InitializeUI, but not ones assigned in the Inspector.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }

        // 优化：清理事件监听器
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }

        // 优化：清理引用
        currentActivePanel = null;
    }
}
