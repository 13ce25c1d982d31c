/*
 * Keeps a daily allowance of training seconds for each panel in one persistent component, seeded
 * from server panel settings and saved in PlayerPrefs under "PanelRemaining_" and
 * "PanelDailyMinutes_" keys. InitializePanelSettings runs the daily reset check first, then for
 * each setting picks either the server's remaining minutes or the locally saved seconds, and
 * raises OnPanelSettingsUpdated. StartPanelTraining opens a session by recording the panel, the
 * start time and the starting remaining seconds. EndPanelTraining measures the elapsed time,
 * deducts it from that snapshot and posts whole minutes to the server. UpdateRemainingSeconds lets
 * a running countdown push values between those two calls, and both deduction paths raise
 * OnPanelTimeExhausted when the remaining time drops from positive to zero.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TrProject.Config;
using TrProject.Utils;
using TrProject.Data;

/// <summary>
/// 面板时间管理器 - 负责管理所有面板的训练时间
/// </summary>
public class TrPanelTrainingManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to reach Awake; any later copy destroys its own GameObject, so
    /// Instance stays the original.
    /// </summary>
    private static TrPanelTrainingManager instance;
    public static TrPanelTrainingManager Instance => instance;

    /// <summary>
    /// 面板时间到达事件
    /// </summary>
    public event Action<string> OnPanelTimeExhausted;
    
    /// <summary>
    /// 面板设置更新事件
    /// </summary>
    public event Action OnPanelSettingsUpdated;

    // 面板设置（从服务器加载）
    private Dictionary<string, PanelSetting> panelSettings = new Dictionary<string, PanelSetting>();
    
    // 当前剩余时间（本地状态，秒为单位）
    private Dictionary<string, int> localRemainingSeconds = new Dictionary<string, int>();

    // 当前正在训练的面板
    private string currentTrainingPanelKey = null;
    private DateTime currentTrainingStartTime;
    private int currentTrainingStartRemaining;

    // 本地存储key
    private const string LAST_PANEL_RESET_DATE_KEY = "LastPanelResetDate";

    void Awake()
    {
        if (instance == null)
        {
            // DontDestroyOnLoad only works on root GameObjects, so the object is detached from any
            // parent before the call.
            if (transform.parent != null)
            {
                transform.SetParent(null);
            }
            
            instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 初始化面板设置（从登录响应调用）
    /// </summary>
    public void InitializePanelSettings(PanelSetting[] settings)
    {
        // Both maps are rebuilt from scratch. A panel absent from the new array has no setting, so
        // IsPanelAvailable returns true for it while GetRemainingSeconds returns 0.
        panelSettings.Clear();
        localRemainingSeconds.Clear();
        
        // 检查是否需要每日重置
        bool isNewDay = CheckDailyReset();

        // CheckDailyReset has already run at this point, so on a new day the saved keys are
        // deleted before CalculateRemainingSeconds reads them. A null array leaves both maps empty
        // but still raises the update event.
        if (settings != null)
        {
            foreach (var setting in settings)
            {
                // Null entries and empty keys are skipped. A repeated key overwrites the earlier
                // entry in both maps.
                if (setting != null && !string.IsNullOrEmpty(setting.PanelKey))
                {
                    panelSettings[setting.PanelKey] = setting;
                    
                    // 初始化剩余时间
                    int remainingSeconds = CalculateRemainingSeconds(setting, isNewDay);
                    localRemainingSeconds[setting.PanelKey] = remainingSeconds;
                    
                    Debug.Log($"[TrPanelTrainingManager] 面板 {setting.PanelKey}: 设置={setting.DailyMinutes}分钟, 剩余={remainingSeconds}秒");
                }
            }
        }

        Debug.Log($"[TrPanelTrainingManager] 面板设置初始化完成，共 {panelSettings.Count} 个面板");
        OnPanelSettingsUpdated?.Invoke();
    }

    /// <summary>
    /// 计算剩余时间
    /// </summary>
    private int CalculateRemainingSeconds(PanelSetting setting, bool isNewDay)
    {
        // Three cases write the server's RemainingMinutes × 60 to both PlayerPrefs keys and return
        // it: a new day, missing local data, or a changed DailyMinutes. Otherwise the saved
        // seconds are kept. Example: the saved pair is 30 minutes and 745 s, and the server sends
        // DailyMinutes 30 with RemainingMinutes 20, so the result is 745. If DailyMinutes is 40
        // instead, the result is 1200.
        string panelKey = setting.PanelKey;
        int dailyMinutes = setting.DailyMinutes;
        int serverRemainingMinutes = setting.RemainingMinutes;
        
        if (isNewDay)
        {
            // 新的一天，使用服务器时间重置
            int seconds = serverRemainingMinutes * 60;
            SaveLocalRemainingSeconds(panelKey, seconds);
            SaveLocalDailyMinutes(panelKey, dailyMinutes);
            return seconds;
        }
        else
        {
            // 同一天，先尝试使用本地保存的时间
            int savedDailyMinutes = LoadLocalDailyMinutes(panelKey);
            // Both loaders return -1 when the key is absent, which is how "no local data" is
            // detected below.
            int localRemaining = LoadLocalRemainingSeconds(panelKey);
            
            // 如果没有本地数据，使用服务器时间
            if (localRemaining < 0 || savedDailyMinutes < 0)
            {
                int seconds = serverRemainingMinutes * 60;
                SaveLocalRemainingSeconds(panelKey, seconds);
                SaveLocalDailyMinutes(panelKey, dailyMinutes);
                return seconds;
            }
            
            // 检查管理员是否修改了每日设置
            if (savedDailyMinutes != dailyMinutes)
            {
                Debug.Log($"[TrPanelTrainingManager] 检测到面板 {panelKey} 设置变化: {savedDailyMinutes}分钟 → {dailyMinutes}分钟");
                int seconds = serverRemainingMinutes * 60;
                SaveLocalRemainingSeconds(panelKey, seconds);
                SaveLocalDailyMinutes(panelKey, dailyMinutes);
                return seconds;
            }
            
            return localRemaining;
        }
    }

    /// <summary>
    /// 加载本地保存的每日分钟数
    /// </summary>
    private int LoadLocalDailyMinutes(string panelKey)
    {
        // -1 is the missing-key sentinel tested in CalculateRemainingSeconds.
        return PlayerPrefs.GetInt("PanelDailyMinutes_" + panelKey, -1);
    }
    
    /// <summary>
    /// 保存每日分钟数到本地
    /// </summary>
    private void SaveLocalDailyMinutes(string panelKey, int minutes)
    {
        PlayerPrefs.SetInt("PanelDailyMinutes_" + panelKey, minutes);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 检查是否需要每日重置
    /// </summary>
    private bool CheckDailyReset()
    {
        // The reset runs whenever the stored date string differs from today's "yyyy-MM-dd" value,
        // including on first run when the stored value defaults to empty. Only the listed panel
        // keys have their saved values deleted.
        DateTime now = TrTimeUtil.GetBeijingTime();
        string today = now.ToString("yyyy-MM-dd");
        string lastResetDate = PlayerPrefs.GetString(LAST_PANEL_RESET_DATE_KEY, "");

        if (lastResetDate != today)
        {
            Debug.Log("[TrPanelTrainingManager] 新的一天，重置所有面板时间");
            
            // 重置所有面板
            string[] panelKeys = { "jingxiciji", "tuoyizhi", "tongshishi", "rongheshi", "litishi", "tiaojie", "naoshijue" };
            foreach (var key in panelKeys)
            {
                PlayerPrefs.DeleteKey("PanelRemaining_" + key);
                PlayerPrefs.DeleteKey("PanelDailyMinutes_" + key);
            }

            // Storing today's date makes every later call on the same date return false.
            PlayerPrefs.SetString(LAST_PANEL_RESET_DATE_KEY, today);
            PlayerPrefs.Save();

            return true;
        }

        return false;
    }

    /// <summary>
    /// 获取面板设置
    /// </summary>
    public PanelSetting GetPanelSetting(string panelKey)
    {
        // Null or empty keys, and keys that were never loaded, give null rather than throwing.
        if (string.IsNullOrEmpty(panelKey)) return null;
        return panelSettings.TryGetValue(panelKey, out var setting) ? setting : null;
    }

    /// <summary>
    /// 通过面板名获取设置
    /// </summary>
    public PanelSetting GetPanelSettingByName(string panelName)
    {
        // The display name is translated to a key by PanelKeyMapping, then looked up as usual.
        string panelKey = PanelKeyMapping.GetPanelKey(panelName);
        return GetPanelSetting(panelKey);
    }

    /// <summary>
    /// 获取剩余时间（秒）
    /// </summary>
    public int GetRemainingSeconds(string panelKey)
    {
        // Unknown or empty keys report 0 seconds.
        if (string.IsNullOrEmpty(panelKey)) return 0;
        return localRemainingSeconds.TryGetValue(panelKey, out var seconds) ? seconds : 0;
    }

    /// <summary>
    /// 通过面板名获取剩余时间
    /// </summary>
    public int GetRemainingSecondsByName(string panelName)
    {
        string panelKey = PanelKeyMapping.GetPanelKey(panelName);
        return GetRemainingSeconds(panelKey);
    }

    /// <summary>
    /// 检查面板是否可用
    /// </summary>
    public bool IsPanelAvailable(string panelKey)
    {
        // The checks run in order: an unknown panel is allowed, a disabled panel is refused, and
        // otherwise the panel needs more than 0 seconds left.
        var setting = GetPanelSetting(panelKey);
        if (setting == null) return true; // 没有设置时默认允许
        if (!setting.IsEnabled) return false;
        return GetRemainingSeconds(panelKey) > 0;
    }

    /// <summary>
    /// 通过面板名检查是否可用
    /// </summary>
    public bool IsPanelAvailableByName(string panelName)
    {
        string panelKey = PanelKeyMapping.GetPanelKey(panelName);
        // A name that maps to no key is treated as available.
        if (string.IsNullOrEmpty(panelKey)) return true;
        return IsPanelAvailable(panelKey);
    }

    /// <summary>
    /// 检查面板是否被禁用
    /// </summary>
    public bool IsPanelDisabled(string panelKey)
    {
        var setting = GetPanelSetting(panelKey);
        // Unlike IsPanelAvailable, a panel with 0 seconds left is not counted as disabled here;
        // only the IsEnabled flag matters.
        return setting != null && !setting.IsEnabled;
    }

    /// <summary>
    /// 开始训练计时
    /// </summary>
    public void StartPanelTraining(string panelKey)
    {
        if (string.IsNullOrEmpty(panelKey))
        {
            Debug.LogWarning("[TrPanelTrainingManager] 开始训练失败：面板键名为空");
            return;
        }

        // Starting again while a session is open replaces it without deducting the earlier
        // session's time.
        currentTrainingPanelKey = panelKey;
        currentTrainingStartTime = TrTimeUtil.GetBeijingTime();
        // The snapshot lets EndPanelTraining deduct from the value the session started with, not
        // from a value a countdown has already lowered.
        currentTrainingStartRemaining = GetRemainingSeconds(panelKey);

        Debug.Log($"[TrPanelTrainingManager] 开始面板训练: {panelKey}，剩余: {GetRemainingSeconds(panelKey)}秒");
    }

    /// <summary>
    /// 通过面板名开始训练
    /// </summary>
    public void StartPanelTrainingByName(string panelName)
    {
        string panelKey = PanelKeyMapping.GetPanelKey(panelName);
        StartPanelTraining(panelKey);
    }

    /// <summary>
    /// 停止训练并扣除时间
    /// </summary>
    public void EndPanelTraining()
    {
        if (string.IsNullOrEmpty(currentTrainingPanelKey))
        {
            return;
        }

        // The elapsed time is truncated to whole seconds, so a session shorter than one second
        // deducts nothing.
        int elapsedSeconds = (int)(TrTimeUtil.GetBeijingTime() - currentTrainingStartTime).TotalSeconds;
        
        if (elapsedSeconds > 0)
        {
            // The game scene's countdown may already have saved part of this session, so the
            // session is taken off the remaining time it started from, once.
            if (localRemainingSeconds.ContainsKey(currentTrainingPanelKey))
            {
                localRemainingSeconds[currentTrainingPanelKey] = currentTrainingStartRemaining;
            }
            // Example: the session starts at 600 s and a countdown pushes 480 after 120 s. Ending
            // at 125 s restores 600 and deducts 125, leaving 475 rather than 355.
            DeductTime(currentTrainingPanelKey, elapsedSeconds);
            
            // 同步到服务器
            int minutes = elapsedSeconds / 60;
            // Integer division drops the partial minute: 119 s syncs 1 minute, and under 60 s
            // nothing is sent, although the local deduction still counts every second.
            if (minutes > 0)
            {
                // The coroutine runs on this component, and its outcome is only logged.
                StartCoroutine(SyncPanelUsageToServer(currentTrainingPanelKey, minutes));
            }
        }
        
        Debug.Log($"[TrPanelTrainingManager] 结束面板训练: {currentTrainingPanelKey}，用时: {elapsedSeconds}秒");
        // The session is cleared even when no time was deducted.
        currentTrainingPanelKey = null;
    }

    /// <summary>
    /// 扣除时间
    /// </summary>
    public void DeductTime(string panelKey, int seconds)
    {
        // Panels with no loaded remaining time are ignored, so before settings arrive this does
        // nothing.
        if (!localRemainingSeconds.ContainsKey(panelKey)) return;

        int oldRemaining = localRemainingSeconds[panelKey];
        // Remaining time is clamped at 0; a negative seconds argument would add time.
        int newRemaining = Math.Max(0, oldRemaining - seconds);

        localRemainingSeconds[panelKey] = newRemaining;
        SaveLocalRemainingSeconds(panelKey, newRemaining);

        // 检查是否到达0
        if (oldRemaining > 0 && newRemaining <= 0)
        {
            // Firing only when crossing from positive to zero means repeated deductions at 0 do
            // not raise the event again.
            OnPanelTimeExhausted?.Invoke(panelKey);
        }
    }

    /// <summary>
    /// 更新剩余时间
    /// </summary>
    public void UpdateRemainingSeconds(string panelKey, int newSeconds)
    {
        if (string.IsNullOrEmpty(panelKey)) return;

        // A key with no entry counts as 0, so its first update never raises the exhausted event.
        int oldSeconds = localRemainingSeconds.ContainsKey(panelKey) ? localRemainingSeconds[panelKey] : 0;
        localRemainingSeconds[panelKey] = Math.Max(0, newSeconds);
        
        // 每30秒同步一次本地保存
        if (newSeconds % 30 == 0 || newSeconds <= 0)
        {
            // Only multiples of 30 and zero are written to PlayerPrefs; for example, 90 is saved
            // but 89 is not. The pause and quit handlers write the full map.
            SaveLocalRemainingSeconds(panelKey, Math.Max(0, newSeconds));
        }
        
        // 检查是否到达0
        if (oldSeconds > 0 && newSeconds <= 0)
        {
            OnPanelTimeExhausted?.Invoke(panelKey);
        }
    }

    /// <summary>
    /// 获取当前正在训练的面板
    /// </summary>
    public string GetCurrentTrainingPanelKey()
    {
        return currentTrainingPanelKey;
    }

    /// <summary>
    /// 加载本地保存的剩余时间
    /// </summary>
    private int LoadLocalRemainingSeconds(string panelKey)
    {
        return PlayerPrefs.GetInt("PanelRemaining_" + panelKey, -1);
    }

    /// <summary>
    /// 保存剩余时间到本地
    /// </summary>
    private void SaveLocalRemainingSeconds(string panelKey, int seconds)
    {
        PlayerPrefs.SetInt("PanelRemaining_" + panelKey, seconds);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 同步训练时间到服务器
    /// </summary>
    private IEnumerator SyncPanelUsageToServer(string panelKey, int minutes)
    {
        // Without a logged-in user nothing is sent, but the deduction has already been applied
        // locally.
        if (TrUserManager.Instance?.CurrentUser == null)
        {
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", TrUserManager.Instance.CurrentUser.id);
        form.AddField("panel_key", panelKey);
        form.AddField("add_minutes", minutes);

        string apiUrl = TrAPIConfig.GetApiUrl("api/update_panel_usage.php");

        using (UnityWebRequest www = UnityWebRequest.Post(apiUrl, form))
        {
            // The timeout is in seconds; a timed-out request takes the failure branch.
            www.timeout = 30;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                Debug.Log($"[TrPanelTrainingManager] 面板使用时间同步成功: {panelKey}, {minutes}分钟");
            }
            else
            {
                Debug.LogWarning($"[TrPanelTrainingManager] 面板使用时间同步失败: {www.error}");
            }
        }
    }

    /// <summary>
    /// 刷新面板设置（从服务器获取）
    /// </summary>
    public void RefreshPanelSettingsFromServer()
    {
        if (TrUserManager.Instance?.CurrentUser == null)
        {
            return;
        }

        StartCoroutine(RefreshPanelSettingsCoroutine());
    }

    private IEnumerator RefreshPanelSettingsCoroutine()
    {
        // The user id goes into the query string of a GET request, unlike the usage sync, which
        // posts a form.
        int userId = TrUserManager.Instance.CurrentUser.id;
        string apiUrl = TrAPIConfig.GetApiUrl($"api/get_panel_settings.php?user_id={userId}");

        using (UnityWebRequest www = UnityWebRequest.Get(apiUrl))
        {
            www.timeout = 30;
            yield return www.SendWebRequest();

            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    // JsonUtility fills the fields by matching names. If success is false or
                    // panels is missing, the current settings stay as they are; a failed request
                    // leaves them unchanged and logs nothing.
                    PanelSettingsResponse response = JsonUtility.FromJson<PanelSettingsResponse>(www.downloadHandler.text);
                    if (response != null && response.success)
                    {
                        if (response.data?.panels != null)
                        {
                            // Re-initialising clears and rebuilds both maps but leaves an open
                            // training session's fields as they were.
                            InitializePanelSettings(response.data.panels);
                            Debug.Log("[TrPanelTrainingManager] 面板设置已从服务器刷新");
                        }
                    }
                }
                catch (Exception e)
                {
                    Debug.LogError($"[TrPanelTrainingManager] 解析面板设置失败: {e.Message}");
                }
            }
        }
    }

    void OnApplicationPause(bool pauseStatus)
    {
        // Only the pausing transition saves, writing every panel's in-memory seconds, including
        // values that UpdateRemainingSeconds skipped between 30-second marks.
        if (pauseStatus)
        {
            // 应用暂停时保存当前状态
            foreach (var kvp in localRemainingSeconds)
            {
                SaveLocalRemainingSeconds(kvp.Key, kvp.Value);
            }
        }
    }

    void OnApplicationQuit()
    {
        // Same flush as on pause, so the last countdown values survive an exit.
        foreach (var kvp in localRemainingSeconds)
        {
            SaveLocalRemainingSeconds(kvp.Key, kvp.Value);
        }
    }
}

/// <summary>
/// 面板设置响应
/// </summary>
[Serializable]
public class PanelSettingsResponse
{
    /// <summary>
    /// Field names must match the response's JSON keys, because JsonUtility binds by name and
    /// leaves unmatched fields at their defaults.
    /// </summary>
    public bool success;
    public PanelSettingsData data;
}

[Serializable]
public class PanelSettingsData
{
    public int user_id;
    public string today;
    public string week_start;
    public PanelSetting[] panels;
}
