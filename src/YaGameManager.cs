/*
 * Runs a repeating cycle of a play countdown followed by a rest countdown. Update lowers the play
 * time each frame. At zero, StartRest stops the dot, switches to the rest panel through
 * YaPanelTransition or plain SetActive, and starts a coroutine that counts the rest down in
 * one-second steps. When the rest ends, EndRest refills the play time and switches back. Pausing
 * holds only the play countdown and the dot. InitializeGame resets everything and stops any
 * running rest coroutine.
 */
using UnityEngine;
using UnityEngine.UI;

public class YaGameManager : MonoBehaviour
{
    [Header("时间设置")]
    public float gameSessionTime = 60f; // 游戏会话时间（秒）
    public float restTime = 10f; // 休息时间（秒）
    
    [Header("UI面板引用")]
    public GameObject gamePanel;
    public GameObject restPanel;
    
    [Header("UI文本引用")]
    public Text timerText;
    public Text restTimerText;
    
    [Header("组件引用")]
    public YaPanelTransition panelTransition;
    public YaDotMovement dotMovement;
    
    private float currentGameTime;
    private float currentRestTime;
    private bool isResting = false;
    private bool isPaused = false;
    /// <summary>
    /// Handle to the running rest countdown, kept so a restart or a new rest can stop it; null when
    /// no rest is counting.
    /// </summary>
    private Coroutine restTimerCoroutine;

    void Start()
    {
        InitializeGame();
    }

    void Update()
    {
        if (isPaused) return;
        
        // The play countdown is driven from here only while not resting. The rest countdown runs
        // in its own coroutine and ignores isPaused.
        if (!isResting)
        {
            UpdateGameTimer();
        }
    }
    
    public void InitializeGame()
    {
        currentGameTime = gameSessionTime;
        currentRestTime = restTime;
        
        UpdateTimerDisplay();
        
        // 确保初始状态正确
        if (gamePanel != null) gamePanel.SetActive(true);
        if (restPanel != null) restPanel.SetActive(false);
        
        // On the first call from Start, this may run before the dot's own Start has built its
        // path, in which case ResetPosition does nothing.
        if (dotMovement != null) dotMovement.ResetPosition();
        if (dotMovement != null) dotMovement.ToggleMovement(true);
        
        isResting = false;
        isPaused = false;
        
        // 停止之前可能运行的协程
        if (restTimerCoroutine != null)
        {
            // Stopping the coroutine prevents a rest that was in progress from calling EndRest
            // after the restart.
            StopCoroutine(restTimerCoroutine);
            restTimerCoroutine = null;
        }
    }
    
    private void UpdateGameTimer()
    {
        currentGameTime -= Time.deltaTime;
        
        // The time is clamped to 0 before StartRest, and the display below is refreshed
        // afterwards, so it reads 00:00 throughout the rest.
        if (currentGameTime <= 0)
        {
            currentGameTime = 0;
            StartRest();
        }
        
        UpdateTimerDisplay();
    }
    
    private void UpdateRestTimer()
    {
        // 这个方法不再使用，休息计时完全由协程管理
    }
    
    private void UpdateTimerDisplay()
    {
        if (timerText != null)
        {
            // Minutes and seconds are both floored: 75.4 shows "01:15", and 0.7 already shows
            // "00:00".
            int minutes = Mathf.FloorToInt(currentGameTime / 60);
            int seconds = Mathf.FloorToInt(currentGameTime % 60);
            timerText.text = string.Format("{0:00}:{1:00}", minutes, seconds);
        }
    }
    
    private void StartRest()
    {
        Debug.Log("开始休息");
        isResting = true;
        currentRestTime = restTime;
        
        // 停止小点移动
        if (dotMovement != null) dotMovement.ToggleMovement(false);
        
        // 切换到休息面板
        if (panelTransition != null)
        {
            panelTransition.TransitionToRestPanel();
        }
        else
        {
            // 如果没有过渡脚本，直接切换
            if (gamePanel != null) gamePanel.SetActive(false);
            if (restPanel != null) restPanel.SetActive(true);
        }
        
        // 启动休息计时器协程
        if (restTimerCoroutine != null)
        {
            StopCoroutine(restTimerCoroutine);
        }
        restTimerCoroutine = StartCoroutine(RestTimerCoroutine());
    }
    
    private System.Collections.IEnumerator RestTimerCoroutine()
    {
        // Each pass shows the rounded-up value, waits one second and subtracts 1. A restTime of 10
        // shows 10 down to 1, then "0". A value of 2.5 shows 3, 2 and 1. A value of 0 or less
        // skips the loop and ends the rest at once.
        while (currentRestTime > 0)
        {
            // 更新显示
            if (restTimerText != null)
            {
                restTimerText.text = Mathf.CeilToInt(currentRestTime).ToString();
            }
            
            // 等待1秒
            yield return new WaitForSeconds(1f);
            currentRestTime--;
        }
        
        // 确保最后显示0
        if (restTimerText != null)
        {
            restTimerText.text = "0";
        }
        
        Debug.Log("休息时间结束");
        // This coroutine is the only caller of EndRest, and it clears its own handle only after
        // EndRest has run.
        EndRest();
        restTimerCoroutine = null;
    }
    
    private void EndRest()
    {
        Debug.Log("结束休息，返回游戏");
        isResting = false;
        // The play time is refilled to the full session. The dot resumes only if the game was not
        // paused during the rest.
        currentGameTime = gameSessionTime;
        
        // 恢复小点移动
        if (dotMovement != null) dotMovement.ToggleMovement(!isPaused);
        
        // 切换回游戏面板
        if (panelTransition != null)
        {
            panelTransition.TransitionToGamePanel();
        }
        else
        {
            // 如果没有过渡脚本，直接切换
            if (gamePanel != null) gamePanel.SetActive(true);
            if (restPanel != null) restPanel.SetActive(false);
        }
    }
    
    public void TogglePause()
    {
        // The dot follows the flag, but a rest countdown that is already running keeps going.
        isPaused = !isPaused;
        
        if (dotMovement != null) dotMovement.ToggleMovement(!isPaused);
    }
    
    public void RestartGame()
    {
        InitializeGame();
    }
}
