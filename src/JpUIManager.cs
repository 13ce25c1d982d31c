/*
 * Shows either the start panel or the game panel, writes the score through a format string, and
 * starts the game from the start button. Missing Inspector references are filled in Awake by name
 * and by searching the panels' children, and the start button is wired in Start. The game manager
 * calls ShowStartPanel, ShowGamePanel and UpdateScore as the game state changes. A cached copy of
 * the last score text lets repeated updates skip rewriting the Text component.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 接苹果游戏UI管理器 - 管理游戏界面显示和交互
/// </summary>
public class JpUIManager : MonoBehaviour
{
    [Header("UI设置")]
    [SerializeField] private string gameTitle = "接苹果";
    /// <summary>
    /// Used with string.Format, so {0} is replaced by the score: 20 becomes "分数: 20". A malformed
    /// format makes UpdateScore throw a FormatException.
    /// </summary>
    [SerializeField] private string scoreFormat = "分数: {0}";
    
    [Header("面板引用")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    
    [Header("开始面板UI组件")]
    [SerializeField] private Button startButton;
    [SerializeField] private Text titleText;
    
    [Header("游戏面板UI组件")]
    [SerializeField] private Text scoreText;
    
    // 管理器引用
    private JpGameManager gameManager;
    
    // UI状态缓存
    private string cachedScoreText = "";

    private void Awake()
    {
        // 初始化引用
        gameManager = FindObjectOfType<JpGameManager>();
        // The manager is found by search rather than through JpGameManager.Instance. A missing
        // manager is only logged, and OnStartButtonClicked then logs again instead of starting.
        if (gameManager == null)
        {
            Debug.LogError("[JpUIManager] 找不到JpGameManager组件");
        }
        
        // 初始化UI组件
        InitializeUI();
    }

    private void Start()
    {
        // 设置按钮事件
        SetupButtonEvents();
        
        // 初始状态设置
        ShowStartPanel();
    }
    
    /// <summary>
    /// 初始化UI组件
    /// </summary>
    private void InitializeUI()
    {
        // 自动查找UI面板
        if (startPanel == null)
        {
            // GameObject.Find only finds active objects, so an inactive panel has to be assigned
            // in the Inspector.
            startPanel = GameObject.Find("StartPanel");
            if (startPanel == null)
            {
                Debug.LogWarning("[JpUIManager] 未找到StartPanel，请在Inspector中手动指定");
            }
        }
        
        if (gamePanel == null)
        {
            gamePanel = GameObject.Find("GamePanel");
            if (gamePanel == null)
            {
                Debug.LogWarning("[JpUIManager] 未找到GamePanel，请在Inspector中手动指定");
            }
        }
        
        // 自动查找按钮
        if (startButton == null && startPanel != null)
        {
            // GetComponentInChildren returns the first match in the panel's hierarchy, so the
            // layout decides which button becomes the start button and which Text becomes the
            // title.
            startButton = startPanel.GetComponentInChildren<Button>();
            if (startButton == null)
            {
                Debug.LogWarning("[JpUIManager] 未在StartPanel中找到Button组件");
            }
        }
        
        // 自动查找文本组件
        if (titleText == null && startPanel != null)
        {
            titleText = startPanel.GetComponentInChildren<Text>();
        }
        
        if (scoreText == null && gamePanel != null)
        {
            // Likewise, the first Text under GamePanel becomes the score display.
            scoreText = gamePanel.GetComponentInChildren<Text>();
            if (scoreText == null)
            {
                Debug.LogWarning("[JpUIManager] 未在GamePanel中找到Text组件");
            }
        }
        
        // 设置标题文本
        if (titleText != null)
        {
            titleText.text = gameTitle;
        }
    }
    
    /// <summary>
    /// 设置按钮事件
    /// </summary>
    private void SetupButtonEvents()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            // Listeners are attached in Start, after Awake has had the chance to find the button.
            startButton.onClick.AddListener(OnStartButtonClicked);
        }
    }
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        if (startPanel != null)
        {
            // ShowStartPanel and ShowGamePanel are exact opposites; a missing panel is skipped, so
            // only the one that exists toggles.
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
    }
    
    /// <summary>
    /// 隐藏所有面板
    /// </summary>
    public void HideAllPanels()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 更新分数显示
    /// </summary>
    /// <param name="score">当前分数</param>
    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            string newText = string.Format(scoreFormat, score);
            // The text is written only when the formatted string differs from the last one
            // written, so reporting the same score twice touches the Text once.
            if (cachedScoreText != newText)
            {
                cachedScoreText = newText;
                scoreText.text = cachedScoreText;
            }
        }
    }
    
    /// <summary>
    /// 重置分数显示
    /// </summary>
    public void ResetScore()
    {
        // This goes through the cache like any update, so it writes only if the text was not
        // already showing zero.
        UpdateScore(0);
    }
    
    /// <summary>
    /// 开始按钮点击事件
    /// </summary>
    private void OnStartButtonClicked()
    {
        if (gameManager != null)
        {
            gameManager.StartGame();
        }
        else
        {
            Debug.LogError("[JpUIManager] 游戏管理器引用丢失，无法开始游戏");
        }
    }
    
    /// <summary>
    /// 设置游戏标题
    /// </summary>
    /// <param name="title">游戏标题</param>
    public void SetGameTitle(string title)
    {
        gameTitle = title;
        
        if (titleText != null)
        {
            titleText.text = gameTitle;
        }
    }
    
    /// <summary>
    /// 设置分数显示格式
    /// </summary>
    /// <param name="format">格式字符串</param>
    public void SetScoreFormat(string format)
    {
        scoreFormat = format;
        cachedScoreText = ""; // 清除缓存，强制重新渲染
        
        // Without a manager, the new format appears only on the next UpdateScore call.
        if (gameManager != null)
        {
            UpdateScore(gameManager.CurrentScore);
        }
    }
    
    /// <summary>
    /// 验证UI组件
    /// </summary>
    /// <returns>所有必需组件是否都存在</returns>
    public bool ValidateUIComponents()
    {
        // Every reference is checked and logged, even after the first failure; the title text is
        // not part of the check.
        bool isValid = true;
        
        if (startPanel == null)
        {
            Debug.LogError("[JpUIManager] StartPanel引用缺失");
            isValid = false;
        }
        
        if (gamePanel == null)
        {
            Debug.LogError("[JpUIManager] GamePanel引用缺失");
            isValid = false;
        }
        
        if (startButton == null)
        {
            Debug.LogError("[JpUIManager] StartButton引用缺失");
            isValid = false;
        }
        
        if (scoreText == null)
        {
            Debug.LogError("[JpUIManager] ScoreText引用缺失");
            isValid = false;
        }
        
        return isValid;
    }
    
    /// <summary>
    /// ContextMenu adds this entry to the component's menu in the Inspector, so the check can be
    /// run in the editor.
    /// </summary>
    [ContextMenu("验证UI组件")]
    private void ValidateComponents()
    {
        ValidateUIComponents();
    }
}
