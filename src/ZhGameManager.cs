/*
 * Drives a loop of three states (start screen, play and rest) and coordinates the UI, ball, timer
 * and audio components around it. One instance persists across scene loads, and component
 * references left empty in the Inspector are filled by searching the scene. Each transition goes
 * through ChangeState, which runs the leaving state's exit step before the entering state's setup,
 * so a timer is stopped before the next one starts. StartGame begins play, the two time-up methods
 * switch between Playing and Rest, and the back key, app pause and focus changes act on the same
 * state.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理器
/// 负责管理游戏状态和各个组件的协调
/// </summary>
public class ZhGameManager : MonoBehaviour
    {
        // 游戏状态枚举
        public enum GameState
        {
            Start,     // 开始界面状态
            Playing,   // 游戏中状态
            Rest       // 休息状态
        }
        
        // 当前游戏状态
        [Header("游戏状态")]
        public GameState currentState = GameState.Start;
        
        // 单例模式
        public static ZhGameManager Instance { get; private set; }
        
        // 游戏时间设置
        [Header("游戏设置")]
        public float gameTime = 60f; // 游戏时间（秒）
        /// <summary>
        /// Like gameTime, read only when a state is entered, so an edit takes effect at the next
        /// Playing or Rest period.
        /// </summary>
        public float restTime = 30f; // 休息时间（秒）
        
        // 组件引用
        [Header("组件引用")]
        public ZhUIController uiController;
        /// <summary>
        /// Searched for by type in Awake if empty; each state method null-checks these, so a
        /// missing component only skips its own part of a state.
        /// </summary>
        public ZhBallMovement ballMovement;
        public ZhTimerSystem timerSystem;
        public ZhAudioManager audioManager;
        
        // Android返回键处理
        [Header("Android设置")]
        public bool enableBackKeySupport = true; // 启用返回键支持
        /// <summary>
        /// When false, the first back press on the start screen quits.
        /// </summary>
        public bool exitOnDoubleBackPress = true; // 双击返回退出
        public float doubleBackPressTime = 2f; // 双击返回时间间隔
        
        /// <summary>
        /// Time.time of the last back press that showed the exit hint, compared against
        /// doubleBackPressTime.
        /// </summary>
        private float lastBackPressTime = 0f;
        /// <summary>
        /// Set after the first ChangeState in Start; the pause and focus handlers ignore events
        /// until then.
        /// </summary>
        private bool isInitialized = false; // 初始化标志

    /// <summary>
    /// Unity生命周期方法：在组件激活时调用
    /// </summary>
    void Awake()
    {
        // 单例模式设置
        if (Instance == null)
        {
            // The first instance survives scene loads; any later one, such as a copy in a reloaded
            // scene, is destroyed before it looks up components.
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 初始化组件引用
        InitializeComponents();
    }
    
    /// <summary>
    /// Unity生命周期方法：在游戏开始时调用一次
    /// </summary>
    void Start()
    {
        // 安全初始化，避免Android上的问题
        if (!isInitialized)
        {
            // currentState starts as Start, so this runs the empty ExitStartState and then shows
            // the start panel and stops the ball.
            ChangeState(GameState.Start);
            isInitialized = true;
        }
    }
    
    /// <summary>
    /// Unity生命周期方法：每帧调用一次
    /// </summary>
    void Update()
    {
        // Android返回键处理
        HandleAndroidBackKey();
    }
    
    /// <summary>
    /// 初始化组件引用（带详细调试信息）
    /// </summary>
    void InitializeComponents()
    {
        Debug.Log("[ZhGameManager] 开始初始化组件引用...");
        
        // 自动查找组件
        if (uiController == null)
        {
            // FindObjectOfType returns null when no active object of that type exists, which the
            // log line reports as a failure.
            uiController = FindObjectOfType<ZhUIController>();
            Debug.Log("[ZhGameManager] UI控制器查找结果: " + (uiController != null ? "成功" : "失败"));
        }
        
        if (ballMovement == null)
        {
            ballMovement = FindObjectOfType<ZhBallMovement>();
            Debug.Log("[ZhGameManager] 小球移动组件查找结果: " + (ballMovement != null ? "成功" : "失败"));
        }
        
        if (timerSystem == null)
        {
            timerSystem = FindObjectOfType<ZhTimerSystem>();
            Debug.Log("[ZhGameManager] 计时器系统查找结果: " + (timerSystem != null ? "成功" : "失败"));
        }
        
        if (audioManager == null)
        {
            audioManager = FindObjectOfType<ZhAudioManager>();
            Debug.Log("[ZhGameManager] 音频管理器查找结果: " + (audioManager != null ? "成功" : "失败"));
        }
        
        Debug.Log("[ZhGameManager] 组件初始化完成");
    }
    
    /// <summary>
    /// Android返回键处理
    /// </summary>
    void HandleAndroidBackKey()
    {
        if (!enableBackKeySupport) return;
        
        // 检测返回键按下
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackKeyPressed();
        }
    }
    
    /// <summary>
    /// 处理返回键按下事件
    /// </summary>
    void HandleBackKeyPressed()
    {
        // Only the start screen leads to quitting; in play or rest the back key returns to the
        // start screen, whose exit step stops the timer.
        switch (currentState)
        {
            case GameState.Start:
                // 在开始界面按返回键，显示退出提示或直接退出
                HandleExitApplication();
                break;
                
            case GameState.Playing:
                // 在游戏中按返回键，返回开始界面
                ReturnToStart();
                break;
                
            case GameState.Rest:
                // 在休息中按返回键，直接返回开始界面
                ReturnToStart();
                break;
        }
    }
    
    /// <summary>
    /// 处理退出应用程序
    /// </summary>
    void HandleExitApplication()
    {
        if (exitOnDoubleBackPress)
        {
            float currentTime = Time.time;
            // With the 2-second default, a press at 10.0 stores 10.0 and logs the hint; a press at
            // 11.2 gives 1.2 < 2 and quits; a press at 12.5 gives 2.5 and counts as a new first
            // press.
            if (currentTime - lastBackPressTime < doubleBackPressTime)
            {
                // 双击返回键退出应用
                ExitApplication();
            }
            else
            {
                // 第一次按返回键，显示提示
                lastBackPressTime = currentTime;
                ShowExitHint();
            }
        }
        else
        {
            // 直接退出
            ExitApplication();
        }
    }
    
    /// <summary>
    /// 显示退出提示（简化处理）
    /// </summary>
    void ShowExitHint()
    {
        Debug.Log("再次按返回键退出应用");
    }
    
    /// <summary>
    /// 退出应用程序
    /// </summary>
    void ExitApplication()
    {
        // 清理资源
        CleanupResources();
        
        // 退出应用
        Application.Quit();
    }
    
    /// <summary>
    /// 切换游戏状态（带详细调试信息）
    /// </summary>
    public void ChangeState(GameState newState)
    {
        // A transition to the current state is not skipped: calling with Playing while already
        // Playing stops the timer and starts a fresh full-length one.
        Debug.Log($"[ZhGameManager] 状态切换: {currentState} -> {newState}");
        
        // 退出当前状态
        ExitState(currentState);
        
        // 切换到新状态
        GameState oldState = currentState;
        // Updated between exit and entry, so any code reading currentState during entry sees the
        // new state.
        currentState = newState;
        
        // 进入新状态
        EnterState(newState);
        
        Debug.Log($"[ZhGameManager] 状态切换完成: {oldState} -> {currentState}");
    }
    
    /// <summary>
    /// 进入状态
    /// </summary>
    void EnterState(GameState state)
    {
        switch (state)
        {
            case GameState.Start:
                EnterStartState();
                break;
            case GameState.Playing:
                EnterPlayingState();
                break;
            case GameState.Rest:
                EnterRestState();
                break;
        }
    }
    
    /// <summary>
    /// 退出状态
    /// </summary>
    void ExitState(GameState state)
    {
        switch (state)
        {
            case GameState.Start:
                ExitStartState();
                break;
            case GameState.Playing:
                ExitPlayingState();
                break;
            case GameState.Rest:
                ExitRestState();
                break;
        }
    }
    
    /// <summary>
    /// 进入开始状态
    /// </summary>
    void EnterStartState()
    {
        if (uiController != null)
        {
            uiController.ShowStartPanel();
        }
        
        if (ballMovement != null)
        {
            // Stops without resetting the ball, so its position and leg are kept; StartMovement
            // later rebuilds the leg from them.
            ballMovement.StopMovement();
        }
    }
    
    /// <summary>
    /// 进入游戏状态（带详细调试信息）
    /// </summary>
    void EnterPlayingState()
    {
        Debug.Log("[ZhGameManager] 正在进入游戏状态...");
        
        if (uiController != null)
        {
            Debug.Log("[ZhGameManager] 正在显示游戏面板...");
            uiController.ShowGamePanel();
        }
        else
        {
            Debug.LogError("[ZhGameManager] 错误：无法显示游戏面板，UI控制器为空！");
        }
        
        if (ballMovement != null)
        {
            Debug.Log("[ZhGameManager] 正在启动小球移动...");
            ballMovement.StartMovement();
        }
        else
        {
            Debug.LogWarning("[ZhGameManager] 警告：小球移动组件为空，跳过小球启动");
        }
        
        if (timerSystem != null)
        {
            Debug.Log($"[ZhGameManager] 正在启动游戏计时器，时长: {gameTime}秒");
            // Each entry into Playing starts a full gameTime countdown; time left from an earlier
            // play period is not carried over.
            timerSystem.StartGameTimer(gameTime);
        }
        else
        {
            Debug.LogWarning("[ZhGameManager] 警告：计时器系统为空，跳过计时启动");
        }
        
        Debug.Log("[ZhGameManager] 游戏状态进入完成");
    }
    
    /// <summary>
    /// 进入休息状态
    /// </summary>
    void EnterRestState()
    {
        if (uiController != null)
        {
            uiController.ShowRestPanel();
        }
        
        if (ballMovement != null)
        {
            ballMovement.StopMovement();
        }
        
        if (timerSystem != null)
        {
            timerSystem.StartRestTimer(restTime);
        }
    }
    
    /// <summary>
    /// 退出开始状态
    /// </summary>
    void ExitStartState()
    {
    }
    
    /// <summary>
    /// 退出游戏状态
    /// </summary>
    void ExitPlayingState()
    {
        if (timerSystem != null)
        {
            // Runs before EnterState, so the countdown of the period being left cannot keep
            // running into the next one.
            timerSystem.StopTimer();
        }
    }
    
    /// <summary>
    /// 退出休息状态
    /// </summary>
    void ExitRestState()
    {
        if (timerSystem != null)
        {
            timerSystem.StopTimer();
        }
    }
    
    /// <summary>
    /// 开始游戏（带详细调试信息）
    /// </summary>
    public void StartGame()
    {
        Debug.Log("[ZhGameManager] StartGame方法被调用");
        Debug.Log($"[ZhGameManager] 当前状态: {currentState}");
        
        // 播放背景音乐
        if (audioManager != null)
        {
            Debug.Log("[ZhGameManager] 正在尝试播放背景音乐...");
            // Logs the audio state before the play request, to help diagnose a silent start on a
            // device.
            audioManager.CheckAudioStatus(); // 检查音频状态
            // Music is requested before the state change; Rest to Playing transitions through
            // OnRestTimeUp do not request it again, and nothing in Rest stops the looping clip.
            audioManager.PlayBackgroundMusic();
            Debug.Log("[ZhGameManager] 背景音乐播放请求已发送");
        }
        else
        {
            Debug.LogError("[ZhGameManager] 错误：音频管理器为空，无法播放背景音乐");
        }
        
        // 验证组件引用
        if (uiController == null)
        {
            Debug.LogError("[ZhGameManager] 错误：UI控制器为空，尝试重新查找...");
            // InitializeComponents only searches fields that are still null, so references already
            // assigned are kept.
            InitializeComponents(); // 重新初始化组件
        }
        
        if (ballMovement == null)
        {
            Debug.LogError("[ZhGameManager] 错误：小球移动组件为空");
        }
        
        if (timerSystem == null)
        {
            Debug.LogError("[ZhGameManager] 错误：计时器系统为空");
        }
        
        Debug.Log("[ZhGameManager] 准备切换到游戏状态...");
        ChangeState(GameState.Playing);
    }
    
    /// <summary>
    /// 游戏时间到
    /// </summary>
    public void OnGameTimeUp()
    {
        // Ends a play period: the timer stops, the ball stops and the rest countdown starts.
        ChangeState(GameState.Rest);
    }
    
    /// <summary>
    /// 休息时间到
    /// </summary>
    public void OnRestTimeUp()
    {
        // Starts the next play period, so play and rest alternate until ReturnToStart runs.
        ChangeState(GameState.Playing);
    }
    
    /// <summary>
    /// 返回开始界面
    /// </summary>
    public void ReturnToStart()
    {
        ChangeState(GameState.Start);
    }
    
    /// <summary>
    /// 清理资源
    /// </summary>
    public void CleanupResources()
    {
        // 停止计时器
        if (timerSystem != null)
        {
            // Also run by ExitApplication before Application.Quit and by OnDestroy.
            timerSystem.StopTimer();
        }
        
        // 停止小球移动
        if (ballMovement != null)
        {
            ballMovement.StopMovement();
        }
        
        // 停止音频
        if (audioManager != null)
        {
            audioManager.StopAllAudio();
        }
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        CleanupResources();
        
        // 清理静态实例
        if (Instance == this)
        {
            // Only the registered instance clears Instance, so destroying a duplicate leaves the
            // singleton in place.
            Instance = null;
        }
    }
    
    /// <summary>
    /// 应用暂停时处理游戏状态
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!isInitialized)
        {
            return;
        }
        
        if (pauseStatus)
        {
            // 应用进入后台
            if (currentState == GameState.Playing && timerSystem != null)
            {
                // The timer is paused only during play; the ball is paused in every state, which
                // changes nothing in Start or Rest because it was already stopped there.
                timerSystem.PauseTimer();
            }
            if (ballMovement != null)
            {
                ballMovement.PauseMovement();
            }
        }
        else
        {
            // 应用返回前台
            if (currentState == GameState.Playing)
            {
                // Both resume only in Playing; in Start and Rest the ball stays stopped as those
                // states left it.
                if (timerSystem != null)
                {
                    timerSystem.ResumeTimer();
                }
                if (ballMovement != null)
                {
                    // ResumeMovement keeps the current leg and only restarts the ball's step
                    // timer.
                    ballMovement.ResumeMovement();
                }
            }
        }
    }
    
    /// <summary>
    /// 焦点变化时处理游戏状态
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!isInitialized)
        {
            return;
        }
        
        // Focus loss goes through the same path as going to the background, so losing focus also
        // pauses the timer and the ball, and regaining it resumes them in Playing.
        OnApplicationPause(!hasFocus);
    }
}
