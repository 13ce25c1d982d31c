/*
 * Moves the player ship left and right and fires automatically while YzGameManager.Instance
 * reports a running game. Each Update reads on-screen input set through SetMobileInput, or else
 * the arrow keys or the Horizontal axis, and moves the transform within fixed x bounds. Each shot
 * asks the manager for a bullet instance and gives it velocity, damage and colour. Picking up
 * power-ups starts timed coroutines that set boost flags, from which UpdateDamage, UpdateFireRate
 * and UpdateBulletType work out the current stats. Touching an object tagged AI or qiang calls
 * GameOver on the manager.
 */
using UnityEngine;

public class YzPlayerController : MonoBehaviour
{
    [Header("移动设置")]
    [SerializeField] private float moveSpeed = 5f;
    /// <summary>
    /// MovePlayer clamps x to the range between these two values after every step.
    /// </summary>
    [SerializeField] private float leftBoundary = -8f; // 左边界
    [SerializeField] private float rightBoundary = 8f; // 右边界
    
    /// <summary>
    /// Seconds between volleys, not shots per second: 0.5 gives two volleys a second, and the
    /// fire-rate boost halves it.
    /// </summary>
    [SerializeField] private float fireRate = 0.5f;
    [SerializeField] private float bulletSpeed = 10f;
    /// <summary>
    /// The damage boost doubles this value.
    /// </summary>
    [SerializeField] private int baseDamage = 1;
    [Header("射击设置")]
    [SerializeField] private Transform firePoint;
    /// <summary>
    /// Shooting happens only through this flag, so turning it off stops all firing.
    /// </summary>
    [SerializeField] private bool autoShoot = true; // 自动射击
    
    /// <summary>
    /// Each power-up lasts this many scaled seconds; picking up the same one again restarts the
    /// full duration.
    /// </summary>
    [Header("技能设置")]
    [SerializeField] private float powerUpDuration = 10f;
    
    // 射击状态
    private float nextFireTime;
    /// <summary>
    /// True selects the blue bullet prefab from the manager; set by SetBulletType.
    /// </summary>
    private bool isBluePlayer = true;
    /// <summary>
    /// Derived from the base values and boost flags; never set directly outside the Reset and
    /// Update helpers.
    /// </summary>
    private int currentDamage;
    private float currentFireRate;
    private BulletType currentBulletType;
    
    // 技能状态
    private Coroutine damageBoostCoroutine;
    /// <summary>
    /// Each handle is non-null while its effect is active and is used to restart or cancel that
    /// effect.
    /// </summary>
    private Coroutine fireRateBoostCoroutine;
    private Coroutine doubleBulletCoroutine;
    private Coroutine tripleBulletCoroutine;
    
    // 组件
    private Rigidbody2D rb;
    private Collider2D playerCollider;
    
    // 子弹类型枚举
    public enum BulletType
    {
        /// <summary>
        /// Fire dispatches on this value; UpdateBulletType sets it with Triple taking priority over
        /// Double.
        /// </summary>
        Single = 0,
        Double = 1,
        Triple = 2
    }
    
    // 技能状态标志
    private bool hasDamageBoost = false;
    /// <summary>
    /// Source of truth for the boosts; the current stats are recomputed from these flags.
    /// </summary>
    private bool hasFireRateBoost = false;
    private bool hasDoubleBullet = false;
    private bool hasTripleBullet = false;
    
    // 移动端输入
    private float mobileInput = 0f;
    /// <summary>
    /// When true, keyboard input is ignored entirely until SetMobileInput receives a value near 0.
    /// </summary>
    private bool hasMobileInput = false;
    
    void Awake()
    {
        // ResetStats runs here so damage, fire rate and bullet type are valid before the first
        // shot.
        rb = GetComponent<Rigidbody2D>();
        playerCollider = GetComponent<Collider2D>();
        
        // 初始化属性
        ResetStats();
    }
    
    void Start()
    {
        // 设置默认发射点
        if (firePoint == null)
        {
            // Without a fire point, bullets spawn at the ship's own position.
            firePoint = transform;
        }
    }
    
    void Update()
    {
        // 检查游戏是否正在运行
        if (YzGameManager.Instance == null)
        {
            // Movement and shooting wait for a manager and a running round, so the ship is frozen
            // on menus and after GameOver.
            return;
        }
        
        if (!YzGameManager.Instance.IsGameRunning)
        {
            return;
        }
        
        // 处理移动
        HandleMovement();
        
        // 处理射击
        HandleShooting();
    }
    
    /// <summary>
    /// 处理玩家移动
    /// </summary>
    private void HandleMovement()
    {
        // The left arrow wins when both arrows are held; the axis is read only when neither is
        // held.
        float horizontal = 0f;
        
        // 移动端输入
        if (hasMobileInput)
        {
            horizontal = mobileInput;
        }
        // 电脑端输入
        else
        {
            // 检查方向键
            if (Input.GetKey(KeyCode.LeftArrow))
            {
                horizontal = -1f;
            }
            else if (Input.GetKey(KeyCode.RightArrow))
            {
                horizontal = 1f;
            }
            else
            {
                // 备用：检查Horizontal轴
                horizontal = Input.GetAxis("Horizontal");
            }
        }
        
        // 移动逻辑
        if (Mathf.Abs(horizontal) > 0.01f)
        {
            // Inputs with a magnitude of 0.01 or less are ignored. A step is speed × input ×
            // deltaTime, e.g. 5 × 1 × 0.0167 ≈ 0.083 units per frame at 60 fps, and x is then
            // clamped. The transform is moved directly, not through physics.
            MovePlayer(horizontal);
        }
    }
    
    /// <summary>
    /// 移动玩家
    /// </summary>
    private void MovePlayer(float horizontal)
    {
        // 直接设置位置而不是施加力
        Vector3 newPosition = transform.position + Vector3.right * horizontal * moveSpeed * Time.deltaTime;
        
        // 限制在边界范围内
        newPosition.x = Mathf.Clamp(newPosition.x, leftBoundary, rightBoundary);
        
        // 应用新位置
        transform.position = newPosition;
    }
    
    /// <summary>
    /// 设置移动输入（供UI按钮调用）
    /// </summary>
    public void SetMobileInput(float direction)
    {
        // Values are clamped, e.g. 2 becomes 1; passing 0 hands control back to the keyboard.
        mobileInput = Mathf.Clamp(direction, -1f, 1f);
        hasMobileInput = Mathf.Abs(mobileInput) > 0.01f;
    }
    
    /// <summary>
    /// 处理射击
    /// </summary>
    private void HandleShooting()
    {
        // 自动射击
        if (autoShoot && Time.time >= nextFireTime)
        {
            // nextFireTime starts at 0, so the first running frame fires. The next volley is then
            // due at Time.time plus the current rate, e.g. a shot at 3.0 s with rate 0.5 schedules
            // 3.5 s. At most one volley is fired per frame.
            Fire();
            nextFireTime = Time.time + currentFireRate;
        }
    }
    
    /// <summary>
    /// 开火
    /// </summary>
    private void Fire()
    {
        // 根据子弹类型发射
        switch (currentBulletType)
        {
            // Unknown enum values fall through and fire nothing, but the sound below still plays.
            case BulletType.Single:
                FireSingleBullet();
                break;
            case BulletType.Double:
                FireDoubleBullet();
                break;
            case BulletType.Triple:
                FireTripleBullet();
                break;
        }
        
        // 播放射击音效
        if (YzAudioManager.Instance != null)
        {
            // One sound per volley, not per bullet.
            YzAudioManager.Instance.PlayShootSound();
        }
    }
    
    /// <summary>
    /// 发射单颗子弹
    /// </summary>
    private void FireSingleBullet()
    {
        Vector3 spawnPosition = firePoint.position;
        CreateBullet(spawnPosition, Vector3.up);
    }
    
    /// <summary>
    /// 发射双颗子弹
    /// </summary>
    private void FireDoubleBullet()
    {
        // 左子弹
        Vector3 leftOffset = Vector3.left * 0.3f;
        // Two parallel bullets, 0.3 units left and right of the fire point.
        Vector3 leftSpawnPosition = firePoint.position + leftOffset;
        CreateBullet(leftSpawnPosition, Vector3.up);
        
        // 右子弹
        Vector3 rightOffset = Vector3.right * 0.3f;
        Vector3 rightSpawnPosition = firePoint.position + rightOffset;
        CreateBullet(rightSpawnPosition, Vector3.up);
    }
    
    /// <summary>
    /// 发射三颗子弹
    /// </summary>
    private void FireTripleBullet()
    {
        // 中间子弹
        Vector3 centerSpawnPosition = firePoint.position;
        // All three start at the fire point. A positive angle about z turns up toward -x, so +15°
        // gives about (-0.259, 0.966), a left spread.
        CreateBullet(centerSpawnPosition, Vector3.up);
        
        // 左子弹（15度偏转）
        Vector3 leftDirection = Quaternion.AngleAxis(15f, Vector3.forward) * Vector3.up;
        Vector3 leftSpawnPosition = firePoint.position;
        CreateBullet(leftSpawnPosition, leftDirection);
        
        // 右子弹（-15度偏转）
        Vector3 rightDirection = Quaternion.AngleAxis(-15f, Vector3.forward) * Vector3.up;
        Vector3 rightSpawnPosition = firePoint.position;
        CreateBullet(rightSpawnPosition, rightDirection);
    }
    
    /// <summary>
    /// 创建子弹
    /// </summary>
    private void CreateBullet(Vector3 position, Vector3 direction)
    {
        if (YzGameManager.Instance == null)
        {
            Debug.LogError("游戏管理器不存在，无法创建子弹！");
            return;
        }
        
        // 计算子弹方向
        Quaternion bulletRotation = Quaternion.identity;
        // Straight-up shots keep the identity rotation. Others point their local up along the
        // flight path: atan2 in degrees minus 90, e.g. (-0.259, 0.966) gives 105° − 90° = 15°.
        if (direction != Vector3.up)
        {
            bulletRotation = Quaternion.AngleAxis(Mathf.Atan2(direction.y, direction.x) * Mathf.Rad2Deg - 90f, Vector3.forward);
        }
        
        // 获取子弹实例
        if (YzGameManager.Instance == null)
        {
            Debug.LogError("游戏管理器不存在，无法获取子弹！");
            return;
        }
        
        // Colour follows isBluePlayer; the manager returns a new instance or null.
        GameObject bulletObj = YzGameManager.Instance.GetBulletFromPool(isBluePlayer, position, bulletRotation);
        
        if (bulletObj == null)
        {
            Debug.LogWarning($"无法从对象池获取子弹！颜色: {(isBluePlayer ? "蓝色" : "红色")}, 位置: {position}");
            return;
        }
        
        // 初始化子弹
        YzBulletController bulletController = bulletObj.GetComponent<YzBulletController>();
        if (bulletController != null)
        {
            // Directions are unit vectors, so every bullet, angled or not, moves at bulletSpeed.
            bulletController.Initialize(direction * bulletSpeed, currentDamage, true, isBluePlayer);
        }
        else
        {
            Debug.LogError("子弹预制体缺少YzBulletController组件！");
        }
    }
    
    /// <summary>
    /// 设置子弹颜色
    /// </summary>
    public void SetBulletType(bool isLeftEye)
    {
        // Takes effect from the next shot; ResetPlayer leaves it unchanged.
        isBluePlayer = isLeftEye;
    }
    
    /// <summary>
    /// 设置自动射击
    /// </summary>
    public void SetAutoShoot(bool auto)
    {
        autoShoot = auto;
    }
    
    /// <summary>
    /// 重置玩家状态
    /// </summary>
    public void ResetPlayer()
    {
        // 停止技能
        StopAllPowerUps();
        
        // 重置属性
        ResetStats();
        
        // 重置位置
        transform.position = new Vector3(0, transform.position.y, transform.position.z);
    }
    
    /// <summary>
    /// 重置属性
    /// </summary>
    private void ResetStats()
    {
        // Runs from Awake and from ResetPlayer after StopAllPowerUps. A stopped coroutine never
        // reaches its cleanup lines, so the flags and derived stats are reset here directly.
        // ResetPlayer then sets x to 0 and keeps y and z.
        currentDamage = baseDamage;
        currentFireRate = fireRate;
        currentBulletType = BulletType.Single;
        
        // 重置技能状态
        hasDamageBoost = false;
        hasFireRateBoost = false;
        hasDoubleBullet = false;
        hasTripleBullet = false;
    }
    
    /// <summary>
    /// 更新伤害
    /// </summary>
    private void UpdateDamage()
    {
        if (hasDamageBoost)
        {
            // Boosted damage is twice the base, e.g. 1 becomes 2.
            currentDamage = baseDamage * 2;
        }
        else
        {
            currentDamage = baseDamage;
        }
    }
    
    /// <summary>
    /// 更新射速
    /// </summary>
    private void UpdateFireRate()
    {
        if (hasFireRateBoost)
        {
            // Halves the delay, e.g. 0.5 s becomes 0.25 s, with a floor of 0.01 s for very small
            // base values.
            currentFireRate = Mathf.Max(0.01f, fireRate * 0.5f);
        }
        else
        {
            currentFireRate = fireRate;
        }
    }
    
    /// <summary>
    /// 停止所有技能
    /// </summary>
    private void StopAllPowerUps()
    {
        // Only stops and nulls the handles; flags stay set, so callers that need a clean state
        // must also reset stats.
        if (damageBoostCoroutine != null)
        {
            StopCoroutine(damageBoostCoroutine);
            damageBoostCoroutine = null;
        }
        if (fireRateBoostCoroutine != null)
        {
            StopCoroutine(fireRateBoostCoroutine);
            fireRateBoostCoroutine = null;
        }
        if (doubleBulletCoroutine != null)
        {
            StopCoroutine(doubleBulletCoroutine);
            doubleBulletCoroutine = null;
        }
        if (tripleBulletCoroutine != null)
        {
            StopCoroutine(tripleBulletCoroutine);
            tripleBulletCoroutine = null;
        }
    }
    
    /// <summary>
    /// 激活伤害提升技能
    /// </summary>
    public void ActivateDamageBoost()
    {
        // A second pickup stops the running timer and starts a new one, so the full duration
        // counts from the latest pickup.
        if (damageBoostCoroutine != null)
        {
            StopCoroutine(damageBoostCoroutine);
        }
        damageBoostCoroutine = StartCoroutine(DamageBoostCoroutine());
    }
    
    /// <summary>
    /// 激活射速提升技能
    /// </summary>
    public void ActivateFireRateBoost()
    {
        if (fireRateBoostCoroutine != null)
        {
            StopCoroutine(fireRateBoostCoroutine);
        }
        fireRateBoostCoroutine = StartCoroutine(FireRateBoostCoroutine());
    }
    
    /// <summary>
    /// 激活双倍子弹技能
    /// </summary>
    public void ActivateDoubleBullet()
    {
        // 如果已经有三连发，不执行双发
        if (hasTripleBullet)
        {
            // A double pickup does nothing while triple shot is active.
            return;
        }
        
        // 取消双发效果，重新计时
        if (doubleBulletCoroutine != null)
        {
            StopCoroutine(doubleBulletCoroutine);
        }
        
        // 重新开始双发效果
        doubleBulletCoroutine = StartCoroutine(DoubleBulletCoroutine());
    }
    
    /// <summary>
    /// 激活三倍子弹技能
    /// </summary>
    public void ActivateTripleBullet()
    {
        // 三发优先，如果有双发就取消双发
        if (doubleBulletCoroutine != null)
        {
            // Triple cancels an active double entirely, so when triple expires the shot goes back
            // to Single, not Double.
            StopCoroutine(doubleBulletCoroutine);
            doubleBulletCoroutine = null;
            // 清除双发状态
            hasDoubleBullet = false;
        }
        
        // 重新开始三发效果
        if (tripleBulletCoroutine != null)
        {
            StopCoroutine(tripleBulletCoroutine);
        }
        tripleBulletCoroutine = StartCoroutine(TripleBulletCoroutine());
    }
    
    /// <summary>
    /// 伤害提升协程
    /// </summary>
    private System.Collections.IEnumerator DamageBoostCoroutine()
    {
        // Each boost coroutine sets its flag, recomputes the stat, waits, then clears the flag,
        // recomputes and nulls its handle. If stopped mid-wait, the lines after the yield never
        // run; a restart works because the new coroutine sets the flag again.
        hasDamageBoost = true;
        UpdateDamage();
        yield return new WaitForSeconds(powerUpDuration);
        hasDamageBoost = false;
        UpdateDamage();
        damageBoostCoroutine = null;
    }
    
    /// <summary>
    /// 射速提升协程
    /// </summary>
    private System.Collections.IEnumerator FireRateBoostCoroutine()
    {
        hasFireRateBoost = true;
        UpdateFireRate();
        yield return new WaitForSeconds(powerUpDuration);
        hasFireRateBoost = false;
        UpdateFireRate();
        fireRateBoostCoroutine = null;
    }
    
    /// <summary>
    /// 双倍子弹协程
    /// </summary>
    private System.Collections.IEnumerator DoubleBulletCoroutine()
    {
        // Recomputed through UpdateBulletType so that an active triple keeps priority.
        hasDoubleBullet = true;
        UpdateBulletType();
        yield return new WaitForSeconds(powerUpDuration);
        hasDoubleBullet = false;
        UpdateBulletType();
        doubleBulletCoroutine = null;
    }
    
    /// <summary>
    /// 三倍子弹协程
    /// </summary>
    private System.Collections.IEnumerator TripleBulletCoroutine()
    {
        // On expiry UpdateBulletType drops to Double only if a double effect is still flagged.
        hasTripleBullet = true;
        UpdateBulletType();
        yield return new WaitForSeconds(powerUpDuration);
        hasTripleBullet = false;
        UpdateBulletType();
        tripleBulletCoroutine = null;
    }
    
    /// <summary>
    /// 更新子弹类型
    /// </summary>
    private void UpdateBulletType()
    {
        // Triple outranks Double, which outranks Single.
        if (hasTripleBullet)
        {
            currentBulletType = BulletType.Triple;
        }
        else if (hasDoubleBullet)
        {
            currentBulletType = BulletType.Double;
        }
        else
        {
            currentBulletType = BulletType.Single;
        }
    }
    
    /// <summary>
    /// 碰撞检测
    /// </summary>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 碰撞到敌人应该游戏结束（敌人是本游戏的生命损失方式）
        if (other.CompareTag("AI") || other.CompareTag("qiang"))
        {
            // 碰撞到敌人或墙
            if (YzGameManager.Instance != null)
            {
                // GameOver ignores repeat calls, so touching several such objects in one round
                // ends it only once.
                YzGameManager.Instance.GameOver();
            }
        }
        // 技能拾取
        else if (other.CompareTag("jiasu"))
        {
            // The power-up object applies its own effect to this player, usually through one of
            // the Activate methods.
            YzPowerUpController powerUp = other.GetComponent<YzPowerUpController>();
            if (powerUp != null)
            {
                powerUp.ApplyEffect(this);
            }
        }
    }
    
    /// <summary>
    /// 获取增益状态
    /// </summary>
    public string GetPowerUpStatus()
    {
        // Returns one line each for damage, fire delay and bullet type, with their boost flags.
        System.Text.StringBuilder status = new System.Text.StringBuilder();
        status.AppendLine($"攻击力: {currentDamage} (增强: {hasDamageBoost})");
        status.AppendLine($"射速: {currentFireRate:F3}秒 (增强: {hasFireRateBoost})");
        status.AppendLine($"子弹类型: {currentBulletType} (双倍: {hasDoubleBullet}, 三倍: {hasTripleBullet})");
        return status.ToString();
    }
    
    /// <summary>
    /// Stops the boost timers so none finish on a destroyed player.
    /// </summary>
    void OnDestroy()
    {
        // 取消所有协程
        StopAllPowerUps();
    }
}
