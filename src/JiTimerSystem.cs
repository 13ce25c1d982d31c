/*
 * Counts down a game or a rest period in a coroutine, pushes the remaining seconds to a UI
 * controller and raises events as time passes and when it reaches zero. StartGameTimer and
 * StartRestTimer stop any running countdown, load the new duration and mode, and start the
 * coroutine. PauseTimer and ResumeTimer stop and restart that coroutine while keeping the
 * remaining time. The coroutine and the public methods share the running flag, the remaining time
 * and the mode flag, and the loop rechecks the flag each frame.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 计时器系统 - 带数值倒计时显示
/// </summary>
public class JiTimerSystem : MonoBehaviour
{
    [Header("计时器设置")]
    [SerializeField] private bool showDebugInfo = true;
    
    private float currentTime;
    private bool isTimerRunning;
    /// <summary>
    /// Also passed to OnTimerComplete, so listeners know which period ended.
    /// </summary>
    private bool isGameTimer = true; // true=游戏时间，false=休息时间
    private Coroutine timerCoroutine;
    private JiUIController uiController;
    private WaitForEndOfFrame waitForEndOfFrame; // 缓存等待对象
    private float lastUpdateTime;
    /// <summary>
    /// UI pushes happen at most once per 0.1 s of Time.time, while the update event still fires
    /// every frame.
    /// </summary>
    private const float UI_UPDATE_INTERVAL = 0.1f; // UI更新频率优化为0.1秒

    /// <summary>
    /// 定时器完成事件
    /// </summary>
    public event System.Action<bool> OnTimerComplete;

    /// <summary>
    /// 定时器更新事件
    /// </summary>
    public event System.Action<float, bool> OnTimerUpdate;

    private void Awake()
    {
        // Looked up once; if no UI controller exists at this point, every UI push is skipped for
        // this object's lifetime.
        uiController = FindObjectOfType<JiUIController>();
        waitForEndOfFrame = new WaitForEndOfFrame(); // 预分配等待对象
    }

    /// <summary>
    /// 🧹 清理资源，防止内存泄漏
    /// </summary>
    private void OnDestroy()
    {
        // Stops the countdown, then drops every subscriber of both events.
        StopTimer();
        
        // 清理事件订阅
        OnTimerComplete = null;
        OnTimerUpdate = null;
    }

    /// <summary>
    /// 开始游戏计时器
    /// </summary>
    public void StartGameTimer(float duration)
    {
        StartTimer(duration, true);
        
        if (showDebugInfo)
        {
            Debug.Log($"开始游戏计时器：{duration}秒");
        }
    }

    /// <summary>
    /// 开始休息计时器
    /// </summary>
    public void StartRestTimer(float duration)
    {
        StartTimer(duration, false);
        
        if (showDebugInfo)
        {
            Debug.Log($"开始休息计时器：{duration}秒");
        }
    }

    /// <summary>
    /// 开始计时器
    /// </summary>
    private void StartTimer(float duration, bool isGame)
    {
        // Stopping first keeps only one coroutine alive; two would both subtract time and both
        // fire completion.
        StopTimer();
        
        currentTime = duration;
        isGameTimer = isGame;
        isTimerRunning = true;

        // The coroutine's first UI push comes only after 0.1 s, so the UI is also refreshed right
        // after starting to show the full duration.
        timerCoroutine = StartCoroutine(TimerCoroutine());
        
        // 立即更新一次UI显示
        UpdateTimerUI();
    }

    /// <summary>
    /// 停止计时器
    /// </summary>
    public void StopTimer()
    {
        // Completion does not fire after a stop, because the block after the loop runs only while
        // this flag is still set.
        isTimerRunning = false;
        
        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }

        if (showDebugInfo)
        {
            Debug.Log("计时器已停止");
        }
    }

    /// <summary>
    /// 计时器协程
    /// </summary>
    private IEnumerator TimerCoroutine()
    {
        lastUpdateTime = Time.time;
        
        // Example: a 60 s countdown at 30 frames per second subtracts about 0.033 each frame,
        // refreshes the UI about every third frame, and leaves the loop on the first frame the
        // value reaches 0 or below.
        while (isTimerRunning && currentTime > 0f)
        {
            yield return waitForEndOfFrame; // 使用缓存的等待对象

            currentTime -= Time.deltaTime;

            // 控制UI更新频率，避免每帧更新导致的性能问题
            if (Time.time - lastUpdateTime >= UI_UPDATE_INTERVAL)
            {
                UpdateTimerUI();
                lastUpdateTime = Time.time;
            }
            
            // 触发更新事件
            OnTimerUpdate?.Invoke(currentTime, isGameTimer);
        }

        // 时间到了
        if (isTimerRunning)
        {
            // Runs only when time ran out, not after a stop or pause; the small negative overshoot
            // is snapped to 0.
            currentTime = 0f;
            isTimerRunning = false;
            UpdateTimerUI();
            
            // 触发完成事件
            OnTimerComplete?.Invoke(isGameTimer);
            
            if (showDebugInfo)
            {
                Debug.Log($"{(isGameTimer ? "游戏" : "休息")}计时器完成");
            }
        }
    }

    /// <summary>
    /// 更新计时器UI
    /// </summary>
    private void UpdateTimerUI()
    {
        // Values are clamped at 0 and sent only while running, to the game or the rest display by
        // mode; while stopped or paused nothing is sent.
        if (uiController == null) return;

        // 只传递数值，格式化在UI控制器中处理
        float remainingSeconds = Mathf.Max(0f, currentTime);
        
        if (isTimerRunning)
        {
            if (isGameTimer)
            {
                uiController.UpdateGameTimer(remainingSeconds);
            }
            else
            {
                uiController.UpdateRestTimer(remainingSeconds);
            }
        }
    }

    /// <summary>
    /// 暂停计时器
    /// </summary>
    public void PauseTimer()
    {
        // The remaining time is kept so ResumeTimer can continue from it; pausing a timer that is
        // not running does nothing.
        if (isTimerRunning)
        {
            isTimerRunning = false;
            
            if (timerCoroutine != null)
            {
                StopCoroutine(timerCoroutine);
                timerCoroutine = null;
            }

            if (showDebugInfo)
            {
                Debug.Log("计时器已暂停");
            }
        }
    }

    /// <summary>
    /// 恢复计时器
    /// </summary>
    public void ResumeTimer()
    {
        // Needs a stopped timer with time left, so after completion or ResetTimerSystem it does
        // nothing; the new coroutine restarts the UI throttle clock.
        if (!isTimerRunning && currentTime > 0f)
        {
            isTimerRunning = true;
            timerCoroutine = StartCoroutine(TimerCoroutine());

            if (showDebugInfo)
            {
                Debug.Log("计时器已恢复");
            }
        }
    }

    /// <summary>
    /// 获取剩余时间
    /// </summary>
    public float GetRemainingTime()
    {
        return Mathf.Max(0f, currentTime);
    }

    /// <summary>
    /// 检查计时器是否运行中
    /// </summary>
    public bool IsTimerRunning()
    {
        return isTimerRunning;
    }

    /// <summary>
    /// 检查是否为游戏计时器
    /// </summary>
    public bool IsGameTimer()
    {
        return isGameTimer;
    }

    /// <summary>
    /// 添加时间
    /// </summary>
    public void AddTime(float additionalTime)
    {
        // Zero or negative amounts are ignored, and the new total reaches the UI only while the
        // timer runs.
        if (additionalTime > 0f)
        {
            currentTime += additionalTime;
            UpdateTimerUI();
            
            if (showDebugInfo)
            {
                Debug.Log($"添加了 {additionalTime} 秒，当前剩余时间：{currentTime}");
            }
        }
    }

    /// <summary>
    /// 设置剩余时间
    /// </summary>
    public void SetRemainingTime(float newTime)
    {
        // Setting 0 while running ends the countdown on the next frame and fires completion.
        currentTime = Mathf.Max(0f, newTime);
        UpdateTimerUI();
        
        if (showDebugInfo)
        {
            Debug.Log($"设置剩余时间为：{currentTime}");
        }
    }

    /// <summary>
    /// 格式化时间显示
    /// </summary>
    public static string FormatTime(float time)
    {
        // Seconds are rounded up: 59.2 shows as 1:00, 59 as 59s, 125 as 2:05, and negative input
        // as 0s.
        int seconds = Mathf.CeilToInt(Mathf.Max(0f, time));
        if (seconds >= 60)
        {
            int minutes = seconds / 60;
            int remainingSeconds = seconds % 60;
            return $"{minutes}:{remainingSeconds:00}";
        }
        return $"{seconds}s";
    }

    /// <summary>
    /// 重置计时器系统
    /// </summary>
    public void ResetTimerSystem()
    {
        // Restores 0 time and game mode; with no time left, ResumeTimer cannot restart it, and
        // only a new start call begins a countdown.
        StopTimer();
        currentTime = 0f;
        isGameTimer = true;
        
        if (showDebugInfo)
        {
            Debug.Log("计时器系统已重置");
        }
    }
}
