/*
 * Moves one falling apple at a constant speed through its Rigidbody2D, tracks whether it overlaps
 * a basket, and ends each fall with a catch or a miss. Trigger enter and exit keep isInBasket and
 * currentBasket in step and notify the basket. TryGetCaught succeeds only while such an overlap is
 * recorded. An uncaught apple that drops below destroyY reports a miss and goes back to the
 * spawner, or is destroyed when no spawner was found. The spawner calls ResetAppleState,
 * SetFallSpeed and StartFalling each time it reuses a pooled apple.
 */
using UnityEngine;

/// <summary>
/// 苹果控制器
/// </summary>
public class JpAppleController : MonoBehaviour
{
    [Header("苹果设置")]
    [SerializeField] private float fallSpeed = 5f;         // 下落速度
    [SerializeField] private float destroyY = -6f;         // 销毁高度
    /// <summary>
    /// Set true by ResetAppleState and StartFalling and false only by StopFalling. Update checks
    /// the miss height only while it is true.
    /// </summary>
    private bool isFalling = true;                         // 是否正在下落
    
    [Header("碰撞检测")]
    [SerializeField] private LayerMask basketLayerMask = 1; // 竹筐层级
    
    // 组件引用
    private Rigidbody2D rb2d;
    private Collider2D col2d;
    private SpriteRenderer spriteRenderer;
    
    // 状态变量
    private bool isInBasket = false;                       // 是否在竹筐范围内
    private bool isCaught = false;                         // 是否被接住
    private JpBasketController currentBasket;              // 当前接触的竹筐
    private JpGameManager gameManager;                     // 游戏管理器引用
    private JpAppleSpawner appleSpawner;                   // 苹果生成器引用
    /// <summary>
    /// Reused holder for the position read in CheckForDestroy.
    /// </summary>
    private Vector3 currentPosition;                       // 当前位置缓存
    
    /// <summary>
    /// Awake runs once per GameObject, even when the apple is pooled and reused. The component
    /// references, the Rigidbody and trigger setup, the game manager and the spawner are therefore
    /// captured only at first creation. A game manager or spawner that is null at that moment stays
    /// null for the apple's whole life, so it then reports neither catches nor misses.
    /// </summary>
    private void Awake()
    {
        rb2d = GetComponent<Rigidbody2D>();
        col2d = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 获取游戏管理器引用
        gameManager = JpGameManager.Instance;
        
        // 获取苹果生成器引用
        appleSpawner = FindFirstObjectByType<JpAppleSpawner>();
        
        // 初始化苹果状态
        InitializeApple();
    }
    
    /// <summary>
    /// Start also runs only once, so for reused apples it is the spawner's own StartFalling call
    /// that sets each later fall moving.
    /// </summary>
    private void Start()
    {
        // 开始下落
        StartFalling();
    }
    
    private void Update()
    {
        // 检查是否需要销毁
        if (isFalling && !isCaught)
        {
            // Caught apples are skipped because StopFalling has already cleared isFalling. They
            // leave play only when DestroyApple is called on them.
            CheckForDestroy();
        }
    }
    
    /// <summary>
    /// 碰撞检测进入
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Once caught, the apple ignores further basket overlaps, so its recorded basket stays
        // fixed.
        if (IsBasket(other) && !isCaught)
        {
            JpBasketController basket = other.GetComponent<JpBasketController>();
            if (basket != null)
            {
                EnterBasket(basket);
            }
        }
    }
    
    /// <summary>
    /// 碰撞检测退出
    /// </summary>
    private void OnTriggerExit2D(Collider2D other)
    {
        if (IsBasket(other) && !isCaught)
        {
            JpBasketController basket = other.GetComponent<JpBasketController>();
            // Leaving a basket other than the recorded one changes nothing.
            if (basket != null && basket == currentBasket)
            {
                ExitBasket();
            }
        }
    }
    
    /// <summary>
    /// 初始化苹果状态
    /// </summary>
    private void InitializeApple()
    {
        // 设置刚体
        if (rb2d != null)
        {
            // Gravity is off, so the velocity set in StartFalling stays constant instead of
            // growing during the fall.
            rb2d.gravityScale = 0f; // 禁用重力，使用自定义下落
            rb2d.freezeRotation = true; // 冻结旋转
        }
        
        // 设置碰撞器为触发器
        if (col2d != null)
        {
            // As a trigger the apple overlaps baskets without being pushed, and that overlap is
            // what raises OnTriggerEnter2D and OnTriggerExit2D.
            col2d.isTrigger = true;
        }
        
        // 设置层级
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = 8;
        }
        
        // 重置状态
        ResetAppleState();
    }
    
    /// <summary>
    /// 重置苹果状态
    /// </summary>
    public void ResetAppleState()
    {
        isFalling = true;
        isInBasket = false;
        isCaught = false;
        currentBasket = null;
        
        if (rb2d != null)
        {
            // Reset stops the motion but marks the apple as falling, so StartFalling must follow
            // to move it again.
            rb2d.linearVelocity = Vector2.zero;
        }
    }
    
    /// <summary>
    /// 开始下落
    /// </summary>
    public void StartFalling()
    {
        if (rb2d != null)
        {
            rb2d.linearVelocity = Vector2.down * fallSpeed;
            isFalling = true;
        }
    }
    
    /// <summary>
    /// 停止下落
    /// </summary>
    public void StopFalling()
    {
        if (rb2d != null)
        {
            rb2d.linearVelocity = Vector2.zero;
            isFalling = false;
        }
    }
    
    /// <summary>
    /// 设置下落速度
    /// </summary>
    public void SetFallSpeed(float speed)
    {
        fallSpeed = speed;
        if (isFalling && rb2d != null)
        {
            // Takes effect at once on an apple that is already falling; otherwise the new speed
            // waits for the next StartFalling. For example, SetFallSpeed(4) on a falling apple
            // gives a velocity of (0, -4).
            rb2d.linearVelocity = Vector2.down * fallSpeed;
        }
    }
    
    /// <summary>
    /// 检查是否是竹筐
    /// </summary>
    private bool IsBasket(Collider2D other)
    {
        // Matches when the collider's layer bit is set in basketLayerMask, when it is tagged
        // Player, or when it carries a JpBasketController. For layer 3 the layer test is (8 &
        // mask) != 0. The default mask of 1 selects only layer 0. The trigger handlers still need
        // the component, so a match by layer or tag alone does nothing.
        return (1 << other.gameObject.layer & basketLayerMask) != 0 || 
               other.CompareTag("Player") || 
               other.GetComponent<JpBasketController>() != null;
    }
    
    /// <summary>
    /// 进入竹筐
    /// </summary>
    private void EnterBasket(JpBasketController basket)
    {
        isInBasket = true;
        currentBasket = basket;
        
        // 通知竹筐苹果进入
        basket.OnAppleEnter(this);
    }
    
    /// <summary>
    /// 离开竹筐
    /// </summary>
    private void ExitBasket()
    {
        if (currentBasket != null)
        {
            currentBasket.OnAppleExit(this);
            currentBasket = null;
        }
        isInBasket = false;
    }
    
    /// <summary>
    /// 尝试被接住（由竹筐控制器调用）
    /// </summary>
    public bool TryGetCaught()
    {
        // Together the three conditions mean a basket overlap is current and this fall has not
        // been counted yet. A second call returns false, so OnAppleCaught fires at most once per
        // fall.
        if (isInBasket && !isCaught && currentBasket != null)
        {
            isCaught = true;
            StopFalling();
            
            // 通知游戏管理器苹果被接住
            if (gameManager != null)
            {
                gameManager.OnAppleCaught(this);
            }
            
            return true;
        }
        return false;
    }
    
    /// <summary>
    /// 检查是否在竹筐范围内
    /// </summary>
    public bool IsInBasketRange()
    {
        return isInBasket && currentBasket != null;
    }
    
    /// <summary>
    /// 获取当前接触的竹筐
    /// </summary>
    public JpBasketController GetCurrentBasket()
    {
        return currentBasket;
    }
    
    /// <summary>
    /// 检查是否需要销毁
    /// </summary>
    private void CheckForDestroy()
    {
        currentPosition = transform.position;
        // With destroyY at -6, an apple at y = -6.1 counts as a miss and is recycled in the same
        // frame.
        if (currentPosition.y < destroyY)
        {
            // 没接住苹果
            if (!isCaught && gameManager != null)
            {
                gameManager.OnAppleMissed(this);
            }
            
            DestroyApple();
        }
    }
    
    /// <summary>
    /// 销毁苹果
    /// </summary>
    public void DestroyApple()
    {
        // 从竹筐中移除
        if (isInBasket && currentBasket != null)
        {
            // Tells the basket the apple has left before the apple is pooled or destroyed.
            ExitBasket();
        }
        
        // 回收到对象池而不是直接销毁
        if (appleSpawner != null)
        {
            // The spawner removes the apple from its active set, then deactivates and queues it
            // or, with pooling off, destroys it.
            appleSpawner.ReturnAppleToPool(gameObject);
        }
        else
        {
            // 备用方案：直接销毁
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// 立即销毁苹果（不回收到对象池）
    /// </summary>
    public void DestroyImmediate()
    {
        // 从竹筐中移除
        if (isInBasket && currentBasket != null)
        {
            ExitBasket();
        }
        
        // Removes the object at once rather than at the end of the frame, and the spawner is not
        // told.
        Object.DestroyImmediate(gameObject);
    }
    
    /// <summary>
    /// 获取下落状态
    /// </summary>
    public bool IsFalling => isFalling;
    
    /// <summary>
    /// 获取竹筐范围状态
    /// </summary>
    public bool IsInBasket => isInBasket;
    
    /// <summary>
    /// 获取被接住状态
    /// </summary>
    public bool IsCaught => isCaught;
    
    /// <summary>
    /// 获取当前下落速度
    /// </summary>
    public float FallSpeed => fallSpeed;
}
