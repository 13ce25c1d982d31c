/*
 * Drives one tappable car. While the game manager reports the Playing state, a tap or click inside
 * the car's box collider starts it moving along its facing direction. Each frame it moves until a
 * raycast or overlap-box probe finds another UI-tagged object ahead, or until it leaves the camera
 * view plus a one-unit margin. Start makes sure a trigger BoxCollider2D, a kinematic Rigidbody2D
 * and an AudioSource exist, and tags the car UI so other cars treat it as an obstacle. The move
 * vector, sprite, collider size and probe sizes all come from the facing direction, so the
 * direction should change only through SetDirection.
 */
using UnityEngine;
using System;

public class DaCarController : MonoBehaviour
{
    [Header("汽车设置")]
    public float moveSpeed = 5f;
    /// <summary>
    /// Start passes this value to SetDirection, so the car uses whatever was set in the inspector
    /// or by an earlier SetDirection call.
    /// </summary>
    public CarDirection currentDirection = CarDirection.Down;

    [Header("外观设置")]
    public SpriteRenderer carRenderer;
    /// <summary>
    /// Indexed by the numeric value of CarDirection. UpdateSprite ignores the array unless it has
    /// at least four entries.
    /// </summary>
    public Sprite[] directionSprites; // 上右下左四个方向的sprite

    [Header("碰撞检测设置")]
    public float raycastDistance = 1.2f;
    /// <summary>
    /// -1 sets every bit, so by default both probes test all layers.
    /// </summary>
    public LayerMask carLayerMask = -1;

    [Header("音效设置")]
    public AudioClip moveSound;
    public AudioClip collisionSound;

    [Header("调试设置")]
    public bool showDebugGizmos = false;

    // 状态变量
    private bool isMoving = false;
    /// <summary>
    /// Stays zero until SetDirection runs, which Start guarantees.
    /// </summary>
    private Vector2 moveDirection;
    private BoxCollider2D carCollider;
    private Rigidbody2D carRigidbody;
    private AudioSource audioSource;
    private Camera mainCamera;

    // 防止在组件被销毁后访问
    private bool isDestroyed = false;

    // 防重复触发机制
    private bool canTouch = true;
    /// <summary>
    /// The cooldown is measured from lastTouchTime, which only a hit on this car updates. Any tap,
    /// on this car or elsewhere, within 0.1 s of that hit is ignored.
    /// </summary>
    private float touchCooldown = 0.1f;
    private float lastTouchTime = 0f;

    // 屏幕边界
    private float screenLeft, screenRight, screenTop, screenBottom;

    /// <summary>
    /// 汽车方向枚举
    /// </summary>
    public enum CarDirection
    {
        Up = 0,
        Right = 1,
        Down = 2,
        Left = 3
    }

    void Start()
    {
        InitializeComponents();
        CalculateScreenBounds();
        // SetDirection runs after InitializeComponents because the generator may call it before
        // Start, while carCollider is still null. Repeating it here fills moveDirection, the
        // sprite and the collider size from the stored direction.
        SetDirection(currentDirection);
    }

    void Update()
    {
        // Moving and tapping are both frozen outside Playing. Movement runs before input, so a car
        // started by a tap takes its first step on the next frame.
        if (!isDestroyed && DaGameManager.Instance != null && DaGameManager.Instance.CurrentState == DaGameManager.GameState.Playing)
        {
            HandleMovement();
            HandleTouchInput();
        }
    }

    void OnDestroy()
    {
        // Set first, so later gizmo draws or sound calls on this object skip their work.
        isDestroyed = true;
        isMoving = false;

        // 停止音频播放
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }

        // 清理引用
        carRenderer = null;
        carCollider = null;
        carRigidbody = null;
        audioSource = null;
        mainCamera = null;
        directionSprites = null;
    }

    /// <summary>
    /// 初始化组件
    /// </summary>
    void InitializeComponents()
    {
        // 获取或添加必要组件
        carCollider = GetComponent<BoxCollider2D>();
        if (carCollider == null)
        {
            carCollider = gameObject.AddComponent<BoxCollider2D>();
        }
        // As a trigger, the collider gets no collision response. Blocking is decided by the probes
        // and OnTriggerEnter2D instead.
        carCollider.isTrigger = true;

        carRigidbody = GetComponent<Rigidbody2D>();
        if (carRigidbody == null)
        {
            carRigidbody = gameObject.AddComponent<Rigidbody2D>();
        }
        // Kinematic with zero gravity, so the body never moves by itself. HandleMovement sets the
        // transform position directly.
        carRigidbody.isKinematic = true;
        carRigidbody.gravityScale = 0f;

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        audioSource.volume = 0.5f;

        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            // Falls back to any camera when none is tagged MainCamera.
            mainCamera = FindObjectOfType<Camera>();
        }

        // 设置标签
        if (!gameObject.CompareTag("UI"))
        {
            // IsPathBlocked and OnTriggerEnter2D only treat UI-tagged colliders as obstacles.
            // Without this tag, other cars would drive through this one.
            gameObject.tag = "UI";
        }

        // 设置碰撞箱尺寸
        UpdateColliderSize();
    }

    /// <summary>
    /// 计算屏幕边界
    /// </summary>
    void CalculateScreenBounds()
    {
        // Computed once, in Start, so later changes to the camera size or aspect are not picked
        // up.
        if (mainCamera != null)
        {
            float height = mainCamera.orthographicSize;
            float width = height * mainCamera.aspect;

            // Bounds are centred on the world origin with a one-unit margin, so a car is out of
            // view before removal. For example, orthographicSize 5 and aspect 0.5 give width 2.5,
            // so x spans -3.5 to 3.5 and y spans -6 to 6.
            screenLeft = -width - 1f;
            screenRight = width + 1f;
            screenTop = height + 1f;
            screenBottom = -height - 1f;
        }
    }

    /// <summary>
    /// 处理触摸输入
    /// </summary>
    void HandleTouchInput()
    {
        // 防重复触发机制
        if (Time.time - lastTouchTime < touchCooldown)
        {
            return;
        }

        // Only the first touch is read, and the mouse is checked only when no finger is down.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            // Only the Began phase counts, so holding or dragging a finger fires once.
            if (touch.phase == TouchPhase.Began)
            {
                HandleTouchBegan(touch.position);
            }
        }
        else if (Input.GetMouseButtonDown(0))
        {
            HandleTouchBegan(Input.mousePosition);
        }
    }

    /// <summary>
    /// 处理触摸开始
    /// </summary>
    /// <param name="screenPosition">屏幕触摸位置</param>
    void HandleTouchBegan(Vector2 screenPosition)
    {
        if (!canTouch || isDestroyed) return;

        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(screenPosition);
        // Bounds.Contains also tests z, so the point is moved to z = 0, the plane the generator
        // spawns cars on.
        worldPosition.z = 0;

        // 检查是否点击了这辆汽车（使用碰撞箱检测）
        if (IsPointInCarBounds(worldPosition))
        {
            OnCarTouched();
        }
    }

    /// <summary>
    /// 检查点击位置是否在汽车碰撞箱内
    /// </summary>
    /// <param name="worldPoint">世界坐标点</param>
    /// <returns>是否在碰撞箱内</returns>
    bool IsPointInCarBounds(Vector3 worldPoint)
    {
        // bounds is the collider's world-space axis-aligned box. It matches the collider exactly
        // while the car is unrotated, as the generator spawns it. The check fails once OnDestroy
        // has cleared the reference.
        if (carCollider == null)
        {
            return false;
        }

        // 直接检查点是否在碰撞箱内
        return carCollider.bounds.Contains(worldPoint);
    }

    /// <summary>
    /// 当汽车被触摸时调用
    /// </summary>
    void OnCarTouched()
    {
        // 设置防重复触发
        lastTouchTime = Time.time;

        // 直接开始移动
        if (!isDestroyed && DaGameManager.Instance != null && DaGameManager.Instance.CurrentState == DaGameManager.GameState.Playing && !isMoving)
        {
            // Reached only for an idle car in Playing, but the cooldown above was already stamped.
            // StartMoving may still refuse and only play the collision sound.
            StartMoving();
        }
    }

    /// <summary>
    /// 处理汽车移动逻辑
    /// </summary>
    void HandleMovement()
    {
        if (isMoving && !isDestroyed)
        {
            // 检查碰撞
            if (IsPathBlocked())
            {
                // 如果路径被阻挡，停止移动并播放碰撞音效
                StopMoving();
                // Blocking is rechecked before every step, so the car stops where it is once a
                // neighbour enters probe range.
                PlaySound(collisionSound);
                return;
            }

            // 移动汽车
            Vector3 newPosition = transform.position + (Vector3)moveDirection * moveSpeed * Time.deltaTime;
            // The step scales with frame time: at moveSpeed 5 and a 0.02 s frame, the car moves
            // 0.1 units.
            transform.position = newPosition;

            // 超出屏幕自动消失
            if (IsOutOfScreen())
            {
                // Checked after the step. Destroy is deferred, so the object survives to the end
                // of this frame.
                RemoveFromGame();
            }
        }
    }

    /// <summary>
    /// 开始移动
    /// </summary>
    public void StartMoving()
    {
        // Calling this again while moving, or after destruction, does nothing.
        if (isMoving || isDestroyed) return;

        // 路径被阻挡时只播放碰撞音效
        if (IsPathBlocked())
        {
            // A blocked car stays put but still plays the collision sound for the tap.
            PlaySound(collisionSound);
            return;
        }

        isMoving = true;
        PlaySound(moveSound);
    }

    /// <summary>
    /// 停止移动
    /// </summary>
    public void StopMoving()
    {
        // Only clears the flag. The car keeps its position and can be started again by a later
        // tap.
        isMoving = false;
    }

    /// <summary>
    /// 检查移动路径是否被阻挡
    /// </summary>
    /// <returns>是否被阻挡</returns>
    bool IsPathBlocked()
    {
        // A destroyed car reports itself blocked, so nothing starts or continues moving it.
        if (isDestroyed) return true;

        Vector2 start = transform.position;
        Vector2 direction = moveDirection;

        // 使用射线检测
        RaycastHit2D hit = Physics2D.Raycast(start, direction, raycastDistance, carLayerMask);
        // Raycast returns only the first collider on the ray. The ray starts inside this car's own
        // collider, so that first hit may be the car itself, and then the box check below does the
        // detecting.
        if (hit.collider != null && hit.collider.gameObject != gameObject && hit.collider.CompareTag("UI"))
        {
            return true;
        }

        // 使用当前方向的碰撞箱大小进行检测
        Vector2 checkPosition = start + direction * 0.6f;
        // For a car facing Up, the box is centred 0.6 ahead and sized 0.5 by 0.8, so it covers 0.2
        // to 1.0 above the car's centre. That overlaps the car's own collider up to 0.5, which is
        // why the loop skips the car itself.
        Vector2 checkSize = GetOverlapBoxSize();

        Collider2D[] overlaps = Physics2D.OverlapBoxAll(checkPosition, checkSize, 0f, carLayerMask);
        foreach (var overlap in overlaps)
        {
            if (overlap.gameObject != gameObject && overlap.CompareTag("UI"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 当触发器碰撞时调用
    /// </summary>
    /// <param name="other">碰撞对象</param>
    void OnTriggerEnter2D(Collider2D other)
    {
        // Backs up the probes: a moving car that touches another UI-tagged collider stops. A
        // stationary car ignores the contact.
        if (isMoving && !isDestroyed && other.CompareTag("UI") && other.gameObject != gameObject)
        {
            // 播放碰撞音效
            StopMoving();
            PlaySound(collisionSound);
        }
    }

    /// <summary>
    /// 获取当前方向的碰撞箱尺寸
    /// </summary>
    /// <returns>碰撞箱尺寸</returns>
    Vector2 GetColliderSize()
    {
        // 根据当前方向设置碰撞箱尺寸
        if (currentDirection == CarDirection.Up || currentDirection == CarDirection.Down)
        {
            // 上下方向：垂直方向更长
            return new Vector2(0.5f, 1f);
        }
        else
        {
            // 左右方向：水平方向更长
            return new Vector2(1f, 0.5f);
        }
    }

    /// <summary>
    /// 更新碰撞箱尺寸
    /// </summary>
    void UpdateColliderSize()
    {
        // Skipped while carCollider is unset, as when SetDirection runs before Start.
        // InitializeComponents sizes the collider later.
        if (carCollider != null)
        {
            Vector2 size = GetColliderSize();
            carCollider.size = size;
        }
    }

    /// <summary>
    /// 获取用于碰撞检测的OverlapBox尺寸
    /// </summary>
    /// <returns>检测区域尺寸</returns>
    Vector2 GetOverlapBoxSize()
    {
        Vector2 colliderSize = GetColliderSize();

        // Only the length along the travel axis shrinks to 80%, and the full width is kept. For
        // example, Left or Right gives 0.8 by 0.5.
        if (currentDirection == CarDirection.Up || currentDirection == CarDirection.Down)
        {
            // 上下方向：检测区域在垂直方向稍微缩小
            return new Vector2(colliderSize.x, colliderSize.y * 0.8f);
        }
        else
        {
            // 左右方向：检测区域在水平方向稍微缩小
            return new Vector2(colliderSize.x * 0.8f, colliderSize.y);
        }
    }

    /// <summary>
    /// 设置汽车方向
    /// </summary>
    /// <param name="direction">汽车方向</param>
    public void SetDirection(CarDirection direction)
    {
        // Set before the three updates, because each of them reads currentDirection.
        currentDirection = direction;
        UpdateMoveDirection();
        UpdateSprite();
        UpdateColliderSize(); // 更新碰撞箱尺寸
    }

    /// <summary>
    /// 更新移动方向
    /// </summary>
    void UpdateMoveDirection()
    {
        switch (currentDirection)
        {
            case CarDirection.Up: moveDirection = Vector2.up; break;
            case CarDirection.Right: moveDirection = Vector2.right; break;
            case CarDirection.Down: moveDirection = Vector2.down; break;
            case CarDirection.Left: moveDirection = Vector2.left; break;
        }
    }

    /// <summary>
    /// 更新sprite
    /// </summary>
    void UpdateSprite()
    {
        if (carRenderer != null && directionSprites != null && directionSprites.Length >= 4)
        {
            // Up, Right, Down and Left map to indices 0 to 3, so the array must follow that order.
            // A null entry leaves the previous sprite in place.
            int spriteIndex = (int)currentDirection;
            if (spriteIndex >= 0 && spriteIndex < directionSprites.Length && directionSprites[spriteIndex] != null)
            {
                carRenderer.sprite = directionSprites[spriteIndex];
            }
        }
    }

    /// <summary>
    /// 检查是否超出屏幕
    /// </summary>
    /// <returns>是否超出屏幕</returns>
    bool IsOutOfScreen()
    {
        Vector3 position = transform.position;
        // The car's centre is compared, not its edge, and crossing any one side counts.
        return position.x < screenLeft || position.x > screenRight ||
               position.y < screenBottom || position.y > screenTop;
    }

    /// <summary>
    /// 从游戏中移除
    /// </summary>
    void RemoveFromGame()
    {
        // Returns early once OnDestroy has run.
        if (isDestroyed) return;

        // 通知游戏管理器
        if (DaGameManager.Instance != null)
        {
            // The manager is told before Destroy is queued. Cars destroyed another way, such as by
            // the generator clearing them, never reach this call.
            DaGameManager.Instance.OnCarRemoved();
        }

        Destroy(gameObject);
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="clip">音频剪辑</param>
    void PlaySound(AudioClip clip)
    {
        // A missing source or clip, or a disabled source, makes this a no-op.
        if (audioSource != null && clip != null && !isDestroyed && audioSource.enabled)
        {
            // 停止当前播放的音效
            if (audioSource.isPlaying)
            {
                // Stops whatever the source is playing first, so a new sound replaces the old one
                // rather than layering over it.
                audioSource.Stop();
            }

            audioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// 绘制调试信息
    /// </summary>
    void OnDrawGizmos()
    {
        // Drawn only in play mode, because moveDirection and the probes depend on Start.
        // IsPathBlocked runs real physics queries on every gizmo draw.
        if (Application.isPlaying && showDebugGizmos && !isDestroyed)
        {
            // 绘制前方检测线
            Gizmos.color = IsPathBlocked() ? Color.red : Color.green;
            Vector3 start = transform.position;
            Vector3 end = start + (Vector3)moveDirection * raycastDistance;
            Gizmos.DrawLine(start, end);
            Gizmos.DrawSphere(end, 0.1f);

            // 绘制OverlapBox检测区域
            Gizmos.color = Color.yellow;
            Vector3 checkPosition = start + (Vector3)moveDirection * 0.6f;
            Vector3 checkSize = (Vector3)GetOverlapBoxSize();
            Gizmos.DrawWireCube(checkPosition, checkSize);

            // 绘制碰撞箱范围
            Gizmos.color = Color.blue;
            Gizmos.DrawWireCube(transform.position, (Vector3)GetColliderSize());
        }
    }
}
