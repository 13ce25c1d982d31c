/*
 * Plays one Xiangqi side automatically. When the game manager reports that it is this side's turn
 * during play, a delayed coroutine scores every legal move of its pieces and plays one, chosen
 * according to a difficulty from 1 to 3. A score adds the captured piece's value, check and
 * checkmate bonuses (found by briefly installing an edited board in the board manager) and small
 * position bonuses. Player wins against it are counted and, after a set number, raise the
 * difficulty; both values are kept in PlayerPrefs. References are looked up in Awake and events
 * are subscribed in Start.
 */
using System.Collections;
using UnityEngine;
using System.Collections.Generic;

public class XqAIPlayer : MonoBehaviour
{
    [SerializeField] private XqPieceColor aiColor = XqPieceColor.Black;
    [SerializeField] private float thinkingTime = 1f;
    
    [Header("AI难度设置")]
    [SerializeField] private int difficulty = 1; // 1:简单 2:中等 3:困难
    [SerializeField] private bool autoDifficultyAdjust = true;
    [SerializeField] private int winsToIncreaseDifficulty = 2;
    /// <summary>
    /// Player wins since the last difficulty step, saved together with the difficulty under the two
    /// keys below.
    /// </summary>
    private int playerWinCount = 0;
    
    private XqGameManager gameManager;
    private XqBoardManager boardManager;
    private XqRuleEngine ruleEngine;
    
    // 存储数据的键
    private const string PLAYER_WIN_COUNT_KEY = "PlayerWinCount";
    private const string AI_DIFFICULTY_KEY = "AIDifficulty";
    
    [SerializeField] private bool isEnabled = true;
    /// <summary>
    /// Incremented each time Think starts; a Think whose stored number no longer matches after its
    /// wait gives up.
    /// </summary>
    private int thinkRequest = 0;
    
    public XqPieceColor AIColor => aiColor;
    public bool IsEnabled { get => isEnabled; set => isEnabled = value; }
    
    private void Awake()
    {
        // Tries the singleton first and falls back to a scene search. The rule engine comes from
        // the board manager, so without a board manager MakeMove does nothing.
        gameManager = XqGameManager.Instance;
        if (gameManager == null)
        {
            gameManager = FindObjectOfType<XqGameManager>();
        }
        
        boardManager = FindObjectOfType<XqBoardManager>();
        if (boardManager != null)
        {
            ruleEngine = boardManager.GetRuleEngine();
        }
        
        LoadPlayerData();
    }
    
    private void Start()
    {
        if (gameManager != null)
        {
            gameManager.OnTurnChanged += OnTurnChanged;
            gameManager.OnGameStateChanged += OnGameStateChanged;
        }
    }
    
    private void OnDestroy()
    {
        if (gameManager != null)
        {
            gameManager.OnTurnChanged -= OnTurnChanged;
            gameManager.OnGameStateChanged -= OnGameStateChanged;
        }
    }
    
    private void OnTurnChanged(XqPieceColor newTurn)
    {
        // Each turn change to the AI color starts a new Think coroutine; only the latest one acts.
        if (isEnabled && newTurn == aiColor && gameManager.CurrentState == XqGameManager.GameState.Playing)
        {
            StartCoroutine(Think());
        }
    }
    
    private void OnGameStateChanged(XqGameManager.GameState newState)
    {
        // Also starts thinking when play begins with the AI to move. If both events fire, the
        // thinkRequest check lets only the later coroutine act.
        if (isEnabled && newState == XqGameManager.GameState.Playing && gameManager.CurrentTurn == aiColor)
        {
            StartCoroutine(Think());
        }
        
        // 自动调整难度
        if (autoDifficultyAdjust)
        {
            // 如果玩家赢了（对手的胜利状态）
            if ((aiColor == XqPieceColor.Red && newState == XqGameManager.GameState.BlackWin) ||
                (aiColor == XqPieceColor.Black && newState == XqGameManager.GameState.RedWin))
            {
                playerWinCount++;
                
                // Example with winsToIncreaseDifficulty 2 at difficulty 1: the first win saves
                // count 1, and the second raises difficulty to 2 and resets the count to 0. At
                // difficulty 3 the count keeps growing and is saved on each win.
                if (playerWinCount >= winsToIncreaseDifficulty && difficulty < 3)
                {
                    difficulty++;
                    playerWinCount = 0;
                    SavePlayerData();
                }
                else
                {
                    SavePlayerData();
                }
            }
        }
    }
    
    private string GetDifficultyName()
    {
        switch (difficulty)
        {
            case 1: return "简单";
            case 2: return "中等";
            case 3: return "困难";
            default: return "未知";
        }
    }
    
    // 存储玩家数据
    private void SavePlayerData()
    {
        PlayerPrefs.SetInt(PLAYER_WIN_COUNT_KEY, playerWinCount);
        PlayerPrefs.SetInt(AI_DIFFICULTY_KEY, difficulty);
        // Save writes both values to disk right away instead of waiting for the application to
        // quit.
        PlayerPrefs.Save();
    }
    
    // 加载玩家数据
    private void LoadPlayerData()
    {
        if (PlayerPrefs.HasKey(PLAYER_WIN_COUNT_KEY))
        {
            playerWinCount = PlayerPrefs.GetInt(PLAYER_WIN_COUNT_KEY);
        }
        
        if (PlayerPrefs.HasKey(AI_DIFFICULTY_KEY))
        {
            difficulty = PlayerPrefs.GetInt(AI_DIFFICULTY_KEY);
            // The stored difficulty is clamped on load, while the win count is used as stored.
            difficulty = Mathf.Clamp(difficulty, 1, 3);
        }
    }
    
    private IEnumerator Think()
    {
        // Taking the number before the wait ties this run to the newest request.
        int request = ++thinkRequest;
        // 模拟思考时间
        yield return new WaitForSeconds(thinkingTime);
        
        // Re-checked after the delay because, during the wait, the game may have ended, the turn
        // passed, the AI been disabled or a newer Think started.
        if (request != thinkRequest || !isEnabled || gameManager == null ||
            gameManager.CurrentState != XqGameManager.GameState.Playing || gameManager.CurrentTurn != aiColor)
        {
            yield break;
        }
        
        // 执行AI移动
        MakeMove();
    }
    
    private void MakeMove()
    {
        if (boardManager == null || ruleEngine == null)
        {
            return;
        }
        
        // 获取所有合法移动
        var bestMove = GetBestMove();
        
        // A null piece is how GetBestMove signals that no legal move exists.
        if (bestMove.piece != null)
        {
            // 执行移动
            boardManager.SelectPiece(bestMove.piece.BoardPosition);
            // The move is issued as two SelectPiece calls, first with the piece's own square and
            // then with the target square.
            boardManager.SelectPiece(bestMove.targetPosition);
        }
        else
        {
            // AI无法移动，玩家获胜
            // 直接调用GameManager的SetGameState方法
            if (aiColor == XqPieceColor.Black)
            {
                // Having no move counts as a loss for the AI side, so the opposite colour is
                // declared the winner.
                gameManager.SetGameState(XqGameManager.GameState.RedWin);
            }
            else
            {
                gameManager.SetGameState(XqGameManager.GameState.BlackWin);
            }
        }
    }
    
    private (XqPiece piece, Vector2Int targetPosition) GetBestMove()
    {
        var allMoves = new List<(XqPiece piece, Vector2Int targetPosition, int score)>();
        
        // 遍历所有AI棋子
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                Vector2Int position = new Vector2Int(x, y);
                XqPiece piece = boardManager.GetPieceAt(position);
                
                if (piece != null && piece.PieceColor == aiColor)
                {
                    // 获取该棋子的所有合法移动
                    var possibleMoves = piece.GetPossibleMoves();
                    
                    foreach (var targetPosition in possibleMoves)
                    {
                        // 评估移动
                        int score = EvaluateMove(piece, targetPosition);
                        allMoves.Add((piece, targetPosition, score));
                    }
                }
            }
        }
        
        if (allMoves.Count == 0)
        {
            return (null, Vector2Int.zero);
        }
        
        // 根据难度选择移动
        switch (difficulty)
        {
            case 1: // 简单：随机选择
                // Random.Range with ints excludes its upper bound, so every index from 0 to
                // Count-1 can come up.
                int randomIndex = Random.Range(0, allMoves.Count);
                return (allMoves[randomIndex].piece, allMoves[randomIndex].targetPosition);
                
            case 2: // 中等：70%概率选择最佳移动，30%概率随机
                if (Random.value < 0.7f)
                {
                    // Sorting by score in descending order puts the best move first. List.Sort is
                    // not stable, so which of several equal scores wins is not fixed.
                    allMoves.Sort((a, b) => b.score.CompareTo(a.score));
                    return (allMoves[0].piece, allMoves[0].targetPosition);
                }
                else
                {
                    int randomIndex2 = Random.Range(0, allMoves.Count);
                    return (allMoves[randomIndex2].piece, allMoves[randomIndex2].targetPosition);
                }
                
            case 3: // 困难：总是选择最佳移动
            default:
                allMoves.Sort((a, b) => b.score.CompareTo(a.score));
                return (allMoves[0].piece, allMoves[0].targetPosition);
        }
    }
    
    private int EvaluateMove(XqPiece piece, Vector2Int targetPos)
    {
        int score = 0;
        
        // 吃子得分
        XqPiece targetPiece = boardManager.GetPieceAt(targetPos);
        if (targetPiece != null)
        {
            // For example, taking a chariot adds 50, while taking the general adds 100 plus the
            // 1000 below, which outweighs every other term.
            score += GetPieceValue(targetPiece.PieceType);
            
            // 吃主帅得分
            if (targetPiece.PieceType == XqPieceType.General)
            {
                score += 1000;
            }
        }
        
        // 将军得分
        // 模拟移动，检查是否导致将军
        Vector2Int originalPos = piece.BoardPosition;
        
        // 保存原始棋盘状态
        XqPiece[,] originalBoard = boardManager.GetBoardCopy();
        
        // 模拟移动
        originalBoard[originalPos.x, originalPos.y] = null;
        // The board from GetBoardCopy is edited to show the moved piece, so the rule engine's
        // check tests below see the position after the move.
        originalBoard[targetPos.x, targetPos.y] = piece;
        
        // 检查模拟移动后的状态
        XqPiece[,] tempBoard = boardManager.GetBoard();
        // The board from GetBoard is kept before the edited one is installed, and is put back
        // after the check tests; every evaluation swaps the manager's board in and out this way.
        boardManager.SetBoard(originalBoard);
        
        XqPieceColor opponentColor = aiColor == XqPieceColor.Black ? XqPieceColor.Red : XqPieceColor.Black;
        bool isCheck = ruleEngine.IsInCheck(opponentColor);
        if (isCheck)
        {
            // Check adds 50 and checkmate adds 500 more, so a mating move gains 550 before the
            // other terms.
            score += 50;
            
            // 检查是否将死
            bool isCheckmate = ruleEngine.IsCheckmate(opponentColor);
            if (isCheckmate)
            {
                score += 500;
            }
        }
        
        // 恢复原始棋盘状态
        boardManager.SetBoard(tempBoard);
        
        // 棋子位置得分
        if (piece.PieceType == XqPieceType.Soldier)
        {
            // 兵过河得分
            if ((aiColor == XqPieceColor.Red && targetPos.y > 4) ||
                (aiColor == XqPieceColor.Black && targetPos.y < 5))
            {
                // Red counts as across the river at y 5 and above, Black at y 4 and below.
                score += 10;
            }
        }
        
        // 普通车放在中路得分
        if (piece.PieceType == XqPieceType.Chariot)
        {
            // A chariot landing on columns 3 to 5 gets 5.
            if (targetPos.x >= 3 && targetPos.x <= 5)
            {
                score += 5;
            }
        }
        
        // 随机因素，增加游戏趣味性
        score += Random.Range(0, 3);
        
        // Random.Range(0, 3) adds 0, 1 or 2. For example, a Black soldier moving to y 4 with no
        // capture or check scores 10 plus that random amount.
        return score;
    }
    
    private int GetPieceValue(XqPieceType pieceType)
    {
        switch (pieceType)
        {
            case XqPieceType.General: return 100;
            case XqPieceType.Chariot: return 50;
            case XqPieceType.Horse: return 40;
            case XqPieceType.Cannon: return 40;
            case XqPieceType.Elephant: return 20;
            case XqPieceType.Advisor: return 20;
            case XqPieceType.Soldier: return 10;
            default: return 0;
        }
    }
    
    // 公共方法
    public void SetAIColor(XqPieceColor color)
    {
        // Only changes the colour that later turn events are compared against; a Think already
        // waiting checks the new colour after its delay.
        aiColor = color;
    }
    
    public void SetDifficulty(int newDifficulty)
    {
        // Clamped and saved at once, so the next session loads the new level.
        difficulty = Mathf.Clamp(newDifficulty, 1, 3);
        SavePlayerData();
    }
}
