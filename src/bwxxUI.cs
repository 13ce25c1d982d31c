/*
 * Switches between the start, in-game and game-over panels and writes the score texts. bwxxGame
 * drives it through the static ui after Start has shown only the start panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 界面：开始面板、游戏中的分数、结束面板（本次分数和最高分）。
/// </summary>
public class bwxxUI : MonoBehaviour
{
    public static bwxxUI ui;

    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    public Text scoreText;
    public Text finalScoreText;
    public Text bestScoreText;

    private void Awake()
    {
        ui = this;
    }

    private void Start()
    {
        startPanel.SetActive(true);
        gamePanel.SetActive(false);
        gameOverPanel.SetActive(false);
    }

    public void ShowGame(int score)
    {
        startPanel.SetActive(false);
        gamePanel.SetActive(true);
        // Writes the score passed in, which is zero when StartGame opens a new round.
        UpdateScore(score);
    }

    public void UpdateScore(int score)
    {
        scoreText.text = "得分: " + score;
    }

    public void ShowGameOver(int score, int best)
    {
        gamePanel.SetActive(false);
        gameOverPanel.SetActive(true);
        finalScoreText.text = "本次得分: " + score;
        bestScoreText.text = "最高分: " + best;
    }
}
