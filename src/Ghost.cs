/*
 * Shows where the tracked piece would land. Each LateUpdate runs after pieces have moved in
 * Update. It erases last frame's preview tiles and copies the piece's current cell offsets. It
 * then lifts the piece off the board, probes downward for the lowest valid row and paints the
 * preview tile at that position. The cells array and position persist between frames, so Clear
 * removes exactly what Set painted last time.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

// 幽灵方块类，用于显示方块下落路径
public class Ghost : MonoBehaviour
{
    // 瓦片资产
    public TileBase tile;
    // 游戏面板
    public Board board;
    // 跟踪的方块
    public Piece trackingPiece;
    
    // 面板瓦片地图
    public Tilemap tilemap { get; private set; }
    // 幽灵方块位置
    public Vector3Int position { get; private set; }
    // 幽灵方块单元格
    public Vector3Int[] cells { get; private set; }
    
    // 缓存变量
    private Vector3Int tempPosition;
    private Vector3Int tilePosition;
    private Vector2Int tempVector2Int;
    private RectInt bounds;
    
    private void Awake()
    {
        tilemap = GetComponentInChildren<Tilemap>();
        // Fixed at four offsets; Copy reads exactly this many entries from the tracked piece, so
        // its cells array must hold at least four.
        cells = new Vector3Int[4];
        tempPosition = Vector3Int.zero;
        tilePosition = Vector3Int.zero;
        tempVector2Int = Vector2Int.zero;
    }
    
    private void LateUpdate()
    {
        // 清除之前的幽灵方块
        Clear();
        
        // 没有可跟踪的方块、方块尚未生成（cells 为空）或方块已锁定时不显示
        if (trackingPiece == null || trackingPiece.cells == null || trackingPiece.IsLocked || board == null)
        {
            // Returning after Clear hides the preview while no usable piece exists or the piece is
            // locked.
            return;
        }
        
        // 复制当前方块的位置
        Copy();
        
        // 识别幽灵方块的位置
        Drop();
        
        // 设置幽灵方块图块
        Set();
    }
    
    // 清除幽灵方块
    private void Clear()
    {
        if (tilemap == null) return;
        
        // Still holds last frame's offsets and position, because Copy runs after this, so exactly
        // the tiles Set painted are erased.
        for (int i = 0; i < cells.Length; i++)
        {
            tilePosition = cells[i];
            tilePosition.x += position.x;
            tilePosition.y += position.y;
            tilePosition.z += position.z;
            
            tilemap.SetTile(tilePosition, null);
        }
    }
    
    // 复制当前方块的位置
    private void Copy()
    {
        if (trackingPiece == null) return;
        
        for (int i = 0; i < cells.Length; i++)
        {
            cells[i] = trackingPiece.cells[i];
        }
    }
    
    // 识别幽灵方块的位置
    private void Drop()
    {
        if (trackingPiece == null || board == null || trackingPiece.IsLocked)
        {
            return;
        }
        
        // 保存当前方块位置
        tempPosition = trackingPiece.position;
        
        // 从当前位置向下移动直到碰撞
        int current = tempPosition.y;
        // With boardSize.y 20 this is -10, and rows are tried from the piece's current row down to
        // -10 inclusive.
        int bottom = -board.boardSize.y / 2;
        
        // Defaults to the piece's own position if even its current row is invalid. The piece is
        // then lifted off the board, because IsValidPosition would otherwise see its own tiles as
        // obstacles; board.Set restores it afterwards.
        Vector3Int dropPosition = tempPosition;
        
        // 临时清除方块，以便检测碰撞
        board.Clear(trackingPiece);
        
        // 向下移动直到碰撞
        for (int row = current; row >= bottom; row--)
        {
            tempPosition.y = row;
            
            if (board.IsValidPosition(trackingPiece, tempPosition))
            {
                dropPosition = tempPosition;
            }
            else
            {
                // Stops at the first blocked row, so the preview lands above the nearest obstacle
                // rather than in a gap further down.
                break;
            }
        }
        
        // 设置幽灵方块位置
        position = dropPosition;
        
        // 重新设置方块
        board.Set(trackingPiece);
    }
    
    // 设置幽灵方块图块
    private void Set()
    {
        if (tilemap == null || board == null || tile == null)
            return;
        
        // 如果幽灵方块与跟踪的方块位置相同，则不需要设置
        if (trackingPiece != null && position == trackingPiece.position)
            return;
        
        bounds = board.Bounds;
        
        for (int i = 0; i < cells.Length; i++)
        {
            tilePosition = cells[i];
            tilePosition.x += position.x;
            tilePosition.y += position.y;
            tilePosition.z += position.z;
            
            // 确保位置在面板范围内再进行检查
            tempVector2Int.x = tilePosition.x;
            tempVector2Int.y = tilePosition.y;
            
            // RectInt.Contains includes the minimum edges and excludes the maximum ones, so cells
            // on or beyond the top or right limit are not painted.
            if (bounds.Contains(tempVector2Int))
            {
                tilemap.SetTile(tilePosition, tile);
            }
        }
    }
    
    private void OnDestroy()
    {
        // 清除幽灵方块
        Clear();
        
        // 清除引用
        tilemap = null;
        board = null;
        trackingPiece = null;
    }
}
