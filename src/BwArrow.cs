/*
 * Drives a single projectile. It makes sure a Rigidbody2D and a collider exist, tags itself by
 * owner, turns to face its velocity each frame, and removes itself after lifeTime seconds, on
 * leaving the camera view, or on a hit. Player arrows kill any object tagged "AI" that has a
 * BwEnemy by calling its Die. Enemy arrows do nothing here; BwPlayer detects them through their
 * "jiansu" tag. Shooters call SetArrowProperties and set the velocity right after Instantiate.
 */
using UnityEngine;

public class BwArrow : MonoBehaviour
{
    [Header("弓箭设置")]
    public float lifeTime = 5f;
    public bool isPlayerArrow = true;
    
    private Rigidbody2D rb;
    private Collider2D arrowCollider;
    /// <summary>
    /// Set by OnHit so that a second trigger arriving before the deferred Destroy takes effect is
    /// ignored.
    /// </summary>
    private bool hasHit = false;
    private Camera mainCamera;
    
    void Start()
    {
        mainCamera = Camera.main;
        InitializeComponents();
        
        // 自动销毁
        Destroy(gameObject, lifeTime);
    }
    
    void Update()
    {
        // 根据移动方向旋转弓箭指向运动方向
        if (rb != null && rb.linearVelocity != Vector2.zero)
        {
            RotateArrow();
        }
    }
    
    void InitializeComponents()
    {
        rb = GetComponent<Rigidbody2D>();
        arrowCollider = GetComponent<Collider2D>();
        
        // A body added here has gravity turned off so the arrow flies straight; a body already on
        // the prefab keeps its own gravityScale.
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
        }
        
        if (arrowCollider == null)
        {
            // The fallback collider is a trigger, so OnTriggerEnter2D fires here and in BwPlayer;
            // a collider from the prefab keeps its own isTrigger setting.
            arrowCollider = gameObject.AddComponent<CircleCollider2D>();
            ((CircleCollider2D)arrowCollider).isTrigger = true;
        }
        
        // 根据弓箭类型设置标签
        SetArrowTag();
    }
    
    void SetArrowTag()
    {
        // 设置Tag用于碰撞检测
        if (isPlayerArrow)
        {
            // Both tags must exist in the project's tag list, because assigning an undefined tag
            // raises an error in Unity.
            gameObject.tag = "jiasu"; // 玩家弓箭使用jiasu标签
        }
        else
        {
            gameObject.tag = "jiansu"; // 敌人弓箭使用jiansu标签
        }
    }
    
    void RotateArrow()
    {
        if (rb != null)
        {
            // 根据移动方向计算角度，让弓箭头朝向运动方向
            if (rb.linearVelocity.magnitude > 0.1f)
            {
                // Example: velocity (10, 10) gives 45°, and velocity (-15, 0) gives 180°, pointing
                // the arrow left; speeds below 0.1 keep the last angle.
                float angle = Mathf.Atan2(rb.linearVelocity.y, rb.linearVelocity.x) * Mathf.Rad2Deg;
                // 直接设置角度而不叠加预制体的原始旋转
                // 默认弓箭头朝右，所以角度直接对应运动方向
                transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
            }
        }
    }
    
    /// <summary>
    /// Needs a Renderer on this object; Unity calls this once no camera sees that renderer.
    /// </summary>
    void OnBecameInvisible()
    {
        // 当弓箭离开屏幕时销毁
        DestroyArrow();
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // 如果已经击中到目标，忽略
        if (hasHit)
            return;

        bool hit = false;

        // 检查碰撞目标
        if (isPlayerArrow)
        {
            // 玩家弓箭攻击敌人
            if (other.CompareTag("AI"))
            {
                BwEnemy enemy = other.GetComponent<BwEnemy>();
                if (enemy != null)
                {
                    // Die ignores repeat calls, so two arrows reaching the same enemy cannot score
                    // it twice.
                    enemy.Die();
                    hit = true;
                }
            }
        }
        
        // 如果击中了目标，销毁弓箭
        if (hit)
        {            
            OnHit(other);
        }
    }
    
    /// <summary>
    /// Velocity is zeroed and the collider disabled so the arrow touches nothing else during the
    /// rest of the frame before Destroy completes.
    /// </summary>
    void OnHit(Collider2D target)
    {
        hasHit = true;
        
        // 停止弓箭运动
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        
        // 禁用碰撞器
        if (arrowCollider != null)
        {
            arrowCollider.enabled = false;
        }
        
        // 销毁弓箭
        DestroyArrow();
    }
    
    void DestroyArrow()
    {
        Destroy(gameObject);
    }
    
    // 供外部调用的方法
    public void SetArrowProperties(bool playerArrow)
    {
        isPlayerArrow = playerArrow;
        SetArrowTag();
    }
    
    /// <summary>
    /// rb is only assigned in Start, so calling this before Start runs does nothing.
    /// </summary>
    public void SetVelocity(Vector2 velocity)
    {
        if (rb != null)
        {
            rb.linearVelocity = velocity;
        }
    }
}
