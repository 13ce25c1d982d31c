/*
 * Central singleton holding game state, level number and score, and steering BwUIManager and
 * BwLevelManager through the game flow. Start resets to level 1 in the Start state and shows the
 * start panel. StartGame or RestartGame switch to Playing and ask the level manager to spawn
 * enemies. BwLevelManager calls LevelWin when a level is cleared, which adds a bonus and schedules
 * NextLevel 1.5 s later; BwPlayer calls GameLose when hit. Other scripts read currentState every
 * frame to decide whether to act.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class BwGameManager : MonoBehaviour
{
    /// <summary>
    /// Assigned in Awake, so other scripts should read it from Start onward; it becomes null again
    /// when this object is destroyed.
    /// </summary>
    public static BwGameManager Instance { get; private set; }
    
    public enum GameState
    {
        Start,
        Playing,
        Win,
        Lose
    }
    
    [Header("游戏状态")]
    public GameState currentState;
    [Header("游戏数据")]
    public int currentLevel = 1;
    public int totalScore = 0;
    
    [Header("组件引用")]
    public BwPlayer player;
    
    [Header("音效设置")]
    public AudioClip backgroundMusic;
    public AudioClip winSound;
    public AudioClip loseSound;
    public AudioClip enemyDeathSound;
    
    [Header("屏幕适配")]
    public bool enableScreenAdaptation = true;
    
    private BwUIManager uiManager;
    private BwLevelManager levelManager;
    private AudioSource musicSource;
    private AudioSource effectSource;
    private BwSimpleScreenAdapter screenAdapter;
    
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second manager destroys its own object and returns, leaving the first as the
            // single instance.
            Destroy(gameObject);
            return;
        }
        
        // 初始化屏幕适配
        if (enableScreenAdaptation)
        {
            InitializeScreenAdaptation();
        }
    }
    
    void Start()
    {
        InitializeGame();
    }
    
    void Update()
    {
        // ESC键退出游戏
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            QuitGame();
        }
    }
    
    void InitializeScreenAdaptation()
    {
        // 查找屏幕适配组件
        screenAdapter = FindObjectOfType<BwSimpleScreenAdapter>();
        
        // 如果没有找到屏幕适配组件，创建一个
        if (screenAdapter == null)
        {
            GameObject adapterObj = new GameObject("ScreenAdapter");
            screenAdapter = adapterObj.AddComponent<BwSimpleScreenAdapter>();
        }
    }
    
    /// <summary>
    /// Every enemy and arrow goes with the manager, and CancelInvoke drops a pending NextLevel
    /// call.
    /// </summary>
    void OnDestroy()
    {
        // 清理场景中的敌人和弓箭
        ClearScene();
        
        // 确保停止所有可能的 Invoke 和协程
        CancelInvoke();
        StopAllCoroutines();
        
        // 清理所有引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    void InitializeGame()
    {
        // References are looked up once here; later null checks skip any that were not found.
        uiManager = FindObjectOfType<BwUIManager>();
        levelManager = FindObjectOfType<BwLevelManager>();
        player = FindObjectOfType<BwPlayer>();
        
        InitializeAudio();
        
        currentLevel = 1;
        totalScore = 0;
        currentState = GameState.Start;
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
        
        PlayBackgroundMusic();
    }
    
    void InitializeAudio()
    {
        // 背景音乐
        GameObject musicObj = new GameObject("BackgroundMusic");
        // Both audio objects are children of the manager, so they live and are destroyed with it.
        musicObj.transform.SetParent(this.transform);
        musicSource = musicObj.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.volume = 0.4f;
        
        // 音效（包括射击音效和死亡音效）
        GameObject effectObj = new GameObject("SoundEffects");
        effectObj.transform.SetParent(this.transform);
        effectSource = effectObj.AddComponent<AudioSource>();
        effectSource.loop = false;
        effectSource.volume = 0.56f;
    }
    
    void PlayBackgroundMusic()
    {
        if (musicSource != null && backgroundMusic != null)
        {
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }
    
    public void PlaySound(AudioClip sound)
    {
        if (effectSource != null && sound != null)
        {
            // PlayOneShot lets several effects overlap on the one source without cutting each
            // other off.
            effectSource.PlayOneShot(sound);
        }
    }
    
    // 敌人死亡音效方法
    public void PlayEnemyDeathSound()
    {
        PlaySound(enemyDeathSound);
    }
    
    //开始游戏
    public void StartGame()
    {
        currentState = GameState.Playing;
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        if (levelManager != null)
        {
            levelManager.StartLevel(currentLevel);
        }
    }
    
    //游戏胜利
    public void LevelWin()
    {
        // Only the first call while Playing counts, so the bonus and the scheduled NextLevel
        // cannot happen twice.
        if (currentState != GameState.Playing)
            return;
            
        currentState = GameState.Win;
        PlaySound(winSound);
        
        // 增加分数
        int levelScore = currentLevel * 100;
        totalScore += levelScore;
        
        if (uiManager != null)
        {
            uiManager.ShowWinPanel();
        }
        
        // 1.5秒后进入下一关
        Invoke("NextLevel", 1.5f);
    }
    
    //游戏失败
    public void GameLose()
    {
        // Works from any state other than Lose, including Win; a loss during the 1.5 s wait leaves
        // the state at Lose, and NextLevel's guard then stops the advance.
        if (currentState == GameState.Lose)
            return;
            
        currentState = GameState.Lose;
        PlaySound(loseSound);
        
        if (levelManager != null)
        {
            levelManager.StopLevel();
        }
        
        if (uiManager != null)
        {
            uiManager.ShowLosePanel();
        }
    }
    
    //下一关
    void NextLevel()
    {
        // If GameLose or RestartGame changed the state after LevelWin, the scheduled call returns
        // without doing anything.
        if (currentState != GameState.Win)
            return;
            
        currentLevel++;
        currentState = GameState.Playing;
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        UpdateLevelDisplay();
        
        if (levelManager != null)
        {
            levelManager.StartLevel(currentLevel);
        }
    }
    
    //重新开始游戏(清理场景)
    public void RestartGame()
    {
        // Enemies removed here do not go through Die, so they give no score and do not touch the
        // level manager's counters; StartLevel resets those counters anyway.
        ClearScene();
        
        currentLevel = 1;
        totalScore = 0;
        currentState = GameState.Playing;
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        if (levelManager != null)
        {
            levelManager.StartLevel(currentLevel);
        }
    }
    
    void ClearScene()
    {
        // 清除所有敌人
        BwEnemy[] enemies = FindObjectsOfType<BwEnemy>();
        // Destroy takes effect at the end of the frame, so these objects still exist while the
        // rest of the calling method runs.
        foreach (BwEnemy enemy in enemies)
        {
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
        
        // 清除所有弓箭
        BwArrow[] arrows = FindObjectsOfType<BwArrow>();
        foreach (BwArrow arrow in arrows)
        {
            if (arrow != null)
            {
                Destroy(arrow.gameObject);
            }
        }
    }
    
    public void AddScore(int points)
    {
        totalScore += points;
    }
    
    public void UpdateLevelDisplay()
    {
        if (uiManager != null)
        {
            uiManager.UpdateLevel(currentLevel);
        }
    }
    
    public void QuitGame()
    {
        // Application.Quit has no effect when running inside the Unity Editor.
        Application.Quit();
    }
}
