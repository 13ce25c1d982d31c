/*
 * Tracks a player's experience total and level, drives the level text, progress bar, character
 * sprite and tip UI, and grants daily login and training rewards. Rewards add experience through
 * AddExperience, which recomputes the level from the threshold table, redraws the UI, plays
 * effects, raises events, writes the total to PlayerPrefs under a per-user key and then posts it
 * to update_growth.php. Posts that fail or run offline become "growth" records in
 * TrOfflineManager, which SyncPendingExperience later answers with one post of the current total.
 * The object persists across scenes as a singleton, so after each scene load it finds its UI
 * components again by name before redrawing. Daily reward checks combine static flags, PlayerPrefs
 * dates and a server query, falling back to local rules when the request fails.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using System;
using TrProject.Data;
using TrProject.Config;
using UnityEngine.Networking;
using TrProject.Utils;

/// <summary>
/// Only the first instance survives; it holds the live totals in instance fields, while the reward
/// flags are static and shared for the whole run.
/// </summary>
public class TrGrowthManager : MonoBehaviour
{

    // 单例实例
    private static TrGrowthManager instance;
    /// <summary>
    /// Set in Awake by the first instance to wake; later duplicates destroy themselves and leave it
    /// unchanged.
    /// </summary>
    public static TrGrowthManager Instance => instance;

    // UI组件引用
    [SerializeField] private Text levelText;         // 显示等级的文本
    [SerializeField] private Slider expSlider;        // 经验条滑块
    [SerializeField] private Text tipsText;           // 显示提示语的文本
    [SerializeField] private Image characterImage;     // 角色形象图片
    /// <summary>
    /// Seconds a tip stays visible before HideTipAfterDelay hides it; each new ShowTip restarts
    /// this full wait.
    /// </summary>
    [SerializeField] private float tipShowTime = 3f;  // 提示语显示时间

    // 角色数据
    private int currentLevel = 1;                     // 当前等级
    /// <summary>
    /// Indexed by level minus one; UpdateUICore clamps to the last sprite, so fewer than ten
    /// sprites make higher levels reuse the final one, while ChangeCharacterImage skips its fade
    /// for an index past the end.
    /// </summary>
    [SerializeField] private Sprite[] characterSprites; // 存储所有等级的角色形象

    // 每个等级的鼓励语
    private string[][] levelTips = new string[][] {
        // 等级1
        new string[] {
            "谢谢你选择了我！",
            "期待每天都能见到你！",
            "我们一起加油吧！",
            "你的坚持是我的力量！",
            "你的每次训练我都变更强！",
            "你没有放弃我，谢谢！",
            "我们是最棒的伙伴！",
            "我能感受到你的努力！"
        },
        // 等级2
        new string[] {
            "哇！我看到一道光了！",
            "谢谢你让我有了改变！",
            "你看到我的裂痕了吗？",
            "因为你我开始改变！",
            "你的努力真的有用！",
            "我现在充满了期待！",
            "我们一起继续加油吧！",
            "你也在每天成长吗？"
        },
        // 等级3
        new string[] {
            "我们马上就要见面了！",
            "我好紧张又好兴奋！",
            "你期待我们见面吗？",
            "我快要冲破蛋壳了！",
            "谢谢你从不放弃！",
            "我在为见面做准备！",
            "突破的时刻要到了！",
            "我好期待外边的世界"
        },
        // 等级4
        new string[] {
            "我终于见到你了！",
            "这个世界太美了！",
            "谢谢你的每天的坚持！",
            "因为你，我变成小鲸鱼了！",
            "现在我们可以一起玩！",
            "从蛋壳到现在都有你！",
            "我的新生因为你！",
            "让我们约定一起探索世界吧！"
        },
        // 等级5
        new string[] {
            "每天都是新的开始！",
            "今天又是元气满满的一天！",
            "我们是最好的搭档！",
            "谢谢你让我体验自由！",
            "你让我发现新奇事物！",
            "哈哈，我变得更灵活了！",
            "让我们一起继续前进吧！"
        },
        // 等级6
        new string[] {
            "看！我长大了好多！",
            "都是你用心训练的结果！",
            "我变得更健康强壮了！",
            "谢谢你一直相信我！",
            "你的坚持给我力量！",
            "和你训练最快乐！",
            "我现在很厉害了！",
            "我们一起努力吧！"
        },
        // 等级7
        new string[] {
            "我现在变得好聪明！",
            "我新配的眼镜好看吗！",
            "我看的越来越清楚了！",
            "今天你过的怎么样？",
            "看到你，又是开心的一天！",
            "每天看到你，是我最开心的时候！",
            "坚持就是胜利！",
            "你还记得我们的约定吗！"
        },
        // 等级8
        new string[] {
            "我的新帽子，好看吗？",
            "你觉得我的鞋子好看吗？",
            "我看这个世界越来越清楚了，你那？",
            "我好幸福好开心！",
            "我是最美的小鲸鱼！",
            "很幸运与你相遇",
            "谢谢你让我这么特别！",
            "我们的努力闪闪发光！"
        },
        // 等级9
        new string[] {
            "我们一起创造了传说！",
            "时间见证我们的友谊！",
            "谢谢你从不放弃我！",
            "因为你的坚持，我成长了很多",
            "这是你坚持的证明！",
            "我们永远是好伙伴！",
            "因为有你我才闪光！",
            "我们成为传说了！"
        },
        // 等级10（满级）
        new string[] {
            "很高兴，我们的世界越来越清楚了",
            "感谢你的坚持不懈！",
            "注意保护用眼哦",
            "我们的目标快要达成了！",
            "我们的约定就要实现了！",
            "我们的旅程真美好！",
            "一起守护更多小朋友！",
            "我会保护你和大家的眼睛！"
        }
    };

    // 每个等级升级所需的经验值
    private readonly int[] LEVEL_EXP_REQUIREMENTS = new int[]
    {
        0,     // 1级开始（起始等级）
        210,   // 2级所需经验值
        840,   // 3级所需经验值
        1740,  // 4级所需经验值
        3240,  // 5级所需经验值
        5340,  // 6级所需经验值
        8040,  // 7级所需经验值
        12240, // 8级所需经验值
        17640, // 9级所需经验值
        28440  // 10级所需经验值
    };

    // 每日奖励相关常量
    private const string LAST_LOGIN_REWARD_DATE_KEY = "LastLoginRewardDate";
    /// <summary>
    /// Key for the PlayerPrefs date of the last training reward; unlike LocalExperienceKey it holds
    /// no user id.
    /// </summary>
    private const string DAILY_TRAINING_REWARD_DATE_KEY = "DailyTrainingRewardDate";
    private const int EXP_PER_LOGIN = 10; // 每次登录获得的经验值
    private const int EXP_PER_TRAINING = 20; // 每次训练获得的经验值
    /// <summary>
    /// CalculateLevel cannot go above this because the threshold table has ten entries;
    /// GetRequiredExpForNextLevel and CalculateExpProgress treat it as the cap.
    /// </summary>
    private const int MAX_LEVEL = 10; // 最大等级限制

    // 经验值变化事件
    public static event Action<int, int> OnExperienceGained;
    // 等级变化事件
    public static event Action<int, int> OnLevelChanged;

    // 静态标志，使用静态变量确保重新加载场景后仍能保持状态
    private static bool hasCheckedTodayLoginReward = false;
    /// <summary>
    /// Set once a training reward is granted or the stored date matches today; only
    /// ResetDailyRewardStatus sets it back to false.
    /// </summary>
    private static bool hasGivenTodayTrainingReward = false;
    /// <summary>
    /// Date string in yyyy-MM-dd form of the last login check; CheckAndAddLoginReward compares it
    /// with today to reset hasCheckedTodayLoginReward when the day changes.
    /// </summary>
    private static string lastCheckedLoginDate = "";
    // 当前经验值，用于避免重复添加
    private int currentExp = 0;

    // 当前提示协程
    private Coroutine tipCoroutine = null;

    // 服务器响应数据类
    [Serializable]
    private class GrowthResponse
    {
        /// <summary>
        /// JsonUtility fills these public fields by matching JSON key names; success gates every
        /// branch that trusts the reply, and data carries the server's experience and level.
        /// </summary>
        public bool success;
        public string message;
        public GrowthData data;
    }

    // 错误响应数据类
    [Serializable]
    private class ErrorResponse
    {
        public bool success;
        public string message;
    }

    // 添加同步数据类
    [Serializable]
    private class SyncGrowthData
    {
        /// <summary>
        /// Payload stored as JSON in each pending record; SyncPendingExperience parses it only to
        /// test validity and then posts the live total instead.
        /// </summary>
        public int experience;
        public int level;
    }

    // 添加奖励检查响应数据类
    [Serializable]
    private class RewardCheckResponse
    {
        public bool success;
        public string message;
        public RewardCheckData data;
    }

    // 添加奖励检查数据类
    [Serializable]
    private class RewardCheckData
    {
        /// <summary>
        /// Only hasReceived false leads the server checks to grant a reward; true ends the check
        /// without granting anything.
        /// </summary>
        public bool hasReceived;
        public string rewardType;
        public string checkDate;
    }

    // 初始化组件引用
    private void Awake()
    {
        // 实现单例模式
        if (instance == null)
        {
            instance = this;
            
            // 先从父对象中转移出来
            if (transform.parent != null)
            {
                // DontDestroyOnLoad acts only on root objects, so the manager is detached from any
                // parent first; otherwise it would be unloaded with its parent's scene.
                transform.SetParent(null);
            }
            
            gameObject.name = "TrGrowthManager_DontDestroy";
            DontDestroyOnLoad(gameObject);
            
            // 确保物体处于激活状态
            if (!gameObject.activeSelf)
            {
                // An inactive object cannot start coroutines, and most of this class's work runs
                // through StartCoroutine.
                gameObject.SetActive(true);
            }
            
            // 注册场景加载事件监听，场景切换后更新UI
            UnityEngine.SceneManagement.SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else if (instance != this)
        {
            // A second manager, such as one placed in a scene that is loaded again, destroys
            // itself before subscribing to sceneLoaded, so only the surviving instance handles
            // scene changes.
            Destroy(gameObject);
            return;
        }
    }
    
    // 场景加载事件处理
    private void OnSceneLoaded(UnityEngine.SceneManagement.Scene scene, UnityEngine.SceneManagement.LoadSceneMode mode)
    {
        // 确保物体仍处于激活状态
        if (gameObject != null && !gameObject.activeInHierarchy)
        {
            // 直接使用SetActive(true)，不要设置为false
            gameObject.SetActive(true);
        }
        
        // 如果不是当前实例，则返回
        if (instance != this)
        {
            return;
        }
        
        // The UI references from the previous scene no longer point at live objects, so
        // DelayedUIUpdate rebinds them one frame later before drawing.
        StartCoroutine(DelayedUIUpdate());
    }

    // 从UserData刷新经验值
    private void RefreshExperienceFromSource()
    {
        // A saved local value for this user wins over the UserData field; since
        // SaveLocalExperience runs on every gain and load, UserData is read here only while
        // nothing is stored under the key, and it is then saved so the next call takes the local
        // path.
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null) return;

        // 如果本地有未同步数据（LoadLocalExperience返回true），就不覆盖
        if (LoadLocalExperience()) return;

        // 没有本地数据时，从UserData加载
        currentExp = user.Experience;
        currentLevel = CalculateLevel(currentExp);
        SaveLocalExperience();
    }

    /// <summary>
    /// Waits one frame, reloads the totals, rebinds UI references and redraws without a random tip;
    /// the rebind must come first because UpdateUICore returns early while any reference is null.
    /// </summary>
    private IEnumerator DelayedUIUpdate()
    {
        yield return null;
        RefreshExperienceFromSource();
        // 在任何UI更新之前，确保UI组件引用正确
        RebindUIComponents();

        // 只有在用户已登录时才更新UI
        if (TrUserManager.Instance?.CurrentUser != null)
        {
            UpdateUIOnly();
        }
    }

    // 开始部分：加载用户数据
    private void Start()
    {
        // The first upload of queued experience is delayed three seconds through Invoke, and
        // TryInitialSync does nothing if CurrentUser is still null by then; with no network at
        // Start, the upload is left to the network-status event.
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            Invoke(nameof(TryInitialSync), 3f);
        }
    }

    private void TryInitialSync()
    {
        if (TrUserManager.Instance?.CurrentUser != null)
        {
            SyncPendingExperience();
        }
    }

    // 增加经验值
    public void AddExperience(int exp)
    {
        // Zero and negative amounts are ignored. For any positive gain the method also raises
        // OnExperienceGained with the amount and new total, saves locally and starts a server
        // sync, in that order.
        if (exp <= 0) return;
        
        // The old level is captured before the total changes so a jump across several thresholds
        // fires one level-up; e.g. 200 exp plus 700 gives 900, level 1 to level 3, and the effect
        // receives 1 and 3.
        int oldLevel = currentLevel;
        currentExp += exp;
        
        // 计算新等级
        int newLevel = CalculateLevel(currentExp);
        currentLevel = newLevel;
        
        // 更新UI显示
        UpdateUI();
        
        // 播放经验值变化动画和音效
        ShowExpGainEffect(exp);
        
        // 检查是否升级（升级特效中触发等级变化事件）
        if (newLevel > oldLevel)
        {
            // UpdateUI above may already have shown a random tip; the level-up ShowTip here
            // replaces it because ShowTip stops the running tip timer, so the congratulation
            // message is the one left visible.
            ShowLevelUpEffect(oldLevel, newLevel);
        }
        
        // 触发经验值变化事件
        OnExperienceGained?.Invoke(exp, currentExp);
        
        // 保存到本地
        SaveLocalExperience();
        
        // 调用服务器API更新经验值
        StartCoroutine(SyncExperience());
    }

    // 显示经验值增加的视觉效果
    private void ShowExpGainEffect(int exp)
    {
        // 播放经验值条动画
        if (expSlider != null)
        {
            // The bar pulse needs the slider; the floating text below has its own guard on
            // characterImage.
            StartCoroutine(PulseExpBar());
        }
        
        // 显示浮动文字
        ShowFloatingText($"+{exp}", Color.green);
    }

    // 显示升级特效
    private void ShowLevelUpEffect(int oldLevel, int newLevel)
    {
        // 显示升级提示
        ShowTip($"恭喜! 升级到 {newLevel} 级!");
        
        // 播放等级文本动画
        if (levelText != null)
        {
            StartCoroutine(PulseLevelText());
        }
        
        // 显示角色变化
        if (characterImage != null)
        {
            // Levels become zero-based sprite indices, e.g. 2 to 3 becomes 1 to 2; an index past
            // the sprite array makes the coroutine exit without fading.
            StartCoroutine(ChangeCharacterImage(oldLevel - 1, newLevel - 1));
        }
        
        // 显示升级文字
        ShowFloatingText($"升级到 {newLevel} 级!", Color.yellow);
        
        // 触发等级变化事件
        OnLevelChanged?.Invoke(oldLevel, newLevel);
    }

    // 经验条脉冲动画
    private IEnumerator PulseExpBar()
    {
        if (expSlider == null) yield break;
        
        // The flash needs an Image on the slider's fillRect; a slider without one skips the pulse.
        var fillImage = expSlider.fillRect?.GetComponent<Image>();
        if (fillImage == null) yield break;

        Color originalColor = fillImage.color;
        // The fill shows white for 0.2 seconds and then goes back to the colour read just before.
        fillImage.color = Color.white;
        
        // 脉冲效果
        yield return new WaitForSeconds(0.2f);
        fillImage.color = originalColor;
    }

    // 等级文本脉冲动画
    private IEnumerator PulseLevelText()
    {
        if (levelText == null) yield break;
        
        Vector3 originalScale = levelText.transform.localScale;
        float duration = 0.5f;
        float elapsed = 0;

        while (elapsed < duration)
        {
            float t = elapsed / duration;
            // Scale follows a half sine: 1.0 at the start, 1.3 at t = 0.5 (0.25 s in), falling
            // back toward 1.0; the last frame can stop short, so the original scale is set after
            // the loop.
            float scale = 1 + Mathf.Sin(t * Mathf.PI) * 0.3f;
            levelText.transform.localScale = originalScale * scale;
            elapsed += Time.deltaTime;
            yield return null;
        }

        levelText.transform.localScale = originalScale;
    }

    // 角色图片变化动画
    private IEnumerator ChangeCharacterImage(int oldIndex, int newIndex)
    {
        if (characterImage == null || characterSprites == null
            || oldIndex < 0 || newIndex < 0
            || oldIndex >= characterSprites.Length || newIndex >= characterSprites.Length)
            yield break;

        Color originalColor = characterImage.color;
        float duration = 0.3f;
        float elapsed = 0;
        
        // 渐变效果
        while (elapsed < duration)
        {
            // Alpha falls from 1 to 0 over 0.3 s regardless of the original alpha; the sprite is
            // swapped while invisible, alpha then rises from 0 to 1, and the original colour,
            // alpha included, is put back at the end.
            float t = 1 - (elapsed / duration);
            characterImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, t);
            elapsed += Time.deltaTime;
            yield return null;
        }

        // 切换图片
        characterImage.sprite = characterSprites[newIndex];
        
        // 恢复渐变效果
        elapsed = 0;
        while (elapsed < duration)
        {
            float t = elapsed / duration;
            characterImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, t);
            elapsed += Time.deltaTime;
            yield return null;
        }

        characterImage.color = originalColor;
    }

    // 经验值同步事件
    public static event Action<bool, int> OnExperienceSynced;  // 参数: 是否成功, 同步后的经验值

    // 同步经验值到服务器
    private IEnumerator SyncExperience()
    {
        // 保存到本地
        SaveLocalExperience();

        // With no network the total is queued at once instead of spending three failed attempts.
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            SaveToPendingSync();
            yield break;
        }

        // Up to three attempts one second apart; each attempt re-reads currentExp, so gains made
        // during a wait are sent as well.
        bool syncSuccess = false;
        int retryCount = 0;
        int maxRetries = 3; // 最多重试3次

        while (!syncSuccess && retryCount < maxRetries)
        {

            if (retryCount > 0)
            {
                // 等待1秒后重试
                yield return new WaitForSeconds(1f);
            }
            int calculatedLevel = CalculateLevel(currentExp);

            // API请求
            WWWForm form = new WWWForm();
            form.AddField("user_id", TrUserManager.Instance.CurrentUser.id);
            form.AddField("experience", currentExp);
            form.AddField("level", calculatedLevel); // 使用计算出的新等级
            form.AddField("timestamp", TrTimeUtil.GetTimestamp().ToString());

            string apiUrl = TrAPIConfig.GetApiUrl("update_growth.php");

            using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
            {
                // 添加会话cookie到请求头
                string sessionCookies = TrUserManager.Instance.GetSessionCookies();
                if (!string.IsNullOrEmpty(sessionCookies))
                {
                    www.SetRequestHeader("Cookie", sessionCookies);
                }

                // A 10-second timeout bounds each attempt, so three attempts with two one-second
                // waits take about 32 seconds at most.
                www.timeout = 10;
                yield return www.SendWebRequest();

                if (www.result == UnityWebRequest.Result.Success)
                {
                    string responseText = www.downloadHandler.text;
                    try
                    {
                        // A reply that is not valid JSON throws and is swallowed, and success
                        // false is handled the same way; both count as a failed attempt and lead
                        // to another try.
                        GrowthResponse response = JsonUtility.FromJson<GrowthResponse>(responseText);

                        if (response != null && response.success)
                        {
                            syncSuccess = true;

                            // 同步成功，通知其他组件
                            OnExperienceSynced?.Invoke(true, currentExp);
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
            }
            retryCount++;
        }

        // 如果同步失败，保存到待同步队列
        if (!syncSuccess)
        {
            // After the last failure the total is queued, and listeners receive false with the
            // locally kept value.
            SaveToPendingSync();
            // 通知同步失败，但数据已经在本地保存
            OnExperienceSynced?.Invoke(false, currentExp);
        }
    }

    // 保存到待同步队列的方法
    private void SaveToPendingSync()
    {
        // Any exception while building or storing the record is swallowed; the total still lives
        // in PlayerPrefs because SyncExperience saved it first.
        try
        {
            // 创建同步数据对象
            int calculatedLevel = CalculateLevel(currentExp);
            // The record holds the total and level at this moment, but SyncPendingExperience later
            // sends the live total rather than these stored values.
            SyncGrowthData syncData = new SyncGrowthData
            {
                experience = currentExp,
                level = calculatedLevel // 使用最新的计算等级
            };

            string jsonData = JsonUtility.ToJson(syncData);

            // 创建待同步记录
            PendingSync pendingSyncData = new PendingSync
            {
                Type = "growth",
                Data = jsonData,
                Time = DateTime.Now
            };

            // Without a TrOfflineManager no record is kept, so only the PlayerPrefs copy remains.
            if (TrOfflineManager.Instance != null)
            {
                TrOfflineManager.Instance.SavePendingSync(pendingSyncData);
            }
        }
        catch (Exception)
        {
        }
    }

    // 同步待办的经验值
    public void SyncPendingExperience()
    {
        if (TrOfflineManager.Instance == null) return;
        // Both the offline store and a logged-in user are needed; otherwise the call returns
        // quietly and leaves queued records untouched.
        if (TrUserManager.Instance?.CurrentUser == null) return;
        List<PendingSync> pendingSyncs = TrOfflineManager.Instance.GetPendingSyncs("growth");
        if (pendingSyncs == null || pendingSyncs.Count == 0) return;

        // 过滤无效数据

        List<PendingSync> validSyncs = new List<PendingSync>();
        foreach (var pendingSync in pendingSyncs)
        {
            try
            {
                // JsonUtility throws on malformed JSON, which marks the record invalid and removes
                // it; the parsed value itself is not used.
                SyncGrowthData growthData = JsonUtility.FromJson<SyncGrowthData>(pendingSync.Data.ToString());
                validSyncs.Add(pendingSync);
            }
            catch
            {
                // 删除无效数据
                if (TrOfflineManager.Instance != null)
                {
                    TrOfflineManager.Instance.RemovePendingSync(pendingSync);
                }
            }
        }

        if (validSyncs.Count == 0) return;

        // 使用最新经验值同步
        int latestExp = currentExp;

        // Only the current total is sent, once, however many records are queued; e.g. three
        // records holding 300, 320 and 340 while currentExp is 360 produce a single post of 360 at
        // level 2.
        int calculatedLevel = CalculateLevel(currentExp); // 计算最新等级

        WWWForm form = new WWWForm();
        form.AddField("user_id", TrUserManager.Instance.CurrentUser.id);
        form.AddField("experience", latestExp);
        form.AddField("level", calculatedLevel); // 使用计算出的新等级
        form.AddField("timestamp", TrTimeUtil.GetTimestamp().ToString());

        // The form is built here, so the values sent are fixed before the request starts even if
        // experience is gained meanwhile.
        StartCoroutine(SyncPendingExperienceCoroutine(form, validSyncs));
    }

    // 同步待办的经验值协程
    private IEnumerator SyncPendingExperienceCoroutine(WWWForm form, List<PendingSync> pendingSyncs)
    {
        string apiUrl = TrAPIConfig.GetApiUrl("update_growth.php");

        // No timeout is set on this request, unlike the others, so the wait is bounded only by
        // UnityWebRequest's own defaults.
        using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
        {
            // 添加会话cookie到请求头
            string sessionCookies = TrUserManager.Instance.GetSessionCookies();
            if (!string.IsNullOrEmpty(sessionCookies))
            {
                www.SetRequestHeader("Cookie", sessionCookies);
            }
            yield return www.SendWebRequest();
            if (www.result == UnityWebRequest.Result.Success)
            {
                string responseText = www.downloadHandler.text;

                try
                {
                    GrowthResponse response = JsonUtility.FromJson<GrowthResponse>(responseText);

                    if (response != null && response.success)
                    {
                        // 成功同步，删除所有待同步数据
                        foreach (var pendingSync in pendingSyncs)
                        {
                            // Records are removed only after the server reports success; a failed
                            // request leaves them for a later SyncPendingExperience call.
                            TrOfflineManager.Instance.RemovePendingSync(pendingSync);
                        }

                        // 使用服务器返回的最新经验值更新界面
                        if (response.data != null && response.data.experience > 0)
                        {
                            // Only a positive server total is adopted. The server level set next
                            // lasts only until UpdateUICore runs with all UI references bound,
                            // since it recomputes the level from the total.
                            currentExp = response.data.experience;
                            // 使用服务器返回的等级值，确保与经验值匹配
                            if (response.data.level > 0)
                            {
                                currentLevel = response.data.level;
                            }
                            UpdateUI();
                        }

                        // 更新用户数据
                        if (TrUserManager.Instance?.CurrentUser != null)
                        {
                            // UserData and its saved copy are brought in line with the final
                            // values whether or not the server total was adopted.
                            TrUserManager.Instance.CurrentUser.Experience = currentExp;
                            TrUserManager.Instance.CurrentUser.Level = currentLevel;
                            TrUserManager.Instance.SaveUserInfo();
                        }

                        // 通知同步成功
                        OnExperienceSynced?.Invoke(true, currentExp);
                    }
                }
                catch (Exception)
                {
                }
            }
        }
    }

    // 网络状态变化的处理
    private void OnNetworkStatusChanged(bool isConnected)
    {
        // Reconnection starts the pending upload; SyncPendingExperience returns quietly when there
        // is no user or nothing is queued.
        if (isConnected)
        {
            SyncPendingExperience();
        }
    }

    // 在OnEnable中注册网络状态变化事件
    private void OnEnable()
    {
        // Subscribed here and removed in OnDisable, so the manager ignores network changes while
        // disabled.
        TrAPIConfig.OnNetworkStatusChanged += OnNetworkStatusChanged;
    }

    // 重新绑定UI组件
    private void RebindUIComponents()
    {
        // 如果UI组件为空，尝试重新查找
        if (levelText == null)
        {
            // Only null references are looked up again; the names are tried in order, and
            // GameObject.Find sees active objects only.
            levelText = FindUIComponent<Text>(new string[] { 
                "LevelText", "Level Text", "等级文本", "levelText" 
            });
        }

        if (expSlider == null)
        {
            expSlider = FindUIComponent<Slider>(new string[] {
                "ExpSlider", "ExperienceSlider", "经验条", "expSlider", "Exp Slider"
            });
        }

        if (tipsText == null)
        {
            tipsText = FindUIComponent<Text>(new string[] {
                "TipsText", "Tips Text", "提示文本", "tipsText"
            });
        }

        if (characterImage == null)
        {
            characterImage = FindUIComponent<Image>(new string[] {
                "CharacterImage", "Character Image", "角色图片", "characterImage"
            });
        }

        // 如果还是找不到组件，尝试在所有Canvas中搜索
        if (levelText == null || expSlider == null)
        {
            // Canvas fallback: the first Text under a canvas is kept only if its name contains
            // "level" in any case, and the first Slider under any active canvas is taken with no
            // name check. GetComponentInChildren stops at the first Text, so a level text that is
            // not first in its canvas is not found this way.
            var allCanvases = UnityEngine.Object.FindObjectsOfType<Canvas>();
            foreach (var canvas in allCanvases)
            {
                if (levelText == null)
                {
                    levelText = canvas.GetComponentInChildren<Text>();
                    if (levelText != null && !levelText.name.ToLower().Contains("level"))
                    {
                        levelText = null; // 如果名称不匹配，重置
                    }
                }

                if (expSlider == null)
                {
                    expSlider = canvas.GetComponentInChildren<Slider>();
                }
            }
        }
    }

    // 查找UI组件的辅助方法
    private T FindUIComponent<T>(string[] possibleNames) where T : Component
    {
        // An object found by name but lacking T does not end the search; the next name is tried,
        // and null is returned when none match.
        foreach (string name in possibleNames)
        {
            GameObject obj = GameObject.Find(name);
            if (obj != null)
            {
                T component = obj.GetComponent<T>();
                if (component != null)
                {
                    return component;
                }
            }
        }

        return null;
    }

    // 在OnDisable中取消注册
    private void OnDisable()
    {
        TrAPIConfig.OnNetworkStatusChanged -= OnNetworkStatusChanged;
    }

    // 销毁时取消注册并清理提示
    private void OnDestroy()
    {
        // sceneLoaded is a static event, so without this it would keep calling into the destroyed
        // manager.
        UnityEngine.SceneManagement.SceneManager.sceneLoaded -= OnSceneLoaded;

        if (tipCoroutine != null)
        {
            // Stopping the hide timer here keeps it from touching tipsText after destruction.
            StopCoroutine(tipCoroutine);
            tipCoroutine = null;
        }

        tipsText = null;
    }

    // 本地经验值按用户分开保存，换账号时不会带入上一个账号的经验
    private static string LocalExperienceKey => "LocalExperience_" + (TrUserManager.Instance?.CurrentUser?.id ?? 0);

    // 保存当前经验值到本地
    private void SaveLocalExperience()
    {
        try
        {
            // The JSON stores level and remaining exp with the total, but LoadLocalExperience
            // reads back only experience and recomputes the level. The key is built from
            // CurrentUser at call time, so with no user the value lands under id 0.
            string data = JsonUtility.ToJson(new GrowthData
            {
                level = CalculateLevel(currentExp),
                experience = currentExp,
                RequiredExp = GetRequiredExpForNextLevel(currentExp)
            });
            PlayerPrefs.SetString(LocalExperienceKey, data);
            PlayerPrefs.Save();
        }
        catch (Exception)
        {
        }
    }

    // 获取下一级所需经验值
    private int GetRequiredExpForNextLevel(int currentTotalExp)
    {
        // This local hides the currentLevel field and is derived from the argument, not from the
        // manager's state.
        int currentLevel = CalculateLevel(currentTotalExp);

        // 如果已经是满级，返回0
        if (currentLevel >= MAX_LEVEL)
        {
            return 0;
        }

        // 计算升到下一级还需要的经验值
        int nextLevelRequirement = LEVEL_EXP_REQUIREMENTS[currentLevel];
        // Entry currentLevel is the next level's threshold because entry i starts level i+1; e.g.
        // 900 exp is level 3, entry 3 is 1740, leaving 840.
        return nextLevelRequirement - currentTotalExp;
    }

    // 从本地加载经验值
    private bool LoadLocalExperience()
    {
        try
        {
            string data = PlayerPrefs.GetString(LocalExperienceKey, "");
            // Returns false when nothing is stored, when parsing throws or when JsonUtility yields
            // null; true means currentExp was replaced.
            if (string.IsNullOrEmpty(data))
            {
                return false;
            }

            GrowthData growthData = JsonUtility.FromJson<GrowthData>(data);
            if (growthData != null)
            {
                // 使用本地保存的数据
                currentExp = growthData.experience;
                currentLevel = CalculateLevel(currentExp);

                // 把本地值写回UserData
                if (TrUserManager.Instance?.CurrentUser != null)
                {
                    // CurrentUser is updated and saved so it matches the total just loaded from
                    // PlayerPrefs.
                    TrUserManager.Instance.CurrentUser.Experience = currentExp;
                    TrUserManager.Instance.CurrentUser.Level = currentLevel;
                    TrUserManager.Instance.SaveUserInfo();
                }

                return true;
            }
        }
        catch (Exception)
        {
        }

        return false;
    }

    // 从服务器加载用户成长数据
    public void LoadUserGrowthData(Action<bool> callback = null)
    {
        StartCoroutine(LoadUserGrowthDataCoroutine(callback));
    }

    // 加载用户成长数据的协程
    private IEnumerator LoadUserGrowthDataCoroutine(Action<bool> callback)
    {
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null)
        {
            // With no user the callback receives false and no request is sent.
            callback?.Invoke(false);
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", user.id);

        string apiUrl = TrAPIConfig.GetApiUrl("get_user_growth.php");
        
        using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
        {
            // 添加会话cookie到请求头
            string sessionCookies = TrUserManager.Instance.GetSessionCookies();
            if (!string.IsNullOrEmpty(sessionCookies))
            {
                www.SetRequestHeader("Cookie", sessionCookies);
            }
            
            // Loading allows 30 seconds, longer than the 10-second sync requests and 5-second
            // reward checks.
            www.timeout = 30;
            yield return www.SendWebRequest();
            
            if (www.result == UnityWebRequest.Result.Success)
            {
                string responseText = www.downloadHandler.text;
                
                GrowthResponse response = JsonUtility.FromJson<GrowthResponse>(responseText);
                // A reply whose success is false drops through to the local fallback below, the
                // same as a network error.
                if (response.success)
                {
                    // 本地存在未同步且比服务器更新的经验值时，保留本地数据并上传
                    List<PendingSync> pendingGrowth = TrOfflineManager.Instance?.GetPendingSyncs("growth");
                    // LoadLocalExperience runs only when growth records are queued, since &&
                    // short-circuits, and it overwrites currentExp as a side effect; when the
                    // loaded total is not greater than the server's, the lines below replace it
                    // again. E.g. local 900 against server 850 keeps and pushes 900; local 800
                    // yields to 850.
                    if (pendingGrowth != null && pendingGrowth.Count > 0 && LoadLocalExperience()
                        && currentExp > response.data.experience)
                    {
                        UpdateUI();
                        SyncPendingExperience();
                        callback?.Invoke(true);
                        yield break;
                    }

                    // 更新当前成长数据
                    currentExp = response.data.experience;
                    currentLevel = CalculateLevel(currentExp);
                    
                    // 更新用户数据
                    if (TrUserManager.Instance?.CurrentUser != null)
                    {
                        TrUserManager.Instance.CurrentUser.Experience = currentExp;
                        TrUserManager.Instance.CurrentUser.Level = currentLevel;
                        TrUserManager.Instance.SaveUserInfo();
                    }
                    
                    // 更新UI
                    UpdateUI();
                    
                    // 保存到本地
                    SaveLocalExperience();
                    
                    // The callback is invoked before returning, so callers learn of success after
                    // the UI and local copy are updated.
                    callback?.Invoke(true);
                    yield break;
                }
            }
        }

        // 如果请求失败，尝试从本地加载
        if (LoadLocalExperience())
        {
            // Success is reported when a local value exists, even though the server was not
            // reached.
            callback?.Invoke(true);
        }
        else
        {
            callback?.Invoke(false);
        }
    }

    // 每次登录时检查并发放奖励（每天一次）
    public void CheckAndAddLoginReward()
    {
        // The date from TrTimeUtil.GetBeijingDate is formatted as yyyy-MM-dd, the same form used
        // for every reward date key and form field here.
        System.DateTime beijingDate = TrTimeUtil.GetBeijingDate();
        string todayDateString = beijingDate.ToString("yyyy-MM-dd");
        
        // 如果今天已经检查过奖励，直接返回（避免重复调用）
        if (hasCheckedTodayLoginReward && lastCheckedLoginDate == todayDateString)
        {
            return;
        }
        
        // 如果日期变了，重置标志（每天重置一次，而不是没上线就重置）
        if (lastCheckedLoginDate != todayDateString)
        {
            // A new date string clears the checked flag, so the guard above lets a check through
            // again after the day changes.
            hasCheckedTodayLoginReward = false;
            lastCheckedLoginDate = todayDateString;
        }
        
        if (!hasCheckedTodayLoginReward)
        {
            hasCheckedTodayLoginReward = true; // 立即设置为已检查，避免重复调用
            
            // 如果当前在主场景，直接检查
            if (TrGameManager.Instance?.CurrentState == TrGameManager.GameState.Main)
            {
                // Outside the Main game state the flag is put back to false below, so a later
                // call, such as from EnsureLoginRewardChecked, can still run today's check.
                StartCoroutine(CheckLoginRewardFromServer());
            }
            else
            {
                // 如果不在主场景，延迟检查
                hasCheckedTodayLoginReward = false;
            }
        }
    }

    // 从服务器检查登录奖励
    private IEnumerator CheckLoginRewardFromServer()
    {
        // One second of grace for CurrentUser to appear; if it is still null the check ends with
        // no reward and no local fallback, while hasCheckedTodayLoginReward stays true for the
        // day.
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null)
        {
            // 如果用户不存在，稍后再试
            yield return new WaitForSeconds(1f);
            user = TrUserManager.Instance?.CurrentUser;
            if (user == null)
            {
                yield break;
            }
        }

        // 检查网络连接
        if (Application.internetReachability == NetworkReachability.NotReachable)
        {
            // 如果没有网络，使用本地检查
            CheckLoginRewardLocally();
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", user.id);
        // The check posts check_date and reward_type to the same endpoint that receives growth
        // updates.
        form.AddField("check_date", TrTimeUtil.GetBeijingDate().ToString("yyyy-MM-dd"));
        form.AddField("reward_type", "login");

        string apiUrl = TrAPIConfig.GetApiUrl("update_growth.php");
        
        UnityWebRequest www = UnityWebRequest.Post(apiUrl, form);

        // 添加会话cookie到请求头
        string sessionCookies = TrUserManager.Instance.GetSessionCookies();
        if (!string.IsNullOrEmpty(sessionCookies))
        {
            www.SetRequestHeader("Cookie", sessionCookies);
        }
        
        // 设置较短的超时时间，避免登录时间过长
        www.timeout = 5;
        
        yield return www.SendWebRequest();
        
        if (www.result == UnityWebRequest.Result.Success)
        {
            string responseText = www.downloadHandler.text;
            try
            {
                RewardCheckResponse response = JsonUtility.FromJson<RewardCheckResponse>(responseText);
                if (response != null && response.success)
                {
                    // hasReceived true ends the check without a reward; the stored PlayerPrefs
                    // date is not consulted in that case.
                    if (!response.data.hasReceived)
                    {
                        // 还没领取奖励，给奖励
                        GiveLoginReward();
                    }
                    yield break;
                }
            }
            catch (System.Exception)
            {
                // 解析响应失败，使用本地检查
            }
        }
        
        // 如果服务器请求失败，使用本地检查
        www.Dispose();
        // Reached on a network error, success false or a parse exception, including one from a
        // missing data object; all of these fall back to the stored date.
        CheckLoginRewardLocally();
    }

    // 本地检查登录奖励（网络失败时使用）
    private void CheckLoginRewardLocally()
    {
        System.DateTime beijingDate = TrTimeUtil.GetBeijingDate();
        string todayDateString = beijingDate.ToString("yyyy-MM-dd");
        // The reward is granted when the stored date differs from today, including when no date
        // was ever stored.
        string lastRewardDate = PlayerPrefs.GetString(LAST_LOGIN_REWARD_DATE_KEY, "");
        
        // 如果上次领取奖励的日期不是今天，则发放奖励
        if (lastRewardDate != todayDateString)
        {
            GiveLoginReward();
        }
    }

    // 发放登录奖励
    private void GiveLoginReward()
    {
        // Experience is added before the date is stored; the record post to the server runs in the
        // background and its reply is not read.
        System.DateTime beijingDate = TrTimeUtil.GetBeijingDate();
        string todayDateString = beijingDate.ToString("yyyy-MM-dd");
        
        // 添加经验值（这里已经保存到本地了）
        AddExperience(EXP_PER_LOGIN);
        
        // 保存登录奖励日期（本地）
        PlayerPrefs.SetString(LAST_LOGIN_REWARD_DATE_KEY, todayDateString);
        PlayerPrefs.Save();
        
        // 立即同步到服务器获取奖励记录（后台进行，不阻塞）
        StartCoroutine(SyncRewardToServer("login", EXP_PER_LOGIN));
    }

    // 检查并给与训练奖励（每日只有一次，且必须达到设置的训练时长）
    public void CheckAndGiveTrainingReward(int trainingMinutes)
    {
        // 获取用户设置的训练时长（以"分钟"为单位）
        // 如果 CurrentUser 为 null，默认使用 30 分钟
        int minimumMinutes = TrUserManager.Instance?.CurrentUser?.DailyTrainingMinutes ?? 30;
        // 检查今天的总训练时长是否达到设置的时长
        int totalTrainingMinutes = GetTodayTotalTrainingMinutes();
        // The threshold uses today's summed record durations, not the trainingMinutes argument,
        // which is only passed on; e.g. records of 20 and 15 minutes today give 35, enough for a
        // 30-minute setting.
        if (totalTrainingMinutes < minimumMinutes)
        {
            return;
        }
        
        System.DateTime beijingDate = TrTimeUtil.GetBeijingDate();
        string todayDateString = beijingDate.ToString("yyyy-MM-dd");
        
        // 如果今天已经给过奖励，不再给
        if (hasGivenTodayTrainingReward)
        {
            return;
        }
        
        // 检查今天是否已经给过训练奖励
        string lastRewardDate = PlayerPrefs.GetString(DAILY_TRAINING_REWARD_DATE_KEY, "");
        // A stored date equal to today also sets the static flag, so later calls stop at the check
        // above. Offline, the reward below is granted without asking the server, and the date it
        // stores blocks a second grant today.
        if (lastRewardDate == todayDateString)
        {
            hasGivenTodayTrainingReward = true;
            return;
        }
        
        // 检查网络连接
        if (Application.internetReachability != NetworkReachability.NotReachable)
        {
            // 从服务器检查今日是否已经领取训练奖励
            StartCoroutine(CheckTrainingRewardFromServer(trainingMinutes));
        }
        else
        {
            // 如果没有网络，直接给奖励并保存到本地
            GiveTrainingReward(trainingMinutes);
        }
    }

    // 从服务器检查训练奖励
    private IEnumerator CheckTrainingRewardFromServer(int trainingMinutes)
    {
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null)
        {
            // With no user the check ends and no reward is granted.
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", user.id);
        form.AddField("check_date", TrTimeUtil.GetBeijingDate().ToString("yyyy-MM-dd"));
        form.AddField("reward_type", "training");

        string apiUrl = TrAPIConfig.GetApiUrl("update_growth.php");
        
        UnityWebRequest www = UnityWebRequest.Post(apiUrl, form);

        // 添加会话cookie到请求头
        string sessionCookies = TrUserManager.Instance.GetSessionCookies();
        if (!string.IsNullOrEmpty(sessionCookies))
        {
            www.SetRequestHeader("Cookie", sessionCookies);
        }
        
        // 设置较短的超时时间
        www.timeout = 5;
        
        yield return www.SendWebRequest();
        
        if (www.result == UnityWebRequest.Result.Success)
        {
            string responseText = www.downloadHandler.text;
            try
            {
                RewardCheckResponse response = JsonUtility.FromJson<RewardCheckResponse>(responseText);
                if (response != null && response.success)
                {
                    // Only an explicit hasReceived false grants the reward; a received reward
                    // leaves state unchanged.
                    if (!response.data.hasReceived)
                    {
                        // 还没领取奖励，给奖励
                        GiveTrainingReward(trainingMinutes);
                    }
                    // 如果已经领取，不做任何操作
                    yield break;
                }
            }
            catch (System.Exception)
            {
                // 解析响应失败，使用本地检查
            }
        }
        
        // 如果服务器请求失败，使用本地检查
        www.Dispose();
        // Unlike the login path, every failure here grants the reward directly without reading the
        // stored date; CheckAndGiveTrainingReward has already compared that date before starting
        // this request.
        GiveTrainingReward(trainingMinutes);
    }

    // 发放训练奖励
    private void GiveTrainingReward(int trainingMinutes)
    {
        System.DateTime beijingDate = TrTimeUtil.GetBeijingDate();
        string todayDateString = beijingDate.ToString("yyyy-MM-dd");
        
        // 添加经验值（这里已经保存到本地了）
        AddExperience(EXP_PER_TRAINING);
        
        // 保存今天给过训练奖励的日期（本地）
        PlayerPrefs.SetString(DAILY_TRAINING_REWARD_DATE_KEY, todayDateString);
        PlayerPrefs.Save();
        
        // The static flag is set after the date is stored, so both the in-memory and the saved
        // check stop further grants today.
        hasGivenTodayTrainingReward = true;
        
        // 立即同步到服务器获取奖励记录（后台进行，不阻塞）
        StartCoroutine(SyncRewardToServer("training", EXP_PER_TRAINING));
    }

    // 同步奖励到服务器（用于获取奖励记录）
    private IEnumerator SyncRewardToServer(string rewardType, int expAmount)
    {
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null)
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", user.id);
        form.AddField("reward_date", TrTimeUtil.GetBeijingDate().ToString("yyyy-MM-dd"));
        form.AddField("reward_type", rewardType);
        // The post records the reward type, amount and date; the experience itself reaches the
        // server through the SyncExperience started by AddExperience.
        form.AddField("exp_amount", expAmount);
        form.AddField("timestamp", TrTimeUtil.GetTimestamp().ToString());

        string apiUrl = TrAPIConfig.GetApiUrl("update_growth.php");
        
        using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
        {
            // 添加会话cookie到请求头
            string sessionCookies = TrUserManager.Instance.GetSessionCookies();
            if (!string.IsNullOrEmpty(sessionCookies))
            {
                www.SetRequestHeader("Cookie", sessionCookies);
            }
            
            www.timeout = 10;
            // The reply is never inspected, so success and failure look the same to callers.
            yield return www.SendWebRequest();
        }
    }

    // 获取今日已训练的总时长（分钟）
    private int GetTodayTotalTrainingMinutes()
    {
        try
        {
            // 获取TrTrainingManager的实例
            if (TrTrainingManager.Instance != null)
            {
                // Sums Duration over records whose TrainingDate falls on today's date from
                // TrTimeUtil; with no TrTrainingManager or on any exception the total is 0, which
                // blocks the training reward for any positive minimum.
                List<TrainingRecord> allRecords = TrTrainingManager.Instance.GetRecentRecords();
                
                // 使用北京时间
                DateTime today = TrTimeUtil.GetBeijingDate().Date;
                
                // 筛选今天的训练记录
                int totalMinutes = allRecords
                    .Where(r => r.TrainingDate.Date == today)
                    .Sum(r => r.Duration);
                
                return totalMinutes;
            }
        }
        catch (Exception)
        {
        }
        
        return 0;
    }

    // 获取训练经验值
    public int GetTrainingExp()
    {
        return EXP_PER_TRAINING;
    }

    // 每次登录时调用此方法
    public void OnUserLogin()
    {
        var user = TrUserManager.Instance?.CurrentUser;
        // An id of 0 is treated the same as having no user.
        if (user == null || user.id == 0)
        {
            return;
        }

        // 从服务器加载用户成长数据
        LoadUserGrowthData((success) =>
        {
        });
    }

    // 确保每次加载场景时都检查奖励
    private void EnsureLoginRewardChecked()
    {
        // 如果今天还没有检查过奖励，则检查
        if (!hasCheckedTodayLoginReward)
        {
            // Runs CheckAndAddLoginReward only while the static flag is false, which includes a
            // day whose check was deferred outside the Main state.
            CheckAndAddLoginReward();
        }
    }

    // 显示浮动文字
    private void ShowFloatingText(string text, Color? color = null, float duration = 3f)
    {
        // characterImage is both guard and anchor: the text starts above it, so without it no text
        // is shown.
        if (characterImage == null) return;

        Canvas canvas = GetActiveCanvas();
        if (canvas == null) return;

        // Text colour defaults to green when no colour is passed.
        GameObject textObj = CreateFloatingTextObject(canvas, text, color ?? Color.green);
        Vector3 startPos = CalculateFloatingTextPosition();
        textObj.transform.position = startPos;

        StartCoroutine(AnimateFloatingText(textObj, startPos, duration));
    }

    // 获取当前可用的Canvas
    private Canvas GetActiveCanvas()
    {
        // 优先使用主场景中的Canvas
        if (TrGameManager.Instance?.MainScene != null)
        {
            Canvas canvas = TrGameManager.Instance.MainScene.GetComponentInChildren<Canvas>();
            if (canvas != null)
            {
                return canvas;
            }
        }

        // Falls back to any active Canvas in the loaded scenes, which can be null and then ends
        // ShowFloatingText.
        return FindObjectOfType<Canvas>();
    }

    // 创建浮动文字对象（优先使用对象池）
    private GameObject CreateFloatingTextObject(Canvas canvas, string text, Color color)
    {
        GameObject textObj = null;

        if (TrObjectPoolManager.Instance != null)
        {
            // A fresh template is built on every call and handed to the pool; if the pool returns
            // a different object, the template is destroyed, so the pool decides whether to reuse
            // an object or keep this one.
            GameObject prefab = CreateNewFloatingTextObject();
            prefab.name = "FloatingText";
            textObj = TrObjectPoolManager.Instance.GetFromPool(prefab, Vector3.zero, Quaternion.identity, canvas.transform);
            if (prefab != textObj)
            {
                Destroy(prefab);
            }
        }
        else
        {
            textObj = CreateNewFloatingTextObject();
            textObj.transform.SetParent(canvas.transform);
        }

        Text textComponent = textObj.GetComponent<Text>();
        if (textComponent != null)
        {
            // Text and colour are set after the object comes back, so a reused pool object shows
            // the new message and colour.
            textComponent.text = text;
            textComponent.color = color;
        }

        return textObj;
    }

    // 新建浮动文字对象
    private GameObject CreateNewFloatingTextObject()
    {
        GameObject textObj = new GameObject("FloatingText");
        Text textComponent = textObj.AddComponent<Text>();
        textComponent.alignment = TextAnchor.MiddleCenter;
        textComponent.fontSize = 72;
        // Uses the level text's font when that reference is set, otherwise the engine's built-in
        // Arial.
        textComponent.font = levelText?.font ?? Resources.GetBuiltinResource<Font>("Arial.ttf");

        // Adding Text gives the object a RectTransform, which this line relies on to size the 600
        // by 150 box.
        textObj.GetComponent<RectTransform>().sizeDelta = new Vector2(600f, 150f);

        // 添加描边效果
        Outline outline = textObj.AddComponent<Outline>();
        outline.effectColor = Color.black;
        outline.effectDistance = new Vector2(2f, -2f);

        return textObj;
    }

    // 计算浮动文字位置（角色图片上方）
    private Vector3 CalculateFloatingTextPosition()
    {
        RectTransform rectTransform = characterImage.GetComponent<RectTransform>();
        // The start point is the image's pivot in world space raised by 30% of its rect height;
        // e.g. a 400-unit-tall image lifts it by 120.
        return rectTransform.TransformPoint(Vector3.zero) + new Vector3(0f, rectTransform.rect.height * 0.3f, 0f);
    }

    // 浮动文字动画
    private IEnumerator AnimateFloatingText(GameObject textObj, Vector3 startPos, float duration = 3f)
    {
        if (textObj == null) yield break;

        float elapsed = 0;
        Text text = textObj.GetComponent<Text>();
        Color originalColor = text.color;

        while (elapsed < duration)
        {
            float t = elapsed / duration;
            // 最后20%时间淡出
            if (t > 0.8f)
            {
                // Alpha stays full until 80% of the duration, then falls linearly; with 3 s the
                // fade starts at 2.4 s, and at 2.7 s (t = 0.9) alpha is 0.5.
                float fade = (t - 0.8f) / 0.2f;
                text.color = new Color(originalColor.r, originalColor.g, originalColor.b, 1 - fade);
            }
            elapsed += Time.deltaTime;
            yield return null;
        }

        // Colour is restored before the object goes back to the pool so a reused object does not
        // start transparent; pool or Destroy is chosen by whether TrObjectPoolManager exists at
        // this moment.
        text.color = originalColor;

        // 回收或销毁
        if (TrObjectPoolManager.Instance != null)
        {
            TrObjectPoolManager.Instance.ReturnToPool(textObj);
        }
        else
        {
            Destroy(textObj);
        }
    }

    // 显示提示语
    public void ShowTip(string tip)
    {
        // Without a bound tipsText the tip is dropped and no timer starts.
        if (tipsText == null) return;

        // 如果已有提示在显示，则停止它
        if (tipCoroutine != null)
        {
            // Stopping the previous timer first keeps an older countdown from hiding the new tip
            // early.
            StopCoroutine(tipCoroutine);
            tipCoroutine = null;
        }

        tipsText.gameObject.SetActive(true);
        tipsText.text = tip;

        // 启动新的协程来隐藏提示，并保存对协程的引用
        tipCoroutine = StartCoroutine(HideTipAfterDelay());
    }

    // 隐藏提示语
    private void HideTip()
    {
        if (tipsText != null && tipsText.gameObject != null)
        {
            tipsText.gameObject.SetActive(false);
        }
    }

    // 延迟隐藏提示语的协程
    private IEnumerator HideTipAfterDelay()
    {
        yield return new WaitForSeconds(tipShowTime);
        // The reference is cleared after hiding so ShowTip and OnDestroy see that no timer is
        // running.
        HideTip();
        // 协程结束后，清空引用
        tipCoroutine = null;
    }

    // 计算等级
    private int CalculateLevel(int totalExp)
    {
        // 从最高等级开始检查，找到用户当前等级
        for (int i = LEVEL_EXP_REQUIREMENTS.Length - 1; i >= 0; i--)
        {
            // Scanning from the top returns the highest threshold reached: 900 fails 28440 down
            // through 1740, passes 840 at index 2 and returns 3. Negative totals match nothing and
            // reach the final return of 1.
            if (totalExp >= LEVEL_EXP_REQUIREMENTS[i])
            {
                return i + 1; // 等级从1开始
            }
        }
        return 1;
    }

    /// <summary>
    /// Fraction of the way from the current level's threshold to the next; e.g. 900 exp is level 3
    /// between 840 and 1740, giving 60/900, about 0.067. The level is recomputed from totalExp, and
    /// level 10 returns a full bar.
    /// </summary>
    private float CalculateExpProgress(int totalExp, int level)
    {
        int calculatedLevel = CalculateLevel(totalExp);
        if (calculatedLevel >= MAX_LEVEL) return 1f;

        int lowerIdx = calculatedLevel - 1;
        int upperIdx = calculatedLevel;

        // 安全检查
        if (lowerIdx < 0 || upperIdx >= LEVEL_EXP_REQUIREMENTS.Length)
        {
            return 0f;
        }

        int levelStartExp = LEVEL_EXP_REQUIREMENTS[lowerIdx];
        int nextLevelExp = LEVEL_EXP_REQUIREMENTS[upperIdx];

        int expInCurrentLevel = totalExp - levelStartExp;
        int expNeededForLevel = nextLevelExp - levelStartExp;

        if (expNeededForLevel <= 0) return 1f;
        return Mathf.Clamp01((float)expInCurrentLevel / expNeededForLevel);
    }

    /// <summary>
    /// Redraws and, only when the redraw succeeded with all references bound, shows a random tip
    /// for the level; gains, server loads and pending syncs use this, while scene changes and
    /// RefreshUIComponents use UpdateUIOnly.
    /// </summary>
    private void UpdateUI()
    {
        bool uiComponentsValid = UpdateUICore();
        // 随机显示等级对应的鼓励语
        if (tipsText != null && uiComponentsValid)
        {
           ShowRandomTip();
        }
    }

    // 只更新UI，不显示提示
    private void UpdateUIOnly()
    {
        UpdateUICore();
    }

    // 核心UI更新逻辑（分离出来供两个方法共用）
    private bool UpdateUICore()
    {
        // 用户未登录时不更新
        var user = TrUserManager.Instance?.CurrentUser;
        if (user == null)
        {
            return false;
        }

        // 检查UI组件是否为空或未初始化（可能是场景切换后）
        if (levelText == null || expSlider == null || characterImage == null || characterSprites == null || characterSprites.Length == 0)
        {
            // Returns false without changing anything if any required reference is missing or the
            // sprite array is empty, so a partly rebound scene draws nothing.
            return false;
        }

        // 确保经验值不为负值
        if (currentExp < 0)
        {
            // Clamping keeps CalculateExpProgress and the sprite index from working with a
            // negative total.
            currentExp = 0;
        }

        // 根据经验值重新计算等级
        currentLevel = CalculateLevel(currentExp);

        // 更新等级显示
        levelText.text = $"等级 {currentLevel}";

        // 更新角色经验条（0-1范围）
        float expProgress = CalculateExpProgress(currentExp, currentLevel);
        expSlider.value = expProgress;

        // 更新角色图片
        int characterIndex = Mathf.Min(currentLevel - 1, characterSprites.Length - 1);
        // The index is level minus one, clamped to the last sprite; e.g. level 10 with 8 sprites
        // uses index 7.
        characterImage.sprite = characterSprites[characterIndex];

        return true;
    }

    // 随机显示提示语
    private void ShowRandomTip()
    {
        // 获取当前等级的鼓励语（等级1对应索引0，最多10级）
        int levelIndex = Mathf.Min(currentLevel - 1, levelTips.Length - 1);

        // 随机选择该等级的一条鼓励语
        int randomIndex = UnityEngine.Random.Range(0, levelTips[levelIndex].Length);
        // Tips are indexed by level minus one and clamped to the last set; Random.Range with int
        // bounds excludes the upper bound, so every entry of the set, seven for level 5 and eight
        // for the others, can be chosen.
        string randomTip = levelTips[levelIndex][randomIndex];

        // 显示提示语
        ShowTip(randomTip);
    }

    // 添加一个重置每日奖励状态的方法（供调试使用）
    public void ResetDailyRewardStatus()
    {
        // Only the static flags are cleared; the PlayerPrefs dates stay, so the training check
        // still stops at a stored date of today and the offline login check still refuses, while
        // the server login check can run again.
        hasCheckedTodayLoginReward = false;
        hasGivenTodayTrainingReward = false;
    }

    // 刷新UI组件引用（公共方法，供外部调用）
    public void RefreshUIComponents()
    {
        // Rebinding comes before the refresh so UpdateUIOnly draws into the current scene's
        // objects; any exception is swallowed without reaching the caller.
        try
        {
            // 先重新绑定UI组件
            RebindUIComponents();

            // 从UserData刷新经验值
            RefreshExperienceFromSource();

            // 更新UI显示
            UpdateUIOnly();
        }
        catch (System.Exception)
        {
        }
    }
}
