/*
 * Switches between the start, level, game and game-over panels and shows the score; the first
 * instance is kept as Instance. Start wires the start button to the level panel, and each level
 * button to qpdGameManager.Instance.StartGame with its own number from 1 to 4. The three Show
 * methods leave exactly one of the four panels active, while ShowGameOver and HideGameOver change
 * only the game-over panel, which is therefore shown over whatever panel is already active.
 */
using UnityEngine;
using UnityEngine.UI;

public class qpdUIManager : MonoBehaviour
{
    public static qpdUIManager Instance;
    
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject levelPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    
    [Header("游戏UI元素")]
    public Text scoreText;
    
    [Header("关卡按钮")]
    public Button level1Button;
    public Button level2Button;
    public Button level3Button;
    public Button level4Button;
    
    [Header("开始面板按钮")]
    public Button startGameButton;

    private void Awake()
    {
        if (Instance == null)
            Instance = this;
        else
            Destroy(gameObject);
    }

    private void Start()
    {
        SetupButtons();
    }
    
    /// <summary>
    /// Every button is optional; any that is not assigned is skipped.
    /// </summary>
    private void SetupButtons()
    {
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(OnStartGameClicked);
        }
        
        if (level1Button != null)
        {
            // Each lambda holds a literal, so every button sends its own level number.
            level1Button.onClick.AddListener(() => OnLevelSelected(1));
        }
        if (level2Button != null)
        {
            level2Button.onClick.AddListener(() => OnLevelSelected(2));
        }
        if (level3Button != null)
        {
            level3Button.onClick.AddListener(() => OnLevelSelected(3));
        }
        if (level4Button != null)
        {
            level4Button.onClick.AddListener(() => OnLevelSelected(4));
        }
    }
    
    private void OnStartGameClicked()
    {
        ShowLevelPanel();
    }
    
    private void OnLevelSelected(int level)
    {
        qpdGameManager.Instance.StartGame(level);
    }
    
    public void ShowStartPanel()
    {
        SetPanelActive(startPanel, true);
        SetPanelActive(levelPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
    }
    
    public void ShowLevelPanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(levelPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
    }
    
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(levelPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
    }
    
    public void ShowGameOver()
    {
        SetPanelActive(gameOverPanel, true);
    }
    
    public void HideGameOver()
    {
        SetPanelActive(gameOverPanel, false);
    }
    
    /// <summary>
    /// Writes the number as plain digits, and does nothing when scoreText is not assigned.
    /// </summary>
    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = score.ToString();
        }
    }
    
    /// <summary>
    /// Null panels are ignored, so any of the four may be left unset.
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }
    
    /// <summary>
    /// RemoveAllListeners is used because the lambdas from SetupButtons are not stored anywhere to
    /// be removed one by one; Instance is cleared only if this object holds it.
    /// </summary>
    private void OnDestroy()
    {
        if (startGameButton != null)
            startGameButton.onClick.RemoveAllListeners();
        if (level1Button != null)
            level1Button.onClick.RemoveAllListeners();
        if (level2Button != null)
            level2Button.onClick.RemoveAllListeners();
        if (level3Button != null)
            level3Button.onClick.RemoveAllListeners();
        if (level4Button != null)
            level4Button.onClick.RemoveAllListeners();
            
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
