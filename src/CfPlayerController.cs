/*
 * Moves a kinematic 2D character left and right within horizontal limits taken from the camera,
 * and briefly swaps its sprite when something is eaten. Start caches the camera, makes the
 * Rigidbody2D kinematic with rotation locked, and computes minX and maxX. Update recomputes those
 * limits every half second and reads the arrow keys. MoveLeft and MoveRight are public, so
 * on-screen buttons drive the same clamped MoveHorizontal path. The fruit and bomb sprite swaps
 * share one reset coroutine, so the latest swap decides when the normal sprite returns.
 */
using UnityEngine;

/// <summary>
/// 角色控制器
/// 负责处理角色的移动和动画
/// </summary>
public class CfPlayerController : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 10f;  // 移动速度
    public float boundaryOffset = 0.5f;  // 边界偏移量

    [Header("角色状态")]
    public SpriteRenderer spriteRenderer;  // 精灵渲染器
    public Sprite normalSprite;          // 正常状态精灵
    public Sprite eatFruitSprite;        // 吃到水果时的精灵
    public Sprite eatBombSprite;         // 吃到炸弹时的精灵
    public float spriteResetDelay = 0.5f; // 精灵重置延迟

    /// <summary>
    /// Clamp limits for transform x; both stay 0 until CalculateMovementBounds succeeds, which
    /// holds the character at x = 0.
    /// </summary>
    private float minX;  // 左边界
    private float maxX;  // 右边界
    private Coroutine resetSpriteCoroutine;  // 精灵重置协程
    private Rigidbody2D rb2d;  // 2D刚体组件
    private Camera mainCamera;  // 主摄像机

    void Start()
    {
        // 初始化组件
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        // 获取主摄像机
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            Debug.LogError("找不到主摄像机！");
            // Returning here skips the Rigidbody2D setup and the first bounds calculation, and
            // lastBoundsCalculationTime stays 0.
            return;
        }

        // 初始化Rigidbody2D
        SetupRigidbody2D();

        // 计算移动边界
        CalculateMovementBounds();

        lastBoundsCalculationTime = Time.time;
    }

    /// <summary>
    /// 设置和初始化Rigidbody2D组件
    /// </summary>
    private void SetupRigidbody2D()
    {
        // 获取或添加Rigidbody2D组件
        rb2d = GetComponent<Rigidbody2D>();
        if (rb2d == null)
        {
            rb2d = gameObject.AddComponent<Rigidbody2D>();
        }

        // 设置Rigidbody2D属性
        rb2d.bodyType = RigidbodyType2D.Kinematic;
        // A kinematic body is not moved by gravity or forces, so the character moves only through
        // the transform writes in MoveHorizontal.
        rb2d.freezeRotation = true;
        rb2d.simulated = true;
    }

    /// <summary>
    /// 计算移动边界
    /// </summary>
    private void CalculateMovementBounds()
    {
        if (mainCamera == null || spriteRenderer == null)
        {
            return;
        }

        // 计算相机视口尺寸
        float cameraHalfWidth = mainCamera.orthographicSize * mainCamera.aspect;
        // Example: orthographicSize 5 and aspect 16:9 give a half width of about 8.89; a sprite 2
        // wide with offset 0.5 then yields minX ≈ -7.39 and maxX ≈ 7.39, so the whole sprite plus
        // a margin stays on screen.
        float platformHalfWidth = spriteRenderer.bounds.size.x / 2;

        // 计算移动边界
        minX = -cameraHalfWidth + platformHalfWidth + boundaryOffset;
        maxX = cameraHalfWidth - platformHalfWidth - boundaryOffset;
    }

    private float lastBoundsCalculationTime;
    /// <summary>
    /// Limits are refreshed once more than half a second has passed, so changes in screen aspect or
    /// sprite size take effect within about that time.
    /// </summary>
    private const float BOUNDS_RECALC_INTERVAL = 0.5f;

    void Update()
    {
        // 定期重新计算边界
        if (Time.time - lastBoundsCalculationTime > BOUNDS_RECALC_INTERVAL)
        {
            CalculateMovementBounds();
            lastBoundsCalculationTime = Time.time;
        }

        // 处理键盘输入
        HandleKeyboardInput();
    }

    /// <summary>
    /// 处理键盘输入
    /// </summary>
    private void HandleKeyboardInput()
    {
        // Left wins when both arrows are held, because the right check is only an else branch.
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            MoveLeft();
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            MoveRight();
        }
    }

    /// <summary>
    /// 向左移动
    /// </summary>
    public void MoveLeft()
    {
        MoveHorizontal(-1f);
    }

    /// <summary>
    /// 向右移动
    /// </summary>
    public void MoveRight()
    {
        MoveHorizontal(1f);
    }

    /// <summary>
    /// 执行水平移动
    /// </summary>
    /// <param name="direction">移动方向（-1为左，1为右）</param>
    private void MoveHorizontal(float direction)
    {
        // 计算新位置
        float moveDistance = direction * moveSpeed * Time.deltaTime;
        // Distance scales with frame time: moveSpeed 10 at a 0.02 s frame moves 0.2 units, and the
        // result is then clamped to [minX, maxX].
        Vector3 newPosition = transform.position;
        newPosition.x += moveDistance;
        
        // 限制在边界内
        newPosition.x = Mathf.Clamp(newPosition.x, minX, maxX);
        
        // 应用新位置
        transform.position = newPosition;
    }

    /// <summary>
    /// 更新角色状态为吃到水果
    /// </summary>
    public void UpdateSpriteToFruitState()
    {
        UpdateSpriteState(eatFruitSprite);
    }

    /// <summary>
    /// 更新角色状态为吃到炸弹
    /// </summary>
    public void UpdateSpriteToBombState()
    {
        UpdateSpriteState(eatBombSprite);
    }

    /// <summary>
    /// 更新角色精灵
    /// </summary>
    /// <param name="targetSprite">目标精灵</param>
    private void UpdateSpriteState(Sprite targetSprite)
    {
        if (spriteRenderer == null || targetSprite == null)
        {
            return;
        }

        // 设置新的精灵
        spriteRenderer.sprite = targetSprite;

        // 重置精灵状态
        if (resetSpriteCoroutine != null)
        {
            StopCoroutine(resetSpriteCoroutine);
            resetSpriteCoroutine = null;
        }
        // Each swap restarts the delay: fruit at t=0 then bomb at t=0.3 cancels the first reset,
        // so the normal sprite returns at t=0.8 rather than 0.5.
        resetSpriteCoroutine = StartCoroutine(ResetSpriteAfterDelay(spriteResetDelay));
    }

    /// <summary>
    /// 延迟重置精灵状态
    /// </summary>
    /// <param name="delay">延迟时间</param>
    private System.Collections.IEnumerator ResetSpriteAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);

        if (spriteRenderer != null && normalSprite != null)
        {
            spriteRenderer.sprite = normalSprite;
        }
        
        resetSpriteCoroutine = null;
    }

    void OnDestroy()
    {
        // 清理协程
        if (resetSpriteCoroutine != null)
        {
            StopCoroutine(resetSpriteCoroutine);
            resetSpriteCoroutine = null;
        }
    }
}
