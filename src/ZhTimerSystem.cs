using System.Collections;
using UnityEngine;

/// <summary>
/// 计时器系统 - 负责游戏和休息时间的计时管理
/// </summary>
public class ZhTimerSystem : MonoBehaviour
{
    // 计时器状态
    private bool isTimerRunning = false;
    private bool isPaused = false;
    /// <summary>
    /// Remaining seconds, kept in the range 0 to totalTime while the countdown runs.
    /// </summary>
    private float currentTime = 0f;
    private float totalTime = 0f;
    
    // 性能优化参数
    private const float UPDATE_INTERVAL = 0.2f;        // UI更新频率（每0.2秒更新一次显示）
    /// <summary>
    /// Each loop step subtracts the real time elapsed since the previous step, so the
    /// countdown follows real time and this value only sets how often the loop runs.
    /// </summary>
    private const float TIMER_PRECISION = 0.1f;        // 计时精度（每0.1秒循环一次）
    
    // 事件回调 - 用于通知外部系统计时状态变化
    public System.Action<float> OnTimerUpdate;           // 计时更新时触发，参数为剩余时间
    public System.Action OnGameTimerFinished;            // 游戏计时结束时触发
    public System.Action OnRestTimerFinished;            // 休息计时结束时触发
    
    // 内部状态管理
    private Coroutine timerCoroutine;                    // 当前运行的计时协程
    /// <summary>
    /// Compared with Time.time, so UI refreshes and the countdown both follow real time.
    /// </summary>
    private float lastUpdateTime = 0f;                   // 上次更新显示的时间
    private bool isGameTimer = true;                     // 是否为游戏计时器（true=游戏，false=休息）
    /// <summary>
    /// Awake can call InitializeTimer again, and this flag keeps the WaitForSeconds from being
    /// cached twice.
    /// </summary>
    private bool isInitialized = false;                  // 是否已初始化，防止重复初始化
    
    // 对象池化 - 避免每帧创建新对象造成GC压力
    private WaitForSeconds waitForTimerPrecision;        // 缓存等待对象供协程使用
    
    /// <summary>
    /// Unity生命周期方法 - 组件首次创建时调用
    /// 负责计时器系统的初始化工作
    /// </summary>
    private void Awake()
    {
        InitializeTimer();
    }
    
    /// <summary>
    /// 初始化计时器系统
    /// 设置初始状态和缓存必要的对象
    /// </summary>
    private void InitializeTimer()
    {
        if (!isInitialized)
        {
            // 重置所有状态变量
            isTimerRunning = false;
            isPaused = false;
            lastUpdateTime = 0f;
            
            // 缓存等待对象，避免在协程中重复创建
            waitForTimerPrecision = new WaitForSeconds(TIMER_PRECISION);
            
            isInitialized = true;
        }
    }

    #region 计时器控制方法

    /// <summary>
    /// 启动游戏计时器
    /// 用于精确计时游戏进行的时间
    /// </summary>
    /// <param name="gameTime">游戏时长（秒）</param>
    public void StartGameTimer(float gameTime)
    {
        StartTimer(gameTime, true);
    }
    
    /// <summary>
    /// 启动休息计时器
    /// 用于计时玩家休息的时间
    /// </summary>
    /// <param name="restTime">休息时长（秒）</param>
    public void StartRestTimer(float restTime)
    {
        StartTimer(restTime, false);
    }
    
    /// <summary>
    /// 内部方法：启动计时器
    /// 统一处理游戏计时器和休息计时器的启动逻辑
    /// </summary>
    /// <param name="duration">计时时长（秒）</param>
    /// <param name="isGame">是否为游戏计时器（true=游戏计时器，false=休息计时器）</param>
    private void StartTimer(float duration, bool isGame)
    {
        // 安全停止当前计时器（防止重复启动导致冲突）
        StopTimer();
        
        // 设置计时参数
        totalTime = duration;           // 总时长
        // currentTime counts down from totalTime; GetProgress and GetRemainingTimeRatio both
        // divide by totalTime, so a zero duration makes them return 0.
        currentTime = duration;         // 当前剩余时间
        isGameTimer = isGame;          // 计时器类型
        isTimerRunning = true;         // 启动计时
        isPaused = false;              // 取消暂停状态
        
        // 启动新的计时协程
        timerCoroutine = StartCoroutine(TimerCoroutine());
        
        // 立即更新UI显示初始时间
        UpdateUI();
    }
    
    /// <summary>
    /// 停止计时器
    /// 安全地停止当前运行的计时器协程
    /// </summary>
    public void StopTimer()
    {
        // 停止当前运行的协程
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
        
        // 重置状态
        isTimerRunning = false;
        isPaused = false;
    }
    
    /// <summary>
    /// 暂停计时器
    /// 暂停当前计时，可通过ResumeTimer恢复
    /// </summary>
    public void PauseTimer()
    {
        if (isTimerRunning && !isPaused)
        {
            isPaused = true;
        }
    }
    
    /// <summary>
    /// 恢复计时器
    /// 从暂停状态恢复计时
    /// </summary>
    public void ResumeTimer()
    {
        if (isTimerRunning && isPaused)
        {
            isPaused = false;
        }
    }

    #endregion

    #region 核心计时逻辑

    /// <summary>
    /// 核心计时协程 - 负责实际的时间倒计时
    /// 使用协程而不是Update()避免每帧检查，提高性能
    /// </summary>
    /// <returns>协程迭代器</returns>
    private IEnumerator TimerCoroutine()
    {
        // 优化：减少空检查，因为在StartTimer时已确保waitForTimerPrecision不为空
        float lastStepTime = Time.time;
        while (currentTime > 0f && isTimerRunning)
        {
            float now = Time.time;
            // 如果没有暂停，执行计时逻辑
            if (!isPaused)
            {
                // 减少剩余时间
                currentTime -= now - lastStepTime;
                
                // 确保时间不会变成负数
                if (currentTime < 0f)
                {
                    // Clamped so the last step shows 0 rather than a small negative value left by
                    // the final step.
                    currentTime = 0f;
                }

                // UI更新优化：只在指定间隔更新UI，避免每帧都更新
                if (Time.time - lastUpdateTime >= UPDATE_INTERVAL)
                {
                    UpdateUI();
                    lastUpdateTime = Time.time;
                }
            }

            lastStepTime = now;
            // 优化：使用缓存的WaitForSeconds对象，避免在循环中重复创建
            yield return waitForTimerPrecision;
        }

        // 计时完成处理
        OnTimerFinished();
    }

    /// <summary>
    /// 计时完成处理
    /// 当计时器倒计时结束时调用，触发相应的游戏逻辑
    /// </summary>
    private void OnTimerFinished()
    {
        // 停止计时状态
        isTimerRunning = false;
        
        // 确保最终显示为0秒
        currentTime = 0f;
        UpdateUI();

        // Only the timer type chosen when it was started decides which finish event and which
        // manager callback fire.
        if (isGameTimer)
        {
            // 游戏计时结束，触发游戏结束事件
            OnGameTimerFinished?.Invoke();
            
            // 通知游戏管理器游戏时间结束
            if (ZhGameManager.Instance != null)
            {
                ZhGameManager.Instance.OnGameTimeUp();
            }
        }
        else
        {
            // 休息计时结束，触发休息结束事件
            OnRestTimerFinished?.Invoke();
            
            // 通知游戏管理器休息时间结束，开始新一轮游戏
            if (ZhGameManager.Instance != null)
            {
                ZhGameManager.Instance.OnRestTimeUp();
            }
        }
    }

    #endregion

    #region UI更新逻辑

    /// <summary>
    /// UI更新方法
    /// 通知UI控制器更新显示，并触发相关事件
    /// </summary>
    private void UpdateUI()
    {
        // 触发计时更新事件
        OnTimerUpdate?.Invoke(currentTime);

        // 更新UI控制器显示
        var gameManager = ZhGameManager.Instance;
        if (gameManager?.uiController != null)
        {
            if (isGameTimer)
            {
                // 更新游戏计时器显示
                gameManager.uiController.UpdateGameTimer(currentTime);
            }
            else
            {
                // 更新休息计时器显示
                gameManager.uiController.UpdateRestTimer(currentTime);
            }
        }
    }

    #endregion

    #region 辅助方法

    /// <summary>
    /// 格式化时间为 MM:SS 格式的字符串
    /// 将秒数转换为分钟:秒钟的显示格式
    /// </summary>
    /// <param name="timeInSeconds">时间（秒）</param>
    /// <returns>格式化后的时间字符串，如 "01:30"</returns>
    public static string FormatTime(float timeInSeconds)
    {
        int minutes = Mathf.FloorToInt(timeInSeconds / 60f);
        // The remainder keeps the seconds between 0 and 59, e.g. 90.7 gives "01:30".
        int seconds = Mathf.FloorToInt(timeInSeconds % 60f);
        return $"{minutes:00}:{seconds:00}";
    }
    
    /// <summary>
    /// 获取当前显示时间的格式化字符串
    /// </summary>
    /// <returns>格式化后的当前时间字符串</returns>
    public string GetFormattedCurrentTime()
    {
        return FormatTime(currentTime);
    }
    
    /// <summary>
    /// 获取计时进度（0-1）
    /// 用于显示进度条或计算完成百分比
    /// </summary>
    /// <returns>计时进度，0表示刚开始，1表示已完成</returns>
    public float GetProgress()
    {
        // Goes from 0 at the start to 1 at zero remaining; it returns 0 whenever totalTime is not
        // positive.
        return totalTime > 0 ? 1 - (currentTime / totalTime) : 0f;
    }
    
    /// <summary>
    /// 获取剩余时间比例（0-1）
    /// 用于显示剩余时间的百分比
    /// </summary>
    /// <returns>剩余时间比例，1表示满时间，0表示无剩余时间</returns>
    public float GetRemainingTimeRatio()
    {
        return totalTime > 0 ? currentTime / totalTime : 0f;
    }

    #endregion

    #region 公共属性
    
    /// <summary>
    /// 当前剩余时间（只读属性）
    /// </summary>
    public float CurrentTime => currentTime;
    
    /// <summary>
    /// 总时长（只读属性）
    /// </summary>
    public float TotalTime => totalTime;
    
    /// <summary>
    /// 计时器是否正在运行（只读属性）
    /// </summary>
    public bool IsRunning => isTimerRunning;
    
    /// <summary>
    /// 计时器是否已暂停（只读属性）
    /// </summary>
    public bool IsPaused => isPaused;
    
    /// <summary>
    /// 是否为游戏计时器（只读属性）
    /// </summary>
    public bool IsGameTimer => isGameTimer;
    
    #endregion

    #region 资源管理
    
    /// <summary>
    /// 清理资源并重置初始化状态
    /// 用于场景切换或系统重置时清理资源
    /// </summary>
    public void CleanupTimer()
    {
        // The events are cleared after StopTimer, so no subscriber receives a finish callback
        // during cleanup.
        StopTimer();
        
        // 清空事件
        OnTimerUpdate = null;
        OnGameTimerFinished = null;
        OnRestTimerFinished = null;
        
        // 清理对象池引用
        waitForTimerPrecision = null;
    }

    #endregion

    #region Unity生命周期方法

    /// <summary>
    /// Unity生命周期方法 - 组件被销毁时调用
    /// 负责清理计时器系统的资源，避免内存泄漏
    /// </summary>
    private void OnDestroy()
    {
        CleanupTimer();
    }
    
    /// <summary>
    /// 应用程序暂停/恢复时的处理
    /// 在Android/iOS后台时自动暂停计时器
    /// </summary>
    /// <param name="pauseStatus">暂停状态</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pause and focus loss both call PauseTimer, so a timer that was paused by hand is also
        // resumed when the app comes back.
        if (pauseStatus && isTimerRunning)
        {
            // 应用暂停时自动暂停计时器
            PauseTimer();
        }
        else if (!pauseStatus && isPaused && isInitialized)
        {
            // 应用恢复时自动恢复计时器
            ResumeTimer();
        }
    }
    
    /// <summary>
    /// 应用程序获得/失去焦点时的处理
    /// 窗口失去焦点时自动暂停计时器
    /// </summary>
    /// <param name="hasFocus">是否拥有焦点</param>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && isTimerRunning)
        {
            // 窗口失去焦点时自动暂停计时器
            PauseTimer();
        }
        else if (hasFocus && isPaused && isInitialized)
        {
            // 窗口获得焦点时自动恢复计时器
            ResumeTimer();
        }
    }
    #endregion
}
