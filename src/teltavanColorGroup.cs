/*
 * Asset holding an ordered colour list that can be enumerated directly, so callers index it
 * through LINQ. Default loads the "ColorGroup" asset from Resources on every access and yields
 * null when it is absent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 颜色组
/// </summary>
[CreateAssetMenu]
public class teltavanColorGroup : ScriptableObject, IEnumerable<Color>
{
    /// <summary>
    /// 所有的颜色
    /// </summary>
    [SerializeField]
    private List<Color> _colors = new List<Color>();

    /// <summary>
    /// 资源文件
    /// </summary>
    public static teltavanColorGroup Default
    {
        get
        {
            return Resources.Load<teltavanColorGroup>("ColorGroup");
        }
    }

    public IEnumerator<Color> GetEnumerator()
    {
        return _colors.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
