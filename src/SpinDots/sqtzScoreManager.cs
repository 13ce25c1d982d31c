/*
 * Keeps the current round's score and the saved best. The score starts at zero with each new
 * instance, the best is read from PlayerPrefs in Awake, and AddScore raises ScoreUpdated and
 * raises the best as points come in.
 */
using System;
using UnityEngine;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 分数管理器（本局分数与最高分）
    /// </summary>
    public class sqtzScoreManager : MonoBehaviour
    {
        public static sqtzScoreManager Instance { get; private set; }

        // 分数变化事件
        public static event Action<int> ScoreUpdated;

        private const string HIGHSCORE_KEY = "sqtzHighScore";

        public int Score { get; private set; }
        public int HighScore { get; private set; }
        public bool HasNewHighScore { get; private set; }

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            // Defaults to 0 when no best score has been saved.
            HighScore = PlayerPrefs.GetInt(HIGHSCORE_KEY, 0);
        }

        // 加分；超过最高分时立即记录
        public void AddScore(int amount)
        {
            Score += amount;
            ScoreUpdated?.Invoke(Score);
            if (Score > HighScore)
            {
                HighScore = Score;
                // Stays true for the rest of the round. The value is written to PlayerPrefs here,
                // but PlayerPrefs.Save is called only in CleanupScoreManager.
                HasNewHighScore = true;
                PlayerPrefs.SetInt(HIGHSCORE_KEY, HighScore);
            }
        }

        // 清理：保存最高分
        public void CleanupScoreManager()
        {
            PlayerPrefs.Save();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
