/*
 * Runs one round of the game from a single manager that survives scene loads. StartGame resets the
 * score, finds any missing UI, audio and player components, sets up the player and starts two
 * coroutines that spawn enemies and power-ups above the camera while isGameRunning stays true.
 * GameOver goes through StopGame, which clears that flag, stops the coroutines and destroys the
 * enemies, power-ups and bullets found in the scene; it then stores a new best score in
 * PlayerPrefs and shows the game-over panel. The player gets bullet instances from
 * GetBulletFromPool and reports points through AddScore. Once a second, time settings that have
 * drifted are set back.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class YzGameManager : MonoBehaviour
{
    /// <summary>
    /// Fallback spawn center when a spawn area is unset; Start fills it with this object's
    /// transform if it was left empty.
    /// </summary>
    [SerializeField] private Transform gameArea;
    /// <summary>
    /// GetRandomSpawnPosition uses only the x of these areas, because it always replaces y with a
    /// height taken from the camera.
    /// </summary>
    [SerializeField] private Transform enemySpawnArea;
    [SerializeField] private Transform powerUpSpawnArea;
    
    /// <summary>
    /// Each spawn coroutine waits a full interval before its first spawn, so with these defaults
    /// the first enemy appears 2 s and the first power-up 8 s after StartGame.
    /// </summary>
    [Header("游戏设置")]
    [SerializeField] private float enemySpawnInterval = 2f;
    [SerializeField] private float powerUpSpawnInterval = 8f;
    
    /// <summary>
    /// The spawn x is the center's x plus a random offset between -radius and radius, e.g. center 0
    /// with 2.1 gives x from -2.1 to 2.1.
    /// </summary>
    [Header("生成范围设置")]
    [SerializeField] private float spawnRangeRadius = 2.1f; // 生成范围半径
    
    /// <summary>
    /// The index picked from each prefab array is also passed to the spawned object's Initialize
    /// call.
    /// </summary>
    [Header("预制体引用")]
    [SerializeField] private GameObject[] enemyPrefabs;
    [SerializeField] private GameObject[] powerUpPrefabs;
    /// <summary>
    /// GetBulletPrefab returns blue when asked for blue and red otherwise.
    /// </summary>
    [SerializeField] private GameObject blueBulletPrefab;
    [SerializeField] private GameObject redBulletPrefab;
    
    /// <summary>
    /// These may be left empty in the Inspector; AutoFindManagers fills only the ones that are
    /// still null.
    /// </summary>
    [Header("管理器引用")]
    [SerializeField] private YzUIManager uiManager;
    [SerializeField] private YzAudioManager audioManager;
    [SerializeField] private YzPlayerController playerController;
    
    // 游戏状态
    private bool isGameRunning = false;
    /// <summary>
    /// Stored by SetEyeSelection and passed to the player's SetBulletType on StartGame, where true
    /// gives blue bullets.
    /// </summary>
    private bool isLeftEyeSelected = false;
    /// <summary>
    /// Handles are kept so that StartSpawning and StopSpawning stop exactly these coroutines; they
    /// are null while no spawning runs.
    /// </summary>
    private Coroutine enemySpawnCoroutine;
    private Coroutine powerUpSpawnCoroutine;
    
    // 分数系统
    private int currentScore = 0;
    /// <summary>
    /// Loaded from PlayerPrefs in Awake and raised only by UpdateHighScore.
    /// </summary>
    private int highScore = 0;
    
    /// <summary>
    /// Set by the first instance to wake and cleared by ClearInstance or by OnDestroy of that same
    /// instance.
    /// </summary>
    public static YzGameManager Instance { get; private set; }
    
    void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            // The first manager persists across scene loads and listens for them, so OnSceneLoaded
            // runs for every later load.
            Instance = this;
            DontDestroyOnLoad(gameObject);
            SceneManager.sceneLoaded += OnSceneLoaded;
        }
        else
        {
            // A duplicate returns before the settings and high-score steps, so it never
            // subscribes, changes global time settings or starts the time check.
            Destroy(gameObject);
            return;
        }
        
        // 移动设备优化设置
        SetupMobileOptimizations();
        
        // 加载最高分
        LoadHighScore();
    }
    
    /// <summary>
    /// 设置移动设备优化参数
    /// </summary>
    void SetupMobileOptimizations()
    {
        // 确保时间参数正确
        Time.fixedDeltaTime = 0.02f; // 50Hz FixedUpdate
        // A timeScale left at 0 would freeze WaitForSeconds in the spawn coroutines and every
        // movement scaled by deltaTime.
        Time.timeScale = 1f;
        
        // 设置目标帧率
        Application.targetFrameRate = 60;
        
        // 物理设置优化
        Physics2D.gravity = new Vector2(0, -9.81f);
        
        // 开始时间系统监控
        InvokeRepeating("CheckTimeSystem", 1f, 1f);
    }
    
    /// <summary>
    /// 检查时间系统状态
    /// </summary>
    void CheckTimeSystem()
    {
        // Called once per second through InvokeRepeating by name, so renaming this method stops
        // the check without a compile error. Any timeScale other than 1, including 0, is set back
        // to 1 at once, so a pause made by setting timeScale to 0 lasts at most about a second. A
        // frame delta of 0 or above 0.1 s (under 10 fps) only marks the state unhealthy, which
        // again sets timeScale and fixedDeltaTime; deltaTime itself can't be set.
        bool isHealthy = true;
        string issues = "";
        
        // 检查timeScale
        if (Time.timeScale <= 0 || Time.timeScale != 1f)
        {
            isHealthy = false;
            issues += $"timeScale异常({Time.timeScale}) ";
            Time.timeScale = 1f; // 强制修复
        }
        
        // 检查deltaTime
        if (Time.deltaTime <= 0 || Time.deltaTime > 0.1f)
        {
            isHealthy = false;
            issues += $"deltaTime异常({Time.deltaTime:F4}) ";
        }
        
        // 检查unscaledDeltaTime
        if (Time.unscaledDeltaTime <= 0 || Time.unscaledDeltaTime > 0.1f)
        {
            isHealthy = false;
            issues += $"unscaledDeltaTime异常({Time.unscaledDeltaTime:F4}) ";
        }
        
        if (!isHealthy)
        {
            // 强制修复时间系统
            Time.timeScale = 1f;
            Time.fixedDeltaTime = 0.02f;
        }
    }
    
    void Start()
    {
        // 设置默认游戏区域
        if (gameArea == null)
        {
            // Makes sure GetRandomSpawnPosition always has a fallback transform.
            gameArea = transform;
        }
    }
    
    /// <summary>
    /// 场景加载完成后的回调
    /// </summary>
    void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 检查是否是游戏场景
        if (scene.name == "yuzhoudazhan")
        {
            // 确保游戏状态重置
            isGameRunning = false;
            // Only the named scene resets the round, and the running flag is cleared first; a
            // later StartGame is needed to begin spawning again.
            StopSpawning();
            
            // 重新查找UI管理器（如果新场景中有）
            AutoFindManagers();
        }
    }
    
    /// <summary>
    /// 自动查找场景中的管理器
    /// </summary>
    void AutoFindManagers()
    {
        // References assigned in the Inspector or found earlier are kept. Components of an
        // unloaded scene compare equal to null after destruction under Unity's == operator, so
        // they are looked up again here.
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<YzUIManager>();
        }
        
        if (audioManager == null)
        {
            // 优先使用单例实例
            audioManager = YzAudioManager.Instance;
            // 如果单例不存在，再查找场景中的实例
            if (audioManager == null)
            {
                audioManager = FindObjectOfType<YzAudioManager>();
            }
        }
        
        if (playerController == null)
        {
            playerController = FindObjectOfType<YzPlayerController>();
        }
    }
    
    /// <summary>
    /// 设置眼睛选择
    /// </summary>
    public void SetEyeSelection(bool isLeftEye)
    {
        // Only stored; it reaches the player at the next StartGame.
        isLeftEyeSelected = isLeftEye;
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // 确保在开始新游戏前完全重置状态
        if (isGameRunning)
        {
            // Restarting while a round runs stops the old spawn coroutines before the new ones
            // start.
            StopSpawning();
            isGameRunning = false;
        }
        
        isGameRunning = true;
        currentScore = 0;
        
        // 确保找到所有管理器
        AutoFindManagers();
        
        // 验证游戏组件并显示警告
        ValidateGameComponents();
        
        // 初始化UI
        if (uiManager != null)
        {
            // The display is reset to 0 here because AddScore only updates it when points arrive.
            uiManager.UpdateScoreDisplay(currentScore);
        }
        else
        {
            Debug.LogError("【游戏开始】UI管理器未找到，无法更新分数显示！");
        }
        
        // 初始化玩家
        if (playerController != null)
        {
            // Colour is set before ResetPlayer; ResetPlayer clears power-ups and stats but leaves
            // the colour as set.
            playerController.SetBulletType(isLeftEyeSelected);
            playerController.ResetPlayer();
        }
        else
        {
            Debug.LogError("【游戏开始】玩家控制器未找到，游戏可能无法正常工作！");
        }
        
        // 开始背景音乐
        if (audioManager != null)
        {
            audioManager.PlayBackgroundMusic();
        }
        else
        {
            Debug.LogError("【游戏开始】音频管理器未找到，无法播放背景音乐！");
        }
        
        // 开始生成敌人和道具
        StartSpawning();
    }
    
    /// <summary>
    /// 验证游戏组件是否完整
    /// </summary>
    private void ValidateGameComponents()
    {
        // 只验证关键组件
        if (enemyPrefabs == null || enemyPrefabs.Length == 0)
        {
            // These checks only log; the round still starts, and each spawn call checks its array
            // again.
            Debug.LogError("敌人预制体数组为空！请在Inspector中设置enemyPrefabs");
        }

        if (powerUpPrefabs == null || powerUpPrefabs.Length == 0)
        {
            Debug.LogWarning("道具预制体数组为空！道具将无法生成");
        }

        if (blueBulletPrefab == null)
        {
            Debug.LogError("蓝色子弹预制体未设置！");
        }

        if (redBulletPrefab == null)
        {
            Debug.LogError("红色子弹预制体未设置！");
        }
    }
    
    /// <summary>
    /// 停止游戏
    /// </summary>
    public void StopGame()
    {
        // Repeated calls do nothing, so GameOver, ClearInstance and OnDestroy can all call this;
        // objects are cleared only when a round was running.
        if (!isGameRunning) return;
        
        isGameRunning = false;
        StopSpawning();
        
        // 停止背景音乐
        if (audioManager != null)
        {
            audioManager.StopBackgroundMusic();
        }
        
        // 清除所有游戏对象
        ClearAllGameObjects();
    }
    
    /// <summary>
    /// 游戏结束
    /// </summary>
    public void GameOver()
    {
        // StopGame clears the running flag, so this guard lets GameOver act once per round.
        // currentScore is not reset by StopGame, so the high score and panel still see the final
        // score.
        if (!isGameRunning) return;
        
        StopGame();
        
        // 播放游戏结束音效
        if (audioManager != null)
        {
            audioManager.PlayGameOverSound();
        }
        
        // 更新最高分
        UpdateHighScore();
        
        // 显示游戏结束UI
        if (uiManager != null)
        {
            uiManager.ShowGameOverPanel(currentScore, highScore);
        }
    }
    
    /// <summary>
    /// 开始生成敌人和道具
    /// </summary>
    private void StartSpawning()
    {
        // 先停止可能正在运行的协程
        if (enemySpawnCoroutine != null)
        {
            // Stopping old handles first keeps at most one enemy and one power-up coroutine
            // running.
            StopCoroutine(enemySpawnCoroutine);
        }
        if (powerUpSpawnCoroutine != null)
        {
            StopCoroutine(powerUpSpawnCoroutine);
        }
        
        // 启动新的生成协程
        enemySpawnCoroutine = StartCoroutine(SpawnEnemiesCoroutine());
        powerUpSpawnCoroutine = StartCoroutine(SpawnPowerUpsCoroutine());
    }
    
    /// <summary>
    /// 停止生成
    /// </summary>
    private void StopSpawning()
    {
        // Handles are nulled so that a second call, or StartSpawning, skips StopCoroutine on stale
        // handles.
        if (enemySpawnCoroutine != null)
        {
            StopCoroutine(enemySpawnCoroutine);
            enemySpawnCoroutine = null;
        }
        
        if (powerUpSpawnCoroutine != null)
        {
            StopCoroutine(powerUpSpawnCoroutine);
            powerUpSpawnCoroutine = null;
        }
    }
    
    /// <summary>
    /// 敌人生成协程
    /// </summary>
    private IEnumerator SpawnEnemiesCoroutine()
    {
        // The flag is checked again after each wait because StopGame may clear it mid-wait;
        // without the check one extra enemy could spawn after the round ended.
        while (isGameRunning)
        {
            yield return new WaitForSeconds(enemySpawnInterval);
            
            if (isGameRunning)
            {
                SpawnEnemy();
            }
        }
    }
    
    /// <summary>
    /// 道具生成协程
    /// </summary>
    private IEnumerator SpawnPowerUpsCoroutine()
    {
        while (isGameRunning)
        {
            yield return new WaitForSeconds(powerUpSpawnInterval);

            if (isGameRunning)
            {
                SpawnPowerUp();
            }
        }
    }
    
    /// <summary>
    /// 生成敌人
    /// </summary>
    private void SpawnEnemy()
    {
        // With an empty array this warning is logged once per spawn interval for as long as the
        // round runs.
        if (enemyPrefabs == null || enemyPrefabs.Length == 0)
        {
            Debug.LogWarning("敌人预制体数组为空，无法生成敌人！请在GameManager中设置enemyPrefabs数组");
            return;
        }
        
        // The integer Range excludes its upper bound, so 3 prefabs give an index of 0, 1 or 2.
        int enemyIndex = Random.Range(0, enemyPrefabs.Length);
        
        if (enemyPrefabs[enemyIndex] == null)
        {
            Debug.LogWarning($"敌人预制体 [{enemyIndex}] 为空，跳过生成");
            return;
        }
        
        Vector3 spawnPosition = GetRandomSpawnPosition(true);
        GameObject enemy = Instantiate(enemyPrefabs[enemyIndex], spawnPosition, Quaternion.identity);
        
        // Returns before the controller lookup so that GetComponent is never called on a missing
        // object.
        if (enemy == null)
        {
            Debug.LogError("敌人生成失败！");
            return;
        }
        
        // 初始化敌人
        YzEnemyController enemyController = enemy.GetComponent<YzEnemyController>();
        if (enemyController != null)
        {
            // The controller receives the prefab's array index.
            enemyController.Initialize(enemyIndex);
        }
        else
        {
            Debug.LogWarning("敌人预制体缺少YzEnemyController组件！");
        }
    }
    
    /// <summary>
    /// 生成道具
    /// </summary>
    private void SpawnPowerUp()
    {
        // Power-ups are optional, so an empty array or missing entry skips silently without
        // logging.
        if (powerUpPrefabs == null || powerUpPrefabs.Length == 0)
        {
            return;
        }
        
        int powerUpIndex = Random.Range(0, powerUpPrefabs.Length);
        Vector3 spawnPosition = GetRandomSpawnPosition(false);
        
        GameObject powerUp = powerUpPrefabs[powerUpIndex];
        if (powerUp == null)
        {
            return;
        }
        
        GameObject spawnedPowerUp = Instantiate(powerUp, spawnPosition, Quaternion.identity);
        
        if (spawnedPowerUp == null)
        {
            return;
        }
        
        // 初始化道具
        YzPowerUpController powerUpController = spawnedPowerUp.GetComponent<YzPowerUpController>();
        if (powerUpController != null)
        {
            powerUpController.Initialize(powerUpIndex);
        }
    }
    
    /// <summary>
    /// 获取随机生成位置
    /// </summary>
    private Vector3 GetRandomSpawnPosition(bool isEnemy)
    {
        // Area chosen by kind, then gameArea, then this object's transform if both are missing.
        Transform spawnArea = isEnemy ? enemySpawnArea : powerUpSpawnArea;
        
        if (spawnArea == null)
        {
            spawnArea = gameArea != null ? gameArea : transform;
        }
        
        // If the center is more than 50 units from the origin on x or y, the origin is used
        // instead before the x offset is added.
        Vector3 spawnCenter = spawnArea.position;
        
        // 检查是否是世界坐标系的问题
        if (Mathf.Abs(spawnCenter.x) > 50f || Mathf.Abs(spawnCenter.y) > 50f)
        {
            // 使用默认生成位置
            spawnCenter = Vector3.zero;
        }
        
        // 在生成区域范围内随机生成
        float randomX = spawnCenter.x + Random.Range(-spawnRangeRadius, spawnRangeRadius);
        
        // 需要在屏幕上方生成
        Camera mainCamera = Camera.main;
        // This y is always overwritten: with a main camera it becomes orthographicSize + 2, e.g.
        // size 5 gives y = 7 wherever the camera sits; without one it is 6.
        float randomY = spawnCenter.y; // 使用生成区域的Y坐标
        if (mainCamera != null)
        {
            // 在摄像机上方2个单位处生成
            randomY = mainCamera.orthographicSize + 2f;
        }
        else
        {
            // 备用方案：使用固定值
            randomY = 6f;
        }
        
        // z is fixed at 0 whatever the spawn area's z is.
        return new Vector3(randomX, randomY, 0f);
    }
    
    /// <summary>
    /// 增加分数
    /// </summary>
    public void AddScore(int points)
    {
        // Points are added even when no round is running, and negative points lower the score.
        currentScore += points;

        if (uiManager != null)
        {
            uiManager.UpdateScoreDisplay(currentScore);
        }
    }
    
    /// <summary>
    /// 更新最高分
    /// </summary>
    private void UpdateHighScore()
    {
        // Only a strictly higher score is written, so a tie leaves PlayerPrefs untouched.
        if (currentScore > highScore)
        {
            highScore = currentScore;
            SaveHighScore();
        }
    }
    
    /// <summary>
    /// 保存最高分
    /// </summary>
    private void SaveHighScore()
    {
        // Same key as LoadHighScore, so the two must change together.
        PlayerPrefs.SetInt("YZ_HighScore", highScore);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 加载最高分
    /// </summary>
    private void LoadHighScore()
    {
        highScore = PlayerPrefs.GetInt("YZ_HighScore", 0);
    }
    
    /// <summary>
    /// 清除所有游戏对象
    /// </summary>
    private void ClearAllGameObjects()
    {
        // StopGame, ResetForSceneReentry and OnDestroy all clear through this call.
        ClearObjectsDirectly();
    }
    
    /// <summary>
    /// 直接清除对象
    /// </summary>
    private void ClearObjectsDirectly()
    {
        // 清除所有敌人
        YzEnemyController[] enemies = FindObjectsOfType<YzEnemyController>();
        // FindObjectsOfType returns only active objects, and Destroy takes effect at the end of
        // the frame, so the objects remain for the rest of this frame.
        foreach (YzEnemyController enemy in enemies)
        {
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
        
        // 清除所有道具
        YzPowerUpController[] powerUps = FindObjectsOfType<YzPowerUpController>();
        foreach (YzPowerUpController powerUp in powerUps)
        {
            if (powerUp != null)
            {
                Destroy(powerUp.gameObject);
            }
        }
        
        // 清除所有子弹
        YzBulletController[] bullets = FindObjectsOfType<YzBulletController>();
        foreach (YzBulletController bullet in bullets)
        {
            if (bullet != null)
            {
                Destroy(bullet.gameObject);
            }
        }
    }
    
    /// <summary>
    /// 获取子弹预制体
    /// </summary>
    public GameObject GetBulletPrefab(bool isBlue)
    {
        // Returns null if the chosen prefab was never assigned.
        return isBlue ? blueBulletPrefab : redBulletPrefab;
    }
    
    /// <summary>
    /// 获取子弹实例
    /// </summary>
    public GameObject GetBulletFromPool(bool isBlue, Vector3 position, Quaternion rotation)
    {
        // Creates a new instance on each call and returns null when the prefab is missing;
        // CreateBullet checks for that.
        GameObject prefab = GetBulletPrefab(isBlue);
        if (prefab != null)
        {
            return Instantiate(prefab, position, rotation);
        }
        return null;
    }
    
    /// <summary>
    /// 游戏是否正在运行
    /// </summary>
    public bool IsGameRunning => isGameRunning;
    
    /// <summary>
    /// 获取当前选择的眼睛
    /// </summary>
    public bool IsLeftEyeSelected => isLeftEyeSelected;
    
    /// <summary>
    /// 获取当前分数
    /// </summary>
    public int CurrentScore => currentScore;
    
    /// <summary>
    /// 获取最高分
    /// </summary>
    public int HighScore => highScore;
    
    /// <summary>
    /// 清除单例实例（场景切换前调用）
    /// </summary>
    public static void ClearInstance()
    {
        // Only the static reference is dropped: the object stays alive and subscribed to
        // sceneLoaded, and a manager created afterwards becomes Instance in its own Awake.
        if (Instance != null)
        {
            Instance.StopGame();
            Instance = null;
        }
    }
    
    /// <summary>
    /// 场景重进时重置游戏状态
    /// </summary>
    public void ResetForSceneReentry()
    {
        // 停止游戏
        StopGame();
        
        // 重置状态但不销毁对象
        ResetGameState();
        
        // 清理游戏对象
        ClearAllGameObjects();
    }
    
    /// <summary>
    /// 重置游戏状态
    /// </summary>
    private void ResetGameState()
    {
        // Handles are nulled without StopCoroutine because StopGame has already stopped them if a
        // round was running. The eye choice goes back to false, which gives red bullets until
        // SetEyeSelection is called again.
        isGameRunning = false;
        isLeftEyeSelected = false;
        currentScore = 0;
        enemySpawnCoroutine = null;
        powerUpSpawnCoroutine = null;
    }
    
    /// <summary>
    /// 内存清理
    /// </summary>
    private void PerformMemoryCleanup()
    {
        Resources.UnloadUnusedAssets();
        System.GC.Collect();
    }
    
    /// <summary>
    /// Unsubscribes so a destroyed manager gets no more scene callbacks. Instance is cleared only
    /// when it points at this object, so a destroyed duplicate leaves the active manager
    /// registered.
    /// </summary>
    void OnDestroy()
    {
        // 取消场景加载事件监听
        SceneManager.sceneLoaded -= OnSceneLoaded;
        
        StopGame();
        ClearAllGameObjects();
        
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
}
