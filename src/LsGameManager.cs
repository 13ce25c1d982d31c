/*
 * Runs the game's menu, playing and game-over states as a scene-wide singleton. It swaps the three
 * UI panels, keeps score and lives, and rebinds the start and restart buttons whenever a scene
 * loads. A round starts from the start button, the Space key, a touch near the screen centre, or,
 * on Android and iOS, a five-second timer. StartGame resets score, lives and the player, and one
 * frame later gives the submarine spawner a prefab and starts it. PlayerTakeDamage counts lives
 * down until GameOver stops the spawner and destroys tagged objects, and RestartGame clears them
 * and calls StartGame again.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Collections;
using UnityEngine.EventSystems;

public class LsGameManager : MonoBehaviour
{
    // 单例模式
    public static LsGameManager Instance;
    
    [Header("游戏设置")]
    public int playerLives = 3;
    
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    
    [Header("UI组件")]
    public Text scoreText;
    public Button startButton;
    public Button restartButton;
    
    // 游戏状态
    public int currentScore = 0;
    /// <summary>
    /// Starts at Menu and changes only in StartGame (to Playing) and GameOver. InitializeGame shows
    /// the menu panel without touching this field.
    /// </summary>
    public GameState currentState = GameState.Menu;
    
    // 游戏状态枚举 - 简化版
    public enum GameState
    {
        Menu,      // 菜单
        Playing,   // 游戏中
        GameOver   // 游戏结束
    }
    
    // 在Awake中初始化单例
    void Awake()
    {
        // 单例设置
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A duplicate manager removes its whole GameObject and returns before subscribing, so
            // only the surviving instance handles scene events.
            Destroy(gameObject);
            return;
        }
        
        // 设置应用程序基础属性
        SetApplicationSettings();
        
        // 监听场景加载事件，确保场景切换后重新初始化
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Paired with the removals in OnDestroy so a destroyed manager leaves no handlers on the
        // static SceneManager events.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    // 场景加载完成后的回调
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 场景加载完成后重新初始化
        InitializeGame();
        
        // 重新添加按钮事件
        if (startButton != null)
        {
            // Removing listeners added in code before adding one keeps a single handler per
            // button. Start, OnSceneLoaded and GameOver all rebind, so without this one click
            // could call the handler several times.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(StartGameButtonClicked);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
        }
        
        // 确保潜艇生成器存在并初始化
        EnsureSubmarineSpawnerExists();
    }
    
    // 场景卸载时的回调
    private void OnSceneUnloaded(Scene scene)
    {
        // 场景卸载时清理资源
        CleanupGame();
    }
    
    // 销毁时取消事件监听
    void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 清理单例引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// Repeats the setup OnSceneLoaded does (menu panel, score, button bindings, spawner check). On
    /// Android and iOS it then schedules an automatic start.
    /// </summary>
    void Start()
    {
        // 延迟初始化，确保所有对象都已准备好
        InitializeGame();
        
        // 确保按钮事件已经绑定
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(StartGameButtonClicked);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
        }
        
        // 确保潜艇生成器存在 - 避免手机模式下的生成问题
        EnsureSubmarineSpawnerExists();
        
        // 在Android上添加特别的处理
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // 自动开始游戏（帮助解决手机上按钮无法点击的问题）
            StartCoroutine(AutoStartGameAfterDelay(5f));
        }
    }
    
    // 添加单独的方法处理按钮点击，便于调试
    public void StartGameButtonClicked()
    {
        StartGame();
    }
    
    // 自动启动游戏的协程
    private IEnumerator AutoStartGameAfterDelay(float delay)
    {
        // After the delay the game starts only if it is still in Menu, so a round already begun by
        // hand is not reset.
        yield return new WaitForSeconds(delay);
        
        if (currentState == GameState.Menu)
        {
            StartGame();
        }
    }
    
    void Update()
    {
        // PC上可以用空格键开始游戏
        if (Input.GetKeyDown(KeyCode.Space) && currentState == GameState.Menu)
        {
            StartGame();
        }
        
        // 添加特殊逻辑：如果在中央点击屏幕，也可以启动游戏（帮助处理按钮问题）
        if (Input.touchCount > 0 && currentState == GameState.Menu)
        {
            // Only the first touch is checked, and only on the frame it begins.
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                // 在屏幕中央点击时启动游戏
                Vector2 pos = touch.position;
                // The accepted area reaches 30% of the screen size either side of the centre. On a
                // 1920x1080 screen, x must be within 576 px of 960 and y within 324 px of 540.
                float screenCenterX = Screen.width / 2f;
                float screenCenterY = Screen.height / 2f;
                
                // 如果点击在屏幕中央区域，启动游戏
                if (Mathf.Abs(pos.x - screenCenterX) < Screen.width * 0.3f && 
                    Mathf.Abs(pos.y - screenCenterY) < Screen.height * 0.3f)
                {
                    StartGame();
                }
            }
        }
    }
    
    // 组件初始化时，确保潜艇生成器存在
    void EnsureSubmarineSpawnerExists()
    {
        // 查找或创建潜艇生成器
        if (FindObjectOfType<LsSubmarineSpawner>() == null)
        {
            // 创建一个新的空对象，并添加潜艇生成器组件
            GameObject spawnerObj = new GameObject("LsSubmarineSpawner");
            // Creates a bare spawner. StartSubmarineSpawner supplies a default prefab later if the
            // spawner has none.
            spawnerObj.AddComponent<LsSubmarineSpawner>();
        }
    }
    
    // 设置应用程序基础属性
    void SetApplicationSettings()
    {
        // 设置目标帧率为60
        Application.targetFrameRate = 60;
        
        // 设置屏幕旋转为横屏
        Screen.orientation = ScreenOrientation.LandscapeLeft;
        
        // 防止屏幕休眠
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    /// <summary>
    /// Shows the menu panel, sets score to 0 and lives to 3, and refreshes the score text. It
    /// changes neither currentState, the player nor the spawner.
    /// </summary>
    void InitializeGame()
    {
        // 默认显示开始面板
        ShowPanel(GameState.Menu);
        currentScore = 0;
        playerLives = 3;
        UpdateScoreUI();
    }
    
    /// <summary>
    /// State and panel change first, then score, lives and score text, then timeScale returns to 1
    /// so a paused clock does not freeze the round. The player reset follows, and the spawner
    /// starts only after the coroutine's one-frame wait.
    /// </summary>
    public void StartGame()
    {
        // 开始游戏
        currentState = GameState.Playing;
        ShowPanel(GameState.Playing);
        currentScore = 0;
        playerLives = 3;
        UpdateScoreUI();
        
        // 恢复游戏时间
        Time.timeScale = 1f;
        
        // 确保UI显示正确的生命值和炸弹数量
        if (LsUIManager.Instance != null)
        {
            LsUIManager.Instance.UpdateLivesDisplay(playerLives);
        }
        
        // 重置玩家：炸弹回满，并由它更新炸弹显示
        LsPlayer player = FindObjectOfType<LsPlayer>();
        if (player != null)
        {
            // ResetPlayer refills bombs and pushes the bomb count to the UI, so this method only
            // updates the lives display itself.
            player.ResetPlayer();
        }
        
        // 使用协程确保潜艇生成器正确初始化
        StartCoroutine(StartSubmarineSpawner());
    }
    
    // 简化版的启动潜艇生成器方法
    private IEnumerator StartSubmarineSpawner()
    {
        // 等待一帧以确保所有对象都已初始化
        yield return null;
        
        // 1. 确保潜艇生成器存在
        LsSubmarineSpawner spawner = FindObjectOfType<LsSubmarineSpawner>();
        // The spawner is looked up again because it may have been removed since
        // EnsureSubmarineSpawnerExists ran.
        if (spawner == null)
        {
            GameObject spawnerObj = new GameObject("LsSubmarineSpawner");
            spawner = spawnerObj.AddComponent<LsSubmarineSpawner>();
        }
        
        // 2. 确保所有需要的组件都已初始化
        // 创建一个默认的潜艇预制体（如果不存在）
        if (spawner.submarinePrefabs == null || spawner.submarinePrefabs.Length == 0)
        {
            // 创建一个简单的默认预制体
            GameObject defaultPrefab = new GameObject("DefaultSubmarine");
            
            // 添加必要的渲染组件
            SpriteRenderer sr = defaultPrefab.AddComponent<SpriteRenderer>();
            // Tries Unity's built-in UI sprite. If that yields null, a 32x32 texture is filled
            // yellow instead, written row by row: i % 32 is x and i / 32 is y, so i = 33 sets
            // pixel (1,1).
            sr.sprite = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            if (sr.sprite == null)
            {
                // 创建一个最简单的默认精灵
                Texture2D texture = new Texture2D(32, 32);
                for (int i = 0; i < 32 * 32; i++)
                {
                    texture.SetPixel(i % 32, i / 32, Color.yellow);
                }
                // Apply uploads the SetPixel changes to the GPU; without it the sprite would not
                // show the yellow fill.
                texture.Apply();
                sr.sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
            }
            
            // 确保颜色设置正确
            sr.color = Color.yellow;
            sr.sortingOrder = 5;
            
            // 添加碰撞体
            BoxCollider2D collider = defaultPrefab.AddComponent<BoxCollider2D>();
            // A trigger collider with zero gravity lets the default submarine drift without
            // falling and report contacts through trigger callbacks.
            collider.isTrigger = true;
            
            // 添加刚体
            Rigidbody2D rb = defaultPrefab.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0;
            
            // 添加潜艇脚本
            LsSubmarine submarine = defaultPrefab.AddComponent<LsSubmarine>();
            // The generated object stays in the scene as the template and is deactivated next.
            // Clones made from it with Instantiate start inactive as well.
            submarine.moveSpeed = 2f;  // 确保速度不会太快
            
            // 关键：在使用Instantiate之前禁用预制体
            defaultPrefab.SetActive(false);
            
            // 分配给生成器
            spawner.submarinePrefabs = new GameObject[] { defaultPrefab };
        }
        
        // 3. 启动潜艇生成
        spawner.StartSpawning();
    }
    
    // 检查是否需要强制生成一个潜艇进行测试
    private IEnumerator CheckSubmarineGeneration(LsSubmarineSpawner spawner)
    {
        // 等待一小段时间让系统尝试生成
        yield return new WaitForSeconds(5f);
        
        // 检查场景中是否有潜艇
        GameObject[] subs = GameObject.FindGameObjectsWithTag("AI");
        // A red marker object tagged AI is created only when no AI-tagged object exists after five
        // seconds.
        if (subs.Length == 0)
        {
            // 创建一个简单的潜艇对象作为测试
            GameObject testSub = new GameObject("ManualSubmarine");
            testSub.tag = "AI";
            
            if (Camera.main != null)
            {
                // 计算一个合理的生成位置（屏幕内）
                float height = 2f * Camera.main.orthographicSize;
                float width = height * Camera.main.aspect;
                // An orthographic view is 2 × orthographicSize high and height × aspect wide. With
                // size 5 at 16:9 that is 10 by about 17.8, placing the object about 7.9 units
                // right of and 2.5 units below the camera.
                Vector3 spawnPos = Camera.main.transform.position + new Vector3(width/2 - 1f, -height/4, 0);
                testSub.transform.position = spawnPos;
            }
            else
            {
                testSub.transform.position = new Vector3(5, -3, 0);
            }
            
            // 添加精灵渲染器
            SpriteRenderer sr = testSub.AddComponent<SpriteRenderer>();
            sr.sprite = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            sr.color = Color.red; // 设置醒目的颜色以便识别
            sr.sortingOrder = 10; // 确保在最上层显示
            
            // 添加潜艇组件
            LsSubmarine sub = testSub.AddComponent<LsSubmarine>();
            sub.moveSpeed = 1f;
            sub.SetMoveDirection(false); // 让它向左移动
        }
    }
    
    // 根据游戏状态显示对应的面板
    void ShowPanel(GameState state)
    {
        // 确保所有面板引用都存在
        if (startPanel == null || gamePanel == null || gameOverPanel == null)
        {
            // If any of the three panel references is missing, no panel changes at all, not even
            // the assigned ones.
            return;
        }
        
        // 默认隐藏所有面板
        startPanel.SetActive(false);
        // Hiding all three first leaves exactly one panel active after the switch.
        gamePanel.SetActive(false);
        gameOverPanel.SetActive(false);
        
        // 根据状态显示对应面板
        switch (state)
        {
            case GameState.Menu:
                startPanel.SetActive(true);
                break;
            case GameState.Playing:
                gamePanel.SetActive(true);
                break;
            case GameState.GameOver:
                gameOverPanel.SetActive(true);
                break;
        }
    }
    
    // 游戏结束 - 优化版
    public void GameOver()
    {
        // 设置游戏状态为游戏结束
        currentState = GameState.GameOver;
        
        // 显示游戏结束界面
        ShowPanel(GameState.GameOver);
        
        // 停止生成器
        LsSubmarineSpawner spawner = FindObjectOfType<LsSubmarineSpawner>();
        // The spawner is stopped before CleanupGame destroys tagged objects, so cleanup runs after
        // it is told to stop producing more.
        if (spawner != null)
        {
            spawner.StopSpawning();
        }
        
        // 清理所有现有的潜艇和鱼雷
        CleanupGame();
        
        // 确保重启按钮事件被正确绑定
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
        }
    }
    
    // 重新开始游戏
    public void RestartGame()
    {
        // 清理游戏物体
        CleanupGame();
        
        // 恢复正常时间流逝
        Time.timeScale = 1f;
        
        // 重置状态
        currentScore = 0;
        // StartGame sets score and lives again. Cleanup and timeScale run first so the new round
        // begins on a cleared field.
        playerLives = 3;
        
        // 开始游戏
        StartGame();
    }
    
    // 清理游戏中的所有物体
    private void CleanupGame()
    {
        // 清理所有炸弹
        GameObject[] bombs = GameObject.FindGameObjectsWithTag("Pin");
        // Destroys every object tagged Pin, zhangai and AI. Destroy takes effect at the end of the
        // frame, and FindGameObjectsWithTag throws if a tag is not defined in the project.
        foreach (GameObject bomb in bombs)
        {
            Destroy(bomb);
        }
        
        // 清理所有障碍物
        GameObject[] Thick = GameObject.FindGameObjectsWithTag("zhangai");
        foreach (GameObject torpedo in Thick)
        {
            Destroy(torpedo);
        }
        
        // 清理所有潜艇
        GameObject[] submarines = GameObject.FindGameObjectsWithTag("AI");
        foreach (GameObject submarine in submarines)
        {
            Destroy(submarine);
        }
    }
    
    // 添加分数
    public void AddScore(int points)
    {
        // No bounds are applied, so negative points lower the score.
        currentScore += points;
        UpdateScoreUI();
    }
    
    // 玩家被击中
    public void PlayerTakeDamage()
    {
        // 只在游戏状态下玩家才会受伤
        if (currentState != GameState.Playing) return;
        
        // Hits outside Playing return early, so damage in the menu or after game over cannot
        // trigger GameOver again. From 3 lives, the third hit reaches 0 and ends the round.
        playerLives--;
        
        // 更新UI显示
        if (LsUIManager.Instance != null)
        {
            LsUIManager.Instance.UpdateLivesDisplay(playerLives);
        }
        
        if (playerLives <= 0)
        {
            GameOver();
        }
    }
    
    // 更新分数UI
    void UpdateScoreUI()
    {
        if (scoreText != null)
        {
            // Shows the bare number with no prefix.
            scoreText.text = currentScore.ToString();
        }
    }
    
    // 检查游戏状态是否为Playing
    public bool IsGamePlaying()
    {
        // LsPlayer checks this every Update to ignore keyboard input outside a round.
        return currentState == GameState.Playing;
    }
}
