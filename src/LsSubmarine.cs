/*
 * Drives one enemy submarine. It moves sideways at a constant Rigidbody2D velocity and fires
 * missiles upward at random intervals while the game manager reports play. When a Pin-tagged
 * object enters its trigger, it adds its score, blinks and is destroyed. Awake fixes up
 * components, the spawner's SetMoveDirection and SetSubmarineType calls set heading, speed and
 * score, and then Start applies the movement again and starts firing. Update destroys the
 * submarine past a margin beyond the camera edge it is heading toward.
 */
using System.Collections;
using UnityEngine;

public class LsSubmarine : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 3f;
    public bool moveRight = true;
    /// <summary>
    /// The wait before each shot is drawn from Random.Range(min, max); the first shot also waits an
    /// extra 1 to 3 s beforehand.
    /// </summary>
    public float minFireInterval = 2f;
    public float maxFireInterval = 5f;
    
    [Header("射击设置")]
    public GameObject missilePrefab;
    public Transform firePoint;
    
    [Header("游戏设置")]
    public int scoreValue = 100;
    
    // 潜艇类型
    public enum SubmarineType
    {
        Type1,
        Type2,
        Type3
    }
    
    // 当前潜艇类型
    public SubmarineType submarineType;
    
    // 组件引用
    private Rigidbody2D rb;
    private SpriteRenderer spriteRenderer;
    
    // 射击计时器
    private float nextFireTime;
    
    // 是否已被击中
    private bool isDamaged;
    
    // 是否可以发射导弹
    private bool canFire = true;
    
    // 对象池索引
    [HideInInspector]
    public int poolIndex = -1;
    
    // 初始化
    void Awake()
    {
        // 获取组件
        rb = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 如果没有Rigidbody2D组件，自动添加
        if (rb == null)
        {
            // An added body gets gravityScale 0, so the velocity set later stays purely
            // horizontal.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f; // 潜艇不受重力影响
        }
        
        // 如果没有SpriteRenderer组件，尝试获取
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.GetComponent<SpriteRenderer>();
        }
        
        // 确保SpriteRenderer设置正确
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = 5; // 确保在背景和水面之上
            spriteRenderer.color = Color.white; // 设置为白色，确保不透明
        }
    }
    
    // 开始移动和射击
    void Start()
    {
        // 设置初始移动方向
        SetupMovement();
        
        // 确保潜艇可见
        EnsureVisibility();
        
        // 开始射击协程
        StartCoroutine(FireMissileRoutine());
    }
    
    // 确保潜艇可见
    void EnsureVisibility()
    {
        // 重新获取SpriteRenderer组件（如果为空）
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            }
        }
        
        // 确保SpriteRenderer设置正确
        spriteRenderer.sortingOrder = 5; // 确保在背景和水面之上
        spriteRenderer.color = Color.white; // 设置为白色，确保不透明
        
        // 如果没有精灵，使用内置精灵代替
        if (spriteRenderer.sprite == null)
        {
            // 尝试使用内置的默认精灵
            spriteRenderer.sprite = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            // The red tint replaces the white set just above, so only the fallback sprite is
            // coloured.
            if (spriteRenderer.sprite != null)
            {
                spriteRenderer.color = Color.red; // 设置为红色，便于识别
            }
        }
        
        // 确保对象是激活的
        if (!gameObject.activeInHierarchy)
        {
            gameObject.SetActive(true);
        }
    }
    
    // 设置移动方向
    public void SetMoveDirection(bool moveToRight)
    {
        // Velocity and sprite flip both follow this flag, and CheckScreenBounds uses it to pick
        // which edge ends the submarine.
        moveRight = moveToRight;
        SetupMovement();
    }
    
    // 设置潜艇类型
    public void SetSubmarineType(SubmarineType type)
    {
        // Type1 to Type3 trade speed for score: 3, 2.5 and 2 units/s for 100, 200 and 300 points.
        // A value outside the enum matches no case and keeps the current speed and score.
        submarineType = type;
        
        // 根据类型设置参数
        switch (type)
        {
            case SubmarineType.Type1:
                moveSpeed = 3f;
                scoreValue = 100;
                break;
            case SubmarineType.Type2:
                moveSpeed = 2.5f;
                scoreValue = 200;
                break;
            case SubmarineType.Type3:
                moveSpeed = 2f;
                scoreValue = 300;
                break;
        }
        
        // 重新设置移动
        if (rb != null)
        {
            // Reapplies velocity with the new speed but leaves flipX alone; Start later calls
            // SetupMovement, which sets both again.
            rb.linearVelocity = moveRight ? Vector2.right * moveSpeed : Vector2.left * moveSpeed;
        }
    }
    
    // 设置潜艇移动
    void SetupMovement()
    {
        // 设置X轴移动
        if (rb != null)
        {
            rb.linearVelocity = moveRight ? Vector2.right * moveSpeed : Vector2.left * moveSpeed;
        }
        
        // 翻转精灵以面向移动方向
        if (spriteRenderer != null)
        {
            spriteRenderer.flipX = !moveRight;
        }
    }
    
    // 每帧检查是否超出屏幕
    void Update()
    {
        // 检查是否超出屏幕外，超出则销毁
        CheckScreenBounds();
    }
    
    // 检查是否超出屏幕
    void CheckScreenBounds()
    {
        // 简单的屏幕边界检查
        if (Camera.main == null)
        {
            return;
        }
        
        // 获取相机视图大小
        float cameraHeight = 2f * Camera.main.orthographicSize;
        float cameraWidth = cameraHeight * Camera.main.aspect;
        
        // 计算屏幕边界
        Vector3 cameraPos = Camera.main.transform.position;
        // Example: orthographicSize 5 and a 16:9 view give a height of 10 and a width of about
        // 17.78, so with the camera at x=0 the bounds are about -10.89 and 10.89.
        float leftBound = cameraPos.x - cameraWidth / 2f - 2f; // 左侧多留2个单位
        float rightBound = cameraPos.x + cameraWidth / 2f + 2f; // 右侧多留2个单位
        
        // 如果向右移动且超出右边界
        if (moveRight && transform.position.x > rightBound)
        {
            // Only the edge ahead is tested, so a submarine starting past the opposite bound is
            // not removed. The spawner places submarines 1 unit outside the view, inside this 2
            // unit margin.
            Destroy(gameObject);
        }
        // 如果向左移动且超出左边界
        else if (!moveRight && transform.position.x < leftBound)
        {
            Destroy(gameObject);
        }
    }
    
    // 射击导弹协程
    IEnumerator FireMissileRoutine()
    {
        // 随机延迟后开始射击
        yield return new WaitForSeconds(UnityEngine.Random.Range(1f, 3f));
        
        // canFire and activeInHierarchy are checked before each wait; the coroutine also stops
        // when the object is destroyed.
        while (canFire && gameObject.activeInHierarchy) // 添加激活状态检查
        {
            // 随机等待时间
            float waitTime = UnityEngine.Random.Range(minFireInterval, maxFireInterval);
            yield return new WaitForSeconds(waitTime);
            
            // 射击导弹
            FireMissile();
        }
    }
    
    // 射击导弹
    void FireMissile()
    {
        // 检查游戏是否处于进行状态
        if (LsGameManager.Instance == null || !LsGameManager.Instance.IsGamePlaying())
        {
            // Shots are dropped, not queued, while no LsGameManager instance exists or it reports
            // that the game is not playing.
            return;
        }
        
        // 确保有导弹预制体
        if (missilePrefab == null)
        {
            return;
        }
        
        // 直接使用潜艇自身的位置作为发射点
        Vector3 spawnPosition = transform.position + Vector3.up * 0.5f; // 向上偏移0.5个单位
        
        // 如果有firePoint且已正确设置，则使用它
        if (firePoint != null)
        {
            spawnPosition = firePoint.position;
        }
        
        // 生成导弹
        GameObject missile = Instantiate(missilePrefab, spawnPosition, Quaternion.identity);
        // A missile prefab without an LsMissile component is still spawned, but it is not
        // initialized.
        LsMissile missileComponent = missile.GetComponent<LsMissile>();
        
        if (missileComponent != null)
        {
            // 导弹向上发射
            missileComponent.Initialize(Vector2.up);
        }
    }
    
    // 受到攻击
    public void TakeDamage()
    {
        // Only the first hit counts: score is added once and one explosion runs. OnTriggerEnter2D
        // still destroys every Pin object that enters, even after this early return.
        if (isDamaged)
        {
            return;
        }
        
        isDamaged = true;
        
        // 禁止射击
        canFire = false;
        
        // 增加玩家分数
        if (LsGameManager.Instance != null)
        {
            LsGameManager.Instance.AddScore(scoreValue);
        }
        
        // 播放爆炸效果
        StartCoroutine(ExplosionEffect());
    }
    
    // 爆炸效果
    IEnumerator ExplosionEffect()
    {
        // 播放爆炸声音
        if (LsAudioManager.Instance != null)
        {
            LsAudioManager.Instance.PlayExplosionSound();
        }
        
        // 改变颜色表示被击中
        if (spriteRenderer != null)
        {
            // 闪烁效果
            for (int i = 0; i < 3; i++)
            {
                // Three red and white flashes of 0.1 s each take 0.6 s of scaled time before
                // Destroy, and the Rigidbody2D keeps moving meanwhile.
                spriteRenderer.color = Color.red;
                yield return new WaitForSeconds(0.1f);
                spriteRenderer.color = Color.white;
                yield return new WaitForSeconds(0.1f);
            }
        }
        
        // 销毁潜艇
        Destroy(gameObject);
    }
    
    // 碰撞检测
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否被玩家的深水炸弹击中
        if (other.CompareTag("Pin"))
        {
            // 受到攻击
            TakeDamage();
            
            // 销毁深水炸弹
            Destroy(other.gameObject);
        }
    }
}
