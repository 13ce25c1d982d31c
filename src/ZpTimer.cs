/*
 * Counts a duration down in fixed steps and tells the game manager when it runs out. StartTimer
 * resets state and launches a coroutine that, after every tickInterval wait, subtracts
 * tickInterval and pushes the time to the ZpUIManager on the same object. It raises a one-time
 * warning once warningTime is reached and calls ZpGameManager.Instance.OnTimeUp at zero. Pausing
 * only clears isRunning, so the loop ends after its current wait, and ResumeTimer starts a new
 * loop if the old one has finished. App pause and focus changes pause the timer and resume it only
 * while the game is Playing.
 */
using UnityEngine;
using System.Collections;

public class ZpTimer : MonoBehaviour
{
    /// <summary>
    /// Tick sounds also require optimizeForMobile to be off.
    /// </summary>
    public bool enableTickSound; // 是否播放滴答音效

    [Header("计时器设置")]
    public float warningTime = 10f; // 警告时间（秒）
    /// <summary>
    /// Serves as both the wait length and the amount subtracted per step; 0.1 gives 600 steps for a
    /// 60-second run.
    /// </summary>
    public float tickInterval = 0.1f; // 计时间隔

    [Header("时间到达事件")]
    public bool enableTimeWarning = true; // 是否启用时间警告

    [Header("移动端优化设置")]
    public bool optimizeForMobile = true; // 是否为移动端优化
    public float mobileTickInterval = 0.2f; // 移动端计时间隔

    /// <summary>
    /// Set by StartTimer; AddTime caps remaining time at twice this value, and GetTimeProgress
    /// divides by it.
    /// </summary>
    private float totalTime;
    private float remainingTime;
    private bool isRunning = false;
    /// <summary>
    /// Set once the warning fires and cleared only by StopTimer and StartTimer, not by PauseTimer,
    /// so a pause and resume does not repeat the warning.
    /// </summary>
    private bool hasWarned = false;

    private ZpUIManager uiManager;
    /// <summary>
    /// Non-null while a loop runs; the loop nulls it itself on exit, which is how ResumeTimer knows
    /// to start another.
    /// </summary>
    private Coroutine timerCoroutine;
    private float lastUIUpdateTime = 0f;
    /// <summary>
    /// Overwritten in Awake with tickInterval.
    /// </summary>
    private float uiUpdateInterval = 0.1f; // UI更新间隔

    void Awake()
    {
        // Needs ZpUIManager on the same GameObject; without it the countdown still runs but
        // nothing is displayed.
        uiManager = GetComponent<ZpUIManager>();
        SetupMobileOptimizations();
    }

    void Start()
    {
        // Leaves the timer idle at zero until StartTimer is called.
        InitializeTimer();
    }

    /// <summary>
    /// 设置移动端优化参数
    /// </summary>
    private void SetupMobileOptimizations()
    {
        uiUpdateInterval = tickInterval;
    }

    /// <summary>
    /// 初始化计时器
    /// </summary>
    private void InitializeTimer()
    {
        isRunning = false;
        hasWarned = false;
        remainingTime = 0f;
        totalTime = 0f;
        lastUIUpdateTime = 0f;
    }

    /// <summary>
    /// 开始计时器
    /// </summary>
    /// <param name="duration">计时时长（秒）</param>
    public void StartTimer(float duration)
    {
        // Stopping first means a restart never leaves two loops subtracting time at once.
        StopTimer(); // 确保之前的计时器已停止

        totalTime = duration;
        remainingTime = duration;
        isRunning = true;
        hasWarned = false;
        // Baseline for ShouldUpdateUI; the UpdateUI call below shows the full duration before the
        // first step.
        lastUIUpdateTime = Time.time;

        timerCoroutine = StartCoroutine(TimerCoroutine());
        UpdateUI();
    }

    /// <summary>
    /// 停止计时器
    /// </summary>
    public void StopTimer()
    {
        isRunning = false;
        hasWarned = false;

        if (timerCoroutine != null)
        {
            StopCoroutine(timerCoroutine);
            timerCoroutine = null;
        }
    }

    /// <summary>
    /// 暂停计时器
    /// </summary>
    public void PauseTimer()
    {
        // Does not stop the coroutine: it finishes its current wait, subtracts one more step, then
        // leaves the loop. OnTimeUp fires only if that last step reaches zero.
        isRunning = false;
    }

    /// <summary>
    /// 继续计时器
    /// </summary>
    public void ResumeTimer()
    {
        // Nothing happens once time has run out. A loop still in its wait simply carries on,
        // because isRunning is true again.
        if (remainingTime > 0f)
        {
            isRunning = true;
            lastUIUpdateTime = Time.time;
            if (timerCoroutine == null)
            {
                timerCoroutine = StartCoroutine(TimerCoroutine());
            }
        }
    }

    /// <summary>
    /// 计时器协程
    /// </summary>
    private IEnumerator TimerCoroutine()
    {
        while (isRunning && remainingTime > 0f)
        {
            yield return new WaitForSeconds(tickInterval);

            remainingTime -= tickInterval;
            // Clamped so the last step never goes negative; for example, 0.05 left minus 0.1 gives
            // 0.
            remainingTime = Mathf.Max(0f, remainingTime);

            // 优化UI更新频率
            if (ShouldUpdateUI())
            {
                UpdateUI();
                lastUIUpdateTime = Time.time;
            }

            // 检查警告时间
            CheckTimeWarning();

            // 发送计时器滴答音效（可选）
            if (enableTickSound && remainingTime > 0f && !optimizeForMobile)
            {
                // 移动端关闭滴答音效以节省资源
                PlayTickSound();
            }
        }

        // Cleared before OnTimeUp so that ResumeTimer or StartTimer can start a fresh loop.
        timerCoroutine = null;

        // 时间用完
        if (remainingTime <= 0f)
        {
            OnTimeUp();
        }
    }

    /// <summary>
    /// 判断是否应该更新UI
    /// </summary>
    private bool ShouldUpdateUI()
    {
        float currentTime = Time.time;

        // 剩余10秒内，按计时间隔更新
        if (remainingTime <= 10f)
        {
            // Below a fixed 10 seconds the tick interval is used. Because Awake copied
            // tickInterval into uiUpdateInterval, both branches compare against the same interval.
            return currentTime - lastUIUpdateTime >= tickInterval;
        }

        // 正常情况下，按UI更新间隔更新
        return currentTime - lastUIUpdateTime >= uiUpdateInterval;
    }

    /// <summary>
    /// 更新UI显示
    /// </summary>
    private void UpdateUI()
    {
        if (uiManager != null)
        {
            uiManager.UpdateTimeText(remainingTime);
        }
    }

    /// <summary>
    /// 检查时间警告
    /// </summary>
    private void CheckTimeWarning()
    {
        // Example with warningTime 10 and tick 0.1: the first step that leaves 10 or less fires
        // the warning, then hasWarned blocks repeats. A step that lands exactly on zero skips the
        // warning.
        if (enableTimeWarning && remainingTime <= warningTime && !hasWarned && remainingTime > 0f)
        {
            hasWarned = true;
            OnTimeWarning();
        }
    }

    /// <summary>
    /// 时间警告事件
    /// </summary>
    private void OnTimeWarning()
    {
        // 播放警告音效
        PlayWarningSound();

        Debug.Log($"时间警告！剩余时间：{remainingTime:F1}秒");
    }

    /// <summary>
    /// 时间到达事件
    /// </summary>
    private void OnTimeUp()
    {
        // Also reached from ReduceTime after StopTimer. Zero time here keeps a later ResumeTimer
        // from restarting the countdown.
        isRunning = false;
        remainingTime = 0f;

        // 更新UI显示
        UpdateUI();

        // 播放时间到达音效
        PlayTimeUpSound();

        // 通知游戏管理器
        if (ZpGameManager.Instance != null)
        {
            ZpGameManager.Instance.OnTimeUp();
        }

        Debug.Log("时间到！游戏结束");
    }

    /// <summary>
    /// 增加时间（奖励时间）
    /// </summary>
    public void AddTime(float bonusTime)
    {
        if (isRunning)
        {
            remainingTime += bonusTime;
            // Example: a 60-second run with 55 left and a bonus of 10 gives 65. The cap is 120, so
            // GetTimeProgress can exceed 1.
            remainingTime = Mathf.Min(remainingTime, totalTime * 2f); // 限制最大时间
            UpdateUI();

            Debug.Log($"获得时间奖励：{bonusTime}秒");
        }
    }

    /// <summary>
    /// 减少时间（惩罚时间）
    /// </summary>
    public void ReduceTime(float penaltyTime)
    {
        if (isRunning)
        {
            remainingTime -= penaltyTime;
            remainingTime = Mathf.Max(0f, remainingTime);
            UpdateUI();

            if (remainingTime <= 0f)
            {
                // StopTimer cancels the loop, so only this call reaches OnTimeUp.
                StopTimer();
                OnTimeUp();
            }

            Debug.Log($"时间惩罚：{penaltyTime}秒");
        }
    }

    /// <summary>
    /// 获取总时间
    /// </summary>
    public float TotalTime
    {
        get { return totalTime; }
    }

    /// <summary>
    /// 获取剩余时间
    /// </summary>
    public float RemainingTime
    {
        get { return remainingTime; }
    }

    /// <summary>
    /// 获取是否正在计时
    /// </summary>
    public bool IsRunning
    {
        get { return isRunning; }
    }

    /// <summary>
    /// 获取时间进度（0-1）
    /// </summary>
    public float GetTimeProgress()
    {
        if (totalTime <= 0f) return 0f;
        // Fraction of time remaining, e.g. 30 of 60 gives 0.5; returns 0 before any StartTimer.
        return remainingTime / totalTime;
    }

    /// <summary>
    /// 获取是否处于警告时间
    /// </summary>
    public bool IsTimeWarning
    {
        get { return remainingTime <= warningTime && remainingTime > 0f; }
    }

    /// <summary>
    /// 获取剩余时间的格式化字符串（MM:SS）
    /// </summary>
    public string GetFormattedTime()
    {
        // Example: 75.4 seconds gives minutes 1 and seconds 15, formatted as 01:15.
        int minutes = Mathf.FloorToInt(remainingTime / 60f);
        int seconds = Mathf.FloorToInt(remainingTime % 60f);
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>
    /// 播放滴答音效
    /// </summary>
    private void PlayTickSound()
    {
    }

    /// <summary>
    /// 播放警告音效
    /// </summary>
    private void PlayWarningSound()
    {
        if (ZpAudioManager.Instance != null)
        {
            ZpAudioManager.Instance.PlayWrongSound();
        }
    }

    /// <summary>
    /// 播放时间到达音效
    /// </summary>
    private void PlayTimeUpSound()
    {
        if (ZpAudioManager.Instance != null)
        {
            // The time-up cue reuses the wrong-answer sound, as the warning does.
            ZpAudioManager.Instance.PlayWrongSound();
        }
    }

    /// <summary>
    /// 清理计时器资源
    /// </summary>
    public void CleanupTimer()
    {
        StopTimer();
        Debug.Log("Timer已清理完成");
    }

    void OnDestroy()
    {
        CleanupTimer();
    }

    /// <summary>
    /// 应用暂停时暂停计时器
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // 应用进入后台时暂停计时器
            if (isRunning)
            {
                PauseTimer();
            }
        }
        else
        {
            // 应用恢复前台时继续计时器（如果游戏还在进行）
            if (ZpGameManager.Instance != null &&
                ZpGameManager.Instance.CurrentState == ZpGameManager.GameState.Playing)
            {
                // Resumes only while the game is Playing, so focus returning during the menu or
                // game over does not restart the countdown.
                ResumeTimer();
            }
        }
    }

    /// <summary>
    /// 应用失去焦点时的处理
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        // 与OnApplicationPause相反
        OnApplicationPause(!hasFocus);
    }
}
