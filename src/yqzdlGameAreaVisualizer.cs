/*
 * Draws a gizmo outline of the play area with a cross at its centre. When areaSprite is set, the
 * rectangle is that sprite's world bounds flattened to z = 0. Otherwise it is spawnAreaWidth by
 * spawnAreaHeight centred on the world origin, whatever this object's position. Drawing is skipped
 * during play when showInPlayMode is off.
 */
using UnityEngine;

/// <summary>
/// 游戏区域可视化工具 - 在Scene视图和Game视图中绘制游戏区域边界
/// 用于辅助观察游戏区域,不会影响游戏运行
/// </summary>
public class yqzdlGameAreaVisualizer : MonoBehaviour
{
    // 区域引用
    [Header("区域配置（与GameManager保持一致）")]
    [SerializeField] private SpriteRenderer areaSprite;
    
    [SerializeField] private float spawnAreaWidth = 2000f;    // 游戏区域宽度
    [SerializeField] private float spawnAreaHeight = 800f;    // 游戏区域高度
    
    [Header("可视化设置")]
    [SerializeField] private Color areaColor = Color.green;  // 区域颜色
    [SerializeField] private bool showInPlayMode = true;      // 运行时是否显示
    
    private void OnDrawGizmos()
    {
        if (!showInPlayMode && Application.isPlaying)
            return;
        
        // 设置颜色
        Gizmos.color = areaColor;
        
        // 计算区域边界
        Vector3 topLeft, topRight, bottomLeft, bottomRight;
        
        if (areaSprite != null)
        {
            // 如果有SpriteRenderer,使用其边界
            Bounds bounds = areaSprite.bounds;
            topLeft = new Vector3(bounds.min.x, bounds.max.y, 0);
            topRight = new Vector3(bounds.max.x, bounds.max.y, 0);
            bottomLeft = new Vector3(bounds.min.x, bounds.min.y, 0);
            bottomRight = new Vector3(bounds.max.x, bounds.min.y, 0);
        }
        else
        {
            // 否则使用配置的宽高
            topLeft = new Vector3(-spawnAreaWidth / 2, spawnAreaHeight / 2, 0);
            topRight = new Vector3(spawnAreaWidth / 2, spawnAreaHeight / 2, 0);
            bottomLeft = new Vector3(-spawnAreaWidth / 2, -spawnAreaHeight / 2, 0);
            bottomRight = new Vector3(spawnAreaWidth / 2, -spawnAreaHeight / 2, 0);
        }
        
        // 绘制边界框
        Gizmos.DrawLine(topLeft, topRight);
        Gizmos.DrawLine(topRight, bottomRight);
        Gizmos.DrawLine(bottomRight, bottomLeft);
        Gizmos.DrawLine(bottomLeft, topLeft);
        
        // 绘制中心十字标记（增强可见性）
        float crossSize = areaSprite != null ? (bottomRight.x - bottomLeft.x) * 0.05f : 50f;
        // The midpoint of two opposite corners is the rectangle's centre.
        Vector3 center = (topLeft + bottomRight) / 2;
        Gizmos.DrawLine(center + new Vector3(-crossSize, 0, 0), center + new Vector3(crossSize, 0, 0));
        Gizmos.DrawLine(center + new Vector3(0, -crossSize, 0), center + new Vector3(0, crossSize, 0));
    }
}
