/*
 * Represents one coloured connection between two LiDot objects, whose route is a list of
 * LiGridNode cells copied into a LineRenderer that Initialize turns off. Awake prepares the
 * renderer and Initialize stores the colour and width. SetStartDot and then SetEndDot attach the
 * dots, and the second call marks the line connected and registers it with both dots. The route
 * arrives through SetPathNodes, and UpdateLine redraws from the route if there is one, otherwise a
 * straight segment or a single point. IntersectsWith compares the interior nodes of two connected
 * lines, and Disconnect reverses all of this, including the grid manager's finalized marks and
 * each node's occupied flag.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 连线
/// 管理两个格点之间的连线逻辑 - 基于网格系统实现不交叉连线
/// </summary>
public class LiLine : MonoBehaviour
{
    [Header("线设置")]
    public Color lineColor;
    /// <summary>
    /// This default is replaced by whatever width Initialize receives.
    /// </summary>
    public float lineWidth = 0.25f;
    
    [Header("引用")]
    public LineRenderer lineRenderer;
    
    [Header("性能优化")]
    public bool enableLineSimplification = true; // 启用线条简化
    /// <summary>
    /// A distance in world units. An interior point that lies this close or closer to the straight
    /// line through its two neighbours is dropped.
    /// </summary>
    public float simplificationThreshold = 0.1f; // 简化阈值
    
    // 网格路径点
    private List<LiGridNode> pathNodes = new List<LiGridNode>();
    
    // 缓存的位置列表（供UpdateLineRenderer使用）
    private List<Vector3> cachedPositions = new List<Vector3>();

    // 线条状态
    private LiDot startDot;
    /// <summary>
    /// Set together with startDot. Both are cleared by Disconnect and OnDestroy.
    /// </summary>
    private LiDot endDot;
    /// <summary>
    /// This becomes true only in SetEndDot when both dots are present, and false again in
    /// Disconnect. IntersectsWith treats a line that is not connected as never crossing anything.
    /// </summary>
    private bool isConnected = false;

    /// <summary>
    /// 初始化LineRenderer
    /// </summary>
    void Awake()
    {
        // When nothing is assigned in the inspector, this falls back to a LineRenderer on the same
        // GameObject.
        if (lineRenderer == null)
        {
            lineRenderer = GetComponent<LineRenderer>();
        }
        
        if (lineRenderer != null)
        {
            lineRenderer.positionCount = 0;
            // Using world space means node positions are drawn as given, unaffected by this
            // object's transform.
            lineRenderer.useWorldSpace = true;
            lineRenderer.generateLightingData = false;
            Debug.Log($"[LiLine.Awake] LineRenderer初始化完成");
        }
        else
        {
            Debug.LogError($"[LiLine.Awake] 找不到LineRenderer组件!");
        }
    }
    
    /// <summary>
    /// Call this after Awake has found the renderer. Otherwise only the fields are set.
    /// </summary>
    public void Initialize(Color color, float width)
    {
        lineColor = color;
        lineWidth = width;
        
        if (lineRenderer != null)
        {
            // 设置宽度（仅作参考）
            lineRenderer.startWidth = lineWidth;
            lineRenderer.endWidth = lineWidth;
            
            // 禁用LineRenderer的Unity渲染
            lineRenderer.enabled = false;
            
            // The renderer stays disabled, so later position updates still fill it but it draws
            // nothing on its own.
            Debug.Log($"[LiLine.Initialize] LineRenderer已禁用渲染 - 只显示网格节点彩色，原始颜色:{lineColor}, 宽度:{lineWidth}");
        }
    }

    public void SetStartDot(LiDot dot)
    {
        startDot = dot;
        // With no path and no end dot set, UpdateLine shows just the start point.
        UpdateLine();
    }

    public void SetEndDot(LiDot dot)
    {
        endDot = dot;

        // The start dot must be set first. If SetEndDot runs before SetStartDot, the line stays
        // unconnected and neither dot learns about it.
        if (startDot != null && endDot != null)
        {
            isConnected = true;
            startDot.ConnectLine(this);
            endDot.ConnectLine(this);
        }
        UpdateLine();
    }

    /// <summary>
    /// 设置网格路径 - 由连线管理器调用
    /// </summary>
    public void SetPathNodes(List<LiGridNode> nodes)
    {
        // A null or empty list is ignored, so the previous path stays in place.
        if (nodes == null || nodes.Count == 0)
        {
            Debug.LogWarning($"[LiLine.SetPathNodes] 节点列表为空");
            return;
        }
        
        // The nodes are copied into this line's own list, so later changes to the caller's list do
        // not alter this path.
        pathNodes.Clear();
        pathNodes.AddRange(nodes);
        UpdateLineFromPath();
        
        Debug.Log($"[LiLine.SetPathNodes] 设置路径节点数量:{nodes.Count}");
    }

    /// <summary>
    /// 按网格路径节点更新LineRenderer的位置
    /// </summary>
    private void UpdateLineFromPath()
    {
        if (lineRenderer == null || pathNodes.Count == 0)
        {
            return;
        }
        
        // One renderer position is written per path node, in path order.
        lineRenderer.positionCount = pathNodes.Count;
        
        // 调试输出
        Debug.Log($"[LiLine.UpdateLineFromPath] 开始更新，节点数:{pathNodes.Count}");
        Debug.Log($"[LiLine.UpdateLineFromPath] LineRenderer对象 - Transform.position:{transform.position}, Transform.localScale:{transform.localScale}");
        Debug.Log($"[LiLine.UpdateLineFromPath] LineRenderer设置 - useWorldSpace:{lineRenderer.useWorldSpace}, sortingOrder:{lineRenderer.sortingOrder}");
        
        for (int i = 0; i < pathNodes.Count; i++)
        {
            if (pathNodes[i] != null)
            {
                Vector3 worldPos = pathNodes[i].GetPosition();
                lineRenderer.SetPosition(i, worldPos);
                Debug.Log($"  节点{i}: 行列({pathNodes[i].row},{pathNodes[i].column}) 世界位置:{worldPos}");
            }
        }
        
        // 输出LineRenderer的最终状态
        Debug.Log($"[LiLine.UpdateLineFromPath] LineRenderer状态 - 点数:{lineRenderer.positionCount}, 宽度:{lineRenderer.startWidth}, 颜色:{lineRenderer.startColor}");
    }

    /// <summary>
    /// 构建位置列表（添加终点）
    /// </summary>
    private void BuildPositionsList()
    {
        cachedPositions.Clear();
        
        // 添加网格路径点
        foreach (LiGridNode node in pathNodes)
        {
            if (node != null)
            {
                // The node positions come first, in path order, and the end dot may then be
                // appended after them.
                cachedPositions.Add(node.GetPosition());
            }
        }
        
        // 添加终点（如果最后一个路径节点不是终点节点）
        if (endDot != null && pathNodes.Count > 0)
        {
            Vector3 lastNodePos = pathNodes[pathNodes.Count - 1].GetPosition();
            Vector3 dotPos = endDot.GetPosition();
            // The end dot is appended only when it lies more than 0.1 units from the last node,
            // which avoids a duplicate final point.
            if (Vector3.Distance(lastNodePos, dotPos) > 0.1f)
            {
                cachedPositions.Add(dotPos);
            }
        }
        
        // 如果启用简化，简化路径
        if (enableLineSimplification && cachedPositions.Count > 2)
        {
            SimplifyLine();
        }
    }

    /// <summary>
    /// 简化线条:移除到前后两点连线距离不超过阈值的冗余点
    /// </summary>
    private void SimplifyLine()
    {
        if (cachedPositions.Count <= 2) return;
        
        List<Vector3> simplifiedPositions = new List<Vector3>();
        simplifiedPositions.Add(cachedPositions[0]);
        
        // Each point is tested against its original neighbours, not the points already kept.
        // Example: for (0,0), (1,0.05) and (2,0) with a threshold of 0.1, the distance is 0.05, so
        // the middle point is dropped. The first and last points are always kept.
        for (int i = 1; i < cachedPositions.Count - 1; i++)
        {
            Vector3 prev = cachedPositions[i - 1];
            Vector3 curr = cachedPositions[i];
            Vector3 next = cachedPositions[i + 1];
            
            // 计算当前点到前后两点连线的距离
            float distanceToLine = DistanceFromLine(curr, prev, next);
            
            // 如果距离超过阈值,保留这个点
            if (distanceToLine > simplificationThreshold)
            {
                simplifiedPositions.Add(curr);
            }
        }
        
        simplifiedPositions.Add(cachedPositions[cachedPositions.Count - 1]);
        cachedPositions = simplifiedPositions;
    }

    /// <summary>
    /// 计算点到线的距离
    /// </summary>
    private float DistanceFromLine(Vector3 point, Vector3 lineStart, Vector3 lineEnd)
    {
        Vector3 line = (lineEnd - lineStart).normalized;
        Vector3 v = point - lineStart;
        Vector3 proj = Vector3.Project(v, line);
        Vector3 perpendicular = v - proj;
        // Example: for the point (1,1,0) and a line from (0,0,0) to (2,0,0), the projection is
        // (1,0,0), leaving a perpendicular of (0,1,0) and a distance of 1.
        return perpendicular.magnitude;
    }

    /// <summary>
    /// 更新LineRenderer
    /// </summary>
    private void UpdateLineRenderer()
    {
        if (lineRenderer == null) return;
        
        // The renderer's point count is resized to match the cached list before any position is
        // written.
        lineRenderer.positionCount = cachedPositions.Count;
        for (int i = 0; i < cachedPositions.Count; i++)
        {
            lineRenderer.SetPosition(i, cachedPositions[i]);
        }
    }

    /// <summary>
    /// 更新连线显示
    /// </summary>
    public void UpdateLine()
    {
        if (lineRenderer == null) return;

        // 如果有完整的路径点，使用路径点
        if (pathNodes.Count > 0)
        {
            // A path, once set, takes priority over the dots, so after SetPathNodes the straight
            // segment is never drawn.
            UpdateLineFromPath();
        }
        else if (startDot != null && endDot != null)
        {
            // 否则直接连接两个点
            lineRenderer.positionCount = 2;
            // Without a path, the line is drawn as one straight segment between the two dot
            // positions.
            lineRenderer.SetPosition(0, startDot.GetPosition());
            lineRenderer.SetPosition(1, endDot.GetPosition());
        }
        else if (startDot != null)
        {
            // 只有起点时显示一个点
            lineRenderer.positionCount = 1;
            lineRenderer.SetPosition(0, startDot.GetPosition());
        }
        else
        {
            lineRenderer.positionCount = 0;
        }
    }

    /// <summary>
    /// 获取当前触摸位置
    /// </summary>
    private Vector3 GetCurrentTouchPosition()
    {
        // Touch input is checked before mouse input. With neither present, the result is
        // Vector3.zero.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            Vector3 pos = Camera.main.ScreenToWorldPoint(touch.position);
            // Setting z to 0 flattens the point onto the plane that the dots and nodes use.
            pos.z = 0;
            return pos;
        }
        else if (Input.GetMouseButton(0))
        {
            Vector3 pos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
            pos.z = 0;
            return pos;
        }
        return Vector3.zero;
    }

    /// <summary>
    /// 检查线是否包含指定点
    /// </summary>
    public bool ContainsDot(LiDot dot)
    {
        // The comparison is by reference, so it is true for either end of the line.
        return startDot == dot || endDot == dot;
    }

    /// <summary>
    /// 检查与另一条线的路径是否相交 - 排除起点和终点圆点处的检查
    /// </summary>
    public bool IntersectsWith(LiLine otherLine)
    {
        if (!isConnected || !otherLine.isConnected)
        {
            return false;
        }
        
        // 如果连线还没有经过任何中间节点,则不算相交
        if (pathNodes.Count <= 2 || otherLine.pathNodes.Count <= 2)
        {
            // A path of two nodes or fewer has no interior node, so nothing can be shared.
            return false;
        }
        
        // 检查两条路径是否有共同节点(排除起点和终点)
        for (int i = 1; i < pathNodes.Count - 1; i++)
        {
            for (int j = 1; j < otherLine.pathNodes.Count - 1; j++)
            {
                // Nodes are compared by reference, and the first and last nodes are excluded.
                // Example: paths A-B-C-D and E-C-F share C, so the result is true.
                if (pathNodes[i] == otherLine.pathNodes[j])
                {
                    return true;
                }
            }
        }
        
        return false;
    }

    /// <summary>
    /// 检查线是否已连接
    /// </summary>
    public bool IsConnected()
    {
        return isConnected;
    }

    /// <summary>
    /// 断开连接
    /// </summary>
    public void Disconnect()
    {
        // The flag is cleared first, so IntersectsWith ignores this line from here on.
        isConnected = false;

        // 停止所有音效
        if (LiGameManager.Instance != null && LiGameManager.Instance.uiManager != null)
        {
            LiGameManager.Instance.uiManager.StopAllSounds();
        }

        // 断开与圆点的连接
        if (startDot != null)
        {
            startDot.DisconnectLine();
            startDot = null;
        }

        if (endDot != null)
        {
            endDot.DisconnectLine();
            endDot = null;
        }
        
        // 清除节点的 isFinalized 标记
        if (LiGameManager.Instance != null && LiGameManager.Instance.gridManager != null)
        {
            // This runs while pathNodes still holds the route, because the list is cleared further
            // down.
            LiGameManager.Instance.gridManager.RemoveFinalizedNodes(pathNodes);
        }

        // 清除网格路径
        foreach (LiGridNode node in pathNodes)
        {
            // Dot nodes keep their occupied state, and only the cells the route passed through are
            // freed.
            if (node != null && !node.isDotNode)
            {
                node.isOccupied = false;
                node.SetOccupied(false);
            }
        }
        pathNodes.Clear();
        cachedPositions.Clear();
        
        // 清空Unity LineRenderer
        if (lineRenderer != null)
        {
            lineRenderer.positionCount = 0;
        }
    }

    void OnDestroy()
    {
        // Only references and lists are dropped here, with no calls into the dots or the grid.
        startDot = null;
        endDot = null;
        pathNodes.Clear();
        cachedPositions.Clear();
    }
}
