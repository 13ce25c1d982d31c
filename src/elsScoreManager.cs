/*
 * Tracks the current score and a high score persisted in PlayerPrefs. AddScore turns a
 * cleared-line count into points and saves any new high score at once. Screen updates are deferred
 * to LateUpdate through a dirty flag and skipped when the shown value already matches.
 */
using UnityEngine;

// 分数管理器类
public class elsScoreManager : MonoBehaviour
{
    // UI管理器引用
    private elsUIManager uiManager;

    // 当前分数
    public int CurrentScore { get; private set; }

    // 最高分数
    public int HighScore { get; private set; }

    // 分数表（消1行，消2行，消3行，消4行得分）
    private readonly int[] lineScores = new int[] { 0, 100, 300, 500, 800 };

    // 缓存上次显示的分数，避免不必要的UI更新
    private int lastDisplayedScore = -1;

    // 批量更新标记
    private bool needsUIUpdate = false;

    private void Awake()
    {
        // 获取UI管理器引用
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<elsUIManager>();
            if (uiManager == null)
            {
                Debug.LogError("找不到UI管理器，请确保场景中存在UI管理器对象");
            }
        }
    }

    private void Start()
    {
        // 加载最高分数
        LoadHighScore();

        // 初始更新UI
        UpdateUIScore();
    }

    // 更新UI方法改为在LateUpdate中执行，减少每帧更新次数
    private void LateUpdate()
    {
        // 只在需要时更新UI
        if (needsUIUpdate && CurrentScore != lastDisplayedScore)
        {
            UpdateUIScore();
            needsUIUpdate = false;
        }
    }

    // 添加分数（根据消除的行数）
    public void AddScore(int linesCleared)
    {
        int score = 0;

        if (linesCleared >= 0 && linesCleared < lineScores.Length)
        {
            // 根据消行数取得分值
            score = lineScores[linesCleared];
        }
        else if (linesCleared >= lineScores.Length)
        {
            score = lineScores[lineScores.Length - 1];
        }

        // 更新当前分数
        CurrentScore += score;

        // 检查并更新最高分数
        if (CurrentScore > HighScore)
        {
            HighScore = CurrentScore;
            // Saved on every new high score, flushing PlayerPrefs each time.
            SaveHighScore();
        }

        // 标记需要更新UI，统一在LateUpdate中处理
        needsUIUpdate = true;
    }

    // 重置分数
    public void ResetScore()
    {
        CurrentScore = 0;
        // 用 needsUIUpdate 触发ui更新
        needsUIUpdate = true;
    }

    // 更新分数显示
    private void UpdateUIScore()
    {
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<elsUIManager>();
        }

        if (uiManager != null)
        {
            uiManager.UpdateScoreDisplay(CurrentScore);
            lastDisplayedScore = CurrentScore;
        }
    }

    // 加载最高分数
    private void LoadHighScore()
    {
        HighScore = PlayerPrefs.GetInt("HighScore", 0);
    }

    // 保存最高分数
    private void SaveHighScore()
    {
        PlayerPrefs.SetInt("HighScore", HighScore);
        // 立即应用保存，确保数据安全
        PlayerPrefs.Save();
    }
}
