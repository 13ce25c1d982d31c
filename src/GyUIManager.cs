/*
 * Switches among four top-level panels (start, level select, in-game, result) by activating
 * exactly one through SetPanels, and writes the HUD texts for level, score, health and shield.
 * Buttons wired in Start forward to GyGameManager.Instance for a state change or a restart. The
 * level select panel builds its buttons from GyLevelManager the first time its container is empty.
 * On every show it re-reads each button's unlock state from GyGameManager by position. Victory and
 * defeat share the result panel and differ only in which of two child objects is active.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理器 - 面板切换、关卡选择按钮（已解锁的关卡可点，点击即开始该关）、分数、生命和护盾显示。
/// victoryPanelObject和defeatPanelObject是结算面板gameOverPanel中的胜利和失败内容。
/// </summary>
public class GyUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startGamePanel;
    public GameObject levelSelectPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    public GameObject victoryPanelObject;
    public GameObject defeatPanelObject;

    [Header("按钮")]
    public Button startButton;
    public Button restartButton;
    public Button retryButton;
    public Transform levelButtonContainer;
    public Button levelButtonPrefab;

    [Header("文本")]
    public Text levelText;
    public Text scoreText;
    public Text healthText;
    public Text shieldText;

    private void Start()
    {
        if (startButton != null)
        {
            // The start button only changes the game state to LevelSelect; it does not begin a
            // level by itself.
            startButton.onClick.AddListener(() => GyGameManager.Instance.SetGameState(GyGameManager.GameState.LevelSelect));
        }
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(() => GyGameManager.Instance.RestartGame());
        }
        if (retryButton != null)
        {
            retryButton.onClick.AddListener(() => GyGameManager.Instance.RestartGame());
        }
    }

    public void ShowStartGamePanel()
    {
        SetPanels(startGamePanel);
    }

    // 关卡选择：首次显示时生成按钮，每次刷新解锁状态
    public void ShowLevelSelectPanel()
    {
        SetPanels(levelSelectPanel);

        // The level manager is found by a scene search on every call; if it, the container or the
        // prefab is missing, the panel is shown but no buttons are built or refreshed.
        GyLevelManager levelManager = FindObjectOfType<GyLevelManager>();
        if (levelButtonContainer == null || levelButtonPrefab == null || levelManager == null)
        {
            return;
        }

        // Buttons are built only while the container has no children, so any child already placed
        // in it skips generation; the level count is read only at that first build, and later
        // changes are not picked up.
        if (levelButtonContainer.childCount == 0)
        {
            for (int i = 1; i <= levelManager.GetMaxLevelCount(); i++)
            {
                // Copy of the loop variable so each click listener captures its own number, e.g.
                // the third button starts level 3 rather than the final loop value.
                int level = i;
                Button button = Instantiate(levelButtonPrefab, levelButtonContainer);
                button.name = "Level" + level;
                Text label = button.GetComponentInChildren<Text>();
                if (label != null)
                {
                    label.text = "第" + level + "关";
                }
                button.onClick.AddListener(() => GyGameManager.Instance.StartLevel(level));
            }
        }

        // Child i is treated as level i + 1 purely by position, so child order must match level
        // order and every child needs a Button component.
        for (int i = 0; i < levelButtonContainer.childCount; i++)
        {
            Button button = levelButtonContainer.GetChild(i).GetComponent<Button>();
            button.interactable = GyGameManager.Instance.IsLevelUnlocked(i + 1);
        }
    }

    // 关卡开始
    public void ShowGamePanel()
    {
        SetPanels(gamePanel);

        if (levelText != null && GyGameManager.Instance != null)
        {
            int level = GyGameManager.Instance.GetCurrentLevel();
            // The level name is appended only when a level manager exists and returns data for
            // this level; otherwise the text is just the level number line.
            GyLevelManager.LevelData data = GyGameManager.Instance.levelManager != null ? GyGameManager.Instance.levelManager.GetLevel(level) : null;
            levelText.text = "第" + level + "关" + (data != null ? " " + data.levelName : "");
        }
        // The score display is reset to 0 whenever the game panel is shown.
        UpdateScore(0);
    }

    public void ShowVictoryPanel()
    {
        // The result panel is shared; the two child objects decide whether it shows win or loss
        // content.
        SetPanels(gameOverPanel);
        if (victoryPanelObject != null) victoryPanelObject.SetActive(true);
        if (defeatPanelObject != null) defeatPanelObject.SetActive(false);
    }

    public void ShowGameOverPanel()
    {
        SetPanels(gameOverPanel);
        if (victoryPanelObject != null) victoryPanelObject.SetActive(false);
        if (defeatPanelObject != null) defeatPanelObject.SetActive(true);
    }

    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = "分数: " + score;
        }
    }

    public void UpdatePlayerHealth(int currentHealth, int maxHealth)
    {
        if (healthText != null)
        {
            healthText.text = "生命: " + currentHealth + "/" + maxHealth;
        }
    }

    public void UpdateShieldDisplay(int shieldCount)
    {
        if (shieldText != null)
        {
            shieldText.text = "护盾: " + shieldCount;
        }
    }

    private void SetPanels(GameObject shown)
    {
        // Only the four top-level panels are toggled; the victory and defeat children keep
        // whatever state the last result method gave them.
        foreach (GameObject panel in new[] { startGamePanel, levelSelectPanel, gamePanel, gameOverPanel })
        {
            if (panel != null)
            {
                // The shown panel becomes active and every other one inactive; passing null would
                // hide all four.
                panel.SetActive(panel == shown);
            }
        }
    }
}
