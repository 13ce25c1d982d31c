/*
 * Provides a return button and an Escape key that go back to MainScene, and a per-panel training
 * countdown. Start binds OnReturnClick, hides the confirm panel, records a start time in game
 * scenes, and sets up the countdown. In a game scene, returning before minGameTimeMinutes shows
 * the confirm panel if one is set. Otherwise PerformExit saves the countdown, ends training,
 * clears the start time, stops and clears scene objects, saves return state, sets IsReturningFlag
 * and loads MainScene. The countdown takes its remaining seconds per panel key from
 * TrPanelTrainingManager and ticks once a second. It writes the count back every 30 seconds, on
 * pause, quit, destroy and at zero, using PlayerPrefs keys written by TrGameButton.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using System.Text;
using TrProject.Data;

/// <summary>
/// 游戏源头的返回按钮 - 当游戏加载失败时,回到主界面
/// </summary>
public class TrReturnButton : MonoBehaviour
{
    [Tooltip("是否在按下ESC键时触发返回")]
    [SerializeField] private bool enableEscapeKey = true; // 是否在按下ESC键时触发返回
    [Tooltip("是否启用智能资源清理")]
    [SerializeField] private bool enableSmartCleanup = true;
    [Tooltip("是否启用清理日志")]
    [SerializeField] private bool enableCleanupLog = false;
    
    [Tooltip("是否启用倒计时功能")]
    [SerializeField] private bool enableCountdown = true;
    [Header("倒计时功能")]
    [Tooltip("倒计时显示文本")]
    [SerializeField] private Text countdownText;
    [Tooltip("时间到提示对象")]
    [SerializeField] private GameObject timeUpMessage;
    
    [Tooltip("最小游戏时长（分钟），低于此时长退出时会弹出确认")]
    [SerializeField] private int minGameTimeMinutes = 5;
    [Header("退出确认功能")]
    [Tooltip("退出确认面板")]
    [SerializeField] private GameObject exitConfirmPanel;
    [Tooltip("确认面板的提示文本")]
    [SerializeField] private Text confirmMessageText;
    [Tooltip("取消按钮")]
    [SerializeField] private Button cancelButton;
    [Tooltip("确定按钮")]
    [SerializeField] private Button confirmButton;
    
    // 训练开始时间存储键
    private const string TRAINING_START_TIME_KEY = "TrainingStartTime";
    /// <summary>
    /// default(DateTime) means not set; GetTrainingStartTime then falls back to PlayerPrefs.
    /// </summary>
    private DateTime trainingStartTime;
    
    // 清理状态跟踪
    private bool hasPerformedCleanup = false;
    /// <summary>
    /// Captured once in Start. IsGameScene compares it with MainScene, EndTraining receives it and
    /// SaveReturnState stores it as LastGameScene.
    /// </summary>
    private string currentSceneName;
    
    // 主场景名称常量
    private const string MAIN_SCENE_NAME = "MainScene";
    
    // 清理统计
    private int preCleanupObjectCount;
    
    // 倒计时相关变量
    private int remainingSeconds = 0; // 剩余秒数
    /// <summary>
    /// True only from StartCountdown until a pause, the finish or destroy. The coroutine tests it
    /// after each wait, so clearing it stops the decrement within a second.
    /// </summary>
    private bool isCountdownActive = false; // 倒计时是否激活
    private Coroutine countdownCoroutine; // 倒计时协程
    /// <summary>
    /// If null or empty, SaveRemainingTime does nothing.
    /// </summary>
    private string currentPanelKey; // 当前面板键名
    /// <summary>
    /// Once set, PauseCountdown returns at once and no countdown starts.
    /// </summary>
    private bool skipCountdownForScene = false; // 当前场景是否跳过倒计时（如绘本）
    
    void Start()
    {
        // 获取当前场景名称
        currentSceneName = SceneManager.GetActiveScene().name;
        
        // 获取按钮组件
        Button button = GetComponent<Button>();
        // Removed again in OnDestroy.
        if (button != null)
        {
            // 添加点击事件
            button.onClick.AddListener(OnReturnClick);
        }
        
        // 初始化退出确认功能
        InitializeExitConfirm();
        
        // 如果是游戏场景，记录训练开始时间
        if (IsGameScene())
        {
            // This overwrites any stored start time, so the confirmation always measures from this
            // scene's Start.
            RecordTrainingStartTime();
        }
        
        // 初始化倒计时功能
        if (enableCountdown)
        {
            InitializeCountdown();
        }
    }
    
    void Update()
    {
        // 检测ESC键按下
        if (enableEscapeKey && Input.GetKeyDown(KeyCode.Escape))
        {
            OnReturnClick();
        }
    }
    
    void OnReturnClick()
    {
        // Any exception here skips the remaining exit steps, but the catch still sets
        // IsReturningFlag and loads MainScene.
        try
        {
            // 检查是否需要退出确认
            if (IsGameScene() && ShouldShowExitConfirm())
            {
                // The panel stays up until cancel or confirm; the countdown keeps running
                // meanwhile.
                ShowExitConfirmPanel();
                return;
            }
            
            // 执行退出
            PerformExit();
        }
        catch (Exception e)
        {
            Debug.LogError($"[TrReturnButton] 返回过程出错: {e.Message}");
            
            // 即使出错也确保设置返回标记
            PlayerPrefs.SetInt("IsReturningFlag", 1);
            PlayerPrefs.Save();
            
            // 紧急情况下强制加载主场景
            SceneManager.LoadScene(MAIN_SCENE_NAME);
        }
    }
    
    /// <summary>
    /// 智能资源清理 - 清理当前面板资源，保留主场景
    /// </summary>
    private void PerformSmartCleanup()
    {
        // The flag makes this run at most once per instance. It is set only at the end, so an
        // exception from the audio, animator or particle steps, which have no try, leaves it false
        // and reaches OnReturnClick's catch.
        if (hasPerformedCleanup || !enableSmartCleanup) return;
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消所有Invoke调用
        CancelInvoke();
        
        // 分类清理各类组件
        CleanupAudioSources();
        // These lookups include inactive objects and, unlike the scene filter in
        // CleanupEventSystems, are not limited to this scene.
        CleanupAnimators();
        CleanupParticleSystems();
        CleanupUIComponents();
        CleanupEventSystems();
        CleanupCustomComponents();
        
        // 清理静态引用
        CleanupStaticReferences();
        
        // 强制资源清理
        ForceResourceCleanup();
        
        hasPerformedCleanup = true;
    }
    
    /// <summary>
    /// 清理音频源
    /// </summary>
    private void CleanupAudioSources()
    {
        // Only sources that are playing are stopped; none are destroyed.
        AudioSource[] audioSources = FindObjectsByType<AudioSource>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var audio in audioSources)
        {
            if (audio != null && audio.isPlaying)
            {
                audio.Stop();
            }
        }
    }
    
    /// <summary>
    /// 清理动画器
    /// </summary>
    private void CleanupAnimators()
    {
        // Animators are disabled, not destroyed, so their poses stay where they were.
        Animator[] animators = FindObjectsByType<Animator>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var animator in animators)
        {
            if (animator != null && animator.enabled)
            {
                animator.enabled = false;
            }
        }
    }
    
    /// <summary>
    /// 清理粒子系统
    /// </summary>
    private void CleanupParticleSystems()
    {
        ParticleSystem[] particles = FindObjectsByType<ParticleSystem>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        foreach (var particle in particles)
        {
            if (particle != null && particle.isPlaying)
            {
                // The true argument also stops child systems, and StopEmittingAndClear removes
                // particles already emitted.
                particle.Stop(true, ParticleSystemStopBehavior.StopEmittingAndClear);
            }
        }
    }
    
    /// <summary>
    /// 结束当前训练计时
    /// </summary>
    private void EndCurrentTraining()
    {
        // Errors are logged and swallowed so PerformExit carries on to the scene load.
        try
        {
            // 获取训练管理器并结束训练
            TrTrainingManager trainingManager = TrTrainingManager.Instance;
            if (trainingManager != null)
            {
                trainingManager.EndTraining(currentSceneName);
            }
        }
        catch (Exception e)
        {
            Debug.LogError($"[TrReturnButton] 结束训练记录失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// 保存返回状态
    /// </summary>
    private void SaveReturnState()
    {
        // 优先检查 CurrentPanel 键
        string currentPanel = PlayerPrefs.GetString("CurrentPanel", "");
        
        // 如果 CurrentPanel 为空，检查 LastActivePanel
        if (string.IsNullOrEmpty(currentPanel))
        {
            // Lookup order is CurrentPanel, then LastActivePanel, then FindTrainingPanel; e.g.
            // after TrGameButton stored XiePanel, LastPanel becomes XiePanel.
            currentPanel = PlayerPrefs.GetString("LastActivePanel", "");
        }
        
        // 如果仍然为空，回退到查找训练面板
        if (string.IsNullOrEmpty(currentPanel))
        {
            currentPanel = FindTrainingPanel();
        }
        
        // 只有在找到有效的训练面板名称时才保存
        if (!string.IsNullOrEmpty(currentPanel))
        {
            // When no panel name is found, none of these three keys is written, LastGameScene and
            // LoginState included.
            PlayerPrefs.SetString("LastGameScene", currentSceneName);
            PlayerPrefs.SetString("LastPanel", currentPanel);
            PlayerPrefs.SetString("LoginState", "LoggedIn");
            PlayerPrefs.Save();
        }
    }
    
    /// <summary>
    /// 查找训练面板(用于返回后显示正确的面板)
    /// </summary>
    private string FindTrainingPanel()
    {
        // 向上查找
        Transform current = transform;
        // Names must match one of IsTrainingPanel's fixed names exactly, case aside, unlike
        // TrGameButton's suffix test.
        while (current != null)
        {
            if (IsTrainingPanel(current.name))
            {
                return current.name;
            }
            current = current.parent;
        }
        
        // 尝试通过TrMainUIController获取
        TrMainUIController mainController = FindObjectOfType<TrMainUIController>();
        if (mainController != null)
        {
            // 使用反射获取trainingPanels
            var field = typeof(TrMainUIController).GetField("trainingPanels", 
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (field != null)
            {
                GameObject[] panels = field.GetValue(mainController) as GameObject[];
                if (panels != null)
                {
                    foreach (GameObject panel in panels)
                    {
                        // The first active listed panel in array order is returned.
                        if (panel != null && panel.activeSelf && IsTrainingPanel(panel.name))
                        {
                            return panel.name;
                        }
                    }
                }
            }
        }
        
        // 回退到直接查询PlayerPrefs，保持逻辑一致
        return PlayerPrefs.GetString("CurrentPanel", "");
    }
    
    /// <summary>
    /// 检查是否是训练面板
    /// </summary>
    private bool IsTrainingPanel(string name)
    {
        // 排除BKPanel，因为绘本是独立面板
        return new string[] { "CijijingxiPanel", "TuoyizhiPanel", "TongshiPanel", 
                             "RonghePanel", "LitiPanel", "XiePanel", "xietongPanel" }.Contains(name, StringComparer.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// 是否是游戏场景(非主场景)
    /// </summary>
    private bool IsGameScene()
    {
        // Any scene not named MainScene counts, and before Start sets the name this also returns
        // true.
        return !string.Equals(currentSceneName, MAIN_SCENE_NAME, StringComparison.OrdinalIgnoreCase);
    }
    
    /// <summary>
    /// 记录训练开始时间
    /// </summary>
    private void RecordTrainingStartTime()
    {
        // Local time; ToBinary keeps the Kind so that FromBinary in GetTrainingStartTime restores
        // it.
        trainingStartTime = DateTime.Now;
        
        // 将开始时间保存到PlayerPrefs
        string timeString = trainingStartTime.ToBinary().ToString();
        PlayerPrefs.SetString(TRAINING_START_TIME_KEY, timeString);
        PlayerPrefs.Save();
        
        Debug.Log($"[TrReturnButton] 记录训练开始时间: {trainingStartTime:yyyy-MM-dd HH:mm:ss}");
    }
    
    /// <summary>
    /// 获取训练开始时间
    /// </summary>
    private DateTime GetTrainingStartTime()
    {
        // The field is tried first, then PlayerPrefs, then DateTime.Now; falling back to Now gives
        // an elapsed time near zero, which asks for confirmation.
        if (trainingStartTime != default(DateTime))
        {
            return trainingStartTime;
        }
        
        // 从PlayerPrefs读取
        string timeString = PlayerPrefs.GetString(TRAINING_START_TIME_KEY, "");
        // A missing or unparsable string falls through to DateTime.Now.
        if (!string.IsNullOrEmpty(timeString) && long.TryParse(timeString, out long binaryTime))
        {
            trainingStartTime = DateTime.FromBinary(binaryTime);
            return trainingStartTime;
        }
        
        return DateTime.Now;
    }
    
    /// <summary>
    /// 检查是否需要显示退出确认
    /// </summary>
    private bool ShouldShowExitConfirm()
    {
        // 如果没有配置确认面板，直接退出
        if (exitConfirmPanel == null)
        {
            return false;
        }
        
        // 计算训练时长
        DateTime startTime = GetTrainingStartTime();
        TimeSpan elapsed = DateTime.Now - startTime;
        
        // 判断是否低于最小时长
        return elapsed.TotalMinutes < minGameTimeMinutes;
    }
    
    /// <summary>
    /// 显示退出确认面板
    /// </summary>
    private void ShowExitConfirmPanel()
    {
        if (exitConfirmPanel == null)
        {
            Debug.LogWarning("[TrReturnButton] 退出确认面板未配置");
            PerformExit();
            return;
        }
        
        // 更新提示文本
        DateTime startTime = GetTrainingStartTime();
        TimeSpan elapsed = DateTime.Now - startTime;
        
        if (confirmMessageText != null)
        {
            // Minutes are truncated and seconds are the remainder, e.g. 125.7 s shows as 2分5秒.
            int minutes = (int)elapsed.TotalMinutes;
            int seconds = (int)(elapsed.TotalSeconds % 60);
            confirmMessageText.text = $"您已训练 {minutes}分{seconds}秒\n建议至少训练{minGameTimeMinutes}分钟以获得更好效果\n\n确定要现在退出吗？";
        }
        
        // 显示确认面板
        exitConfirmPanel.SetActive(true);
    }
    
    /// <summary>
    /// 隐藏退出确认面板
    /// </summary>
    private void HideExitConfirmPanel()
    {
        if (exitConfirmPanel != null)
        {
            exitConfirmPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 执行退出操作
    /// </summary>
    private void PerformExit()
    {
        // 暂停倒计时，保存剩余时间
        if (IsGameScene() && enableCountdown)
        {
            // This runs before EndCurrentTraining, so the remaining seconds are saved and the
            // panel session ended first.
            PauseCountdown();
        }
        
        // 结束训练计时
        EndCurrentTraining();
        
        // 清理训练开始时间
        if (IsGameScene())
        {
            // Clearing the key leaves no stored start for a later reader; the next game scene
            // records a new one in Start.
            ClearTrainingStartTime();
        }
        
        // 智能资源清理（在加载场景前进行）
        if (IsGameScene())
        {
            RecordPreCleanupState();
            // This also stops this object's own coroutines, including the time-up hide timer.
            PerformSmartCleanup();
            ValidateCleanupResult();
        }
        
        // 保存返回状态
        SaveReturnState();
        
        // 设置返回标记
        PlayerPrefs.SetInt("IsReturningFlag", 1);
        // IsReturningFlag is set to 1 on both paths in this class that load MainScene, this one
        // and the error path in OnReturnClick.
        PlayerPrefs.Save();
        
        // 加载主场景
        SceneManager.LoadScene(MAIN_SCENE_NAME);
    }
    
    /// <summary>
    /// 清理训练开始时间
    /// </summary>
    private void ClearTrainingStartTime()
    {
        trainingStartTime = default(DateTime);
        if (PlayerPrefs.HasKey(TRAINING_START_TIME_KEY))
        {
            PlayerPrefs.DeleteKey(TRAINING_START_TIME_KEY);
            PlayerPrefs.Save();
        }
        Debug.Log("[TrReturnButton] 清理训练开始时间记录");
    }
    
    /// <summary>
    /// 初始化退出确认功能
    /// </summary>
    private void InitializeExitConfirm()
    {
        // 绑定取消按钮事件
        if (cancelButton != null)
        {
            cancelButton.onClick.AddListener(OnCancelExit);
        }
        
        // 绑定确定按钮事件
        if (confirmButton != null)
        {
            confirmButton.onClick.AddListener(OnConfirmExit);
        }
        
        // 初始时隐藏确认面板
        if (exitConfirmPanel != null)
        {
            // Hidden at Start so it appears only through ShowExitConfirmPanel.
            exitConfirmPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 取消退出（隐藏确认面板）
    /// </summary>
    private void OnCancelExit()
    {
        // Only the panel closes; the countdown and start time are untouched.
        HideExitConfirmPanel();
        Debug.Log("[TrReturnButton] 用户选择继续游戏");
    }
    
    /// <summary>
    /// 确认退出
    /// </summary>
    private void OnConfirmExit()
    {
        HideExitConfirmPanel();
        Debug.Log("[TrReturnButton] 用户确认退出游戏");
        // The elapsed time is not checked again here.
        PerformExit();
    }
    
    /// <summary>
    /// 记录清理前状态
    /// </summary>
    private void RecordPreCleanupState()
    {
        if (!enableCleanupLog) return;
        
        // Counts every Transform in the loaded scenes, inactive ones included.
        preCleanupObjectCount = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
    }
    
    /// <summary>
    /// 验证清理结果
    /// </summary>
    private void ValidateCleanupResult()
    {
        if (!enableCleanupLog) return;
        
        int postCleanupObjectCount = FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Length;
    }
    
    /// <summary>
    /// 清理UI组件
    /// </summary>
    private void CleanupUIComponents()
    {
        try
        {
            // 清理Button事件
            Button[] buttons = FindObjectsByType<Button>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var button in buttons)
            {
                // Only this object's Button keeps its listeners. The confirm panel's buttons lose
                // theirs, which is harmless because MainScene loads right after.
                if (button != null && button != GetComponent<Button>()) // 保留返回按钮
                {
                    button.onClick.RemoveAllListeners();
                }
            }
            
            // 清理InputField事件
            InputField[] inputFields = FindObjectsByType<InputField>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var inputField in inputFields)
            {
                if (inputField != null)
                {
                    // Both value-change and end-edit listeners are dropped.
                    inputField.onValueChanged.RemoveAllListeners();
                    inputField.onEndEdit.RemoveAllListeners();
                }
            }
            
            // 清理Toggle事件
            Toggle[] toggles = FindObjectsByType<Toggle>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var toggle in toggles)
            {
                if (toggle != null)
                {
                    toggle.onValueChanged.RemoveAllListeners();
                }
            }
            
            // 清理Slider事件
            Slider[] sliders = FindObjectsByType<Slider>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var slider in sliders)
            {
                if (slider != null)
                {
                    slider.onValueChanged.RemoveAllListeners();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrReturnButton] UI组件清理失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// 清理事件系统
    /// </summary>
    private void CleanupEventSystems()
    {
        try
        {
            // 清理自定义事件系统
            MonoBehaviour[] allScripts = FindObjectsByType<MonoBehaviour>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var script in allScripts)
            {
                // Only this game scene's scripts are stopped: the platform's persistent managers keep
                // their uploads and retries running. This script is skipped too, so its own
                // coroutines run until PerformSmartCleanup stops them directly.
                if (script != null && script != this && script.gameObject.scene == gameObject.scene) // 保留当前脚本与常驻管理器
                {
                    // Each script in this scene loses its pending Invoke calls and its coroutines.
                    script.CancelInvoke();
                    script.StopAllCoroutines();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrReturnButton] 事件系统清理失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// 清理自定义组件
    /// </summary>
    private void CleanupCustomComponents()
    {
        try
        {
            // 清理物理组件
            Rigidbody[] rigidbodies = FindObjectsByType<Rigidbody>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var rb in rigidbodies)
            {
                if (rb != null)
                {
                    // Velocities are zeroed; the bodies are not put to sleep or made kinematic.
                    rb.linearVelocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
            
            // 清理2D物理组件
            Rigidbody2D[] rigidbodies2D = FindObjectsByType<Rigidbody2D>(FindObjectsInactive.Include, FindObjectsSortMode.None);
            foreach (var rb in rigidbodies2D)
            {
                if (rb != null)
                {
                    rb.linearVelocity = Vector2.zero;
                    rb.angularVelocity = 0f;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrReturnButton] 自定义组件清理失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// 清理静态引用
    /// </summary>
    private void CleanupStaticReferences()
    {
    }
    
    /// <summary>
    /// 强制资源清理
    /// </summary>
    private void ForceResourceCleanup()
    {
        // UnloadUnusedAssets returns an asynchronous operation that is not awaited; PerformExit
        // loads MainScene right after.
        try
        {
            // 强制Unity清理未使用的资源
            Resources.UnloadUnusedAssets();
            
            // 强制垃圾回收
            System.GC.Collect();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrReturnButton] 强制资源清理失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// After PerformExit the countdown is already inactive, so the save below only matters when
    /// this object is destroyed some other way.
    /// </summary>
    void OnDestroy()
    {
        // 安全清理：确保在脚本被销毁时清理所有资源
        try
        {
            // 保存剩余时间
            if (isCountdownActive && remainingSeconds > 0)
            {
                SaveRemainingTime();
            }
            
            // 停止倒计时协程
            if (countdownCoroutine != null)
            {
                StopCoroutine(countdownCoroutine);
                countdownCoroutine = null;
            }
            
            isCountdownActive = false;
            
            // 清理按钮事件监听器
            Button button = GetComponent<Button>();
            if (button != null)
            {
                button.onClick.RemoveListener(OnReturnClick);
            }
            
            // 清理退出确认面板按钮监听器
            if (cancelButton != null)
            {
                cancelButton.onClick.RemoveListener(OnCancelExit);
            }
            if (confirmButton != null)
            {
                confirmButton.onClick.RemoveListener(OnConfirmExit);
            }
            
            // 确保清理状态
            if (!hasPerformedCleanup && enableSmartCleanup)
            {
                // 执行紧急清理
                StopAllCoroutines();
                CancelInvoke();
                hasPerformedCleanup = true;
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[TrReturnButton] OnDestroy时出错: {e.Message}");
        }
    }
    
    /// <summary>
    /// 当应用暂停时保存剩余时间
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Saves only when the app is being paused (true), and only while a countdown runs; the
        // count is not stopped.
        if (pauseStatus && isCountdownActive)
        {
            SaveRemainingTime();
        }
    }
    
    /// <summary>
    /// 当应用退出时保存剩余时间
    /// </summary>
    private void OnApplicationQuit()
    {
        if (isCountdownActive)
        {
            SaveRemainingTime();
        }
    }
    
    /// <summary>
    /// 初始化倒计时功能
    /// </summary>
    private void InitializeCountdown()
    {
        try
        {
            // 检查是否需要跳过倒计时（如绘本场景）
            skipCountdownForScene = PlayerPrefs.GetInt("SkipCountdown", 0) == 1;
            PlayerPrefs.DeleteKey("SkipCountdown"); // 读取后清除标志
            PlayerPrefs.Save();
            
            if (skipCountdownForScene)
            {
                // 隐藏倒计时文本
                if (countdownText != null)
                {
                    countdownText.gameObject.SetActive(false);
                }
                return; // 直接返回，不初始化倒计时
            }
            
            // 通过当前面板名称获取面板键名
            currentPanelKey = GetCurrentPanelKey();
            // Returning here leaves remainingSeconds at 0 with no countdown, and the text is not
            // updated.
            if (string.IsNullOrEmpty(currentPanelKey))
            {
                Debug.LogWarning("[TrReturnButton] 无法获取当前面板键名，倒计时功能未启用");
                return;
            }
            
            // 获取当前面板的剩余时间
            if (TrPanelTrainingManager.Instance != null)
            {
                // The session starts on the panel manager even outside a game scene. The panel
                // manager's EndPanelTraining is called from PauseCountdown while the countdown runs,
                // or from OnCountdownFinished when it runs out.
                remainingSeconds = TrPanelTrainingManager.Instance.GetRemainingSeconds(currentPanelKey);
                
                // 开始记录训练
                TrPanelTrainingManager.Instance.StartPanelTraining(currentPanelKey);
            }
            else
            {
                // 如果管理器不存在，使用默认30分钟
                remainingSeconds = 30 * 60;
                // 30 * 60 = 1800 seconds, shown as 30:00 by UpdateCountdownDisplay.
                Debug.LogWarning("[TrReturnButton] TrPanelTrainingManager不存在，使用默认30分钟");
            }
            
            // 更新显示
            UpdateCountdownDisplay();
            
            // 只有在游戏场景中才启动倒计时，面板内的返回按钮不启动
            if (IsGameScene())
            {
                // 如果计时已完成，不启动倒计时
                if (remainingSeconds > 0)
                {
                    // Outside a game scene the display is updated, but nothing ticks.
                    StartCountdown();
                }
                else
                {
                    // A stored zero, or less, shows the time-up message and never starts the
                    // coroutine.
                    ShowTimeUpMessage();
                }
            }
            
            Debug.Log($"[TrReturnButton] 倒计时初始化完成，面板: {currentPanelKey}，剩余: {remainingSeconds}秒");
        }
        catch (Exception e)
        {
            Debug.LogError($"[TrReturnButton] 倒计时初始化失败: {e.Message}");
        }
    }
    
    /// <summary>
    /// 获取当前面板键名
    /// </summary>
    private string GetCurrentPanelKey()
    {
        // 优先检查 CurrentPanel 键
        string currentPanel = PlayerPrefs.GetString("CurrentPanel", "");
        
        // 如果 CurrentPanel 为空，检查 LastActivePanel
        if (string.IsNullOrEmpty(currentPanel))
        {
            currentPanel = PlayerPrefs.GetString("LastActivePanel", "");
        }
        
        // 如果找到面板名称，转换为键名
        if (!string.IsNullOrEmpty(currentPanel))
        {
            // A non-empty stored name returns PanelKeyMapping's result as is, even if empty,
            // without trying the manager below.
            return PanelKeyMapping.GetPanelKey(currentPanel);
        }
        
        // 如果没有从PlayerPrefs中获取到，尝试从TrPanelTrainingManager获取
        if (TrPanelTrainingManager.Instance != null)
        {
            string panelKey = TrPanelTrainingManager.Instance.GetCurrentTrainingPanelKey();
            if (!string.IsNullOrEmpty(panelKey))
            {
                return panelKey;
            }
        }
        
        return null;
    }
    
    /// <summary>
    /// 保存剩余时间到数据管理器
    /// </summary>
    private void SaveRemainingTime()
    {
        if (TrPanelTrainingManager.Instance != null && !string.IsNullOrEmpty(currentPanelKey))
        {
            TrPanelTrainingManager.Instance.UpdateRemainingSeconds(currentPanelKey, remainingSeconds);
        }
    }
    
    /// <summary>
    /// 开始倒计时
    /// </summary>
    private void StartCountdown()
    {
        // This guard keeps a second coroutine from starting while one already runs.
        if (isCountdownActive || remainingSeconds <= 0) return;
        
        isCountdownActive = true;
        countdownCoroutine = StartCoroutine(CountdownCoroutine());
        Debug.Log($"[TrReturnButton] 倒计时开始，剩余时间: {remainingSeconds / 60}分{remainingSeconds % 60}秒");
    }
    
    /// <summary>
    /// 暂停倒计时
    /// </summary>
    private void PauseCountdown()
    {
        // 如果是跳过计时的场景，直接返回
        if (skipCountdownForScene) return;
        
        // When the countdown is not running, this returns before EndPanelTraining. A countdown that
        // ran out has ended its session in OnCountdownFinished; one started without a countdown is
        // not ended here.
        if (!isCountdownActive) return;
        
        // Cleared before StopCoroutine, so a coroutine that is waiting would also skip its next
        // decrement.
        isCountdownActive = false;
        
        // 保存剩余时间
        if (remainingSeconds > 0)
        {
            // A count of zero is not saved here; OnCountdownFinished has already saved it.
            SaveRemainingTime();
            Debug.Log($"[TrReturnButton] 倒计时已暂停，面板: {currentPanelKey}，剩余: {remainingSeconds / 60}分{remainingSeconds % 60}秒");
        }
        
        // 结束记录训练
        if (TrPanelTrainingManager.Instance != null)
        {
            TrPanelTrainingManager.Instance.EndPanelTraining();
        }
        
        // 停止协程
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }
    }
    
    /// <summary>
    /// 倒计时协程
    /// </summary>
    private System.Collections.IEnumerator CountdownCoroutine()
    {
        while (remainingSeconds > 0 && isCountdownActive)
        {
            // WaitForSeconds uses scaled time, so a Time.timeScale of 0 halts the countdown.
            yield return new WaitForSeconds(1f);
            
            if (isCountdownActive) // 再次检查，可能在等待时被暂停
            {
                remainingSeconds--;
                UpdateCountdownDisplay();
                
                // 每30秒保存一次时间，防止意外丢失
                if (remainingSeconds % 30 == 0)
                {
                    // Example from 61: after one second it is 60 and saved, then saved again at 30
                    // and at 0; OnCountdownFinished then saves 0 once more.
                    SaveRemainingTime();
                }
            }
        }
        
        // 倒计时结束
        if (remainingSeconds <= 0 && isCountdownActive)
        {
            OnCountdownFinished();
        }
        
        // Also covers the case where the loop ended with the countdown already paused.
        isCountdownActive = false;
    }
    
    /// <summary>
    /// 倒计时完成处理
    /// </summary>
    private void OnCountdownFinished()
    {
        // Clamped to 0 and marked inactive before saving, so PauseCountdown later returns early
        // and does not end the session a second time.
        remainingSeconds = 0;
        isCountdownActive = false;
        UpdateCountdownDisplay();
        
        // 保存最终状态
        SaveRemainingTime();
        
        // 结束记录训练：PauseCountdown 在倒计时结束后不再结束它
        if (TrPanelTrainingManager.Instance != null)
        {
            TrPanelTrainingManager.Instance.EndPanelTraining();
        }
        
        // 显示时间到提示
        ShowTimeUpMessage();
        
        Debug.Log("[TrReturnButton] 今日训练时间已用完");
    }
    
    /// <summary>
    /// 显示时间到提示
    /// </summary>
    private void ShowTimeUpMessage()
    {
        if (timeUpMessage != null)
        {
            // Each call starts its own hide timer, which also runs on scaled time.
            timeUpMessage.SetActive(true);
            
            // 3秒后自动隐藏
            StartCoroutine(HideTimeUpMessageAfterDelay());
        }
    }
    
    /// <summary>
    /// 延迟隐藏时间到提示
    /// </summary>
    private System.Collections.IEnumerator HideTimeUpMessageAfterDelay()
    {
        yield return new WaitForSeconds(3f);
        
        if (timeUpMessage != null)
        {
            timeUpMessage.SetActive(false);
        }
    }
    
    /// <summary>
    /// 更新倒计时显示
    /// </summary>
    private void UpdateCountdownDisplay()
    {
        if (countdownText == null) return;
        
        if (remainingSeconds <= 0)
        {
            // Zero or any negative count shows this text instead of a clock.
            countdownText.text = "时间已用完";
            return;
        }
        
        // 计算小时、分钟、秒
        int hours = remainingSeconds / 3600;
        // Example: 3725 s gives 1 h, 2 min, 5 s and shows 01:02:05; 125 s shows 02:05 without
        // hours.
        int minutes = (remainingSeconds % 3600) / 60;
        int seconds = remainingSeconds % 60;
        
        // 格式化显示
        if (hours > 0)
        {
            countdownText.text = $"{hours:00}:{minutes:00}:{seconds:00}";
        }
        else
        {
            countdownText.text = $"{minutes:00}:{seconds:00}";
        }
    }
}
