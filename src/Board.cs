/*
 * Keeps the playfield as a Unity Tilemap, using a rectangle of boardSize cells centred on the
 * origin, and writes the falling piece's tiles into it. SpawnPiece picks a random shape and places
 * the child Piece at the spawn cell. If that cell is blocked, the first piece after a reset tries
 * fallback positions, while any later piece reports the end of the game to the manager. Set, Clear
 * and IsValidPosition each offset the piece's cells by a position and test them against Bounds.
 * ClearLines scans rows bottom-up, removes full ones, shifts the rows above down and reports the
 * count to the manager.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

public class Board : MonoBehaviour
{
    public Tilemap tilemap { get; private set; }
    public Piece activePiece { get; private set; }
    public TetrominoData[] tetrominoes;
    /// <summary>
    /// Cell where the piece's origin is placed on spawn. The piece's cells are offset from here, so
    /// with the default 14x20 board every cell must land inside Bounds and on a free tile for the
    /// spawn to succeed.
    /// </summary>
    public Vector3Int spawnPosition = new Vector3Int(-1, 8, 0);
    /// <summary>
    /// Width and height in cells. Bounds centres this size on the origin and caches it, so a change
    /// made at runtime only takes effect after ResetBoard.
    /// </summary>
    public Vector2Int boardSize = new Vector2Int(14, 20);

    private bool isFirstPiece = true; // 标记是否是第一块方块

    // 缓存边界值
    private bool boundsNeedUpdate = true;
    /// <summary>
    /// Holds the last computed rectangle, which stays valid while boundsNeedUpdate is false.
    /// </summary>
    private RectInt cachedBounds;

    // 游戏管理器引用
    private elsGameManager gameManager;

    // 消行数量
    private int linesCleared;

    // 缓存临时变量以减少垃圾回收
    private Vector3Int tempPosition;
    /// <summary>
    /// Scratch vectors shared by Set, Clear, IsValidPosition, IsLineFull and LineClear. Each method
    /// overwrites them before reading, so no value carries over between calls.
    /// </summary>
    private Vector3Int tilePosition;
    private Vector2Int tempVector2Int;

    // 计算游戏边界
    public RectInt Bounds
    {
        get
        {
            // 仅在边界值需要更新时重新计算
            if (boundsNeedUpdate)
            {
                // Integer division centres the rectangle: 14x20 gives a min corner of (-7,-10), so
                // x runs -7..6 and y runs -10..9, because RectInt.Contains excludes xMax and yMax.
                // An odd width such as 15 gives -7..7.
                Vector2Int position = new Vector2Int(-boardSize.x / 2, -boardSize.y / 2);
                cachedBounds = new RectInt(position, boardSize);
                boundsNeedUpdate = false;
            }
            return cachedBounds;
        }
    }

    private void Awake()
    {
        // 获取组件引用
        tilemap = GetComponentInChildren<Tilemap>();
        if (tilemap == null)
        {
            Debug.LogError("Board: 找不到Tilemap组件！请确保游戏板对象下有Tilemap子对象。");
        }

        activePiece = GetComponentInChildren<Piece>();
        if (activePiece == null)
        {
            Debug.LogError("Board: 找不到Piece组件！请确保游戏板对象下有Piece子对象。");
        }

        // 初始化tetrominoes数据
        if (tetrominoes == null || tetrominoes.Length == 0)
        {
            Debug.LogError("Board: tetrominoes数组为空或未赋值！");
        }
        else
        {
            // 预初始化所有方块形状数据，避免运行时重复计算
            for (int i = 0; i < tetrominoes.Length; i++)
            {
                // Each shape's data is prepared once here, before any SpawnPiece call uses it.
                tetrominoes[i].Initialize();
            }
        }

        // 获取游戏管理器引用
        gameManager = FindObjectOfType<elsGameManager>();
        if (gameManager == null)
        {
            Debug.LogWarning("Board: 找不到游戏管理器！部分功能可能无法正常工作。");
        }

        // 初始化标记
        isFirstPiece = true;

        // 初始化缓存变量
        tempPosition = Vector3Int.zero;
        tilePosition = Vector3Int.zero;
        tempVector2Int = Vector2Int.zero;
    }

    private void Start()
    {
        // 游戏开始时不自动生成第一块方块，而是等待游戏管理器通知
    }

    private void OnDestroy()
    {
        // 清理资源
        ClearAllTiles();

        // 确保所有引用被清除
        tilemap = null;
        activePiece = null;
        gameManager = null;
    }

    // 重置游戏板
    public void ResetBoard()
    {
        ClearAllTiles(); // 清除所有方块

        isFirstPiece = true; // 重置第一块方块标记
        linesCleared = 0; // 重置消行计数
        boundsNeedUpdate = true; // 重置边界缓存
    }

    // 生成新方块
    public void SpawnPiece()
    {
        // 确保tetrominoes数组已初始化
        if (tetrominoes == null || tetrominoes.Length == 0)
        {
            Debug.LogError("SpawnPiece: tetrominoes数组为空或未赋值！");
            return;
        }

        // 确保activePiece已初始化
        if (activePiece == null)
        {
            Debug.LogError("SpawnPiece: activePiece为空！");
            return;
        }

        // 随机选择一个方块
        int random = Random.Range(0, tetrominoes.Length);
        // Random.Range with int arguments excludes the upper bound, so any index from 0 to
        // Length-1 can be picked.
        TetrominoData data = tetrominoes[random];

        // 初始化当前方块
        activePiece.Initialize(this, spawnPosition, data);

        // Only the first piece after a reset gets fallback positions; any later piece that
        // collides at spawn ends the game.
        if (IsValidPosition(activePiece, spawnPosition))
        {
            Set(activePiece);
            isFirstPiece = false; // 已生成第一块方块
        }
        else if (isFirstPiece)
        {
            // 如果是第一块方块且无法放置，尝试其他位置
            TryAlternativeSpawnPositions(data);
        }
        else
        {
            GameOver();
        }
    }

    // 尝试替代生成位置（用于第一块方块）
    private void TryAlternativeSpawnPositions(TetrominoData data)
    {
        // 尝试几个不同的位置
        Vector3Int[] altPositions = new Vector3Int[]
        {
            new Vector3Int(0, 8, 0),      // 右移一点
            new Vector3Int(-2, 8, 0),     // 左移一点
            new Vector3Int(1, 8, 0),      // 再右移一点
            new Vector3Int(-1, 9, 0),     // 上移一格
            new Vector3Int(0, 9, 0)       // 中间位置但更高
        };

        // Positions are tried in array order, and the first one whose cells are all inside Bounds
        // and unoccupied is used.
        foreach (Vector3Int altPosition in altPositions)
        {
            activePiece.Initialize(this, altPosition, data);

            if (IsValidPosition(activePiece, altPosition))
            {
                Set(activePiece);
                isFirstPiece = false; // 已生成第一块方块
                return;
            }
        }

        // 如果所有位置都不行，清空游戏板
        Debug.LogWarning("无法生成第一块方块！已清空游戏板，尝试重新开始游戏。");
        // The piece is left initialized at the last alternative but not drawn. isFirstPiece stays
        // true, so the next SpawnPiece call retries the fallback positions on an empty board.
        ClearAllTiles();

        // 直接返回，让游戏管理器处理游戏循环
        return;
    }

    // 游戏结束
    private void GameOver()
    {
        // 游戏结束时不要立即清空面板，而是让游戏管理器来处理

        // 通知游戏管理器游戏结束（分数已在AddScore方法中更新）
        if (gameManager != null)
        {
            // The manager ignores this call unless its state is Playing.
            gameManager.EndGame();
        }
        else
        {
            Debug.LogWarning("GameOver: 游戏管理器为空，无法通知游戏结束！");
        }
    }

    // 设置方块到游戏板
    public void Set(Piece piece)
    {
        // Writes the piece's tile into each of its cells at piece.position. Cells outside Bounds
        // are skipped silently rather than rejected.
        if (piece == null || tilemap == null) return;

        RectInt bounds = Bounds;

        // 优化循环，减少临时变量创建
        for (int i = 0; i < piece.cells.Length; i++)
        {
            // 计算方块位置
            tilePosition = piece.cells[i];
            tilePosition.x += piece.position.x;
            tilePosition.y += piece.position.y;
            tilePosition.z += piece.position.z;

            // 转换为Vector2Int用于边界检查
            tempVector2Int.x = tilePosition.x;
            tempVector2Int.y = tilePosition.y;

            // 确保位置在游戏板范围内
            if (bounds.Contains(tempVector2Int))
            {
                tilemap.SetTile(tilePosition, piece.data.tile);
            }
        }
    }

    // 检查位置是否有效
    public bool IsValidPosition(Piece piece, Vector3Int position)
    {
        // Tests the candidate position rather than piece.position, so callers can check a move or
        // rotation before applying it. A piece already drawn by Set counts as occupying its own
        // cells, so it has to be cleared first or the check fails against itself.
        if (piece == null || tilemap == null)
        {
            return false;
        }

        RectInt bounds = Bounds;

        // 优化循环，减少临时变量创建
        for (int i = 0; i < piece.cells.Length; i++)
        {
            // 计算方块位置
            tilePosition = piece.cells[i];
            tilePosition.x += position.x;
            tilePosition.y += position.y;
            tilePosition.z += position.z;

            // 转换为Vector2Int用于边界检查
            tempVector2Int.x = tilePosition.x;
            tempVector2Int.y = tilePosition.y;

            // 检查是否在边界内
            if (!bounds.Contains(tempVector2Int))
            {
                // A single cell outside the board is enough to reject the whole position.
                return false;
            }

            // 检查是否与已有方块重叠
            if (tilemap.HasTile(tilePosition))
            {
                return false;
            }
        }

        return true;
    }

    // 清除方块
    public void Clear(Piece piece)
    {
        // Mirrors Set by erasing the same cells, so it must run while the piece has the position
        // and cells it had when it was set.
        if (piece == null || tilemap == null) return;

        RectInt bounds = Bounds;

        // 优化循环，减少临时变量创建
        for (int i = 0; i < piece.cells.Length; i++)
        {
            // 计算方块位置
            tilePosition = piece.cells[i];
            tilePosition.x += piece.position.x;
            tilePosition.y += piece.position.y;
            tilePosition.z += piece.position.z;

            // 转换为Vector2Int用于边界检查
            tempVector2Int.x = tilePosition.x;
            tempVector2Int.y = tilePosition.y;

            // 确保位置在游戏板范围内
            if (bounds.Contains(tempVector2Int))
            {
                tilemap.SetTile(tilePosition, null);
            }
        }
    }

    // 清除所有方块
    public void ClearAllTiles()
    {
        if (tilemap == null) return;

        tilemap.ClearAllTiles();
    }

    // 清除满行
    public void ClearLines()
    {
        if (tilemap == null) return;

        RectInt bounds = Bounds;
        int row = bounds.yMin;
        linesCleared = 0;

        // 检查每一行
        while (row < bounds.yMax)
        {
            if (IsLineFull(row))
            {
                LineClear(row);
                // Example: if rows -10 and -9 are both full, clearing -10 moves -9's tiles down
                // into -10. Row -10 is tested again, found full and cleared, giving a count of 2.
                linesCleared++;
                // 不要增加row，因为消行后上面的行会下移
            }
            else
            {
                row++;
            }
        }

        // 通知游戏管理器消行数量
        if (linesCleared > 0 && gameManager != null)
        {
            // Called once per ClearLines with the total, so a multi-line clear is scored as one
            // event.
            gameManager.OnLinesCleared(linesCleared);
        }
    }

    // 检查某行是否已满
    private bool IsLineFull(int row)
    {
        if (tilemap == null) return false;

        RectInt bounds = Bounds;

        // A row counts as full only when every column from xMin to xMax-1 has a tile at z 0.
        for (int col = bounds.xMin; col < bounds.xMax; col++)
        {
            // 优化临时变量创建
            tempPosition.x = col;
            tempPosition.y = row;
            tempPosition.z = 0;

            if (!tilemap.HasTile(tempPosition))
            {
                return false;
            }
        }

        return true;
    }

    // 清除行并下移上方行
    private void LineClear(int row)
    {
        if (tilemap == null) return;

        RectInt bounds = Bounds;

        // 清除行
        for (int col = bounds.xMin; col < bounds.xMax; col++)
        {
            // 优化临时变量创建
            tempPosition.x = col;
            tempPosition.y = row;
            tempPosition.z = 0;

            tilemap.SetTile(tempPosition, null);
        }

        // 将上方的行下移
        while (row < bounds.yMax)
        {
            // Each row from the cleared one upward takes the tiles of the row above it. The last
            // pass reads row yMax, which lies outside Bounds where Set writes nothing, so the top
            // row is left empty.
            for (int col = bounds.xMin; col < bounds.xMax; col++)
            {
                // 优化临时变量创建
                tempPosition.x = col;
                tempPosition.y = row + 1;
                tempPosition.z = 0;

                // 获取上方的瓦片
                TileBase above = tilemap.GetTile(tempPosition);

                // 优化临时变量创建
                tempPosition.y = row;

                // 将上方的瓦片下移
                tilemap.SetTile(tempPosition, above);
            }

            row++;
        }
    }
}
