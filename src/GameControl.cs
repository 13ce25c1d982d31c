using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

/// <summary>
/// Central game state read by the pools, scrolling objects and background every frame through the
/// static instance.
/// </summary>
public class GameControl : MonoBehaviour
{
    public static GameControl instance;            //Static instance of GameManager which allows it to be accessed by any other script.
    
    [Header("UI控件")]
    public GameObject gameOverText;               //UI元素在游戏结束时显示
    public Text scoreText;                        //UI元素用于显示当前分数
    public Text highScoreText;                    //UI元素用于显示最高分
    public Button restartButton;                 //重新开始按钮
    
    public bool gameOver = false;                 //Is the game over?
    public bool gameStarted = false;              //Has the game started?
    public bool toggle = false;                   //Sound toggle
    
    [Header("游戏参数")]
    public float scrollSpeed = -1.5f;             //Controls the parallax speed of the background images.
    public Vector3 birdStartPosition = new Vector3(-1f, 0, 0); // 小鸟初始位置
    
    [Header("小鸟设置")]
    public GameObject birdPrefab;                 //小鸟预制体
    
    [Header("音频设置")]
    public AudioSource flyAudio;                  //飞行音效
    public AudioSource hitAudio;                  //碰撞音效
    public AudioSource pointAudio;                //得分音效
    
    private int score = 0;                        //The player's score.
    private GameObject currentBird;               //当前小鸟引用
    /// <summary>
    /// Matched against the CanvasScaler reference resolution; the 1920 by 1080 ratio is about 1.78.
    /// </summary>
    private Vector2 referenceResolution = new Vector2(1920, 1080); // 参考分辨率
    private string currentSceneName;              // 当前场景名称
    private CanvasScaler canvasScaler;            // Canvas缩放器
    private RectTransform canvasRect;             // Canvas矩形变换
    private float originalAspectRatio;            // 原始宽高比
    private Vector2 scoreOriginalPosition;        // 分数文本初始位置
    private Vector2 highScoreOriginalPosition;    // 最高分文本初始位置
    private bool uiPositionsCaptured = false;     // 是否已记录初始位置
    
    //Awake is called before all of the Start functions.
    void Awake()
    {
        //If the instance of the GameManager is null, set it to this GameManger.
        if (instance == null) {
            // The first instance wins; later copies destroy themselves before subscribing to
            // sceneLoaded, so the handler is only added once.
            instance = this;
        }
        //If the instance of the GameManager doesn't equal this GameManager, destroy it and return.
        else if (instance != this) {
            Destroy(gameObject);
            // Returning here keeps the duplicate from running the setup below.
            return;
        }
        
        // 初始化屏幕适配
        InitializeScreenAdaptation();
        
        // 记录当前场景名称
        currentSceneName = SceneManager.GetActiveScene().name;
        
        // 监听场景加载事件
        SceneManager.sceneLoaded += OnSceneLoaded;
    }
    
    // 初始化屏幕适配设置
    private void InitializeScreenAdaptation()
    {
        // 获取Canvas组件
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvasScaler = canvas.GetComponent<CanvasScaler>();
            canvasRect = canvas.GetComponent<RectTransform>();
        }
        
        // 计算参考宽高比
        originalAspectRatio = referenceResolution.x / referenceResolution.y;
        
        // 初始化Canvas缩放器
        if (canvasScaler != null)
        {
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            
            // 设置参考分辨率
            canvasScaler.referenceResolution = referenceResolution;
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            
            // 动态调整match值：比参考更宽时匹配宽度(0)，否则匹配高度(1)
            float screenRatio = (float)Screen.width / Screen.height;
            // A 2340 by 1080 screen has a ratio of about 2.17, above 1.78, so the UI matches width
            // (0); a 1080 by 1920 screen matches height (1).
            canvasScaler.matchWidthOrHeight = screenRatio > originalAspectRatio ? 0f : 1f;
        }
    }
    
    // 场景加载时的回调
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 确保资源正确销毁
        if (scene.name != currentSceneName)
        {
            // Clears the static instance and the run flags when a different scene loads, so the
            // old GameControl is not used in the new scene.
            CleanupResources();
        }
    }
    
    //Start is called before the first frame update.
    void Start()
    {
        // 保存当前场景名称到PlayerPrefs，用于返回时加载
        PlayerPrefs.SetString("LastScene", "dormeto");
        PlayerPrefs.Save();
        
        InitializeUI();
        InitializeBird();
    }
    
    /// <summary>
    /// 初始化UI元素
    /// </summary>
    private void InitializeUI()
    {
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
            restartButton.gameObject.SetActive(false);
        }
        
        // 应用UI布局优化
        AdaptUIElements();
    }
    
    /// <summary>
    /// 适配UI元素到当前屏幕尺寸
    /// </summary>
    private void AdaptUIElements()
    {
        float screenRatio = (float)Screen.width / Screen.height;
        // Example: a 2560 by 1080 screen gives 2.37 / 1.78, about 1.33, which is above 1.2, so the
        // score texts are moved.
        float aspectRatioDifference = screenRatio / originalAspectRatio;
        
        if (!uiPositionsCaptured)
        {
            if (scoreText != null) scoreOriginalPosition = scoreText.rectTransform.anchoredPosition;
            if (highScoreText != null) highScoreOriginalPosition = highScoreText.rectTransform.anchoredPosition;
            uiPositionsCaptured = true;
        }
        
        // 动态调整分数文本位置，确保在竖屏模式下不会被遮挡
        if (aspectRatioDifference > 1.2f)
        {
            // 横屏模式下调整分数文本位置
            if (scoreText != null)
            {
                RectTransform scoreRect = scoreText.GetComponent<RectTransform>();
                if (scoreRect != null)
                {
                    Vector2 position = scoreOriginalPosition;
                    // 向左稍微偏移，确保在竖屏模式下不会被完全遮挡
                    scoreRect.anchoredPosition = new Vector2(position.x * 0.8f, position.y);
                }
            }
            
            // 横屏模式下调整最高分文本位置
            if (highScoreText != null)
            {
                RectTransform highScoreRect = highScoreText.GetComponent<RectTransform>();
                if (highScoreRect != null)
                {
                    Vector2 position = highScoreOriginalPosition;
                    // 向左稍微偏移，确保在竖屏模式下不会被完全遮挡
                    highScoreRect.anchoredPosition = new Vector2(position.x * 0.8f, position.y);
                }
            }
        }
    }
    
    /// <summary>
    /// 初始化小鸟
    /// </summary>
    private void InitializeBird()
    {
        if (currentBird == null && birdPrefab != null)
        {
            // A bird already placed in the scene is reused and only gets audio filled in; a new
            // one is spawned only when none is tagged Player.
            currentBird = GameObject.FindGameObjectWithTag("Player");
            
            if (currentBird == null)
            {
                SpawnNewBird();
            }
            else
            {
                SetupBirdAudio(currentBird);
            }
        }
    }
    
    // Update is called once per frame.
    void Update()
    {
        // 安卓返回键支持
        HandleAndroidBackButton();
        
        //If the user presses the toggle key (m), toggle the sound on or off by toggling between 0 and 1.
        if (Input.GetKeyDown(KeyCode.M)) {
            ToggleSound();
        }
        
        //If the game is over and the player has pressed some input...
        if (gameOver && DetectRestartInput()) {
            // Only a new touch with phase Began counts, so a finger still held from the fatal tap
            // does not restart at once.
            RestartGame();
        }
        
        // 按Escape键返回上一个场景
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // On Android this runs alongside HandleAndroidBackButton on the same key press, so
            // ReturnToMainScene can be called twice in one frame.
            ReturnToMainScene();
        }
    }
    
    // 处理安卓返回键
    private void HandleAndroidBackButton()
    {
        // 对于移动平台，返回键通常映射到Android返回键或Escape键
        if (Application.platform == RuntimePlatform.Android)
        {
            // 安卓返回键映射到Escape键
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // 直接返回，不弹出确认对话框
                if (gameOver || !gameStarted)
                {
                    // 游戏结束或未开始时直接返回
                    ReturnToMainScene();
                }
                else
                {
                    // 游戏进行中直接返回
                    ReturnToMainScene();
                }
            }
        }
    }
    
    // 重启输入检测
    private bool DetectRestartInput()
    {
        // 检查触摸输入
        if (Input.touchCount > 0)
        {
            // 检测第一个触摸是否刚开始
            if (Input.GetTouch(0).phase == TouchPhase.Began)
            {
                return true;
            }
        }
        
        return false;
    }
    
    /// <summary>
    /// 返回上一个场景
    /// </summary>
    public void ReturnToMainScene()
    {
        // 优化资源清理和场景切换
        CleanupResources();
        
        // 加载上一个场景
        SceneManager.LoadScene(PlayerPrefs.GetString("LastScene", "dormeto"));
    }
    
    // 清理资源的通用方法
    private void CleanupResources()
    {
        // 重置游戏状态
        gameOver = false;
        // Reset together with the time scale, because RestartGame leaves it at 0 and the next
        // scene would otherwise start frozen.
        gameStarted = false;
        
        // 重置时间缩放
        Time.timeScale = 1f;
        
        // 通知所有相关组件重置
        BroadcastMessage("OnGameRestart", SendMessageOptions.DontRequireReceiver);
        
        // 重置静态引用
        instance = null;
    }
    
    // 组件销毁时取消事件监听
    private void OnDestroy()
    {
        SceneManager.sceneLoaded -= OnSceneLoaded;
        
        // 重置静态引用
        if (instance == this)
        {
            // Only clears the static when it still points here, so a newer GameControl is never
            // unset.
            instance = null;
        }
    }
    
    /// <summary>
    /// 更新分数显示
    /// </summary>
    public void BirdScored()
    {
        //The bird can't score if the game is over.
        if (gameOver) {
            return;
        }
        
        score++;
        
        //If the scoreText isn't null, set it to the number of points.
        if (scoreText != null) {
            scoreText.text = "得分: " + score.ToString();
        }
    }
    
    /// <summary>
    /// 小鸟死亡处理
    /// </summary>
    public void BirdDied()
    {
        //Retrieve the score currently stored for High Score
        int currentHighScore = PlayerPrefs.GetInt("点击屏幕重新开始", 0);
        
        //If the current score is higher than the high score, record that into PlayerPrefs.
        if (score > currentHighScore) {
            PlayerPrefs.SetInt("点击屏幕重新开始", score);
            // Saved straight away so the best score survives a crash or an abrupt quit.
            PlayerPrefs.Save();
        }
        
        //If the gameOverText isn't null, set it active.
        if (gameOverText != null) {
            gameOverText.SetActive(true);
        }
        
        // 显示重新开始按钮
        if (restartButton != null) {
            restartButton.gameObject.SetActive(true);
        }
        
        //Game is over. Woot.
        gameOver = true;
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void startGame()
    {
        //Game has begun. 
        gameStarted = true;
        
        //Find the object that makes up the Start UI and destroy it.
        GameObject startUI = GameObject.Find("Start");
        if (startUI != null) {
            Destroy(startUI);
        }
        
        //If the highScoreText isn't null, set it inactive.
        if (highScoreText != null) {
            highScoreText.gameObject.SetActive(false);
        }
        
        //Because the game has begun, set the scoreText to active.
        if (scoreText != null) {
            scoreText.gameObject.SetActive(true);
        }
        
        // 恢复时间缩放
        Time.timeScale = 1f;
    }
    
    /// <summary>
    /// 切换声音
    /// </summary>
    public void ToggleSound()
    {
        //If the toggle equals true, change it to false.
        if (toggle) {
            toggle = false;
        } else {
            toggle = true;
        }
        
        //If toggle equals true...
        if (toggle) {
            //Unmute the Audio Listener.
            AudioListener.volume = 1;
        } else {
            //Mute the Audio Listener by setting it to 0. 
            AudioListener.volume = 0;
        }
    }
    
    /// <summary>
    /// 设置小鸟的音效
    /// </summary>
    private void SetupBirdAudio(GameObject bird)
    {
        if (bird == null) return;
        
        Bird birdScript = bird.GetComponent<Bird>();
        if (birdScript != null)
        {
            // 如果GameControl中有飞行音效，尝试设置给小鸟
            if (flyAudio != null && birdScript.fly == null)
            {
                birdScript.fly = flyAudio;
            }
            
            // 设置碰撞音效
            if (hitAudio != null && birdScript.hit == null)
            {
                birdScript.hit = hitAudio;
            }
            
            // 设置得分音效
            if (pointAudio != null && birdScript.point == null)
            {
                birdScript.point = pointAudio;
            }
        }
    }
    
    /// <summary>
    /// 生成新的小鸟
    /// </summary>
    private void SpawnNewBird()
    {
        if (birdPrefab == null) return;
        
        Vector3 spawnPosition = birdStartPosition;
        // 根据屏幕宽高比调整生成位置
        float screenRatio = (float)Screen.width / Screen.height;
        float targetRatio = originalAspectRatio;
        // Example: a 1080 by 1920 screen has a ratio of 0.56, below 1.78 × 0.8 = 1.42, so a start
        // x of -1 becomes -0.8.
        if (screenRatio < targetRatio * 0.8f)
        {
            // 竖屏时调整X位置，使小鸟更靠中
            spawnPosition.x *= 0.8f;
        }
        
        currentBird = Instantiate(birdPrefab, spawnPosition, Quaternion.identity);
        SetupBirdAudio(currentBird);
    }
    
    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // 重置游戏状态
        gameOver = false;
        gameStarted = false;
        
        // 重置分数为0
        score = 0;
        if (scoreText != null) {
            scoreText.text = "得分: 0";
            // The score text stays hidden until startGame shows it again.
            scoreText.gameObject.SetActive(false);
        }
        
        // 隐藏游戏结束文本
        if (gameOverText != null) {
            gameOverText.SetActive(false);
        }
        
        // 显示最高分
        if (highScoreText != null) {
            highScoreText.text = "点击屏幕重新开始" + PlayerPrefs.GetInt("点击屏幕重新开始", 0);
            highScoreText.gameObject.SetActive(true);
        }
        
        // 隐藏重新开始按钮
        if (restartButton != null) {
            restartButton.gameObject.SetActive(false);
        }
        
        // 销毁现有的小鸟
        if (currentBird != null) {
            // Destroy takes effect at the end of the frame, so the old and new bird both exist
            // until then.
            Destroy(currentBird);
        }
        
        // 生成新的小鸟
        SpawnNewBird();
        
        // 重置柱子
        BroadcastMessage("OnGameRestart", SendMessageOptions.DontRequireReceiver);
        
        // 暂停时间缩放，等待游戏开始
        Time.timeScale = 0f;
    }
    
    // 屏幕尺寸变化时自动调整UI布局
    private void OnRectTransformDimensionsChange()
    {
        // canvasScaler is only set when a parent Canvas was found, so this does nothing outside a
        // canvas.
        if (canvasScaler != null)
        {
            // 强制刷新布局
            InitializeScreenAdaptation();
            AdaptUIElements();
        }
    }
}
