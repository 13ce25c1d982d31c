/*
 * Keeps a 9×10 grid of piece references for a xiangqi board, sets up the 32 starting pieces and
 * turns taps into selections and moves. Pieces come from a queue of inactive instances, or are
 * instantiated when the queue is off or empty, and go back to it when cleared or captured. A tap
 * goes from HandleBoardClick to GetBoardPosition and then to SelectPiece. SelectPiece reads the
 * side to move from XqGameManager.Instance and asks XqRuleEngine whether a move is legal. After a
 * legal move it calls MovePiece, which updates the grid and raises OnPieceCaptured and
 * OnPieceMoved, and then XqGameManager.SwitchTurn. A one-entry cache speeds up cell-to-world
 * conversion.
 */
using System.Collections.Generic;
using UnityEngine;
using System.Collections;

public class XqBoardManager : MonoBehaviour
{
    /// <summary>
    /// Indexed [x, y]. x is the file, 0 to 8, and y is the rank, 0 to 9. Red starts on ranks 0 to 3
    /// and Black on ranks 6 to 9. A null entry is an empty point. GetBoard hands out this same
    /// array, and SetBoard replaces it.
    /// </summary>
    private XqPiece[,] board = new XqPiece[BOARD_WIDTH, BOARD_HEIGHT];
    [SerializeField]
    private XqRuleEngine ruleEngine;
    [SerializeField]
    private Vector3 boardOffset = new Vector3(-4f, -4.5f, 0f); // 棋盘左下角坐标，适应中国象棋
    [SerializeField]
    private float cellSize = 1f; // 格子大小

    [SerializeField]
    private XqPiece piecePrefab;
    [SerializeField]
    private Transform piecesContainer;
    
    // 存储选中的棋子
    private XqPiece selectedPiece;

    // 性能优化设置
    [Header("移动设备优化")]
    [SerializeField] private bool enablePerformanceOptimization = true;
    [SerializeField] private bool poolPieces = true;
    
    // 缓存
    private Vector2Int cachedBoardPosition = Vector2Int.zero;
    private Vector3 cachedWorldPosition = Vector3.zero;
    
    // 棋子对象池
    private Queue<XqPiece> piecePool;
    /// <summary>
    /// This matches the number of PlacePiece calls in PlaceInitialPieces: 2 generals, plus 4 each
    /// of advisors, elephants, chariots, horses and cannons, plus 10 soldiers, which is 32. A full
    /// setup can therefore be served from the queue without a new Instantiate.
    /// </summary>
    private const int INITIAL_POOL_SIZE = 32;
    /// <summary>
    /// The cached pair holds only the most recent cell passed to GetWorldPosition. InitializeBoard,
    /// MovePiece, SetBoard and ForceCleanup clear this flag.
    /// </summary>
    private bool positionCacheValid = false;

    public const int BOARD_WIDTH = 9;
    public const int BOARD_HEIGHT = 10;

    public XqRuleEngine GetRuleEngine()
    {
        return ruleEngine;
    }

    // 事件
    public event System.Action<XqPiece, Vector2Int, Vector2Int> OnPieceMoved;
    public event System.Action<XqPiece, XqPiece> OnPieceCaptured;

    public float GetCellSize() {
        return cellSize;
    }

    /// <summary>
    /// Runs before Start. It makes sure a rule engine and a pieces container exist, and it fills
    /// the pool once, before any InitializeBoard call.
    /// </summary>
    private void Awake()
    {
        // 获取规则引擎组件，如果没有则添加
        if (ruleEngine == null)
        {
            ruleEngine = GetComponent<XqRuleEngine>();
            if (ruleEngine == null)
            {
                ruleEngine = gameObject.AddComponent<XqRuleEngine>();
            }
        }
        
        // 确保有一个容器存放棋子
        if (piecesContainer == null)
        {
            GameObject container = new GameObject("PiecesContainer");
            piecesContainer = container.transform;
            piecesContainer.SetParent(transform);
        }
        
        // 初始化对象池
        if (enablePerformanceOptimization && poolPieces)
        {
            // The pool is built only when both flags are on. If it is never built, piecePool stays
            // null and every piece is instantiated and later destroyed.
            InitializePiecePool();
        }
    }
    
    // 初始化对象池
    private void InitializePiecePool()
    {
        // With no prefab the method returns before creating the queue. GetPieceFromPool then sees
        // a null pool and calls Instantiate directly.
        if (piecePrefab == null)
        {
            return;
        }
        
        piecePool = new Queue<XqPiece>(INITIAL_POOL_SIZE);
        
        // 预先创建池中的对象
        for (int i = 0; i < INITIAL_POOL_SIZE; i++)
        {
            // Each pooled piece is a child of the container and starts inactive, so it stays
            // hidden until GetPieceFromPool reactivates it.
            XqPiece piece = Instantiate(piecePrefab, piecesContainer);
            piece.gameObject.SetActive(false);
            piecePool.Enqueue(piece);
        }
    }
    
    // 从池中获取棋子或创建新的
    private XqPiece GetPieceFromPool()
    {
        // An exhausted queue is not an error. Extra pieces are instantiated, and ReturnPieceToPool
        // later enqueues them too, so the queue can grow past 32.
        if (!enablePerformanceOptimization || !poolPieces || piecePool == null || piecePool.Count == 0)
        {
            // 如果不使用对象池或池为空，直接创建新对象
            return Instantiate(piecePrefab, piecesContainer);
        }
        
        // 从池中获取
        XqPiece piece = piecePool.Dequeue();
        piece.gameObject.SetActive(true);
        return piece;
    }
    
    // 将棋子返回到池中
    private void ReturnPieceToPool(XqPiece piece)
    {
        // When pooling is off, or the pool was never built, a returned piece is destroyed rather
        // than hidden. Re-parenting puts a pooled piece back under the container.
        if (!enablePerformanceOptimization || !poolPieces || piecePool == null)
        {
            Destroy(piece.gameObject);
            return;
        }
        
        piece.gameObject.SetActive(false);
        piece.transform.SetParent(piecesContainer);
        piecePool.Enqueue(piece);
    }

    /// <summary>
    /// Requires piecePrefab. Every existing piece is cleared back to the pool before the new set is
    /// placed, so calling this twice never leaves two pieces on one point.
    /// </summary>
    public void InitializeBoard()
    {
        if (piecePrefab == null)
        {
            Debug.LogError("棋子预制体未设置! 请在Inspector中设置XqBoardManager的piecePrefab。");
            return;
        }
        
        // 确保当前对象是激活的
        if (!gameObject.activeInHierarchy)
        {
            // Activating the object first keeps the coroutines and pieces of this component usable
            // in a deactivated scene object.
            gameObject.SetActive(true);
        }
        
        // 清除现有棋盘
        ClearBoard();
        
        // 设置初始棋子
        PlaceInitialPieces();
        
        // 重置缓存
        positionCacheValid = false;
    }

    /// <summary>
    /// Scans all 90 points. Any selection is dropped as well, because the selected piece may just
    /// have been pooled.
    /// </summary>
    private void ClearBoard()
    {
        // 清空棋盘和棋子对象
        for (int x = 0; x < BOARD_WIDTH; x++)
        {
            for (int y = 0; y < BOARD_HEIGHT; y++)
            {
                if (board[x, y] != null)
                {
                    ReturnPieceToPool(board[x, y]);
                    board[x, y] = null;
                }
            }
        }

        selectedPiece = null;
    }

    /// <summary>
    /// Both back ranks are mirror images: Red on y = 0 and Black on y = 9. The general sits on the
    /// middle file x = 4, and the cannons sit on ranks 2 and 7.
    /// </summary>
    private void PlaceInitialPieces()
    {
        // 根据中国象棋规则摆放棋子（红方在下，黑方在上）

        // 帅/将
        PlacePiece(XqPieceType.General, XqPieceColor.Red, new Vector2Int(4, 0));
        PlacePiece(XqPieceType.General, XqPieceColor.Black, new Vector2Int(4, 9));

        // 仕
        PlacePiece(XqPieceType.Advisor, XqPieceColor.Red, new Vector2Int(3, 0));
        PlacePiece(XqPieceType.Advisor, XqPieceColor.Red, new Vector2Int(5, 0));
        PlacePiece(XqPieceType.Advisor, XqPieceColor.Black, new Vector2Int(3, 9));
        PlacePiece(XqPieceType.Advisor, XqPieceColor.Black, new Vector2Int(5, 9));

        // 相
        PlacePiece(XqPieceType.Elephant, XqPieceColor.Red, new Vector2Int(2, 0));
        PlacePiece(XqPieceType.Elephant, XqPieceColor.Red, new Vector2Int(6, 0));
        PlacePiece(XqPieceType.Elephant, XqPieceColor.Black, new Vector2Int(2, 9));
        PlacePiece(XqPieceType.Elephant, XqPieceColor.Black, new Vector2Int(6, 9));

        // 车
        PlacePiece(XqPieceType.Chariot, XqPieceColor.Red, new Vector2Int(0, 0));
        PlacePiece(XqPieceType.Chariot, XqPieceColor.Red, new Vector2Int(8, 0));
        PlacePiece(XqPieceType.Chariot, XqPieceColor.Black, new Vector2Int(0, 9));
        PlacePiece(XqPieceType.Chariot, XqPieceColor.Black, new Vector2Int(8, 9));

        // 马
        PlacePiece(XqPieceType.Horse, XqPieceColor.Red, new Vector2Int(1, 0));
        PlacePiece(XqPieceType.Horse, XqPieceColor.Red, new Vector2Int(7, 0));
        PlacePiece(XqPieceType.Horse, XqPieceColor.Black, new Vector2Int(1, 9));
        PlacePiece(XqPieceType.Horse, XqPieceColor.Black, new Vector2Int(7, 9));

        // 炮
        PlacePiece(XqPieceType.Cannon, XqPieceColor.Red, new Vector2Int(1, 2));
        PlacePiece(XqPieceType.Cannon, XqPieceColor.Red, new Vector2Int(7, 2));
        PlacePiece(XqPieceType.Cannon, XqPieceColor.Black, new Vector2Int(1, 7));
        PlacePiece(XqPieceType.Cannon, XqPieceColor.Black, new Vector2Int(7, 7));

        // 兵/卒
        for (int i = 0; i < 5; i++)
        {
            // i * 2 gives files 0, 2, 4, 6 and 8, so each side gets five soldiers on alternate
            // files of rank 3 (Red) and rank 6 (Black).
            PlacePiece(XqPieceType.Soldier, XqPieceColor.Red, new Vector2Int(i * 2, 3));
            PlacePiece(XqPieceType.Soldier, XqPieceColor.Black, new Vector2Int(i * 2, 6));
        }
    }

    /// <summary>
    /// A failed creation is only logged, and setup goes on with the remaining pieces. The sprite
    /// check only warns.
    /// </summary>
    private void PlacePiece(XqPieceType type, XqPieceColor color, Vector2Int position)
    {
        // 创建棋子
        XqPiece piece = CreatePiece(type, color, position);
        if (piece != null)
        {
            piece.gameObject.SetActive(true);
            
            SpriteRenderer sr = piece.GetComponent<SpriteRenderer>();
            if (sr != null && sr.sprite == null)
            {
                Debug.LogWarning($"棋子 {piece.name} 的SpriteRenderer没有设置Sprite！");
            }
        }
        else
        {
            Debug.LogError($"创建棋子失败: {color} {type} 在位置 ({position.x}, {position.y})");
        }
    }

    /// <summary>
    /// Order matters here. The piece is positioned and initialized before it is stored in board, so
    /// the grid never refers to a piece that lacks its type, color or cell. The name keeps the cell
    /// it was created on, even after later moves.
    /// </summary>
    private XqPiece CreatePiece(XqPieceType type, XqPieceColor color, Vector2Int position)
    {
        // 检查预制体是否存在
        if (piecePrefab == null)
        {
            Debug.LogError("棋子预制体未设置!");
            return null;
        }
        
        // 从对象池获取或创建新的棋子对象
        XqPiece piece = GetPieceFromPool();
        if (piece == null)
        {
            Debug.LogError("无法从对象池获取棋子!");
            return null;
        }
        
        // 设置棋子属性
        piece.name = $"Piece_{color}_{type}_{position.x}_{position.y}";
        
        // 设置棋子世界位置
        Vector3 worldPosition = GetWorldPosition(position);
        piece.transform.position = worldPosition;
        
        // 初始化棋子
        piece.Initialize(type, color, position);
        
        // 将棋子放置到棋盘上
        board[position.x, position.y] = piece;
        
        return piece;
    }

    /// <summary>
    /// Converts a board intersection to a world point. A call with the same cell as the previous
    /// call returns the stored value without recomputing it.
    /// </summary>
    public Vector3 GetWorldPosition(Vector2Int boardPos)
    {
        // 如果缓存有效且位置相同，直接返回缓存结果
        if (positionCacheValid && cachedBoardPosition == boardPos)
        {
            return cachedWorldPosition;
        }
        
        // Example: with cellSize 1 and offset (-4, -4.5, 0), cell (4, 9) maps to (0, 4.5, 0). The
        // board's scale applies as in GetBoardPosition, so a tap maps back to the cell drawn there.
        Vector3 worldPos = Vector3.Scale(new Vector3(boardPos.x * cellSize, boardPos.y * cellSize, 0), transform.localScale) + boardOffset;
        
        // 更新缓存
        if (enablePerformanceOptimization)
        {
            // The cache is only written while optimization is enabled. With optimization off,
            // positionCacheValid stays false and every call recomputes.
            cachedBoardPosition = boardPos;
            cachedWorldPosition = worldPos;
            positionCacheValid = true;
        }
        
        return worldPos;
    }

    /// <summary>
    /// Inverts GetWorldPosition. It subtracts the offset, divides out the x and y scale, then
    /// divides by cellSize. Example: with cellSize 1, scale 1 and offset (-4, -4.5, 0), the world
    /// point (0.4, 4.4) becomes (4.4, 8.9) and then rounds to cell (4, 9).
    /// </summary>
    public Vector2Int GetBoardPosition(Vector3 worldPos)
    {
        // 将点击位置转换为局部坐标
        Vector3 adjustedPos = worldPos - boardOffset;

        // 如果棋盘有缩放，需要将坐标除以缩放值
        if (transform.localScale != Vector3.one)
        {
            Vector3 scale = transform.localScale;
            adjustedPos.x /= scale.x;
            adjustedPos.y /= scale.y;
        }

        // 计算棋盘坐标
        float xf = adjustedPos.x / cellSize;
        float yf = adjustedPos.y / cellSize;

        // Rounding picks the nearest intersection, where pieces sit. Clamping then maps a tap
        // beyond the edge to the nearest edge point instead of returning an invalid cell.
        int x = Mathf.RoundToInt(xf);
        int y = Mathf.RoundToInt(yf);

        // 确保坐标在棋盘范围内
        x = Mathf.Clamp(x, 0, BOARD_WIDTH - 1);
        y = Mathf.Clamp(y, 0, BOARD_HEIGHT - 1);

        return new Vector2Int(x, y);
    }

    // 获取棋子的屏幕坐标
    public Vector2 GetScreenPosition(Vector2Int boardPos)
    {
        // 获取世界坐标
        Vector3 worldPos = GetWorldPosition(boardPos);
        
        // 转换为屏幕坐标
        Camera mainCamera = Camera.main;
        // Without a main camera the result is (0, 0), which callers cannot tell apart from a real
        // screen corner.
        if (mainCamera != null)
        {
            return mainCamera.WorldToScreenPoint(worldPos);
        }
        
        return Vector2.zero;
    }
    
    // 判断屏幕坐标是否在某个棋子的触控范围内（已扩大）
    public bool IsScreenPositionInTouchRange(Vector2 screenPos, Vector2Int boardPos, float expansionFactor = 0.2f)
    {
        // The hit radius is half the on-screen distance between the projections of the world
        // origin and the point (cellSize × scale.x, cellSize × scale.y, 0), enlarged by
        // expansionFactor. Returns false when there is no main camera.
        Vector2 pieceScreenPos = GetScreenPosition(boardPos);
        
        // 获取相机
        Camera mainCamera = Camera.main;
        if (mainCamera != null)
        {
            // 计算在屏幕空间中的cellSize大小（缩放考虑）
            Vector3 scaledCellSize = Vector3.Scale(
                new Vector3(cellSize, cellSize, 0),
                transform.localScale
            );
            
            // 转换为屏幕空间距离
            Vector3 screenCellSize = mainCamera.WorldToScreenPoint(Vector3.zero);
            // Example: if one scaled cell spans 100 pixels on each screen axis, the two points are
            // about 141 pixels apart. With the default factor 0.2, the radius is 141 × 1.2 × 0.5 ≈
            // 85 pixels.
            Vector3 screenCellSize2 = mainCamera.WorldToScreenPoint(scaledCellSize);
            
            // 计算屏幕空间中带有扩展因子的点击半径
            float expandedRadius = Vector2.Distance(screenCellSize, screenCellSize2) * (1f + expansionFactor) * 0.5f;
            
            // 检查点击位置是否在扩展范围内
            return Vector2.Distance(screenPos, pieceScreenPos) <= expandedRadius;
        }
        
        return false;
    }

    /// <summary>
    /// Out-of-range cells return null, the same as empty points, so callers need no separate bounds
    /// check.
    /// </summary>
    public XqPiece GetPieceAt(Vector2Int position)
    {
        if (IsValidPosition(position))
        {
            return board[position.x, position.y];
        }
        return null;
    }

    public bool IsValidPosition(Vector2Int position)
    {
        return position.x >= 0 && position.x < BOARD_WIDTH &&
               position.y >= 0 && position.y < BOARD_HEIGHT;
    }

    /// <summary>
    /// Works as a two-step tap state machine. With no selection, a tap on a piece of the side to
    /// move selects it. With a selection, a tap on a different piece of that side switches the
    /// selection. Any other tap is offered to the rule engine as a move, and the selection is
    /// dropped if the engine refuses it.
    /// </summary>
    public void SelectPiece(Vector2Int position)
    {
        try
        {
            if (!IsValidPosition(position))
            {
                return;
            }
            
            XqPiece pieceAtPosition = GetPieceAt(position);
            
            // 检查游戏状态
            if (XqGameManager.Instance == null && FindObjectOfType<XqGameManager>() == null)
            {
                Debug.LogError("找不到游戏管理器，无法处理棋子选择");
                return;
            }
            
            // 检查规则引擎
            if (ruleEngine == null)
            {
                ruleEngine = GetComponent<XqRuleEngine>();
                if (ruleEngine == null)
                {
                    Debug.LogError("找不到规则引擎，无法处理棋子选择");
                    return;
                }
            }
            
            // 如果没有选中的棋子
            if (selectedPiece == null)
            {
                // 尝试选择新棋子
                if (pieceAtPosition != null && 
                    pieceAtPosition.PieceColor == XqGameManager.Instance.CurrentTurn)
                {
                    // 选中棋子
                    selectedPiece = pieceAtPosition;
                    // The IsSelected flag on the piece is the visible highlight. It must be
                    // cleared whenever selectedPiece is replaced or reset.
                    selectedPiece.IsSelected = true;
                    
                    // 播放选择音效
                    if (XqAudioManager.Instance != null)
                    {
                        XqAudioManager.Instance.PlaySelectSound();
                    }
                }
            }
            else
            {
                // 如果已经选中了一个棋子
                
                // 如果点击的是自己的棋子，切换选择
                if (pieceAtPosition != null && 
                    pieceAtPosition.PieceColor == XqGameManager.Instance.CurrentTurn && 
                    pieceAtPosition != selectedPiece)
                {
                    // 取消先前选择
                    selectedPiece.IsSelected = false;
                    
                    // 选择新棋子
                    selectedPiece = pieceAtPosition;
                    // The own-piece test runs before IsValidMove, so the rule engine is never
                    // asked to move onto another piece of the side to move.
                    selectedPiece.IsSelected = true;
                    
                    // 播放选择音效
                    if (XqAudioManager.Instance != null)
                    {
                        XqAudioManager.Instance.PlaySelectSound();
                    }
                }
                // 尝试移动棋子到目标位置
                else if (ruleEngine.IsValidMove(selectedPiece, position))
                {
                    // 记录当前棋子
                    XqPiece pieceToMove = selectedPiece;
                    
                    // 清除选择状态
                    selectedPiece.IsSelected = false;
                    // The selection is cleared before MovePiece. SwitchTurn runs only after the
                    // grid is updated, so the game manager's check and mate tests see the new
                    // position.
                    selectedPiece = null;
                    
                    // 执行移动
                    MovePiece(pieceToMove, position);
                    
                    // 切换回合
                    XqGameManager.Instance.SwitchTurn();
                }
                else
                {
                    // 点击的不是自己的棋子，也不是有效的移动位置
                    // 取消选择
                    selectedPiece.IsSelected = false;
                    // Any tap that is neither a different own piece nor accepted by IsValidMove
                    // ends here. This includes a tap on the selected piece itself when the engine
                    // rejects it.
                    selectedPiece = null;
                }
            }
        }
        catch (System.Exception ex)
        {
            // Only the message is logged. Clearing the selection lets the next tap start from the
            // no-selection state.
            Debug.LogError("处理棋子选择时发生错误：" + ex.Message);
            
            // 确保出错时不会卡在选中状态
            if (selectedPiece != null)
            {
                selectedPiece.IsSelected = false;
                selectedPiece = null;
            }
        }
    }

    /// <summary>
    /// Updates only the grid and the moving piece's BoardPosition. The move and capture are
    /// reported through events, with the old and new cells.
    /// </summary>
    private void MovePiece(XqPiece piece, Vector2Int newPosition)
    {
        // 获取原位置
        Vector2Int oldPosition = piece.BoardPosition;
        
        // 检查目标位置是否有棋子可以吃
        XqPiece targetPiece = GetPieceAt(newPosition);
        // OnPieceCaptured fires while the captured piece is still on the grid and before it is
        // pooled or destroyed.
        if (targetPiece != null)
        {
            // 记录被吃的棋子
            OnPieceCaptured?.Invoke(piece, targetPiece);
            
            // 将被吃的棋子返回池中
            ReturnPieceToPool(targetPiece);
        }
        
        // 更新棋盘状态
        board[oldPosition.x, oldPosition.y] = null;
        // The old cell is cleared before the new one is written, so a move onto its own cell still
        // leaves the piece in place.
        board[newPosition.x, newPosition.y] = piece;
        
        // 更新棋子的位置
        piece.BoardPosition = newPosition;
        
        // 触发移动事件
        OnPieceMoved?.Invoke(piece, oldPosition, newPosition);

        // 重置位置缓存
        positionCacheValid = false;
    }

    // 处理点击棋盘的输入
    public void HandleBoardClick(Vector3 worldPosition)
    {
        // 将世界坐标转换为棋盘坐标
        Vector2Int boardPos = GetBoardPosition(worldPosition);
        
        // 处理棋子选择
        SelectPiece(boardPos);
    }

    // 获取棋盘的副本
    public XqPiece[,] GetBoardCopy()
    {
        // A shallow copy: a new array holding the same piece objects. Changing a piece through the
        // copy changes the real piece, but reassigning cells does not touch the board.
        XqPiece[,] copy = new XqPiece[BOARD_WIDTH, BOARD_HEIGHT];
        for (int x = 0; x < BOARD_WIDTH; x++)
        {
            for (int y = 0; y < BOARD_HEIGHT; y++)
            {
                copy[x, y] = board[x, y];
            }
        }
        return copy;
    }
    
    // 获取当前棋盘状态
    public XqPiece[,] GetBoard()
    {
        // Returns the live array itself, so any write through it changes the board directly.
        return board;
    }
    
    // 设置棋盘状态，用于AI模拟移动
    public void SetBoard(XqPiece[,] newBoard)
    {
        // 设置新的棋盘状态
        board = newBoard;
        
        // 重置缓存
        positionCacheValid = false;
    }
    
    // 清理资源
    public void ForceCleanup()
    {
        // Drains the queue and re-enqueues only entries that still compare as non-null. With
        // UnityEngine.Object's equality, this drops pooled pieces whose objects have been
        // destroyed.
        if (enablePerformanceOptimization)
        {
            // 清理对象池
            if (piecePool != null)
            {
                // 取出池中所有仍然存在的棋子
                List<XqPiece> tempPieces = new List<XqPiece>();
                
                while (piecePool.Count > 0)
                {
                    XqPiece piece = piecePool.Dequeue();
                    if (piece != null)
                    {
                        tempPieces.Add(piece);
                    }
                }
                
                // 清空队列
                piecePool.Clear();
                
                // 重新加入队列
                foreach (var piece in tempPieces)
                {
                    piecePool.Enqueue(piece);
                }
            }
            
            // 重置位置缓存
            positionCacheValid = false;
        }
    }
    
    // 自动检测和初始化棋盘
    private void CheckAndAutoInitialize()
    {
        // 检查棋盘是否有棋子
        bool hasPieces = false;
        // The loop conditions also test hasPieces, so the scan stops at the first occupied point.
        for (int x = 0; x < BOARD_WIDTH && !hasPieces; x++)
        {
            for (int y = 0; y < BOARD_HEIGHT && !hasPieces; y++)
            {
                if (board[x, y] != null)
                {
                    hasPieces = true;
                }
            }
        }
        
        // 如果没有棋子且脚本是激活的，自动初始化棋盘
        if (!hasPieces && gameObject.activeInHierarchy)
        {
            // This runs from Start through DelayedInitCheck, 0.1 seconds after Start. It places
            // pieces only if nothing else has filled the board by then and the object is active.
            Debug.Log("[XqBoardManager] 检测到棋盘为空，自动初始化棋子");
            InitializeBoard();
        }
    }
    
    // 延迟检查棋盘初始化状态
    private IEnumerator DelayedInitCheck()
    {
        // 等待0.1秒，确保其他组件都已启动
        yield return new WaitForSeconds(0.1f);
        
        // 检查并初始化棋盘
        CheckAndAutoInitialize();
    }
    
    // 在Start方法中添加延迟检查
    private void Start()
    {
        // 开始延迟检查
        StartCoroutine(DelayedInitCheck());
    }
}
