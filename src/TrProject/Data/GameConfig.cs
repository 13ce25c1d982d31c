/*
 * Holds the experience and level tuning values. It converts a level to the cumulative experience
 * it needs, and experience back to a level, using one threshold table indexed by level minus one.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 游戏配置
    /// </summary>
    [Serializable]
    public class GameConfig
    {
        public int ExpPerLogin = 10;
        public int ExpPerTraining = 20;
        public int MaxLevel = 10;
        public int[] LevelExpRequirements = new int[] {
            0, 210, 840, 1740, 3240, 5340, 8040, 12240, 17640, 28440
        };
        public string[] TipsForEachLevel;
        
        // 工具方法
        public int GetExpRequirementForLevel(int level)
        {
            if (level <= 1) return 0;
            // Levels above MaxLevel clamp to the last threshold; with MaxLevel 10 this reads index
            // 9, which is 28440.
            if (level > MaxLevel) return LevelExpRequirements[MaxLevel - 1];
            return LevelExpRequirements[level - 1];
        }
        
        public int CalculateLevelFromExp(int totalExp)
        {
            // Scans from the highest threshold down, so 900 experience stops at index 2 (840) and
            // yields level 3; negative input matches nothing and falls through to 1.
            for (int i = LevelExpRequirements.Length - 1; i >= 0; i--)
            {
                if (totalExp >= LevelExpRequirements[i])
                {
                    return i + 1;
                }
            }
            return 1;
        }
    }
}
