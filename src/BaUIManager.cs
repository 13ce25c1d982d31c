/*
 * Switches among the menu, game and game-over panels, shows level and score text, and plays UI
 * sound clips. It forwards button presses and the Escape key to BaGameManager's state machine.
 * Other code reaches it through the static Instance to call ShowMenu, ShowGameUI, ShowGameOverUI
 * and UpdateLevelText, and BaScoreManager also uses its level-up sound. Start sets up audio,
 * canvas scaling and button listeners. It then makes sure the two level texts exist, finding them
 * under gamePanel by name or building new ones. Unlike the score manager, it is not kept across
 * scene loads.
 */
using UnityEngine;
using UnityEngine.UI;

public class BaUIManager : MonoBehaviour
{
    /// <summary>
    /// Cleared in OnDestroy, so callers null-check it before use.
    /// </summary>
    public static BaUIManager Instance { get; private set; }
    /// <summary>
    /// Stays true in the shown code; HandleAndroidBackKey returns early when it is false.
    /// </summary>
    private bool canHandleBackKey = true;

    [Header("UI面板")]
    public GameObject menuPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;

    [Header("UI元素")]
    public Button startButton;
    public Button restartButton;
    public Button dropButton;
    public Text currentLevelText;
    public Text highestLevelText;
    public Text finalScoreText;

    [Header("音效")]
    public AudioClip buttonClickSound;
    public AudioClip dropSound;
    public AudioClip levelUpSound;
    public AudioClip gameOverSound;

    private AudioSource audioSource;
    private Canvas canvas;
    private CanvasScaler canvasScaler;

    private void Awake()
    {
        // Duplicates destroy themselves; because this object is not marked DontDestroyOnLoad, each
        // scene can bring its own instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void Start()
    {
        
        // 获取音频源组件
        audioSource = GetComponent<AudioSource>();
        // Falls back to a newly added AudioSource so PlaySound always has a source to play
        // through.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // 获取Canvas和CanvasScaler组件
        canvas = GetComponentInParent<Canvas>();
        // Scaling is applied only when a Canvas is found on this object or above it; a Canvas
        // without a CanvasScaler is tolerated by SetupUIScaling.
        if (canvas != null)
        {
            canvasScaler = canvas.GetComponent<CanvasScaler>();
            SetupUIScaling();
        }
        
        // 设置按钮点击事件
        SetupButtonListeners();
        
        // 检查并创建缺失的UI文本
        CheckAndCreateUITexts();
    }
    

    
    private void Update()
    {
        // 处理安卓返回键
        HandleAndroidBackKey();
    }
    
    /// <summary>
    /// Overrides any scaler values set in the Inspector with a 1920x1080 reference resolution.
    /// </summary>
    private void SetupUIScaling()
    {
        if (canvasScaler != null)
        {
            // 设置为基于屏幕尺寸的缩放模式
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            // 设置参考分辨率
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
            // 设置匹配模式
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            // 设置匹配权重（0.5 表示既考虑宽度也考虑高度）
            canvasScaler.matchWidthOrHeight = 0.5f;
        }
    }
    
    private void HandleAndroidBackKey()
    {
        if (!canHandleBackKey) return;
    
        // 检测返回键（安卓返回键对应Escape）
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 触发返回操作
            HandleBackKeyPressed();
        }
    }

    /// <summary>
    /// Playing and GameOver both return to Menu, and Menu quits the application; any other state
    /// does nothing. Application.Quit has no effect in the editor.
    /// </summary>
    private void HandleBackKeyPressed()
    {
        if (BaGameManager.Instance == null) return;
        
        // 根据当前游戏状态执行不同的返回逻辑
        switch (BaGameManager.Instance.CurrentState)
        {
            case BaGameManager.GameState.Playing:
                // 游戏中返回菜单
                BaGameManager.Instance.ChangeState(BaGameManager.GameState.Menu);
                break;
            case BaGameManager.GameState.GameOver:
                // 游戏结束返回菜单
                BaGameManager.Instance.ChangeState(BaGameManager.GameState.Menu);
                break;
            case BaGameManager.GameState.Menu:
                // 主菜单退出游戏
                Application.Quit();
                break;
        }
    }

    /// <summary>
    /// Listeners are added once in Start; OnDestroy later calls RemoveAllListeners, which also
    /// drops listeners added elsewhere on these buttons.
    /// </summary>
    private void SetupButtonListeners()
    {
        if (startButton != null)
            startButton.onClick.AddListener(OnStartButtonClick);
        
        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartButtonClick);
        
        if (dropButton != null)
            dropButton.onClick.AddListener(OnDropButtonClick);
    }
    
    // 显示主菜单
    public void ShowMenu()
    {
        SetPanelActive(menuPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
        
        // 隐藏下落按钮
        if (dropButton != null)
        {
            dropButton.gameObject.SetActive(false);
        }
    }
    
    // 显示游戏界面
    public void ShowGameUI()
    {
        SetPanelActive(menuPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
        
        // 显示下落按钮
        if (dropButton != null)
        {
            dropButton.gameObject.SetActive(true);
        }

        // 确保层数文本显示
        if (BaGameManager.Instance != null)
        {
            // Shows 0 as the current level; because currentLevel is 0, UpdateLevelText plays no
            // sound here.
            UpdateLevelText(0, BaGameManager.Instance.HighestLevel);
        }
    }
    
    // 显示游戏结束界面
    public void ShowGameOverUI(int finalScore)
    {
        SetPanelActive(menuPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, true);
        
        // 隐藏下落按钮
        if (dropButton != null)
        {
            dropButton.gameObject.SetActive(false);
        }
        
        // 设置最终分数
        if (finalScoreText != null)
        {
            // The score is shown exactly as passed in by the caller.
            finalScoreText.text = $"你建造了 {finalScore} 层楼！";
        }
        
        // 播放游戏结束音效
        PlayGameOverSound();
    }
    
    // 更新层数文本
    public void UpdateLevelText(int currentLevel, int highestLevel)
    {
        // 检查并创建缺失的UI文本（防止在场景切换后引用丢失）
        CheckAndCreateUITexts();
        
        // Each text is re-activated on every update, in case something hid it.
        if (currentLevelText != null)
        {
            currentLevelText.text = $"当前层数: {currentLevel}";
            // 确保文本对象是激活的
            currentLevelText.gameObject.SetActive(true);
        }
        
        if (highestLevelText != null)
        {
            highestLevelText.text = $"历史最高: {highestLevel}";
            // 确保文本对象是激活的
            highestLevelText.gameObject.SetActive(true);
        }
        
        // 播放层数提升音效
        if (currentLevel > 0)
        {
            // Only a positive level plays the sound, so the reset to 0 in ShowGameUI stays silent.
            PlayLevelUpSound();
        }
    }
    
    // 检查并创建缺失的UI文本
    private void CheckAndCreateUITexts()
    {
        // 检查当前层数文本
        if (currentLevelText == null && gamePanel != null)
        {
            // Searches only direct children of gamePanel by exact name. Unity's overloaded null
            // check makes a destroyed Text reference count as null, so a lost reference is looked
            // up again.
            currentLevelText = gamePanel.transform.Find("CurrentLevelText")?.GetComponent<Text>();
            // When no child matches, a new Text is built at anchored position (150, 40); the
            // highest-level text goes at (150, 0), just below it.
            if (currentLevelText == null)
            {
                // 创建缺失的当前层数文本
                currentLevelText = CreateTextElement(gamePanel.transform, "CurrentLevelText", new Vector2(150, 50), new Vector2(150f, 40f), "当前层数: 0");
            }
        }
        
        // 检查最高层数文本
        if (highestLevelText == null && gamePanel != null)
        {
            highestLevelText = gamePanel.transform.Find("HighestLevelText")?.GetComponent<Text>();
            if (highestLevelText == null)
            {
                // 创建缺失的最高层数文本
                highestLevelText = CreateTextElement(gamePanel.transform, "HighestLevelText", new Vector2(150, 50), new Vector2(150f, 0f), "历史最高: 0");
            }
        }
    }
    
    // 创建文本元素
    private Text CreateTextElement(Transform parent, string name, Vector2 size, Vector2 position, string defaultText)
    {
        GameObject textObj = new GameObject(name);
        // Passing false keeps local values, so the anchored position is measured from the parent.
        textObj.transform.SetParent(parent, false);
        
        // Adding a RectTransform replaces the plain Transform, which is needed before sizeDelta
        // and anchoredPosition can be set.
        RectTransform rectTransform = textObj.AddComponent<RectTransform>();
        rectTransform.sizeDelta = size;
        rectTransform.anchoredPosition = position;
        
        Text text = textObj.AddComponent<Text>();
        text.text = defaultText;
        text.font = Resources.GetBuiltinResource<Font>("Arial.ttf");
        text.fontSize = 24;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleLeft;
        
        return text;
    }
    
    // 设置面板激活状态
    private void SetPanelActive(GameObject panel, bool isActive)
    {
        if (panel != null)
        {
            panel.SetActive(isActive);
        }
    }
    
    // 按钮点击事件
    private void OnStartButtonClick()
    {
        // Start and Restart both switch to Playing; the click sound plays even when no game
        // manager exists.
        PlaySound(buttonClickSound);
        if (BaGameManager.Instance != null)
        {
            BaGameManager.Instance.ChangeState(BaGameManager.GameState.Playing);
        }
    }
    
    private void OnRestartButtonClick()
    {
        PlaySound(buttonClickSound);
        if (BaGameManager.Instance != null)
        {
            BaGameManager.Instance.ChangeState(BaGameManager.GameState.Playing);
        }
    }
    
    private void OnDropButtonClick()
    {
        // 模拟按下下落键
        BaObjectController objectController = FindObjectOfType<BaObjectController>();
        // FindObjectOfType searches the scene on every click; with no BaObjectController present,
        // the click does nothing.
        if (objectController != null)
        {
            objectController.SimulateDropInput();
        }
    }
    
    // 播放音效
    public void PlayDropSound()
    {
        PlaySound(dropSound);
    }
    
    public void PlayLevelUpSound()
    {
        PlaySound(levelUpSound);
    }
    
    public void PlayGameOverSound()
    {
        PlaySound(gameOverSound);
    }
    
    private void PlaySound(AudioClip clip)
    {
        // Returns without a sound when either the source or the clip is missing, such as an
        // unassigned clip field.
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
    
    // 清理资源
    private void OnDestroy()
    {
        // Only the live singleton clears Instance and the button listeners.
        if (Instance == this)
        {
            Instance = null;
            
            // 移除按钮事件监听
            if (startButton != null)
                startButton.onClick.RemoveAllListeners();
            
            if (restartButton != null)
                restartButton.onClick.RemoveAllListeners();
            
            if (dropButton != null)
                dropButton.onClick.RemoveAllListeners();
        }
    }
}
