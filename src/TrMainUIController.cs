/*
 * Drives the main screen: on start it hides every panel, wires the buttons, subscribes to
 * user-data and network events, then either reopens a training panel saved under the "LastPanel"
 * preference or waits briefly for user data before offering the new-user guide. User details and
 * statistics are written into text fields from TrUserManager's current user and TrTrainingManager.
 * The record list is rebuilt as one row per day for the last 15 days, and records arrive through
 * callbacks that a retry coroutine polls with a timeout. The subscriptions made in Start are
 * removed in OnDestroy, and exit saves offline user data before quitting.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using TrProject.Data;
using TrProject.Utils;

/// <summary>
/// 主界面UI控制器
/// 负责管理主界面的顶部导航栏、个人训练面板、服务面板等UI组件
/// </summary>
public class TrMainUIController : MonoBehaviour
{
    [Header("Top Panel")]
    [SerializeField] private Button personalButton;
    [SerializeField] private Text expireTimeText;
    [SerializeField] private Button serviceButton;
    [SerializeField] private Button exitButton;

    [Header("Personal Panel")]
    [SerializeField] private GameObject personalPanel;
    [SerializeField] private Text usernameText;
    [SerializeField] private Text phoneText;
    [SerializeField] private Text authTimeText;
    /// <summary>
    /// Parent of the record rows: every child is destroyed and rebuilt on each
    /// UpdateTrainingRecords call, and if unassigned it is looked up under
    /// "PersonalPanel/RecordContent".
    /// </summary>
    [SerializeField] private Transform recordContent;
    /// <summary>
    /// If unassigned, UpdateTrainingRecords loads it from Resources, and if it is still null, plain
    /// Text rows are built in code instead.
    /// </summary>
    [SerializeField] private GameObject recordItemPrefab;
    [SerializeField] private Button refreshButton;
    
    [Header("Personal Statistics")]
    [SerializeField] private Text remainingDaysText;
    [SerializeField] private Text todayTrainingText;
    [SerializeField] private Text dailyTargetText;
    [SerializeField] private Slider trainingProgressSlider;
    [SerializeField] private Text monthlyTrainingDaysText;
    [SerializeField] private Text consecutiveDaysText;
    [SerializeField] private Text totalTrainingTimeText;
    [SerializeField] private Text avgDailyTimeText;
    [SerializeField] private Text cardTypeText;

    [Header("Service Panel")]
    [SerializeField] private GameObject servicePanel;
    
    [Header("Training Panels")]
    [SerializeField] private GameObject[] trainingPanels;

    [Header("Training System")]
    [SerializeField] private Button startTrainingButton;
    [SerializeField] private GameObject trainingSelectionPanel;
    /// <summary>
    /// If left empty, it is taken from trainingSelectionPanel's own component during
    /// initialization.
    /// </summary>
    [SerializeField] private TrTrainingSelectionController trainingSelectionController;
    
    [Header("Panel Exit Buttons")]
    [SerializeField] private Button personalExitButton;
    [SerializeField] private Button serviceExitButton;

    [Header("New User Guide")]
    [SerializeField] private TrNewUserGuidePanel newUserGuidePanel;

    private GameObject currentPanel;

    #region Unity Lifecycle

    private void Start()
    {
        // Orientation is corrected before any UI is built or shown.
        ValidateScreenOrientation();
        
        // These are static events, so the matching removals in OnDestroy keep a destroyed
        // controller from being called later.
        TrGameManager.OnUserDataInitialized += OnUserDataInitialized;
        
        TrProject.Config.TrAPIConfig.OnNetworkStatusChanged += OnNetworkStatusChanged;
        
        // Panels are hidden before the buttons that open them are wired.
        InitializeUI();
        BindEvents();
        
        // A non-empty saved name selects the restore path, and the default empty string selects
        // the guide path.
        string lastPanel = PlayerPrefs.GetString("LastPanel", "");
        if (!string.IsNullOrEmpty(lastPanel))
        {
            TrProject.Data.UserData currentUser = TrUserManager.Instance?.CurrentUser;
            if (currentUser != null && expireTimeText != null)
            {
                // The restore path never calls UpdateUserInfo, so the expiry text is filled here
                // directly.
                expireTimeText.gameObject.SetActive(true);
                expireTimeText.text = $"到期时间：{currentUser.ExpireTimeStr}";
            }
            
            StartCoroutine(RestoreUIStateAndRefreshExperience(lastPanel));
            
            // The key is removed once the coroutine has its own copy of the name, so the panel is
            // restored only once.
            PlayerPrefs.DeleteKey("LastPanel");
            PlayerPrefs.Save();
        }
        else
        {
            StartCoroutine(CheckUserDataAndShowGuide());
        }
    }

    private void OnDestroy()
    {
        TrGameManager.OnUserDataInitialized -= OnUserDataInitialized;
        
        TrProject.Config.TrAPIConfig.OnNetworkStatusChanged -= OnNetworkStatusChanged;
    }

    /// <summary>
    /// Runs each time user data finishes initializing: fields are refreshed now and the guide check
    /// waits one frame.
    /// </summary>
    private void OnUserDataInitialized()
    {
        UpdateUserInfo();
        
        StartCoroutine(DelayedCheckGuideAfterUserDataInit());
    }

    private System.Collections.IEnumerator DelayedCheckGuideAfterUserDataInit()
    {
        // One frame's delay lets the UI changes made by UpdateUserInfo take effect before the
        // guide is considered.
        yield return null;
        CheckAndShowNewUserGuide();
    }
    
    #endregion

    #region Component Validation

    /// <summary>
    /// 验证必要的组件是否已创建
    /// </summary>
    private void ValidateComponents()
    {
        // Without a record container or prefab, no pool manager is created.
        if (recordContent == null || recordItemPrefab == null)
        {
            return;
        }

        // Creates a pool manager object only when no instance exists yet.
        if (TrObjectPoolManager.Instance == null)
        {
            GameObject poolManagerObj = new GameObject("TrObjectPoolManager");
            poolManagerObj.AddComponent<TrObjectPoolManager>();
        }
    }
    #endregion

    #region UI Initialization

    /// <summary>
    /// 初始化UI界面
    /// </summary>
    private void InitializeUI()
    {
        ValidateComponents();
        
        if (personalPanel != null)
        {
            personalPanel.SetActive(false);
        }

        if (servicePanel != null)
        {
            servicePanel.SetActive(false);
        }

        InitializeTrainingSelectionPanel();
        InitializeTrainingPanels();
    }

    /// <summary>
    /// 初始化训练选择面板
    /// </summary>
    private void InitializeTrainingSelectionPanel()
    {
        if (trainingSelectionPanel != null)
        {
            trainingSelectionPanel.SetActive(false);
        }

        // The component lookup falls back to the panel only when no controller was assigned.
        if (trainingSelectionController == null && trainingSelectionPanel != null)
        {
            trainingSelectionController = trainingSelectionPanel.GetComponent<TrTrainingSelectionController>();
        }
    }

    /// <summary>
    /// 初始化所有训练子面板
    /// </summary>
    private void InitializeTrainingPanels()
    {
        if (trainingPanels == null)
        {
            return;
        }

        foreach (GameObject panel in trainingPanels)
        {
            if (panel != null)
            {
                panel.SetActive(false);
            }
        }
    }
    #endregion

    #region Event Binding

    /// <summary>
    /// 绑定所有按钮点击事件
    /// </summary>
    private void BindEvents()
    {
        // The service and panel-close buttons only toggle panels; the personal button also
        // refreshes user data and records.
        if (personalButton != null)
            personalButton.onClick.AddListener(OnPersonalButtonClick);

        if (serviceButton != null)
            serviceButton.onClick.AddListener(() => servicePanel.SetActive(true));

        if (exitButton != null)
            exitButton.onClick.AddListener(OnExitButtonClick);

        if (personalExitButton != null)
            personalExitButton.onClick.AddListener(() => personalPanel.SetActive(false));

        if (serviceExitButton != null)
            serviceExitButton.onClick.AddListener(() => servicePanel.SetActive(false));

        if (refreshButton != null)
            refreshButton.onClick.AddListener(OnRefreshButtonClick);

        if (startTrainingButton != null)
            startTrainingButton.onClick.AddListener(OnStartTrainingButtonClick);
    }
    #endregion

    #region User Information
    private void UpdateUserInfo()
    {
        TrProject.Data.UserData currentUser = TrUserManager.Instance?.CurrentUser;
        if (currentUser == null) 
        {
            return;
        }

        // Later lines run only when a current user exists, because of the early return above.
        if (expireTimeText != null)
        {
            // Walks from the text up to the root and activates every inactive ancestor, since the
            // text stays invisible while any parent is inactive.
            Transform current = expireTimeText.transform;
            while (current != null)
            {
                if (!current.gameObject.activeSelf)
                {
                    current.gameObject.SetActive(true);
                }
                current = current.parent;
            }
            
            expireTimeText.gameObject.SetActive(true);

            expireTimeText.text = $"到期时间：{currentUser.ExpireTimeStr}";
            
            // Forces a layout rebuild so the newly activated objects and text are laid out in this
            // same frame.
            Canvas.ForceUpdateCanvases();
        }

        if (usernameText != null)
        {
            string username = !string.IsNullOrEmpty(currentUser.Username) ? currentUser.Username : "未知用户";

            usernameText.text = $"{username}";
        }

        if (phoneText != null)
        {
            string phone = !string.IsNullOrEmpty(currentUser.Phone) ? currentUser.Phone : "未设置";
            phoneText.text = $"手机号：{phone}";
        }

        if (authTimeText != null)
        {
            authTimeText.text = $"到期时间：{currentUser.ExpireTimeStr}";
        }

        // With a training manager, records load asynchronously and the statistics are updated
        // inside that callback; UpdatePersonalStatistics itself returns at once when
        // TrTrainingManager.Instance is null.
        if (TrTrainingManager.Instance != null)
        {
            CheckNetworkStatus();
            
            StartCoroutine(LoadTrainingRecordsWithRetry());
        }
        else
        {
            UpdatePersonalStatistics();
        }
    }

    /// <summary>
    /// 更新个人统计信息
    /// </summary>
    private void UpdatePersonalStatistics()
    {
        TrProject.Data.UserData currentUser = TrUserManager.Instance?.CurrentUser;
        if (currentUser == null || TrTrainingManager.Instance == null)
        {
            return;
        }

        try
        {
            if (remainingDaysText != null)
            {
                DateTime expireTime = currentUser.GetExpireTime();
                // Whole days left, truncated toward zero and floored at 0: an expiry 2.9 days away
                // shows 2, and a past expiry shows 0.
                int remainingDays = Mathf.Max(0, (int)(expireTime - DateTime.Now).TotalDays);
                remainingDaysText.text = $"剩余{remainingDays}天";
            }

            if (todayTrainingText != null)
            {
                int todayTrainingTime = TrTrainingManager.Instance.GetTodayTrainingTime();
                todayTrainingText.text = $"已完成{todayTrainingTime}分钟";
            }

            // A stored target of zero or less falls back to 30 minutes.
            int dailyTarget = currentUser.DailyTrainingMinutes > 0 ? currentUser.DailyTrainingMinutes : 30;
            if (dailyTargetText != null)
            {
                dailyTargetText.text = $"今日目标{dailyTarget}分钟";
            }

            if (trainingProgressSlider != null)
            {
                int todayTrainingTime = TrTrainingManager.Instance.GetTodayTrainingTime();
                // Progress is today's minutes over the target, clamped to 0..1: 15 of 30 minutes
                // gives 0.5, and 45 of 30 gives 1.
                float progress = dailyTarget > 0 ? (float)todayTrainingTime / dailyTarget : 0f;
                trainingProgressSlider.value = Mathf.Clamp01(progress);
            }

            if (monthlyTrainingDaysText != null)
            {
                int monthlyTrainingDays = TrTrainingManager.Instance.GetMonthlyTrainingDays();
                monthlyTrainingDaysText.text = $"本月已训练{monthlyTrainingDays}天";
            }

            if (consecutiveDaysText != null)
            {
                int consecutiveDays = TrTrainingManager.Instance.GetConsecutiveTrainingDays();
                consecutiveDaysText.text = $"连续训练已{consecutiveDays}天";
            }

            if (totalTrainingTimeText != null)
            {
                int totalTrainingTime = TrTrainingManager.Instance.GetTotalTrainingTime();
                totalTrainingTimeText.text = $"累计训练时长{TrTrainingManager.FormatTrainingTime(totalTrainingTime)}";
            }

            if (avgDailyTimeText != null)
            {
                float avgDailyTime = TrTrainingManager.Instance.GetAverageDailyTrainingTime();
                avgDailyTimeText.text = $"每日平均训练{Mathf.RoundToInt(avgDailyTime)}分钟";
            }

            if (cardTypeText != null)
            {
                string cardType = !string.IsNullOrEmpty(currentUser.CardType) ? currentUser.CardType : "普通卡";
                cardTypeText.text = $"{cardType}";
            }

            // The assigned controller is refreshed when present; otherwise the panel's component
            // is used only while the panel is active in the hierarchy.
            if (trainingSelectionController != null)
            {
                trainingSelectionController.RefreshDailyTrainingUI();
            }
            else if (trainingSelectionPanel != null && trainingSelectionPanel.activeInHierarchy)
            {
                TrTrainingSelectionController tempController = trainingSelectionPanel.GetComponent<TrTrainingSelectionController>();
                if (tempController != null)
                {
                    tempController.RefreshDailyTrainingUI();
                }
            }
        }
        catch (System.Exception ex)
        {
        }
    }
    #endregion

    #region Training Records

    
    /// <summary>
    /// 带重试机制的加载训练记录
    /// 如果回调超时未返回，最多重试3次
    /// </summary>
    private System.Collections.IEnumerator LoadTrainingRecordsWithRetry()
    {
        int retryCount = 0;
        bool recordsLoaded = false;
        
        // At most three requests are made, and the loop ends early once any callback has arrived.
        while (retryCount < 3 && !recordsLoaded)
        {
            if (TrTrainingManager.Instance == null)
            {
                yield break;
            }

            bool callbackReceived = false;
            // The lambda captures the local flags, so it may run immediately or on a later frame;
            // it also updates the statistics after the rows.
            TrTrainingManager.Instance.GetMergedTrainingRecords((mergedRecords) =>
            {
                try
                {
                    UpdateTrainingRecords(mergedRecords ?? new List<TrainingRecord>());
                    
                    UpdatePersonalStatistics();
                }
                catch (System.Exception ex)
                {
                }
                
                callbackReceived = true;
                recordsLoaded = true;
            });

            // Polls every 0.2 seconds for up to 10 seconds, so three timeouts take about 33
            // seconds including the one-second pauses.
            float waitTime = 0f;
            while (!callbackReceived && waitTime < 10f)
            {
                yield return new WaitForSeconds(0.2f);
                waitTime += 0.2f;
            }

            // A callback from an earlier attempt that arrives during a later wait still sets both
            // flags and ends the loop.
            if (!callbackReceived)
            {
                retryCount++;
                yield return new WaitForSeconds(1f);
            }
        }
        
        // After three timeouts, an empty list still produces 15 dated rows with blank contents.
        if (!recordsLoaded)
        {
            UpdateTrainingRecords(new List<TrainingRecord>());
            UpdatePersonalStatistics();
        }
    }

    /// <summary>
    /// 更新训练记录显示
    /// </summary>
    /// <param name="records">训练记录列表</param>
    private void UpdateTrainingRecords(List<TrainingRecord> records)
    {
        if (recordContent == null)
        {
            // The name is looked up relative to this controller's own transform.
            recordContent = transform.Find("PersonalPanel/RecordContent")?.transform;
            if (recordContent == null)
            {
                return;
            }
        }

        if (recordItemPrefab == null)
        {
            recordItemPrefab = Resources.Load<GameObject>("Prefabs/TrTrainingRecordItem");
        }

        if (records == null)
        {
            records = new List<TrainingRecord>();
        }

        // Rows cover today and the 14 days before it, newest first.
        int displayCount = 15;

        // Today is taken from Beijing time, and records are grouped by the calendar date of
        // TrainingDate, so a record lands on a row only when its date equals one of these dates
        // exactly.
        DateTime today = TrTimeUtil.GetBeijingTime().Date;

        var recordsByDate = records.GroupBy(r => r.TrainingDate.Date)
                                  .ToDictionary(g => g.Key, g => g.ToList()) ?? new Dictionary<DateTime, List<TrainingRecord>>();

        // Destroy takes effect at the end of the frame, so the fallback layout below positions
        // rows by its own counter rather than by the child count.
        foreach (Transform child in recordContent)
        {
            Destroy(child.gameObject);
        }

        int validRecordItemCount = 0;
        // For i = 0 the row is today and for i = 14 it is fourteen days ago; a day with records A
        // (20), B (10) and A (15) shows "A、B" and "45分钟".
        for (int i = 0; i < displayCount; i++)
        {
            DateTime date = today.AddDays(-i);
            string dateStr = date.ToString("yyyy-MM-dd");
            
            string projectNames = "";
            string duration = "";
            
            // Days without records keep empty project and duration strings, so their row shows
            // only the date.
            if (recordsByDate.ContainsKey(date))
            {
                var dayRecords = recordsByDate[date];
                
                var projectNamesList = dayRecords.Select(r => r.ProjectName).Distinct();
                projectNames = string.Join("、", projectNamesList);
                
                int totalDuration = dayRecords.Sum(r => r.Duration);
                duration = $"{totalDuration}分钟";
            }

            try
            {
                if (recordItemPrefab != null)
                {
                    GameObject itemObj = Instantiate(recordItemPrefab, recordContent);
                    TrTrainingRecordItem recordItem = itemObj.GetComponent<TrTrainingRecordItem>();

                    if (recordItem != null)
                    {
                        recordItem.SetData(dateStr, projectNames, duration);
                        // Only rows whose prefab carries a TrTrainingRecordItem component are
                        // counted.
                        validRecordItemCount++;
                    }
                }
                else
                {
                    // Fallback rows are placed by hand at 35-pixel steps: the third row sits at y
                    // = -70.
                    GameObject textObj = new GameObject($"RecordItem_{dateStr}");
                    textObj.transform.SetParent(recordContent);

                    Text itemText = textObj.AddComponent<Text>();
                    itemText.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
                    itemText.fontSize = 16;
                    itemText.color = Color.black;

                    itemText.text = $"{dateStr}: {projectNames} {duration}";

                    RectTransform rt = textObj.GetComponent<RectTransform>();
                    rt.sizeDelta = new Vector2(300, 30);
                    rt.anchoredPosition = new Vector2(0, -validRecordItemCount * 35);
                    validRecordItemCount++;
                }
            }
            catch (System.Exception ex)
            {
            }
        }

    }
    #endregion

    #region Button Event Handlers

    /// <summary>
    /// 个人按钮点击事件
    /// 显示个人面板并更新用户信息和训练记录
    /// </summary>
    private void OnPersonalButtonClick()
    {
        if (personalPanel != null)
        {
            personalPanel.SetActive(true);
            UpdateUserInfo();
            
            if (TrTrainingManager.Instance != null)
            {
                // For a logged-in user, records are fetched from the manager's latest-records
                // call; a null or empty result falls back to local recent records, and the return
                // skips the local path below.
                if (TrUserManager.Instance?.IsUserLoggedIn() ?? false)
                {
                    TrTrainingManager.Instance.GetLatestTrainingRecords((latestRecords) =>
                    {
                        if (latestRecords != null && latestRecords.Count > 0)
                        {
                            try
                            {
                                UpdateTrainingRecords(latestRecords);
                                
                                UpdatePersonalStatistics();
                            }
                            catch (System.Exception ex)
                            {
                            }
                        }
                        else
                        {
                            List<TrainingRecord> records = TrTrainingManager.Instance.GetRecentRecords();
                            try
                            {
                                UpdateTrainingRecords(records);
                                
                                UpdatePersonalStatistics();
                            }
                            catch (System.Exception ex)
                            {
                            }
                        }
                    });
                    return;
                }
            }
            
            // Reached when there is no training manager or no logged-in user, and an empty list
            // still builds 15 blank rows.
            List<TrainingRecord> fallbackRecords = TrTrainingManager.Instance?.GetRecentRecords() ?? new List<TrainingRecord>();
            UpdateTrainingRecords(fallbackRecords);
            
            UpdatePersonalStatistics();
        }
    }

    /// <summary>
    /// 刷新按钮点击事件
    /// 从服务器获取最新的训练记录并更新显示
    /// </summary>
    private void OnRefreshButtonClick()
    {
        // Refresh does nothing unless a user is logged in, and unlike the personal button it
        // updates only the rows, not the statistics.
        if (TrTrainingManager.Instance != null)
        {
            if (TrUserManager.Instance?.IsUserLoggedIn() ?? false)
            {
                TrTrainingManager.Instance.GetLatestTrainingRecords((latestRecords) =>
                {
                    if (latestRecords != null && latestRecords.Count > 0)
                    {
                        UpdateTrainingRecords(latestRecords);
                    }
                    else
                    {
                        List<TrainingRecord> records = TrTrainingManager.Instance.GetRecentRecords();
                        UpdateTrainingRecords(records);
                    }
                });
            }
        }
    }

    /// <summary>
    /// 退出按钮点击事件
    /// 保存离线数据后退出程序
    /// </summary>
    private void OnExitButtonClick()
    {
        StartCoroutine(HandleMainExitWithConfirmation());
    }
    
    /// <summary>
    /// 处理主界面退出，保存离线数据后退出
    /// </summary>
    private System.Collections.IEnumerator HandleMainExitWithConfirmation()
    {
        if (exitButton != null)
        {
            // Disabled so a second click during the short wait cannot start another exit.
            exitButton.interactable = false;
        }

        yield return new WaitForSeconds(0.1f);
        
        try
        {
            TrProject.Data.UserData currentUser = TrUserManager.Instance?.CurrentUser;
            if (currentUser != null)
            {
                // User data is saved offline before quitting, and quitting is skipped only by an
                // exception thrown earlier in the block, which leads to the quit in the catch.
                TrOfflineManager.Instance?.SaveOfflineUserData(currentUser);
            }

            // Application.Quit is ignored in the Unity Editor, so there execution continues and
            // the finally block re-enables the button.
            Application.Quit();
        }
        catch (System.Exception ex)
        {
            Application.Quit();
        }
        finally
        {
            if (exitButton != null)
            {
                exitButton.interactable = true;
            }
        }
    }

    /// <summary>
    /// 开始训练按钮点击事件
    /// 显示训练选择面板
    /// </summary>
    private void OnStartTrainingButtonClick()
    {
        // The assigned controller opens the selection itself; otherwise the panel is activated
        // directly and its own component, if any, is refreshed.
        if (trainingSelectionController != null)
        {
            trainingSelectionController.ShowTrainingSelection();
            trainingSelectionController.RefreshDailyTrainingUI();
        }
        else if (trainingSelectionPanel != null)
        {
            trainingSelectionPanel.SetActive(true);
            TrTrainingSelectionController tempController = trainingSelectionPanel.GetComponent<TrTrainingSelectionController>();
            if (tempController != null)
            {
                tempController.RefreshDailyTrainingUI();
            }
        }
    }
    #endregion

    #region Scene Management

    /// <summary>
    /// 切换到主场景
    /// </summary>
    public void SwitchToMainScene()
    {
        // Scene switching is handed to the game manager's login-success handling.
        if (TrGameManager.Instance != null)
        {
            TrGameManager.Instance.OnLoginSuccess();
        }
    }
    #endregion
    #region Coroutines

    /// <summary>
    /// 等待用户数据加载完成并更新UI
    /// 最多等待3秒
    /// </summary>
    private IEnumerator WaitForUserDataAndUpdateUI()
    {
        // Checks for a current user every 0.1 seconds for up to about 3 seconds and fills the
        // fields as soon as one appears; if none does, the UI is left unchanged.
        float waitTime = 0f;
        while (waitTime < 3f)
        {
            if (TrUserManager.Instance?.CurrentUser != null)
            {
                UpdateUserInfo();
                yield break;
            }

            waitTime += 0.1f;
            yield return new WaitForSeconds(0.1f);
        }
    }

    /// <summary>
    /// 恢复UI状态并刷新经验显示
    /// 组合了UI状态恢复和经验显示刷新，确保登录后界面正确显示
    /// </summary>
    /// <param name="panelName">训练面板名称</param>
    private System.Collections.IEnumerator RestoreUIStateAndRefreshExperience(string panelName)
    {
        // The experience refresh starts only after the panel restore has finished.
        yield return StartCoroutine(RestoreUIState(panelName));
        yield return StartCoroutine(EnsureExperienceUIUpdate());
    }

    /// <summary>
    /// 恢复UI状态
    /// 切换场景后重新打开之前的训练面板
    /// </summary>
    /// <param name="panelName">训练面板名称</param>
    private IEnumerator RestoreUIState(string panelName)
    {
        // Two frames' wait lets the newly loaded scene finish initializing before the panel is
        // reopened.
        yield return null;
        
        yield return null;
        
        if (trainingSelectionController != null)
        {
            trainingSelectionController.ShowTrainingSelection();

            // One more frame lets the selection panel appear before a training button is
            // simulated.
            yield return null;

            if (trainingPanels != null && !string.IsNullOrEmpty(panelName))
            {
                for (int i = 0; i < trainingPanels.Length; i++)
                {
                    if (trainingPanels[i] != null && trainingPanels[i].name.Equals(panelName, StringComparison.OrdinalIgnoreCase))
                    {
                        // The array index of the matching panel is passed as the training button
                        // index, and only the first match is used.
                        trainingSelectionController.OnTrainingButtonClick(i);
                        break;
                    }
                }
            }
        }
        else
        {
            Debug.LogWarning("[TrMainUIController] 训练选择控制器未找到，无法恢复面板状态");
        }
    }
    #endregion

    #region Screen Orientation

    /// <summary>
    /// 验证屏幕方向是否正确
    /// 在主界面加载时检查并刷新屏幕方向，确保横屏显示
    /// </summary>
    private void ValidateScreenOrientation()
    {
        try
        {
            // A refresh is requested only when the screen is not already in landscape.
            if (!TrScreenAdapter.IsLandscapeOrientation())
            {
                TrScreenAdapter.RefreshOrientation();
            }
        }
        catch (System.Exception ex)
        {
        }
    }
    #endregion

    #region Network Management

    /// <summary>
    /// 检查网络状态
    /// 网络可用时检查与服务器的连接
    /// </summary>
    private void CheckNetworkStatus()
    {
        try
        {
            NetworkReachability reachability = Application.internetReachability;
        
            // The server connection is checked only when the device reports some reachability.
            if (reachability != NetworkReachability.NotReachable)
            {
                TrProject.Config.TrAPIConfig.CheckConnection();
            }
        }
        catch (System.Exception ex)
        {
        }
    }

    /// <summary>
    /// 确保经验UI更新
    /// 等待UI加载完成后让TrGrowthManager重新查找UI组件
    /// </summary>
    private System.Collections.IEnumerator EnsureExperienceUIUpdate()
    {
        yield return null;
        
        // A frame plus 0.1 seconds lets the reopened panel's UI exist before the growth manager
        // searches for its components.
        yield return new WaitForSeconds(0.1f);
        
        if (TrGrowthManager.Instance != null)
        {
            TrGrowthManager.Instance.RefreshUIComponents();

            // The login reward is checked one second after the UI refresh, and only when a current
            // user exists.
            yield return new WaitForSeconds(1f);

            if (TrUserManager.Instance?.CurrentUser != null)
            {
                TrGrowthManager.Instance.CheckAndAddLoginReward();
            }
        }
    }
    #endregion

    #region Network Status Callbacks

    /// <summary>
    /// 网络状态变化回调
    /// </summary>
    private void OnNetworkStatusChanged(bool isConnected)
    {
        // Only a transition to connected triggers a new check; disconnection is ignored here.
        if (isConnected)
        {
            CheckNetworkStatus();
        }
    }
    #endregion

    #region New User Guide
    /// <summary>
    /// 检查并显示新手引导
    /// </summary>
    private void CheckAndShowNewUserGuide()
    {
        StartCoroutine(DelayedCheckNewUserGuide());
    }
    
    private IEnumerator CheckUserDataAndShowGuide()
    {
        // After 0.1 seconds, info and guide are shown only if a user is already present; otherwise
        // OnUserDataInitialized covers it later.
        yield return new WaitForSeconds(0.1f);
        
        if (TrUserManager.Instance?.CurrentUser != null)
        {
            UpdateUserInfo();
            
            CheckAndShowNewUserGuide();
        }
    }
    
    /// <summary>
    /// 延迟检查并显示新手引导
    /// 等待主界面UI完全加载后再显示引导
    /// </summary>
    private IEnumerator DelayedCheckNewUserGuide()
    {
        // Waits 1.5 seconds so the main screen has finished loading before the guide appears.
        yield return new WaitForSeconds(1.5f);
        
        if (newUserGuidePanel == null)
        {
            newUserGuidePanel = FindObjectOfType<TrNewUserGuidePanel>();
        }
        
        // Stops when no guide panel exists in the scene or it reports itself unconfigured.
        if (newUserGuidePanel == null || !newUserGuidePanel.IsConfigured())
        {
            yield break;
        }
        
        // Whether to show the guide is left to the panel itself, and it appears 0.1 seconds after
        // that check passes.
        if (newUserGuidePanel.ShouldShowGuide())
        {
            yield return new WaitForSeconds(0.1f);
            newUserGuidePanel.ShowGuide();
        }
    }
    #endregion
}
