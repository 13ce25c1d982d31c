/*
 * Start shows the start panel, and the start button switches to the game panel and calls StartGame
 * on the game manager. After that the game manager drives this class through UpdateLevelText,
 * ShowSuccess, ShowFail and HideResult. ReturnToMainScene stops the game before loading the scene
 * named MainScene.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Switches between the start panel and the game panel and shows the level number and the success
/// or fail result. It uses the same first-one-wins singleton as zalnotorGameManager.
/// </summary>
public class zalnotorUIManager : MonoBehaviour
{
    [Header("面板引用")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;

    [Header("开始面板组件")]
    [SerializeField] private Button startButton;

    [Header("游戏面板组件")]
    [SerializeField] private Text levelText;
    [SerializeField] private GameObject successObject;
    [SerializeField] private GameObject failObject;

    public static zalnotorUIManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClicked);
        }

        ShowStartPanel();
    }

    private void ShowStartPanel()
    {
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
    }

    private void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        // Clears any success or fail marker left from an earlier round.
        HideResult();
    }

    private void OnStartButtonClicked()
    {
        // Panels switch first; with no game manager the game panel opens with nothing loaded.
        ShowGamePanel();
        
        if (zalnotorGameManager.Instance != null)
        {
            zalnotorGameManager.Instance.StartGame();
        }
    }

    public void UpdateLevelText(int level)
    {
        if (levelText != null)
        {
            // Level 3 shows as 第 3 关.
            levelText.text = $"第 {level} 关";
        }
    }

    /// <summary>
    /// Success and fail are kept exclusive: showing one hides the other.
    /// </summary>
    public void ShowSuccess()
    {
        if (successObject != null)
        {
            successObject.SetActive(true);
        }
        
        if (failObject != null)
        {
            failObject.SetActive(false);
        }
    }

    public void ShowFail()
    {
        if (successObject != null)
        {
            successObject.SetActive(false);
        }
        
        if (failObject != null)
        {
            failObject.SetActive(true);
        }
    }

    public void HideResult()
    {
        if (successObject != null)
        {
            successObject.SetActive(false);
        }
        
        if (failObject != null)
        {
            failObject.SetActive(false);
        }
    }

    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    public void ReturnToMainScene()
    {
        if (zalnotorGameManager.Instance != null)
        {
            zalnotorGameManager.Instance.StopGame();
        }

        // Loading by name needs a scene called MainScene in the build settings.
        SceneManager.LoadScene("MainScene");
    }

    private void OnDestroy()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(OnStartButtonClicked);
        }
        
        // Only the owning instance clears Instance, so a destroyed duplicate leaves the live one
        // registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
