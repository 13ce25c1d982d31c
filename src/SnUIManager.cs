/*
 * Shows the snake game's score, level, level-up popup and end panel, and passes the panel's
 * buttons and the Escape key on to SnGameManager. Awake sets up the CanvasScaler for a 1920×1080
 * reference before Start sets the first texts, hides the panel and attaches the button listeners.
 * Pausing with Escape reuses the same end panel after switching the state to Menu.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class SnUIManager : MonoBehaviour
{
    [Header("游戏中UI")]
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI levelDisplayText;

    [Header("游戏结束UI")]
    public GameObject gameOverPanel;
    public Button restartButton;
    public Button exitButton;

    [Header("特效UI")]
    public GameObject levelUpEffect;
    public TextMeshProUGUI levelText;

    [Header("安卓适配设置")]
    public CanvasScaler canvasScaler;

    /// <summary>
    /// The score format has no label, so a score of 12 shows as " 12".
    /// </summary>
    private string scoreFormat = " {0}";
    private string levelFormat = "Level: {0}";
    private string levelUpFormat = "Level {0}";
    
    private WaitForSeconds levelUpWait;

    private void Awake()
    {
        levelUpWait = new WaitForSeconds(2f);
        SetupCanvasScaler();
    }

    private void Start()
    {
        UpdateScore(0);
        UpdateLevelDisplay(1);
        gameOverPanel.SetActive(false);

        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartClick);

        if (exitButton != null)
            exitButton.onClick.AddListener(OnExitClick);
    }

    private void Update()
    {
        HandleBackKey();
    }

    private void SetupCanvasScaler()
    {
        if (canvasScaler == null)
        {
            canvasScaler = GetComponentInParent<CanvasScaler>();
        }

        if (canvasScaler != null)
        {
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            
            float targetAspect = (float)Screen.width / Screen.height;
            float referenceAspect = canvasScaler.referenceResolution.x / canvasScaler.referenceResolution.y;
            
            // Screens wider than the reference match height and narrower ones match width. For
            // example, 2400×1080 has aspect 2.22, above 1.78, so the match becomes 1, while
            // 1024×768 at 1.33 gets 0.
            if (targetAspect >= referenceAspect)
            {
                canvasScaler.matchWidthOrHeight = 1f;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 0f;
            }
        }
    }

    private void HandleBackKey()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape exits while the panel is visible and pauses during play; in any other state
            // it does nothing.
            if (gameOverPanel.activeSelf)
            {
                OnExitClick();
            }
            else if (SnGameManager.Instance?.currentState == SnGameManager.GameState.Playing)
            {
                PauseGame();
            }
        }
    }

    private void PauseGame()
    {
        if (SnGameManager.Instance != null)
        {
            // Setting Menu stops SnSnake's movement and joystick turns, because both act only in
            // the Playing state.
            SnGameManager.Instance.currentState = SnGameManager.GameState.Menu;
            ShowGameOver();
        }
    }

    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = string.Format(scoreFormat, score);
        }
    }

    public void ShowGameOver()
    {
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
        }
    }

    private void OnRestartClick()
    {
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }

        if (SnGameManager.Instance != null)
        {
            SnGameManager.Instance.StartNewGame();
        }
    }

    private void OnExitClick()
    {
        if (SnGameManager.Instance != null)
        {
            SnGameManager.Instance.ExitScene();
        }

        // Application.Quit runs after ExitScene and has no effect inside the editor.
        Application.Quit();
    }

    public void ShowLevelUp(int level)
    {
        if (levelText != null)
        {
            levelText.text = string.Format(levelUpFormat, level);
        }

        // The text is set even when levelUpEffect is missing, in which case the coroutine ends
        // without showing anything.
        StartCoroutine(ShowLevelUpEffect());
    }

    private System.Collections.IEnumerator ShowLevelUpEffect()
    {
        if (levelUpEffect != null)
        {
            levelUpEffect.SetActive(true);
            yield return levelUpWait;
            levelUpEffect.SetActive(false);
        }
    }

    public void UpdateLevelDisplay(int level)
    {
        if (levelDisplayText != null)
        {
            levelDisplayText.text = string.Format(levelFormat, level);
        }
    }
    
    private void OnDestroy()
    {
        // RemoveAllListeners also drops any listeners added to these buttons elsewhere.
        if (restartButton != null)
            restartButton.onClick.RemoveAllListeners();
        
        if (exitButton != null)
            exitButton.onClick.RemoveAllListeners();
    }
}
