/*
 * Keeps the best score in PlayerPrefs under a fixed key. It loads the value in Start and writes it
 * back only when a reported score beats it, then refreshes the label.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 分数管理器 - 记录并显示最高分（保存在PlayerPrefs中）
/// </summary>
public class HdScoreManager : MonoBehaviour
{
    private const string HIGH_SCORE_KEY = "HdHighScore";

    public Text highScoreText;   // 最高分显示

    public int HighScore { get; private set; }

    void Start()
    {
        HighScore = PlayerPrefs.GetInt(HIGH_SCORE_KEY, 0);
        UpdateHighScoreText();
    }

    // 当前分数变化时调用，超过最高分则保存
    public void UpdateScore(int score)
    {
        // Equal or lower scores return early, so PlayerPrefs is written only on a strictly new
        // record.
        if (score <= HighScore) return;
        HighScore = score;
        PlayerPrefs.SetInt(HIGH_SCORE_KEY, HighScore);
        PlayerPrefs.Save();
        UpdateHighScoreText();
    }

    private void UpdateHighScoreText()
    {
        if (highScoreText != null)
        {
            highScoreText.text = "最高分: " + HighScore;
        }
    }
}
