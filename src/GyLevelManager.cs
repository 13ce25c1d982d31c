/*
 * Holds the ordered list of level definitions and answers queries about them by 1-based level
 * number. Each level is a set of timed enemy spawn groups with a target score. Awake fills the
 * list with twelve built-in levels only when none were set in the Inspector, and the last of these
 * is an endless level with no fixed waves. Callers pick a level with SetCurrentLevel, and the
 * rating method reads that selection, so it must be set first. Endless waves are built on demand
 * from the wave number, and the gap between them shrinks by 0.05 seconds per wave from 3 to a
 * floor of 1 second (wave 10 gives 2.5).
 */
using UnityEngine;
using System.Collections.Generic;

public class GyLevelManager : MonoBehaviour
{
    [Header("关卡配置")]
    public List<LevelData> levels = new List<LevelData>();
    
    [Header("无尽模式配置")]
    public float endlessSpawnInterval = 2f;
    public float endlessDifficultyIncrease = 0.1f;
    /// <summary>
    /// Base enemy count of a generated endless wave; one more is added every five waves, capped at
    /// 8.
    /// </summary>
    public int endlessWaveSize = 3;
    
    /// <summary>
    /// Zero-based position in levels, one less than the number passed to SetCurrentLevel.
    /// </summary>
    private int currentLevelIndex = 0;
    /// <summary>
    /// Null until SetCurrentLevel gets a valid number; GetLevelRating returns "F" while it is null.
    /// </summary>
    private LevelData currentLevel;
    
    /// <summary>
    /// One level's definition, serializable so that edits to levels made in the Inspector are saved
    /// with the component.
    /// </summary>
    [System.Serializable]
    public class LevelData
    {
        public int levelNumber;
        public string levelName;
        /// <summary>
        /// Spawn groups of the level; the endless level keeps this list empty and gets its waves
        /// from GenerateEndlessWave instead.
        /// </summary>
        public List<EnemyWaveData> enemyWaves;
        public float timeBetweenWaves;
        /// <summary>
        /// Score that counts as ratio 1.0 in GetLevelRating; a value of zero or below, such as the
        /// endless level's -1, makes every score rate "S".
        /// </summary>
        public int targetScore;
        public bool isEndless;
    }
    
    /// <summary>
    /// One group of a single enemy type: how many to spawn, the seconds between spawns and the
    /// delay before the first.
    /// </summary>
    [System.Serializable]
    public class EnemyWaveData
    {
        public GyEnemyType enemyType;
        public int count;
        public float spawnInterval;
        public float delayBeforeSpawn;
    }
    
    private void Awake()
    {
        // Runs in Awake so the list is filled before any Start method of objects loaded with the
        // scene runs.
        InitializeLevels();
    }
    
    private void InitializeLevels()
    {
        // 如果没有在Inspector中配置关卡，创建默认关卡
        if (levels.Count == 0)
        {
            // Defaults are used only when the Inspector list is empty; a list with even one entry
            // is kept as is.
            CreateDefaultLevels();
        }
    }
    
    private void CreateDefaultLevels()
    {
        // Clearing first means a call from RegenerateDefaultLevels replaces any
        // Inspector-configured levels rather than appending twelve more.
        levels.Clear();
        
        // 第1关：基础训练（简化版）
        levels.Add(new LevelData
        {
            levelNumber = 1,
            levelName = "初次遭遇",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 3, spawnInterval = 2f, delayBeforeSpawn = 1f }
            },
            timeBetweenWaves = 3f,
            targetScore = 300,
            isEndless = false
        });
        
        // 第2关：增加敌人数量
        levels.Add(new LevelData
        {
            levelNumber = 2,
            levelName = "小试牛刀",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 5, spawnInterval = 1.5f, delayBeforeSpawn = 1f }
            },
            timeBetweenWaves = 3f,
            targetScore = 500,
            isEndless = false
        });
        
        // 第3关：引入快速敌人
        levels.Add(new LevelData
        {
            levelNumber = 3,
            levelName = "新的挑战",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 3, spawnInterval = 2f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 2, spawnInterval = 1f, delayBeforeSpawn = 5f }
            },
            timeBetweenWaves = 4f,
            targetScore = 700,
            isEndless = false
        });
        
        // 第4关：混合敌人类型
        levels.Add(new LevelData
        {
            levelNumber = 4,
            levelName = "混战时刻",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 4, spawnInterval = 1.5f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 3, spawnInterval = 1f, delayBeforeSpawn = 3f },
                new EnemyWaveData { enemyType = GyEnemyType.Tank, count = 1, spawnInterval = 1f, delayBeforeSpawn = 8f }
            },
            timeBetweenWaves = 5f,
            targetScore = 1000,
            isEndless = false
        });
        
        // 第5关：引入精英敌人
        levels.Add(new LevelData
        {
            levelNumber = 5,
            levelName = "精英之战",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 2, spawnInterval = 2f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 4, spawnInterval = 0.8f, delayBeforeSpawn = 3f },
                new EnemyWaveData { enemyType = GyEnemyType.Tank, count = 2, spawnInterval = 2f, delayBeforeSpawn = 6f },
                new EnemyWaveData { enemyType = GyEnemyType.Elite, count = 1, spawnInterval = 1f, delayBeforeSpawn = 10f }
            },
            timeBetweenWaves = 6f,
            targetScore = 1500,
            isEndless = false
        });
        
        // 第6关：BOSS战
        levels.Add(new LevelData
        {
            levelNumber = 6,
            levelName = "终极Boss",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 3, spawnInterval = 1.5f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 2, spawnInterval = 1f, delayBeforeSpawn = 4f },
                new EnemyWaveData { enemyType = GyEnemyType.Boss, count = 1, spawnInterval = 1f, delayBeforeSpawn = 8f }
            },
            timeBetweenWaves = 8f,
            targetScore = 2000,
            isEndless = false
        });
        
        // 第7关：增加难度
        levels.Add(new LevelData
        {
            levelNumber = 7,
            levelName = "强化挑战",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 5, spawnInterval = 1f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Tank, count = 3, spawnInterval = 2f, delayBeforeSpawn = 6f },
                new EnemyWaveData { enemyType = GyEnemyType.Elite, count = 2, spawnInterval = 3f, delayBeforeSpawn = 12f }
            },
            timeBetweenWaves = 5f,
            targetScore = 2500,
            isEndless = false
        });
        
        // 第8关：速度挑战
        levels.Add(new LevelData
        {
            levelNumber = 8,
            levelName = "速度考验",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 8, spawnInterval = 0.5f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Elite, count = 1, spawnInterval = 1f, delayBeforeSpawn = 5f }
            },
            timeBetweenWaves = 3f,
            targetScore = 3000,
            isEndless = false
        });
        
        // 第9关：坦克军团
        levels.Add(new LevelData
        {
            levelNumber = 9,
            levelName = "坦克军团",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Basic, count = 3, spawnInterval = 1f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Tank, count = 5, spawnInterval = 1.5f, delayBeforeSpawn = 4f },
                new EnemyWaveData { enemyType = GyEnemyType.Boss, count = 1, spawnInterval = 1f, delayBeforeSpawn = 10f }
            },
            timeBetweenWaves = 6f,
            targetScore = 3500,
            isEndless = false
        });
        
        // 第10关：精英BOSS战
        levels.Add(new LevelData
        {
            levelNumber = 10,
            levelName = "精英围攻",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Elite, count = 4, spawnInterval = 2f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Boss, count = 2, spawnInterval = 3f, delayBeforeSpawn = 8f }
            },
            timeBetweenWaves = 8f,
            targetScore = 4000,
            isEndless = false
        });
        
        // 第11关：终极挑战
        levels.Add(new LevelData
        {
            levelNumber = 11,
            levelName = "终极试炼",
            enemyWaves = new List<EnemyWaveData>
            {
                new EnemyWaveData { enemyType = GyEnemyType.Fast, count = 6, spawnInterval = 0.8f, delayBeforeSpawn = 1f },
                new EnemyWaveData { enemyType = GyEnemyType.Tank, count = 4, spawnInterval = 1.5f, delayBeforeSpawn = 5f },
                new EnemyWaveData { enemyType = GyEnemyType.Elite, count = 3, spawnInterval = 2f, delayBeforeSpawn = 10f },
                new EnemyWaveData { enemyType = GyEnemyType.Boss, count = 2, spawnInterval = 4f, delayBeforeSpawn = 15f }
            },
            timeBetweenWaves = 10f,
            targetScore = 5000,
            isEndless = false
        });
        
        // 第12关：无尽模式
        levels.Add(new LevelData
        {
            levelNumber = 12,
            levelName = "无尽挑战",
            enemyWaves = new List<EnemyWaveData>(), // 无尽模式使用动态生成
            timeBetweenWaves = 3f,
            targetScore = -1, // 无尽模式没有固定目标分数
            isEndless = true
        });
    }
    
    public LevelData GetLevel(int levelNumber)
    {
        // Lookup is by list position, not by each entry's levelNumber field, so the two agree only
        // while the list stays in order starting at 1.
        if (levelNumber >= 1 && levelNumber <= levels.Count)
        {
            // Level numbers are 1-based, so level 1 is element 0.
            return levels[levelNumber - 1];
        }
        // Zero, negative numbers and numbers past the end all give null, which IsEndlessLevel
        // treats as not endless.
        return null;
    }
    
    public LevelData GetCurrentLevel()
    {
        return currentLevel;
    }
    
    public void SetCurrentLevel(int levelNumber)
    {
        // The index is stored before the range check, so an out-of-range number changes
        // currentLevelIndex while currentLevel keeps its previous value.
        currentLevelIndex = levelNumber - 1;
        if (currentLevelIndex >= 0 && currentLevelIndex < levels.Count)
        {
            currentLevel = levels[currentLevelIndex];
        }
    }
    
    public int GetMaxLevelCount()
    {
        return levels.Count;
    }
    
    public bool IsValidLevel(int levelNumber)
    {
        return levelNumber >= 1 && levelNumber <= levels.Count;
    }
    
    public bool IsEndlessLevel(int levelNumber)
    {
        // Going through GetLevel means an invalid number returns false instead of throwing.
        LevelData level = GetLevel(levelNumber);
        return level != null && level.isEndless;
    }
    
    // 无尽模式动态生成关卡
    public EnemyWaveData GenerateEndlessWave(int waveNumber)
    {
        // Only these four types are drawn from. With the default fields, wave 7 gives type index
        // Random.Range(0, 1 + 7/3 = 3), so Basic, Fast or Tank, since the integer upper bound is
        // exclusive. Its count is min(3 + 7/5, 8) = 4 and its interval is max(2 - 0.7, 0.5) = 1.3
        // seconds. Wave 0 can only draw Basic, Elite first becomes possible at wave 9, and the
        // interval reaches its 0.5 floor at wave 15.
        GyEnemyType[] availableEnemies = {
            GyEnemyType.Basic,
            GyEnemyType.Fast,
            GyEnemyType.Tank,
            GyEnemyType.Elite
        };
        
        // 随着波次增加，敌人类型更复杂
        GyEnemyType enemyType = availableEnemies[Random.Range(0, Mathf.Min(availableEnemies.Length, 1 + waveNumber / 3))];
        
        // 敌人数量随波次增加
        int enemyCount = Mathf.Min(endlessWaveSize + waveNumber / 5, 8);
        
        // 生成间隔随波次减少（难度增加）
        float spawnInterval = Mathf.Max(endlessSpawnInterval - waveNumber * endlessDifficultyIncrease, 0.5f);
        
        // The delay before the first spawn is one second for every generated wave.
        return new EnemyWaveData
        {
            enemyType = enemyType,
            count = enemyCount,
            spawnInterval = spawnInterval,
            delayBeforeSpawn = 1f
        };
    }
    
    // 获取无尽模式的波次间隔
    public float GetEndlessTimeBetweenWaves(int waveNumber)
    {
        // 波次间隔随时间减少（增加难度）
        return Mathf.Max(3f - waveNumber * 0.05f, 1f);
    }
    
    // 关卡进度计算
    public float GetLevelProgress()
    {
        if (currentLevel == null) return 0f;
        
        if (currentLevel.isEndless)
        {
            return 0f;
        }
        
        return 0f;
    }
    
    // 检查是否完成当前关卡
    public bool IsLevelComplete()
    {
        if (currentLevel == null) return false;
        
        // 无尽模式没有完成条件
        if (currentLevel.isEndless)
        {
            return false;
        }
        
        return false;
    }
    
    // 计算关卡分数
    public int CalculateLevelScore(int baseScore, float completionTime, int enemiesKilled)
    {
        // Example: a base of 500, finished in 45 seconds with 6 kills, gives 500 + (60 - 45) * 10
        // + 6 * 50 = 950.
        int score = baseScore;
        
        // 时间奖励（限时奖励）
        if (completionTime > 0)
        {
            // A time of 60 seconds or more earns no bonus rather than a penalty, because the
            // remaining time is clamped at zero.
            float timeBonus = Mathf.Max(0, 60f - completionTime) * 10; // 越快完成奖励越高
            // The bonus can be fractional; for a time of 45.26 the bonus 147.4 is rounded to 147.
            score += Mathf.RoundToInt(timeBonus);
        }
        
        // 击杀奖励
        score += enemiesKilled * 50;
        
        return score;
    }
    
    // 获取关卡评级
    public string GetLevelRating(int score)
    {
        if (currentLevel == null) return "F";
        
        int targetScore = currentLevel.targetScore;
        // This also keeps the division below from running with a zero target.
        if (targetScore <= 0) return "S";
        
        // The cast to float comes before the division, so 1250 / 1000 gives 1.25 rather than the
        // integer 1.
        float ratio = (float)score / targetScore;
        
        // Thresholds are checked from highest down; with ratio 1.25 the first match is 1.2, giving
        // "A", and anything below 0.8 falls through to "D".
        if (ratio >= 1.5f) return "S";
        if (ratio >= 1.2f) return "A";
        if (ratio >= 1.0f) return "B";
        if (ratio >= 0.8f) return "C";
        return "D";
    }
    
    // 调试方法
    [ContextMenu("重新生成默认关卡")]
    public void RegenerateDefaultLevels()
    {
        // Overwrites the current list with the defaults, dropping any Inspector-configured levels;
        // currentLevel keeps referring to the old entry until SetCurrentLevel is called again.
        CreateDefaultLevels();
    }
    
    [ContextMenu("打印关卡信息")]
    public void PrintLevelInfo()
    {
        // Logs four lines per level to the Unity console.
        for (int i = 0; i < levels.Count; i++)
        {
            LevelData level = levels[i];
            Debug.Log($"关卡{level.levelNumber}: {level.levelName}");
            Debug.Log($"  敌人波次数: {level.enemyWaves.Count}");
            Debug.Log($"  目标分数: {level.targetScore}");
            Debug.Log($"  是否无尽: {level.isEndless}");
        }
    }
}
