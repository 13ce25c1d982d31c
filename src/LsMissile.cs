/*
 * Moves a projectile in a straight line at a fixed speed through its Rigidbody2D. It removes the
 * projectile on its first trigger contact with a Player or Obstacle, after destroyTime seconds, or
 * one second after it stops being rendered. Initialize sets the direction and facing; without it
 * the projectile heads straight up. FixedUpdate reapplies the stored velocity whenever it has
 * drifted.
 */
using UnityEngine;

public class LsMissile : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 8f; // 增加移动速度
    public float destroyTime = 8f; // 增加存活时间
    
    private Rigidbody2D rb;
    /// <summary>
    /// Keeps a second trigger contact from dealing damage again before the deferred Destroy removes
    /// the object.
    /// </summary>
    private bool hasHit = false;
    /// <summary>
    /// Set by Initialize, which usually runs right after Instantiate and before Start. It stops
    /// Start from overwriting the velocity Initialize chose.
    /// </summary>
    private bool isInitialized = false;
    private Vector2 moveDirection = Vector2.up;
    
    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
    }
    
    void Start()
    {
        if (rb != null)
        {
            // 确保物理设置正确
            rb.gravityScale = 0;
            rb.linearDamping = 0;
            rb.angularDamping = 0;
            
            // 如果未初始化方向，使用Transform的朝向
            if (!isInitialized)
            {
                rb.linearVelocity = Vector2.up * moveSpeed;
            }
        }
        
        // 设置自动销毁
        Destroy(gameObject, destroyTime);
    }
    
    // 初始化方向和速度
    public void Initialize(Vector2 direction)
    {
        moveDirection = direction.normalized;
        isInitialized = true;
        
        if (rb != null)
        {
            // 直接设置速度向量
            rb.linearVelocity = Vector2.zero; // 先清空当前速度
            rb.angularVelocity = 0f; // 清空角速度
            rb.linearVelocity = moveDirection * moveSpeed; // 设置新速度
            
            // 记录调试信息
            Debug.Log($"导弹初始化: 方向={moveDirection}, 速度={rb.linearVelocity}");
        }
        
        // 设置旋转角度，使导弹朝向移动方向
        float rotationAngle = Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90;
        // Atan2 measures from +x, and subtracting 90 turns the sprite's up axis onto the
        // direction. Direction (1,0) gives -90 degrees, and (0,-1) gives -180.
        transform.rotation = Quaternion.Euler(0, 0, rotationAngle);
    }
    
    /// <summary>
    /// Velocity is reset to moveDirection × moveSpeed when its speed falls below 90% of moveSpeed
    /// (7.2 at the default 8) or its direction differs from moveDirection.
    /// </summary>
    void FixedUpdate()
    {
        // 备用移动逻辑 - 确保导弹速度不会被其他力影响
        if (rb != null)
        {
            // 检查当前速度是否与目标速度一致
            if (rb.linearVelocity.magnitude < moveSpeed * 0.9f || 
                rb.linearVelocity.normalized != moveDirection)
            {
                // 强制设置速度
                rb.linearVelocity = moveDirection * moveSpeed;
            }
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (hasHit) return;
        
        // 检测碰撞并造成伤害
        if (other.CompareTag("Player"))
        {
            hasHit = true;
            LsPlayer player = other.GetComponent<LsPlayer>();
            if (player != null)
            {
                player.TakeDamage();
            }
            
            // 播放击中音效
            PlayHitSound();
            
            // 销毁鱼雷
            Destroy(gameObject);
        }
        else if (other.CompareTag("Obstacle"))
        {
            hasHit = true;
            // 播放击中音效
            PlayHitSound();
            // 销毁鱼雷
            Destroy(gameObject);
        }
    }
    
    void PlayHitSound()
    {
        // 播放击中音效
        if (LsAudioManager.Instance != null)
        {
            LsAudioManager.Instance.PlayHitSound();
        }
    }
    
    // 当鱼雷离开相机视野时销毁
    void OnBecameInvisible()
    {
        // OnBecameInvisible fires when no camera renders the object. The one-second delay lets it
        // leave view briefly before removal.
        Invoke("DestroyMissile", 1f); // 延迟1秒后销毁，避免过早销毁
    }
    
    // 销毁鱼雷的方法
    void DestroyMissile()
    {
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }
    
    // 设置移动速度
    public void SetMoveSpeed(float speed)
    {
        // Applies at once along the stored direction, and FixedUpdate then holds the new speed.
        moveSpeed = speed;
        
        if (rb != null)
        {
            rb.linearVelocity = moveDirection * moveSpeed;
        }
    }
}
