/*
 * Holds the disc radius, which each cow reads once in Initialize to find the rim, and draws that
 * circle in the Scene view while the disc is selected.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// 圆盘控制器 - 用于设置圆盘参数和显示调试信息
/// </summary>
public class NiDiscController : MonoBehaviour
{
    [Header("圆盘属性")]
    public float radius = 2.5f;       // 圆盘半径
    [Header("调试设置")]
    public bool showRadius = true;    // 是否在场景视图中显示半径

    // 获取圆盘半径
    public float GetRadius()
    {
        return radius;
    }

    // 在场景视图中绘制圆盘和半径
    private void OnDrawGizmosSelected()
    {
        if (showRadius)
        {
            // 绘制半径
            Gizmos.color = Color.yellow;
            Gizmos.DrawWireSphere(transform.position, radius);
        }
    }
}
