/*
 * Runs a three-state loop of a start screen, a timed play phase and a timed rest phase, and tells
 * the UI, ball, timer and audio components what to do at each switch. Awake keeps a single static
 * instance and gathers component references. Two frames after Start, a coroutine looks the
 * references up again and shows the start state. After that, the timer's completion event
 * alternates between Playing and Rest, while StartGame and ResetGame move in and out of Start from
 * outside. Every switch goes through ChangeState, which runs the exit step, stores the new state,
 * runs the enter step and then raises OnStateChanged.
 */
using UnityEngine;

/// <summary>
/// 游戏总管理器 - 管理游戏状态和组件切换
/// </summary>
public class IxroDorManager : MonoBehaviour
{
    /// <summary>
    /// Any of these left empty in the Inspector is filled by a scene search in
    /// InitializeComponents; StartGame treats the audio manager as the only optional one.
    /// </summary>
    [Header("组件引用")]
    [SerializeField] private JiUIController uiController;
    [SerializeField] private JiBallMovement ballMovement;
    [SerializeField] private JiTimerSystem timerSystem;
    [SerializeField] private JiAudioManager audioManager;

    /// <summary>
    /// Durations in seconds, handed to the timer each time Playing or Rest is entered, so by
    /// default each round is 60 s of play followed by 30 s of rest.
    /// </summary>
    [Header("游戏设置")]
    [SerializeField] private float gameTime = 60f;
    [SerializeField] private float restTime = 30f;

    /// <summary>
    /// Set by the first instance to wake and cleared in OnDestroy; other scripts reach the manager
    /// through it.
    /// </summary>
    public static IxroDorManager Instance { get; private set; }

    public enum GameState
    {
        Start,
        Playing,
        Rest
    }

    /// <summary>
    /// Starts at the enum default, Start, so ChangeState cannot be used for the first entry into
    /// the start state.
    /// </summary>
    private GameState currentState;

    /// <summary>
    /// 游戏状态改变事件
    /// </summary>
    public static event System.Action<GameState> OnStateChanged;

    /// <summary>
    /// A second copy destroys its own GameObject and returns before InitializeComponents, so it
    /// never looks up components or subscribes to the timer.
    /// </summary>
    private void Awake()
    {
        // 单例设置
        if (Instance == null)
        {
            Instance = this;
            Debug.Log("✅ IxroDorManager 单例实例已创建");
        }
        else
        {
            Debug.LogWarning("⚠️ 检测到重复的 IxroDorManager 实例，销毁当前实例");
            Destroy(gameObject);
            return;
        }

        // 初始化组件引用
        InitializeComponents();
    }

    /// <summary>
    /// Frame-rate settings are applied first; the state setup waits in a coroutine so other objects
    /// can finish their own startup.
    /// </summary>
    private void Start()
    {
        // 🚀 移动端性能优化
        OptimizeForMobile();
        
        // 💡 使用简单延迟启动，确保所有组件准备就绪
        StartCoroutine(SimpleInitialization());
    }

    /// <summary>
    /// 简单初始化（使用固定帧延迟）
    /// </summary>
    private System.Collections.IEnumerator SimpleInitialization()
    {
        // 等待2帧确保所有组件初始化完成
        yield return null; // 等待1帧
        // Two frames give other components' Awake and Start calls time to run before the
        // references are searched again.
        yield return null; // 等待2帧
        
        // 强制刷新所有组件引用
        ForceRefreshComponents();
        
        // 初始化为开始状态
        if (currentState == GameState.Start)
        {
            // ChangeState(Start) would return at once because the state already is Start, so the
            // enter step and the event are run directly here.
            EnterNewState();
            OnStateChanged?.Invoke(currentState);
        }
        else
        {
            // Reached only when the state was changed during the two waited frames; this exits
            // that state and returns to Start.
            ChangeState(GameState.Start);
        }
        
        Debug.Log("游戏初始化完成，进入开始状态");
    }

    /// <summary>
    /// 移动端性能优化设置
    /// </summary>
    private void OptimizeForMobile()
    {
        // vSyncCount is set to 0 because Unity ignores targetFrameRate while vertical sync is on;
        // other platforms get a 60 frame cap.
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // 设置目标帧率为30FPS以节省电池
            Application.targetFrameRate = 30;
            
            // 禁用垂直同步
            QualitySettings.vSyncCount = 0;
            
            // 降低画质设置
            QualitySettings.SetQualityLevel(2, true); // 使用中等质量
        }
        else
        {
            // PC/Editor模式下使用更高帧率
            Application.targetFrameRate = 60;
        }
    }

    /// <summary>
    /// 🧹 清理资源，防止重复实例和事件订阅问题
    /// </summary>
    private void OnDestroy()
    {
        // Instance is cleared only when this object owns it, so destroying a rejected duplicate
        // leaves the live manager registered.
        Debug.Log("🧹 IxroDorManager 正在销毁，清理资源...");
        
        // 清理单例引用
        if (Instance == this)
        {
            Instance = null;
            Debug.Log("✅ 单例引用已清理");
        }
        
        // 取消计时器事件订阅
        if (timerSystem != null)
        {
            // Removing a handler that was never added has no effect, so this also runs without
            // harm for a duplicate that returned early from Awake.
            timerSystem.OnTimerComplete -= OnTimerComplete;
            Debug.Log("✅ 计时器事件订阅已取消");
        }
        
        // 清理静态事件
        if (Instance == null) OnStateChanged = null;
        Debug.Log("✅ 静态事件已清理");
    }

    /// <summary>
    /// 初始化组件引用
    /// </summary>
    private void InitializeComponents()
    {
        Debug.Log("开始初始化组件引用...");
        
        // Each reference is searched for only when empty, so Inspector assignments win;
        // FindObjectOfType returns an active match or null.
        if (uiController == null)
        {
            uiController = FindObjectOfType<JiUIController>();
            Debug.Log(uiController != null ? "找到 JiUIController" : "未找到 JiUIController");
        }
        else
        {
            Debug.Log("JiUIController 已手动分配");
        }

        if (ballMovement == null)
        {
            ballMovement = FindObjectOfType<JiBallMovement>();
            Debug.Log(ballMovement != null ? "找到 JiBallMovement" : "未找到 JiBallMovement");
        }
        else
        {
            Debug.Log("JiBallMovement 已手动分配");
        }

        if (timerSystem == null)
        {
            timerSystem = FindObjectOfType<JiTimerSystem>();
            Debug.Log(timerSystem != null ? "找到 JiTimerSystem" : "未找到 JiTimerSystem");
        }
        else
        {
            Debug.Log("JiTimerSystem 已手动分配");
        }

        if (audioManager == null)
        {
            audioManager = FindObjectOfType<JiAudioManager>();
            Debug.Log(audioManager != null ? "找到 JiAudioManager" : "未找到 JiAudioManager");
        }
        else
        {
            Debug.Log("JiAudioManager 已手动分配");
        }

        // 订阅计时器事件
        if (timerSystem != null)
        {
            // This adds the handler on every call; ForceRefreshComponents removes it first so it
            // is never attached twice.
            timerSystem.OnTimerComplete += OnTimerComplete;
            Debug.Log("已订阅计时器完成事件");
        }
        else
        {
            Debug.LogWarning("JiTimerSystem 为 null，无法订阅计时器完成事件");
        }
        
        Debug.Log("组件引用初始化完成");
    }

    /// <summary>
    /// 强制刷新组件引用（用于异步加载时确保组件存在）
    /// </summary>
    private void ForceRefreshComponents()
    {
        Debug.Log("强制刷新组件引用...");
        
        // 取消旧的计时器事件订阅，避免重复订阅
        if (timerSystem != null)
        {
            // Unsubscribing first keeps the handler count at one, because InitializeComponents
            // subscribes again below.
            timerSystem.OnTimerComplete -= OnTimerComplete;
        }
        
        // 清除可能的无效引用
        if (uiController == null) uiController = null;
        if (ballMovement == null) ballMovement = null;
        if (timerSystem == null) timerSystem = null;
        if (audioManager == null) audioManager = null;
        
        // 重新查找所有组件
        InitializeComponents();
        
        // 添加详细的组件验证
        bool allComponentsValid = true;
        
        // Only the UI, ball and timer count as required; a missing audio manager only raises a
        // warning.
        if (uiController == null)
        {
            Debug.LogError("❌ 无法找到 JiUIController 组件！请检查场景中是否存在该组件。");
            allComponentsValid = false;
        }
        else
        {
            Debug.Log("✅ JiUIController 组件已找到");
        }
        
        if (ballMovement == null)
        {
            Debug.LogError("❌ 无法找到 JiBallMovement 组件！请检查场景中是否存在该组件。");
            allComponentsValid = false;
        }
        else
        {
            Debug.Log("✅ JiBallMovement 组件已找到");
        }
        
        if (timerSystem == null)
        {
            Debug.LogError("❌ 无法找到 JiTimerSystem 组件！请检查场景中是否存在该组件。");
            allComponentsValid = false;
        }
        else
        {
            Debug.Log("✅ JiTimerSystem 组件已找到");
        }
        
        if (audioManager == null)
        {
            Debug.LogWarning("⚠️ 未找到 JiAudioManager 组件（音频功能将不可用）");
        }
        else
        {
            Debug.Log("✅ JiAudioManager 组件已找到");
        }
        
        if (allComponentsValid)
        {
            Debug.Log("🎉 所有必要组件都已成功找到！");
        }
        else
        {
            Debug.LogError("💥 部分组件未找到，游戏可能无法正常运行！");
        }
    }

    /// <summary>
    /// 切换游戏状态
    /// </summary>
    public void ChangeState(GameState newState)
    {
        // Asking for the current state is ignored: no exit or enter step runs and no event fires.
        if (currentState == newState) return;

        // 退出当前状态
        ExitCurrentState();

        // 更新状态
        GameState oldState = currentState;
        // Exit ran while currentState still held the old value and enter runs after it holds the
        // new one, so each step reads its own case.
        currentState = newState;

        // 进入新状态
        EnterNewState();

        // 触发状态改变事件
        OnStateChanged?.Invoke(currentState);

        Debug.Log($"游戏状态从 {oldState} 切换到 {currentState}");
    }

    /// <summary>
    /// 退出当前状态
    /// </summary>
    private void ExitCurrentState()
    {
        // The ball is stopped only when leaving Playing; the timer is stopped for every state so
        // the next enter step starts a fresh countdown.
        switch (currentState)
        {
            case GameState.Playing:
                // 停止游戏相关逻辑
                if (ballMovement != null)
                {
                    ballMovement.StopMovement();
                }
                break;

            case GameState.Start:
                // 退出开始页面
                break;

            case GameState.Rest:
                // 退出休息页面
                break;
        }

        // 停止计时器
        if (timerSystem != null)
        {
            timerSystem.StopTimer();
        }
    }

    /// <summary>
    /// 进入新状态
    /// </summary>
    private void EnterNewState()
    {
        // Each component call is behind a null check, so a missing component skips its part and
        // the switch still completes.
        switch (currentState)
        {
            case GameState.Start:
                // 显示开始页面
                if (uiController != null)
                {
                    uiController.ShowStartPanel();
                }
                break;

            case GameState.Playing:
                // 开始游戏
                if (uiController != null)
                {
                    uiController.ShowGamePanel();
                }
                if (ballMovement != null)
                {
                    ballMovement.StartMovement();
                }
                // 播放背景音乐
                if (audioManager != null)
                {
                    audioManager.PlayBackgroundMusic();
                }
                // 开始游戏计时器
                if (timerSystem != null)
                {
                    // After gameTime seconds the timer fires OnTimerComplete(true), which moves
                    // the game to Rest.
                    timerSystem.StartGameTimer(gameTime);
                }
                break;

            case GameState.Rest:
                // 显示休息页面
                if (uiController != null)
                {
                    uiController.ShowRestPanel();
                }
                // 暂停背景音乐
                if (audioManager != null)
                {
                    audioManager.PauseBackgroundMusic();
                }
                // 开始休息计时器
                if (timerSystem != null)
                {
                    // After restTime seconds the timer fires OnTimerComplete(false), which returns
                    // to Playing, so play and rest keep alternating until something moves the game
                    // to Start.
                    timerSystem.StartRestTimer(restTime);
                }
                break;
        }
    }

    /// <summary>
    /// 开始游戏（从开始页面调用）
    /// </summary>
    public void StartGame()
    {
        Debug.Log("🎮 StartGame() 方法被调用");
        Debug.Log($"📊 当前游戏状态：{currentState}");
        
        // When called in Playing or Rest this only resets to Start and returns, so a second call
        // is needed to begin play.
        if (currentState != GameState.Start)
        {
            Debug.LogWarning($"⚠️ 当前状态为 {currentState}，重置到开始状态");
            ChangeState(GameState.Start);
            return;
        }
        
        // 检查所有组件是否可用
        Debug.Log("🔄 强制刷新组件引用...");
        // References are searched again so a call made after the scene is re-entered still finds
        // the components.
        ForceRefreshComponents();
        
        // 检查组件状态
        if (uiController == null || ballMovement == null || timerSystem == null)
        {
            // Play is refused when any of the three required components is missing, and the state
            // stays at Start.
            Debug.LogError("💥 关键组件缺失，无法开始游戏！");
            Debug.LogError("📋 请确保场景中存在以下组件：");
            if (uiController == null) Debug.LogError("❌ JiUIController");
            if (ballMovement == null) Debug.LogError("❌ JiBallMovement");
            if (timerSystem == null) Debug.LogError("❌ JiTimerSystem");
            return;
        }
        
        Debug.Log("✅ 所有必要组件检查通过，开始切换到游戏状态");
        ChangeState(GameState.Playing);
    }

    /// <summary>
    /// 计时器完成事件处理
    /// </summary>
    private void OnTimerComplete(bool isGameTimer)
    {
        // The flag says which countdown ended: true for the game timer, false for rest.
        if (isGameTimer)
        {
            // 游戏时间结束，进入休息
            ChangeState(GameState.Rest);
        }
        else
        {
            // 休息时间结束，回到游戏
            ChangeState(GameState.Playing);
        }
    }

    /// <summary>
    /// 获取当前游戏状态
    /// </summary>
    public GameState GetCurrentState()
    {
        return currentState;
    }

    /// <summary>
    /// 重置游戏
    /// </summary>
    public void ResetGame()
    {
        // Moving to Start runs the exit step, which stops the ball if playing and always stops the
        // timer, then shows the start panel.
        ChangeState(GameState.Start);
    }

    /// <summary>
    /// 应用暂停/恢复
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pause and resume act only in Playing; the paused timer keeps its remaining time, so
        // ResumeTimer continues from it.
        if (pauseStatus)
        {
            // 应用暂停
            if (currentState == GameState.Playing)
            {
                if (timerSystem != null) timerSystem.PauseTimer();
                if (ballMovement != null) ballMovement.PauseMovement();
                if (audioManager != null) audioManager.PauseBackgroundMusic();
            }
        }
        else
        {
            // 应用恢复
            if (currentState == GameState.Playing)
            {
                if (timerSystem != null) timerSystem.ResumeTimer();
                if (ballMovement != null) ballMovement.ResumeMovement();
                if (audioManager != null) audioManager.ResumeBackgroundMusic();
            }
        }
    }

    /// <summary>
    /// 应用焦点变化
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        // Focus changes pause and resume only the timer and ball, not the music; a pause that also
        // loses focus reaches the same pause calls twice.
        if (!hasFocus)
        {
            // 失去焦点
            if (currentState == GameState.Playing)
            {
                if (timerSystem != null) timerSystem.PauseTimer();
                if (ballMovement != null) ballMovement.PauseMovement();
            }
        }
        else
        {
            // 获得焦点
            if (currentState == GameState.Playing)
            {
                if (timerSystem != null) timerSystem.ResumeTimer();
                if (ballMovement != null) ballMovement.ResumeMovement();
            }
        }
    }
}
