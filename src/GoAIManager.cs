/*
 * Plays the white side on a 13x13 grid. It listens for the game manager's turn-change event, and
 * when white is to move it starts a coroutine that waits a level-dependent delay, scores every
 * point the manager allows and places the highest-scoring one. Each point's score adds up the runs
 * of same-coloured stones that would touch it along four axes, with black runs weighted as threats
 * and white runs as gains, plus a bonus for nearness to the centre. The sum is then scaled or
 * randomised by the current level. CurrentLevel is read afresh at each stage, so a level change
 * takes effect on the next evaluation.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 围棋AI管理脚本 - 控制白子AI的决策逻辑
/// </summary>
public class GoAIManager : MonoBehaviour
{
    // 引用
    [Header("引用")]
    [Tooltip("棋盘引用")]
    public GoBoard board;
    
    // AI设置
    [Header("AI设置")]
    [Tooltip("AI思考时间（秒）")]
    public float thinkingTime = 1f;
    
    // 移动端优化参数
    [Header("移动端优化")]
    [Tooltip("AI计算深度（移动端建议1-2）")]
    [Range(1, 3)]
    public int calculationDepth = 1;
    [Tooltip("启用性能优化模式")]
    public bool enablePerformanceMode = true;
    
    // 方向数组
    private static readonly int[] dx = {-1, -1, -1, 0, 0, 1, 1, 1};
    /// <summary>
    /// Eight neighbour offsets. The evaluation uses only the first four and negates them for the
    /// opposite side, so each axis is walked both ways exactly once.
    /// </summary>
    private static readonly int[] dy = {-1, 0, 1, -1, 1, -1, 0, 1};
    
    // 协程引用
    private Coroutine aiThinkingCoroutine = null;
    
    // 预计算的值
    private int centerX, centerY;
    
    // 评分缓存
    private int[,] scoreCache;
    
    // 预计算的WaitForSeconds
    private WaitForSeconds thinkingWaitTime;
    
    /// <summary>
    /// The subscription happens only if the game manager already exists when Start runs; otherwise
    /// this component never reacts to turn changes.
    /// </summary>
    void Start()
    {
        // 预计算棋盘中心
        centerX = 6;
        // (6,6) is the middle of the 13x13 grid. It is the fallback move, the anchor of the search
        // bounds and the reference point for the centre-distance bonus.
        centerY = 6;
        
        // 初始化评分缓存
        scoreCache = new int[13, 13];
        
        // 预计算AI思考等待时间
        thinkingWaitTime = new WaitForSeconds(thinkingTime);
        
        // 监听回合变化
        if (GoGameManager.Instance != null)
        {
            GoGameManager.Instance.OnCurrentPlayerChanged += OnPlayerChanged;
        }
    }
    
    void OnPlayerChanged(GoGameManager.Player currentPlayer)
    {
        // 如果轮到白子（AI）
        if (currentPlayer == GoGameManager.Player.White)
        {
            // Stopping any earlier coroutine keeps at most one AI turn pending, so a repeated
            // White notification cannot produce two moves.
            if (aiThinkingCoroutine != null)
            {
                StopCoroutine(aiThinkingCoroutine);
            }
            aiThinkingCoroutine = StartCoroutine(AITurn());
        }
    }
    
    /// <summary>
    /// The delay comes from CalculateThinkingTime, which interpolates within three level bands:
    /// level 3 gives 0.3 + 0.3 × 2/3 = 0.5 s, level 6 gives 0.85 s, level 9 gives 1.6 s, and any
    /// level of 10 or more stays at 2.0 s.
    /// </summary>
    IEnumerator AITurn()
    {
        // 获取当前难度等级
        int currentLevel = GoGameManager.Instance != null ? GoGameManager.Instance.CurrentLevel : 1;
        
        // 根据难度等级计算思考时间
        float currentThinkingTime = CalculateThinkingTime(currentLevel);
        
        // AI思考时间
        yield return new WaitForSeconds(currentThinkingTime);
        
        // 确保游戏仍然处于进行状态，且轮到白子
        if (GoGameManager.Instance == null || 
            GoGameManager.Instance.CurrentGameState != GoGameManager.GameState.Playing || 
            GoGameManager.Instance.CurrentPlayer != GoGameManager.Player.White)
        {
            // The state is checked again after the wait because the game may have ended or passed
            // the turn while the coroutine slept.
            yield break;
        }
        
        // 获取AI最佳落点
        (int bestX, int bestY) = GetBestMove();
        
        // 执行AI的棋子放置
        if (GoGameManager.Instance.TryPlacePiece(bestX, bestY))
        {
            // The visual board is updated only after the manager accepts the move. If
            // TryPlacePiece refuses, nothing is placed and no other point is tried.
            if (board != null)
            {
                board.PlacePiece(bestX, bestY, GoGameManager.Player.White);
            }
        }
        
        aiThinkingCoroutine = null;
    }
    
    /// <summary>
    /// 根据难度等级计算AI思考时间
    /// </summary>
    float CalculateThinkingTime(int level)
    {
        // 更快的时间增长曲线，让高等级AI响应更快
        if (level <= 4)
        {
            // 初级（1-4级）：0.3-0.6秒
            return Mathf.Lerp(0.3f, 0.6f, (level - 1) / 3f);
        }
        else if (level <= 7)
        {
            // 中等（5-7级）：0.7-1.0秒
            return Mathf.Lerp(0.7f, 1.0f, (level - 5) / 2f);
        }
        else
        {
            // 高级（8-10级）：1.2-2.0秒，但增长更平缓
            return Mathf.Lerp(1.2f, 2.0f, Mathf.Min((level - 8) / 2f, 1f));
        }
    }
    
    (int bestX, int bestY) GetBestMove()
    {
        System.Array.Clear(scoreCache, 0, scoreCache.Length);
        
        // Starting below every possible score guarantees the first legal point is taken. The
        // strict comparison below keeps the earliest point in x-then-y order when scores tie.
        int bestScore = int.MinValue;
        int bestX = centerX;
        int bestY = centerY;
        bool foundValidMove = false;
        
        // 优化搜索范围
        int minX = enablePerformanceMode ? Mathf.Max(0, centerX - 6) : 0;
        // With the centre at 6, performance mode yields bounds 0 to 13 on both axes, the same full
        // board the other mode scans.
        int maxX = enablePerformanceMode ? Mathf.Min(13, centerX + 7) : 13;
        int minY = enablePerformanceMode ? Mathf.Max(0, centerY - 6) : 0;
        int maxY = enablePerformanceMode ? Mathf.Min(13, centerY + 7) : 13;
        
        for (int x = minX; x < maxX; x++)
        {
            for (int y = minY; y < maxY; y++)
            {
                if (GoGameManager.Instance.CanPlacePiece(x, y))
                {
                    int score = EvaluatePosition(x, y);
                    score = AdjustScoreByDifficulty(score);
                    scoreCache[x, y] = score;
                    
                    if (score > bestScore)
                    {
                        bestScore = score;
                        bestX = x;
                        bestY = y;
                        foundValidMove = true;
                    }
                }
            }
        }
        
        if (!foundValidMove)
        {
            bestX = centerX;
            bestY = centerY;
        }
        
        return (bestX, bestY);
    }
    
    /// <summary>
    /// 根据难度等级调整AI评分
    /// </summary>
    int AdjustScoreByDifficulty(int originalScore)
    {
        // Called once per candidate point, so at low levels each point draws its own random number
        // and the ranking itself gets shuffled.
        int currentLevel = GoGameManager.Instance.CurrentLevel;
        
        if (currentLevel <= 4)
        {
            // 初级AI：添加随机性，有时会走次优选择
            float randomFactor = 0.7f - (currentLevel * 0.1f); // 等级1: 0.6, 等级4: 0.3
            // At level 2 the threshold is 0.5. About half the points are cut to 20–50 % of their
            // score and the rest to 60 %, so a weaker point can overtake a stronger one.
            if (UnityEngine.Random.value < randomFactor)
            {
                // 随机调整，有时会降低评分
                return Mathf.RoundToInt(originalScore * UnityEngine.Random.Range(0.2f, 0.5f));
            }
            // 否则按固定比例降低评分
            return Mathf.RoundToInt(originalScore * 0.6f);
        }
        else if (currentLevel <= 7)
        {
            // 中等AI：平衡的评分
            float balanceFactor = 0.55f + ((currentLevel - 4) * 0.15f); // 等级5: 0.7, 等级7: 1.0
            // Level 6 gives 0.55 + 2 × 0.15 = 0.85. Every candidate gets the same factor, so at
            // these levels only rounding ties can change which point wins.
            return Mathf.RoundToInt(originalScore * balanceFactor);
        }
        else
        {
            // 高级AI：放大评分
            float defensiveBonus = 1.0f + ((currentLevel - 7) * 0.2f); // 等级8: 1.2, 等级10: 1.6
            return Mathf.RoundToInt(originalScore * defensiveBonus);
        }
    }
    
    /// <summary>
    /// The score for a point is the sum, over four axes, of the stones that would join it, counted
    /// separately per colour on both sides. For example, two black stones on one side and one on
    /// the other give a black line of 3, which at level 5 adds 100 × 9 = 900.
    /// </summary>
    int EvaluatePosition(int x, int y)
    {
        int totalScore = 0;
        int currentLevel = GoGameManager.Instance.CurrentLevel;
        
        // 检查四个方向
        for (int i = 0; i < 4; i++)
        {
            // 黑子威胁
            int blackPositive = CountPieces(x, y, dx[i], dy[i], GoGameManager.Player.Black);
            int blackNegative = CountPieces(x, y, -dx[i], -dy[i], GoGameManager.Player.Black);
            int blackLine = blackPositive + blackNegative;
            
            // 白子优势
            int whitePositive = CountPieces(x, y, dx[i], dy[i], GoGameManager.Player.White);
            int whiteNegative = CountPieces(x, y, -dx[i], -dy[i], GoGameManager.Player.White);
            int whiteLine = whitePositive + whiteNegative;
            
            // 计算总评分
            if (blackLine > 0)
            {
                totalScore += EvaluateLineScore(blackLine, true);
            }
            
            if (whiteLine > 0)
            {
                totalScore += EvaluateLineScore(whiteLine, false);
            }
        }
        
        // 中心位置评分
        int distanceFromCenter = Mathf.Abs(x - centerX) + Mathf.Abs(y - centerY);
        // Manhattan distance from (6,6): the centre adds 20, a point at distance 5 adds 10, and a
        // corner at distance 12 subtracts 4.
        totalScore += (10 - distanceFromCenter) * 2;
        
        // 高级AI特殊策略：优先考虑进攻关键点，制造多个威胁
        if (currentLevel >= 8)
        {
            // 检查是否能同时威胁到多个方向
            int offensiveThreats = 0;
            for (int i = 0; i < 4; i++)
            {
                int whitePositive = CountPieces(x, y, dx[i], dy[i], GoGameManager.Player.White);
                int whiteNegative = CountPieces(x, y, -dx[i], -dy[i], GoGameManager.Player.White);
                // An axis counts as a threat when at least two white stones would join this point
                // along it. Two or more such axes earn the large bonus below.
                if (whitePositive + whiteNegative >= 2)
                {
                    offensiveThreats++;
                }
            }
            
            // 如果能在多个方向形成威胁，给予额外评分
            if (offensiveThreats >= 2)
            {
                totalScore += 500 * (currentLevel - 7); // 等级8: +500, 等级9: +1000, 等级10: +1500
            }
        }
        
        return totalScore;
    }
    
    /// <summary>
    /// 根据难度调整评分策略，计算线段评分
    /// </summary>
    int EvaluateLineScore(int count, bool isOpponent)
    {
        // Black runs always use a multiplier of 100, while white runs use 80 + 5 × level. From
        // level 5 upward (105 and more), white's own lines outweigh equal black ones.
        int currentLevel = GoGameManager.Instance.CurrentLevel;
        
        int baseScore = 100;
        int defenseMultiplier = 80 + currentLevel * 5; // 等级越高系数越高
        
        // 基础评分乘数
        int scoreMultiplier = isOpponent ? baseScore : defenseMultiplier;
        
        // 计算底层评分因子（随难度递增）
        int baseFactor = 1;
        switch(count)
        {
            case 4:
                // 四连威胁（最严重）
                if (currentLevel <= 4)
                {
                    baseFactor = 10 + currentLevel * 10;
                }
                else if (currentLevel <= 7)
                {
                    baseFactor = 50 + (currentLevel - 4) * 15;
                }
                else
                {
                    baseFactor = 100 + (currentLevel - 8) * 20;
                }
                // Level 9, white run of 4: baseFactor 100 + 20 = 120, multiplier 125, result
                // 15000.
                return scoreMultiplier * baseFactor;
                
            case 3:
                // 三连威胁
                if (currentLevel <= 4)
                {
                    baseFactor = 1 + currentLevel;
                }
                else if (currentLevel <= 7)
                {
                    baseFactor = 6 + (currentLevel - 4) * 3;
                }
                else
                {
                    baseFactor = 20 + (currentLevel - 8) * 5;
                }
                return scoreMultiplier * baseFactor;
                
            case 2:
                // 两连
                if (currentLevel <= 4)
                {
                    baseFactor = 1;
                }
                else if (currentLevel <= 7)
                {
                    baseFactor = 2 + (currentLevel - 5);
                }
                else
                {
                    baseFactor = 5 + (currentLevel - 8);
                }
                return scoreMultiplier * baseFactor;
                
            case 1:
                // 单子
                return scoreMultiplier;
                
            // Runs longer than four fall here and add nothing; each side may count up to 5, or up
            // to 10 without performance mode.
            default:
                return 0;
        }
    }
    
    /// <summary>
    /// 计数指定方向上特定玩家的棋子数量
    /// 性能优化：限制计数深度
    /// </summary>
    int CountPieces(int startX, int startY, int dirX, int dirY, GoGameManager.Player player)
    {
        // Walking starts at the neighbour, not at the start point itself. It stops at the board
        // edge, at the first cell not holding the given player's stone, or at the cap below.
        int count = 0;
        int x = startX + dirX;
        int y = startY + dirY;
        
        // 计数上限
        int maxCount = enablePerformanceMode ? 5 : 10;
        
        // 直接在循环条件中检查边界
        while (x >= 0 && x < 13 && y >= 0 && y < 13 && count < maxCount)
        {
            if (GoGameManager.Instance.GetPieceAt(x, y) != player)
            {
                break;
            }
            
            count++;
            x += dirX;
            y += dirY;
        }
        
        return count;
    }
    
    // 公共API
    public void SetThinkingTime(float time)
    {
        // Only the cached wait object is refreshed; AITurn computes its own delay from the level.
        thinkingTime = time;
        // 更新等待时间
        thinkingWaitTime = new WaitForSeconds(thinkingTime);
    }
    
    public void SetPerformanceMode(bool enabled)
    {
        enablePerformanceMode = enabled;
    }
    
    // 资源清理
    void OnDestroy()
    {
        // 停止所有协程和计时器
        StopAllCoroutines();
        CancelInvoke();
        
        // 清理协程引用
        if (aiThinkingCoroutine != null)
        {
            aiThinkingCoroutine = null;
        }
        
        // 取消事件订阅
        if (GoGameManager.Instance != null)
        {
            GoGameManager.Instance.OnCurrentPlayerChanged -= OnPlayerChanged;
        }
        
        // 清理WaitForSeconds引用
        thinkingWaitTime = null;
        
        Debug.Log("[GoAIManager] AI管理器资源已完全清理");
    }
}
