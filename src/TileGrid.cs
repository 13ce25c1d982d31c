/*
 * Grid of TileCell children grouped under TileRow children. Awake gives each cell (column, row)
 * coordinates from its index in hierarchy order, assuming all rows are the same length. Lookups
 * read rows[y].cells[x], filled by TileRow.Awake, and return null when out of range.
 */
using UnityEngine;
public class TileGrid : MonoBehaviour
{
    public TileRow[] rows { get; private set; }
    public TileCell[] cells { get; private set; }
    public int Size => cells.Length;
    public int Height => rows.Length;
    /// <summary>
    /// Example: 16 cells in 4 rows give width 4, and cell index 6 gets coordinates (2, 1).
    /// </summary>
    public int Width => Size / Height;

    private void Awake()
    {
        // 自动获取所有子节点中的行和单元格
        rows = GetComponentsInChildren<TileRow>();
        cells = GetComponentsInChildren<TileCell>();

        for ( int i = 0; i < cells.Length; i++ )
        {
            cells[i].coordinates = new Vector2Int(i % Width, i / Width);
        }
    }

    public TileCell GetCell(Vector2Int coordinates)
    {
        return GetCell(coordinates.x, coordinates.y);
    }

    public TileCell GetCell(int x, int y)
    {
        if(x >= 0 && x < Width && y >= 0 && y < Height)
        {
            return rows[y].cells[x];
        }

        return null;
    }

    public TileCell GetAdjacentCell(TileCell cell, Vector2Int direction)
    {
        // 获取相邻单元格坐标
        Vector2Int coordinates = cell.coordinates;

        coordinates.x += direction.x;
        // Row numbers grow downward, so direction (0, 1) moves to row y − 1.
        coordinates.y -= direction.y; // 方向要装换为行列(向上-1行)

        return GetCell(coordinates);
    }

    /// <summary>
    /// Starts at a random index and scans forward, wrapping to 0. It returns the first unoccupied
    /// cell, or null after a full lap with every cell occupied.
    /// </summary>
    public TileCell GetRandomEmptyCell()
    {
        // 确定起始索引
        int index = Random.Range(0, cells.Length);
        int startIndex = index;

        // 该索引位置是否为空
        while(cells[index].Occupied)
        {
            index++;

            // 超出索引位置则重新开始
            if(index >= cells.Length)
            {
                index = 0;
            }

            // 直到回到初始位置则返回
            if(index == startIndex)    
            {
                return null;
            }
        }

        return cells[index];
    }
}
