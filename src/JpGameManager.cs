/*
 * Runs the apple game's flow as a scene singleton. It switches between start menu, playing and
 * paused, keeps a score floored at zero, and tells the UI, spawner, basket and audio what to do on
 * each change. References missing from the Inspector are looked up in Awake, and the on-screen
 * buttons are wired in Start. A caught apple adds points and starts a sequence that stops input
 * and spawning, waits for the basket's catch animation, destroys the apple and restores whatever
 * the current state allows. Destroying the manager stops its coroutines and spawning and clears
 * the singleton.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 接苹果游戏管理器 - 管理游戏主流程、状态切换、计分系统、事件处理
/// </summary>
public class JpGameManager : MonoBehaviour
{
    [Header("UI引用")]
    [SerializeField] private JpUIManager uiManager;
    
    [Header("控制按钮引用")]
    [SerializeField] private UnityEngine.UI.Button leftMoveButton;
    [SerializeField] private UnityEngine.UI.Button rightMoveButton;
    [SerializeField] private UnityEngine.UI.Button catchButton;
    
    [Header("音频引用")]
    [SerializeField] private JpAudioManager audioManager;
    
    [Header("游戏对象引用")]
    [SerializeField] private JpAppleSpawner appleSpawner;
    [SerializeField] private JpBasketController basketController;
    
    [Header("游戏设置")]
    [SerializeField] private int targetScore = 100;
    [SerializeField] private float gameSpeed = 1f;
    /// <summary>
    /// Added on each catch through AddScore; missAppleScore is negative, so with these values a
    /// miss subtracts 5.
    /// </summary>
    [SerializeField] private int catchAppleScore = 10;
    [SerializeField] private int missAppleScore = -5;
    
    // 游戏状态
    public enum GameState { StartMenu, Playing, Paused, GameOver }
    
    // 单例模式，方便全局访问
    public static JpGameManager Instance { get; private set; }
    
    // 当前游戏状态
    private GameState currentState;
    
    // 当前分数
    private int currentScore;
    
    // 是否游戏进行中
    private bool isGameRunning;
    
    // 公开属性
    public GameState CurrentState => currentState;
    public int CurrentScore => currentScore;
    public bool IsGameRunning => isGameRunning;

    /// <summary>
    /// A second manager destroys its whole GameObject and returns before initialising, which leaves
    /// the first one as Instance. Its OnDestroy still runs CleanupGame, but the Instance check
    /// there keeps the singleton reference intact.
    /// </summary>
    private void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 初始化游戏设置
        InitializeGame();
    }
    
    /// <summary>
    /// Start runs after every Awake, so the basket and button references gathered in Awake are
    /// ready before listeners are attached and the buttons are hidden.
    /// </summary>
    private void Start()
    {
        // 设置按钮事件
        SetupControlButtons();
        
        // 游戏启动时显示开始菜单
        ShowStartMenu();
    }
    
    private void Update()
    {
        HandleAndroidBackKey();
    }
    
    private void OnDestroy()
    {
        // 游戏结束时清理资源
        CleanupGame();
    }
    
    /// <summary>
    /// 初始化游戏设置
    /// </summary>
    private void InitializeGame()
    {
        // 初始化组件引用
        if (uiManager == null) uiManager = FindObjectOfType<JpUIManager>();
        // FindObjectOfType is only a fallback for references left empty in the Inspector. It
        // yields null when no such object is active, and later uses guard against null.
        if (audioManager == null) audioManager = FindObjectOfType<JpAudioManager>();
        if (appleSpawner == null) appleSpawner = FindObjectOfType<JpAppleSpawner>();
        if (basketController == null) basketController = FindObjectOfType<JpBasketController>();
        
        // 查找控制按钮
        FindControlButtons();
        
        // 重置游戏状态
        currentScore = 0;
        isGameRunning = false;
    }
    
    /// <summary>
    /// 查找控制按钮组件
    /// </summary>
    private void FindControlButtons()
    {
        // GameObject.Find only finds active objects, so the buttons are looked up here in Awake,
        // before ShowStartMenu deactivates them in Start.
        if (leftMoveButton == null)
        {
            GameObject leftBtnObj = GameObject.Find("LeftButton");
            if (leftBtnObj != null) leftMoveButton = leftBtnObj.GetComponent<UnityEngine.UI.Button>();
        }
        
        if (rightMoveButton == null)
        {
            GameObject rightBtnObj = GameObject.Find("RightButton");
            if (rightBtnObj != null) rightMoveButton = rightBtnObj.GetComponent<UnityEngine.UI.Button>();
        }
        
        if (catchButton == null)
        {
            GameObject catchBtnObj = GameObject.Find("CatchButton");
            if (catchBtnObj != null) catchButton = catchBtnObj.GetComponent<UnityEngine.UI.Button>();
        }
    }
    
    /// <summary>
    /// 设置控制按钮事件
    /// </summary>
    private void SetupControlButtons()
    {
        if (basketController == null) return;
        
        // 左移按钮 - 按下时开始移动，松开时停止
        if (leftMoveButton != null)
        {
            // Removing the onClick listeners and clearing the EventTrigger entries makes a
            // repeated setup replace the handlers rather than stack them.
            leftMoveButton.onClick.RemoveAllListeners();
            
            // 添加按下事件
            var leftButtonTrigger = leftMoveButton.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (leftButtonTrigger == null)
                leftButtonTrigger = leftMoveButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            
            leftButtonTrigger.triggers.Clear();
            
            // 按下事件
            var pointerDown = new UnityEngine.EventSystems.EventTrigger.Entry();
            // PointerDown and PointerUp give hold-to-move: the flag is set on press and cleared on
            // release, and the basket moves every frame in between.
            pointerDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
            pointerDown.callback.AddListener((data) => { basketController.StartMoveLeft(); });
            leftButtonTrigger.triggers.Add(pointerDown);
            
            // 松开事件
            var pointerUp = new UnityEngine.EventSystems.EventTrigger.Entry();
            pointerUp.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;
            pointerUp.callback.AddListener((data) => { basketController.StopMoveLeft(); });
            leftButtonTrigger.triggers.Add(pointerUp);
        }
        
        // 右移按钮 - 按下时开始移动，松开时停止
        if (rightMoveButton != null)
        {
            rightMoveButton.onClick.RemoveAllListeners();
            
            // 添加按下事件
            var rightButtonTrigger = rightMoveButton.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            if (rightButtonTrigger == null)
                rightButtonTrigger = rightMoveButton.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            
            rightButtonTrigger.triggers.Clear();
            
            // 按下事件
            var rightPointerDown = new UnityEngine.EventSystems.EventTrigger.Entry();
            rightPointerDown.eventID = UnityEngine.EventSystems.EventTriggerType.PointerDown;
            rightPointerDown.callback.AddListener((data) => { basketController.StartMoveRight(); });
            rightButtonTrigger.triggers.Add(rightPointerDown);
            
            // 松开事件
            var rightPointerUp = new UnityEngine.EventSystems.EventTrigger.Entry();
            rightPointerUp.eventID = UnityEngine.EventSystems.EventTriggerType.PointerUp;
            rightPointerUp.callback.AddListener((data) => { basketController.StopMoveRight(); });
            rightButtonTrigger.triggers.Add(rightPointerUp);
        }
        
        // 接住按钮 - 保持点击事件
        if (catchButton != null)
        {
            catchButton.onClick.RemoveAllListeners();
            catchButton.onClick.AddListener(() => {
                // Same gate as the Space key in the basket: no catch while paused, in the menu, or
                // during the catch sequence, when isGameRunning is false.
                if (basketController != null && currentState == GameState.Playing && isGameRunning)
                {
                    basketController.TryCatchApple();
                }
            });
        }
    }
    
    /// <summary>
    /// 预留的Android返回键检测入口
    /// </summary>
    private void HandleAndroidBackKey()
    {
    }
    
    /// <summary>
    /// Android返回键处理
    /// </summary>
    private void OnAndroidBackPressed()
    {
        // GameOver, and any state not listed, falls through the switch without action.
        switch (currentState)
        {
            case GameState.Playing:
                PauseGame();
                break;
            case GameState.StartMenu:
                ExitGame();
                break;
            case GameState.Paused:
                ResumeGame();
                break;
        }
    }

    
    /// <summary>
    /// 显示开始菜单
    /// </summary>
    public void ShowStartMenu()
    {
        // Entering the menu stops spawning and hides the move and catch buttons, so the on-screen
        // controls cannot drive the basket.
        currentState = GameState.StartMenu;
        isGameRunning = false;
        
        // 显示开始界面UI
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
        
        // 停止苹果生成
        if (appleSpawner != null)
        {
            appleSpawner.StopSpawning();
        }
        
        // 隐藏控制按钮
        SetControlButtonsActive(false);
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // The score is reset before the UI refresh so the panel shows 0; ResetPosition also
        // re-enables basket movement after a menu or pause.
        currentState = GameState.Playing;
        isGameRunning = true;
        currentScore = 0;
        
        // 显示游戏界面UI
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
            uiManager.UpdateScore(currentScore);
        }
        
        // 重置篮子位置
        if (basketController != null)
        {
            basketController.ResetPosition();
        }
        
        // 开始生成苹果
        if (appleSpawner != null)
        {
            appleSpawner.StartSpawning();
        }
        
        // 显示控制按钮
        SetControlButtonsActive(true);
    }
    
    /// <summary>
    /// 暂停游戏
    /// </summary>
    public void PauseGame()
    {
        // Pause and resume act only from the matching state, so calling either twice, or from the
        // menu, does nothing.
        if (currentState == GameState.Playing)
        {
            currentState = GameState.Paused;
            isGameRunning = false;
            
            if (appleSpawner != null)
            {
                appleSpawner.PauseSpawning();
            }
            
            if (basketController != null)
            {
                // Disabling movement also clears the direction flags, so a held button does not
                // carry over to after the resume.
                basketController.EnableMovement(false);
            }
        }
    }
    
    /// <summary>
    /// 继续游戏
    /// </summary>
    public void ResumeGame()
    {
        if (currentState == GameState.Paused)
        {
            currentState = GameState.Playing;
            // Setting isGameRunning back to true also re-opens the Space key and catch button.
            isGameRunning = true;
            
            if (appleSpawner != null)
            {
                appleSpawner.ResumeSpawning();
            }
            
            if (basketController != null)
            {
                basketController.EnableMovement(true);
            }
        }
    }
    
    /// <summary>
    /// 设置控制按钮的显示状态
    /// </summary>
    /// <param name="active">是否显示按钮</param>
    private void SetControlButtonsActive(bool active)
    {
        if (leftMoveButton != null) leftMoveButton.gameObject.SetActive(active);
        if (rightMoveButton != null) rightMoveButton.gameObject.SetActive(active);
        if (catchButton != null) catchButton.gameObject.SetActive(active);
    }
    
    /// <summary>
    /// 增加分数
    /// </summary>
    /// <param name="points">分数增量</param>
    public void AddScore(int points)
    {
        currentScore += points;
        // Example: at 0, a miss adds -5 to give -5, which is floored to 0; at 10, a catch gives
        // 20.
        currentScore = Mathf.Max(0, currentScore); // 确保分数不为负
        
        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
        }
    }
    
    /// <summary>
    /// 苹果被接住时调用
    /// </summary>
    /// <param name="apple">被接住的苹果</param>
    public void OnAppleCaught(JpAppleController apple)
    {
        // 播放接住苹果音效
        if (audioManager != null)
        {
            // Sound, score and then animation run in that order, so the score updates at the
            // moment of the catch rather than after the animation.
            audioManager.PlayCatchAppleSound();
        }
        
        // 增加分数
        AddScore(catchAppleScore);
        
        // 开始接住动画流程
        StartCoroutine(PlayCatchAnimation(apple));
    }
    
    /// <summary>
    /// 苹果落地时调用
    /// </summary>
    /// <param name="apple">落地的苹果</param>
    public void OnAppleMissed(JpAppleController apple)
    {
        // 扣分
        AddScore(missAppleScore);
    }
    
    /// <summary>
    /// 播放接住动画流程
    /// </summary>
    /// <returns>协程</returns>
    private IEnumerator PlayCatchAnimation(JpAppleController apple)
    {
        // 更新游戏状态，锁定交互
        isGameRunning = false;
        // Setting isGameRunning false first blocks the Space key and catch button, and pausing the
        // spawner stops new apples while the animation plays.
        if (appleSpawner != null) appleSpawner.PauseSpawning();
        
        // 隐藏控制按钮
        SetControlButtonsActive(false);
        
        // 播放篮子接住动画
        if (basketController != null && apple != null)
        {
            // The animation runs only when both the basket and the apple exist; otherwise the
            // sequence goes straight on to cleanup in the same frame.
            yield return StartCoroutine(basketController.PlayCatchAnimation(apple));
        }
        
        // 清理苹果
        if (apple != null)
        {
            // The apple is destroyed only after the animation, because the animation moves its
            // transform until the end.
            apple.DestroyApple();
        }
        
        // 恢复游戏状态
        if (basketController != null)
        {
            basketController.ResetPosition();
            // ResetPosition frees the basket; a pause or the menu that came mid-animation keeps it still.
            if (currentState != GameState.Playing) basketController.EnableMovement(false);
        }
        // The state is re-read here because a pause or a return to the menu may have happened
        // while the animation ran. Only a game still in Playing gets running and spawning back; a
        // paused game gets them from ResumeGame. The buttons return in Playing and Paused but stay
        // hidden once the menu has been shown.
        if (currentState == GameState.Playing)
        {
            isGameRunning = true;
            if (appleSpawner != null) appleSpawner.StartSpawning();
        }
        
        // 恢复控制按钮
        if (currentState != GameState.StartMenu) SetControlButtonsActive(true);
    }
    
    /// <summary>
    /// 清理游戏资源
    /// </summary>
    public void CleanupGame()
    {
        // Stops coroutines started on this component, including a running catch sequence. The
        // swing and exit steps are started by the basket's own StartCoroutine and belong to the
        // basket.
        StopAllCoroutines();
        
        if (appleSpawner != null)
        {
            appleSpawner.StopSpawning();
            appleSpawner.ClearAllApples();
        }
        
        isGameRunning = false;
        // The state returns to StartMenu, but panels and buttons are not changed here.
        currentState = GameState.StartMenu;
        
        // 清理单例引用
        if (Instance == this)
        {
            // Only the registered instance clears the reference, so a destroyed duplicate leaves
            // the live singleton in place.
            Instance = null;
        }
    }
    
    /// <summary>
    /// 退出游戏
    /// </summary>
    public void ExitGame()
    {
        // Exiting only runs the same cleanup; nothing here closes the application.
        CleanupGame();
    }
}
