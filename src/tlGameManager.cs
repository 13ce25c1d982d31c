/*
 * Keeps the score and ball budget for one timed round and pushes every change to the UI and audio
 * managers. It exposes itself through a static Instance that balls report to; StartGame resets all
 * counters, and each scored or missed report uses up one ball, updates score and combo, and ends
 * the round with a grade once no balls remain. Reports are ignored while isGameActive is false,
 * which covers the start screen, a pause and a finished round. PauseGame and ResumeGame also
 * switch Time.timeScale, and ResetGame clears leftover balls and input state before restarting.
 */
using UnityEngine;

public class tlGameManager : MonoBehaviour
{
    [Header("游戏设置")]
    public int currentScore = 0;
    
    [Header("限时挑战设置")]
    public int totalBalls = 10;
    public float challengeTime = 60f;
    /// <summary>
    /// Set to totalBalls by StartGame and decremented by both outcomes, so a round ends after
    /// totalBalls throws are reported while active.
    /// </summary>
    private int remainingBalls = 10;
    private int scoredBalls = 0;
    private int missedBalls = 0;
    public bool isGameActive = false;
    private float currentTime;
    
    [Header("连击系统")]
    private int comboCount = 0;
    private int maxCombo = 0;
    
    [Header("引用组件")]
    public tlUIManager uiManager;
    public tlAudioManager audioManager;
    
    public static tlGameManager Instance;
    
    void Awake()
    {
        // The first instance claims the singleton; any later one destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        InitializeGame();
    }
    
    void Update()
    {
        if (isGameActive && currentTime > 0)
        {
            currentTime -= Time.deltaTime;
            // Clamped so the countdown stops at zero and the UI never receives a negative time.
            if (currentTime < 0) currentTime = 0;
            
            // 更新计时器显示
            if (uiManager != null)
            {
                uiManager.UpdateTimer(currentTime, challengeTime);
            }
        }
    }
    
    private void InitializeGame()
    {
        currentScore = 0;
        // Starts inactive, so ball reports and input are ignored until StartGame is called.
        isGameActive = false;
        
        // 查找组件
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<tlUIManager>();
        }
        
        if (audioManager == null)
        {
            audioManager = FindObjectOfType<tlAudioManager>();
        }
        
        // 显示开始界面
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }
    
    public void StartGame()
    {
        isGameActive = true;
        currentScore = 0;
        remainingBalls = totalBalls;
        scoredBalls = 0;
        missedBalls = 0;
        currentTime = challengeTime;
        comboCount = 0;
        maxCombo = 0;
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateBallCount(remainingBalls, totalBalls);
            uiManager.UpdateCombo(comboCount);
            uiManager.UpdateTimer(currentTime, challengeTime);
        }
    }
    
    public void OnBasketballScored()
    {
        if (!isGameActive) return;
        
        scoredBalls++;
        // Each score adds one point, so currentScore equals scoredBalls within a round.
        currentScore+=1;
        comboCount++;
        if (comboCount > maxCombo)
        {
            maxCombo = comboCount;
        }
        
        remainingBalls--;
        
        // 播放得分音效
        if (audioManager != null)
        {
            audioManager.PlaySuccessSound();
        }
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateCombo(comboCount);
            uiManager.UpdateBallCount(remainingBalls, totalBalls);
            
            // 连击显示
            if (comboCount >= 2)
            {
                // Shown from the second consecutive score on; three scores in a row show 2 and
                // then 3.
                uiManager.ShowComboEffect(comboCount);
            }
        }
        
        // 检查游戏是否结束
        if (remainingBalls <= 0)
        {
            EndGame();
        }
    }
    
    public void OnBasketballMissed()
    {
        if (!isGameActive) return;
        
        missedBalls++;
        // A miss resets the streak, but maxCombo keeps the best run for the end screen.
        comboCount = 0;
        remainingBalls--;
        
        // 播放失败音效
        if (audioManager != null)
        {
            audioManager.PlayFailSound();
        }
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateCombo(comboCount);
            uiManager.UpdateBallCount(remainingBalls, totalBalls);
            uiManager.HideComboEffect();
        }
        
        // 检查游戏是否结束
        if (remainingBalls <= 0)
        {
            EndGame();
        }
    }
    
    public void PauseGame()
    {
        isGameActive = false;
        // A timeScale of 0 freezes physics and scaled-time waits until ResumeGame or ResetGame
        // sets it back to 1.
        Time.timeScale = 0f;
    }
    
    public void ResumeGame()
    {
        isGameActive = true;
        Time.timeScale = 1f;
    }
    
    private void EndGame()
    {
        isGameActive = false;
        
        // 计算等级
        string grade = CalculateGrade(scoredBalls, totalBalls);
        
        // 显示游戏结束界面
        if (uiManager != null)
        {
            uiManager.ShowGameOverPanel(scoredBalls, missedBalls, totalBalls, grade, maxCombo);
        }
    }
    
    private string CalculateGrade(int scored, int total)
    {
        // Fixed thresholds: with 10 balls, 10 gives S, 8–9 A, 6–7 B, below 6 C; with totalBalls 5,
        // 5 scores give S and 4 give C.
        if (scored >= total) return "S";
        if (scored >= 8) return "A";
        if (scored >= 6) return "B";
        return "C";
    }
    
    public void ResetGame()
    {
        // Restored first so physics and coroutines run again when resetting from a pause.
        Time.timeScale = 1f;
        
        // 清理所有篮球物体
        GameObject[] basketballs = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject ball in basketballs)
        {
            // Balls removed this way never reach DestroyBasketball, so the input manager is reset
            // explicitly below to clear its active-ball flag.
            Destroy(ball);
        }
        
        // 停止发射系统
        tlInputManager inputManager = FindObjectOfType<tlInputManager>();
        if (inputManager != null)
        {
            inputManager.ResetInputManager();
        }
        
        // 重置玩家动画状态
        ResetPlayerAnimation();
        
        // 重新开始游戏
        StartGame();
    }
    
    private void ResetPlayerAnimation()
    {
        // 查找玩家对象并重置动画
        tlInputManager inputManager = FindObjectOfType<tlInputManager>();
        // Plays the "Idle" state on layer 0 from its start, cutting off a shoot animation in
        // progress.
        if (inputManager != null && inputManager.playerAnimator != null)
        {
            // 强制播放Idle动画
            inputManager.playerAnimator.Play("Idle", 0, 0f);
        }
    }
    
    private void OnDestroy()
    {
        // Restores normal time in case this object is destroyed while paused, such as on a scene
        // change.
        Time.timeScale = 1f;
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
