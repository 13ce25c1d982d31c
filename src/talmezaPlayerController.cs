/*
 * Drives the fruit the player controls. A left mouse press launches it upward, at most twice
 * before it lands again; it spins while airborne and snaps upright when grounded. Landing is
 * detected in two ways: an overlap circle at groundCheck while the fruit is not rising, and a
 * collision with an object on groundLayer while it is moving down or level. Both reset the jump
 * count through OnLanded. Touching an obstacle-tagged trigger ends the round through the game
 * manager, and input is ignored unless the state is Playing.
 */
using UnityEngine;

public class talmezaPlayerController : MonoBehaviour
{
    [Header("跳跃设置")]
    public float jumpHeight = 2f;
    public float doubleJumpHeight = 4f;  // 二段跳高度增加
    public float rotationSpeed = 360f;   // 旋转速度
    public float gravityScale = 3f;      // 重力缩放因子
    private int jumpLevel = 0;           // 当前跳跃阶段：0=地面, 1=一段跳, 2=二段跳
    private const int maxJumpLevel = 2;  // 最大跳跃阶段数
    private bool isGrounded = true;
    private Rigidbody2D rb;
    
    [Header("地面检测")]
    public Transform groundCheck;
    public LayerMask groundLayer;
    public float groundCheckRadius = 0.2f;
    
    // 缓存组件引用
    private Transform cachedTransform;
    
    private void Start()
    {
        // Jump and ForceGroundedState skip the physics work when no Rigidbody was found here.
        // CheckGrounded, RotateInAir and OnLanded need one to be present.
        rb = GetComponent<Rigidbody2D>();
        cachedTransform = transform;
        
        // 确保物理设置正确
        SetupPhysics();
        
        // 确保有正确的Tag
        gameObject.tag = "Player";
        
        // 重置旋转
        cachedTransform.rotation = Quaternion.identity;
        
        // 初始化跳跃系统
        jumpLevel = 0;
        isGrounded = true;
    }
    
    private void SetupPhysics()
    {
        if (rb == null) return;
        
        // 设置重力缩放
        rb.gravityScale = gravityScale;
        rb.linearDamping = 0; // 无线性阻力
        rb.freezeRotation = true; // 手动控制旋转
        rb.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
    }
    
    private void Update()
    {
        // 添加游戏状态检查
        if (talmezaGameManager.Instance == null || talmezaGameManager.Instance.CurrentState != talmezaGameManager.GameState.Playing)
            return;
        
        // 点击跳跃 - 简化逻辑
        if (Input.GetMouseButtonDown(0))
        {
            Jump();
        }
        
        // 检查是否落地
        CheckGrounded();
        
        // 空中旋转
        if (!isGrounded)
        {
            RotateInAir();
        }
        else
        {
            // 着地时保持直立
            cachedTransform.rotation = Quaternion.identity;
        }
    }
    
    // 实现更平滑的跳跃系统
    public void Jump()
    {
        // The cap is checked before anything changes, so a third press in the air is ignored and
        // plays no sound.
        if (jumpLevel >= maxJumpLevel) 
        {
            return; // 已达到最大跳跃次数，防止过度跳跃
        }
        
        if (rb == null) 
        {
            return;
        }
        
        // 立即释放地面状态，总是允许跳跃
        isGrounded = false;
        // Only Jump clears isGrounded, so falling off the platform leaves it true. Level 1 uses
        // jumpHeight and level 2 uses doubleJumpHeight. The launch speed comes from v² = 2gh with
        // gravity scaled by gravityScale: with g 9.81, scale 3 and height 2 that is about 10.85
        // units/s, and about 15.34 for the 4-unit second jump. It replaces the whole velocity,
        // cancelling any fall or sideways motion.
        jumpLevel++;
        
        // 根据跳跃阶段计算所需速度
        float targetJumpHeight;
        if (jumpLevel == 1)
        {
            // 第一段跳
            targetJumpHeight = jumpHeight;
        }
        else
        {
            // 第二段跳
            targetJumpHeight = doubleJumpHeight;
        }
        
        // 计算考虑重力缩放的初始跳跃速度
        float jumpVelocity = Mathf.Sqrt(2f * Mathf.Abs(Physics2D.gravity.y) * gravityScale * targetJumpHeight);
        
        // 应用跳跃力
        rb.linearVelocity = new Vector2(0f, jumpVelocity);
        
        // 播放跳跃音效
        PlayJumpSound();
    }
    
    // 优化地面检测
    private void CheckGrounded()
    {
        // Without a probe, landing comes only from OnCollisionEnter2D. While rising faster than
        // 0.1 units/s the overlap test is skipped, so a probe still touching the platform just
        // after a jump does not cancel the jump.
        if (groundCheck == null) 
        {
            return;
        }
        
        // 如果角色正在上升，不进行地面检测
        if (rb.linearVelocity.y > 0.1f)
        {
            return;
        }
        
        // 使用OverlapCircle检测地面
        bool isOverlappingGround = Physics2D.OverlapCircle(
            groundCheck.position, 
            groundCheckRadius, 
            groundLayer
        );
        
        // 简化落地条件：只要检测到任何碰撞且当前未标记为地面状态
        if (isOverlappingGround && !isGrounded)
        {
            // OnLanded fires only on the change from airborne to grounded, so resting on the
            // ground does not zero horizontal speed every frame.
            OnLanded();
        }
    }
    
    private void OnLanded()
    {
        jumpLevel = 0; // 重置跳跃状态
        isGrounded = true;
        
        // 确保角色直立
        cachedTransform.rotation = Quaternion.identity;
        
        // 停止水平移动
        rb.linearVelocity = new Vector2(0, rb.linearVelocity.y);
    }
    
    /// <summary>
    /// Spins counter-clockwise while rising and clockwise while falling, at 360 degrees per second
    /// by default. Rigidbody rotation is frozen, so only this and the upright resets change the
    /// angle.
    /// </summary>
    private void RotateInAir()
    {
        // 根据垂直速度决定旋转方向
        float rotationDirection = rb.linearVelocity.y > 0 ? 1 : -1;
        
        // 应用旋转
        cachedTransform.Rotate(0, 0, rotationSpeed * rotationDirection * Time.deltaTime);
    }
    
    private void PlayJumpSound()
    {
        if (talmezaGameManager.Instance?.AudioManager != null)
        {
            talmezaGameManager.Instance.AudioManager.PlayJumpSound();
        }
    }
    
    // 碰撞检测
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // Obstacle colliders are triggers, so hits arrive here and not in OnCollisionEnter2D.
        if (collision.CompareTag("zhangai"))
        {
            // 碰到障碍物，游戏结束
            talmezaGameManager.Instance?.GameOver();
        }
    }
    
    // 处理与平面的碰撞 - 优化版本
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // 确保是与平面碰撞（通过Layer检查）
        if (((1 << collision.gameObject.layer) & groundLayer) != 0)
        {
            // 检查是否真的是落在平面上（而不是侧面撞击）
            if (rb.linearVelocity.y <= 0)
            {
                // The object's layer is tested as a bit against the mask. A contact while still
                // moving up, such as striking the platform on the way up, does not count as a
                // landing.
                OnLanded();
            }
        }
    }
    
    // 强制地面状态（用于初始化）
    public void ForceGroundedState()
    {
        jumpLevel = 0;
        isGrounded = true;
        
        // 确保角色直立
        cachedTransform.rotation = Quaternion.identity;
        
        // 如果有刚体，清零速度
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            // Restoring this scale ends the zero gravity the game manager sets while it spawns the
            // fruit.
            rb.gravityScale = gravityScale; // 恢复正常重力
        }
    }
    
    // 可视化地面检测范围（调试用）
    private void OnDrawGizmosSelected()
    {
        if (groundCheck != null)
        {
            Gizmos.color = isGrounded ? Color.green : Color.red;
            Gizmos.DrawWireSphere(groundCheck.position, groundCheckRadius);
        }
    }
}
