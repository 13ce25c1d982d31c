/*
 * Runs a single persistent game controller that moves between Menu, Playing and GameOver,
 * switching panels, music and time scale on each change, plus an obstacle that patrols sideways
 * while play is on. While Playing, Update advances game time, raises speed, adds distance-based
 * score, checks milestone achievements and refreshes the score label. Other objects feed points in
 * through AddCoin and ObstacleAvoided. Achievement popups are spawned under a parent, tracked in a
 * list and destroyed after five real-time seconds. A scene unload or ExitGame resets all run data
 * through CleanupResources, and obstacles read currentState to decide whether to move.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class WJ_GameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake and cleared in OnDestroy or ExitGame, so callers must
    /// handle null.
    /// </summary>
    public static WJ_GameManager Instance { get; private set; }

    public enum GameState
    {
        Menu,
        Playing,
        GameOver
    }
        [SerializeField] public GameState currentState;

    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;   // 结束面板
    /// <summary>
    /// Seconds spent in Playing since the last StartGame or cleanup; it drives GetDifficulty.
    /// </summary>
    private float gameTime;

    [Header("玩家引用")]
    public WJ_PlayerController playerController;

    [Header("得分相关")]
    private float score;
    private float distanceTraveled;
    private int coinsCollected;
    public UnityEngine.UI.Text scoreText;
    public UnityEngine.UI.Text finalScoreText;

    [Header("成就系统")]
    public GameObject achievementPrefab;
    public Transform achievementParent;
    private int obstaclesAvoided;

    [Header("道路生成器")]
    public WJ_RoadGenerator roadGenerator;
    /// <summary>
    /// The last 100-metre milestone announced, so the same floored distance is not announced again
    /// on the following frames.
    /// </summary>
    private int lastDistanceAchievement;

    [Header("调试选项")]
    public bool autoStartGame = false;  // 是否自动开始游戏

    /// <summary>
    /// Keeps the first manager across scene loads and destroys any later copy, so one set of score
    /// and state survives; only the survivor subscribes to sceneUnloaded.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 注册场景卸载事件
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// With autoStartGame the first run is started a frame later by the coroutine; otherwise the
    /// game opens on the menu.
    /// </summary>
    private void Start()
    {
        // 初始化游戏状态 - 默认进入菜单界面
        if (autoStartGame)
        {
            StartCoroutine(AutoStartGameCoroutine());
        }
        else
        {
            SetGameState(GameState.Menu);
        }
    }

    /// <summary>
    /// Game time, speed and score freeze outside Playing, while achievement list pruning and
    /// back-key handling run in every state.
    /// </summary>
    private void Update()
    {
        if (currentState == GameState.Playing)
        {
            // 更新游戏时间
            gameTime += Time.deltaTime;
            UpdateGameSpeed();
            UpdateScore();
            UpdateUI();
        }
        
        // 定期清理已销毁的成就对象
        CleanupDestroyedAchievements();
        
        // 处理Android后退键逻辑
        HandleAndroidBackKey();
    }

    private void HandleAndroidBackKey()
    {
    }
    
    /// <summary>
    /// Uses real time so the half-second wait still ends while GameOver holds the time scale at 0.
    /// </summary>
    private System.Collections.IEnumerator ResetBackKeyProcessing()
    {
        // 500毫秒后重新允许处理后退键（在UI处于稳定状态时）
        yield return new WaitForSecondsRealtime(0.5f);
        canProcessBackKey = true;
    }

    /// <summary>
    /// Each state shows its panel through WJ_UIManager when one exists, otherwise toggles the three
    /// panels directly, skipping any left unassigned. Menu and Playing run time at normal speed,
    /// while GameOver sets the time scale to 0, which stops anything driven by Time.deltaTime.
    /// </summary>
    public void SetGameState(GameState newState)
    {
        currentState = newState;
        
        switch (currentState)
        {
            case GameState.Menu:
                // 通过UI管理器管理界面显示
                if (WJ_UIManager.Instance != null)
                {
                    WJ_UIManager.Instance.ShowMenuPanel();
                }
                else
                {
                    // 备用方案
                    SafeSetPanelActive(startPanel, true);
                    SafeSetPanelActive(gamePanel, false);
                    SafeSetPanelActive(gameOverPanel, false);
                }
                Time.timeScale = 1f;
                
                // 菜单界面暂停背景音乐
                if (WJ_AudioManager.Instance != null)
                {
                    WJ_AudioManager.Instance.PauseBackgroundMusic();
                }
                break;
                
            case GameState.Playing:
                // 通过UI管理器管理界面显示
                if (WJ_UIManager.Instance != null)
                {
                    WJ_UIManager.Instance.ShowGamePanel();
                }
                else
                {
                    // 备用方案
                    SafeSetPanelActive(startPanel, false);
                    SafeSetPanelActive(gamePanel, true);
                    SafeSetPanelActive(gameOverPanel, false);
                }
                Time.timeScale = 1f;
                
                // 游戏开始时恢复背景音乐
                if (WJ_AudioManager.Instance != null)
                {
                    WJ_AudioManager.Instance.ResumeBackgroundMusic();
                }
                break;
                
            case GameState.GameOver:
                // 通过UI管理器管理界面显示
                if (WJ_UIManager.Instance != null)
                {
                    WJ_UIManager.Instance.ShowGameOverPanel();
                }
                else
                {
                    // 备用方案
                    SafeSetPanelActive(startPanel, false);
                    SafeSetPanelActive(gamePanel, false);
                    SafeSetPanelActive(gameOverPanel, true);
                }
                Time.timeScale = 0f;
                
                // 更新最终得分显示
                if (finalScoreText != null)
                {
                    // The score is floored for display, so 123.9 shows as 123.
                    finalScoreText.text = " " + Mathf.FloorToInt(score).ToString();
                }
                
                break;
        }
    }
    
    private void SafeSetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    /// <summary>
    /// Resets the run counters before switching to Playing, then resets the player and road;
    /// gameSpeed goes back to 10 here, which CleanupResources does not do.
    /// </summary>
    public void StartGame()
    {
        // 重置游戏数据
        score = 0f;
        distanceTraveled = 0f;
        coinsCollected = 0;
        obstaclesAvoided = 0;
        gameSpeed = 10f;
        gameTime = 0f;  // 重置游戏时间
        lastDistanceAchievement = 0;

        // 开始游戏
        SetGameState(GameState.Playing);

        // 重置玩家和道路
        if (playerController != null)
        {
            playerController.ResetPlayer();
        }
        
        if (roadGenerator != null)
        {
            roadGenerator.ResetRoad();
        }
    }

    /// <summary>
    /// Plays the failure sound, then freezes the game and shows the final score through
    /// SetGameState.
    /// </summary>
    public void GameOver()
    {
        // 播放失败音效
        if (WJ_AudioManager.Instance != null)
        {
            WJ_AudioManager.Instance.PlayGameOverSound();
        }
        
        SetGameState(GameState.GameOver);
    }

    public void RestartGame()
    {
        StartGame();
    }

    /// <summary>
    /// With the defaults, speed climbs 0.1 per second from 10 and reaches 30 after about 200
    /// seconds of play; once it is at or above maxGameSpeed it stops growing.
    /// </summary>
    private void UpdateGameSpeed()
    {
        // 随时间逐渐增加游戏速度
        if (gameSpeed < maxGameSpeed)
        {
            gameSpeed += speedIncreaseRate * Time.deltaTime;
        }
    }

    /// <summary>
    /// Distance and score grow by gameSpeed per second only while the player is past z = 0; at
    /// speed 10 and 60 frames per second, each frame adds about 0.167. Achievements are checked
    /// only on these frames.
    /// </summary>
    private void UpdateScore()
    {
        // 基于玩家前进距离增加分数
        if (playerController != null && playerController.transform.position.z > 0)
        {
            // 每米得1分，考虑游戏速度影响
            score += Time.deltaTime * gameSpeed;
            distanceTraveled += Time.deltaTime * gameSpeed;
            
            // 检查成就解锁
            CheckAchievements();
        }
    }

    private void UpdateUI()
    {
        if (scoreText != null)
        {
            scoreText.text = $"分数: {Mathf.FloorToInt(score)}";
        }
    }

    /// <summary>
    /// Each coin adds 10 points and a popup on top of the distance score.
    /// </summary>
    public void AddCoin()
    {
        coinsCollected++;
        score += 10f;  // 每个金币+10分
        
        // 播放金币音效
        if (WJ_AudioManager.Instance != null)
        {
            WJ_AudioManager.Instance.PlayCoinSound();
        }
        
        // 显示金币奖励成就
        ShowAchievement("收集了一枚金币! +10分");
    }

    /// <summary>
    /// Adds 5 points per obstacle; the count also feeds the ten-obstacle bonus in
    /// CheckAchievements.
    /// </summary>
    public void ObstacleAvoided()
    {
        obstaclesAvoided++;
        score += 5f;  // 每次成功躲避+5分
    }

    private void CheckAchievements()
    {
        // 每跑100米获得成就
        int currentDistance = Mathf.FloorToInt(distanceTraveled);
        // A milestone fires only when the floored distance is an exact multiple of 100. At speed
        // 10 the floored value stays at 100 for several frames, and lastDistanceAchievement limits
        // the popup to one.
        if (currentDistance > 0 && currentDistance % 100 == 0)
        {
            if (currentDistance != lastDistanceAchievement)
            {
                ShowAchievement($"跑了 {currentDistance} 米!");
                lastDistanceAchievement = currentDistance;
            }
        }
        
        // 躲避障碍物成就
        if (obstaclesAvoided >= 10)
        {
            // Once ten avoided obstacles have piled up, the 50-point bonus is paid and the counter
            // restarts from 0, so the twentieth triggers it again.
            ShowAchievement("连续躲避10个障碍物! +50分");
            score += 50f;
            obstaclesAvoided = 0;
        }
    }

    private System.Collections.Generic.List<GameObject> activeAchievements = new System.Collections.Generic.List<GameObject>();
    
    /// <summary>
    /// Nothing is shown when the prefab or parent is unassigned. Text goes through
    /// WJ_AchievementPrefab when present, otherwise into the first child Text found.
    /// </summary>
    private void ShowAchievement(string achievementText)
    {
        if (achievementPrefab != null && achievementParent != null)
        {
            GameObject achievement = Instantiate(achievementPrefab, achievementParent);
            
            // 如果成就预制体有自定义脚本，通过脚本设置文本
            WJ_AchievementPrefab achievementScript = achievement.GetComponent<WJ_AchievementPrefab>();
            if (achievementScript != null)
            {
                achievementScript.SetAchievementText(achievementText);
            }
            else
            {
                // 如果没有自定义脚本，尝试直接设置文本组件
                UnityEngine.UI.Text textComponent = achievement.GetComponentInChildren<UnityEngine.UI.Text>();
                if (textComponent != null)
                {
                    textComponent.text = achievementText;
                }
            }
            
            // 跟踪激活的成就对象
            activeAchievements.Add(achievement);
            
            // 安全机制：5秒后强制销毁预制体
            StartCoroutine(EnsureAchievementCleanup(achievement, 5f));
        }
    }
    
    /// <summary>
    /// Waits in real time so popups still vanish while GameOver holds the time scale at 0. The null
    /// check uses Unity's destroyed-object test, so an object already destroyed is skipped.
    /// </summary>
    private System.Collections.IEnumerator EnsureAchievementCleanup(GameObject achievementObj, float maxTime)
    {
        // 等待最大时间后强制清理
        yield return new WaitForSecondsRealtime(maxTime);
        
        if (achievementObj != null)
        {
            // 从活跃列表中移除
            activeAchievements.Remove(achievementObj);
            // 强制销毁预制体
            Destroy(achievementObj);
        }
    }

    /// <summary>
    /// For example, after 75 seconds of play with the default 30-second interval, the result is 2.
    /// </summary>
    public int GetDifficulty()
    {
        // 基于时间计算难度，每个间隔增加一个难度等级
        return Mathf.FloorToInt(gameTime / difficultyIncreaseInterval);
    }

    // 清理游戏资源
    public void CleanupResources()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理游戏状态
        SetGameState(GameState.Menu);
        
        // 重置游戏数据
        if (roadGenerator != null)
        {
            // Runs on every scene unload as well as from ExitGame, returning to the menu state
            // with all run counters at zero.
            roadGenerator.ResetRoad();
        }
        
        if (playerController != null)
        {
            playerController.ResetPlayer();
        }
        
        // 重置成就系统
        CleanupAllAchievements();
        
        // 重置游戏参数

        gameTime = 0f;
        
        score = 0f;
        distanceTraveled = 0f;
        coinsCollected = 0;
        obstaclesAvoided = 0;
        lastDistanceAchievement = 0;

        
        // 恢复时间缩放
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Walks the list backwards and destroys each live popup. This is needed because
    /// StopAllCoroutines in CleanupResources cancels their timed cleanup.
    /// </summary>
    private void CleanupAllAchievements()
    {
        // 销毁所有已生成的成就
        for (int i = activeAchievements.Count - 1; i >= 0; i--)
        {
            if (activeAchievements[i] != null)
            {
                Destroy(activeAchievements[i]);
            }
        }
        activeAchievements.Clear();
    }

    /// <summary>
    /// Subscribed only by the instance that survived Awake, so each unloaded scene resets the
    /// persistent manager.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        CleanupResources();
    }
    
    // 添加一个方法用于清理所有引用和资源
    public void ExitGame()
    {
        // After cleanup the instance is released before destruction; OnDestroy then removes the
        // sceneUnloaded handler.
        CleanupResources();
        Instance = null;
        Destroy(gameObject);
    }
    
    private void OnDestroy()
    {
        // 注销场景卸载事件
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // A duplicate destroyed in Awake also runs this; the check leaves the surviving Instance
        // in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    private System.Collections.IEnumerator AutoStartGameCoroutine()
    {
        // Waiting one frame lets other objects run Start before StartGame resets the player and
        // road.
        yield return null; // 等待一帧确保所有系统都初始化完成
        StartGame();
    }
    
    // 定期清理已销毁成就对象的引用
    private void CleanupDestroyedAchievements()
    {
        // Every 300 frames, drops entries whose objects were destroyed outside
        // EnsureAchievementCleanup. Iterating backwards keeps RemoveAt from shifting entries not
        // yet visited.
        if (Time.frameCount % 300 == 0) // 每300帧执行一次清理
        {
            for (int i = activeAchievements.Count - 1; i >= 0; i--)
            {
                if (activeAchievements[i] == null) // Unity的null检查能检测到已销毁对象
                {
                    activeAchievements.RemoveAt(i);
                }
            }
        }
    }
    
    [Header("游戏参数")]
    public float gameSpeed = 10f;
    public float speedIncreaseRate = 0.1f;
    public float maxGameSpeed = 30f;
    public float difficultyIncreaseInterval = 30f;  // 难度级别增加间隔（秒）
    private bool canProcessBackKey = true; // 防止重复处理后退键

}

// 移动障碍物脚本
public class WJ_MovingObstacle : MonoBehaviour
{
    /// <summary>
    /// Swing speed in units per second along the object's local x axis.
    /// </summary>
    public float speed = 2f;
    public float moveRange = 4f;  // 移动范围限制
    public Vector3 startPosition;
    private float direction = 1f;
    /// <summary>
    /// Distance covered on the current leg; it resets whenever the direction flips.
    /// </summary>
    private float totalMoved = 0f;

    private void Start()
    {
        // An unset start position is taken from wherever the obstacle was placed.
        if (startPosition == Vector3.zero)
        {
            startPosition = transform.position;
        }
        
        // 随机初始方向
        direction = Random.value > 0.5f ? 1f : -1f;
    }

    private void Update()
    {
        // 只在游戏进行时移动
        if (WJ_GameManager.Instance != null && WJ_GameManager.Instance.currentState == WJ_GameManager.GameState.Playing)
        {
            MoveObstacle();
        }
    }

    /// <summary>
    /// Example with speed 2 and moveRange 4: each leg lasts about 2 seconds, so the obstacle swings
    /// between its start and a point 4 units to one side, with the side picked by the random first
    /// direction. The frame that reaches the range still moves the old way, and the turn shows on
    /// the next frame.
    /// </summary>
    private void MoveObstacle()
    {
        // 计算这帧的移动距离
        float moveDistance = speed * Time.deltaTime * direction;
        
        // 累计移动距离
        totalMoved += Mathf.Abs(moveDistance);
        
        // 如果超过了移动范围，改变方向
        if (totalMoved >= moveRange)
        {
            direction *= -1;
            totalMoved = 0f;  // 重置累积距离
        }
        
        // 移动对象
        transform.Translate(moveDistance, 0, 0);
    }

    /// <summary>
    /// Returns to startPosition with a fresh random direction and an empty leg, so the swing starts
    /// over as it does in Start.
    /// </summary>
    public void ResetObstacle()
    {
        transform.position = startPosition;
        direction = Random.value > 0.5f ? 1f : -1f;  // 重置时重新随机方向
        totalMoved = 0f;  // 重置移动距离
    }
}
