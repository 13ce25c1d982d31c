/*
 * Holds the running score as a scene singleton. On every change it raises OnScoreChanged and also
 * pushes the value straight to the game manager's UI, so the display updates whether or not
 * anything subscribes.
 */
using UnityEngine;

/// <summary>
/// 分数管理器 - 处理游戏得分
/// </summary>
public class BlScoreManager : MonoBehaviour
{
    public static BlScoreManager Instance { get; private set; }

    // 分数变化事件
    public delegate void ScoreChangedHandler(int newScore);
    public event ScoreChangedHandler OnScoreChanged;

    // 当前分数
    public int CurrentScore { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance destroys its whole GameObject; that object's OnDestroy leaves
            // Instance alone because Instance is not this.
            Destroy(gameObject);
        }
    }
    
    private void OnDestroy()
    {
        // 清理单例引用
        if (Instance == this)
        {
            Instance = null;
        }
    }

    // 增加分数
    public void AddScore(int points)
    {
        // There is no clamp, so negative points lower the score.
        CurrentScore += points;
        OnScoreChanged?.Invoke(CurrentScore);
        
        // 直接更新UI
        if (BlGameManager.Instance != null && BlGameManager.Instance.uiManager != null)
        {
            BlGameManager.Instance.uiManager.UpdateScoreDisplay(CurrentScore);
        }
    }

    // 重置分数
    public void ResetScore()
    {
        CurrentScore = 0;
        OnScoreChanged?.Invoke(CurrentScore);
        
        // 直接更新UI
        if (BlGameManager.Instance != null && BlGameManager.Instance.uiManager != null)
        {
            BlGameManager.Instance.uiManager.UpdateScoreDisplay(CurrentScore);
        }
    }
}
