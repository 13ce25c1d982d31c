/*
 * Keeps a persistent singleton that tracks games played, total levels built, and unlocked flags
 * for achievements and rewards, stored in PlayerPrefs. On Awake it fills in default achievements,
 * loads saved flags onto them by list index, and unlocks any whose required level is at or below
 * BaGameManager's highest level. After a game, UpdateScore bumps the counters and unlocks entries
 * that the finished level meets. When anything new unlocks it plays a sound through BaUIManager,
 * then it saves. Data is also saved whenever a scene unloads and when the live instance is
 * destroyed.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class BaScoreManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first instance, and cleared in OnDestroy only while it still points to
    /// this object.
    /// </summary>
    public static BaScoreManager Instance { get; private set; }

    /// <summary>
    /// Serializable so entries can be edited in the Inspector; only isUnlocked is persisted, keyed
    /// by the entry's position in the list.
    /// </summary>
    [System.Serializable]
    public class Achievement
    {
        public string title;
        public string description;
        public int requiredLevel;
        public Sprite achievementIcon;
        public bool isUnlocked;
    }

    [System.Serializable]
    public class Reward
    {
        public string rewardName;
        public int requiredLevel;
        public GameObject rewardPrefab;
        public bool isUnlocked;
    }

    // 成就和奖励系统
    public List<Achievement> achievements = new List<Achievement>();
    /// <summary>
    /// Rewards come only from the Inspector; SetupDefaultAchievements adds nothing here.
    /// </summary>
    public List<Reward> rewards = new List<Reward>();
    /// <summary>
    /// Lifetime counters that are loaded in Awake and written on every save.
    /// </summary>
    public int totalGamesPlayed;
    public int totalLevelsBuilt;

    private void Awake()
    {
        // A second manager arriving with a new scene destroys itself, so the persisted one keeps
        // its state and its single sceneUnloaded subscription.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        // 加载玩家数据
        // Defaults are added before loading so saved flags are applied to them.
        SetupDefaultAchievements();
        LoadPlayerData();
        // Runs after loading so a recorded high score can unlock achievements even when saved
        // flags say false; it only ever sets flags to true.
        CheckPreviousAchievements();

        // 添加场景卸载监听
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    // 场景卸载时调用
    private void OnSceneUnloaded(Scene scene)
    {
        // 保存数据
        SavePlayerData();
    }

    // 销毁时移除监听
    private void OnDestroy()
    {
        // Removing a handler that was never added, as for a duplicate destroyed in Awake, does
        // nothing.
        SceneManager.sceneUnloaded -= OnSceneUnloaded;

        // Only the live singleton saves, so a destroyed duplicate cannot overwrite stored data
        // with its own values.
        if (Instance == this)
        {
            SavePlayerData();
            Instance = null;
        }
    }

    private void SetupDefaultAchievements()
    {
        // 如果是第一次运行或没有成就数据，设置默认成就
        if (achievements.Count == 0)
        {
            achievements.Add(new Achievement { title = "新手建筑师", description = "完成第一层建筑", requiredLevel = 1 });
            achievements.Add(new Achievement { title = "建筑学徒", description = "建造5层楼而不倒塌", requiredLevel = 5 });
            achievements.Add(new Achievement { title = "高楼建筑师", description = "建造10层楼而不倒塌", requiredLevel = 10 });
            achievements.Add(new Achievement { title = "摩天大楼专家", description = "建造20层楼而不倒塌", requiredLevel = 20 });
            achievements.Add(new Achievement { title = "建筑大师", description = "建造50层楼而不倒塌", requiredLevel = 50 });
        }

        // 检查之前的成绩是否已经解锁了某些成就
        CheckPreviousAchievements();
    }

    // 检查之前的成绩是否已经解锁了某些成就
    private void CheckPreviousAchievements()
    {
        // If BaGameManager is not present yet, the flags stay as they were loaded.
        if (BaGameManager.Instance == null)
            return;

        int highestLevel = BaGameManager.Instance.HighestLevel;

        // 遍历所有成就，如果历史最高分已经达到成就要求，自动解锁
        foreach (var achievement in achievements)
        {
            // Example: a highest level of 12 unlocks the default requirements 1, 5 and 10, but not
            // 20 or 50.
            if (highestLevel >= achievement.requiredLevel)
            {
                achievement.isUnlocked = true;
            }
        }
    }

    // 游戏结束时更新分数并检查成就
    public void UpdateScore(int level)
    {
        // The level is added to the running total as given, so a game ending at 7 adds 7.
        totalGamesPlayed++;
        totalLevelsBuilt += level;

        // 检查是否解锁新成就
        CheckAchievements(level);

        // 检查是否获得新奖励
        CheckRewards(level);

        // 保存更新后的数据
        SavePlayerData();
    }

    // 检查成就解锁
    private void CheckAchievements(int level)
    {
        bool newAchievement = false;

        foreach (var achievement in achievements)
        {
            // Already unlocked entries are skipped, so each notification fires once per entry.
            // Example: level 6 with nothing unlocked unlocks the default requirements 1 and 5.
            if (!achievement.isUnlocked && level >= achievement.requiredLevel)
            {
                achievement.isUnlocked = true;
                newAchievement = true;
                ShowAchievementNotification(achievement);
            }
        }

        // 如果解锁了新成就，播放音效
        if (newAchievement)
        {
            // One sound is played per call, however many entries unlocked.
            PlayAchievementSound();
        }
    }

    // 检查奖励解锁
    private void CheckRewards(int level)
    {
        bool newReward = false;

        foreach (var reward in rewards)
        {
            // Follows the same once-only rule as achievements, checked against the same finished
            // level.
            if (!reward.isUnlocked && level >= reward.requiredLevel)
            {
                reward.isUnlocked = true;
                newReward = true;
                ShowRewardNotification(reward);
            }
        }

        // 如果获得了新奖励，播放音效
        if (newReward)
        {
            PlayRewardSound();
        }
    }

    // 显示成就通知
    private void ShowAchievementNotification(Achievement achievement)
    {
    }

    // 显示奖励通知
    private void ShowRewardNotification(Reward reward)
    {
    }

    // 播放成就获取音效
    private void PlayAchievementSound()
    {
        // 如果UI管理器存在，使用它播放音效
        if (BaUIManager.Instance != null && BaUIManager.Instance.levelUpSound != null)
        {
            // 播放成功音效
            BaUIManager.Instance.PlayLevelUpSound();
        }
    }

    private void PlayRewardSound()
    {
        // 如果UI管理器存在，使用它播放音效
        if (BaUIManager.Instance != null && BaUIManager.Instance.levelUpSound != null)
        {
            // 播放成功音效
            BaUIManager.Instance.PlayLevelUpSound();
        }
    }

    // 保存玩家数据
    private void SavePlayerData()
    {
        PlayerPrefs.SetInt("TotalGamesPlayed", totalGamesPlayed);
        PlayerPrefs.SetInt("TotalLevelsBuilt", totalLevelsBuilt);

        // 保存成就状态
        for (int i = 0; i < achievements.Count; i++)
        {
            // Flags are keyed by index, so reordering or inserting entries moves saved flags onto
            // different entries.
            PlayerPrefs.SetInt("Achievement_" + i, achievements[i].isUnlocked ? 1 : 0);
        }

        // 保存奖励状态
        for (int i = 0; i < rewards.Count; i++)
        {
            PlayerPrefs.SetInt("Reward_" + i, rewards[i].isUnlocked ? 1 : 0);
        }

        // Writes to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
    }

    // 加载玩家数据
    private void LoadPlayerData()
    {
        totalGamesPlayed = PlayerPrefs.GetInt("TotalGamesPlayed", 0);
        totalLevelsBuilt = PlayerPrefs.GetInt("TotalLevelsBuilt", 0);

        // 加载成就状态
        for (int i = 0; i < achievements.Count; i++)
        {
            // A missing key leaves the current flag alone, so an entry appended later starts
            // locked.
            if (PlayerPrefs.HasKey("Achievement_" + i))
            {
                achievements[i].isUnlocked = PlayerPrefs.GetInt("Achievement_" + i) == 1;
            }
        }

        // 加载奖励状态
        for (int i = 0; i < rewards.Count; i++)
        {
            if (PlayerPrefs.HasKey("Reward_" + i))
            {
                rewards[i].isUnlocked = PlayerPrefs.GetInt("Reward_" + i) == 1;
            }
        }
    }

    // 重置所有数据（用于测试或重新开始）
    public void ResetAllData()
    {
        totalGamesPlayed = 0;
        totalLevelsBuilt = 0;

        // 重置所有成就和奖励状态
        foreach (var achievement in achievements)
        {
            achievement.isUnlocked = false;
        }

        foreach (var reward in rewards)
        {
            reward.isUnlocked = false;
        }

        // 清除保存的数据
        PlayerPrefs.DeleteKey("TotalGamesPlayed");
        PlayerPrefs.DeleteKey("TotalLevelsBuilt");

        // 清除成就和奖励状态
        for (int i = 0; i < achievements.Count; i++)
        {
            // Only keys for indices within the current list sizes are deleted.
            PlayerPrefs.DeleteKey("Achievement_" + i);
        }

        for (int i = 0; i < rewards.Count; i++)
        {
            PlayerPrefs.DeleteKey("Reward_" + i);
        }

        PlayerPrefs.Save();
    }
}
