/*
 * Connects the start, pause and return buttons to YaGameManager and swaps between the start and
 * game panels. The swap fades through a YaPanelTransition on the same GameObject when both panels
 * carry a CanvasGroup; otherwise it toggles them with SetActive. Starting initializes the game
 * manager after the panel switch, and returning restarts it.
 */
using UnityEngine;
using UnityEngine.UI;

public class YaUIController : MonoBehaviour
{
    [Header("面板引用")]
    public GameObject startPanel;
    public GameObject gamePanel;
    
    [Header("按钮引用")]
    public Button startButton;
    public Button pauseButton;
    public Button returnButton;
    
    [Header("组件引用")]
    public YaGameManager gameManager;
    /// <summary>
    /// Taken from this GameObject in Awake, not from the Inspector, so a YaPanelTransition placed
    /// elsewhere is not used.
    /// </summary>
    private YaPanelTransition panelTransition;

    void Awake()
    {
        panelTransition = GetComponent<YaPanelTransition>();
    }

    /// <summary>
    /// Panels are set to start-visible and game-hidden here, whatever their state in the scene.
    /// </summary>
    void Start()
    {
        // 初始化UI状态
        if (startPanel != null) startPanel.SetActive(true);
        if (gamePanel != null) gamePanel.SetActive(false);
        
        // 设置按钮监听
        SetupButtonListeners();
    }
    
    private void SetupButtonListeners()
    {
        if (startButton != null) 
            startButton.onClick.AddListener(StartGame);
        
        if (pauseButton != null) 
            pauseButton.onClick.AddListener(TogglePause);
        
        if (returnButton != null) 
            returnButton.onClick.AddListener(ReturnToMainMenu);
    }
    
    public void StartGame()
    {
        // 隐藏开始面板，显示游戏面板（带过渡效果）
        if (panelTransition != null)
        {
            // Fading needs both CanvasGroups; with only one present, the panels switch instantly.
            // The fade-out and fade-in use separate slots in YaPanelTransition, so they run
            // together.
            CanvasGroup startCanvasGroup = startPanel.GetComponent<CanvasGroup>();
            CanvasGroup gameCanvasGroup = gamePanel.GetComponent<CanvasGroup>();
            
            if (startCanvasGroup != null && gameCanvasGroup != null)
            {
                panelTransition.FadeOutPanel(startCanvasGroup);
                panelTransition.FadeInPanel(gameCanvasGroup);
            }
            else
            {
                // 如果没有CanvasGroup组件，直接切换
                startPanel.SetActive(false);
                gamePanel.SetActive(true);
            }
        }
        else
        {
            // 如果没有过渡脚本，直接切换
            startPanel.SetActive(false);
            gamePanel.SetActive(true);
        }
        
        // 初始化游戏
        if (gameManager != null)
            gameManager.InitializeGame();
    }
    
    public void TogglePause()
    {
        // Only forwards to the manager; neither panel nor any button changes here.
        if (gameManager != null)
            gameManager.TogglePause();
    }
    
    public void ReturnToMainMenu()
    {
        // 切换回主菜单（带过渡效果）
        if (panelTransition != null)
        {
            // Same rule as StartGame with the roles swapped: the game panel fades out and the
            // start panel fades in. Afterwards the manager is restarted through RestartGame, which
            // calls InitializeGame.
            CanvasGroup startCanvasGroup = startPanel.GetComponent<CanvasGroup>();
            CanvasGroup gameCanvasGroup = gamePanel.GetComponent<CanvasGroup>();
            
            if (startCanvasGroup != null && gameCanvasGroup != null)
            {
                panelTransition.FadeOutPanel(gameCanvasGroup);
                panelTransition.FadeInPanel(startCanvasGroup);
            }
            else
            {
                // 如果没有CanvasGroup组件，直接切换
                gamePanel.SetActive(false);
                startPanel.SetActive(true);
            }
        }
        else
        {
            // 如果没有过渡脚本，直接切换
            gamePanel.SetActive(false);
            startPanel.SetActive(true);
        }
        
        // 重置游戏
        if (gameManager != null)
            gameManager.RestartGame();
    }
}
