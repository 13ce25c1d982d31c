/*
 * Draws the finger-drag line between patterns as a singleton built around one LineRenderer.
 * StartDrawing seeds a point list, UpdateDrawing appends points spaced more than 0.1 units apart
 * and redraws the whole path, and StopDrawing or HideLineImmediately hide it. After
 * StartPatternMoving, UpdateLineProgress projects a moving pattern's position onto the recorded
 * path and drops points from the start, so the line shrinks behind the pattern. The recorded
 * points stay in pathPoints after drawing ends, where GetPath can read them, until StartDrawing or
 * Cleanup clears them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 连线绘制管理器
/// 实现手指拖动绘制连线的效果，根据移动图案的位置从起点擦除
/// </summary>
[RequireComponent(typeof(LineRenderer))]
public class eldavioLineManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance; any later copy destroys its GameObject in Awake.
    /// </summary>
    public static eldavioLineManager Instance { get; private set; }

    [Header("线条设置")]
    [SerializeField] private float lineWidth = 0.1f;
    [SerializeField] private Color lineColor = Color.white;
    [SerializeField] private Material lineMaterial;

    private LineRenderer lineRenderer;
    private bool isDrawing = false;
    private eldavioPattern startPattern;
    private List<Vector3> pathPoints = new List<Vector3>(); // 完整的路径点列表
    /// <summary>
    /// Gates UpdateLineProgress; set by StartPatternMoving and cleared by StopDrawing and
    /// HideLineImmediately.
    /// </summary>
    private bool isPatternMoving = false; // 图案是否正在移动

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // RequireComponent normally guarantees a LineRenderer; the AddComponent branch covers the
        // case where GetComponent still finds none.
        lineRenderer = GetComponent<LineRenderer>();
        if (lineRenderer == null)
        {
            lineRenderer = gameObject.AddComponent<LineRenderer>();
        }

        InitializeLineRenderer();
    }

    /// <summary>
    /// 初始化LineRenderer
    /// </summary>
    private void InitializeLineRenderer()
    {
        if (lineRenderer == null)
        {
            return;
        }

        // 设置线条宽度
        lineRenderer.startWidth = lineWidth;
        lineRenderer.endWidth = lineWidth;

        // 设置线条颜色
        lineRenderer.startColor = lineColor;
        lineRenderer.endColor = lineColor;

        // 设置使用世界空间
        lineRenderer.useWorldSpace = true;

        // 设置排序层级（确保线条显示在图案上方）
        lineRenderer.sortingOrder = 10;

        // 设置材质
        if (lineMaterial != null)
        {
            lineRenderer.material = lineMaterial;
        }
        else
        {
            // 使用默认材质
            lineRenderer.material = new Material(Shader.Find("Sprites/Default"));
            // With no assigned material, a new Sprites/Default material is created and tinted with
            // lineColor, on top of the vertex colours set above.
            lineRenderer.material.color = lineColor;
        }

        // 初始时禁用LineRenderer（不立即显示）
        lineRenderer.enabled = false;
        // Hidden with no points until StartDrawing enables it.
        lineRenderer.positionCount = 0;
    }

    /// <summary>
    /// 开始绘制连线
    /// </summary>
    public void StartDrawing(eldavioPattern pattern, Vector3 startPosition)
    {
        if (pattern == null)
        {
            return;
        }

        // Restarts the path from scratch; the earlier path is discarded here, not in StopDrawing.
        isDrawing = true;
        startPattern = pattern;
        pathPoints.Clear();

        // 设置起始点
        startPosition.z = 0f;
        pathPoints.Add(startPosition);

        // 显示LineRenderer并初始化
        if (lineRenderer != null)
        {
            lineRenderer.enabled = true;
            lineRenderer.positionCount = 1;
            lineRenderer.SetPosition(0, startPosition);
        }
    }

    /// <summary>
    /// 更新连线路径（添加新的路径点）
    /// </summary>
    /// <param name="currentPosition">手指当前位置</param>
    public void UpdateDrawing(Vector3 currentPosition)
    {
        // Ignored until StartDrawing has run, and again after StopDrawing.
        if (!isDrawing || lineRenderer == null) return;

        currentPosition.z = 0f;

        // 如果路径点列表为空，添加当前位置作为起点
        if (pathPoints.Count == 0)
        {
            pathPoints.Add(currentPosition);
        }
        else
        {
            // 检查是否需要添加新的路径点（避免添加过于接近的点）
            float distance = Vector3.Distance(pathPoints[pathPoints.Count - 1], currentPosition);
            // Only a move of more than 0.1 units adds a point, so a still finger does not grow the
            // list, and the drawn end can trail the finger by up to that distance.
            if (distance > 0.1f)
            {
                pathPoints.Add(currentPosition);
            }
        }

        // 更新线条显示
        UpdateLineRenderer();
    }

    /// <summary>
    /// 停止绘制连线
    /// </summary>
    public void StopDrawing()
    {
        // pathPoints is kept, so GetPath still returns the last drawn path after this.
        isDrawing = false;
        startPattern = null;
        isPatternMoving = false;

        // 清理线条显示
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0;
        }
    }

    /// <summary>
    /// 立即隐藏连线（用于胜利/失败时）
    /// </summary>
    public void HideLineImmediately()
    {
        if (lineRenderer != null)
        {
            lineRenderer.enabled = false;
            lineRenderer.positionCount = 0;
        }

        isDrawing = false;
        isPatternMoving = false;
    }

    /// <summary>
    /// 开始图案移动阶段（允许线条随图案移动而消失）
    /// </summary>
    public void StartPatternMoving()
    {
        isPatternMoving = true;
    }

    /// <summary>
    /// 根据移动图案的当前位置更新线条进度（从起点擦除）
    /// </summary>
    /// <param name="currentPatternPosition">移动图案的当前位置</param>
    /// <param name="eraseDistance">从终点往回擦除的距离（默认0.5个单位）</param>
    public void UpdateLineProgress(Vector3 currentPatternPosition, float eraseDistance = 0.5f)
    {
        // Runs only after StartPatternMoving and with at least one point; a single-point path has
        // no segments and exits below with no closest index.
        if (!isPatternMoving || lineRenderer == null || pathPoints == null || pathPoints.Count == 0)
            return;

        currentPatternPosition.z = 0f;

        // 找到距离当前图案位置最近的路径点
        float minDistance = float.MaxValue;
        int closestPointIndex = -1;
        float closestDistanceOnSegment = 0f; // 在最近线段上的距离

        // For each segment, projects the pattern onto it with t clamped to 0..1 and keeps the
        // segment whose projected point is nearest; segments shorter than 0.001 are skipped.
        for (int i = 0; i < pathPoints.Count - 1; i++)
        {
            Vector3 segmentStart = pathPoints[i];
            Vector3 segmentEnd = pathPoints[i + 1];
            Vector3 segmentDir = segmentEnd - segmentStart;
            float segmentLength = segmentDir.magnitude;

            if (segmentLength < 0.001f) continue;

            // 计算图案位置在这条线段上的投影
            Vector3 toPattern = currentPatternPosition - segmentStart;
            // Example: segment (0,0) to (4,0) with the pattern at (1,1) gives t = 4 / 16 = 0.25,
            // closest point (1,0) and distance 1.
            float t = Vector3.Dot(toPattern, segmentDir) / (segmentLength * segmentLength);
            t = Mathf.Clamp01(t); // 限制在[0, 1]范围内

            // 计算线段上距离图案最近的点
            Vector3 closestPoint = segmentStart + segmentDir * t;
            float distanceToPattern = Vector3.Distance(currentPatternPosition, closestPoint);

            if (distanceToPattern < minDistance)
            {
                minDistance = distanceToPattern;
                closestPointIndex = i;
                closestDistanceOnSegment = t;
            }
        }

        if (closestPointIndex < 0)
        {
            return;
        }

        // 如果图案离线条路径太远（大于阈值），可能已经脱离，不更新
        if (minDistance > eraseDistance * 2f)
        {
            return;
        }

        // 计算从起点到图案位置的总距离（沿路径）
        float distanceAlongPath = 0f;
        for (int i = 0; i < closestPointIndex; i++)
        {
            distanceAlongPath += Vector3.Distance(pathPoints[i], pathPoints[i + 1]);
        }

        // 最近线段上的距离
        float segmentDistance = Vector3.Distance(pathPoints[closestPointIndex], pathPoints[closestPointIndex + 1]);
        // Example: segments of length 2 and 4, with the pattern on the second at t 0.25, give 2 +
        // 1 = 3 units along the path, and with 0.5 erased the remaining length is 2.5.
        distanceAlongPath += segmentDistance * closestDistanceOnSegment;

        // 剩余线条长度 = 图案位置 - 擦除距离
        float remainingLength = distanceAlongPath - eraseDistance;
        if (remainingLength < 0f)
        {
            remainingLength = 0f;
        }

        // 根据剩余长度，找到应该显示的起始路径点索引
        int startIndex = 0;
        float accumulatedLength = 0f;

        // Continuing the example: segment 0 ends at 2, short of 2.5, so startIndex becomes 1 and
        // the line is drawn from point 1 onward; trimming works on whole points, so the visible
        // start jumps from point to point.
        for (int i = 0; i < pathPoints.Count - 1; i++)
        {
            float segmentLength = Vector3.Distance(pathPoints[i], pathPoints[i + 1]);

            // 如果累计长度加上这段长度 >= 剩余长度，说明起始点在当前段或之前
            if (accumulatedLength + segmentLength >= remainingLength)
            {
                startIndex = i;
                break;
            }

            accumulatedLength += segmentLength;
        }

        // 如果剩余长度已经用完，不显示线条
        if (startIndex >= pathPoints.Count - 1)
        {
            HideLineImmediately();
            return;
        }

        // 计算实际剩余的路径点数量
        int remainingPointCount = pathPoints.Count - startIndex;

        // 动态调整LineRenderer的positionCount为实际剩余数量
        lineRenderer.positionCount = remainingPointCount;

        // 只复制剩余路径点（从startIndex开始）
        for (int i = 0; i < remainingPointCount; i++)
        {
            // Copies from startIndex through the last recorded point, so the part of the path
            // ahead of the pattern stays visible.
            lineRenderer.SetPosition(i, pathPoints[startIndex + i]);
        }
    }

    /// <summary>
    /// 获取连线路径点数组（供外部使用）
    /// </summary>
    public Vector3[] GetPath()
    {
        // A path of fewer than two points yields null; otherwise ToArray returns a new array, so
        // callers cannot change pathPoints through it.
        if (pathPoints == null || pathPoints.Count < 2)
        {
            return null;
        }

        return pathPoints.ToArray();
    }

    /// <summary>
    /// 更新线条渲染
    /// </summary>
    private void UpdateLineRenderer()
    {
        if (lineRenderer == null || pathPoints == null || pathPoints.Count == 0)
            return;

        // Rebuilds every position from the full list on each call, so the cost grows with the path
        // length.
        lineRenderer.positionCount = pathPoints.Count;
        for (int i = 0; i < pathPoints.Count; i++)
        {
            lineRenderer.SetPosition(i, pathPoints[i]);
        }
    }

    /// <summary>
    /// 清理连线资源
    /// </summary>
    public void Cleanup()
    {
        // Unlike StopDrawing alone, this also discards the recorded path.
        StopDrawing();
        pathPoints.Clear();
    }

    private void OnDestroy()
    {
        // Clears the static only if it points here, so a destroyed duplicate leaves the live
        // instance registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
