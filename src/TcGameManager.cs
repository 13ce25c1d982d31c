/*
 * Runs the round loop of a tap-to-shoot game. StartGame starts launcher rotation and spawns the
 * first obstacle, each tap or click during an active round fires the launcher, and AddScore raises
 * score, difficulty and launcher speed. GameOver freezes input and rotation, then RestartGame
 * resets score, difficulty, obstacle and speed after failureRestartDelay seconds. Other components
 * reach it through the static Instance, and UI, launcher and audio references are skipped when
 * unassigned.
 */
using UnityEngine;

public class TcGameManager : MonoBehaviour
{
    [Header("游戏设置")]
    public int currentScore = 0;
    public int currentDifficulty = 1;
    public float baseRotationSpeed = 30f;
    public float failureRestartDelay = 1.5f;
    
    [Header("组件引用")]
    public TcUIManager uiManager;
    public TcLauncher launcher;
    public TcAudioManager audioManager;
    /// <summary>
    /// Indexed by difficulty minus one, so slot 0 is level 1. An empty slot leaves that level with
    /// no obstacle, because the previous one is still destroyed first.
    /// </summary>
    public GameObject[] obstaclePrefabs = new GameObject[10];
    public Transform obstacleParent;
    
    [Header("游戏状态")]
    public bool isGameActive = false;
    public bool isGameStarted = false;
    
    private GameObject currentObstacle;
    
    public static TcGameManager Instance { get; private set; }
    
    private void Awake()
    {
        // The first instance keeps Instance, and a later copy destroys its whole GameObject.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        InitializeGame();
    }
    
    private void Update()
    {
        HandleInput();
    }
    
    private void InitializeGame()
    {
        currentScore = 0;
        currentDifficulty = 1;
        isGameActive = false;
        isGameStarted = false;
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateDifficulty(currentDifficulty);
        }
        
        if (audioManager != null)
        {
            audioManager.PlayBackgroundMusic();
        }
    }
    
    public void StartGame()
    {
        isGameActive = true;
        isGameStarted = true;
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        if (launcher != null)
        {
            launcher.StartRotation();
        }
        
        SpawnObstacle();
    }
    
    private void HandleInput()
    {
        // Taps are ignored before StartGame and during the failure delay.
        if (!isGameActive) return;
        
        if (Input.GetMouseButtonDown(0) || (Input.touchCount > 0 && Input.GetTouch(0).phase == TouchPhase.Began))
        {
            if (launcher != null)
            {
                launcher.FireBullet();
            }
            
            if (audioManager != null)
            {
                audioManager.PlayShootSound();
            }
        }
    }
    
    public void AddScore()
    {
        currentScore++;
        CheckDifficultyIncrease();
        
        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateDifficulty(currentDifficulty);
        }
        
        if (audioManager != null)
        {
            audioManager.PlayScoreSound();
        }
        
        UpdateLauncherSpeed();
    }
    
    private void CheckDifficultyIncrease()
    {
        // Integer division capped at 10: scores 0–4 give 1, 5–9 give 2, and 45 and up give 10.
        // Only a rise spawns a new obstacle, so currentDifficulty stays in 1..10 and the prefab
        // index stays in 0..9.
        int newDifficulty = Mathf.Min(10, (currentScore / 5) + 1);
        
        if (newDifficulty > currentDifficulty)
        {
            currentDifficulty = newDifficulty;
            Debug.Log($"难度提升到: {currentDifficulty}");
            SpawnObstacle();
        }
    }
    
    private void UpdateLauncherSpeed()
    {
        if (launcher != null)
        {
            // Grows by one unit per point with no cap: a base of 30 at score 7 gives 37 degrees
            // per second.
            float newSpeed = baseRotationSpeed + currentScore;
            launcher.SetRotationSpeed(newSpeed);
        }
    }
    
    private void SpawnObstacle()
    {
        if (currentObstacle != null)
        {
            Destroy(currentObstacle);
        }
        
        if (obstaclePrefabs[currentDifficulty - 1] != null)
        {
            currentObstacle = Instantiate(obstaclePrefabs[currentDifficulty - 1], obstacleParent);
            
            TcObstacle obstacle = currentObstacle.GetComponent<TcObstacle>();
            if (obstacle != null)
            {
                obstacle.Initialize();
            }
        }
    }
    
    public void GameOver()
    {
        isGameActive = false;
        
        if (audioManager != null)
        {
            audioManager.PlayFailSound();
        }
        
        if (launcher != null)
        {
            launcher.StopRotation();
        }
        
        // Invoked by method name, so renaming RestartGame breaks the restart. CancelInvoke in
        // OnDestroy drops a pending one.
        Invoke("RestartGame", failureRestartDelay);
    }
    
    /// <summary>
    /// Leaves isGameStarted set and the game panel showing, and puts the launcher speed straight
    /// back to the base value.
    /// </summary>
    private void RestartGame()
    {
        currentScore = 0;
        currentDifficulty = 1;
        
        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
            uiManager.UpdateDifficulty(currentDifficulty);
        }
        
        SpawnObstacle();
        
        if (launcher != null)
        {
            launcher.SetRotationSpeed(baseRotationSpeed);
            launcher.StartRotation();
        }
        
        isGameActive = true;
    }
    
    private void OnDestroy()
    {
        CancelInvoke();
        
        if (Instance == this)
        {
            Instance = null;
        }
        
        if (audioManager != null)
        {
            audioManager.StopAllAudio();
        }
    }
    
    /// <summary>
    /// Pausing stops the launcher only during an active round, while resuming restarts it whenever
    /// StartGame has run.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            if (isGameActive && launcher != null)
            {
                launcher.StopRotation();
            }
        }
        else
        {
            if (isGameStarted && launcher != null)
            {
                launcher.StartRotation();
            }
        }
    }
}
