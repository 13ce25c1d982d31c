/*
 * Moves a bullet at a fixed velocity every physics step, through its Rigidbody2D or by translating
 * the transform, and removes it when it drifts more than 10% outside the camera view or its
 * lifetime runs out. Initialize sets velocity, damage and side, and tags the object "jinbi" for a
 * player bullet or "qiang" for an enemy bullet, so the trigger handlers of bullets and enemies can
 * tell them apart. Player bullets damage objects tagged AI through YzEnemyController and cancel
 * against enemy bullets. Enemy bullets vanish when they touch the player or a player bullet.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 子弹控制器 - 控制子弹的移动、碰撞和销毁
/// </summary>
public class YzBulletController : MonoBehaviour
{
    [Header("子弹设置")]
    [SerializeField] private float lifeTime = 5f;            // 子弹存在时间

    // 私有字段
    private Vector3 velocity;                                // 子弹速度
    private int damage;                                     // 子弹伤害
    private bool isPlayerBullet;                            // 是否为玩家子弹
    private bool isBluePlayerBullet = true;                 // 是否为蓝色玩家子弹
    
    // 组件引用
    private Rigidbody2D rb;
    private Collider2D bulletCollider;
    private System.Action<GameObject> returnToPoolCallback;  // 回收到对象池的回调
    
    void Awake()
    {
        // 获取组件引用
        rb = GetComponent<Rigidbody2D>();
        bulletCollider = GetComponent<Collider2D>();
    }
    
    /// <summary>
    /// Gives a bullet that is never initialized a lifetime as well.
    /// </summary>
    void Start()
    {
        // 启动生命周期协程
        StartCoroutine(LifeTimeCoroutine());
    }
    
    void FixedUpdate()
    {
        // 应用速度移动
        if (rb != null)
        {
            rb.linearVelocity = velocity;
        }
        else
        {
            // 如果没有Rigidbody2D，直接移动物体
            transform.Translate(velocity * Time.fixedDeltaTime);
        }
        
        // 检查是否出了屏幕边界
        CheckBounds();
    }
    
    /// <summary>
    /// 初始化子弹
    /// </summary>
    /// <param name="bulletVelocity">子弹速度</param>
    /// <param name="bulletDamage">子弹伤害</param>
    /// <param name="fromPlayer">是否为玩家子弹</param>
    /// <param name="isBlue">是否为蓝眼（仅玩家子弹）</param>
    public void Initialize(Vector3 bulletVelocity, int bulletDamage, bool fromPlayer, bool isBlue = true)
    {
        velocity = bulletVelocity;
        damage = bulletDamage;
        isPlayerBullet = fromPlayer;
        isBluePlayerBullet = isBlue;
        
        // 设置子弹标签
        if (isPlayerBullet)
        {
            // Enemy trigger handlers and other bullets identify the bullet's side by this tag
            // alone.
            gameObject.tag = "jinbi"; // 玩家子弹标签
        }
        else
        {
            gameObject.tag = "qiang"; // 敌机子弹标签
        }
        
        // 重置生命周期
        StopAllCoroutines();
        StartCoroutine(LifeTimeCoroutine());
    }
    
    /// <summary>
    /// 生命周期协程
    /// </summary>
    private IEnumerator LifeTimeCoroutine()
    {
        yield return new WaitForSeconds(lifeTime);
        DestroyBullet();
    }
    
    /// <summary>
    /// 检查是否出了屏幕边界
    /// </summary>
    private void CheckBounds()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;
        
        Vector3 cameraPosition = mainCamera.WorldToViewportPoint(transform.position);
        
        // 如果子弹超出屏幕，销毁子弹
        if (cameraPosition.x < -0.1f || cameraPosition.x > 1.1f ||
            cameraPosition.y < -0.1f || cameraPosition.y > 1.1f)
        {
            DestroyBullet();
        }
    }
    
    /// <summary>
    /// 碰撞检测 - 处理子弹间的碰撞
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isPlayerBullet)
        {
            // Player子弹碰撞处理
            HandlePlayerBulletCollision(other);
        }
        else
        {
            // Enemy子弹碰撞处理
            HandleEnemyBulletCollision(other);
        }
    }
    
    /// <summary>
    /// 处理Player子弹的碰撞
    /// </summary>
    private void HandlePlayerBulletCollision(Collider2D other)
    {
        // 检查是否击中AI（敌机）
        if (other.CompareTag("AI")) // AI是YzEnemies的标签
        {
            // A target tagged AI with no enemy component still destroys the bullet but takes no
            // damage.
            YzEnemyController enemy = other.GetComponent<YzEnemyController>();
            if (enemy != null)
            {
                // 对敌人造成伤害
                enemy.TakeDamage(damage);
                
                // 播放敌机被击中音效
                if (YzAudioManager.Instance != null)
                {
                    YzAudioManager.Instance.PlayEnemyHitSound();
                }
            }
            
            // 销毁子弹
            DestroyBullet();
        }
        // 检查是否击中敌机子弹（抵消）
        else if (other.CompareTag("qiang")) // qiang是敌机子弹的标签
        {
            // 销毁自己的Player子弹
            DestroyBullet();
            
            // 销毁碰撞到的敌机子弹
            YzBulletController otherBullet = other.GetComponent<YzBulletController>();
            if (otherBullet != null)
            {
                otherBullet.DestroyBullet();
            }
        }
    }
    
    /// <summary>
    /// 处理敌机子弹的碰撞
    /// </summary>
    private void HandleEnemyBulletCollision(Collider2D other)
    {
        // 检查是否击中Player
        if (other.CompareTag("Player"))
        {
            // 这里只负责销毁子弹
            DestroyBullet();
        }
        // 检查是否击中Player子弹
        else if (other.CompareTag("jinbi")) // Player子弹
        {
            DestroyBullet();
        }
    }
    
    /// <summary>
    /// 销毁子弹
    /// </summary>
    public void DestroyBullet()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 简单直接销毁
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 获取子弹伤害
    /// </summary>
    public int GetDamage()
    {
        return damage;
    }
    
    /// <summary>
    /// 获取是否为玩家子弹
    /// </summary>
    public bool IsPlayerBullet()
    {
        return isPlayerBullet;
    }
    
    /// <summary>
    /// 设置子弹速度
    /// </summary>
    public void SetVelocity(Vector3 newVelocity)
    {
        velocity = newVelocity;
    }
}
