/*
 * Drives a two-panel Unity UI (a start panel and a game panel, plus a help overlay) around an
 * SkGameManager found in the scene. Initialize resolves references, forces the starting panel
 * visibility and button labels, wires every button and the speed slider to handlers, then takes a
 * snapshot of the game state and writes all labels once. After that, Update polls on an unscaled
 * timer and rewrites labels only when the game state, movement mode, slider value or pattern index
 * has moved since the last poll. Button handlers call into the game manager and switch panels
 * directly, and each click can play a short press-scale coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkUIManager : MonoBehaviour
{
    [Header("开始界面UI")]
    public GameObject startPanel;
    public Button startButton;
    public Text titleText;
    
    [Header("游戏界面UI")]
    public GameObject gamePanel;
    public Button autoButton;
    public Button manualButton;
    public Slider speedSlider;
    public Text speedText;
    public Text modeText;
    public Button backButton;
    
    [Header("信息显示")]
    public Text statusText;
    public Text patternText;
    public Text helpText;
    public GameObject helpPanel;
    public Button helpButton;
    public Button closeHelpButton;
    
    [Header("管理器引用")]
    public SkGameManager gameManager;
    private SkInputController inputController;
    private SkAnimalController animalController;
    private SkAnimalPatternManager patternManager;
    
    [Header("动画设置")]
    public float fadeSpeed = 2f;
    public float buttonAnimSpeed = 0.2f;
    
    // 移动设备优化设置
    [Header("移动设备优化")]
    public bool enablePerformanceMode = true;
    /// <summary>
    /// Also bounds how long a label can lag behind a change; SetPerformanceMode overwrites it with
    /// 0.2 or 0.1.
    /// </summary>
    public float updateInterval = 0.1f; // UI更新间隔(秒)
    public bool enableButtonAnimation = true;
    
    // UI缓存变量（避免每帧更新）
    private string cachedStatusText = "";
    private string cachedPatternText = "";
    private string cachedModeText = "";
    private string cachedSpeedText = "";
    /// <summary>
    /// Slider value recorded at the last poll that counted as a change, compared with a 0.01
    /// tolerance in UpdateUIIfNeeded.
    /// </summary>
    private float lastSpeedValue = 1f;
    /// <summary>
    /// Stays -1 only if InitializeCache finds no pattern manager; the first poll then reads 0 and
    /// counts that as a change, refreshing the labels once.
    /// </summary>
    private int lastPatternIndex = -1;
    
    // 状态变量
    private CanvasGroup startCanvasGroup;
    private CanvasGroup gameCanvasGroup;
    /// <summary>
    /// Guards Initialize so Start and any outside call cannot run it twice, which would add every
    /// button listener a second time; Update also does nothing until it is set.
    /// </summary>
    private bool isInitialized = false;
    private float updateTimer = 0f;
    
    // 游戏状态缓存（用于事件驱动更新）
    private SkGameManager.GameState lastGameState;
    /// <summary>
    /// Like lastGameState, it is replaced with the game manager's current value in InitializeCache
    /// when a manager was found.
    /// </summary>
    private SkGameManager.MovementMode lastMovementMode = SkGameManager.MovementMode.Auto;
    
    void Start()
    {
        Initialize();
    }
    
    /// <summary>
    /// Runs once per instance. InitializeCache takes the snapshots that the first poll compares
    /// against, and UpdateAllCachedTexts then writes every label so they are correct before any
    /// change is detected.
    /// </summary>
    public void Initialize()
    {
        if (isInitialized) return;
        
        Debug.Log("SkUIManager: 开始初始化...");
        
        // 获取组件引用
        if (gameManager == null)
        {
            // The inspector reference wins; the scene search runs only when none was assigned, and
            // a miss is only logged, after which every method that needs gameManager skips its
            // work.
            gameManager = FindObjectOfType<SkGameManager>();
            if (gameManager == null)
            {
                Debug.LogError("SkUIManager: 无法找到SkGameManager组件！");
            }
            else
            {
                Debug.Log("SkUIManager: 找到SkGameManager组件");
            }
        }
        
        // 优化组件查找 - 缓存引用
        inputController = FindObjectOfType<SkInputController>();
        animalController = FindObjectOfType<SkAnimalController>();
        patternManager = FindObjectOfType<SkAnimalPatternManager>();
        
        // 检查关键UI引用
        if (startButton == null)
        {
            Debug.LogError("SkUIManager: startButton引用为空！请在Inspector中设置");
        }
        if (startPanel == null)
        {
            Debug.LogError("SkUIManager: startPanel引用为空！请在Inspector中设置");
        }
        if (gamePanel == null)
        {
            Debug.LogError("SkUIManager: gamePanel引用为空！请在Inspector中设置");
        }
        
        // 设置UI面板的CanvasGroup
        SetupCanvasGroups();
        
        // 设置初始UI状态
        SetupInitialUI();
        
        // 绑定UI事件
        BindUIEvents();
        
        // 初始化UI缓存
        InitializeCache();
        UpdateAllCachedTexts();
        
        isInitialized = true;
        Debug.Log("SkUIManager: 初始化完成");
    }
    
    /// <summary>
    /// Clearing the string caches means any non-empty label text computed next differs from its
    /// cache and is written to the UI.
    /// </summary>
    void InitializeCache()
    {
        // 初始化UI文本缓存
        cachedStatusText = "";
        cachedPatternText = "";
        cachedModeText = "";
        cachedSpeedText = "";
        
        // 初始化游戏状态缓存
        if (gameManager != null)
        {
            lastGameState = gameManager.GetCurrentState();
            lastMovementMode = gameManager.GetCurrentMode();
        }
        
        // 初始化UI值缓存
        if (speedSlider != null)
        {
            lastSpeedValue = speedSlider.value;
        }
        
        if (patternManager != null)
        {
            lastPatternIndex = patternManager.GetCurrentPatternIndex();
        }
    }
    
    /// <summary>
    /// Ensures each assigned panel carries a CanvasGroup, reusing an existing one and adding one
    /// only when absent.
    /// </summary>
    void SetupCanvasGroups()
    {
        if (startPanel != null)
        {
            startCanvasGroup = startPanel.GetComponent<CanvasGroup>();
            if (startCanvasGroup == null)
            {
                startCanvasGroup = startPanel.AddComponent<CanvasGroup>();
            }
        }
        
        if (gamePanel != null)
        {
            gameCanvasGroup = gamePanel.GetComponent<CanvasGroup>();
            if (gameCanvasGroup == null)
            {
                gameCanvasGroup = gamePanel.AddComponent<CanvasGroup>();
            }
        }
    }
    
    /// <summary>
    /// Forces the start screen whatever the scene's saved state: start panel shown, game and help
    /// panels hidden.
    /// </summary>
    void SetupInitialUI()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
        
        if (helpPanel != null)
        {
            helpPanel.SetActive(false);
        }
        
        // 设置按钮文本
        SetButtonText(autoButton, "自动");
        SetButtonText(manualButton, "手动");
        SetButtonText(startButton, "开始游戏");
        SetButtonText(backButton, "返回");
        SetButtonText(helpButton, "帮助");
        SetButtonText(closeHelpButton, "关闭");
        
        // 设置标题
        if (titleText != null)
        {
            titleText.text = "颜色重叠游戏";
        }
    }
    
    /// <summary>
    /// Writes to the first Text that GetComponentInChildren finds on the button or its children; a
    /// missing button or Text is skipped without a message.
    /// </summary>
    void SetButtonText(Button button, string text)
    {
        if (button != null)
        {
            Text buttonText = button.GetComponentInChildren<Text>();
            if (buttonText != null)
            {
                buttonText.text = text;
            }
        }
    }
    
    /// <summary>
    /// Listeners are only added here, so this must run once per instance; the isInitialized guard
    /// in Initialize ensures that.
    /// </summary>
    void BindUIEvents()
    {
        Debug.Log("SkUIManager: 开始绑定UI事件...");
        
        // 开始按钮事件
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClick);
            Debug.Log("SkUIManager: 已绑定开始按钮事件");
        }
        else
        {
            Debug.LogWarning("SkUIManager: startButton为空，无法绑定事件");
        }
        
        // 游戏中按钮事件
        if (autoButton != null)
            autoButton.onClick.AddListener(OnAutoButtonClick);
            
        if (manualButton != null)
            manualButton.onClick.AddListener(OnManualButtonClick);
            
        if (backButton != null)
            backButton.onClick.AddListener(OnBackButtonClick);
            
        if (helpButton != null)
            helpButton.onClick.AddListener(OnHelpButtonClick);
            
        if (closeHelpButton != null)
            closeHelpButton.onClick.AddListener(OnCloseHelpButtonClick);
            
        // 速度滑块事件
        if (speedSlider != null)
            speedSlider.onValueChanged.AddListener(OnSpeedChanged);
        
        Debug.Log("SkUIManager: UI事件绑定完成");
    }
    
    void Update()
    {
        if (!isInitialized) return;
        
        // 使用unscaledDeltaTime确保UI在暂停时也能更新
        updateTimer += Time.unscaledDeltaTime;
        
        // 移动设备优化：限制UI更新频率
        if (updateTimer >= updateInterval)
        {
            // Resetting to zero rather than subtracting the interval drops the overshoot, so at 60
            // fps with the default 0.1 s a poll happens roughly every six or seven frames.
            updateTimer = 0f;
            UpdateUIIfNeeded();
        }
    }
    
    /// <summary>
    /// Compares four current readings with the previous poll's snapshots, updates each snapshot
    /// that moved, and triggers a single full UpdateAllCachedTexts if any moved. Without a game
    /// manager nothing is polled.
    /// </summary>
    void UpdateUIIfNeeded()
    {
        if (gameManager == null) return;
        
        // 只在状态真正改变时更新UI
        bool needsUpdate = false;
        
        // 检查游戏状态
        var currentGameState = gameManager.GetCurrentState();
        var currentMode = gameManager.GetCurrentMode();
        // A missing slider or pattern manager reads as speed 1 and pattern 0, so after the first
        // poll its absence never registers as a change.
        var currentSpeed = speedSlider != null ? speedSlider.value : 1f;
        var currentPattern = patternManager != null ? patternManager.GetCurrentPatternIndex() : 0;
        
        // 比较状态变化
        if (currentGameState != lastGameState)
        {
            lastGameState = currentGameState;
            needsUpdate = true;
        }
        
        if (currentMode != lastMovementMode)
        {
            lastMovementMode = currentMode;
            needsUpdate = true;
        }
        
        // Small moves accumulate against the stored snapshot: from 1.00, a slider at 1.005 does
        // not count, while 1.02 does and becomes the new snapshot.
        if (Mathf.Abs(currentSpeed - lastSpeedValue) > 0.01f) // 避免浮点精度问题
        {
            lastSpeedValue = currentSpeed;
            needsUpdate = true;
        }
        
        if (currentPattern != lastPatternIndex)
        {
            lastPatternIndex = currentPattern;
            needsUpdate = true;
        }
        
        // 只在需要时更新UI
        if (needsUpdate)
        {
            UpdateAllCachedTexts();
        }
    }
    
    /// <summary>
    /// Each step guards its own null references; apart from the mode buttons and the help text,
    /// each writes its label only when the new text differs from its cache.
    /// </summary>
    void UpdateAllCachedTexts()
    {
        UpdateModeDisplay();
        UpdateModeButtons();
        UpdateStatusDisplay();
        UpdateSpeedDisplay();
        UpdatePatternDisplay();
        UpdateHelpText();
    }
    
    void UpdateModeDisplay()
    {
        if (modeText == null || gameManager == null) return;
        
        string newModeText = gameManager.GetCurrentMode() == SkGameManager.MovementMode.Auto ? 
            "当前模式：自动" : "当前模式：手动";
            
        if (newModeText != cachedModeText)
        {
            modeText.text = newModeText;
            cachedModeText = newModeText;
        }
    }
    
    /// <summary>
    /// Gives the button of the current mode a green normal colour and the other button white; it
    /// runs on every refresh with no cache.
    /// </summary>
    void UpdateModeButtons()
    {
        if (gameManager == null) return;
        
        bool isAutoMode = gameManager.GetCurrentMode() == SkGameManager.MovementMode.Auto;
        
        if (autoButton != null)
        {
            // Button.colors is a ColorBlock struct, so it is copied, changed and assigned back;
            // editing the copy alone would not affect the button.
            var colors = autoButton.colors;
            colors.normalColor = isAutoMode ? new Color(0.2f, 0.8f, 0.2f) : Color.white;
            autoButton.colors = colors;
        }
        
        if (manualButton != null)
        {
            var colors = manualButton.colors;
            colors.normalColor = !isAutoMode ? new Color(0.2f, 0.8f, 0.2f) : Color.white;
            manualButton.colors = colors;
        }
    }
    
    /// <summary>
    /// Picks a message from the game state, refined by movement mode while Playing; a state without
    /// a case, or a missing game manager, yields an empty message.
    /// </summary>
    void UpdateStatusDisplay()
    {
        if (statusText == null) return;
        
        string newStatusText = "";
        if (gameManager != null)
        {
            SkGameManager.GameState state = gameManager.GetCurrentState();
            switch (state)
            {
                case SkGameManager.GameState.StartMenu:
                    newStatusText = "欢迎来到颜色重叠游戏！";
                    break;
                case SkGameManager.GameState.Playing:
                    if (gameManager.GetCurrentMode() == SkGameManager.MovementMode.Auto)
                        newStatusText = "自动模式：观察颜色混合效果";
                    else
                        newStatusText = "手动模式：触摸屏幕控制重叠";
                    break;
                case SkGameManager.GameState.Paused:
                    newStatusText = "游戏已暂停";
                    break;
            }
        }
        
        if (newStatusText != cachedStatusText)
        {
            statusText.text = newStatusText;
            cachedStatusText = newStatusText;
        }
    }
    
    void UpdateSpeedDisplay()
    {
        if (speedText == null || speedSlider == null) return;
        
        // Shows the slider value with one decimal, e.g. 1.5 becomes 1.5x and 2.04 becomes 2.0x.
        string newSpeedText = $"速度: {speedSlider.value:F1}x";
        if (newSpeedText != cachedSpeedText)
        {
            speedText.text = newSpeedText;
            cachedSpeedText = newSpeedText;
        }
    }
    
    void UpdatePatternDisplay()
    {
        if (patternText == null || patternManager == null) return;
        
        string patternName = patternManager.GetCurrentPatternName();
        int currentIndex = patternManager.GetCurrentPatternIndex();
        int totalPatterns = patternManager.GetPatternCount();
        
        // The pattern index is zero-based, so index 0 out of 4 patterns is shown as (1/4).
        string newPatternText = $"图案: {patternName} ({currentIndex + 1}/{totalPatterns})";
        if (newPatternText != cachedPatternText)
        {
            patternText.text = newPatternText;
            cachedPatternText = newPatternText;
        }
    }
    
    /// <summary>
    /// The help text is fixed and is reassigned on every refresh rather than compared with a cache.
    /// </summary>
    void UpdateHelpText()
    {
        if (helpText == null) return;
        
        helpText.text = "操作说明：\n" +
                       "• 自动模式：观察颜色自动混合效果\n" +
                       "• 手动模式：点击屏幕左右两侧控制红蓝图案重叠\n" +
                       "• 键盘上下方向键切换图案\n" +
                       "• 拖动速度滑块调整动画速度";
    }
    
    // 按钮事件处理方法
    void OnStartButtonClick()
    {
        // Panels are switched here, right after StartGame, rather than by the state poll; if
        // gameManager is missing, the game does not start and the panels stay as they are.
        Debug.Log("SkUIManager: 开始游戏按钮点击");
        AnimateButton(startButton);
        
        if (gameManager != null)
        {
            Debug.Log("SkUIManager: 正在调用gameManager.StartGame()");
            gameManager.StartGame();
            // 直接切换UI状态，不依赖事件系统
            if (startPanel != null)
            {
                startPanel.SetActive(false);
                Debug.Log("SkUIManager: 已隐藏开始面板");
            }
            
            if (gamePanel != null)
            {
                gamePanel.SetActive(true);
                Debug.Log("SkUIManager: 已显示游戏面板");
            }
        }
        else
        {
            Debug.LogError("SkUIManager: gameManager引用为空！无法开始游戏");
        }
    }
    
    /// <summary>
    /// The mode change reaches the mode label, status text and button colours on the next poll that
    /// sees the new mode.
    /// </summary>
    void OnAutoButtonClick()
    {
        Debug.Log("自动模式按钮点击");
        AnimateButton(autoButton);
        
        if (gameManager != null)
        {
            gameManager.SetMovementMode(SkGameManager.MovementMode.Auto);
        }
    }
    
    void OnManualButtonClick()
    {
        Debug.Log("手动模式按钮点击");
        AnimateButton(manualButton);
        
        if (gameManager != null)
        {
            gameManager.SetMovementMode(SkGameManager.MovementMode.Manual);
        }
    }
    
    void OnBackButtonClick()
    {
        Debug.Log("返回按钮点击");
        AnimateButton(backButton);
        
        if (gameManager != null)
        {
            // Mirrors the start handler: ReturnToStart is called first, then the game panel is
            // hidden and the start panel shown; with no game manager the click only animates.
            gameManager.ReturnToStart();
            // 直接切换UI状态，不依赖事件系统
            if (gamePanel != null)
            {
                gamePanel.SetActive(false);
            }
            
            if (startPanel != null)
            {
                startPanel.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// Opening help only activates the overlay; the start and game panels keep their current
    /// visibility.
    /// </summary>
    void OnHelpButtonClick()
    {
        Debug.Log("帮助按钮点击");
        AnimateButton(helpButton);
        
        if (helpPanel != null)
        {
            helpPanel.SetActive(true);
        }
    }
    
    void OnCloseHelpButtonClick()
    {
        Debug.Log("关闭帮助按钮点击");
        AnimateButton(closeHelpButton);
        
        if (helpPanel != null)
        {
            helpPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// Forwards the raw slider value at once; the speed label catches up on the next poll that sees
    /// a change beyond 0.01.
    /// </summary>
    void OnSpeedChanged(float value)
    {
        if (animalController != null)
        {
            animalController.SetSpeed(value);
        }
    }
    
    // 简单的按钮动画效果
    void AnimateButton(Button button)
    {
        // The coroutine runs on this manager; after SetPerformanceMode(true) turns animation off,
        // clicks show no press effect.
        if (!enableButtonAnimation || button == null) return;
        StartCoroutine(ButtonScaleAnimation(button.transform));
    }
    
    /// <summary>
    /// Scales the button to 95% over the first half of buttonAnimSpeed and back over the second
    /// half, on unscaled time; with the default 0.2 s each half lasts 0.1 s. If buttonAnimSpeed is
    /// zero or negative, both loops are skipped and only the final reset runs.
    /// </summary>
    System.Collections.IEnumerator ButtonScaleAnimation(Transform buttonTransform)
    {
        Vector3 originalScale = buttonTransform.localScale;
        Vector3 pressedScale = originalScale * 0.95f;
        
        // 使用unscaledDeltaTime确保按钮动画在暂停时也能工作
        float timer = 0f;
        
        while (timer < buttonAnimSpeed / 2)
        {
            timer += Time.unscaledDeltaTime;
            // On the last frame of a half, t can pass 1; Vector3.Lerp clamps it, so the scale does
            // not go past the pressed or original size.
            float t = timer / (buttonAnimSpeed / 2);
            buttonTransform.localScale = Vector3.Lerp(originalScale, pressedScale, t);
            yield return null;
        }
        
        timer = 0f;
        while (timer < buttonAnimSpeed / 2)
        {
            timer += Time.unscaledDeltaTime;
            float t = timer / (buttonAnimSpeed / 2);
            buttonTransform.localScale = Vector3.Lerp(pressedScale, originalScale, t);
            yield return null;
        }
        
        // Ends on the exact scale captured at the start, however the last frame's step landed.
        buttonTransform.localScale = originalScale;
    }
    
    // 公共方法：移动设备性能优化切换
    public void SetPerformanceMode(bool enabled)
    {
        // Overwrites the inspector values: enabled gives 0.2 s polls with no button animation, and
        // disabled gives 0.1 s polls with animation.
        enablePerformanceMode = enabled;
        
        if (enabled)
        {
            // 性能模式：降低更新频率
            updateInterval = 0.2f;
            enableButtonAnimation = false;
        }
        else
        {
            // 标准模式：正常更新频率
            updateInterval = 0.1f;
            enableButtonAnimation = true;
        }
        
        Debug.Log($"UI性能模式: {(enabled ? "启用" : "禁用")}，更新间隔: {updateInterval}s");
    }
    
    // 公共方法：强制更新UI缓存
    public void ForceUpdateUI()
    {
        // Rewrites the labels without touching the poll snapshots, so the next poll still compares
        // against the older values.
        UpdateAllCachedTexts();
    }
    
    void OnDestroy()
    {
        Debug.Log("SkUIManager已清理");
    }
}
