/*
 * Decides which moves are legal in Chinese chess on a 9-column by 10-row board, with columns x 0–8
 * and rows y 0–9, reading pieces through an XqBoardManager. Each piece type has its own generator
 * that builds a raw move list. GetPossibleMoves then filters that list by trying each move on a
 * temporary board and asking IsInCheck whether the mover's own general is attacked. IsInCheck uses
 * the unfiltered GetPieceMoves, so this filtering does not recurse. IsValidMove, IsCheckmate and
 * IsDraw are the public queries built on top of these, and every call reads the board manager's
 * current state.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 象棋规则引擎，负责规则验证和棋步检查
/// </summary>
public class XqRuleEngine : MonoBehaviour
{
    /// <summary>
    /// Every query reads squares through this board manager, and RemoveCheckedMoves temporarily
    /// swaps its board, so it must be set before any public method is called.
    /// </summary>
    private XqBoardManager boardManager;

    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        // Prefers a board manager on the same GameObject and falls back to searching the scene; if
        // neither exists, every later query throws on a null reference.
        boardManager = GetComponent<XqBoardManager>();
        if (boardManager == null)
        {
            boardManager = FindObjectOfType<XqBoardManager>();
        }
    }

    /// <summary>
    /// 检查移动是否合法
    /// </summary>
    /// <param name="piece">要移动的棋子</param>
    /// <param name="targetPosition">目标位置</param>
    /// <returns>是否合法</returns>
    public bool IsValidMove(XqPiece piece, Vector2Int targetPosition)
    {
        // 检查目标位置是否在棋盘内
        if (!boardManager.IsValidPosition(targetPosition))
        {
            // Off-board targets are rejected before any piece-specific work is done.
            return false;
        }

        // 检查目标位置是否有己方棋子
        XqPiece targetPiece = boardManager.GetPieceAt(targetPosition);
        if (targetPiece != null && targetPiece.PieceColor == piece.PieceColor)
        {
            // A square held by a friendly piece can never be a destination, whatever the piece
            // type.
            return false;
        }

        // 根据棋子类型检查移动规则
        List<Vector2Int> possibleMoves = GetPossibleMoves(piece);
        // GetPossibleMoves already removes moves that leave the mover in check, so this answer
        // covers both movement rules and self-check. It runs the full simulation for every call.
        return possibleMoves.Contains(targetPosition);
    }

    /// <summary>
    /// 获取棋子可能的移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    public List<Vector2Int> GetPossibleMoves(XqPiece piece)
    {
        List<Vector2Int> moves = new List<Vector2Int>();
        
        // A piece type not listed here leaves the list empty, so that piece has no legal moves.
        switch (piece.PieceType)
        {
            case XqPieceType.General:
                moves = GetGeneralMoves(piece);
                break;
            case XqPieceType.Advisor:
                moves = GetAdvisorMoves(piece);
                break;
            case XqPieceType.Elephant:
                moves = GetElephantMoves(piece);
                break;
            case XqPieceType.Chariot:
                moves = GetChariotMoves(piece);
                break;
            case XqPieceType.Horse:
                moves = GetHorseMoves(piece);
                break;
            case XqPieceType.Cannon:
                moves = GetCannonMoves(piece);
                break;
            case XqPieceType.Soldier:
                moves = GetSoldierMoves(piece);
                break;
        }
        
        // 移除会导致被将军的移动
        moves = RemoveCheckedMoves(piece, moves);
        
        return moves;
    }

    /// <summary>
    /// 获取帥/将的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetGeneralMoves(XqPiece piece)
    {
        // Generates the general's one-step orthogonal moves confined to its own palace, then may
        // append the face-to-face capture square.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 帥/将只能在九宫格内移动，且每次只能移动一格
        Vector2Int[] directions = new Vector2Int[] {
            new Vector2Int(0, 1),   // 上
            new Vector2Int(0, -1),  // 下
            new Vector2Int(-1, 0),  // 左
            new Vector2Int(1, 0)    // 右
        };
        
        foreach (Vector2Int dir in directions)
        {
            // For example, a red general at (4,0) tries (4,1), (3,0), (5,0) and (4,-1); IsInPalace
            // rejects (4,-1) because red palace rows are 0–2, so no separate bounds check is
            // needed.
            Vector2Int newPos = pos + dir;
            
            // 检查是否在九宫格内
            if (IsInPalace(newPos, piece.PieceColor))
            {
                XqPiece targetPiece = boardManager.GetPieceAt(newPos);
                // 如果目标位置没有己方棋子，可以移动
                if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
            }
        }
        
        // 帥/将不能面对面
        AddGeneralFaceMove(piece, moves);
        
        return moves;
    }
    
    /// <summary>
    /// 添加帥/将面对面的移动可能性
    /// </summary>
    private void AddGeneralFaceMove(XqPiece piece, List<Vector2Int> moves)
    {
        // Finds the enemy general on this general's column and, if nothing stands between them,
        // adds its square as a capture. When IsInCheck asks the enemy general for its moves, this
        // makes two facing generals count as check, which is how the face-to-face rule is
        // enforced.
        Vector2Int pos = piece.BoardPosition;
        XqPieceColor oppositePieceColor = piece.PieceColor == XqPieceColor.Red ? XqPieceColor.Black : XqPieceColor.Red;
        Vector2Int? oppositeGeneralPos = null;
        
        // 查找对方的帥/将位置
        for (int y = 0; y < 10; y++)
        {
            // Scans every row of this column from y=0 upward and stops at the first enemy general
            // found; an enemy general on another column is never found here.
            Vector2Int checkPos = new Vector2Int(pos.x, y);
            XqPiece checkPiece = boardManager.GetPieceAt(checkPos);
            if (checkPiece != null && checkPiece.PieceType == XqPieceType.General && checkPiece.PieceColor == oppositePieceColor)
            {
                oppositeGeneralPos = checkPos;
                break;
            }
        }
        
        // 如果找到对方帥/将，且两者之间没有其他棋子，可以移动到对方帥/将的位置
        if (oppositeGeneralPos.HasValue && oppositeGeneralPos.Value.x == pos.x)
        {
            bool hasObstacle = false;
            // For example, a red general at (4,0) and a black general at (4,7) give minY 0 and
            // maxY 7, so rows 1–6 are checked for blockers.
            int minY = Mathf.Min(pos.y, oppositeGeneralPos.Value.y);
            int maxY = Mathf.Max(pos.y, oppositeGeneralPos.Value.y);
            
            for (int y = minY + 1; y < maxY; y++)
            {
                Vector2Int checkPos = new Vector2Int(pos.x, y);
                if (boardManager.GetPieceAt(checkPos) != null)
                {
                    hasObstacle = true;
                    break;
                }
            }
            
            if (!hasObstacle)
            {
                // Added with no palace test, because the enemy general always stands in its own
                // palace.
                moves.Add(oppositeGeneralPos.Value);
            }
        }
    }

    /// <summary>
    /// 获取仕/士的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetAdvisorMoves(XqPiece piece)
    {
        // Advisors move one step diagonally and may not leave their own palace. IsInPalace also
        // rejects squares off the board.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 仕/士只能在九宫格内移动，且每次斜向移动一格
        Vector2Int[] directions = new Vector2Int[] {
            new Vector2Int(1, 1),    // 右上
            new Vector2Int(1, -1),   // 右下
            new Vector2Int(-1, 1),   // 左上
            new Vector2Int(-1, -1)   // 左下
        };
        
        foreach (Vector2Int dir in directions)
        {
            Vector2Int newPos = pos + dir;
            
            // 检查是否在九宫格内
            if (IsInPalace(newPos, piece.PieceColor))
            {
                XqPiece targetPiece = boardManager.GetPieceAt(newPos);
                // 如果目标位置没有己方棋子，可以移动
                if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
            }
        }
        
        return moves;
    }

    /// <summary>
    /// 获取相/象的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetElephantMoves(XqPiece piece)
    {
        // Elephants move exactly two squares diagonally, may not cross the river, and are blocked
        // when the midpoint, the eye, is occupied.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 相/象只能在己方半边移动，且斜向移动两格，中间不能有棋子
        Vector2Int[] directions = new Vector2Int[] {
            new Vector2Int(2, 2),    // 右上
            new Vector2Int(2, -2),   // 右下
            new Vector2Int(-2, 2),   // 左上
            new Vector2Int(-2, -2)   // 左下
        };
        
        foreach (Vector2Int dir in directions)
        {
            // HasCrossedRiver is negated so a red elephant stays in rows 0–4 and a black one in
            // rows 5–9.
            Vector2Int newPos = pos + dir;
            
            // 检查是否在己方半边和棋盘内
            if (boardManager.IsValidPosition(newPos) && !HasCrossedRiver(newPos, piece.PieceColor))
            {
                // 检查中间是否有棋子（象眼位置）
                Vector2Int eyePos = pos + new Vector2Int(dir.x / 2, dir.y / 2);
                // The eye is the midpoint of the move: direction (2,-2) halves to (1,-1), so an
                // elephant at (2,4) is blocked by a piece on (3,3).
                if (boardManager.GetPieceAt(eyePos) == null)
                {
                    XqPiece targetPiece = boardManager.GetPieceAt(newPos);
                    // 如果目标位置没有己方棋子，可以移动
                    if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                    {
                        moves.Add(newPos);
                    }
                }
            }
        }
        
        return moves;
    }

    /// <summary>
    /// 获取車/車的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetChariotMoves(XqPiece piece)
    {
        // Scans outward in the four orthogonal directions one square at a time. Each ray stops at
        // the first occupied square, and that square is included only if it holds an enemy piece.
        // The hard-coded limits 0–8 and 0–9 keep the scan on the board.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 車/車可以沿横向和纵向移动任意距离，中间不能有棋子
        
        // 横向移动 - 左
        for (int x = pos.x - 1; x >= 0; x--)
        {
            Vector2Int newPos = new Vector2Int(x, pos.y);
            XqPiece targetPiece = boardManager.GetPieceAt(newPos);
            
            if (targetPiece == null)
            {
                moves.Add(newPos);
            }
            else
            {
                // 如果是对方棋子，可以吃掉
                if (targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
                // Stopping here prevents the chariot from jumping over any piece, friend or foe.
                break; // 有棋子阻挡，停止移动
            }
        }
        
        // 横向移动 - 右
        for (int x = pos.x + 1; x < 9; x++)
        {
            Vector2Int newPos = new Vector2Int(x, pos.y);
            XqPiece targetPiece = boardManager.GetPieceAt(newPos);
            
            if (targetPiece == null)
            {
                moves.Add(newPos);
            }
            else
            {
                // 如果是对方棋子，可以吃掉
                if (targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
                break; // 有棋子阻挡，停止移动
            }
        }
        
        // 纵向移动 - 下
        for (int y = pos.y - 1; y >= 0; y--)
        {
            Vector2Int newPos = new Vector2Int(pos.x, y);
            XqPiece targetPiece = boardManager.GetPieceAt(newPos);
            
            if (targetPiece == null)
            {
                moves.Add(newPos);
            }
            else
            {
                // 如果是对方棋子，可以吃掉
                if (targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
                break; // 有棋子阻挡，停止移动
            }
        }
        
        // 纵向移动 - 上
        for (int y = pos.y + 1; y < 10; y++)
        {
            Vector2Int newPos = new Vector2Int(pos.x, y);
            XqPiece targetPiece = boardManager.GetPieceAt(newPos);
            
            if (targetPiece == null)
            {
                moves.Add(newPos);
            }
            else
            {
                // 如果是对方棋子，可以吃掉
                if (targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(newPos);
                }
                break; // 有棋子阻挡，停止移动
            }
        }
        
        return moves;
    }

    /// <summary>
    /// 获取馬/馬的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetHorseMoves(XqPiece piece)
    {
        // Both arrays are built from the current position, so they hold absolute squares, not
        // offsets. Entry i of blockDirs is the leg square for entry i of moveDirs: the
        // orthogonally adjacent square in the direction of the long leg of the L.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 馬/馬的走法是"日"字形，且有马脚限制
        Vector2Int[] moveDirs = new Vector2Int[] {
            new Vector2Int(pos.x + 1, pos.y + 2),  // 右上
            new Vector2Int(pos.x + 2, pos.y + 1),  // 右上
            new Vector2Int(pos.x + 2, pos.y - 1),  // 右下
            new Vector2Int(pos.x + 1, pos.y - 2),  // 右下
            new Vector2Int(pos.x - 1, pos.y - 2),  // 左下
            new Vector2Int(pos.x - 2, pos.y - 1),  // 左下
            new Vector2Int(pos.x - 2, pos.y + 1),  // 左上
            new Vector2Int(pos.x - 1, pos.y + 2)   // 左上
        };
        
        // For example, from (1,0) the jump to (2,2) has its leg at (1,1), and the jump to (3,1)
        // has its leg at (2,0).
        Vector2Int[] blockDirs = new Vector2Int[] {
            new Vector2Int(pos.x, pos.y + 1),      // 右上马脚
            new Vector2Int(pos.x + 1, pos.y),      // 右上马脚
            new Vector2Int(pos.x + 1, pos.y),      // 右下马脚
            new Vector2Int(pos.x, pos.y - 1),      // 右下马脚
            new Vector2Int(pos.x, pos.y - 1),      // 左下马脚
            new Vector2Int(pos.x - 1, pos.y),      // 左下马脚
            new Vector2Int(pos.x - 1, pos.y),      // 左上马脚
            new Vector2Int(pos.x, pos.y + 1)       // 左上马脚
        };
        
        for (int i = 0; i < moveDirs.Length; i++)
        {
            Vector2Int newPos = moveDirs[i];
            
            // 检查落点是否在棋盘内
            if (boardManager.IsValidPosition(newPos))
            {
                // 检查马脚是否被阻挡
                Vector2Int blockPos = blockDirs[i];
                // A leg square can be off the board only when its jump is also off the board, so
                // reaching this line means the leg lookup is an on-board square.
                if (boardManager.GetPieceAt(blockPos) == null)
                {
                    XqPiece targetPiece = boardManager.GetPieceAt(newPos);
                    // 如果目标位置没有己方棋子，可以移动
                    if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                    {
                        moves.Add(newPos);
                    }
                }
            }
        }
        
        return moves;
    }

    /// <summary>
    /// 获取炮/炮的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetCannonMoves(XqPiece piece)
    {
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 炮/炮可以沿横向和纵向移动任意距离
        // 隔一个棋子（炮架）可以吃掉对方棋子
        
        // 横向移动 - 左
        AddCannonMovesInDirection(piece, moves, new Vector2Int(-1, 0));
        
        // 横向移动 - 右
        AddCannonMovesInDirection(piece, moves, new Vector2Int(1, 0));
        
        // 纵向移动 - 下
        AddCannonMovesInDirection(piece, moves, new Vector2Int(0, -1));
        
        // 纵向移动 - 上
        AddCannonMovesInDirection(piece, moves, new Vector2Int(0, 1));
        
        return moves;
    }
    
    /// <summary>
    /// 在指定方向添加炮的移动
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <param name="moves">移动列表</param>
    /// <param name="direction">方向</param>
    private void AddCannonMovesInDirection(XqPiece piece, List<Vector2Int> moves, Vector2Int direction)
    {
        // Walks one ray in two phases. Before the first piece is met, empty squares are plain
        // moves. The first piece becomes the screen. After that, empty squares are skipped and the
        // next piece ends the ray, counting as a capture only if it is an enemy.
        Vector2Int pos = piece.BoardPosition;
        bool hasEncounteredPiece = false;
        
        // Nine steps is the longest any ray can travel on a 10-row board; the validity check below
        // ends horizontal rays earlier.
        for (int i = 1; i < 10; i++)
        {
            Vector2Int newPos = pos + direction * i;
            
            // 检查是否在棋盘内
            if (!boardManager.IsValidPosition(newPos))
            {
                break;
            }
            
            XqPiece targetPiece = boardManager.GetPieceAt(newPos);
            
            if (targetPiece == null)
            {
                // 如果没有遇到棋子，可以移动到这里
                if (!hasEncounteredPiece)
                {
                    moves.Add(newPos);
                }
            }
            else
            {
                // The screen itself is never a destination, whatever its color.
                if (!hasEncounteredPiece)
                {
                    // 遇到第一个棋子，作为炮架
                    hasEncounteredPiece = true;
                }
                else
                {
                    // 已经有一个棋子被视为炮架，现在遇到第二个棋子
                    // 如果是对方棋子，可以吃掉
                    if (targetPiece.PieceColor != piece.PieceColor)
                    {
                        moves.Add(newPos);
                    }
                    // For example, a cannon at (1,2) moving right adds (2,2), uses (3,2) as the
                    // screen, skips an empty (4,2) and captures an enemy on (5,2), then stops.
                    break; // 遇到第二个棋子后停止移动
                }
            }
        }
    }

    /// <summary>
    /// 获取兵/卒的可能移动位置
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetSoldierMoves(XqPiece piece)
    {
        // Soldiers step one square toward the enemy side: red toward higher y, black toward lower
        // y. After crossing the river they may also step sideways, but never backward.
        List<Vector2Int> moves = new List<Vector2Int>();
        Vector2Int pos = piece.BoardPosition;
        
        // 兵/卒只能前进，过河前只能向前一格
        bool hasCrossedRiver = HasCrossedRiver(pos, piece.PieceColor);
        
        // 确定前进方向
        int forwardDir = piece.PieceColor == XqPieceColor.Red ? 1 : -1;
        
        // 向前移动
        Vector2Int forwardPos = new Vector2Int(pos.x, pos.y + forwardDir);
        
        // A soldier on the far edge row has no forward square, so only sideways moves, if any,
        // remain.
        if (boardManager.IsValidPosition(forwardPos))
        {
            XqPiece targetPiece = boardManager.GetPieceAt(forwardPos);
            // 如果目标位置没有己方棋子，可以移动
            if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
            {
                moves.Add(forwardPos);
            }
        }
        
        // 过河后可以左右移动
        if (hasCrossedRiver)
        {
            // 向左移动
            Vector2Int leftPos = new Vector2Int(pos.x - 1, pos.y);
            // For example, a red soldier at (4,5) has crossed because 5 > 4, so it gets (4,6),
            // (3,5) and (5,5). At (4,3) it gets only (4,4).
            if (boardManager.IsValidPosition(leftPos))
            {
                XqPiece targetPiece = boardManager.GetPieceAt(leftPos);
                if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(leftPos);
                }
            }
            
            // 向右移动
            Vector2Int rightPos = new Vector2Int(pos.x + 1, pos.y);
            if (boardManager.IsValidPosition(rightPos))
            {
                XqPiece targetPiece = boardManager.GetPieceAt(rightPos);
                if (targetPiece == null || targetPiece.PieceColor != piece.PieceColor)
                {
                    moves.Add(rightPos);
                }
            }
        }
        
        return moves;
    }

    /// <summary>
    /// 检查位置是否在九宫格内
    /// </summary>
    /// <param name="position">位置</param>
    /// <param name="pieceColor">棋子颜色</param>
    /// <returns>是否在九宫格内</returns>
    private bool IsInPalace(Vector2Int position, XqPieceColor pieceColor)
    {
        // The palace is columns 3–5; red uses rows 0–2 and black rows 7–9. Any square outside the
        // board fails these ranges, so this doubles as a bounds check.
        bool xInRange = position.x >= 3 && position.x <= 5;
        bool yInRange = false;
        
        // Every color other than red is treated as black.
        if (pieceColor == XqPieceColor.Red)
        {
            // 红方九宫格在棋盘下方
            yInRange = position.y >= 0 && position.y <= 2;
        }
        else
        {
            // 黑方九宫格在棋盘上方
            yInRange = position.y >= 7 && position.y <= 9;
        }
        
        return xInRange && yInRange;
    }

    /// <summary>
    /// 检查位置是否已过河
    /// </summary>
    /// <param name="position">位置</param>
    /// <param name="pieceColor">棋子颜色</param>
    /// <returns>是否已过河</returns>
    private bool HasCrossedRiver(Vector2Int position, XqPieceColor pieceColor)
    {
        // Red's half is rows 0–4 and black's is rows 5–9; a square is across the river when it
        // lies in the opponent's half.
        if (pieceColor == XqPieceColor.Red)
        {
            // 红方过河线是y=4
            return position.y > 4;
        }
        else
        {
            // 黑方过河线是y=5
            return position.y < 5;
        }
    }

    /// <summary>
    /// 移除会导致被将军的移动
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <param name="possibleMoves">可能的移动位置列表</param>
    /// <returns>安全的移动位置列表</returns>
    private List<Vector2Int> RemoveCheckedMoves(XqPiece piece, List<Vector2Int> possibleMoves)
    {
        // Keeps only the candidate moves after which the mover's own side is not in check. Each
        // candidate is tried on a fresh board copy installed with SetBoard, and IsInCheck is
        // evaluated against it. The snapshot taken before the loop is reinstalled after each
        // candidate.
        List<Vector2Int> safeMoves = new List<Vector2Int>();
        Vector2Int originalPos = piece.BoardPosition;
        
        // 保留原始棋盘状态
        XqPiece[,] originalBoard = boardManager.GetBoardCopy();
        
        foreach (Vector2Int move in possibleMoves)
        {
            // The finally block restores the snapshot even when a candidate throws, so the next
            // candidate and later callers see the real board. A candidate that throws is logged
            // and left out of the result.
            try
            {
                // 临时移动棋子
                XqPiece capturedPiece = boardManager.GetPieceAt(move);
                
                // 设置新的临时棋盘状态
                XqPiece[,] tempBoard = boardManager.GetBoardCopy();
                
                // 从原位置移除
                tempBoard[originalPos.x, originalPos.y] = null;
                
                // 放到新位置
                tempBoard[move.x, move.y] = piece;
                
                // 应用临时棋盘
                boardManager.SetBoard(tempBoard);
                
                // 检查是否被将军
                bool isInCheck = IsInCheck(piece.PieceColor);
                
                // 如果不被将军，添加到安全移动列表
                if (!isInCheck)
                {
                    // Only moves whose simulated position is not in check reach the returned list,
                    // so an empty result means the piece has no legal move.
                    safeMoves.Add(move);
                }
            }
            catch (System.Exception e)
            {
                // 记录错误并继续处理其他走法
                Debug.LogError($"在检查移动 {piece.GetPieceName()} 从 {originalPos} 到 {move} 时发生错误: {e.Message}");
            }
            finally
            {
                // 恢复原始棋盘
                boardManager.SetBoard(originalBoard);
            }
        }
        
        return safeMoves;
    }

    /// <summary>
    /// 获取棋子可能的移动位置（不考虑是否会被将军）
    /// </summary>
    /// <param name="piece">棋子</param>
    /// <returns>可能的移动位置列表</returns>
    private List<Vector2Int> GetPieceMoves(XqPiece piece)
    {
        // Mirrors the dispatch in GetPossibleMoves but skips the check filter. IsInCheck relies on
        // this, because calling GetPossibleMoves from there would start another round of
        // simulation. Off-board squares are then dropped with RemoveAll.
        List<Vector2Int> moves = new List<Vector2Int>();
        
        // 根据棋子类型直接获取移动规则，避免无限递归
        switch (piece.PieceType)
        {
            case XqPieceType.General:
                moves = GetGeneralMoves(piece);
                break;
            case XqPieceType.Advisor:
                moves = GetAdvisorMoves(piece);
                break;
            case XqPieceType.Elephant:
                moves = GetElephantMoves(piece);
                break;
            case XqPieceType.Chariot:
                moves = GetChariotMoves(piece);
                break;
            case XqPieceType.Horse:
                moves = GetHorseMoves(piece);
                break;
            case XqPieceType.Cannon:
                moves = GetCannonMoves(piece);
                break;
            case XqPieceType.Soldier:
                moves = GetSoldierMoves(piece);
                break;
        }
        
        // 确保所有移动位置都在棋盘内
        moves.RemoveAll(pos => !boardManager.IsValidPosition(pos));
        
        return moves;
    }

    /// <summary>
    /// 检查是否被将军
    /// </summary>
    /// <param name="pieceColor">棋子颜色</param>
    /// <returns>是否被将军</returns>
    public bool IsInCheck(XqPieceColor pieceColor)
    {
        // Reports whether any enemy piece's raw move list contains this side's general square.
        // Because the raw lists come from GetPieceMoves, pins and self-check are ignored for the
        // attacker, which is what an attack test needs.
        try
        {
            // 找到己方的帥/将
            Vector2Int? generalPosition = FindGeneralPosition(pieceColor);
            
            // A missing general yields false rather than true, so a board with no general is never
            // reported as check or as checkmate.
            if (generalPosition == null)
            {
                // 找不到帥/将，可能游戏已经结束
                return false;
            }
            
            XqPieceColor oppositePieceColor = pieceColor == XqPieceColor.Red ? XqPieceColor.Black : XqPieceColor.Red;
            
            // 获取对方所有棋子
            for (int x = 0; x < 9; x++)
            {
                for (int y = 0; y < 10; y++)
                {
                    Vector2Int pos = new Vector2Int(x, y);
                    XqPiece piece = boardManager.GetPieceAt(pos);
                    
                    if (piece != null && piece.PieceColor == oppositePieceColor)
                    {
                        // 获取对方棋子的可能移动位置（不考虑是否会被将军）
                        List<Vector2Int> moves = GetPieceMoves(piece);
                        
                        // 如果能移动到帥/将的位置，则被将军
                        if (moves.Contains(generalPosition.Value))
                        {
                            // Returns at the first attacker found, scanning column by column.
                            return true;
                        }
                    }
                }
            }
            
            return false;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"检查将军状态时发生错误: {e.Message}");
            // An exception is logged and treated as not in check.
            return false;
        }
    }

    /// <summary>
    /// 找到帥/將的位置
    /// </summary>
    /// <param name="pieceColor">棋子顏色</param>
    /// <returns>帥/將的位置，如果找不到则返回null</returns>
    private Vector2Int? FindGeneralPosition(XqPieceColor pieceColor)
    {
        // Scans columns 0–8 and rows 0–9 in order and returns the first general of the color, or
        // null when there is none.
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                XqPiece piece = boardManager.GetPieceAt(new Vector2Int(x, y));
                if (piece != null && piece.PieceType == XqPieceType.General && piece.PieceColor == pieceColor)
                {
                    return new Vector2Int(x, y);
                }
            }
        }
        
        // 没有找到帥/將
        return null;
    }

    /// <summary>
    /// 检查是否将死
    /// </summary>
    /// <param name="pieceColor">棋子颜色</param>
    /// <returns>是否将死</returns>
    public bool IsCheckmate(XqPieceColor pieceColor)
    {
        // Checkmate requires being in check first, so a side with no legal moves that is not in
        // check gets false here.
        if (!IsInCheck(pieceColor))
        {
            return false;
        }
        
        // 检查是否有任何移动可以解除将军
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                Vector2Int pos = new Vector2Int(x, y);
                XqPiece piece = boardManager.GetPieceAt(pos);
                
                if (piece != null && piece.PieceColor == pieceColor)
                {
                    // 如果有任何棋子可以移动，则不是将死
                    List<Vector2Int> moves = GetPossibleMoves(piece);
                    // Each GetPossibleMoves call runs the full check simulation, so one surviving
                    // move from any friendly piece proves the position is not mate.
                    if (moves.Count > 0)
                    {
                        return false;
                    }
                }
            }
        }
        
        return true;
    }

    /// <summary>
    /// 检查是否和棋
    /// </summary>
    /// <returns>是否和棋</returns>
    public bool IsDraw()
    {
        // 简化版本：检查双方是否还有进攻棋子
        int redPieceCount = 0;
        // Counts every piece of each side, generals included, and notes whether a side still has a
        // chariot, horse, cannon or soldier. Generals, advisors and elephants do not count as
        // attackers.
        int blackPieceCount = 0;
        bool redHasOtherPieces = false;
        bool blackHasOtherPieces = false;
        
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                XqPiece piece = boardManager.GetPieceAt(new Vector2Int(x, y));
                
                if (piece != null)
                {
                    // Any piece type outside these four counts toward the piece total but not as
                    // an attacker.
                    bool isAttacker = piece.PieceType == XqPieceType.Chariot || piece.PieceType == XqPieceType.Horse ||
                                      piece.PieceType == XqPieceType.Cannon || piece.PieceType == XqPieceType.Soldier;
                    
                    if (piece.PieceColor == XqPieceColor.Red)
                    {
                        redPieceCount++;
                        if (isAttacker)
                        {
                            redHasOtherPieces = true;
                        }
                    }
                    else
                    {
                        blackPieceCount++;
                        if (isAttacker)
                        {
                            blackHasOtherPieces = true;
                        }
                    }
                }
            }
        }
        
        // 如果双方都只剩帥/將，则和棋
        if (redPieceCount == 1 && blackPieceCount == 1)
        {
            // A count of 1 means the side has exactly one piece left, expected to be its general.
            return true;
        }
        
        // 如果一方只剩帥/將，另一方剩帥/將和士/象，则和棋
        if ((redPieceCount == 1 && !blackHasOtherPieces) || 
            (blackPieceCount == 1 && !redHasOtherPieces))
        {
            // For example, red with a general and two advisors has a count of 3 and no attacker,
            // and black has only its general with a count of 1. The second test, black count 1 and
            // red without attackers, makes this a draw.
            return true;
        }
        
        return false;
    }
} 
