/*
 * Moves the camera each LateUpdate to a fixed x of offset.x, at the target's y and z plus the
 * offset, with a fixed pitch of rotationX. It therefore tracks height and depth but not sideways
 * movement. The target is found by the "Player" tag in Start, and the search is retried every
 * frame while the target is missing. Whenever a target is found or set, the camera snaps straight
 * to it. The follow path moves the camera directly; only ResetCameraPosition uses the full offset
 * and the horizontal clamp.
 */
using UnityEngine;

public class JsSimpleCameraFollow : MonoBehaviour
{
    [Header("跟随设置")]
    public Transform target;              // 跟随目标
    public Vector3 offset = new Vector3(0f, 5f, -7f); // 相机与目标的偏移量
    public float smoothSpeed = 2f;        // 跟随平滑度

    /// <summary>
    /// Pitch in degrees about the x-axis, reapplied on every follow frame so other rotation changes
    /// do not last.
    /// </summary>
    public float rotationX = 20f;         // 视角旋转值
    
    [Header("边界限制")]
    public bool limitHorizontal = true;   // 是否限制水平移动范围
    /// <summary>
    /// Read only by ResetCameraPosition.
    /// </summary>
    public float maxHorizontalDistance = 5f; // 最大水平移动距离
    
    [Header("移动端优化设置")]
    public bool enableSmoothing = true;   // 是否启用平滑过渡
    public float updateInterval = 0.05f;  // 更新间隔
    private Vector3 velocity = Vector3.zero; // 用于SmoothDamp
    private bool positionNeedsUpdate = true;
    private bool targetFound = false;     // 标记是否已找到目标
    private Transform cachedTransform;   // 优化：缓存变换组件
    private Camera cachedCamera;         // 优化：缓存相机组件
    private float lastUpdateTime;        // 优化：记录上次更新时间
    private Vector3 lastTargetPosition;  // 优化：记录目标上次位置
    private Vector3 cachedDesiredPosition; // 优化：缓存目标位置

    void Awake()
    {
        // 优化：缓存组件引用
        cachedTransform = transform;
        cachedCamera = GetComponent<Camera>();
        OptimizeForMobile();
    }
    
    // 移动端优化
    private void OptimizeForMobile()
    {
    }

    void Start()
    {
        // 尝试查找目标
        FindTarget();
        
        // 初始设置视角
        cachedTransform.rotation = Quaternion.Euler(rotationX, 0f, 0f);
        
        // 如果已找到目标，设置相机初始位置
        if (target != null)
        {
            // Runs for any target, whether found by tag or assigned in the Inspector.
            SetInitialPosition();
        }
    }

    void LateUpdate()
    {
        // 如果没有目标，尝试查找
        if (target == null)
        {
            FindTarget();
            // Skips following for this frame; a target found now has already been snapped by
            // SetInitialPosition.
            return;
        }

        // 计算目标位置，保持y轴跟随目标y轴变化，z轴跟随目标变化
        FollowTarget();
    }
    
    // 查找目标方法
    private void FindTarget()
    {
        // When a Player-tagged object exists, it replaces any current target; when none exists,
        // the current target is kept and only targetFound is cleared.
        GameObject playerObj = GameObject.FindWithTag("Player");
        if (playerObj != null)
        {
            target = playerObj.transform;
            targetFound = true;
            lastTargetPosition = target.position;
            // Snaps at once so the first followed frame does not jump.
            SetInitialPosition();
        }
        else
        {
            targetFound = false;
        }
    }
    
    // 设置相机初始位置（确保角色居中）
    private void SetInitialPosition()
    {
        if (target == null) return;
        
        // 计算目标位置，保持y轴跟随目标y轴变化，z轴跟随目标变化
        Vector3 initialPosition = new Vector3(0 + offset.x, 
                                             target.position.y + offset.y, 
                                             target.position.z + offset.z);
        
        // Example: a target at (3, 2, 10) with the default offset puts the camera at (0, 7, 3);
        // the target's x is ignored.
        cachedTransform.position = initialPosition;
        // 缓存目标位置
        cachedDesiredPosition = initialPosition;
    }
    
    // 跟随目标方法
    private void FollowTarget()
    {
        if (target == null) return;
        
        // 计算目标位置，保持y轴跟随目标y轴变化，z轴跟随目标变化
        Vector3 desiredPosition = new Vector3(0 + offset.x, 
                                             target.position.y + offset.y, 
                                             target.position.z + offset.z);
        
        // Assigned directly every frame; smoothSpeed, enableSmoothing and velocity play no part
        // here.
        cachedTransform.position = desiredPosition;
        
        // 保持视角旋转角度稳定，使用缓存的transform组件
        cachedTransform.rotation = Quaternion.Euler(rotationX, 0f, 0f);
    }
    
    // 手动设置跟随目标
    public void SetTarget(Transform newTarget)
    {
        target = newTarget;
        // Passing null clears the target, and LateUpdate then searches by tag again.
        targetFound = target != null;
        
        if (targetFound)
        {
            lastTargetPosition = target.position;
            positionNeedsUpdate = true;
            SetInitialPosition();
        }
    }
    
    // 重置相机位置到当前目标
    public void ResetCameraPosition()
    {
        if (target != null)
        {
            // 计算目标位置
            Vector3 desiredPosition = target.position + offset;
            
            // 应用边界限制
            if (limitHorizontal)
            {
                // The range is centred on the target's x; for example, target x 1, offset x 8 and
                // a limit of 5 turn 9 into 6.
                float clampedX = Mathf.Clamp(desiredPosition.x, 
                                            target.position.x - maxHorizontalDistance,
                                            target.position.x + maxHorizontalDistance);
                desiredPosition.x = clampedX;
            }
            
            // 使用缓存的transform组件
            cachedTransform.position = desiredPosition;
            
            // 更新位置记录和目标位置缓存
            cachedDesiredPosition = desiredPosition;
            lastTargetPosition = target.position;
            
            // 重置速度和更新标志
            velocity = Vector3.zero;
            positionNeedsUpdate = false;
            
            // 保持视角旋转角度稳定
            cachedTransform.rotation = Quaternion.Euler(rotationX, 0f, 0f);
        }
    }
    
    // 设置相机偏移量
    public void SetOffset(Vector3 newOffset)
    {
        offset = newOffset;
        positionNeedsUpdate = true;
    }
    
    // 设置平滑速度
    public void SetSmoothSpeed(float newSpeed)
    {
        // Floors the speed at 0.1, so zero or negative values become 0.1.
        smoothSpeed = Mathf.Max(0.1f, newSpeed);
    }
    
    // 启用或禁用平滑过渡
    public void SetSmoothingEnabled(bool enabled)
    {
        enableSmoothing = enabled;
        if (!enabled)
        {
            // 重置速度
            velocity = Vector3.zero;
        }
    }
    
    // 设置更新间隔
    public void SetUpdateInterval(float interval)
    {
        // Floors the interval at 0.01 seconds.
        updateInterval = Mathf.Max(0.01f, interval);
    }
    
    // 获取当前相机与目标的距离
    public float GetDistanceToTarget()
    {
        if (target == null)
            return float.MaxValue;
        
        return Vector3.Distance(cachedTransform.position, target.position);
    }
    
    // 检查相机是否正在跟随目标
    public bool IsFollowingTarget()
    {
        // A destroyed target compares equal to null under Unity's check, so this returns false
        // once the target is gone.
        return target != null && targetFound;
    }
}
