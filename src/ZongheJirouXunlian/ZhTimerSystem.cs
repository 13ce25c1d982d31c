/*
 * Counts a duration down while it is running and not paused. Every frame it fires OnTimerUpdate
 * with the remaining seconds and the label, and it fires OnTimerFinished once when the time
 * reaches zero. Callers start it with StartTimer, and other public methods pause, resume, shift or
 * overwrite the remaining time. Alongside the events, it sends the rounded-up second to
 * ZhUIController, picking the game or rest display from ZhGameManager's current state. These UI
 * pushes happen at most every 0.1 s and only when the shown second changes. Losing focus or an
 * application pause pauses the timer, and destroying it stops the timer and removes every event
 * subscriber.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace ZongheJirouXunlian
{
    /// <summary>
    /// 计时器系统 - 简单的倒计时功能
    /// </summary>
    public class ZhTimerSystem : MonoBehaviour
    {
        [Header("计时器设置")]
        [SerializeField] private string timerLabel = "";
        [SerializeField] private float currentTime = 0f;
        /// <summary>
        /// Holds the full length for ResetTimer and GetProgress, and AddTime raises it along with
        /// currentTime.
        /// </summary>
        [SerializeField] private float targetTime = 0f;
        [SerializeField] private bool isRunning = false;
        [SerializeField] private bool isPaused = false;

        // 事件
        public event System.Action OnTimerFinished;
        public event System.Action<float, string> OnTimerUpdate;

        // UI控制器引用
        private ZhUIController uiController;

        // UI更新优化
        private float lastUIUpdateTime = 0f;
        /// <summary>
        /// Starts at -1 so that the first rounded value seen on a running timer normally counts as
        /// a change.
        /// </summary>
        private int lastDisplayedSeconds = -1;
        private const float UI_UPDATE_INTERVAL = 0.1f; // UI更新间隔
        
        private void Start()
        {
            // 查找UI控制器
            uiController = FindObjectOfType<ZhUIController>();
        }
        
        private void Update()
        {
            if (isRunning && !isPaused)
            {
                UpdateTimer();
            }
        }
        
        /// <summary>
        /// 更新计时器
        /// </summary>
        private void UpdateTimer()
        {
            // At zero the timer does nothing, even if isRunning is still true.
            if (currentTime > 0)
            {
                currentTime -= Time.deltaTime;
                
                // 更新事件
                OnTimerUpdate?.Invoke(currentTime, timerLabel);
                
                // 直接更新UI显示（每秒更新一次）
                UpdateUIDisplay();
                
                // The last frame can overshoot below zero. UpdateUIDisplay has already run with
                // that value, and TimerFinished then sets currentTime to 0.
                if (currentTime <= 0)
                {
                    TimerFinished();
                }
            }
        }
        
        /// <summary>
        /// 更新UI显示
        /// </summary>
        private void UpdateUIDisplay()
        {
            if (uiController == null)
            {
                return;
            }
            
            // 检查是否需要更新UI（避免频繁更新）
            if (Time.time - lastUIUpdateTime < UI_UPDATE_INTERVAL)
            {
                return;
            }
            
            // 计算当前应该显示的秒数
            int currentSeconds = Mathf.CeilToInt(currentTime);
            
            // 只有秒数变化时才更新UI
            if (currentSeconds == lastDisplayedSeconds)
            {
                return;
            }
            
            lastUIUpdateTime = Time.time;
            lastDisplayedSeconds = currentSeconds;
            
            // 根据当前游戏状态更新相应的UI
            if (ZhGameManager.Instance != null)
            {
                // Only the Training and Resting states have a display. In any other state, the
                // time and second stored above still advance, so that second is not pushed later.
                switch (ZhGameManager.Instance.GetCurrentState())
                {
                    case ZhGameManager.GameState.Training:
                        uiController.UpdateGameTimer(currentTime, timerLabel);
                        break;
                    case ZhGameManager.GameState.Resting:
                        uiController.UpdateRestTimer(currentTime, timerLabel);
                        break;
                }
            }
        }
        
        /// <summary>
        /// 计时器完成
        /// </summary>
        private void TimerFinished()
        {
            // isRunning is cleared before OnTimerFinished is invoked, so a handler can call
            // StartTimer for the next phase and nothing here undoes it afterwards.
            currentTime = 0;
            isRunning = false;
            isPaused = false;
            
            // 触发完成事件
            OnTimerFinished?.Invoke();
        }
        
        // ===== 公共方法 =====
        
        /// <summary>
        /// 开始计时器
        /// </summary>
        /// <param name="duration">计时时长（秒）</param>
        /// <param name="label">计时器标签</param>
        public void StartTimer(float duration, string label = "")
        {
            targetTime = duration;
            currentTime = duration;
            timerLabel = label;
            isRunning = true;
            isPaused = false;
        }
        
        /// <summary>
        /// 停止计时器
        /// </summary>
        public void StopTimer()
        {
            isRunning = false;
            isPaused = false;
            currentTime = 0;
        }
        
        /// <summary>
        /// 暂停计时器
        /// </summary>
        public void PauseTimer()
        {
            if (isRunning)
            {
                isPaused = true;
            }
        }
        
        /// <summary>
        /// 继续计时器
        /// </summary>
        public void ResumeTimer()
        {
            if (isRunning && isPaused)
            {
                isPaused = false;
            }
        }
        
        /// <summary>
        /// 重置计时器
        /// </summary>
        public void ResetTimer()
        {
            // Leaves isRunning unchanged, so a stopped timer stays stopped with its time restored.
            currentTime = targetTime;
            isPaused = false;
        }
        
        /// <summary>
        /// 为计时器增加时间
        /// </summary>
        /// <param name="additionalTime">增加的时间（秒）</param>
        public void AddTime(float additionalTime)
        {
            currentTime += additionalTime;
            // Raising the target as well keeps GetProgress on the same scale: with 30 s left of
            // 60, adding 10 gives 40 s left of 70.
            targetTime += additionalTime;
        }
        
        /// <summary>
        /// 为计时器减少时间
        /// </summary>
        /// <param name="subtractTime">减少的时间（秒）</param>
        public void SubtractTime(float subtractTime)
        {
            // The time is clamped at zero, and reaching zero finishes the timer at once and fires
            // OnTimerFinished, even if it was paused or not running.
            currentTime = Mathf.Max(0, currentTime - subtractTime);
            if (currentTime <= 0)
            {
                TimerFinished();
            }
        }
        
        /// <summary>
        /// 设置计时器时间
        /// </summary>
        /// <param name="newTime">新的时间（秒）</param>
        public void SetTime(float newTime)
        {
            // Unlike SubtractTime, setting zero here does not call TimerFinished, and with
            // currentTime at 0 UpdateTimer then skips all work.
            currentTime = Mathf.Max(0, newTime);
        }
        
        /// <summary>
        /// 获取当前剩余时间
        /// </summary>
        /// <returns>剩余时间（秒）</returns>
        public float GetCurrentTime()
        {
            return currentTime;
        }
        
        /// <summary>
        /// 获取计时器目标时间
        /// </summary>
        /// <returns>目标时间（秒）</returns>
        public float GetTargetTime()
        {
            return targetTime;
        }
        
        /// <summary>
        /// 获取计时器进度（0-1）
        /// </summary>
        /// <returns>进度值（0=刚开始，1=结束）</returns>
        public float GetProgress()
        {
            if (targetTime <= 0)
                return 0f;
            
            // Example: with 15 s left of 60, the result is 1 - 0.25 = 0.75.
            return 1f - (currentTime / targetTime);
        }
        
        /// <summary>
        /// 检查计时器是否正在运行
        /// </summary>
        /// <returns>是否正在运行</returns>
        public bool IsRunning()
        {
            return isRunning;
        }
        
        /// <summary>
        /// 检查计时器是否暂停
        /// </summary>
        /// <returns>是否暂停</returns>
        public bool IsPaused()
        {
            return isPaused;
        }
        
        /// <summary>
        /// 获取计时器标签
        /// </summary>
        /// <returns>计时器标签</returns>
        public string GetTimerLabel()
        {
            return timerLabel;
        }
        
        // ===== 时间格式化方法 =====
        
        /// <summary>
        /// 格式化时间为 MM:SS 格式
        /// </summary>
        /// <param name="timeInSeconds">时间（秒）</param>
        /// <returns>格式化后的时间字符串</returns>
        public string FormatTime(float timeInSeconds)
        {
            int minutes = Mathf.FloorToInt(timeInSeconds / 60f);
            // Example: 125.7 s gives 2 minutes and FloorToInt(5.7) = 5 seconds, formatted as
            // 02:05.
            int seconds = Mathf.FloorToInt(timeInSeconds % 60f);
            return string.Format("{0:00}:{1:00}", minutes, seconds);
        }
        
        /// <summary>
        /// 获取当前剩余时间的格式化字符串
        /// </summary>
        /// <returns>格式化后的时间字符串</returns>
        public string GetFormattedCurrentTime()
        {
            return FormatTime(currentTime);
        }

        // ===== 场景退出清理方法 =====
        
        /// <summary>
        /// 场景退出时清理计时器
        /// </summary>
        public void CleanupForSceneExit()
        {
            StopTimer();
            
            // 清理事件
            OnTimerFinished = null;
            // Assigning null inside the class drops every subscriber, so a later StartTimer runs
            // with no handlers until new ones are added.
            OnTimerUpdate = null;
        }
        
        /// <summary>
        /// 对象销毁时清理
        /// </summary>
        private void OnDestroy()
        {
            CleanupForSceneExit();
        }
        
        /// <summary>
        /// 应用失去焦点时暂停计时器
        /// </summary>
        /// <param name="hasFocus">是否有焦点</param>
        private void OnApplicationFocus(bool hasFocus)
        {
            // Only pausing is handled here; regaining focus does not resume the timer, so
            // ResumeTimer must be called.
            if (!hasFocus && isRunning && !isPaused)
            {
                // 应用失去焦点时暂停计时器
                PauseTimer();
            }
        }
        
        /// <summary>
        /// 应用暂停时暂停计时器
        /// </summary>
        /// <param name="pauseStatus">是否暂停</param>
        private void OnApplicationPause(bool pauseStatus)
        {
            // As with focus loss, the timer stays paused after the application resumes until
            // ResumeTimer is called.
            if (pauseStatus && isRunning && !isPaused)
            {
                // 应用暂停时暂停计时器
                PauseTimer();
            }
        }
    }
}
