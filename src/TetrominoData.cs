/*
 * Holds one piece type's tile and, after Initialize, its cell offsets and wall-kick rows, looked
 * up by type in the shared Data tables.
 */
using UnityEngine;
using UnityEngine.Tilemaps;

// 方块数据结构，定义单个方块类型的数据
[System.Serializable]
public struct TetrominoData
{
    // 方块类型
    public Tetromino tetromino;
    
    // 方块图块
    public TileBase tile;
    
    // 方块单元格数据
    public Vector2Int[] cells { get; private set; }
    
    // 墙壁踢数据
    public Vector2Int[,] wallKicks { get; private set; }
    
    // 初始化方块数据
    public void Initialize()
    {
        cells = Data.Cells[tetromino];
        wallKicks = Data.WallKicks[tetromino];
    }
}
