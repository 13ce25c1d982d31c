using UnityEngine;
/// <summary>
/// 网格中的一个单元格: TileGrid 在 Awake 中按行给它坐标; a tile placed in the cell marks it occupied, and
/// GetRandomEmptyCell skips it then.
/// </summary>
public class TileCell : MonoBehaviour
{
    public Vector2Int coordinates { get; set; } // 坐标(x 为列, y 为行, 向下增长)
    public bool Occupied { get; set; } // 是否已被方块占用
}
