/*
 * Runs one enemy: Initialize copies a row of the static type table into health, score, speed and
 * firing settings, and for shooting types starts a coroutine that fires one downward bullet every
 * fireRate seconds. On each Update, while YzGameManager reports the game running, it moves along
 * moveDirection through the Rigidbody2D or the transform, and removes itself without score once it
 * falls 10% below the camera view. Player bullets call TakeDamage, and reaching zero health
 * destroys the enemy with score and a destroy sound through the game and audio managers. Touching
 * the player destroys it with neither.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 敌机控制器 - 控制敌机的移动、射击和碰撞
/// </summary>
public class YzEnemyController : MonoBehaviour
{
    [Header("敌人基础设置")]
    [SerializeField] private float moveSpeed = 2f;           // 移动速度
    [SerializeField] private int maxHealth = 1;              // 最大生命值
    [SerializeField] private int scoreValue = 10;            // 击败后增加的分数
    /// <summary>
    /// Like the other base settings, this Inspector value is overwritten by Initialize from
    /// EnemyTypes.
    /// </summary>
    [SerializeField] private bool canShoot = false;          // 是否可以射击
    [SerializeField] private float fireRate = 2f;            // 射击频率（秒/发）
    
    /// <summary>
    /// 敌人类型数据结构
    /// </summary>
    [System.Serializable]
    public struct EnemyTypeData
    {
        public int health;
        public int score;
        public float speed;
        public bool canShoot;
        public float fireRate;
    }
    
    [Header("射击设置")]
    [SerializeField] private Transform firePoint;            // 射击点
    [SerializeField] private GameObject bulletPrefab;        // 子弹预制体
    [SerializeField] private float bulletSpeed = 5f;         // 子弹速度
    
    // 敌机类型表
    private static readonly EnemyTypeData[] EnemyTypes = new EnemyTypeData[]
    {
        new EnemyTypeData { health = 1, score = 10, speed = 2f, canShoot = false, fireRate = 0f },
        new EnemyTypeData { health = 1, score = 15, speed = 3f, canShoot = false, fireRate = 0f },
        new EnemyTypeData { health = 3, score = 30, speed = 1f, canShoot = false, fireRate = 0f },
        new EnemyTypeData { health = 2, score = 25, speed = 1.5f, canShoot = true, fireRate = 3f },
        new EnemyTypeData { health = 2, score = 35, speed = 1.5f, canShoot = true, fireRate = 1.5f },
        new EnemyTypeData { health = 5, score = 50, speed = 1f, canShoot = true, fireRate = 2f }
    };
    
    private int currentHealth;                               // 当前生命值
    private int enemyType;                                  // 敌机类型
    /// <summary>
    /// A Time.time threshold; it starts at 0, so the first TryShoot call fires at once.
    /// </summary>
    private float nextFireTime;                              // 下次射击时间
    
    // 移动方向
    private Vector3 moveDirection = Vector3.down;            // 默认向下移动
    
    // 组件引用
    private Rigidbody2D rb;
    private Collider2D enemyCollider;
    
    // 射击协程引用
    private Coroutine shootingCoroutine;
    
    void Awake()
    {
        // 获取组件引用
        rb = GetComponent<Rigidbody2D>();
        enemyCollider = GetComponent<Collider2D>();
        
        // 设置标签
        gameObject.tag = "AI";
    }
    
    void Start()
    {
        // 如果没有设置发射点，使用当前位置
        if (firePoint == null)
        {
            firePoint = transform;
        }
    }
    
    void Update()
    {
        // 检查游戏是否在运行
        if (YzGameManager.Instance == null)
        {
            return;
        }
        
        // 检查游戏状态，如果游戏不是运行状态则停止所有行为
        if (!YzGameManager.Instance.IsGameRunning)
        {
            return;
        }

        
        // 移动敌机
        MoveEnemy();
        
        // 检查屏幕边界
        CheckBounds();
        
        // 射击逻辑
        if (canShoot && shootingCoroutine == null)
        {
            // Shooting enemies fire from ShootingCoroutine while it runs, and from TryShoot here
            // once it has ended.
            TryShoot();
        }
    }
    
    /// <summary>
    /// 初始化敌机
    /// </summary>
    /// <param name="type">敌机类型索引</param>
    public void Initialize(int type)
    {
        // 验证类型索引有效性
        if (type < 0 || type >= EnemyTypes.Length)
        {
            Debug.LogWarning($"无效的敌人类型: {type}，使用默认类型0");
            // Out-of-range types such as -1 or 6 fall back to row 0.
            type = 0;
        }
        
        enemyType = type;
        
        // 获取对应类型的数据
        EnemyTypeData typeData = EnemyTypes[type];
        
        // 设置属性（使用表中的数据）
        maxHealth = typeData.health;
        currentHealth = maxHealth;
        scoreValue = typeData.score;
        moveSpeed = typeData.speed;
        canShoot = typeData.canShoot;
        fireRate = typeData.fireRate;
        
        // 初始化射击相关
        if (canShoot)
        {
            // Keeping the handle keeps Update's TryShoot path idle and lets DestroyEnemy stop the
            // loop.
            shootingCoroutine = StartCoroutine(ShootingCoroutine());
        }
    }
    
    /// <summary>
    /// 移动敌机
    /// </summary>
    private void MoveEnemy()
    {
        // 确保移动方向不为零向量
        if (moveDirection == Vector3.zero)
        {
            // SetMoveDirection(Vector3.zero) normalizes to zero, and this puts the enemy back on
            // its default downward course.
            moveDirection = Vector3.down;
        }
        
        // 通过速度控制移动
        if (rb != null)
        {
            // Velocity is in units per second; the fallback multiplies by deltaTime to match it.
            rb.linearVelocity = moveDirection * moveSpeed;
        }
        else
        {
            // 如果没有Rigidbody2D，直接移动物体
            transform.Translate(moveDirection * moveSpeed * Time.deltaTime);
        }
    }
    
    /// <summary>
    /// 检查是否在屏幕边界
    /// </summary>
    private void CheckBounds()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;
        
        // Only the lower edge is checked, so enemies may leave through the sides or top and stay
        // alive.
        Vector3 cameraPosition = mainCamera.WorldToViewportPoint(transform.position);
        
        // 检查是否超出屏幕下边界，敌机销毁（不加分）
        if (cameraPosition.y < -0.1f)
        {
            DestroyEnemy(false);
        }
    }
    
    /// <summary>
    /// 尝试射击
    /// </summary>
    private void TryShoot()
    {
        if (Time.time >= nextFireTime)
        {
            if (bulletPrefab != null)
            {
                Shoot();
                // The cooldown starts only after a shot; with no prefab, nextFireTime stays put
                // and every frame tries again.
                nextFireTime = Time.time + fireRate;
            }
        }
    }
    
    /// <summary>
    /// 射击协程
    /// </summary>
    private IEnumerator ShootingCoroutine()
    {
        // The first shot therefore comes one frame plus fireRate seconds after Initialize.
        yield return null;
        // The loop ends when health is gone, the manager is missing or the game stops; clearing
        // the handle afterwards lets Update take over firing.
        while (currentHealth > 0 && YzGameManager.Instance != null && YzGameManager.Instance.IsGameRunning)
        {
            // Example: type 5, with fireRate 2, fires at about 2, 4 and 6 s.
            yield return new WaitForSeconds(fireRate);
            
            if (currentHealth > 0 && bulletPrefab != null)
            {
                Shoot();
            }
        }
        
        shootingCoroutine = null;
    }
    
    /// <summary>
    /// 发射子弹
    /// </summary>
    private void Shoot()
    {
        if (bulletPrefab == null) return;
        
        // 直接使用标准子弹预制体实例化
        GameObject bulletObject = Instantiate(bulletPrefab, firePoint.position, Quaternion.identity);
        
        // 初始化子弹
        YzBulletController bulletController = bulletObject.GetComponent<YzBulletController>();
        if (bulletController != null)
        {
            // 发射子弹向下
            Vector3 bulletVelocity = Vector3.down * bulletSpeed;
            
            // 敌机子弹伤害固定为1
            int enemyBulletDamage = 1;
            // Passing false tags the bullet as an enemy bullet, so player bullets cancel against
            // it.
            bulletController.Initialize(bulletVelocity, enemyBulletDamage, false);
        }
    }
    
    /// <summary>
    /// 受到伤害
    /// </summary>
    /// <param name="damage">伤害值</param>
    public void TakeDamage(int damage)
    {
        // There is no lower bound: a 3-damage hit on 1 health leaves -2, which still ends in one
        // destroy.
        currentHealth -= damage;
        
        if (currentHealth <= 0)
        {
            DestroyEnemy(true);
        }
    }
    
    /// <summary>
    /// 销毁敌机
    /// </summary>
    /// <param name="giveScore">是否给分数</param>
    private void DestroyEnemy(bool giveScore)
    {
        if (giveScore)
        {
            // 增加分数
            if (YzGameManager.Instance != null)
            {
                YzGameManager.Instance.AddScore(scoreValue);
            }
            
            // 播放敌机被摧毁音效
            if (YzAudioManager.Instance != null)
            {
                YzAudioManager.Instance.PlayEnemyDestroySound();
            }
        }
        
        // 停止射击协程
        if (shootingCoroutine != null)
        {
            // Stopped before Destroy, so the loop cannot fire once more during the rest of this
            // frame.
            StopCoroutine(shootingCoroutine);
            shootingCoroutine = null;
        }
        
        // 销毁敌机
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 碰撞检测 - 处理敌机与Player的碰撞
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否碰撞Player
        if (other.CompareTag("Player"))
        {
            // 敌机被销毁（不加分）
            DestroyEnemy(false);
        }
    }

    /// <summary>
    /// 获取敌机类型
    /// </summary>
    public int GetEnemyType()
    {
        return enemyType;
    }
    
    /// <summary>
    /// 获取当前生命值
    /// </summary>
    public int GetCurrentHealth()
    {
        return currentHealth;
    }
    
    /// <summary>
    /// 获取最大生命值
    /// </summary>
    public int GetMaxHealth()
    {
        return maxHealth;
    }
    
    /// <summary>
    /// 获取分数值
    /// </summary>
    public int GetScoreValue()
    {
        return scoreValue;
    }
    
    /// <summary>
    /// 设置移动方向
    /// </summary>
    public void SetMoveDirection(Vector3 direction)
    {
        // Example: (3, 4, 0) becomes (0.6, 0.8, 0).
        moveDirection = direction.normalized;
    }
    
    /// <summary>
    /// 设置移动速度
    /// </summary>
    public void SetMoveSpeed(float speed)
    {
        moveSpeed = speed;
    }
    
    /// <summary>
    /// 游戏对象销毁时进行清理
    /// </summary>
    private void OnDestroy()
    {
        // 停止射击协程
        if (shootingCoroutine != null)
        {
            // Covers destruction that does not go through DestroyEnemy, such as a scene unload.
            StopCoroutine(shootingCoroutine);
            shootingCoroutine = null;
        }
    }
}
