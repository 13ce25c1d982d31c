/*
 * Runs one round of the game as a scene-wide singleton. It spawns a fruit on the platform and
 * makes sure that fruit has the tag, physics body, collider, ground probe and controller the other
 * scripts expect. It starts or stops the obstacle and coin spawners as the state moves between
 * MainMenu, Playing and GameOver. Other scripts reach it through Instance and check CurrentState
 * before acting. StartGame does not remove an earlier fruit or earlier obstacles, so RestartGame
 * and ExitGameScene clear them first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

public class talmezaGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake, and cleared in OnDestroy only if it still points at that
    /// object.
    /// </summary>
    public static talmezaGameManager Instance { get; private set; }
    
    public talmezaUIManager UIManager;
    public talmezaObstacleSpawner ObstacleSpawner;
    public talmezaScoreManager ScoreManager;
    public talmezaAudioManager AudioManager;
    public talmezaCoinSpawner CoinSpawner;
    
    public GameObject[] fruitPrefabs;
    [HideInInspector]
    public GameObject currentFruit;
    public Transform fruitSpawnPoint;
    
    public Transform platform;
    
    // 游戏状态
    public enum GameState
    {
        MainMenu,
        Playing,
        GameOver
    }
    
    public GameState CurrentState { get; private set; }
    
    // 缓存常用对象
    private Collider2D platformCollider;
    /// <summary>
    /// Despite the names, these wait one and two fixed time steps, not rendered frames: 0.02 s and
    /// 0.04 s at the default 0.02 s step.
    /// </summary>
    private WaitForSeconds waitOneFrame;
    private WaitForSeconds waitTwoFrames;
    
    private void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
            // Runs only for the surviving instance. The platform collider is read once here, so
            // assigning a different platform later does not update platformCollider.
            InitializeCachedObjects();
            OptimizeForMobile();
        }
        else
        {
            // A second manager destroys its whole GameObject, so only the first one's references
            // and settings take effect.
            Destroy(gameObject);
        }
    }
    
    private void InitializeCachedObjects()
    {
        // 缓存WaitForSeconds对象
        waitOneFrame = new WaitForSeconds(Time.fixedDeltaTime);
        waitTwoFrames = new WaitForSeconds(Time.fixedDeltaTime * 2f);
        
        // 缓存平台碰撞器
        if (platform != null)
        {
            platformCollider = platform.GetComponent<Collider2D>();
        }
    }
    
    private void OptimizeForMobile()
    {
        // 设置目标帧率为60fps
        Application.targetFrameRate = 60;
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        QualitySettings.vSyncCount = 1;
        
        // 优化物理设置
        Physics2D.defaultContactOffset = 0.01f;
        // These Physics2D values are global, so every 2D body in the scene is solved with them,
        // not only the fruit.
        Physics2D.velocityIterations = 6;
        Physics2D.positionIterations = 2;
    }
    
    private void Start()
    {
        // 显示主菜单（不直接开始游戏）
        if (UIManager != null)
        {
            UIManager.ShowMainMenu();
        }
    }
    
    // 开始游戏
    public void StartGame()
    {
        // The state is switched first so that obstacles and the player, which skip Update unless
        // the state is Playing, are live by the time spawning starts.
        CurrentState = GameState.Playing;
        
        // 生成随机水果
        SpawnRandomFruit();
        
        // 重置分数
        if (ScoreManager != null)
            ScoreManager.ResetScore();
        
        // 开始生成障碍物 - 现在动态生成，无需预先创建
        if (ObstacleSpawner != null)
            ObstacleSpawner.StartSpawning();
        
        // 开始生成金币
        if (CoinSpawner != null)
            CoinSpawner.StartSpawning();
        
        // 显示游戏UI
        if (UIManager != null)
            UIManager.ShowGameUI();
    }
    
    // 游戏结束
    public void GameOver()
    {
        // Obstacles stop moving as soon as this state is set, because their Update returns early
        // outside Playing. They stay where they are until RestartGame or ExitGameScene clears
        // them.
        CurrentState = GameState.GameOver;
        
        // 停止障碍物生成
        if (ObstacleSpawner != null)
            ObstacleSpawner.StopSpawning();
        
        // 停止金币生成
        if (CoinSpawner != null)
            CoinSpawner.StopSpawning();
        
        // 显示游戏结束UI
        if (UIManager != null)
            UIManager.ShowGameOverUI();
        
        // 播放游戏结束音效
        if (AudioManager != null)
            AudioManager.PlayGameOverSound();
    }
    
    // 重新开始游戏
    public void RestartGame()
    {
        // 清理所有障碍物
        if (ObstacleSpawner != null)
            ObstacleSpawner.ClearObstacles();
        
        // 清理所有金币
        if (CoinSpawner != null)
            CoinSpawner.ClearCoins();
        
        // 销毁当前水果
        if (currentFruit != null)
        {
            // Destroy takes effect only at the end of the frame. Clearing the field at once means
            // nothing reads the old fruit in between, and StartGame then assigns the new one.
            Destroy(currentFruit);
            currentFruit = null;
        }
        
        // 开始新游戏
        StartGame();
    }
    
    // 返回主菜单（保持向后兼容）
    public void ReturnToMainMenu()
    {
        // Runs the same teardown as ExitGameScene; the scene itself is not reloaded.
        ExitGameScene();
    }
    
    // 生成随机水果
    private void SpawnRandomFruit()
    {
        // 预计算生成位置
        Vector3 spawnPos = CalculateFruitSpawnPosition();
        
        // 随机选择水果
        int fruitIndex = Random.Range(0, fruitPrefabs.Length);
        // An empty fruitPrefabs throws here, because Random.Range(0, 0) returns 0 and there is no
        // element 0.
        currentFruit = Instantiate(fruitPrefabs[fruitIndex], spawnPos, Quaternion.identity);
        
        // 验证并修复Player对象
        ValidateFruitComponents();
        
        // 设置初始速度
        Rigidbody2D fruitRb = currentFruit.GetComponent<Rigidbody2D>();
        if (fruitRb != null)
        {
            fruitRb.linearVelocity = Vector2.zero;
            // The coroutine zeroes gravity now, then after a short wait restores it and snaps the
            // fruit upright and grounded.
            StartCoroutine(EnableGravityNextFrame(fruitRb));
        }
    }
    
    // 计算水果生成位置
    private Vector3 CalculateFruitSpawnPosition()
    {
        // Without a platform, the spawn point is used, or the world origin if that is also unset.
        Vector3 spawnPos = fruitSpawnPoint != null ? fruitSpawnPoint.position : Vector3.zero;
        
        // 如果有平面，调整生成位置
        if (platform != null)
        {
            // 使用缓存的碰撞器
            if (platformCollider != null)
            {
                // This assumes the platform's pivot is at its centre. Example: platform y = -3 and
                // collider height 1 give a top of -2.5, so the fruit spawns at y -2.4, at the
                // platform's x and z 0.
                float platformTopY = platform.position.y + platformCollider.bounds.size.y / 2;
                spawnPos = new Vector3(platform.position.x, platformTopY + 0.1f, 0);
            }
            else
            {
                // 备用计算方式
                spawnPos = new Vector3(platform.position.x, platform.position.y + 0.5f, 0);
            }
        }
        
        return spawnPos;
    }
    
    // 验证Player对象组件
    private void ValidateFruitComponents()
    {
        if (currentFruit == null) return;
        
        // 确保有正确的Tag
        if (currentFruit.tag != "Player")
        {
            currentFruit.tag = "Player";
        }
        
        // 确保有Rigidbody2D
        Rigidbody2D rb = currentFruit.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // SetupRigidbody runs only on a body added here; a body that came with the prefab
            // keeps its own settings.
            rb = currentFruit.AddComponent<Rigidbody2D>();
            SetupRigidbody(rb);
        }
        
        // 确保有Collider2D
        Collider2D collider = currentFruit.GetComponent<Collider2D>();
        if (collider == null)
        {
            // The fallback collider has radius 0.5, which matches the ground probe placed 0.5
            // below the centre in SetupGroundCheck.
            CircleCollider2D circleCollider = currentFruit.AddComponent<CircleCollider2D>();
            circleCollider.isTrigger = false;
            circleCollider.radius = 0.5f;
        }
        
        // 确保有PlayerController
        talmezaPlayerController playerController = currentFruit.GetComponent<talmezaPlayerController>();
        if (playerController == null)
        {
            // A freshly added controller has no groundCheck, so the call below creates one for it.
            playerController = currentFruit.AddComponent<talmezaPlayerController>();
        }
        
        SetupGroundCheck(playerController);
    }
    
    // 设置刚体
    private void SetupRigidbody(Rigidbody2D rb)
    {
        rb.freezeRotation = true;
        rb.simulated = true;
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb.sleepMode = RigidbodySleepMode2D.NeverSleep;
    }
    
    // 设置地面检测
    private void SetupGroundCheck(talmezaPlayerController controller)
    {
        // A probe is created only when the controller has none, so a prefab's own groundCheck and
        // groundLayer are left alone. The new probe sits at the bottom of a radius-0.5 body and
        // tests the layer named UI.
        if (controller != null && controller.groundCheck == null)
        {
            GameObject groundCheckObj = new GameObject("GroundCheck");
            groundCheckObj.transform.SetParent(currentFruit.transform);
            groundCheckObj.transform.localPosition = new Vector3(0, -0.5f, 0);
            controller.groundCheck = groundCheckObj.transform;
            controller.groundLayer = LayerMask.GetMask("UI");
        }
    }
    
    // 延迟启用重力
    private IEnumerator EnableGravityNextFrame(Rigidbody2D rb)
    {
        // The original scale is restored only for a fruit without a controller. With a controller,
        // ForceGroundedState applies the controller's own gravityScale instead.
        float originalGravity = rb.gravityScale;
        rb.gravityScale = 0f;
        
        // Together the two waits last three fixed steps, 0.06 s at a 0.02 s step. By then the
        // controller's Start has set its Rigidbody and cached Transform, which ForceGroundedState
        // uses.
        yield return waitOneFrame;
        yield return waitTwoFrames;
        
        // 确保Player状态正确
        talmezaPlayerController playerController = rb.GetComponent<talmezaPlayerController>();
        if (playerController != null)
        {
            playerController.ForceGroundedState();
            
            Collider2D playerCollider = rb.GetComponent<Collider2D>();
            if (playerCollider != null && playerCollider.isTrigger)
            {
                // A trigger collider would let the fruit pass through the platform and would never
                // raise OnCollisionEnter2D, so it is made solid.
                playerCollider.isTrigger = false;
            }
        }
        
        // 调整位置
        AdjustFruitPosition(rb);
        
        // Velocity is zeroed again after the position snap to drop anything gained during the
        // wait. The second ForceGroundedState then resets the jump count, rotation and gravity
        // once more.
        rb.linearVelocity = Vector2.zero;
        
        if (playerController != null)
        {
            playerController.ForceGroundedState();
        }
        else
        {
            rb.gravityScale = originalGravity;
        }
    }
    
    // 调整水果位置
    private void AdjustFruitPosition(Rigidbody2D rb)
    {
        if (platform != null && platformCollider != null)
        {
            // Example: a platform top of -2.5 means a fruit below -2.2 is lifted to -2.2; a fruit
            // already higher is left where it is.
            float platformTopY = platform.position.y + platformCollider.bounds.size.y / 2;
            Vector3 currentPos = rb.transform.position;
            
            if (currentPos.y < platformTopY + 0.3f)
            {
                rb.transform.position = new Vector3(currentPos.x, platformTopY + 0.3f, currentPos.z);
            }
        }
    }
    
    // 增加分数（由障碍物或其他元素调用）
    public void AddScore()
    {
        // The score changes only while a round is in Playing; calls at any other time are ignored.
        if (CurrentState == GameState.Playing && ScoreManager != null)
        {
            ScoreManager.AddScore(1);
        }
    }
    
    private void OnDestroy()
    {
        if (Instance == this)
            Instance = null;
    }
    
    // 退出游戏场景的统一处理
    public void ExitGameScene()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 停止游戏状态
        CurrentState = GameState.MainMenu;
        
        // 停止障碍物生成并销毁所有障碍物
        if (ObstacleSpawner != null)
        {
            // StopAllCoroutines ends only this manager's own coroutines, such as a pending gravity
            // restore. The spawners run theirs on their own components, so each one is stopped and
            // emptied explicitly.
            ObstacleSpawner.StopSpawning();
            ObstacleSpawner.ClearObstacles();
        }
        
        // 停止金币生成并清理所有金币
        if (CoinSpawner != null)
        {
            CoinSpawner.StopSpawning();
            CoinSpawner.ClearCoins();
        }
        
        // 停止音频
        if (AudioManager != null)
        {
            AudioManager.StopAllSounds();
            AudioManager.CleanupAudioSources();
        }
        
        // 销毁当前水果
        if (currentFruit != null)
        {
            Destroy(currentFruit);
            currentFruit = null;
        }
        
        // 显示主菜单
        if (UIManager != null)
            UIManager.ShowMainMenu();
        
        // 强制垃圾回收
        System.GC.Collect();
        // Both run every time the menu is reached this way. UnloadUnusedAssets starts an
        // asynchronous unload whose result is not waited on.
        Resources.UnloadUnusedAssets();
    }
}
