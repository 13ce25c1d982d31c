/*
 * Moves a UI dot clockwise at constant speed around a rectangle just outside a square, looping
 * forever. Start builds the path points once from the square's size. Each Update moves the dot
 * toward the current point and, on arrival, advances to the next one, wrapping back to the first.
 * Movement holds while the square is inactive, and ToggleMovement and ResetPosition let other
 * scripts stop, resume or restart it.
 */
using UnityEngine;

public class YaDotMovement : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 100f;
    public RectTransform squareTransform;
    /// <summary>
    /// Points per side of the path. A value of 0 gives an empty path, and MoveDot then never moves
    /// the dot.
    /// </summary>
    public int pathPointsPerEdge = 20;
    /// <summary>
    /// Distance added beyond the square's half width and half height on every side.
    /// </summary>
    public float pathOffset = 30f;
    
    [Header("游戏管理器引用")]
    public YaGameManager gameManager;
    
    private RectTransform dotTransform;
    private Vector2[] pathPoints;
    private int currentPointIndex = 0;
    private bool isMoving = true;

    void Awake()
    {
        dotTransform = GetComponent<RectTransform>();
    }

    void Start()
    {
        CalculatePathPoints();
        
        // 初始化小点位置到第一个路径点
        if (pathPoints != null && pathPoints.Length > 0)
        {
            dotTransform.anchoredPosition = pathPoints[0];
        }
    }

    void Update()
    {
        if (squareTransform == null || !squareTransform.gameObject.activeInHierarchy)
            return;
            
        if (isMoving)
        {
            MoveDot();
        }
    }

    /// <summary>
    /// Only the square's size is read, not its position, so the path is centered on the dot's
    /// anchor origin. Example: a 200x100 square with offset 30 and 20 points per edge gives
    /// halfWidth 130 and halfHeight 80. Point 0 is (-130, 80), point 19 is (117, 80), and point 20
    /// is the corner (130, 80). Each edge starts at its corner and stops one step short of the
    /// next. The path is built once, so later size changes are not picked up.
    /// </summary>
    private void CalculatePathPoints()
    {
        // 检查方块引用是否已设置
        if (squareTransform == null)
        {
            Debug.LogError("方块引用未设置！请在Inspector中设置方块引用。");
            return;
        }
        
        // 获取方块的RectTransform
        RectTransform squareRect = squareTransform;
        
        // 获取方块的宽度和高度
        float squareWidth = squareRect.rect.width;
        float squareHeight = squareRect.rect.height;
        
        // 计算路径偏移（考虑小点大小）
        float halfWidth = squareWidth / 2 + pathOffset;
        float halfHeight = squareHeight / 2 + pathOffset;
        
        // 计算总路径点数
        int totalPoints = pathPointsPerEdge * 4;
        
        // 初始化路径点数组
        pathPoints = new Vector2[totalPoints];
        
        // 计算每个边的路径点
        for (int i = 0; i < totalPoints; i++)
        {
            int edgeIndex = i / pathPointsPerEdge % 4;
            float progress = (float)(i % pathPointsPerEdge) / pathPointsPerEdge;
            
            switch (edgeIndex)
            {
                case 0: // 顶部 (顺时针开始)
                    pathPoints[i] = new Vector2(Mathf.Lerp(-halfWidth, halfWidth, progress), halfHeight);
                    break;
                case 1: // 右侧
                    pathPoints[i] = new Vector2(halfWidth, Mathf.Lerp(halfHeight, -halfHeight, progress));
                    break;
                case 2: // 底部
                    pathPoints[i] = new Vector2(Mathf.Lerp(halfWidth, -halfWidth, progress), -halfHeight);
                    break;
                case 3: // 左侧
                    pathPoints[i] = new Vector2(-halfWidth, Mathf.Lerp(-halfHeight, halfHeight, progress));
                    break;
            }
        }
    }

    /// <summary>
    /// MoveTowards never overshoots and lands exactly on the target when the step is long enough,
    /// so the 0.1 check then passes. Only one point is passed per frame. With points 13 units apart
    /// at 60 frames per second, the dot cannot exceed about 780 units per second, whatever
    /// moveSpeed is.
    /// </summary>
    private void MoveDot()
    {
        // 确保pathPoints已经计算
        if (pathPoints == null || pathPoints.Length == 0)
            return;
            
        // 获取当前目标点
        Vector2 targetPosition = pathPoints[currentPointIndex];
        
        // 平滑移动到目标点
        Vector2 newPosition = Vector2.MoveTowards(dotTransform.anchoredPosition, targetPosition, moveSpeed * Time.deltaTime);
        dotTransform.anchoredPosition = newPosition;
        
        // 检查是否接近目标点
        if (Vector2.Distance(dotTransform.anchoredPosition, targetPosition) < 0.1f)
        {
            // 移动到下一个点
            currentPointIndex = (currentPointIndex + 1) % pathPoints.Length;
        }
    }

    // 可以通过按钮调用的公共方法
    public void ToggleMovement(bool move)
    {
        // Only stops or resumes the per-frame movement; the current position and target point are
        // kept.
        isMoving = move;
    }

    // 可以通过按钮调用的重置方法
    public void ResetPosition()
    {
        // Jumps back to the first point and restarts the loop from there. Before Start has built
        // the path, this does nothing.
        if (pathPoints != null && pathPoints.Length > 0)
        {
            currentPointIndex = 0;
            dotTransform.anchoredPosition = pathPoints[0];
        }
    }
}
