/*
 * Shows exactly one of three panels at a time and writes the score text. Start wires the three
 * buttons to the game manager singleton's start, restart and menu calls. The game-over view reads
 * the formatted current and high scores from the manager's ScoreManager.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 跳跃水果UI管理器 - 切换主菜单、游戏、结束面板，显示分数；按钮调用游戏管理器
/// </summary>
public class talmezaUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject mainMenuPanel;   // 主菜单面板
    public GameObject gamePanel;       // 游戏面板
    public GameObject gameOverPanel;   // 游戏结束面板

    [Header("按钮")]
    public Button startButton;         // 开始游戏
    public Button restartButton;       // 重新开始
    public Button menuButton;          // 返回主菜单

    [Header("文本")]
    public Text scoreText;             // 当前分数
    public Text finalScoreText;        // 结束时的分数
    public Text highScoreText;         // 最高分

    void Start()
    {
        // The buttons reach the manager through its Instance at click time.
        if (startButton != null)
            startButton.onClick.AddListener(() => talmezaGameManager.Instance.StartGame());
        if (restartButton != null)
            restartButton.onClick.AddListener(() => talmezaGameManager.Instance.RestartGame());
        if (menuButton != null)
            menuButton.onClick.AddListener(() => talmezaGameManager.Instance.ReturnToMainMenu());
    }

    public void ShowMainMenu()
    {
        ShowOnly(mainMenuPanel);
    }

    public void ShowGameUI()
    {
        ShowOnly(gamePanel);
    }

    public void ShowGameOverUI()
    {
        ShowOnly(gameOverPanel);
        // If the manager or its ScoreManager is missing, the panel still shows, but the score
        // texts keep their old values.
        talmezaScoreManager score = talmezaGameManager.Instance != null ? talmezaGameManager.Instance.ScoreManager : null;
        if (score != null)
        {
            if (finalScoreText != null) finalScoreText.text = score.GetFormattedScore();
            if (highScoreText != null) highScoreText.text = score.GetFormattedHighScore();
        }
    }

    public void UpdateScoreText(int score)
    {
        if (scoreText != null)
            scoreText.text = "分数: " + score;
    }

    // 只显示一个面板
    void ShowOnly(GameObject panel)
    {
        // Passing null hides all three panels; each non-null panel is active only if it is the one
        // passed in.
        foreach (GameObject p in new[] { mainMenuPanel, gamePanel, gameOverPanel })
        {
            if (p != null)
                p.SetActive(p == panel);
        }
    }
}
