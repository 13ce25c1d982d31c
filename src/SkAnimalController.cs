/*
 * Places two animal objects mirror-wise on the x axis around centerPosition, red at center plus a
 * distance and blue at center minus it, and changes that distance on each processed Update
 * according to the mode set through SetMovementMode. Auto mode loops through separating,
 * approaching and pausing legs. Manual mode grows or shrinks the distance from screen-edge presses
 * or arrow and A/D keys. Both paths end in SetAnimalPositions, the only per-frame writer of the
 * transforms, which clamps to maxDistance, skips tiny moves and refreshes the overlap flag and
 * cached distance. Initialize must run before Update does anything; it hands the animals to the
 * color blender and puts both at the origin.
 */
using UnityEngine;

public class SkAnimalController : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 1f;                   // 移动速度
    public float maxDistance = 2f;                 // 最大距离（移动范围）
    public float autoMoveRange = 1.5f;            // 自动模式的最大距离
    /// <summary>
    /// Written by the auto legs, by manual mode with a 0.5 threshold, by UpdateColorBlending and by
    /// ResetPosition; IsOverlapping returns it, so the last writer in a call decides the value.
    /// </summary>
    public bool isOverlapping = true;              // 当前是否重叠
    
    [Header("移动设备优化")]
    public int updateFrequency = 60;               // 更新频率
    public bool enablePerformanceMode = true;      // 启用性能优化模式
    
    [Header("动物图案引用")]
    public GameObject redAnimal;
    public GameObject blueAnimal;
    
    [Header("位置设置")]
    public Vector3 centerPosition;                  // 中心位置（两只动物初始位置）
    
    [Header("颜色混合")]
    public SkSimpleColorBlender colorBlender;
    
    [Header("自动模式设置")]
    public float pauseDuration = 1f;
    
    // 私有变量
    private enum AutoMoveState
    {
        Separating,
        Approaching,
        Pausing
    }
    
    /// <summary>
    /// Only advanced while the mode is Auto; ResetPosition and SetMovementMode(Auto) put it back to
    /// Separating.
    /// </summary>
    private AutoMoveState autoMoveState = AutoMoveState.Separating;
    private float pauseTimer = 0f;
    private Transform redTransform;
    private Transform blueTransform;
    private SkGameManager.MovementMode currentMode;
    /// <summary>
    /// Progress of the current auto leg: it gains deltaTime times moveSpeed on each processed
    /// update and the leg ends at 1, so moveSpeed 2 finishes a leg in half the accumulated time of
    /// moveSpeed 1.
    /// </summary>
    private float autoMoveTimer = 0f;
    /// <summary>
    /// Blocks Update until Initialize has run and stops Start from initializing again after an
    /// earlier external call.
    /// </summary>
    private bool isInitialized = false;
    
    // 性能优化变量
    private Vector3 lastRedPosition;
    private Vector3 lastBluePosition;
    /// <summary>
    /// Red's offset from the center along x, which is half the gap between the animals; manual mode
    /// starts from it when performance mode is on.
    /// </summary>
    private float lastDistance;
    /// <summary>
    /// Restarts at zero rather than being reduced by the interval, so time beyond the interval is
    /// dropped.
    /// </summary>
    private float updateTimer;
    private float updateInterval;
    
    // 输入缓存
    private bool leftPressed;
    private bool rightPressed;
    
    private void Start()
    {
        if (!isInitialized)
        {
            Initialize();
        }
    }
    
    /// <summary>
    /// Public so another script can initialize before Start. Transforms are fetched first because
    /// ResetPosition and the cache setup below both skip their work when a transform is missing.
    /// </summary>
    public void Initialize()
    {
        // 获取动物的Transform
        if (redAnimal != null)
        {
            redTransform = redAnimal.transform;
        }
        
        if (blueAnimal != null)
        {
            blueTransform = blueAnimal.transform;
        }
        
        // 设置中心位置为原点
        centerPosition = Vector3.zero;
        
        // 尝试自动查找SkSimpleColorBlender
        if (colorBlender == null)
        {
            // Searched only when none was assigned; if the scene has none, the animals are not
            // handed to a blender and the rest still runs.
            colorBlender = FindObjectOfType<SkSimpleColorBlender>();
        }
        
        // 将动物引用传递给颜色混合管理器
        if (colorBlender != null)
        {
            colorBlender.redAnimal = redAnimal;
            colorBlender.blueAnimal = blueAnimal;
        }
        
        // 性能优化初始化
        updateInterval = enablePerformanceMode ? (1f / updateFrequency) : 0f;
        
        // 重置位置
        ResetPosition();
        
        // 初始化性能缓存
        if (redTransform != null)
        {
            lastRedPosition = redTransform.position;
        }
        if (blueTransform != null)
        {
            lastBluePosition = blueTransform.position;
        }
        
        isInitialized = true;
    }
    
    private void Update()
    {
        if (!isInitialized)
        {
            return;
        }
        
        // 性能优化：控制更新频率
        if (enablePerformanceMode)
        {
            // deltaTime accumulates until it reaches updateInterval, then one update runs. At 60
            // Hz with 10 ms frames, the first frame gives 0.01 and is skipped, the second gives
            // 0.02 and runs.
            updateTimer += Time.deltaTime;
            if (updateTimer < updateInterval)
            {
                return;
            }
            updateTimer = 0f;
        }
        
        switch (currentMode)
        {
            case SkGameManager.MovementMode.Auto:
                HandleAutoMovement();
                break;
                
            case SkGameManager.MovementMode.Manual:
                HandleManualMovement();
                break;
        }
    }
    
    private void HandleAutoMovement()
    {
        switch (autoMoveState)
        {
            case AutoMoveState.Separating:
                HandleSeparating();
                break;
                
            case AutoMoveState.Approaching:
                HandleApproaching();
                break;
                
            case AutoMoveState.Pausing:
                HandlePausing();
                break;
        }
    }
    
    private void HandleSeparating()
    {
        // The distance rises linearly from 0 to autoMoveRange; with range 1.5 and progress 0.4 it
        // is 0.6, putting red at center.x + 0.6 and blue at center.x - 0.6.
        autoMoveTimer += Time.deltaTime * moveSpeed;
        float progress = Mathf.Clamp01(autoMoveTimer);
        float targetDistance = Mathf.Lerp(0f, autoMoveRange, progress);
        
        SetAnimalPositions(targetDistance);
        
        // The full distance was already applied this call, so Approaching begins from the far
        // point with a zeroed timer.
        if (progress >= 1f)
        {
            autoMoveState = AutoMoveState.Approaching;
            autoMoveTimer = 0f;
        }
        
        // Coming after SetAnimalPositions, this overrides the true that UpdateColorBlending sets
        // while the distance is under 0.5, so the flag stays false for the whole leg.
        isOverlapping = false;
    }
    
    private void HandleApproaching()
    {
        autoMoveTimer += Time.deltaTime * moveSpeed;
        float progress = Mathf.Clamp01(autoMoveTimer);
        // The distance falls linearly from autoMoveRange back to 0 over one unit of progress.
        float targetDistance = Mathf.Lerp(autoMoveRange, 0f, progress);
        
        SetAnimalPositions(targetDistance);
        
        if (progress >= 1f)
        {
            autoMoveState = AutoMoveState.Pausing;
            autoMoveTimer = 0f;
            pauseTimer = 0f;
            // On completion the pair is set to exactly 0 and marked overlapping, and the pause
            // starts from zero.
            SetAnimalPositions(0f);
            isOverlapping = true;
        }
    }
    
    private void HandlePausing()
    {
        // Unlike the legs, the pause is not scaled by moveSpeed; it lasts pauseDuration of
        // accumulated deltaTime before the cycle restarts at Separating.
        pauseTimer += Time.deltaTime;
        SetAnimalPositions(0f);
        isOverlapping = true;
        
        if (pauseTimer >= pauseDuration)
        {
            autoMoveState = AutoMoveState.Separating;
            autoMoveTimer = 0f;
            pauseTimer = 0f;
        }
    }
    
    private void HandleManualMovement()
    {
        // 读取输入
        UpdateTouchInput();
        
        // Starts from the current half-gap, taken from the cache when performance mode is on.
        float targetDistance = GetCachedSeparationDistance();
        
        // Left widens and right narrows; both or neither leaves the distance unchanged. With
        // moveSpeed 1 and a 0.02 s frame, holding left takes 1.0 to 1.02.
        if (leftPressed && !rightPressed)
        {
            targetDistance += moveSpeed * Time.deltaTime;
        }
        else if (rightPressed && !leftPressed)
        {
            targetDistance -= moveSpeed * Time.deltaTime;
        }
        
        targetDistance = Mathf.Clamp(targetDistance, 0f, maxDistance);
        SetAnimalPositions(targetDistance);
        
        // Same 0.5 threshold as UpdateColorBlending, applied even when no position was written.
        isOverlapping = targetDistance < 0.5f;
    }
    
    /// <summary>
    /// 简化的触摸输入处理
    /// </summary>
    private void UpdateTouchInput()
    {
        // 重置输入状态
        leftPressed = false;
        rightPressed = false;
        
        // 检查输入方式
        int screenWidth = Screen.width;
        
        // 鼠标/单点触摸
        if (Input.GetMouseButton(0))
        {
            float xPos = Input.mousePosition.x / screenWidth;
            if (xPos < 0.3f)
            {
                leftPressed = true;
            }
            else if (xPos > 0.7f)
            {
                rightPressed = true;
            }
        }
        
        // 键盘备用
        if (Input.GetKey(KeyCode.LeftArrow) || Input.GetKey(KeyCode.A))
        {
            leftPressed = true;
        }
        if (Input.GetKey(KeyCode.RightArrow) || Input.GetKey(KeyCode.D))
        {
            rightPressed = true;
        }
    }
    
    /// <summary>
    /// The gap between the animals is twice the distance. The clamp also caps an autoMoveRange
    /// larger than maxDistance.
    /// </summary>
    private void SetAnimalPositions(float distance)
    {
        if (redTransform == null || blueTransform == null)
        {
            return;
        }
        
        // 性能优化：限制距离范围
        distance = Mathf.Clamp(distance, 0f, maxDistance);
        
        Vector3 redPosition = centerPosition + Vector3.right * distance;
        Vector3 bluePosition = centerPosition + Vector3.left * distance;
        
        // 性能优化：只有在位置真正改变时才更新
        bool positionChanged = false;
        
        // Changes are measured against the cached last positions, not the transforms, so a move
        // made to an animal elsewhere goes unnoticed and a target within 0.001 of the cache is not
        // written.
        if (Vector3.Distance(redPosition, lastRedPosition) > 0.001f)
        {
            redTransform.position = redPosition;
            lastRedPosition = redPosition;
            positionChanged = true;
        }
        
        if (Vector3.Distance(bluePosition, lastBluePosition) > 0.001f)
        {
            blueTransform.position = bluePosition;
            lastBluePosition = bluePosition;
            positionChanged = true;
        }
        
        // 性能优化：只在位置改变时更新重叠状态
        if (positionChanged)
        {
            UpdateColorBlending();
        }
    }
    
    /// <summary>
    /// 更新重叠状态和距离缓存
    /// </summary>
    private void UpdateColorBlending()
    {
        if (redTransform != null && blueTransform != null)
        {
            float distance = Mathf.Abs(redTransform.position.x - centerPosition.x);
            isOverlapping = distance < 0.5f;
            lastDistance = distance;
        }
    }
    
    /// <summary>
    /// 获取缓存的分离距离
    /// </summary>
    private float GetCachedSeparationDistance()
    {
        if (redTransform == null || blueTransform == null)
        {
            return 0f;
        }
        
        // 性能优化：使用缓存的距离
        if (enablePerformanceMode && lastDistance >= 0f)
        {
            return lastDistance;
        }
        
        return Mathf.Abs(redTransform.position.x - centerPosition.x);
    }
    
    /// <summary>
    /// 设置移动模式
    /// </summary>
    public void SetMovementMode(SkGameManager.MovementMode mode)
    {
        currentMode = mode;
        if (mode == SkGameManager.MovementMode.Auto)
        {
            autoMoveState = AutoMoveState.Separating;
            autoMoveTimer = 0f;
            pauseTimer = 0f;
        }
    }
    
    /// <summary>
    /// 设置移动速度
    /// </summary>
    public void SetSpeed(float speed)
    {
        moveSpeed = Mathf.Clamp(speed, 0.1f, 5f);
    }
    
    /// <summary>
    /// 重置位置到中心
    /// </summary>
    public void ResetPosition()
    {
        if (redTransform != null && blueTransform != null)
        {
            redTransform.position = centerPosition;
            blueTransform.position = centerPosition;
            
            // 重置性能缓存
            lastRedPosition = centerPosition;
            lastBluePosition = centerPosition;
            lastDistance = 0f;
            
            isOverlapping = true;
            autoMoveState = AutoMoveState.Separating;
            autoMoveTimer = 0f;
            pauseTimer = 0f;
        }
    }
    
    /// <summary>
    /// 获取重叠状态
    /// </summary>
    public bool IsOverlapping()
    {
        return isOverlapping;
    }
    
    /// <summary>
    /// 获取当前分离距离
    /// </summary>
    public float GetSeparationDistance()
    {
        if (redTransform == null || blueTransform == null)
        {
            return 0f;
        }
        
        return Vector3.Distance(redTransform.position, blueTransform.position);
    }
    
    /// <summary>
    /// 设置最大距离
    /// </summary>
    public void SetMaxDistance(float distance)
    {
        maxDistance = Mathf.Max(0.1f, distance);
        autoMoveRange = maxDistance * 0.75f; // 自动模式使用较小范围
    }
    
    /// <summary>
    /// 设置性能优化模式
    /// </summary>
    public void SetPerformanceMode(bool enabled)
    {
        enablePerformanceMode = enabled;
        updateInterval = enabled ? (1f / updateFrequency) : 0f;
    }
    
    /// <summary>
    /// 设置更新频率
    /// </summary>
    public void SetUpdateFrequency(int frequency)
    {
        updateFrequency = Mathf.Clamp(frequency, 30, 120);
        updateInterval = enablePerformanceMode ? (1f / updateFrequency) : 0f;
    }
    
    /// <summary>
    /// 验证参数输入
    /// </summary>
    private void OnValidate()
    {
        moveSpeed = Mathf.Max(0.1f, moveSpeed);
        maxDistance = Mathf.Max(0.1f, maxDistance);
        autoMoveRange = Mathf.Min(autoMoveRange, maxDistance);
        updateFrequency = Mathf.Clamp(updateFrequency, 30, 120);
    }
}
