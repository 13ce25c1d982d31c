/*
 * Switches the start, game, victory and fail panels so that at most one is active at a time, and
 * routes the start, next-level and retry buttons to eldavioGameManager. Each button handler shows
 * the game panel first, then asks the manager singleton to start, advance or restart a level.
 * Awake keeps a single instance, wires the buttons and opens on the start panel; Cleanup removes
 * the button listeners again.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理器
/// </summary>
public class eldavioUIManager : MonoBehaviour
{
    [Header("面板设置")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject victoryPanel;  // 胜利界面
    [SerializeField] private GameObject failPanel;  // 失败界面
    
    [Header("按钮设置")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button nextLevelButton;  // 下一关按钮（胜利界面）
    [SerializeField] private Button retryButton;  // 重试按钮（失败界面）
    
    [Header("胜利界面")]
    [SerializeField] private Image victoryImage;  // 胜利界面图片（可选，如果 victoryPanel 本身就是图片，可以留空）
    
    [Header("关卡提示")]
    [SerializeField] private Text levelText;

    // 单例
    public static eldavioUIManager Instance { get; private set; }

    /// <summary>
    /// A duplicate destroys its GameObject before wiring any buttons, so only the kept instance
    /// attaches listeners.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        InitializeUI();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    void InitializeUI()
    {
        // 设置按钮事件
        if (startButton != null)
        {
            // Calling RemoveAllListeners before AddListener leaves each button with a single
            // runtime handler if this runs again. Listeners assigned in the Inspector are not
            // removed by it.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClicked);
        }

        if (nextLevelButton != null)
        {
            nextLevelButton.onClick.RemoveAllListeners();
            nextLevelButton.onClick.AddListener(OnNextLevelButtonClicked);
        }

        if (retryButton != null)
        {
            retryButton.onClick.RemoveAllListeners();
            retryButton.onClick.AddListener(OnRetryButtonClicked);
        }

        // 初始显示开始界面
        ShowStartPanel();
    }

    /// <summary>
    /// 显示开始界面
    /// </summary>
    public void ShowStartPanel()
    {
        // SetPanelActive skips unassigned panels, so a missing panel does not stop the others from
        // switching.
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(victoryPanel, false);
        SetPanelActive(failPanel, false);
    }

    /// <summary>
    /// 显示游戏界面
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(victoryPanel, false);
        SetPanelActive(failPanel, false);
    }

    /// <summary>
    /// 显示胜利界面
    /// </summary>
    public void ShowVictoryPanel(int currentLevel)
    {
        // The other panels are hidden before the null check, so a missing victoryPanel logs an
        // error and leaves no panel visible.
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(failPanel, false);
        
        // 如果没有设置 victoryPanel，直接报错（不应该发生）
        if (victoryPanel == null)
        {
            Debug.LogError("[eldavioUIManager] 错误：胜利面板对象未设置！请在 Inspector 中设置 victoryPanel 对象。");
            return;
        }
        
        SetPanelActive(victoryPanel, true);
        if (victoryImage != null)
        {
            victoryImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 显示失败界面
    /// </summary>
    public void ShowFailPanel()
    {
        // As with victory, the other panels are hidden even when failPanel is missing.
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(victoryPanel, false);
        
        // 如果没有设置 failPanel，直接报错（不应该发生）
        if (failPanel == null)
        {
            Debug.LogError("[eldavioUIManager] 错误：失败面板对象未设置！请在 Inspector 中设置 failPanel 对象。");
            return;
        }
        
        SetPanelActive(failPanel, true);
    }

    /// <summary>
    /// 设置面板激活状态
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    // ==================== 按钮回调 ====================

    void OnStartButtonClicked()
    {
        // 先切换到游戏面板（隐藏开始界面，显示游戏界面）
        ShowGamePanel();
        
        // 然后开始游戏
        if (eldavioGameManager.Instance != null)
        {
            eldavioGameManager.Instance.StartNewGame();
        }
    }

    void OnNextLevelButtonClicked()
    {
        // 先切换到游戏面板
        ShowGamePanel();
        
        // 然后开始下一关
        if (eldavioGameManager.Instance != null)
        {
            eldavioGameManager.Instance.StartNextLevel();
        }
    }


    /// <summary>
    /// 更新关卡信息
    /// </summary>
    public void UpdateLevelInfo(int level, int patternTypesCount)
    {
        if (levelText != null)
        {
            // The text spans two lines: level 3 with 4 types reads 第 3 关, then a line break, then
            // 动物类型：4 种.
            levelText.text = $"第 {level} 关\n动物类型：{patternTypesCount} 种";
        }
    }

    /// <summary>
    /// 重试按钮回调
    /// </summary>
    void OnRetryButtonClicked()
    {
        // 先切换到游戏面板
        ShowGamePanel();
        
        // 然后重新开始当前关卡
        if (eldavioGameManager.Instance != null)
        {
            eldavioGameManager.Instance.RestartCurrentLevel();
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    public void Cleanup()
    {
        // 移除按钮事件监听
        if (startButton != null)
        {
            // Buttons stay on screen but do nothing until InitializeUI wires them again, and only
            // Awake calls it; panels and Instance are left as they are.
            startButton.onClick.RemoveAllListeners();
        }
        
        if (nextLevelButton != null)
        {
            nextLevelButton.onClick.RemoveAllListeners();
        }
        
        if (retryButton != null)
        {
            retryButton.onClick.RemoveAllListeners();
        }
    }

    void OnDestroy()
    {
        // Only the object holding Instance clears it, so a destroyed duplicate cannot null out the
        // live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
