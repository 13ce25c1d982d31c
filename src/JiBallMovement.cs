/*
 * Moves this object back and forth along the x axis between two boundaries, one frame at a time in
 * a coroutine. Awake pins z to -1, stores the start position and derives the boundaries either
 * from the two boundary Transforms or from the line length centered on the start x. Start then
 * places the object at the left boundary, facing right. StartMovement launches either a
 * MoveTowards-based or a fixed-step coroutine; both loop while isMoving is true and reverse at
 * each boundary. StopMovement ends the run, while PauseMovement and ResumeMovement stop and
 * restart only the coroutine, keeping the position and direction.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 小球运动控制组件 - 优化版本
/// 负责控制视标在屏幕上的往返运动，支持性能优化和内存管理
/// </summary>
public class JiBallMovement : MonoBehaviour
{
    [Header("运动设置")]
    [SerializeField] private float moveSpeed = 2.0f;            // 小球移动速度
    [SerializeField] private float lineLength = 8.0f;           // 运动直线长度
    [SerializeField] private bool smoothMovement = true;        // 是否使用平滑运动
    
    [Header("运动范围")]
    [SerializeField] private Transform leftPoint;               // 左边界点
    [SerializeField] private Transform rightPoint;              // 右边界点
    
    // 私有变量
    private bool isMoving = false;                              // 是否正在运动
    private Vector3 startPosition;                              // 起始位置
    private Vector3 targetPosition;                             // 目标位置
    private bool movingRight = true;                            // 是否向右运动
    private Coroutine movementCoroutine;                        // 运动协程引用
    private float leftBoundary;                                 // 左边界坐标
    private float rightBoundary;                                // 右边界坐标
    /// <summary>
    /// Created once in Awake and yielded every frame by both movement coroutines, instead of
    /// allocating a new wait object each time.
    /// </summary>
    private WaitForEndOfFrame waitForEndOfFrame;                // 缓存的等待对象，用于优化垃圾回收
    
    // Z轴偏移
    private readonly Vector3 zOffset = new Vector3(0, 0, -1);
    
    /// <summary>
    /// 初始化
    /// </summary>
    void Awake()
    {
        // 记录初始位置
        startPosition = transform.position;
        // 确保Z坐标为-1
        Vector3 pos = transform.position;
        pos.z = -1;
        transform.position = pos;
        // startPosition is recorded after z is forced to -1; its x feeds the default boundaries
        // and its y is the height used by every reset.
        startPosition = pos;
        
        // 初始化边界
        InitializeBoundaries();
        
        // 缓存WaitForEndOfFrame对象，避免每帧创建新的对象
        waitForEndOfFrame = new WaitForEndOfFrame();
    }
    
    /// <summary>
    /// 初始化
    /// </summary>
    void Start()
    {
        // 重置到起始位置
        ResetToStartPosition();
    }
    
    /// <summary>
    /// 组件销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        // 清理协程
        StopMovement();
    }
    
    /// <summary>
    /// 初始化边界点
    /// </summary>
    private void InitializeBoundaries()
    {
        // Both points must be assigned to be used; otherwise, for example, a start x of 0 and a
        // lineLength of 8 give boundaries -4 and 4.
        if (leftPoint != null && rightPoint != null)
        {
            leftBoundary = leftPoint.position.x;
            rightBoundary = rightPoint.position.x;
        }
        else
        {
            // 如果没有设置边界点，则使用默认计算
            leftBoundary = startPosition.x - lineLength / 2f;
            rightBoundary = startPosition.x + lineLength / 2f;
        }
        
        Debug.Log($"小球运动边界：左 {leftBoundary}, 右 {rightBoundary}");
    }
    
    /// <summary>
    /// 开始运动
    /// </summary>
    public void StartMovement()
    {
        // The guard keeps a second call from starting another coroutine while one is already
        // running.
        if (isMoving) return;
        
        isMoving = true;
        
        // 确保小球从起始位置开始
        ResetToStartPosition();
        
        // 开始运动协程
        if (smoothMovement)
        {
            movementCoroutine = StartCoroutine(SmoothMovementCoroutine());
        }
        else
        {
            movementCoroutine = StartCoroutine(LinearMovementCoroutine());
        }
        
        Debug.Log("小球开始运动");
    }
    
    /// <summary>
    /// 停止运动
    /// </summary>
    public void StopMovement()
    {
        // Clearing isMoving also ends either coroutine's loop at its next check, and the handle is
        // dropped so PauseMovement finds no coroutine to stop.
        isMoving = false;
        
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        
        Debug.Log("小球停止运动");
    }
    
    /// <summary>
    /// 重置到起始位置
    /// </summary>
    public void ResetToStartPosition()
    {
        Vector3 resetPos = transform.position;
        // The x comes from leftBoundary rather than startPosition, so the object begins at the
        // left end of the range, not at its scene position.
        resetPos.Set(leftBoundary, startPosition.y, -1f);
        transform.position = resetPos;
        movingRight = true;
        
        Debug.Log("小球重置到起始位置");
    }
    
    /// <summary>
    /// 平滑运动协程 - 性能优化版本
    /// </summary>
    private IEnumerator SmoothMovementCoroutine()
    {
        float distanceThreshold = 0.01f; // 到达判定阈值
        
        while (isMoving)
        {
            // 计算目标位置
            float targetX = movingRight ? rightBoundary : leftBoundary;
            // The target keeps the current y and a z of -1, so MoveTowards travels only along x.
            targetPosition.Set(targetX, transform.position.y, -1f);
            
            // 获取当前位置
            Vector3 currentPos = transform.position;
            
            // 平滑移动到目标位置
            while (isMoving && Mathf.Abs(currentPos.x - targetX) > distanceThreshold)
            {
                currentPos = Vector3.MoveTowards(currentPos, targetPosition, moveSpeed * Time.deltaTime);
                transform.position = currentPos;
                yield return waitForEndOfFrame; // 使用缓存的对象，避免垃圾回收压力
            }
            
            // 到达目标位置，切换方向
            if (isMoving)
            {
                movingRight = !movingRight;
                // Snapping to the exact target removes the up to 0.01 units left by the arrival
                // threshold before the next leg starts.
                currentPos.Set(targetX, currentPos.y, -1f);
                transform.position = currentPos;
            }
        }
    }
    
    /// <summary>
    /// 线性运动协程 - 性能优化版本
    /// </summary>
    private IEnumerator LinearMovementCoroutine()
    {
        while (isMoving)
        {
            Vector3 currentPosition = transform.position;
            float moveDirection = movingRight ? 1f : -1f;
            // The step scales with frame time, and unlike the smooth version it can pass a
            // boundary by part of a step, which the checks below clamp back.
            float deltaMove = moveDirection * moveSpeed * Time.deltaTime;
            
            // 更新位置
            currentPosition.x += deltaMove;
            
            // 检查边界
            if (movingRight && currentPosition.x >= rightBoundary)
            {
                currentPosition.x = rightBoundary;
                movingRight = false;
            }
            else if (!movingRight && currentPosition.x <= leftBoundary)
            {
                currentPosition.x = leftBoundary;
                movingRight = true;
            }
            
            // 确保Z坐标为-1
            currentPosition.z = -1f;
            
            // 应用新位置
            transform.position = currentPosition;
            
            // 使用缓存的WaitForEndOfFrame对象，避免垃圾回收
            yield return waitForEndOfFrame;
        }
    }
    
    /// <summary>
    /// 设置运动速度
    /// </summary>
    public void SetMoveSpeed(float speed)
    {
        // Speeds below 0.1, including zero and negatives, are raised to 0.1, so this setter can
        // never halt or reverse the object.
        moveSpeed = Mathf.Max(0.1f, speed);
        Debug.Log($"小球运动速度设置为：{moveSpeed}");
    }
    
    /// <summary>
    /// 设置运动直线长度
    /// </summary>
    public void SetLineLength(float length)
    {
        lineLength = Mathf.Max(1f, length);
        // Only the default boundaries change; when both boundary Transforms are assigned, their x
        // values are used and the length is ignored. The linear coroutine picks up new boundaries
        // on its next frame and the smooth one on its next leg.
        InitializeBoundaries(); // 重新计算边界
        Debug.Log($"运动直线长度设置为：{lineLength}");
    }
    
    /// <summary>
    /// 获取运动状态
    /// </summary>
    public bool IsMoving()
    {
        return isMoving;
    }
    
    /// <summary>
    /// 获取运动方向
    /// </summary>
    public bool IsMovingRight()
    {
        return movingRight;
    }
    
    /// <summary>
    /// 暂停运动
    /// </summary>
    public void PauseMovement()
    {
        // Unlike StopMovement this leaves isMoving true, which is what lets ResumeMovement restart
        // the loop.
        if (movementCoroutine != null)
        {
            StopCoroutine(movementCoroutine);
            movementCoroutine = null;
        }
        Debug.Log("小球运动已暂停");
    }
    
    /// <summary>
    /// 恢复运动
    /// </summary>
    public void ResumeMovement()
    {
        if (isMoving)
        {
            // The new coroutine starts from the current position and keeps the stored direction,
            // so movement continues where it paused rather than from the left boundary.
            if (smoothMovement)
            {
                movementCoroutine = StartCoroutine(SmoothMovementCoroutine());
            }
            else
            {
                movementCoroutine = StartCoroutine(LinearMovementCoroutine());
            }
            Debug.Log("小球运动已恢复");
        }
    }
    
    /// <summary>
    /// Gizmos绘制可视化辅助线
    /// </summary>
    void OnDrawGizmos()
    {
        // 绘制运动范围
        Gizmos.color = Color.gray;
        // Draws the current boundary range at this object's height in the Scene view; these locals
        // hide the boundary Transform fields of the same name.
        Vector3 leftPoint = new Vector3(this.leftBoundary, transform.position.y, 0);
        Vector3 rightPoint = new Vector3(this.rightBoundary, transform.position.y, 0);
        Gizmos.DrawLine(leftPoint, rightPoint);
        
        // 绘制边界标记
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(leftPoint, 0.1f);
        Gizmos.DrawWireSphere(rightPoint, 0.1f);
    }
}
