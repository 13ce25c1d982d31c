/*
 * Drives a falling pickup that grants one of four upgrades to a YzPlayerController on contact.
 * Initialize picks the type. While YzGameManager reports the game running, Update moves the pickup
 * along moveDirection and removes it once it drops below the camera view. A timed Destroy also
 * removes it after lifeTime seconds. On a trigger with a Player-tagged collider, ApplyEffect calls
 * the matching Activate method once and destroys the pickup. A static table indexed by enum value
 * holds each type's name and description.
 */
using UnityEngine;

public class YzPowerUpController : MonoBehaviour
{
    [System.Serializable]
    public struct PowerUpData
    {
        public string name;
        public string description;
    }
    
    /// <summary>
    /// The values double as indexes into PowerUpDatas, so the enum order and the table order must
    /// match.
    /// </summary>
    public enum PowerUpType
    {
        DoubleBullet = 0,
        TripleBullet = 1,
        DamageBoost = 2,
        FireRateBoost = 3
    }
    
    [Header("道具设置")]
    [SerializeField] private float moveSpeed = 3f;
    [SerializeField] private float lifeTime = 10f;
    
    // 预设数据
    private static readonly PowerUpData[] PowerUpDatas = new PowerUpData[]
    {
        new PowerUpData { name = "双倍子弹", description = "一次发射两发平行子弹" },
        new PowerUpData { name = "三倍子弹", description = "一次发射三发子弹（中间+两侧15度）" },
        new PowerUpData { name = "攻击力增加", description = "提升子弹伤害" },
        new PowerUpData { name = "射速增加", description = "提升射击速度" }
    };
    
    private PowerUpType powerUpType;
    private Vector3 moveDirection = Vector3.down;
    private bool isActivated = false;
    
    private Rigidbody2D rb;
    private Collider2D powerUpCollider;
    
    private void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        powerUpCollider = GetComponent<Collider2D>();
        
        // 设置标签
        gameObject.tag = "jiasu";
    }
    
    private void Start()
    {
        // Removes the pickup lifeTime seconds after Start, whether or not it was collected or left
        // the screen first.
        Destroy(gameObject, lifeTime);
    }
    
    private void Update()
    {
        if (YzGameManager.Instance == null)
        {
            return;
        }
        
        // 确保只在游戏运行时处理移动和边界检查
        if (!YzGameManager.Instance.IsGameRunning) 
        {
            return;
        }
        
        MovePowerUp();
        CheckBounds();
    }
    
    /// <summary>
    /// 初始化道具类型
    /// </summary>
    /// <param name="type">道具类型（整数）</param>
    public void Initialize(int type)
    {
        // 确保类型在有效范围内
        if (type < 0 || type >= System.Enum.GetValues(typeof(PowerUpType)).Length)
        {
            type = 0; // 默认设为第一种类型
        }
        
        // 设置道具类型
        powerUpType = (PowerUpType)type;
        
        // 获取道具数据
        PowerUpData data = PowerUpDatas[type];
    }
    
    private void MovePowerUp()
    {
        // 使用多种时间增量，确保在Time.timeScale=0时也能正常移动
        float deltaTime = Time.unscaledDeltaTime;
        // Unscaled delta keeps the pickup moving while timeScale is 0. A frame time under 0.001 s
        // or over 0.05 s falls back to the fixed step, and if that is also out of range, to 0.016
        // s. For example, a 0.2 s hitch with a fixed step of 0.02 and moveSpeed 3 moves the pickup
        // 0.06 units instead of 0.6.
        if (deltaTime <= 0.001f || deltaTime > 0.05f)
        {
            deltaTime = Time.fixedDeltaTime;
        }
        
        // 确保有合理的时间增量
        if (deltaTime <= 0.001f || deltaTime > 0.05f)
        {
            deltaTime = 0.016f; // 约60FPS
        }
        
        Vector3 movement = moveDirection * moveSpeed * deltaTime;
        Vector3 newPosition = transform.position + movement;
        
        // 确保坐标在合理范围内
        if (Mathf.Abs(newPosition.x) > 100f || Mathf.Abs(newPosition.y) > 100f)
        {
            // 如果坐标异常，重置到屏幕上方
            newPosition = new Vector3(Random.Range(-2f, 2f), 6f, 0f);
        }
        
        transform.position = newPosition;
        
        // 同步更新刚体位置，确保物理系统同步
        if (rb != null)
        {
            rb.position = new Vector2(newPosition.x, newPosition.y);
            // The transform and the body position are written together and the velocity is zeroed,
            // so the physics body does not drift away from the transform-driven motion.
            rb.linearVelocity = Vector2.zero; // 停止物理运动，使用Transform移动
        }
    }
    
    private void CheckBounds()
    {
        Camera mainCamera = Camera.main;
        if (mainCamera == null) return;
        
        Vector3 viewportPos = mainCamera.WorldToViewportPoint(transform.position);
        // A viewport y below -0.1 means the pickup is more than a tenth of the screen height past
        // the bottom edge.
        if (viewportPos.y < -0.1f)
        {
            DestroyPowerUp();
        }
    }
    
    /// <summary>
    /// 应用道具效果到玩家
    /// </summary>
    /// <param name="player">玩家控制器</param>
    public void ApplyEffect(YzPlayerController player)
    {
        // isActivated makes the effect one-shot even if a second trigger arrives before Destroy
        // takes effect at the end of the frame.
        if (player == null || isActivated) return;
        
        isActivated = true;
        PowerUpData data = PowerUpDatas[(int)powerUpType];
        
        switch (powerUpType)
        {
            case PowerUpType.DoubleBullet:
                player.ActivateDoubleBullet();
                break;
            case PowerUpType.TripleBullet:
                player.ActivateTripleBullet();
                break;
            case PowerUpType.DamageBoost:
                player.ActivateDamageBoost();
                break;
            case PowerUpType.FireRateBoost:
                player.ActivateFireRateBoost();
                break;
        }
        
        DestroyPowerUp();
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.CompareTag("Player"))
        {
            YzPlayerController player = other.GetComponent<YzPlayerController>();
            if (player != null)
            {
                ApplyEffect(player);
            }
        }
    }
    
    private void DestroyPowerUp()
    {
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 获取当前道具类型
    /// </summary>
    /// <returns>当前道具类型</returns>
    public PowerUpType GetPowerUpType()
    {
        return powerUpType;
    }
    
    /// <summary>
    /// 获取道具数据
    /// </summary>
    /// <returns>道具数据</returns>
    public PowerUpData GetPowerUpData()
    {
        return PowerUpDatas[(int)powerUpType];
    }
    
    /// <summary>
    /// 设置移动方向（用于改变道具飞行方向）
    /// </summary>
    /// <param name="direction">新的移动方向</param>
    public void SetMoveDirection(Vector3 direction)
    {
        // Normalizing keeps the speed equal to moveSpeed in any direction. A zero vector stays
        // zero, which stops the pickup.
        moveDirection = direction.normalized;
    }
    
    /// <summary>
    /// 设置移动速度
    /// </summary>
    /// <param name="speed">新的移动速度</param>
    public void SetMoveSpeed(float speed)
    {
        moveSpeed = speed;
    }
    
    /// <summary>
    /// 获取道具名称（静态方法）
    /// </summary>
    /// <param name="type">道具类型</param>
    /// <returns>道具名称</returns>
    public static string GetPowerUpName(PowerUpType type)
    {
        // An enum can hold any int, so this bounds check guards the table lookup and returns the
        // fallback text instead.
        if ((int)type >= 0 && (int)type < PowerUpDatas.Length)
        {
            return PowerUpDatas[(int)type].name;
        }
        return "未知道具";
    }
    
    /// <summary>
    /// 获取道具描述（静态方法）
    /// </summary>
    /// <param name="type">道具类型</param>
    /// <returns>道具描述</returns>
    public static string GetPowerUpDescription(PowerUpType type)
    {
        if ((int)type >= 0 && (int)type < PowerUpDatas.Length)
        {
            return PowerUpDatas[(int)type].description;
        }
        return "未知道具";
    }
}
