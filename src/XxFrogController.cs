/*
 * Makes a sprite bob up and down on a sine wave around its starting height, each copy with a
 * random phase so that copies don't move in step. Awake caches the transform and renderer and
 * ensures a trigger collider exists, sized to 80% of the sprite. Start then records the rest
 * position. An integer type is stored, and when visual hints are on, type 1 is tinted with
 * correctFrogColor while other types stay white. Floating stops and restarts with visibility,
 * application focus, pause and explicit calls.
 */
using UnityEngine;

public class XxFrogController : MonoBehaviour
{
    [Header("青蛙设置")]
    [SerializeField] private int frogType = 0;

    [SerializeField] private bool useVisualHint = false;

    [SerializeField] private Color correctFrogColor = new Color(0.5f, 1f, 0.5f, 1f);

    [Header("浮动动画设置")]
    [SerializeField] private float floatAmplitude = 0.3f;

    [SerializeField] private float floatSpeed = 2f;

    private Vector3 initialPosition;

    private float timeOffset;

    private SpriteRenderer spriteRenderer;

    private bool isFloatingEnabled = true;

    // 优化：缓存Transform引用
    private Transform cachedTransform;

    private Vector3 targetPosition;

    // 静态变量用于共享颜色
    private static readonly Color whiteColor = Color.white;

    private void Awake()
    {
        // 优化：缓存常用组件
        cachedTransform = transform;
        // The renderer must be fetched before SetupCollider, because SetupCollider sizes the
        // collider from the renderer's sprite.
        spriteRenderer = GetComponent<SpriteRenderer>();
        SetupCollider();
    }

    /// <summary>
    /// The rest position is read in Start, so a position set right after instantiation is used.
    /// After any later move, call ResetInitialPosition, or the bobbing pulls y back to the old
    /// height.
    /// </summary>
    private void Start()
    {
        // 初始化移到Awake后面，避免重复操作
        initialPosition = cachedTransform.position;

        timeOffset = Random.Range(0f, Mathf.PI * 2);

        // 移动端优化：根据设置决定是否显示正确青蛙的视觉提示
        if (useVisualHint && spriteRenderer != null && frogType == 1) {
            spriteRenderer.color = correctFrogColor;
        }
    }

    private void Update()
    {
        if (isFloatingEnabled) {
            FloatAnimation();
        }
    }

    /// <summary>
    /// An existing Collider2D of any shape is made a trigger, but only a BoxCollider2D is resized:
    /// to 80% of the sprite bounds, or 1 by 1 without a sprite. A new BoxCollider2D is added when
    /// none exists.
    /// </summary>
    private void SetupCollider()
    {
        // 优化：智能碰撞器处理，减少冗余检查
        Collider2D existingCollider = GetComponent<Collider2D>();

        if (existingCollider == null) {
            // 创建新的碰撞器
            BoxCollider2D boxCollider = gameObject.AddComponent<BoxCollider2D>();

            boxCollider.isTrigger = true;

            // 基于精灵大小设置碰撞器
            if (spriteRenderer != null && spriteRenderer.sprite != null) {
                boxCollider.size = spriteRenderer.sprite.bounds.size * 0.8f; // 稍微缩小一点以避免误判
            }
            else {
                boxCollider.size = new Vector2(1f, 1f); // 默认尺寸
            }
        }
        else {
            existingCollider.isTrigger = true;

            // 如果是BoxCollider2D，调整大小
            if (existingCollider is BoxCollider2D boxCollider &&
                spriteRenderer != null &&
                spriteRenderer.sprite != null) {
                boxCollider.size = spriteRenderer.sprite.bounds.size * 0.8f;
            }
            // 没有精灵时使用默认尺寸
            else if (existingCollider is BoxCollider2D boxColliderFallback) {
                boxColliderFallback.size = new Vector2(1f, 1f);
            }
        }
    }

    /// <summary>
    /// Only y is driven. x and z are read back from the transform each frame, so other code can
    /// still move the object sideways. Example: amplitude 0.3 and speed 2 keep y within 0.3 of the
    /// rest height, with a period of π ≈ 3.14 seconds.
    /// </summary>
    private void FloatAnimation()
    {
        // 优化：提升浮动动画性能
        float offset = Mathf.Sin((Time.time + timeOffset) * floatSpeed) * floatAmplitude;

        // 优化：减少Transform访问开销
        targetPosition = cachedTransform.position;

        targetPosition.y = initialPosition.y + offset;
        cachedTransform.position = targetPosition;
    }

    /// <summary>
    /// 设置青蛙类型
    /// </summary>
    public void SetFrogType(int type)
    {
        // The tint is refreshed only when hints are on. With hints off, the current colour is left
        // as it is.
        frogType = type;

        // 移动端优化：更新视觉提示
        if (useVisualHint && spriteRenderer != null) {
            UpdateVisualHint();
        }
    }

    /// <summary>
    /// 获取当前青蛙类型
    /// </summary>
    public int GetFrogType()
    {
        return frogType;
    }

    /// <summary>
    /// 重置初始位置到当前位置
    /// </summary>
    public void ResetInitialPosition()
    {
        initialPosition = cachedTransform.position;

        timeOffset = Random.Range(0f, Mathf.PI * 2);

        isFloatingEnabled = true;
    }

    /// <summary>
    /// 移动端优化：设置视觉提示功能开关
    /// </summary>
    public void SetVisualHint(bool enabled)
    {
        // Unlike SetFrogType, this refreshes the colour whatever the new value, so turning hints
        // off resets the tint to white.
        useVisualHint = enabled;
        if (spriteRenderer != null) {
            UpdateVisualHint();
        }
    }

    /// <summary>
    /// Requires spriteRenderer to be non-null, and both callers check it first.
    /// </summary>
    private void UpdateVisualHint()
    {
        // 优化：缓存颜色引用，减少重复创建
        if (useVisualHint && frogType == 1) {
            spriteRenderer.color = correctFrogColor;
        }
        else {
            spriteRenderer.color = whiteColor;
        }
    }

    /// <summary>
    /// 启用或禁用浮动动画
    /// </summary>
    public void SetFloatingEnabled(bool enabled)
    {
        isFloatingEnabled = enabled;
    }

    /// <summary>
    /// 移动端优化：暂停浮动动画提升性能
    /// </summary>
    public void PauseFloating()
    {
        isFloatingEnabled = false;
    }

    /// <summary>
    /// 移动端优化：恢复浮动动画
    /// </summary>
    public void ResumeFloating()
    {
        isFloatingEnabled = true;
    }

    /// <summary>
    /// 移动端优化：当游戏对象不可见时停止动画减少开销
    /// </summary>
    private void OnBecameInvisible()
    {
        // Visibility, focus and pause callbacks all write the same flag as SetFloatingEnabled and
        // PauseFloating. Any of them can therefore re-enable floating that was turned off by a
        // call.
        isFloatingEnabled = false;
    }

    /// <summary>
    /// 移动端优化：当游戏对象变得可见时恢复动画
    /// </summary>
    private void OnBecameVisible()
    {
        isFloatingEnabled = true;
    }

    /// <summary>
    /// 优化：统一重置青蛙状态
    /// </summary>
    public void ResetFrogState()
    {
        // 重置青蛙类型
        frogType = 0;

        // 启用浮动动画
        isFloatingEnabled = true;

        // 重置时间偏移量以确保浮动不一致
        timeOffset = Random.Range(0f, Mathf.PI * 2);

        // 重置视觉效果
        if (spriteRenderer != null) {
            // The rest position is not changed here, so call ResetInitialPosition as well if the
            // frog has been moved.
            spriteRenderer.color = Color.white;
        }
    }

    // 优化：添加应用生命周期管理
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus) {
            PauseFloating();
        }
        else {
            ResumeFloating();
        }
    }

    // 优化：添加应用暂停处理
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus) {
            PauseFloating();
        }
        else {
            ResumeFloating();
        }
    }
}
