/*
 * Shared base for skill objects spawned from matches; nothing happens in Update until Initialize
 * has run. Initialize stores the match count, computes damage, resolves the sprite renderer and
 * sets the icon, and only then calls the OnSkillInitialized hook, so subclasses see final values.
 * After that, each frame moves the object along moveDirection and destroys it when its lifetime
 * runs out. HitEnemy, called from outside, applies damage and uses piercing and maxTargets to
 * decide whether the skill survives. Touching a trigger tagged UI also destroys it, and the
 * virtual hooks let subclasses add effects and cleanup.
 */
using UnityEngine;

/// <summary>
/// 技能基类 - 所有技能的基础类
/// </summary>
public abstract class GySkillBase : MonoBehaviour
{
    [Header("技能基础属性")]
    public GySkillType skillType;
    public string skillName = "技能";
    public Sprite skillIcon;
    
    [Header("伤害设置")]
    public int baseDamage = 30;
    public int damagePerMatch = 10;
    
    [Header("移动设置")]
    public float speed = 8f;
    public float lifetime = 3f;
    
    [Header("攻击设置")]
    public int maxTargets = 1;
    public bool piercing = false;
    
    [Header("视觉组件")]
    public SpriteRenderer spriteRenderer;
    
    // 运行时变量
    protected int damage;
    protected int matchCount;
    protected int hitCount = 0;
    protected float elapsedTime = 0f;
    protected Vector3 moveDirection = Vector3.right;
    /// <summary>
    /// Gates Update so a spawned skill neither moves nor ages before Initialize runs.
    /// </summary>
    protected bool isInitialized = false;
    
    protected virtual void Start()
    {
    }
    
    protected virtual void Update()
    {
        if (!isInitialized)
            return;
        
        UpdateMovement();
        UpdateLifetime();
    }
    
    protected virtual void OnDestroy()
    {
        CleanupSkill();
    }
    
    /// <summary>
    /// 初始化技能
    /// </summary>
    /// <param name="count">匹配数量</param>
    public virtual void Initialize(int count)
    {
        matchCount = count;
        
        // 计算伤害（3块正常伤害，额外块数增加伤害）
        int bonusMatches = Mathf.Max(0, count - 3);
        // Three blocks deal baseDamage; with the defaults a 5-match deals 30 + 2 * 10 = 50.
        damage = baseDamage + bonusMatches * damagePerMatch;
        
        // 初始化组件
        InitializeComponents();
        
        // 设置技能图标
        if (skillIcon != null && spriteRenderer != null)
        {
            spriteRenderer.sprite = skillIcon;
        }
        
        // Set before the hook, so a subclass that changes lifetime, speed or targets there does so
        // before the first Update uses them.
        isInitialized = true;
        OnSkillInitialized();
    }
    
    /// <summary>
    /// 初始化组件
    /// </summary>
    protected virtual void InitializeComponents()
    {
        // Resolves the renderer only if none was assigned, then resets moveDirection to the right,
        // discarding any direction set before Initialize.
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }
        
        // 默认向右移动
        moveDirection = Vector3.right;
    }
    
    /// <summary>
    /// 技能初始化完成回调
    /// </summary>
    protected virtual void OnSkillInitialized()
    {
        // 子类可以重写此方法进行特殊初始化
    }
    
    /// <summary>
    /// 更新移动
    /// </summary>
    protected virtual void UpdateMovement()
    {
        transform.position += moveDirection * speed * Time.deltaTime;
    }
    
    /// <summary>
    /// 设置移动方向
    /// </summary>
    /// <param name="direction">移动方向</param>
    protected virtual void SetMoveDirection(Vector3 direction)
    {
        // Normalized so that speed alone sets the distance per second; a zero vector stays zero
        // and leaves the rotation unchanged.
        moveDirection = direction.normalized;
        
        // 设置资源指向方向
        if (moveDirection != Vector3.zero)
        {
            // Atan2 gives the heading in degrees about the z axis, so (0, 1) gives 90 and (-1, 0)
            // gives 180.
            float angle = Mathf.Atan2(moveDirection.y, moveDirection.x) * Mathf.Rad2Deg;
            transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);
        }
    }
    
    /// <summary>
    /// 更新存在时间
    /// </summary>
    protected virtual void UpdateLifetime()
    {
        elapsedTime += Time.deltaTime;
        
        if (elapsedTime >= lifetime)
        {
            // Checked after movement each frame, so a skill moves one last step before being
            // destroyed.
            OnLifetimeExpired();
        }
    }
    
    /// <summary>
    /// 存在时间到期回调
    /// </summary>
    protected virtual void OnLifetimeExpired()
    {
        DestroySkill();
    }
    
    /// <summary>
    /// 销毁技能
    /// </summary>
    protected virtual void DestroySkill()
    {
        PlayDestroyEffect();
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 击中敌人
    /// </summary>
    /// <param name="enemy">被击中的敌人</param>
    public virtual void HitEnemy(GyEnemy enemy)
    {
        // Dead or missing enemies are ignored, and so is any call once a positive maxTargets has
        // been reached, so calls arriving before Destroy takes effect do nothing.
        if (enemy == null || enemy.IsDead())
            return;
        
        // 检查是否可以继续击中
        if (maxTargets > 0 && hitCount >= maxTargets)
            return;
        
        // 对敌人造成伤害
        enemy.TakeDamage(damage);
        PlayHitEffect(enemy.transform.position);
        
        hitCount++;
        OnEnemyHit(enemy);
        
        // 如果不是穿透技能或已达到最大目标数，销毁技能
        if (!piercing || (maxTargets > 0 && hitCount >= maxTargets))
        {
            // Non-piercing skills end on their first hit, while piercing ones go on until
            // maxTargets. A piercing skill with maxTargets 3 is destroyed on its third hit, and
            // one with 0 is never destroyed by hits.
            DestroySkill();
        }
    }
    
    /// <summary>
    /// 对敌人造成伤害后的回调
    /// </summary>
    /// <param name="enemy">被击中的敌人</param>
    protected virtual void OnEnemyHit(GyEnemy enemy)
    {
        // 子类可以重写此方法进行特殊处理
    }
    
    /// <summary>
    /// 播放击中效果
    /// </summary>
    /// <param name="position">效果位置</param>
    protected virtual void PlayHitEffect(Vector3 position)
    {
        // 子类可以重写此方法播放特定的击中效果
    }
    
    /// <summary>
    /// 播放销毁效果
    /// </summary>
    protected virtual void PlayDestroyEffect()
    {
        // 子类可以重写此方法播放特定的销毁效果
    }
    
    /// <summary>
    /// 碰撞检测
    /// </summary>
    /// <param name="other">碰撞对象</param>
    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        // 敌人由GyEnemy的OnTriggerEnter2D交给HitEnemy，每次接触只击中一次
        
        // 检查是否击中边界
        if (other.CompareTag("UI"))
        {
            // A trigger tagged UI counts as a boundary and destroys the skill through
            // OnHitBoundary.
            OnHitBoundary();
        }
    }
    
    /// <summary>
    /// 击中边界回调
    /// </summary>
    protected virtual void OnHitBoundary()
    {
        DestroySkill();
    }
    
    /// <summary>
    /// 获取技能类型
    /// </summary>
    /// <returns>技能类型</returns>
    public GySkillType GetSkillType()
    {
        return skillType;
    }
    
    /// <summary>
    /// 获取伤害值
    /// </summary>
    /// <returns>伤害值</returns>
    public int GetDamage()
    {
        return damage;
    }
    
    /// <summary>
    /// 获取击中次数
    /// </summary>
    /// <returns>击中次数</returns>
    public int GetHitCount()
    {
        return hitCount;
    }
    
    /// <summary>
    /// 检查是否可以继续击中
    /// </summary>
    /// <returns>是否可以继续击中</returns>
    public bool CanHitMoreTargets()
    {
        // Here only a negative maxTargets counts as unlimited; otherwise the answer is whether
        // hitCount is still below maxTargets.
        return maxTargets < 0 || hitCount < maxTargets;
    }
    
    /// <summary>
    /// 检查是否是穿透技能
    /// </summary>
    /// <returns>是否是穿透技能</returns>
    public bool IsPiercing()
    {
        return piercing;
    }
    
    /// <summary>
    /// 技能清理完成时调用
    /// </summary>
    protected virtual void CleanupSkill()
    {
        // 子类可以重写此方法进行清理
    }
}
