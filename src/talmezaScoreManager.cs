/*
 * Keeps the current round's score and the best score, pushes each score change to the UI manager
 * taken from the game manager in Start, and stores the best score in PlayerPrefs under HighScore.
 */
using UnityEngine;

public class talmezaScoreManager : MonoBehaviour
{
    public int CurrentScore { get; private set; }
    public int HighScore { get; private set; }
    
    private talmezaUIManager uiManager;
    
    private void Start()
    {
        if (talmezaGameManager.Instance != null)
        {
            // This depends on the game manager's Awake having set Instance; without it, score
            // changes are not shown.
            uiManager = talmezaGameManager.Instance.UIManager;
        }
        
        LoadHighScore();
    }
    
    // 增加分数
    public void AddScore(int points)
    {
        CurrentScore += points;
        
        // 更新UI
        uiManager?.UpdateScoreText(CurrentScore);
        
        // 检查是否破纪录
        if (CurrentScore > HighScore)
        {
            HighScore = CurrentScore;
            // Written on each new best, but PlayerPrefs reach disk only through ForceSaveHighScore
            // or when Unity saves them on quit.
            SaveHighScore();
        }
    }

    
    // 重置分数
    public void ResetScore()
    {
        CurrentScore = 0;
        uiManager?.UpdateScoreText(CurrentScore);
    }
    
    // 保存最高分（优化版本）
    private void SaveHighScore()
    {
        // 最高分更新时才保存到PlayerPrefs
        PlayerPrefs.SetInt("HighScore", HighScore);
        // 不立即调用Save()，由系统自动管理
    }
    
    // 加载最高分
    private void LoadHighScore()
    {
        HighScore = PlayerPrefs.GetInt("HighScore", 0);
    }
    
    // 强制保存（用于重要时刻）
    public void ForceSaveHighScore()
    {
        if (CurrentScore > HighScore)
        {
            HighScore = CurrentScore;
            PlayerPrefs.SetInt("HighScore", HighScore);
        }
        PlayerPrefs.Save();
    }
    
    // 获取格式化的分数文本
    public string GetFormattedScore()
    {
        return "分数: " + CurrentScore.ToString();
    }
    
    // 获取格式化的最高分文本
    public string GetFormattedHighScore()
    {
        return "最高分: " + HighScore.ToString();
    }
}
