/*
 * One cell of a path-finding grid. Size scales the tile's transform uniformly, HasEnd toggles the
 * end-marker object, and Color tints that marker by looking up an index in the default colour
 * group.
 */
using System.Linq;
using UnityEngine;

/// <summary>
/// 寻路游戏的格子
/// </summary>
public class teltavanGridTile : MonoBehaviour
{
    [SerializeField]
    private SpriteRenderer _pathEnd;

    private float _size;

    // 是否绘制起点或终点
    private bool _hasEnd;

    // 颜色
    private int _color;

    /// <summary>
    /// 大小
    /// </summary>
    public float Size
    {
        get => _size;
        set
        {
            _size = value;
            transform.localScale = Vector3.one * value;
        }
    }

    /// <summary>
    /// 坐标
    /// </summary>
    public Vector2Int Coordinate { get; set; }

    /// <summary>
    /// 是否绘制起点或终点
    /// </summary>
    public bool HasEnd
    {
        get => _hasEnd;
        set
        {
            _pathEnd.gameObject.SetActive(value);
            _hasEnd = value;
        }
    }

    /// <summary>
    /// 线段颜色
    /// </summary>
    public int Color
    {
        get => _color;
        set
        {
            // 设置起点颜色
            var colorGroup = teltavanColorGroup.Default;
            if (colorGroup != null)
            {
                // Loads the colour asset afresh on every assignment; an index at or beyond the
                // colour count makes ElementAt throw.
                _pathEnd.color = colorGroup.ElementAt(value).WithAlpha(1);
            }
            else
            {
                Debug.LogError("teltavanColorGroup.Default 为 null，请确保 Resources 文件夹中存在 ColorGroup.asset 资源文件");
            }
            
            // The index is stored even when the colour group is missing and the marker keeps its
            // previous tint.
            _color = value;
        }
    }
}
