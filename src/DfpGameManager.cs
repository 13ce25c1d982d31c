/*
 * Runs a single persistent game session: it holds the chosen eye mode, the score and the playing
 * flag, and drives the UI panels, disc spawner and crosshair that it finds in the scene. Button
 * handlers move the player from eye selection to the start panel and then to StartGame, which
 * resets the score, shows the crosshair and starts spawning. StopGame undoes those steps, destroys
 * every remaining disc and returns to selection. While playing, Update derives a difficulty level
 * from elapsed time and pushes a shorter spawn interval and a larger speed multiplier. Other
 * scripts reach it through Instance for scoring, sounds and pause control.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

public class DfpGameManager : MonoBehaviour
{
    [Header("游戏设置")]
    public bool isLeftEye = true;
    public bool isGamePlaying = false;
    /// <summary>
    /// Running total; AddScore accumulates into it, and StartGame and InitializeGame reset it to
    /// zero.
    /// </summary>
    public int currentScore = 0;
    
    [Header("难度设置")]
    public float gameStartTime = 0f;
    /// <summary>
    /// Seconds per difficulty level; with 30, the level is 0 for the first 30 s, 1 until 60 s, and
    /// so on.
    /// </summary>
    public float difficultyIncreaseInterval = 30f;
    public float speedIncreaseRate = 0.5f;
    public float spawnRateIncreaseRate = 0.2f;
    public int scoreIncreaseRate = 5;
    
    [Header("音效设置")]
    public AudioClip countdownSound;
    public AudioClip gunShotSound;
    public AudioClip discHitSound;
    public AudioClip popupSound;
    
    private AudioSource audioSource;
    private DfpUIManager uiManager;
    private DfpDiscSpawner discSpawner;
    private DfpCrosshairController crosshair;
    
    // 单例模式
    public static DfpGameManager Instance { get; private set; }
    
    private void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            // The first instance survives scene loads; later copies destroy themselves and return
            // before the audio setup, so a duplicate never sets up audio.
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 获取音频源组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            // Every sound is played with PlayOneShot on this source, so one is added when the
            // object has none.
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    
    private void Start()
    {
        // 获取组件引用
        RefreshComponentReferences();
        
        // 初始化游戏状态
        InitializeGame();
    }
    
    private void Update()
    {
        if (isGamePlaying)
        {
            // 处理难度逐渐增加
            UpdateDifficulty();
        }
        
        // 处理Android返回键
        HandleAndroidBackKey();
    }
    
    private void HandleAndroidBackKey()
    {
    }
    
    private void HandleBackKeyPressed()
    {
        if (isGamePlaying)
        {
            // 如果游戏正在运行，则停止游戏
            StopGame();
        }
        else
        {
            // 直接退出游戏，不显示选择面板
            QuitGame();
        }
    }
    
    private void RefreshComponentReferences()
    {
        // References are found by type rather than assigned, and the methods below repeat this
        // lookup whenever a reference is still null.
        uiManager = FindObjectOfType<DfpUIManager>();
        discSpawner = FindObjectOfType<DfpDiscSpawner>();
        crosshair = FindObjectOfType<DfpCrosshairController>();
    }
    
    private void InitializeGame()
    {
        isGamePlaying = false;
        currentScore = 0;
        
        if (uiManager != null)
        {
            uiManager.ShowSelectionPanel();
        }
        else
        {
            // A missing UI manager gets one more lookup; if none is found, the panel is simply not
            // shown.
            RefreshComponentReferences();
            if (uiManager != null)
            {
                uiManager.ShowSelectionPanel();
            }
        }
    }
    
    public void SelectLeftEye()
    {
        isLeftEye = true;
        
        if (uiManager == null)
        {
            RefreshComponentReferences();
        }
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }
    
    public void SelectRightEye()
    {
        isLeftEye = false;
        
        if (uiManager == null)
        {
            RefreshComponentReferences();
        }
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }
    
    public void StartGame()
    {
        // Any null reference triggers a fresh lookup of all three; whatever is still null is
        // skipped step by step, so a game can start without a spawner or crosshair.
        if (uiManager == null || discSpawner == null || crosshair == null)
        {
            RefreshComponentReferences();
        }
        
        // 重置游戏状态
        currentScore = 0;
        UpdateScore(0);
        
        // 切换到游戏UI
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        // 确保十字准心可见
        if (crosshair != null)
        {
            crosshair.Show();
        }
        
        // 开始飞盘生成
        if (discSpawner != null)
        {
            discSpawner.StartSpawning();
        }
        
        // 设置游戏状态
        isGamePlaying = true;
        // The multiplier goes back to 1 so a new game does not inherit the speed reached in the
        // previous one.
        gameStartTime = Time.time;
        SetGlobalDiscSpeedMultiplier(1f);
    }
    
    public void StopGame()
    {
        // The flag drops first so Update stops raising difficulty before the scene objects are
        // torn down.
        isGamePlaying = false;
        
        // 确保获取最新的组件引用
        if (uiManager == null || discSpawner == null || crosshair == null)
        {
            RefreshComponentReferences();
        }
        
        // 停止飞盘生成
        if (discSpawner != null)
        {
            discSpawner.StopSpawning();
        }
        
        // 隐藏十字准心
        if (crosshair != null)
        {
            crosshair.Hide();
        }
        
        // 清除所有飞盘
        CleanupDiscs();
        
        // 返回到选择界面
        if (uiManager != null)
        {
            uiManager.ShowSelectionPanel();
        }
    }
    
    public void AddScore(int points)
    {
        currentScore += points;
        // The running total, not the increment, is sent to the UI; negative points lower the
        // score.
        UpdateScore(currentScore);
    }
    
    private void UpdateScore(int score)
    {
        if (uiManager != null)
        {
            uiManager.UpdateScore(score);
        }
    }
    
    public void PlayCountdownSound()
    {
        if (audioSource != null && countdownSound != null)
        {
            audioSource.PlayOneShot(countdownSound);
        }
    }
    
    public void PlayGunShotSound()
    {
        if (audioSource != null && gunShotSound != null)
        {
            audioSource.PlayOneShot(gunShotSound);
        }
    }
    
    public void PlayDiscHitSound()
    {
        if (audioSource != null && discHitSound != null)
        {
            audioSource.PlayOneShot(discHitSound);
        }
    }
    
    public void PlayPopupSound()
    {
        if (audioSource != null && popupSound != null)
        {
            audioSource.PlayOneShot(popupSound);
        }
    }
    
    private void CleanupDiscs()
    {
        // 查找并销毁场景中的所有飞盘
        DfpDiscController[] discs = FindObjectsOfType<DfpDiscController>();
        // Destroy takes effect at the end of the frame, so these discs are still present for the
        // rest of the current frame.
        foreach (DfpDiscController disc in discs)
        {
            if (disc != null && disc.gameObject != null)
            {
                Destroy(disc.gameObject);
            }
        }
    }
    
    public Color GetModeColor()
    {
        // Blue for the left eye and red for the right; the UI uses it to tint the countdown
        // background and the selected eye button.
        return isLeftEye ? Color.blue : Color.red;
    }
    
    public string GetModeName()
    {
        return isLeftEye ? "左眼模式" : "右眼模式";
    }
    
    /// <summary>
    /// A timeScale of 0 also stops Time.time, so the difficulty clock and GetGameTime stand still
    /// while paused; ResumeGame sets the scale back to exactly 1.
    /// </summary>
    public void PauseGame()
    {
        // 暂停游戏逻辑
        Time.timeScale = 0f;
    }
    
    public void ResumeGame()
    {
        // 恢复游戏逻辑
        Time.timeScale = 1f;
    }
    
    public void RestartGame()
    {
        // 重新开始游戏
        StopGame();
        // StopGame clears the discs and shows the selection panel, then StartGame immediately
        // switches to the game panel with a zero score.
        StartGame();
    }
    
    private void UpdateDifficulty()
    {
        if (!isGamePlaying)
            return;
            
        float gameTime = Time.time - gameStartTime;
        // Example: 75 s into a game with a 30 s interval gives floor(2.5) = level 2.
        int difficultyLevel = Mathf.FloorToInt(gameTime / difficultyIncreaseInterval);
        
        // 增加游戏难度
        ApplyDifficultyIncrease(difficultyLevel);
    }
    
    /// <summary>
    /// Both values are recomputed from the level on every frame rather than stepped, so repeated
    /// calls at one level give the same result. Speed has no cap: level 2 gives a multiplier of 1 +
    /// 2 × 0.5 = 2.
    /// </summary>
    private void ApplyDifficultyIncrease(int level)
    {
        // At level 0 nothing changes, so the spawner keeps its own interval and the multiplier
        // stays at the 1 set by StartGame.
        if (level <= 0)
            return;
            
        // 增加飞盘生成速度
        if (discSpawner != null)
        {
            // Each level takes 0.2 s off a 5 s base, with a floor of 1 s: level 2 gives 4.6 s, and
            // the floor is reached at level 20, which is 600 s with the default rates.
            float newInterval = Mathf.Max(1f, 5f - (level * spawnRateIncreaseRate));
            discSpawner.SetSpawnInterval(newInterval);
        }
        
        // 增加飞盘飞行速度
        SetGlobalDiscSpeedMultiplier(1f + (level * speedIncreaseRate));
    }
    
    /// <summary>
    /// The multiplier is passed through PlayerPrefs, written every frame while the level is above
    /// zero and reset to 1 by StartGame; the spawner applies it to each new disc's speed.
    /// </summary>
    private void SetGlobalDiscSpeedMultiplier(float multiplier)
    {
        // 设置全局飞盘速度倍数
        PlayerPrefs.SetFloat("DiscSpeedMultiplier", multiplier);
    }
    
    /// <summary>
    /// Uses the same formula as UpdateDifficulty and reports 0 whenever no game is running.
    /// </summary>
    public int GetCurrentDifficultyLevel()
    {
        if (!isGamePlaying)
            return 0;
            
        float gameTime = Time.time - gameStartTime;
        return Mathf.FloorToInt(gameTime / difficultyIncreaseInterval);
    }
    
    public float GetGameTime()
    {
        if (!isGamePlaying)
            return 0f;
            
        return Time.time - gameStartTime;
    }
    
    public void QuitGame()
    {
        // 退出游戏
        Application.Quit();
    }
    
    // 添加获取UI管理器的方法
    public DfpUIManager GetUIManager()
    {
        if (uiManager == null)
        {
            // A lazy lookup for callers such as the UI, which reaches the spawner through here.
            uiManager = FindObjectOfType<DfpUIManager>();
        }
        return uiManager;
    }
    
    // 添加获取飞盘生成器的方法
    public DfpDiscSpawner GetDiscSpawner()
    {
        if (discSpawner == null)
        {
            discSpawner = FindObjectOfType<DfpDiscSpawner>();
        }
        return discSpawner;
    }
}
