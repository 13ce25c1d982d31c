/*
 * Coordinates one game session as a singleton. At Start it fills any unassigned manager references
 * from the scene, creating an audio manager if none exists, and shows the start panel. StartGame
 * resets score, blocks, bullets and player, then starts block spawning, player control and
 * shooting. StopGame halts those without clearing them, while GameOver stops and clears them
 * before showing the game-over panel. CurrentState gates these transitions, so pause and game over
 * act only while playing.
 */
using UnityEngine;

public class BlGameManager : MonoBehaviour
{
    public static BlGameManager Instance { get; private set; }
    
    [Header("管理器引用")]
    public BlUIManager uiManager;
    public BlPlayerController playerController;
    public BlBulletManager bulletManager;
    public BlBlockManager blockManager;
    public BlScoreManager scoreManager;
    public BlAudioManager audioManager;
    
    public enum GameState
    {
        StartMenu,
        Playing,
        Paused,
        GameOver
    }
    
    /// <summary>
    /// An enum auto-property starts at its first value, so the state is StartMenu until StartGame
    /// runs.
    /// </summary>
    public GameState CurrentState { get; private set; }
    
    bool componentsInitialized = false;
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // Sets a target of 60 frames per second and keeps the screen from dimming. Both settings
        // are global to the application.
        SetupAndroidOptimizations();
    }
    
    void Start()
    {
        SetupGameComponents();
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }
    
    void SetupAndroidOptimizations()
    {
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    void OnDestroy()
    {
        // Stops the other managers too when this object is destroyed. Instance is cleared only if
        // it still points here.
        StopAllGameActivities();
        
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void StopAllGameActivities()
    {
        StopAllCoroutines();
        
        if (blockManager != null)
        {
            blockManager.StopBlockSpawning();
            blockManager.ClearAllBlocks();
        }
        
        if (bulletManager != null)
        {
            bulletManager.StopShooting();
            bulletManager.ResetBullets();
        }
        
        if (playerController != null)
        {
            playerController.DisableControl();
        }
    }
    
    void SetupGameComponents()
    {
        // Runs once. FindObjectOfType is only a fallback for references left empty in the
        // inspector, and it returns null when no such object is in the scene.
        if (componentsInitialized) return;
        
        if (uiManager == null)
            uiManager = FindObjectOfType<BlUIManager>();
        
        if (playerController == null)
            playerController = FindObjectOfType<BlPlayerController>();
        
        if (bulletManager == null)
            bulletManager = FindObjectOfType<BlBulletManager>();
        
        if (blockManager == null)
            blockManager = FindObjectOfType<BlBlockManager>();
        
        if (scoreManager == null)
            scoreManager = FindObjectOfType<BlScoreManager>();
        
        if (audioManager == null)
            audioManager = FindObjectOfType<BlAudioManager>();
            
        if (audioManager == null)
        {
            GameObject audioObj = new GameObject("BlAudioManager");
            audioManager = audioObj.AddComponent<BlAudioManager>();
        }
        
        componentsInitialized = true;
    }
    
    public void StartGame()
    {
        // There is no state check here, so this also restarts from Paused or GameOver with a full
        // reset.
        CurrentState = GameState.Playing;
        
        ResetGame();
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        if (blockManager != null)
        {
            blockManager.StartBlockSpawning();
        }
        
        if (playerController != null)
        {
            playerController.EnableControl();
        }
        
        // 开始自动射击
        if (bulletManager != null)
        {
            bulletManager.StartShooting();
        }
    }

    public void StopGame()
    {
        // From any other state this does nothing. Nothing in this class returns to Playing except
        // StartGame, so resuming means a full reset.
        if (CurrentState == GameState.Playing)
        {
            CurrentState = GameState.Paused;
            
            if (blockManager != null)
            {
                blockManager.StopBlockSpawning();
            }
            
            if (playerController != null)
            {
                playerController.DisableControl();
            }
            
            if (bulletManager != null)
            {
                bulletManager.StopShooting();
            }
            
            // This stops only coroutines run by this component, not those of the other managers.
            StopAllCoroutines();
        }
    }

    public void GameOver()
    {
        if (CurrentState == GameState.Playing)
        {
            CurrentState = GameState.GameOver;
            // Unlike StopGame, this also clears blocks and bullets and resets the bullet
            // power-ups.
            StopAllGameActivities();
            
            if (uiManager != null)
            {
                uiManager.ShowGameOverPanel();
            }
        }
    }

    public void RestartGame()
    {
        StartGame();
    }

    void ResetGame()
    {
        if (scoreManager != null)
        {
            scoreManager.ResetScore();
        }
        
        if (blockManager != null)
        {
            blockManager.ClearAllBlocks();
        }
        
        if (bulletManager != null)
        {
            bulletManager.ResetBullets();
        }
        
        if (playerController != null)
        {
            playerController.ResetPosition();
        }
    }
}
