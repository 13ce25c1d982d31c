/*
 * Switches between the start, level-select, game and result panels and shows round state sent by
 * the game manager. Start wires the buttons: the start button leads to level select, the three
 * difficulty buttons start levels 0, 1 and 2 and show the game panel, and both retry buttons
 * restart the current level. The start, level-select and game views hide every panel before
 * showing their own. The victory and fail panels are only switched on, so they appear over the
 * game panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class yqzdlUIManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; a duplicate destroys its GameObject, and its OnDestroy
    /// leaves the reference alone.
    /// </summary>
    public static yqzdlUIManager Instance { get; private set; }

    [Header("UI面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject levelSelectPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject victoryPanel;
    [SerializeField] private GameObject failPanel;

    [Header("开始面板UI")]
    [SerializeField] private Button startButton;

    [Header("关卡选择面板UI")]
    [SerializeField] private Button easyButton;
    [SerializeField] private Button mediumButton;
    [SerializeField] private Button hardButton;

    [Header("游戏面板UI元素")]
    [SerializeField] private Text timerText;
    [SerializeField] private Text hintText;
    [SerializeField] private Image hintPatternImage;
    [SerializeField] private Text remainingWolvesText;

    [Header("结算面板按钮")]
    [SerializeField] private Button retryButtonVictory;
    [SerializeField] private Button retryButtonFail;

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

        if (easyButton != null)
        {
            easyButton.onClick.AddListener(() => OnDifficultySelected(0));
        }
        if (mediumButton != null)
        {
            mediumButton.onClick.AddListener(() => OnDifficultySelected(1));
        }
        if (hardButton != null)
        {
            hardButton.onClick.AddListener(() => OnDifficultySelected(2));
        }

        if (retryButtonVictory != null)
        {
            retryButtonVictory.onClick.AddListener(OnRetryButtonClicked);
        }
        if (retryButtonFail != null)
        {
            retryButtonFail.onClick.AddListener(OnRetryButtonClicked);
        }

        ShowStartPanel();
    }

    public void ShowStartPanel()
    {
        HideAllPanels();
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
    }

    public void ShowLevelSelectPanel()
    {
        HideAllPanels();
        if (levelSelectPanel != null)
        {
            levelSelectPanel.SetActive(true);
        }
    }

    public void ShowGamePanel()
    {
        HideAllPanels();
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
    }

    public void ShowVictoryPanel()
    {
        if (victoryPanel != null)
        {
            victoryPanel.SetActive(true);
        }
    }

    public void ShowFailPanel()
    {
        if (failPanel != null)
        {
            failPanel.SetActive(true);
        }
    }

    /// <summary>
    /// Every panel is null-checked, so an unassigned one is skipped.
    /// </summary>
    private void HideAllPanels()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        if (levelSelectPanel != null)
        {
            levelSelectPanel.SetActive(false);
        }
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
        if (victoryPanel != null)
        {
            victoryPanel.SetActive(false);
        }
        if (failPanel != null)
        {
            failPanel.SetActive(false);
        }
    }

    /// <summary>
    /// The hint image takes the pattern sprite at the given world rotation, matching one of the two
    /// angles a wolf can have. It is left unchanged when the image or sprite is missing.
    /// </summary>
    public void UpdateGameInfo(int remainingWolves, string targetDirection, Sprite patternSprite, int rotationAngle)
    {
        if (remainingWolvesText != null)
        {
            remainingWolvesText.text = "剩余狼：" + remainingWolves + " 只";
        }

        if (hintText != null)
        {
            hintText.text = "提示：图案是 " + targetDirection + " 的是狼";
        }

        if (hintPatternImage != null && patternSprite != null)
        {
            hintPatternImage.sprite = patternSprite;
            hintPatternImage.transform.rotation = Quaternion.Euler(0, 0, rotationAngle);
            hintPatternImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// Rounds up, so 10.2 s shows 11s in white and 10.0 s shows 10s in red; a slightly negative
    /// final time rounds to 0.
    /// </summary>
    public void UpdateTimer(float time)
    {
        if (timerText != null)
        {
            int seconds = Mathf.CeilToInt(time);
            timerText.text = seconds + "s";

            if (seconds <= 10)
            {
                timerText.color = Color.red;
            }
            else
            {
                timerText.color = Color.white;
            }
        }
    }

    private void OnStartButtonClicked()
    {
        ShowLevelSelectPanel();
    }

    /// <summary>
    /// The index goes straight to StartGame, which rejects any beyond the difficulties array with
    /// an error; the game panel is shown either way.
    /// </summary>
    private void OnDifficultySelected(int difficulty)
    {
        if (yqzdlGameManager.Instance != null)
        {
            yqzdlGameManager.Instance.StartGame(difficulty);
        }
        ShowGamePanel();
    }

    /// <summary>
    /// Restarting goes through the game manager, which also switches back to the game panel.
    /// </summary>
    private void OnRetryButtonClicked()
    {
        if (yqzdlGameManager.Instance != null)
        {
            yqzdlGameManager.Instance.RestartCurrentLevel();
        }
    }

    /// <summary>
    /// RemoveAllListeners drops the listeners added in Start; each button is checked first since
    /// any may be unassigned.
    /// </summary>
    private void OnDestroy()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }
        if (easyButton != null)
        {
            easyButton.onClick.RemoveAllListeners();
        }
        if (mediumButton != null)
        {
            mediumButton.onClick.RemoveAllListeners();
        }
        if (hardButton != null)
        {
            hardButton.onClick.RemoveAllListeners();
        }
        if (retryButtonVictory != null)
        {
            retryButtonVictory.onClick.RemoveAllListeners();
        }
        if (retryButtonFail != null)
        {
            retryButtonFail.onClick.RemoveAllListeners();
        }

        if (Instance == this)
        {
            Instance = null;
        }
    }
}
