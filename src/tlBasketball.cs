/*
 * Drives one thrown ball from launch to removal and reports its outcome once. LaunchToTarget sets
 * a velocity from a distance-based angle and speed; afterwards entering a trigger tagged "jinbi"
 * counts as a score, while hitting something tagged "zhangai", falling below y = -10 or outliving
 * lifeTime counts as a miss. The hasScored and hasMissed flags make the two outcomes exclusive,
 * and each report goes to the tlGameManager singleton and is followed by a delayed destroy.
 * DestroyBasketball tells the tlInputManager given through SetInputManager that the ball is gone,
 * so another may be launched.
 */
using UnityEngine;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(CircleCollider2D))]
public class tlBasketball : MonoBehaviour
{
    [Header("篮球设置")]
    public float lifeTime = 5f;
    public float bounceForce = 0.5f;
    
    [Header("物理设置")]
    public float mass = 1f;
    public float drag = 0.1f;
    public float angularDrag = 0.1f;
    
    private Rigidbody2D rb2d;
    private CircleCollider2D col2d;
    /// <summary>
    /// Together with hasMissed this allows at most one outcome per ball: once either flag is set,
    /// both report paths return early.
    /// </summary>
    private bool hasScored = false;
    private bool hasMissed = false;
    private float timer = 0f;
    
    // 添加输入管理器引用用于球被销毁时的回调
    private tlInputManager inputManager;
    
    void Awake()
    {
        // RequireComponent guarantees both lookups succeed; the "Player" tag set below is what the
        // hoop, score zone and cleanup searches look for.
        rb2d = GetComponent<Rigidbody2D>();
        col2d = GetComponent<CircleCollider2D>();
        
        // 设置标签
        gameObject.tag = "Player";
    }
    
    void Start()
    {
        InitializePhysics();
    }
    
    void Update()
    {
        timer += Time.deltaTime;
        
        // 检查生命周期
        if (timer >= lifeTime)
        {
            // Past lifeTime an unresolved ball counts as a miss; a resolved one is removed at
            // once, ahead of its pending delayed destroy, e.g. a score at 4.5 s with lifeTime 5 is
            // removed at 5 s instead of 5.5 s.
            OnBasketballMissed();
            DestroyBasketball();
        }
        
        // 检查是否落到地面
        if (transform.position.y < -10f && !hasMissed)
        {
            // Only reports the miss; removal then comes from the delayed destroy the miss
            // schedules.
            OnBasketballMissed();
        }
    }
    
    private void InitializePhysics()
    {
        // 设置物理属性
        if (rb2d != null)
        {
            rb2d.mass = mass;
            rb2d.linearDamping = drag;
            rb2d.angularDamping = angularDrag;
            rb2d.gravityScale = 1f;
        }
    }
    
    public void LaunchToTarget(Vector3 targetPosition, float launchForce = 10f)
    {
        if (rb2d == null)
            return;
            
        // 计算发射方向
        Vector2 launchDirection = (targetPosition - transform.position).normalized;
        
        // 计算合适的发射角度（抛物线轨迹）
        float distance = Vector2.Distance(transform.position, targetPosition);
        // The angle depends only on distance to the target, not on the force passed in.
        float launchAngle = CalculateLaunchAngle(distance, launchForce);
        
        // 计算最终发射向量
        Vector2 finalLaunchVelocity = CalculateLaunchVelocity(targetPosition, launchAngle, launchForce);
        
        // 应用力到刚体
        rb2d.linearVelocity = finalLaunchVelocity;
        // Random spin of up to 360 degrees per second in either direction.
        rb2d.angularVelocity = Random.Range(-360f, 360f);
    }
    
    private float CalculateLaunchAngle(float distance, float force)
    {
        // 根据距离调整发射角度
        float baseAngle = 45f;
        
        // 距离越远，角度越陡
        if (distance > 8f)
        {
            // Targets more than 8 units away get 50°, those under 4 units get 35°, everything
            // between keeps 45°.
            baseAngle = 50f;
        }
        else if (distance < 4f)
        {
            baseAngle = 35f;
        }
        
        return baseAngle;
    }
    
    private Vector2 CalculateLaunchVelocity(Vector3 target, float angle, float force)
    {
        float angleInRadians = angle * Mathf.Deg2Rad;
        
        // 计算水平和垂直速度分量
        float horizontalDistance = Vector2.Distance(transform.position, target);
        // Speed scales with distance: force 12 over 6 units gives 7.2, and at 45° both components
        // are about 5.09 before the x part takes the sign of the target's side.
        float launchVelocity = force * (horizontalDistance / 10f);
        
        float vx = launchVelocity * Mathf.Cos(angleInRadians);
        float vy = launchVelocity * Mathf.Sin(angleInRadians);
        
        // 根据目标方向调整x速度符号
        Vector2 directionToTarget = (target - transform.position).normalized;
        vx *= Mathf.Sign(directionToTarget.x);
        
        return new Vector2(vx, vy);
    }
    
    void OnCollisionEnter2D(Collision2D collision)
    {
        // 碰撞到障碍物或篮筐
        if (collision.gameObject.CompareTag("zhangai") && !hasMissed && !hasScored)
        {
            // After this the ball can no longer score, because the trigger handler also checks
            // hasMissed.
            OnBasketballMissed();
        }
        
        // 添加碰撞反弹效果
        AddBounceEffect(collision);
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否进入得分区域
        if (other.CompareTag("jinbi") && !hasScored && !hasMissed)
        {
            OnBasketballScored();
        }
    }
    
    private void OnBasketballScored()
    {
        if (hasScored) return;
        
        hasScored = true;
        
        // 通知游戏管理器得分
        if (tlGameManager.Instance != null)
        {
            // Sent only on the first score, since hasScored is set just before.
            tlGameManager.Instance.OnBasketballScored();
        }
        
        // 延迟销毁篮球，让玩家看到进球的过程
        Invoke("DestroyBasketball", 1f);
    }
    
    private void OnBasketballMissed()
    {
        if (hasMissed || hasScored) return;
        
        hasMissed = true;
        
        // 通知游戏管理器未命中
        if (tlGameManager.Instance != null)
        {
            tlGameManager.Instance.OnBasketballMissed();
        }
        
        // 延迟销毁篮球
        Invoke("DestroyBasketball", 2f);
    }
    
    private void AddBounceEffect(Collision2D collision)
    {
        if (rb2d != null && bounceForce > 0)
        {
            // Adds an impulse of bounceForce along the first contact's normal on every collision,
            // on top of the regular physics response; zero or negative bounceForce turns it off.
            Vector2 normal = collision.contacts[0].normal;
            rb2d.AddForce(normal * bounceForce, ForceMode2D.Impulse);
        }
    }
    
    public void SetInputManager(tlInputManager manager)
    {
        inputManager = manager;
    }
    
    private void DestroyBasketball()
    {
        // 通知输入管理器篮球被销毁
        if (inputManager != null)
        {
            inputManager.OnBasketballDestroyed();
        }
        
        // Drops any pending delayed destroy so this method cannot run a second time for the same
        // ball.
        CancelInvoke();
        Destroy(gameObject);
    }
    
    void OnDestroy()
    {
        // Also covers balls destroyed from outside, such as by a reset, which never pass through
        // DestroyBasketball and so never notify the input manager.
        CancelInvoke();
    }
}
