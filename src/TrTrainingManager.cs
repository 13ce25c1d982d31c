/*
 * Times training sessions across scene changes and turns each finished session into a per-day,
 * per-project minute record that is kept in PlayerPrefs and posted to the server. A caller first
 * stores a pending type, project and scene with PrepareTraining. When sceneLoaded reports that
 * scene, StartTraining stamps the start time, and loading MainScene later ends the session through
 * EndTraining. EndTraining saves the record locally and starts SyncTrainingWithRetry; records that
 * still fail go to the offline queue, which SyncPendingRecords replays at startup and whenever
 * polling sees the connection come back. The read side merges local records for the last 15 days
 * with server records fetched through TrNetworkManager, and the statistics getters prefer the
 * cached server list over local data.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using TrProject.Config;
using TrProject.Data;
using TrProject.Network;
using TrProject.Utils;
using UnityEngine.Networking;

/// <summary>
/// 训练会话管理器
/// 负责追踪每次训练的时间，并在训练结束时保存记录
/// </summary>
public class TrTrainingManager : MonoBehaviour
{
    // 单例实例
    private static TrTrainingManager instance;
    /// <summary>
    /// Returns the instance kept by Awake. It is null until a manager's Awake has run, so callers
    /// elsewhere check it before use.
    /// </summary>
    public static TrTrainingManager Instance 
    { 
        get { return instance; }
    }

    // 当前训练信息
    public string CurrentTrainingType { get; private set; }
    /// <summary>
    /// Null whenever no training is being timed. EndTraining clears it on every path, including
    /// short sessions and exceptions, so a non-null value means a session opened by StartTraining
    /// is still running.
    /// </summary>
    private TrainingSession currentSession;

    // 今日训练会话
    private List<TrainingSession> todaysSessions = new List<TrainingSession>();

    // 场景切换时使用的临时变量
    private string preparedTrainingType;
    private string preparedProjectName;
    /// <summary>
    /// The three prepared fields hold a pending start between PrepareTraining and the matching
    /// sceneLoaded event. Only the scene name is compared against loaded scenes, and all three are
    /// cleared once training starts.
    /// </summary>
    private string preparedSceneName;
    
    private void Awake()
    {
        // The first manager becomes the singleton and subscribes to sceneLoaded. Any later copy
        // destroys its own GameObject, so the scene handler is registered once.
        if (instance == null)
        {
            // 确保不会有父对象
            if (transform.parent != null)
            {
                // DontDestroyOnLoad only keeps root GameObjects across loads, so the manager is
                // detached from any parent first.
                transform.SetParent(null);
            }
            
            instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 订阅场景加载完成事件，用于在目标场景加载后开始计时
            SceneManager.sceneLoaded += OnSceneLoaded;
            
            // 加载今日的训练会话
            LoadTodaysSessions();
        }
        else if (instance != this)
        {
            // 如果已经有实例，销毁重复的实例
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// When a duplicate is destroyed, removing its handler leaves the singleton's subscription in
    /// place, because that delegate is bound to a different instance.
    /// </summary>
    private void OnDestroy()
    {
        // 取消订阅场景加载事件
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    
    // 场景加载完成时的回调
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 检查是否是返回主场景
        if (scene.name == "MainScene" && currentSession != null)
        {
            // Loading MainScene counts as leaving the training, so an open session is ended and
            // saved here. MainScene itself can never start a session, because the second branch
            // excludes it.
            Debug.Log("[TrTrainingManager] 检测到场景切换回主场景，结束当前训练会话: " + currentSession.ProjectName);
            // 从主场景返回应该结束当前训练
            EndTraining(currentSession.SceneName);
        }
        // 检查是否是目标项目场景
        else if (scene.name != "MainScene" && !string.IsNullOrEmpty(preparedSceneName) && scene.name == preparedSceneName)
        {
            // Timing starts only after the prepared scene has finished loading, so load time is
            // not counted. A loaded scene with a different name leaves the prepared values in
            // place for a later load.
            Debug.Log("[TrTrainingManager] 场景加载完成，开始训练: " + preparedProjectName + "，场景: " + scene.name);
            // 场景加载完成后才开始训练，确保训练时间准确
            StartTraining(preparedTrainingType, preparedProjectName);
            // Clearing the prepared values stops a later reload of the same scene from starting
            // another session without a new PrepareTraining call.
            ClearPreparedTraining();
        }
    }

    private void ClearPreparedTraining()
    {
        preparedTrainingType = null;
        preparedProjectName = null;
        preparedSceneName = null;
    }

    /// <summary>
    /// 准备开始训练，设置相关信息但不立即开始计时
    /// </summary>
    /// <param name="trainingType">训练类型(FullBody/Gesture/Exercise等)</param>
    /// <param name="projectName">项目名称</param>
    /// <param name="targetSceneName">目标场景名称</param>
    public void PrepareTraining(string trainingType, string projectName, string targetSceneName)
    {
        // 只保存训练信息，不开始计时
        preparedTrainingType = trainingType;
        // Calling again before the scene loads overwrites the earlier values, so only the most
        // recent target scene can start training.
        preparedProjectName = projectName;
        preparedSceneName = targetSceneName;
        
        Debug.Log("[TrTrainingManager] 准备训练信息: " + projectName + "，目标场景: " + targetSceneName);
    }
    
    /// <summary>
    /// 实际开始训练计时，通常在场景加载完成后调用
    /// </summary>
    /// <param name="trainingType">训练类型(FullBody/Gesture/Exercise等)</param>
    /// <param name="projectName">项目名称</param>
    public void StartTraining(string trainingType, string projectName)
    {
        // 如果已经有训练会话在进行，先结束当前会话
        if (currentSession != null)
        {
            // Starting over an open session closes it through EndTraining first. The earlier
            // session is therefore saved, or dropped if it was under 30 seconds, instead of being
            // overwritten.
            Debug.LogWarning("[TrTrainingManager] 检测到重复开始训练，先结束当前训练: " + currentSession.ProjectName);
            EndTraining(currentSession.SceneName);
        }
        
        // 设置当前训练类型
        CurrentTrainingType = trainingType;
        // The start time comes from the same TrTimeUtil clock that EndTraining reads, so the
        // duration is taken on one time base.
        var startTime = TrTimeUtil.GetBeijingTime();
        
        // 新开始一场训练
        currentSession = new TrainingSession
        {
            StartTime = startTime,
            ProjectName = projectName,
            SceneName = SceneManager.GetActiveScene().name, // 获取当前活跃场景
            Duration = 0
        };
        
        Debug.Log("[TrTrainingManager] 开始新训练会话: " + projectName + "，场景: " + currentSession.SceneName);
    }
    
    /// <summary>
    /// 结束当前训练并记录
    /// </summary>
    /// <param name="sceneName">要结束训练的场景名称</param>
    public void EndTraining(string sceneName)
    {
        // 如果没有正在进行的训练会话，直接返回
        if (currentSession == null)
        {
            Debug.Log("[TrTrainingManager] 没有进行中的训练会话，跳过结束训练");
            return;
        }
        
        // Any exception in the block still clears currentSession in the catch, so a failed save
        // never leaves a session open for the next start to end again.
        try
        {
            // 计算训练时长
            var endTime = TrTimeUtil.GetBeijingTime();
            // Example: a 95-second session passes the 30-second check and floors to 1 minute. A
            // 45-second session also passes the check but floors to 0, so it is neither saved nor
            // sent, though the session is still cleared.
            TimeSpan currentSessionDuration = endTime - currentSession.StartTime;
            
            // 增加一个合理性检查，防止训练时间异常
            if (currentSessionDuration.TotalSeconds < 30) // 训练时间少于30秒，可能是误操作
            {
                Debug.Log($"[TrTrainingManager] 训练时间过短({currentSessionDuration.TotalSeconds:F1}秒)，不记录此次训练");
                currentSession = null;
                return;
            }
            
            // 向下取整为整分钟
            int roundedDuration = (int)Math.Floor(currentSessionDuration.TotalMinutes);
            
            Debug.Log($"[TrTrainingManager] 结束训练会话: {currentSession.ProjectName}，时长: {roundedDuration}分钟");
            
            // Only a rounded duration above zero produces the record, the local save, the server
            // upload and the growth reward, and the reward receives the same rounded minutes. The
            // record is dated by the end time, so a session crossing midnight counts toward the
            // later day.
            if (roundedDuration > 0)
            {
                // 更新会话时长
                currentSession.Duration = roundedDuration;
                
                // 添加到当日会话列表
                todaysSessions.Add(currentSession);
                
                // 创建训练记录
                TrainingRecord record = new TrainingRecord
                {
                    TrainingDate = endTime.Date,
                    ProjectName = currentSession.ProjectName,
                    TrainingType = CurrentTrainingType,
                    Duration = roundedDuration
                };

                // 保存到本地
                SaveToLocal(record);
                
                // 发送到服务器（带重试机制）
                StartCoroutine(SyncTrainingWithRetry(record));

                // 检查成长值奖励
                if (TrGrowthManager.Instance != null)
                {
                    TrGrowthManager.Instance.CheckAndGiveTrainingReward(roundedDuration);
                }
            }
            
            // 重置当前会话
            currentSession = null;
        }
        catch (System.Exception)
        {
            // 确保会话被重置
            currentSession = null;
        }
    }
    
    // 带重试机制的同步方法
    private IEnumerator SyncTrainingWithRetry(TrainingRecord record)
    {
        // One request id is made per record and reused on every attempt, so repeated posts of the
        // same record carry the same id.
        Guid requestGuid = Guid.NewGuid();
        string requestId = requestGuid.ToString();
        // There are up to three attempts, with a one-second pause before the second and third.
        // Each request has a 30-second timeout, so a record can stay in this loop for roughly 92
        // seconds before it is queued.
        for (int attempt = 0; attempt < 3; attempt++)
        {
            if (attempt > 0)
            {
                yield return new WaitForSeconds(1f);
            }
            
            WWWForm form = new WWWForm();
            // CurrentUser is read on every attempt, so a current user must exist while this
            // routine runs.
            form.AddField("user_id", TrUserManager.Instance.CurrentUser.id);
            form.AddField("request_id", requestId);  // 添加请求ID
            form.AddField("training_date", record.TrainingDate.ToString("yyyy-MM-dd"));
            form.AddField("project_name", record.ProjectName);
            form.AddField("training_type", record.TrainingType ?? "");
            form.AddField("total_minutes", record.Duration);
            // Unlike request_id, the timestamp is taken fresh for each attempt.
            form.AddField("timestamp", TrTimeUtil.GetTimestamp().ToString());  // 添加时间戳防止重放
            
            using (UnityWebRequest www = UnityWebRequest.Post(TrAPIConfig.GetApiUrl("update_training.php"), form))
            {
                string cookies = TrUserManager.Instance.GetSessionCookies();
                if (!string.IsNullOrEmpty(cookies))
                {
                    www.SetRequestHeader("Cookie", cookies);
                }
                www.timeout = 30;
                
                yield return www.SendWebRequest();
                
                // 上传成功直接返回
                if (www.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        // An attempt succeeds only when the HTTP request succeeds and the body
                        // parses with success set to true. Any other reply, or a parse exception,
                        // falls through to the next attempt.
                        ApiResponse response = JsonUtility.FromJson<ApiResponse>(www.downloadHandler.text);
                        if (response != null && response.success)
                        {
                            // 服务器上传成功，自动刷新训练记录缓存
                            if (TrNetworkManager.Instance != null)
                            {
                                TrNetworkManager.Instance.RefreshTrainingRecordsCache();
                            }
                            // On success the network manager's cached training records are
                            // refreshed and the routine ends before the offline queue. Leaving the
                            // loop without this break is what sends the record to
                            // SaveToPendingSync.
                            yield break;
                        }
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
        }
        
        // 重试3次后仍然失败，保存到待上传列表
        SaveToPendingSync(record);
    }
    
    [Obsolete("已合并到SyncTrainingWithRetry方法")]
    private IEnumerator SyncTrainingToServer(TrainingRecord record)
    {
        yield return SyncTrainingWithRetry(record);
    }

    /// <summary>
    /// 保存训练记录到本地
    /// 使用与网络获取相同的键名格式，确保数据一致性
    /// </summary>
    /// <param name="currentRecord">训练记录对象</param>
    private void SaveToLocal(TrainingRecord currentRecord)
    {
        // The storage key comes from today's date on the TrTimeUtil clock. When GetTrainingRecords
        // reads the key back, it drops any record whose TrainingDate is not that day.
        try
        {
            // 获取当前时间并格式化为日期字符串
            DateTime now = TrTimeUtil.GetBeijingTime();
            string todayKey = $"training_sessions_{now:yyyy-MM-dd}";

            // 获取当日记录列表
            List<TrainingRecord> sessions = GetTrainingRecords(todayKey);

            // 查找是否已有相同日期和项目的记录
            TrainingRecord existingRecord = sessions.FirstOrDefault(
                r => r.ProjectName == currentRecord.ProjectName &&
                     r.TrainingDate.Date == currentRecord.TrainingDate.Date);

            // A second session on the same project and day is folded into the existing record. For
            // example, an existing 12 minutes plus a new 8 gives a single 20-minute entry rather
            // than two.
            if (existingRecord != null)
            {
                // 更新现有记录的训练时长
                existingRecord.Duration += currentRecord.Duration;
            }
            else
            {
                // 添加新记录
                sessions.Add(currentRecord);
            }

            // 保存更新后的记录列表
            string sessionsJson = JsonUtility.ToJson(new TrainingRecordList { records = sessions });
            // The whole day's list is rewritten as one JSON string under the key, and
            // PlayerPrefs.Save writes it out straight away.
            PlayerPrefs.SetString(todayKey, sessionsJson);
            PlayerPrefs.Save();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrTrainingManager] 保存训练记录失败: {e.Message}");
        }
    }

    /// <summary>
    /// 获取指定日期的训练记录
    /// 使用与网络获取相同的键名格式，确保数据一致性
    /// </summary>
    /// <param name="dateKey">日期键名 (格式: training_sessions_yyyy-MM-dd)</param>
    /// <returns>训练记录列表，如果没有数据则返回空列表</returns>
    private List<TrainingRecord> GetTrainingRecords(string dateKey)
    {
        try
        {
            // 从本地存储获取数据
            string json = PlayerPrefs.GetString(dateKey, "");
            // A missing key, empty JSON, a null records array and any exception all yield an empty
            // list, so callers never receive null.
            if (string.IsNullOrEmpty(json))
            {
                return new List<TrainingRecord>();
            }

            // 解析JSON数据
            TrainingRecordList recordList = JsonUtility.FromJson<TrainingRecordList>(json);
            if (recordList?.records == null)
            {
                return new List<TrainingRecord>();
            }

            // 从键名中提取日期
            string dateStr = dateKey.Replace("training_sessions_", "");
            // The date is parsed back out of the key, and a key not in the
            // training_sessions_yyyy-MM-dd form throws into the catch. Records that are null, have
            // no project name, have a duration of 0 or less, or fall on another day are dropped.
            DateTime targetDate = DateTime.ParseExact(dateStr, "yyyy-MM-dd", null);

            // 过滤掉无效的记录
            return recordList.records
                .Where(r => r != null &&
                           r.Duration > 0 &&
                           !string.IsNullOrEmpty(r.ProjectName) &&
                           r.TrainingDate.Date == targetDate.Date) // 只返回指定日期的记录
                .ToList();
        }
        catch (System.Exception)
        {
            return new List<TrainingRecord>();
        }
    }
    
    private void LoadTodaysSessions()
    {
        todaysSessions = new List<TrainingSession>();
    }
    
    // 清理30天前的记录
    private void CleanOldRecords()
    {
        try
        {
            DateTime now = TrTimeUtil.GetBeijingTime();
            for (int i = 30; i < 60; i++)
            {
                string dateStr = now.AddDays(-i).ToString("yyyy-MM-dd");
                string key = "training_sessions_" + dateStr;
                if (PlayerPrefs.HasKey(key))
                {
                    PlayerPrefs.DeleteKey(key);
                }
            }
            PlayerPrefs.Save();
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 清理旧记录失败: " + e.Message);
        }
    }
    
    // 获取最近15天的训练记录
    public List<TrainingRecord> GetRecentRecords()
    {
        try
        {
            // Reads the fifteen daily keys from today (i = 0) back to 14 days ago, so older local
            // records are never included. The result is sorted newest date first.
            List<TrainingRecord> allRecords = new List<TrainingRecord>();
            DateTime basePush = TrTimeUtil.GetBeijingTime();
            
            // 检查今天到前15天
            for (int i = 0; i < 15; i++)
            {
                string dateStr = basePush.AddDays(-i).ToString("yyyy-MM-dd");
                string key = "training_sessions_" + dateStr;
                List<TrainingRecord> dayRecords = GetTrainingRecords(key);
                
                if (dayRecords.Any())
                {
                    allRecords.AddRange(dayRecords);
                }
            }
            
            return allRecords.OrderByDescending(r => r.TrainingDate).ToList();
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取训练记录失败: " + e.Message);
            return new List<TrainingRecord>();
        }
    }
    
    // 服务器训练记录缓存
    private List<TrainingRecord> serverRecords = new List<TrainingRecord>();
    
    
    // 获取服务器训练记录
    public List<TrainingRecord> GetServerRecords()
    {
        // serverRecords is the cache the merge coroutines fill when a server fetch succeeds and
        // clear when one fails. The statistics getters below treat a non-empty cache as the
        // preferred source.
        return serverRecords ?? new List<TrainingRecord>();
    }
    
    // 检查是否有服务器数据
    public bool HasServerData()
    {
        return serverRecords != null && serverRecords.Count > 0;
    }
    
    // 获取合并后的训练记录（优先使用服务器数据）
    public void GetMergedTrainingRecords(Action<List<TrainingRecord>> callback)
    {
        StartCoroutine(GetMergedTrainingRecordsCoroutine(callback));
    }
    
    private IEnumerator GetMergedTrainingRecordsCoroutine(Action<List<TrainingRecord>> callback)
    {
        // 先获取本地数据
        List<TrainingRecord> localRecords = GetRecentRecords();
        // This local variable shadows the serverRecords field. The callback writes both, and the
        // merge below reads the local one.
        List<TrainingRecord> serverRecords = new List<TrainingRecord>();
        bool serverRequestCompleted = false;
        
        
        // 检查网络状态
        bool hasNetworkConnection = TrAPIConfig.CheckConnection();
        
        // 尝试获取服务器数据
        if (TrNetworkManager.Instance != null && hasNetworkConnection)
        {
            // On success the field and the local variable point to the same list, and on failure
            // both are cleared. If no answer arrives within the wait, the local list stays empty
            // and the merge uses local data only, although a late callback can still fill the
            // field.
            TrNetworkManager.Instance.GetUserTrainingRecords((List<TrainingRecord> records, bool success) => {
                if (success)
                {
                    this.serverRecords = records ?? new List<TrainingRecord>();
                    serverRecords = this.serverRecords;
                }
                else
                {
                    // 请求失败，确保serverRecords为空
                    this.serverRecords.Clear();
                    serverRecords.Clear();
                }
                serverRequestCompleted = true;
            });
            
            // 等待服务器请求完成（最多等待10秒）
            float waitTime = 0f;
            // The wait polls in 0.1-second steps, so it ends about 10 seconds after starting or
            // within one step of the callback setting the flag.
            while (!serverRequestCompleted && waitTime < 10f)
            {
                yield return new WaitForSeconds(0.1f);
                waitTime += 0.1f;
            }
        }
        else
        {
            serverRequestCompleted = true;
        }
        
        // 合并数据：优先使用服务器数据，同时保留本地独有的数据
        List<TrainingRecord> mergedRecords = MergeTrainingRecords(localRecords, serverRecords);
        
        // 确保回调函数不为空
        if (callback != null)
        {
            try
            {
                // An exception thrown by the caller's callback is logged here instead of ending
                // the coroutine.
                callback(mergedRecords ?? new List<TrainingRecord>());
            }
            catch (Exception ex)
            {
                Debug.LogError($"[TrTrainingManager] 回调执行异常: {ex.Message}");
            }
        }
    }
    
    // 强制获取最新训练记录（绕过缓存）
    public void GetLatestTrainingRecords(Action<List<TrainingRecord>> callback)
    {
        StartCoroutine(GetLatestTrainingRecordsCoroutine(callback));
    }
    
    private IEnumerator GetLatestTrainingRecordsCoroutine(Action<List<TrainingRecord>> callback)
    {
        // Unlike the merged variant, this one needs a current, logged-in user and returns an empty
        // list otherwise. It also checks reachability with Application.internetReachability
        // instead of TrAPIConfig.CheckConnection.
        if (TrUserManager.Instance?.CurrentUser == null)
        {
            callback?.Invoke(new List<TrainingRecord>());
            yield break;
        }
        
        if (!TrUserManager.Instance.IsUserLoggedIn())
        {
            Debug.LogError("[TrNetworkManager] 强制刷新失败：用户未登录，无法进行身份验证");
            callback?.Invoke(new List<TrainingRecord>());
            yield break;
        }
        
        // 收集本地数据
        List<TrainingRecord> localRecords = GetRecentRecords();
        List<TrainingRecord> serverRecords = new List<TrainingRecord>();
        bool serverRequestCompleted = false;
        
        // 尝试强制刷新服务器数据
        if (TrNetworkManager.Instance != null && UnityEngine.Application.internetReachability != NetworkReachability.NotReachable)
        {
            // The result is handled the same way as in the cached variant, but comes from the
            // force-refresh request. The final callback here is invoked without a try/catch.
            TrNetworkManager.Instance.GetUserTrainingRecordsForceRefresh((List<TrainingRecord> records, bool success) => {
                if (success)
                {
                    this.serverRecords = records ?? new List<TrainingRecord>();
                    serverRecords = this.serverRecords;
                }
                else
                {
                    // 请求失败，确保serverRecords为空
                    this.serverRecords.Clear();
                    serverRecords.Clear();
                }
                serverRequestCompleted = true;
            });
            
            // 等待服务器请求完成（最多等待10秒）
            float waitTime = 0f;
            while (!serverRequestCompleted && waitTime < 10f)
            {
                yield return new WaitForSeconds(0.1f);
                waitTime += 0.1f;
            }
        }
        else
        {
            serverRequestCompleted = true;
        }
        
        // 合并数据
        List<TrainingRecord> mergedRecords = MergeTrainingRecords(localRecords, serverRecords);
        callback?.Invoke(mergedRecords);
    }
    
    // 合并本地和服务器数据
    private List<TrainingRecord> MergeTrainingRecords(List<TrainingRecord> localRecords, List<TrainingRecord> serverRecords)
    {
        List<TrainingRecord> mergedRecords = new List<TrainingRecord>();
        
        // 创建字典用于快速查找和去重
        Dictionary<string, TrainingRecord> recordDict = new Dictionary<string, TrainingRecord>();
        
        // 先添加本地数据
        foreach (var record in localRecords)
        {
            // Records are keyed by date plus project name, so entries for the same day and project
            // share one slot.
            string key = $"{record.TrainingDate:yyyy-MM-dd}_{record.ProjectName}";
            recordDict[key] = record;
        }
        
        // 用服务器数据覆盖相同日期项目的记录（服务器数据优先）
        foreach (var serverRecord in serverRecords)
        {
            string key = $"{serverRecord.TrainingDate:yyyy-MM-dd}_{serverRecord.ProjectName}";
            
            if (recordDict.ContainsKey(key))
            {
                // 如果本地和服务器都有相同日期相同项目的记录，使用服务器数据（假设服务器数据更准确）
                // 但如果本地的训练时间更长，则使用本地数据
                TrainingRecord localRecord = recordDict[key];
                // When two records share a key, the longer one wins and a tie keeps the local one.
                // Local 20 against server 15 keeps local 20, while local 10 against server 25
                // takes server 25.
                if (serverRecord.Duration > localRecord.Duration)
                {
                    recordDict[key] = serverRecord;
                }
            }
            else
            {
                // 服务器有但本地没有的记录，直接添加
                recordDict[key] = serverRecord;
            }
        }
        
        // 转换为列表并按日期排序
        mergedRecords = recordDict.Values
            .OrderByDescending(r => r.TrainingDate)
            .ToList();
            
        return mergedRecords;
    }
    
    /// <summary>
    /// 将待同步记录保存到待上传列表
    /// </summary>
    /// <param name="record">待保存的训练记录</param>
    private void SaveToPendingSync(TrainingRecord record)
    {
        // The record is wrapped as JSON under the type "training", which SyncPendingRecords
        // filters on. Its Time comes from DateTime.Now rather than the TrTimeUtil clock.
        try
        {
            // 创建待同步对象
            PendingSync pendingSync = new PendingSync
            {
                Type = "training",
                Data = JsonUtility.ToJson(record), // 序列化记录
                Time = DateTime.Now
            };

            // 保存到离线管理器的待同步列表
            TrOfflineManager.Instance.SavePendingSync(pendingSync);
        }
        catch (System.Exception)
        {
        }
    }

    // 同步本地和服务器数据
    public void SyncPendingRecords()
    {
        // 未登录时记录留在队列中，登录后（TrGameManager.OnLoginSuccess）再上传
        if (!TrAPIConfig.CheckConnection() || TrUserManager.Instance?.CurrentUser == null) return;

        // Only queue entries tagged "training" are taken. An entry whose data deserialises to null
        // is still removed from the queue but is not resent.
        var pendingSyncs = TrOfflineManager.Instance.GetPendingSyncs("training");
        foreach (var sync in pendingSyncs)
        {
            // A queued record leaves the queue and is restarted through the same retry routine, so
            // if it fails again it is queued once more by SaveToPendingSync.
            TrOfflineManager.Instance.RemovePendingSync(sync);
            TrainingRecord pendingRecord = JsonUtility.FromJson<TrainingRecord>(sync.Data as string);
            if (pendingRecord != null)
            {
                StartCoroutine(SyncTrainingWithRetry(pendingRecord));
            }
        }
    }
    
    /// <summary>
    /// 检查网络状态并同步
    /// </summary>
    private void Start()
    {
        // Queued records are replayed once at startup, and afterwards CheckNetworkStatus handles
        // later reconnects.
        if (TrAPIConfig.CheckConnection())
        {
            SyncPendingRecords();
        }

        // 启动网络状态监控
        StartCoroutine(CheckNetworkStatus());
    }
    
    /// <summary>
    /// 检查网络状态并同步
    /// </summary>
    private IEnumerator CheckNetworkStatus()
    {
        WaitForSeconds wait = new WaitForSeconds(30f); // 检查间隔30秒
        // The baseline is taken here, so a connection that is already up at startup does not cause
        // a second replay from this loop.
        bool lastStatus = TrAPIConfig.CheckConnection();

        while (true)
        {
            yield return wait;

            bool currentStatus = TrAPIConfig.CheckConnection();
            // Only a change between two checks 30 seconds apart is acted on. It updates
            // TrAPIConfig.IsConnected and, for an offline-to-online change, replays the queue, so
            // a drop and recovery within one interval go unnoticed.
            if (currentStatus != lastStatus)
            {
                TrAPIConfig.IsConnected = currentStatus;
                if (currentStatus) // 从离线变为在线
                {
                    SyncPendingRecords();
                }
            }

            lastStatus = currentStatus;
        }
    }
    
    // 获取今日训练时长（包含服务器数据）
    public int GetTodayTrainingTime()
    {
        try
        {
            // Today's server minutes are used when the cache has any. If the cache is empty or
            // holds nothing for today, the local records for today are summed instead.
            DateTime today = TrTimeUtil.GetBeijingTime().Date;
            
            // 优先使用服务器数据
            if (HasServerData())
            {
                var serverSessions = GetServerRecords()
                    .Where(r => r.TrainingDate.Date == today)
                    .ToList();
                    
                if (serverSessions.Any())
                {
                    return serverSessions.Sum(r => r.Duration);
                }
            }
            
            // 回退到本地数据
            var localSessions = GetRecentRecords()
                .Where(r => r.TrainingDate.Date == today)
                .ToList();
                
            return localSessions.Sum(r => r.Duration);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取今日训练时长失败: " + e.Message);
            return 0;
        }
    }
    
    // 获取本月训练天数（包含服务器数据）
    public int GetMonthlyTrainingDays()
    {
        try
        {
            // Counts distinct calendar dates in the current month. The local fallback reaches back
            // only 15 days, so it can count at most 15 days.
            DateTime now = TrTimeUtil.GetBeijingTime();
            
            // 优先使用服务器数据
            if (HasServerData())
            {
                var serverSessions = GetServerRecords()
                    .Where(r => r.TrainingDate.Year == now.Year && 
                               r.TrainingDate.Month == now.Month)
                    .GroupBy(r => r.TrainingDate.Date)
                    .Count();
                    
                if (serverSessions > 0)
                {
                    return serverSessions;
                }
            }
            
            // 回退到本地数据
            var localDays = GetRecentRecords()
                .Where(r => r.TrainingDate.Year == now.Year && 
                           r.TrainingDate.Month == now.Month)
                .GroupBy(r => r.TrainingDate.Date)
                .Count();
                
            return localDays;
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取本月训练天数失败: " + e.Message);
            return 0;
        }
    }
    
    // 获取连续训练天数（包含服务器数据）
    public int GetConsecutiveTrainingDays()
    {
        try
        {
            List<TrainingRecord> targetRecords;
            
            // 优先使用服务器数据
            if (HasServerData())
            {
                // A non-empty server cache is used even if it holds nothing recent; local records
                // are read only when the cache is empty.
                targetRecords = GetServerRecords();
            }
            else
            {
                targetRecords = GetRecentRecords();
            }
            
            if (!targetRecords.Any())
            {
                return 0;
            }
            
            var dates = targetRecords
                .GroupBy(r => r.TrainingDate.Date)
                .Select(g => g.Key)
                .OrderByDescending(d => d)
                .ToList();
                
            if (!dates.Any())
            {
                return 0;
            }
            
            // Counts back one day at a time from today while each date is present. Dates of today,
            // yesterday and four days ago give 2, and with no record today the result is 0 even if
            // yesterday has one.
            int consecutive = 0;
            DateTime currentPush = TrTimeUtil.GetBeijingTime().Date;
            
            foreach (DateTime date in dates)
            {
                if (date == currentPush)
                {
                    consecutive++;
                    currentPush = currentPush.AddDays(-1);
                }
                else
                {
                    break;
                }
            }
            
            return consecutive;
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取连续训练天数失败: " + e.Message);
            return 0;
        }
    }
    
    // 获取累计训练时长（包含服务器数据）
    public int GetTotalTrainingTime()
    {
        try
        {
            // 优先使用服务器数据
            if (HasServerData())
            {
                var serverSessions = GetServerRecords();
                // A server cache whose durations sum to 0 falls back to local data. The local
                // total covers only the last 15 days, unlike the server total.
                int serverTotal = serverSessions.Sum(r => r.Duration);
                
                if (serverTotal > 0)
                {
                    return serverTotal;
                }
            }
            
            // 回退到本地数据
            var localSessions = GetRecentRecords();
            return localSessions.Sum(r => r.Duration);
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取累计训练时长失败: " + e.Message);
            return 0;
        }
    }
    
    // 获取每日平均时长
    public float GetAverageDailyTrainingTime()
    {
        try
        {
            int total = GetTotalTrainingTime();
            if (total <= 0) return 0;
            
            // 获取用户开卡时间
            var user = TrUserManager.Instance?.CurrentUser;
            if (user == null)
            {
                Debug.LogWarning("[TrTrainingManager] 用户数据为空，无法计算平均训练时长");
                return 0;
            }
            
            var createdTime = user.GetCreatedTime();
            // A missing creation time, or one before 2020, yields 0 instead of an average.
            if (createdTime == DateTime.MinValue || createdTime.Year < 2020)
            {
                Debug.LogWarning($"[TrTrainingManager] 开卡时间无效: {createdTime:yyyy-MM-dd}，可能服务器未返回该字段");
                // 返回0而不是计算错误的平均值
                return 0;
            }
            
            // 计算从开卡时间到今天的天数
            double days = (DateTime.Now - createdTime).TotalDays;
            if (days <= 0) 
            {
                Debug.LogWarning($"[TrTrainingManager] 开卡天数计算异常: {days}天");
                return 0;
            }
            
            // Days are fractional and measured with DateTime.Now. For example, 300 minutes with a
            // created time 20.0 days ago gives 15.0 minutes a day.
            float average = (float)(total / days);
            Debug.Log($"[TrTrainingManager] 平均时长计算: {total}分钟 ÷ {days:F1}天 = {average:F1}分钟/天");
            return average;
        }
        catch (System.Exception e)
        {
            Debug.LogError("[TrTrainingManager] 获取每日平均训练时长失败: " + e.Message);
            return 0;
        }
    }
    
    /// <summary>
    /// 格式化训练时间为易读格式
    /// </summary>
    public static string FormatTrainingTime(int minutes)
    {
        if (minutes < 60)
        {
            return $"{minutes}分钟";
        }
        
        // Example: 45 gives 45分钟, 120 gives 2小时 and 125 gives 2小时5分钟. Any value below 60,
        // including a negative one, stays in minutes.
        int hours = minutes / 60;
        int remainingMinutes = minutes % 60;
        
        if (remainingMinutes == 0)
        {
            return $"{hours}小时";
        }
        else
        {
            return $"{hours}小时{remainingMinutes}分钟";
        }
    }
}
