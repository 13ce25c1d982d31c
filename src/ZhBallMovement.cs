using UnityEngine;
using System.Collections;

/// <summary>
/// 移动小球控制器
/// 负责控制小球在各路径点之间匀速移动
/// </summary>
public class ZhBallMovement : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 2f; // 移动速度
    
    private Vector3[] pathPoints = {
        new Vector3(-2.8f, 0f, 0f),  // 左边界中央
        new Vector3(2.8f, 0f, 0f),   // 右边界中央
        new Vector3(0f, -2.8f, 0f),  // 下边界中央
        new Vector3(0f, 2.8f, 0f)    // 上边界中央
    };
    
    /// <summary>
    /// Index 1 means the first leg runs from point 0 to point 1. The previous point is derived from
    /// this index, so it must not be 0 unless the path wraps.
    /// </summary>
    private int currentTargetIndex = 1; // 当前目标点索引（从左边界到右边界开始）
    private bool isMoving = false; // 是否正在移动
    private float moveProgress = 0f; // 移动进度
    private bool isInitialized = false; // 初始化标志
    
    // 缓存数据以提高性能
    private Vector3 cachedStartPoint;
    private Vector3 cachedTargetPoint;
    private float cachedDistance;
    
    // 性能优化
    private const float UPDATE_FREQUENCY = 0.02f; // 更新频率（50Hz）
    /// <summary>
    /// Only changed when a movement step runs, and reset in StartMovement so the first step after a
    /// start waits a full interval.
    /// </summary>
    private float lastUpdateTime = 0f;
    
    // 组件引用（缓存以提高性能）
    private Rigidbody2D rb2d;
    private SpriteRenderer spriteRenderer;
    private Transform cachedTransform;
    
    void Awake()
    {
        // 缓存基础组件引用
        InitializeComponents();
    }
    
    void Start()
    {
        // 安全初始化
        if (!isInitialized)
        {
            ResetToStartPosition();
            isInitialized = true;
        }
    }
    
    void Update()
    {
        // 优化更新逻辑：限制更新频率以减少CPU消耗
        if (isMoving && Time.time - lastUpdateTime >= UPDATE_FREQUENCY)
        {
            // Movement advances by the real time elapsed since the last step, so the ball keeps
            // moveSpeed at any frame rate.
            UpdateMovement();
            lastUpdateTime = Time.time;
        }
    }
    
    /// <summary>
    /// 初始化组件引用（性能优化版本）
    /// </summary>
    void InitializeComponents()
    {
        // 缓存Transform引用
        cachedTransform = transform;
        
        // 获取或添加 Rigidbody2D
        rb2d = GetComponent<Rigidbody2D>();
        if (rb2d == null)
        {
            // The body is configured as a gravity-free carrier. Position is set directly on the
            // transform, so the physics engine never drives the motion.
            rb2d = gameObject.AddComponent<Rigidbody2D>();
        }
        
        // 配置物理组件（性能优化）
        rb2d.gravityScale = 0f;
        rb2d.linearDamping = 0f;
        rb2d.angularDamping = 0f;
        rb2d.freezeRotation = true;
        // 设置碰撞检测模式为离散型（适合2D游戏，性能更好）
        rb2d.collisionDetectionMode = CollisionDetectionMode2D.Discrete;
        
        // 获取或添加 SpriteRenderer（缓存引用）
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
    }
    
    /// <summary>
    /// 更新移动逻辑
    /// </summary>
    void UpdateMovement()
    {
        if (!isMoving) return;
        
        // 计算移动距离
        float moveDistance = moveSpeed * (Time.time - lastUpdateTime);
        
        // 更新移动进度
        moveProgress += moveDistance / cachedDistance;
        
        // 检查是否到达目标点
        if (moveProgress >= 1f)
        {
            // Progress goes back to exactly 0, so any overshoot past the point is dropped and each
            // leg starts cleanly from its point.
            moveProgress = 0f;
            MoveToNextPoint();
            OnReachPoint();
            
            // 更新缓存数据
            UpdateCachedValues();
        }
        
        // 直接线性插值移动小球（内联优化）
        Vector3 currentPosition = Vector3.Lerp(cachedStartPoint, cachedTargetPoint, moveProgress);
        cachedTransform.position = currentPosition;
    }
    
    /// <summary>
    /// 更新缓存数据
    /// </summary>
    void UpdateCachedValues()
    {
        cachedStartPoint = pathPoints[GetPreviousPointIndex()];
        cachedTargetPoint = pathPoints[currentTargetIndex];
        cachedDistance = Vector3.Distance(cachedStartPoint, cachedTargetPoint);
    }
    
    /// <summary>
    /// 移动到下一个目标点
    /// </summary>
    void MoveToNextPoint()
    {
        currentTargetIndex = (currentTargetIndex + 1) % pathPoints.Length;
    }
    
    /// <summary>
    /// 获取上一个目标点索引
    /// </summary>
    int GetPreviousPointIndex()
    {
        // Adding the length before the modulo keeps the result non-negative. For example, index 0
        // with 4 points gives (0-1+4)%4 = 3.
        return (currentTargetIndex - 1 + pathPoints.Length) % pathPoints.Length;
    }
    
    /// <summary>
    /// 到达目标点时的效果
    /// </summary>
    void OnReachPoint()
    {
        // 到达时播放闪烁效果
        if (spriteRenderer != null)
        {
            // Every arrival starts a new coroutine. If a flash is still running, the later one can
            // pick up the white colour as its "original".
            StartCoroutine(FlashEffect());
        }
    }
    
    /// <summary>
    /// 闪烁效果协程（使用缓存的SpriteRenderer）
    /// </summary>
    IEnumerator FlashEffect()
    {
        Color originalColor = spriteRenderer.color;
        Color flashColor = Color.white;
        
        float flashDuration = 0.1f;
        float elapsed = 0f;
        
        while (elapsed < flashDuration)
        {
            float t = elapsed / flashDuration;
            // The colour fades from white back to the original over 0.1 s, and the last line sets
            // it exactly, because the loop ends before t reaches 1.
            spriteRenderer.color = Color.Lerp(flashColor, originalColor, t);
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        spriteRenderer.color = originalColor;
    }
    
    /// <summary>
    /// 开始移动
    /// </summary>
    public void StartMovement()
    {
        if (!isMoving)
        {
            isMoving = true;
            // The cached endpoints are only built here or after a reset. The check on isMoving
            // keeps repeated calls from restarting the clock.
            UpdateCachedValues(); // 初始化缓存数据
            lastUpdateTime = Time.time; // 重置更新时间
        }
    }
    
    /// <summary>
    /// 停止移动
    /// </summary>
    public void StopMovement()
    {
        isMoving = false;
        if (rb2d != null)
        {
            rb2d.linearVelocity = Vector2.zero;
        }
    }
    
    /// <summary>
    /// 暂停移动
    /// </summary>
    public void PauseMovement()
    {
        isMoving = false;
    }
    
    /// <summary>
    /// 恢复移动
    /// </summary>
    public void ResumeMovement()
    {
        // Unlike StartMovement, this does not refresh the cache, so the ball carries
        // on along the leg it was on. Only the timer restarts.
        isMoving = true;
        lastUpdateTime = Time.time;
    }
    
    /// <summary>
    /// 重置到起始位置（移动端优化版本）
    /// </summary>
    public void ResetToStartPosition()
    {
        cachedTransform.position = pathPoints[0];
        currentTargetIndex = 1; // 从左边界到右边界开始
        moveProgress = 0f;
        
        // 更新缓存数据
        if (isInitialized)
        {
            // Before Start has run, the cache is left alone. StartMovement fills it when movement
            // actually begins.
            UpdateCachedValues();
        }
    }
    
    /// <summary>
    /// 重置到中心位置（向后兼容）
    /// </summary>
    public void ResetToCenter()
    {
        ResetToStartPosition();
    }
    
    /// <summary>
    /// 重置到左边界位置（向后兼容）
    /// </summary>
    public void ResetToLeftBoundary()
    {
        ResetToStartPosition();
    }
    
    /// <summary>
    /// 设置移动速度
    /// </summary>
    public void SetMoveSpeed(float newSpeed)
    {
        // The lower limit of 0.1 keeps movement from ever stopping completely through a zero or
        // negative speed.
        moveSpeed = Mathf.Max(0.1f, newSpeed);
    }
    
    /// <summary>
    /// 设置路径点
    /// </summary>
    public void SetPathPoints(Vector3[] points)
    {
        // At least two points are needed, or a leg would have no length. With a single point, the
        // distance would be 0 and the progress division would be undefined.
        if (points != null && points.Length >= 2)
        {
            pathPoints = points;
            ResetToStartPosition();
        }
    }
    
    /// <summary>
    /// 设置小球颜色
    /// </summary>
    public void SetBallColor(Color color)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = color;
        }
    }
    
    /// <summary>
    /// 设置移动边界（保留存在的方法，更新为路径边界）
    /// </summary>
    public void SetMovementBoundaries(float left, float right)
    {
        // 路径边界已经在pathPoints中定义，这里保持兼容性
    }
    
    /// <summary>
    /// 获取当前目标索引
    /// </summary>
    public int GetCurrentTargetIndex()
    {
        return currentTargetIndex;
    }
    
    /// <summary>
    /// 获取移动进度
    /// </summary>
    public float GetMoveProgress()
    {
        return moveProgress;
    }
    
    /// <summary>
    /// 获取路径点
    /// </summary>
    public Vector3[] GetPathPoints()
    {
        // This returns the internal array itself, not a copy, so callers can change the path
        // directly.
        return pathPoints;
    }
    
    /// <summary>
    /// 清理资源
    /// </summary>
    public void CleanupResources()
    {
        StopMovement();
        StopAllCoroutines();
        
        // 清理缓存引用
        cachedTransform = null;
        rb2d = null;
        spriteRenderer = null;
    }
    
    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        CleanupResources();
    }
    
    /// <summary>
    /// 应用暂停时停止移动
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus && isMoving)
        {
            PauseMovement();
        }
    }
}
