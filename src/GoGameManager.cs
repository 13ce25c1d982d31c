/*
 * Holds the rules and state of a five-in-a-row game on a 13 by 13 grid and announces changes
 * through events. A single instance is kept in Instance, set by the first Awake. Cells hold 0 for
 * empty, 1 for Black and -1 for White, which match the Player values. TryPlacePiece validates a
 * move, records it, plays a sound, checks for a win and then a draw, and otherwise switches
 * player. A Black win schedules a delayed level advance that restarts the game, and the Android
 * back key can restart, reset to NotStarted or quit.
 */
using UnityEngine;
using System;
using System.Collections;

public class GoGameManager : MonoBehaviour
{
    /// <summary>
    /// Starts at 1 and is raised only by AdvanceToNextLevel. Restarts keep it.
    /// </summary>
    public int CurrentLevel { get; private set; } = 1;
    
    /// <summary>
    /// Values are stored directly in boardState so a cell can be cast to Player. Empty cells are 0,
    /// which is not a named member.
    /// </summary>
    public enum Player
    {
        Black = 1,
        White = -1
    }

    public enum GameState
    {
        NotStarted,
        Playing,
        GameOver
    }

    public enum GameResult
    {
        None,
        BlackWin,
        WhiteWin,
        Draw
    }

    /// <summary>
    /// Set by the first instance to wake. Later copies destroy their whole GameObject.
    /// </summary>
    public static GoGameManager Instance { get; private set; }
    public GameState CurrentGameState { get; private set; }
    public GameResult CurrentResult { get; private set; }
    public Player CurrentPlayer { get; private set; }

    public event Action<GameState, GameResult> OnGameStateChanged;
    public event Action<Player> OnCurrentPlayerChanged;
    public event Action<int> OnLevelChanged;
    public event Action OnGameReset;

    public const int BOARD_SIZE = 13;
    /// <summary>
    /// A line of five or more counts, so longer lines also win.
    /// </summary>
    public const int WIN_COUNT = 5;

    /// <summary>
    /// Indexed [x, y], where y is the board's z coordinate in GoBoard.
    /// </summary>
    private int[,] boardState;
    /// <summary>
    /// Cells only change from 0 to a colour between resets, so this equals the number of filled
    /// cells. Reaching 169 without a win is a draw.
    /// </summary>
    private int placedPiecesCount;
    public float victoryDelay = 1.5f;
    private Coroutine victoryCoroutine;
    private WaitForSeconds victoryWaitTime;

    [Header("移动端设置")]
    [Tooltip("启用安卓返回键支持")]
    public bool enableAndroidBackKey = true;
    
    [Tooltip("返回键操作类型")]
    public AndroidBackKeyAction backKeyAction = AndroidBackKeyAction.RestartGame;
    
    public enum AndroidBackKeyAction
    {
        RestartGame,      // 重新开始游戏
        ExitToMenu,       // 退出到主菜单
        QuitGame          // 退出游戏
    }

    public event Action OnAndroidBackKeyPressed;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            SetupGame();
            // Built once from victoryDelay, so changing victoryDelay after Awake does not change
            // the wait.
            victoryWaitTime = new WaitForSeconds(victoryDelay);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Leaves the state NotStarted, so TryPlacePiece rejects moves until StartNewGame. Events
    /// raised here reach only listeners subscribed before this Awake.
    /// </summary>
    private void SetupGame()
    {
        boardState = new int[BOARD_SIZE, BOARD_SIZE];
        CurrentGameState = GameState.NotStarted;
        CurrentResult = GameResult.None;
        CurrentPlayer = Player.Black;
        placedPiecesCount = 0;
        
        OnGameStateChanged?.Invoke(CurrentGameState, CurrentResult);
        OnLevelChanged?.Invoke(CurrentLevel);
    }

    private void Update()
    {
        // 安卓平台返回键支持
        if (enableAndroidBackKey && Application.platform == RuntimePlatform.Android)
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleAndroidBackKey();
            }
        }
    }

    private void HandleAndroidBackKey()
    {
        // Listeners hear the key first. In NotStarted, the restart and menu actions do nothing
        // beyond this event.
        OnAndroidBackKeyPressed?.Invoke();
        
        switch (backKeyAction)
        {
            case AndroidBackKeyAction.RestartGame:
                // 重新开始游戏
                if (CurrentGameState == GameState.Playing || CurrentGameState == GameState.GameOver)
                {
                    RestartCurrentLevel();
                }
                break;
                
            case AndroidBackKeyAction.ExitToMenu:
                // 退出到主菜单
                if (CurrentGameState == GameState.Playing || CurrentGameState == GameState.GameOver)
                {
                    // Leaves the stones and current player as they are. The next StartNewGame
                    // clears them.
                    StopVictoryCoroutine();
                    CurrentGameState = GameState.NotStarted;
                    CurrentResult = GameResult.None;
                    OnGameStateChanged?.Invoke(CurrentGameState, CurrentResult);
                    OnGameReset?.Invoke();
                }
                break;
                
            case AndroidBackKeyAction.QuitGame:
                // 退出游戏
                Application.Quit();
                break;
        }
    }

    public void StartNewGame()
    {
        // Stops a pending level advance so it cannot fire into the new game.
        StopVictoryCoroutine();
        
        // Zeroes all 169 cells, making every cell empty again.
        Array.Clear(boardState, 0, boardState.Length);
        CurrentGameState = GameState.Playing;
        CurrentResult = GameResult.None;
        CurrentPlayer = Player.Black;  // 确保黑棋先行
        placedPiecesCount = 0;
        
        OnGameStateChanged?.Invoke(CurrentGameState, CurrentResult);
        OnCurrentPlayerChanged?.Invoke(CurrentPlayer);
        OnGameReset?.Invoke();
    }

    private void StopVictoryCoroutine()
    {
        if (victoryCoroutine != null)
        {
            StopCoroutine(victoryCoroutine);
            victoryCoroutine = null;
        }
    }

    public void RestartCurrentLevel()
    {
        StartNewGame();
    }

    /// <summary>
    /// Raises the level before restarting, so OnLevelChanged fires ahead of the reset events.
    /// </summary>
    public void AdvanceToNextLevel()
    {
        CurrentLevel++;
        OnLevelChanged?.Invoke(CurrentLevel);
        StartNewGame();
    }

    /// <summary>
    /// One vector per axis. CheckWin walks each one both ways, which covers all eight neighbours.
    /// </summary>
    private static readonly int[][] directions = new int[][]
    {
        new int[] { 1, 0 },   // 横向
        new int[] { 0, 1 },   // 纵向
        new int[] { 1, 1 },   // 主对角线
        new int[] { 1, -1 }   // 副对角线
    };

    public bool CanPlacePiece(int x, int y)
    {
        // The bounds checks run before the array read, and short-circuiting prevents an
        // out-of-range index.
        return x >= 0 && x < BOARD_SIZE && y >= 0 && y < BOARD_SIZE && boardState[x, y] == 0;
    }

    public Player GetPieceAt(int x, int y)
    {
        // Has no bounds check, so out-of-range coordinates throw.
        return (Player)boardState[x, y];
    }

    /// <summary>
    /// Returns true whenever the stone was recorded, including winning and drawing moves. A false
    /// return leaves every field untouched.
    /// </summary>
    public bool TryPlacePiece(int x, int y)
    {
        // 只允许在Playing状态下落子
        if (CurrentGameState != GameState.Playing) return false;
        if (!CanPlacePiece(x, y)) return false;

        boardState[x, y] = (int)CurrentPlayer;
        placedPiecesCount++;
        
        // 播放落子音效
        if (GoSoundManager.Instance != null)
        {
            if (CurrentPlayer == Player.Black)
            {
                GoSoundManager.Instance.PlayBlackPieceSound();
            }
            else
            {
                GoSoundManager.Instance.PlayWhitePieceSound();
            }
        }

        // Checked before the draw, so a winning move on the last empty cell counts as a win.
        if (CheckWin(x, y))
        {
            CurrentGameState = GameState.GameOver;
            CurrentResult = CurrentPlayer == Player.Black ? GameResult.BlackWin : GameResult.WhiteWin;
            
            // 播放胜利/失败音效
            if (GoSoundManager.Instance != null)
            {
                if (CurrentResult == GameResult.BlackWin)
                {
                    // 玩家赢了（黑棋）
                    GoSoundManager.Instance.PlayWinSound();
                }
                else
                {
                    // AI赢了（白棋）
                    GoSoundManager.Instance.PlayLoseSound();
                }
            }
            
            OnGameStateChanged?.Invoke(CurrentGameState, CurrentResult);

            // 只有黑棋胜利才升级关卡
            if (CurrentResult == GameResult.BlackWin)
            {
                // White wins and draws stay in GameOver until something restarts the game.
                victoryCoroutine = StartCoroutine(HandleVictory());
            }

            return true;
        }
        else if (placedPiecesCount >= BOARD_SIZE * BOARD_SIZE)
        {
            CurrentGameState = GameState.GameOver;
            CurrentResult = GameResult.Draw;
            OnGameStateChanged?.Invoke(CurrentGameState, CurrentResult);
            return true;
        }

        // 交替玩家
        SwitchPlayer();
        
        return true;
    }

    private IEnumerator HandleVictory()
    {
        yield return victoryWaitTime;
        AdvanceToNextLevel();
        victoryCoroutine = null;
    }

    private void SwitchPlayer()
    {
        CurrentPlayer = CurrentPlayer == Player.Black ? Player.White : Player.Black;
        OnCurrentPlayerChanged?.Invoke(CurrentPlayer);
    }

    /// <summary>
    /// Counts the new stone plus matching runs on both sides. For example, a stone at (4,4) with
    /// same-colour stones at (2,4), (3,4), (5,4) and (6,4) gives 1 + 2 + 2 = 5, which is a win.
    /// </summary>
    private bool CheckWin(int x, int y)
    {
        int value = boardState[x, y];

        foreach (int[] dir in directions)
        {
            int count = 1 + 
                CountPieces(x, y, dir[0], dir[1], value) +
                CountPieces(x, y, -dir[0], -dir[1], value);

            if (count >= WIN_COUNT)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Starts one step away from the new stone and stops at the edge or at the first empty or
    /// opposing cell.
    /// </summary>
    private int CountPieces(int startX, int startY, int dirX, int dirY, int value)
    {
        int count = 0;
        int x = startX + dirX;
        int y = startY + dirY;

        while (x >= 0 && x < BOARD_SIZE && y >= 0 && y < BOARD_SIZE && boardState[x, y] == value)
        {
            count++;
            x += dirX;
            y += dirY;
        }

        return count;
    }

    /// <summary>
    /// 设置安卓返回键操作
    /// </summary>
    public void SetAndroidBackKeyAction(AndroidBackKeyAction action)
    {
        backKeyAction = action;
    }
    
    private void OnDestroy()
    {
        // 清理静态引用
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 清除事件订阅
        OnGameStateChanged = null;
        OnCurrentPlayerChanged = null;
        OnLevelChanged = null;
        OnGameReset = null;
        OnAndroidBackKeyPressed = null;
    }
}
