/*
 * Runs one game session: it tracks distance and coin count, moves between start menu, playing and
 * game over, and unlocks achievements with sound and UI feedback. Awake publishes the static
 * Instance, fills unassigned scene references, seeds default achievements, prepares an AudioSource
 * and resets to the start menu. The same reset runs after every scene load. StartGame clears the
 * counters and flags and turns on player control and spawning. From then on, Update accumulates
 * distance and checks achievements on a frame schedule, while CollectCoin checks them at once.
 * EndGame, or a pause or focus loss while playing, stops control and spawning and shows the
 * game-over UI.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.SceneManagement;

public class GlGameManager : MonoBehaviour
{
    /// <summary>
    /// Every Awake overwrites this, so the manager that ran Awake last is the one returned.
    /// </summary>
    public static GlGameManager Instance { get; private set; }
    
    [SerializeField]
    private GlPlayerController playerController;
    
    [SerializeField]
    private GlObstacleSpawner obstacleSpawner;
    
    [SerializeField]
    private GlRoadController roadController;
    
    [SerializeField]
    private GlUIManager uiManager;
    
    /// <summary>
    /// Distance units added per second while Playing. At 5, the 100-unit achievement is reached
    /// after 20 seconds of play.
    /// </summary>
    [SerializeField]
    private float distancePerSecond = 5f;
    
    private float distanceTraveled = 0f;
    
    private int coinCount = 0;
    
    [Header("音效设置")]
    [SerializeField]
    private AudioSource audioSource;
    
    [SerializeField]
    [Range(0f, 1f)]
    private float soundVolume = 0.7f;
    
    [SerializeField]
    private AudioClip coinSound;
    
    [SerializeField]
    private AudioClip crashSound;
    
    [SerializeField]
    private AudioClip achievementSound;
    
    /// <summary>
    /// Seeded with defaults only when empty. The unlocked flags are cleared by both ResetGameState
    /// and StartGame, so progress lasts for a single run.
    /// </summary>
    [SerializeField]
    private List<Achievement> achievements = new List<Achievement>();
    
    [Header("移动设备优化")]
    [SerializeField]
    private bool enableMobileOptimizations = true;
    
    [SerializeField]
    private int targetFrameRate = 60;
    
    // Android返回键相关变量
    private bool backKeyPressed = false;
    private float backKeyPressTime = 0f;
    private const float BACK_KEY_DOUBLE_PRESS_TIME = 2f;
    
    public GameState CurrentState { get; private set; }
    
    /// <summary>
    /// CheckAchievements only recognises the type values "distance" and "coin", so any other type
    /// never unlocks. The threshold is compared with &gt;=.
    /// </summary>
    [System.Serializable]
    private class Achievement
    {
        public string type;
        public int threshold;
        public string message;
        public bool unlocked;
    }
    
    public enum GameState
    {
        StartMenu,
        Playing,
        GameOver
    }
    
    /// <summary>
    /// References are resolved and achievements seeded before ResetGameState, because the reset
    /// pushes state to uiManager and clears the achievement flags.
    /// </summary>
    private void Awake()
    {
        Instance = this;
        
        // 移动设备优化
        InitializeMobileOptimizations();
        
        FindMissingReferences();
        
        InitializeAchievements();
        
        InitializeAudio();
        
        ResetGameState();
        
        // The matching unsubscribe in OnDestroy keeps this static event from calling into a
        // destroyed manager.
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    private void OnDestroy()
    {
        // 取消场景加载事件监听
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }
    
    /// <summary>
    /// Runs only when enabled. It caps the frame rate, limits input to a single touch, keeps the
    /// screen from sleeping and forces a garbage collection.
    /// </summary>
    private void InitializeMobileOptimizations()
    {
        if (enableMobileOptimizations)
        {
            Application.targetFrameRate = targetFrameRate;
            Input.multiTouchEnabled = false;
            Screen.sleepTimeout = SleepTimeout.NeverSleep;
            
            System.GC.Collect();
        }
    }
    
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        ResetGameState();
    }
    
    /// <summary>
    /// Returns to StartMenu without enabling the player or the spawner. The UI receives the menu
    /// state and a zero distance.
    /// </summary>
    private void ResetGameState()
    {
        distanceTraveled = 0f;
        coinCount = 0;
        
        // 重置状态但不立即开始游戏
        CurrentState = GameState.StartMenu;
        
        // 重置成就
        foreach (Achievement achievement in achievements)
        {
            achievement.unlocked = false;
        }
        
        // 更新UI显示，显示开始菜单
        if (uiManager != null)
        {
            uiManager.UpdateUI(CurrentState);
            uiManager.UpdateDistanceText(distanceTraveled);
        }
    }
    
    /// <summary>
    /// Looks for a source in three places: the serialized one, then one on this GameObject, then a
    /// newly added component. The volume is applied only here.
    /// </summary>
    private void InitializeAudio()
    {
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
        
        // 设置音效源属性
        audioSource.playOnAwake = false;
        audioSource.volume = soundVolume;
    }
    
    /// <summary>
    /// Each missing reference is searched for once. If none is found, an error is logged and the
    /// field stays null, and the later uses of player, spawner and UI all check for null first.
    /// </summary>
    private void FindMissingReferences()
    {
        if (playerController == null)
        {
            playerController = FindObjectOfType<GlPlayerController>();
            if (playerController == null)
            {
                Debug.LogError("找不到玩家控制器！请确保场景中有GlPlayerController组件");
            }
        }
        
        if (obstacleSpawner == null)
        {
            obstacleSpawner = FindObjectOfType<GlObstacleSpawner>();
            if (obstacleSpawner == null)
            {
                Debug.LogError("找不到障碍物生成器！请确保场景中有GlObstacleSpawner组件");
            }
        }
        
        if (roadController == null)
        {
            roadController = FindObjectOfType<GlRoadController>();
            if (roadController == null)
            {
                Debug.LogError("找不到道路控制器！请确保场景中有GlRoadController组件");
            }
        }
        
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<GlUIManager>();
            if (uiManager == null)
            {
                Debug.LogError("找不到UI管理器！请确保场景中有GlUIManager组件");
            }
        }
    }
    
    /// <summary>
    /// Defaults are added only when the Inspector list is empty, so any entries set there replace
    /// all of these. ShowAchievement receives the messages as written.
    /// </summary>
    private void InitializeAchievements()
    {
        if (achievements.Count == 0)
        {
            achievements.Add(new Achievement { type = "distance", threshold = 100, message = "成就解锁：初级司机   行驶100米" });
            achievements.Add(new Achievement { type = "distance", threshold = 300, message = "成就解锁：初级司机   行驶300米" });
            achievements.Add(new Achievement { type = "distance", threshold = 500, message = "成就解锁：中级司机   行驶500米" });
            achievements.Add(new Achievement { type = "distance", threshold = 800, message = "成就解锁：熟练司机   行驶800米" });
            achievements.Add(new Achievement { type = "distance", threshold = 1000, message = "成就解锁：专业司机   行驶1000米" });
            achievements.Add(new Achievement { type = "distance", threshold = 2000, message = "成就解锁：专家司机   行驶2000米" });
            achievements.Add(new Achievement { type = "distance", threshold = 5000, message = "成就解锁：中级车神   行驶5000米" });
            achievements.Add(new Achievement { type = "distance", threshold = 10000, message = "成就解锁：秋名山车神   行驶10000米" });
            
            achievements.Add(new Achievement { type = "coin", threshold = 10, message = "成就解锁：小钱袋   收集10个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 30, message = "成就解锁：铜板收藏家   收集30个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 50, message = "成就解锁：金猪储蓄家   收集50个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 80, message = "成就解锁：小小银行家   收集80个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 100, message = "成就解锁：黄金宫殿主   收集100个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 200, message = "成就解锁：金币魔法使   收集200个金币" });
            achievements.Add(new Achievement { type = "coin", threshold = 500, message = "成就解锁：财富小神仙   收集500个金币" });
        }
    }
    
    private void Update()
    {
        // 处理Android返回键
        HandleAndroidBackKey();
        
        // Distance grows by distancePerSecond × deltaTime, so it does not depend on frame rate. At
        // 60 fps and 5 units/s, each frame adds about 0.083.
        if (CurrentState == GameState.Playing)
        {
            distanceTraveled += distancePerSecond * Time.deltaTime;
            
            // 性能优化：每10帧更新一次UI
            if (uiManager != null && Time.frameCount % 10 == 0)
            {
                uiManager.UpdateDistanceText(distanceTraveled);
            }
            
            // 性能优化：每30帧检查一次成就
            if (Time.frameCount % 30 == 0)
            {
                CheckAchievements();
            }
        }
    }
    
    private void HandleAndroidBackKey()
    {
    }
    
    /// <summary>
    /// Repeats the counter and flag reset so a restart without a scene reload begins fresh. The
    /// state becomes Playing only after control and spawning are switched on.
    /// </summary>
    public void StartGame()
    {
        distanceTraveled = 0f;
        coinCount = 0;
        
        foreach (Achievement achievement in achievements)
        {
            achievement.unlocked = false;
        }
        
        if (playerController != null)
        {
            playerController.EnableControl(true);
        }
        
        if (obstacleSpawner != null)
        {
            obstacleSpawner.StartSpawning();
        }
        
        CurrentState = GameState.Playing;
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.UpdateUI(CurrentState);
        }
        
        // 清理内存
        if (enableMobileOptimizations)
        {
            System.GC.Collect();
        }
    }
    
    /// <summary>
    /// Does not check the current state, so each call plays the crash sound again.
    /// </summary>
    public void EndGame()
    {
        if (playerController != null)
        {
            playerController.EnableControl(false);
        }
        
        if (obstacleSpawner != null)
        {
            obstacleSpawner.StopSpawning();
        }
        
        CurrentState = GameState.GameOver;
        
        // 播放碰撞音效
        PlaySound(crashSound);
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.UpdateUI(CurrentState);
            // Pushes the exact final distance, since the last throttled Update refresh may have
            // been skipped.
            uiManager.UpdateDistanceText(distanceTraveled);
        }
        
        // 清理内存
        if (enableMobileOptimizations)
        {
            System.GC.Collect();
        }
    }
    
    /// <summary>
    /// Counts the coin whatever the state is, and checks achievements at once instead of waiting
    /// for the 30-frame schedule.
    /// </summary>
    public void CollectCoin()
    {
        coinCount++;
        
        // 播放金币音效
        PlaySound(coinSound);
        
        // 检查成就
        CheckAchievements();
    }
    
    /// <summary>
    /// Walks the list in order and unlocks at most one achievement per call. Example: with distance
    /// at 350 and nothing unlocked, one call unlocks the 100 entry; the next check unlocks 300.
    /// </summary>
    private void CheckAchievements()
    {
        foreach (Achievement achievement in achievements)
        {
            if (!achievement.unlocked)
            {
                bool conditionMet = false;
                
                if (achievement.type == "distance" && distanceTraveled >= achievement.threshold)
                {
                    conditionMet = true;
                }
                else if (achievement.type == "coin" && coinCount >= achievement.threshold)
                {
                    conditionMet = true;
                }
                
                if (conditionMet)
                {
                    achievement.unlocked = true;
                    
                    // 播放成就音效
                    PlaySound(achievementSound);
                    
                    if (uiManager != null)
                    {
                        uiManager.ShowAchievement(achievement.message);
                    }
                    
                    // 每次只解锁一个成就
                    break;
                }
            }
        }
    }
    
    /// <summary>
    /// PlayOneShot lets clips overlap. A null clip logs a warning, while a null source with a clip
    /// stays silent.
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
        else if (clip == null)
        {
            Debug.LogWarning("尝试播放空的音频剪辑！请在Inspector中设置音效");
        }
    }
    
    
    
    /// <summary>
    /// A pause during play ends the run instead of suspending it.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && CurrentState == GameState.Playing)
        {
            EndGame();
        }
    }
    
    /// <summary>
    /// If a focus loss and a pause both arrive, the second one sees GameOver, so EndGame runs only
    /// once.
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && CurrentState == GameState.Playing)
        {
            EndGame();
        }
    }
}
