/*
 * Holds the single game session: game state, side to move, and the events that announce their
 * changes and checks. Start finds the board manager, makes sure an input manager exists, and calls
 * InitGame, which sets state Start with Red to move and places the pieces. A one-frame-delayed
 * coroutine then calls StartGame only if the board is still empty. After each move, XqBoardManager
 * calls SwitchTurn, which flips the side and, usually after gameStateCheckInterval, asks the
 * board's rule engine about check, mate and draw. The instance persists across scene loads and
 * clears itself when the board's scene unloads.
 */
using UnityEngine;
using System;
using UnityEngine.SceneManagement;
using System.Collections;

public class XqGameManager : MonoBehaviour
{
    /// <summary>
    /// XqBoardManager reads CurrentTurn and calls SwitchTurn through this property, so it must be
    /// set before any tap is handled.
    /// </summary>
    public static XqGameManager Instance { get; private set; }

    [SerializeField]
    private XqBoardManager boardManager;

    public enum GameState
    {
        Start,      // 游戏开始前
        Playing,    // 游戏进行中
        RedWin,     // 红方胜利
        BlackWin,   // 黑方胜利
        Draw        // 和棋
    }

    private GameState currentState = GameState.Start;
    public GameState CurrentState => currentState;

    private XqPieceColor currentTurn = XqPieceColor.Red;
    public XqPieceColor CurrentTurn => currentTurn;

    // 事件
    public event Action<GameState> OnGameStateChanged;
    public event Action<XqPieceColor> OnTurnChanged;
    public event Action<XqPieceColor> OnCheck;
    
    // 性能优化设置
    [Header("性能优化设置")]
    [SerializeField] private bool enablePerformanceOptimization = true;
    [SerializeField] private float gameStateCheckInterval = 0.1f; // 游戏状态检查间隔(秒)
    /// <summary>
    /// Built once in InitPerformanceOptimization, so the same WaitForSeconds object is reused by
    /// every delayed check.
    /// </summary>
    private WaitForSeconds gameStateCheckWait;
    /// <summary>
    /// True while a DelayedGameStateCheck is waiting. It makes SwitchTurn check immediately instead
    /// of starting a second coroutine.
    /// </summary>
    private bool isCheckingGameState = false;

    /// <summary>
    /// The first instance survives scene loads and does the one-time setup. Any later copy destroys
    /// its own GameObject, so Instance keeps pointing at the first one.
    /// </summary>
    private void Awake()
    {
        // 设置单例
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            
            // 添加场景卸载事件处理
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            
            // 初始化性能优化
            InitPerformanceOptimization();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    // 移动设备性能优化
    private void InitPerformanceOptimization()
    {
        // 初始化等待时间对象
        gameStateCheckWait = new WaitForSeconds(gameStateCheckInterval);
        
        // 设置合理的应用帧率
        Application.targetFrameRate = 60;
        
        // 保持屏幕唤醒状态
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // 设置适合移动设备的图形质量
        QualitySettings.SetQualityLevel(3, true); // 中等质量
        QualitySettings.vSyncCount = 1; // 开启垂直同步
        QualitySettings.antiAliasing = 2; // 2x抗锯齿
    }

    /// <summary>
    /// Runs after every Awake. By this point the board manager from the scene can be found, and its
    /// rule engine has been added in its own Awake.
    /// </summary>
    private void Start()
    {
        if (boardManager == null)
        {
            boardManager = FindObjectOfType<XqBoardManager>();
        }
        
        // 确保输入管理器存在
        EnsureInputManagerExists();
        
        // 初始化游戏
        InitGame();
        
        // 自动开始游戏(如果游戏刚开始)
        if (currentState == GameState.Start)
        {
            // Deferred by one frame. DelayedAutoStart calls StartGame only if InitGame failed to
            // place any pieces.
            StartCoroutine(DelayedAutoStart());
        }
    }

    /// <summary>
    /// Only the unloading of the scene that holds the board triggers CleanUp. Unloading other
    /// scenes leaves this object untouched.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        // 检查是否是这个游戏管理器所在的场景被卸载
        if (boardManager != null && boardManager.gameObject.scene == scene)
        {
            CleanUp();
        }
    }

    // 清理资源，内存不足时也可以调用
    public void CleanUp()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理事件订阅
        OnGameStateChanged = null;
        // Assigning null removes every subscriber, so listeners must subscribe again after a
        // cleanup.
        OnTurnChanged = null;
        OnCheck = null;
        
        // 释放优化缓存
        if (enablePerformanceOptimization)
        {
            // 强制回收未使用的资源
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
        
        // 只有当这是当前实例时才重置
        if (Instance == this)
        {
            // 重置游戏状态
            boardManager = null;
            // Dropping boardManager means a later StartGame has to find a board manager again with
            // FindObjectOfType.
            currentState = GameState.Start;
            currentTurn = XqPieceColor.Red;
            isCheckingGameState = false;
        }
    }
    
    /// <summary>
    /// The unsubscribe matches the one in Awake. Instance is cleared only when the app is not
    /// playing, so during play a destroyed instance can still be referenced.
    /// </summary>
    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 只有当这是当前实例且应用程序不在运行时才清除实例
        if (Instance == this && !Application.isPlaying)
        {
            Instance = null;
        }
    }
    
    // 确保输入管理器存在
    private void EnsureInputManagerExists()
    {
        // A newly created input manager is handed whatever boardManager currently holds. Before
        // Start's lookup, or when no board exists, that value is null.
        XqInputManager inputManager = FindObjectOfType<XqInputManager>();
        if (inputManager == null)
        {
            GameObject inputManagerObj = new GameObject("XqInputManager");
            XqInputManager newInputManager = inputManagerObj.AddComponent<XqInputManager>();
            newInputManager.SetBoardManager(boardManager);
        }
    }

    /// <summary>
    /// Events fire only on actual changes. Calling this while already in Start with Red to move
    /// raises no events and only re-places the pieces.
    /// </summary>
    public void InitGame()
    {
        // 设置初始游戏状态
        SetGameStateInternal(GameState.Start);
        SetCurrentTurnInternal(XqPieceColor.Red);

        // 初始化棋盘
        if (boardManager != null)
        {
            boardManager.InitializeBoard();
        }
    }

    /// <summary>
    /// Re-places pieces only on an empty board, so a position already on the board is kept when
    /// play begins.
    /// </summary>
    public void StartGame()
    {
        // 如果没有指定棋盘管理器，尝试查找
        if (boardManager == null)
        {
            boardManager = FindObjectOfType<XqBoardManager>();
            if (boardManager == null)
            {
                Debug.LogError("找不到棋盘管理器！请确保场景中有XqBoardManager组件。");
                return;
            }
        }

        // 检查棋盘是否已初始化
        if (!IsBoardInitialized())
        {
            boardManager.InitializeBoard();
        }
        
        // 设置游戏状态
        SetGameStateInternal(GameState.Playing);
        
        // 确保棋盘对象是激活的
        if (boardManager.gameObject != null)
        {
            boardManager.gameObject.SetActive(true);
        }
    }
    
    // 检查棋盘是否已初始化（有棋子）
    private bool IsBoardInitialized()
    {
        // Treats any single piece as initialized. A grid that is null or completely empty counts
        // as not set up.
        if (boardManager == null)
            return false;
            
        XqPiece[,] board = boardManager.GetBoard();
        if (board == null)
            return false;
            
        // 检查棋盘上是否有任何棋子
        for (int x = 0; x < XqBoardManager.BOARD_WIDTH; x++)
        {
            for (int y = 0; y < XqBoardManager.BOARD_HEIGHT; y++)
            {
                if (board[x, y] != null)
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// Flips between the only two colors. Check evaluation is usually deferred by one interval, but
    /// it runs immediately when optimization is off or a delayed check is already pending.
    /// </summary>
    public void SwitchTurn()
    {
        // 切换回合
        XqPieceColor newTurn = (currentTurn == XqPieceColor.Red) ? 
            XqPieceColor.Black : XqPieceColor.Red;
            
        SetCurrentTurnInternal(newTurn);
        
        // 检查游戏状态(用延迟协程优化性能)
        if (enablePerformanceOptimization && !isCheckingGameState)
        {
            StartCoroutine(DelayedGameStateCheck());
        }
        else
        {
            CheckGameState();
        }
    }
    
    // 延迟游戏状态检查 - 性能优化
    private IEnumerator DelayedGameStateCheck()
    {
        // The flag is set before the wait and cleared after the check. Stopping this coroutine
        // midway leaves it set, which is why RestartGame resets it.
        isCheckingGameState = true;
        yield return gameStateCheckWait;
        CheckGameState();
        isCheckingGameState = false;
    }

    /// <summary>
    /// Evaluates the side that is now to move, that is, the side that just received a move. If this
    /// side is checkmated, the opponent wins. The draw test runs only when there is no mate.
    /// </summary>
    private void CheckGameState()
    {
        if (boardManager == null || boardManager.GetRuleEngine() == null)
        {
            return;
        }
        
        XqRuleEngine ruleEngine = boardManager.GetRuleEngine();
        
        // 检查将军
        bool isInCheck = ruleEngine.IsInCheck(currentTurn);
        if (isInCheck)
        {
            OnCheck?.Invoke(currentTurn);
        }
        
        // 检查将死
        bool isCheckmate = ruleEngine.IsCheckmate(currentTurn);
        // Example: Black moves, SwitchTurn makes currentTurn Red, and IsCheckmate(Red) is true, so
        // the state becomes BlackWin.
        if (isCheckmate)
        {
            // 当前玩家被将死，对方胜利
            if (currentTurn == XqPieceColor.Red)
            {
                SetGameStateInternal(GameState.BlackWin);
            }
            else
            {
                SetGameStateInternal(GameState.RedWin);
            }
        }
        else
        {
            // 检查和棋
            bool isDraw = ruleEngine.IsDraw();
            if (isDraw)
            {
                SetGameStateInternal(GameState.Draw);
            }
        }
    }

    // 设置游戏状态和回合的内部方法
    private void SetGameStateInternal(GameState newState)
    {
        // Ignores repeats. Example: RestartGame from RedWin raises Start from InitGame and then
        // Playing from StartGame, which is two events.
        if (currentState != newState)
        {
            currentState = newState;
            OnGameStateChanged?.Invoke(currentState);
        }
    }

    private void SetCurrentTurnInternal(XqPieceColor newTurn)
    {
        if (currentTurn != newTurn)
        {
            currentTurn = newTurn;
            OnTurnChanged?.Invoke(currentTurn);
        }
    }

    // 公开方法，供外部调用
    public void SetGameState(GameState newState)
    {
        SetGameStateInternal(newState);
    }

    public void RestartGame()
    {
        // 停止任何正在进行的协程
        StopAllCoroutines();
        // StopAllCoroutines also kills any pending DelayedGameStateCheck before it can clear this
        // flag, so the flag is reset by hand.
        isCheckingGameState = false;
        
        // 重新初始化
        InitGame();
        StartGame();
        
        // 启动内存清理协程
        if (enablePerformanceOptimization)
        {
            StartCoroutine(PeriodicMemoryCleanup());
        }
    }
    
    // 延迟内存清理协程
    private IEnumerator PeriodicMemoryCleanup()
    {
        // 等待30秒后执行清理
        yield return new WaitForSeconds(30f);
        
        // 只在游戏进行中执行清理
        if (currentState == GameState.Playing)
        {
            // Runs once, 30 seconds after a restart. It unloads assets only if the game is still
            // in progress at that moment.
            Resources.UnloadUnusedAssets();
        }
    }
    
    // 强制清理内存 - 在场景切换或游戏结束时调用
    public void ForceMemoryCleanup()
    {
        // Does nothing when optimization is disabled. Unlike CleanUp, it leaves events and state
        // untouched.
        if (enablePerformanceOptimization)
        {
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        }
    }

    private IEnumerator DelayedAutoStart()
    {
        // 等待一帧，确保所有组件都已经初始化
        yield return null;
        
        // 如果棋盘未初始化，自动启动游戏
        if (!IsBoardInitialized())
        {
            // This is reached only if InitGame placed no pieces. For example, when no board
            // manager existed at Start, StartGame searches for one again.
            StartGame();
        }
    }
}
