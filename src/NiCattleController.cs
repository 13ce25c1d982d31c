/*
 * Moves one cow in a straight line until it reaches the edge of a disc, then snaps it onto the rim
 * and circles it clockwise, facing along its path. Initialize must be called after spawning. It
 * supplies direction, speed and disc, and caches the disc's centre, its radius and the
 * NiGameManager singleton; until then Update does nothing because the manager flag is false. Each
 * frame while the game is active, the cow either moves and tests the rim or, once attached,
 * advances around the centre cached at Initialize. A trigger contact between a free cow and an
 * attached one clears the combo, ends the game and destroys the free cow.
 */
using System.Runtime.CompilerServices;
using UnityEngine;

/// <summary>
/// 物理旋转牛控制器
/// 允许牛在2D平面自由移动，当碰到圆盘时依附并绕圆盘旋转
/// </summary>
public class NiCattleController : MonoBehaviour
{
    [Header("移动状态")]
    // 手动控制移动的向量和速度
    private Vector2 moveDirection;        // 移动方向
    private float moveSpeed;              // 移动速度

    // 牛是否已经依附到圆盘上绕着圆盘旋转
    private bool isOnDisc = false;

    [Header("关联组件")]
    // 对应的圆盘控制器组件
    private NiDiscController discController;
    
    // 2D刚体组件 - 控制牛的物理行为
    private Rigidbody2D rb;

    // 碰撞体组件 - 管理2D碰撞交互
    private Collider2D collider2D;

    // 精灵渲染器 - 控制牛的外观
    private SpriteRenderer spriteRenderer;

    // 角度移动相关变量
    private float angle; // 牛相对于圆盘中心的角度（0到360度）
    private Vector3 rotationCenter; // 旋转中心点
    private float distanceFromCenter; // 牛到圆盘中心的距离

    // 缓存变量，避免重复计算
    private Transform cachedTransform;
    private float discRadius;
    private float discRadiusThreshold;

    // 管理器缓存 - 避免单例访问开销
    private bool isGameManagerValid = false;
    private NiGameManager gameManager;

    // 常用数学常数
    private const float DEG_TO_RAD = Mathf.Deg2Rad;
    private const float RAD_TO_DEG = Mathf.Rad2Deg;

    // 组件初始化
    private void Awake()
    {
        // 获取变换组件缓存
        cachedTransform = transform;

        // 获取并配置Rigidbody2D组件
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // 如果预制体没有Rigidbody2D，则自动添加
            rb = gameObject.AddComponent<Rigidbody2D>();
            // An added Rigidbody2D gets zero gravity so it does not fall, while a prefab's own
            // Rigidbody2D keeps its settings. Having a Rigidbody2D is also what lets the trigger
            // callback below fire.
            rb.gravityScale = 0f; // 禁用重力，使牛在平面上自由移动
        }

        // 获取碰撞体组件 - 应该在预制体中设置了合适的碰撞体
        collider2D = GetComponent<Collider2D>();
        if (collider2D == null)
        {
            Debug.LogWarning("牛没有碰撞体组件！请确保预制体上已设置Box Collider 2D或其他碰撞体。");
        }

        // 获取SpriteRenderer组件
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        // 设置层级显示
        spriteRenderer.sortingLayerName = "Default";
        // Order 100 on the Default layer draws the cow over sprites with a lower order on that
        // layer.
        spriteRenderer.sortingOrder = 100; // 确保牛显示在圆盘前面

        // 确保牛有精灵
        if (spriteRenderer.sprite == null)
        {
            Debug.LogError("牛的SpriteRenderer没有Sprite！请在预制体中设置有效的Sprite。");
        }

        // 确保Z轴为0（保持在2D平面上）
        Vector3 pos = cachedTransform.position;
        // Only z is forced to 0; x and y of the spawn position are kept.
        cachedTransform.position = new Vector3(pos.x, pos.y, 0);
    }
    
    // 初始化移动参数
    public void Initialize(Vector2 direction, float speed, NiDiscController disc)
    {
        moveDirection = direction;
        moveSpeed = speed;
        discController = disc;
        
        // 缓存游戏管理器
        gameManager = NiGameManager.Instance;
        isGameManagerValid = (gameManager != null);
        
        // 确保碰撞体是Trigger模式，以便可以检测碰撞但不进行物理碰撞
        if (collider2D != null)
        {
            // As a trigger, the collider reports overlaps through OnTriggerEnter2D without pushing
            // other cows apart.
            collider2D.isTrigger = true;
        }
        
        // 缓存圆盘信息
        if (disc != null)
        {
            rotationCenter = disc.transform.position;
            discRadius = disc.GetRadius();
            // The rim test fires 0.1 units early, so with the default radius 2.5 the cow attaches
            // 2.4 from the centre. The centre is captured once here, so a disc moved later is not
            // followed.
            discRadiusThreshold = discRadius - 0.1f; // 提前一点开始检测
        }
        else
        {
            Debug.LogError("没有找到圆盘控制器，请确保正确设置");
        }
    }
    
    // 每帧更新
    private void Update()
    {
        // 只有在游戏开始后才执行更新
        if (!isGameManagerValid || !gameManager.IsGameActive())
        {
            // Stops everything while the game is inactive, and also before Initialize, since
            // isGameManagerValid starts false.
            return;
        }
        
        if (!isOnDisc)
        {
            // 还未依附到圆盘时，沿着移动方向移动
            Move();
            
            // 检查是否接触到圆盘
            CheckDiscBoundary();
        }
        else
        {
            // 已经依附到圆盘上，绕着圆盘旋转
            RotateAroundDisc();
        }
    }
    
    // 移动牛
    private void Move()
    {
        // Translate moves in the cow's local space by default, and this class only rotates the cow
        // after it attaches. A non-unit direction scales the speed by its length. Example:
        // direction (1,0), speed 3 and a 0.02 s frame move the cow 0.06 units.
        float deltaTime = Time.deltaTime;
        
        // 计算移动位移
        Vector3 movement = new Vector3(
            moveDirection.x * moveSpeed * deltaTime,
            moveDirection.y * moveSpeed * deltaTime,
            0
        );
        
        // 使用Transform.Translate进行移动，避免刚体的奇怪行为
        cachedTransform.Translate(movement);
    }
    
    // 检查是否接触到圆盘边界
    private void CheckDiscBoundary()
    {
        if (discController == null)
        {
            return;
        }
        
        // 计算到圆盘中心的距离
        Vector3 currentPosition = cachedTransform.position;
        
        // 计算相对于圆盘中心的位置
        float dx = currentPosition.x - rotationCenter.x;
        float dy = currentPosition.y - rotationCenter.y;
        float distance = dx * dx + dy * dy; // 避免Sqrt计算，直接计算距离的平方
        // Squared values are compared to skip a square root. Radius 2.5 gives threshold 2.4 and
        // thresholdSquared 5.76, so a cow at offset (3,0) attaches (9 ≥ 5.76). A cow already at or
        // beyond that distance attaches on its first active frame.
        float thresholdSquared = discRadiusThreshold * discRadiusThreshold;
        
        // 如果距离不小于阈值，说明已经接触到圆盘边界
        if (distance >= thresholdSquared)
        {
            // 计算方向向量
            Vector3 direction = currentPosition - rotationCenter;
            
            // 归一化方向向量
            direction /= Mathf.Sqrt(distance);
            
            // 将牛定位到圆盘的边缘位置
            cachedTransform.position = rotationCenter + direction * discRadius;
            
            // 记录牛到中心的距离和角度
            distanceFromCenter = discRadius; // 直接设为半径
            
            // 计算角度（使用atan2并转换到度）
            angle = Mathf.Atan2(direction.y, direction.x) * RAD_TO_DEG;
            
            // 设置为已依附状态
            AttachToDisc();
            
            // 使用缓存的管理器加分
            if (isGameManagerValid)
            {
                // The score call receives the position from before the snap onto the rim.
                gameManager.AddScore(currentPosition);
            }
        }
    }
    
    // 牛依附到圆盘
    public void AttachToDisc()
    {
        isOnDisc = true;
        
        // 停止牛的直线移动，但保持旋转控制
        if (rb != null)
        {
            // Clearing velocity stops any physics drift, since all movement from here on is
            // written directly to the Transform.
            rb.linearVelocity = Vector2.zero;
        }
    }
    
    // 绕着圆盘旋转
    private void RotateAroundDisc()
    {
        // The angle falls each frame, so the cow circles clockwise at rotationSpeed degrees per
        // second: 50 × 0.02 s is 1 degree per frame, one full lap every 7.2 s.
        float deltaTime = Time.deltaTime;
        
        // 更新角度
        angle -= rotationSpeed * deltaTime;
        
        // 计算新的位置（使用缓存的中心位置）
        float angleRad = angle * DEG_TO_RAD;
        float cosAngle = Mathf.Cos(angleRad);
        float sinAngle = Mathf.Sin(angleRad);
        
        float newX = rotationCenter.x + distanceFromCenter * cosAngle;
        float newY = rotationCenter.y + distanceFromCenter * sinAngle;
        
        // 设置新的位置（保持Z轴为0）
        cachedTransform.position = new Vector3(newX, newY, 0);
        
        // 计算切线方向，使牛面向移动方向
        Vector3 tangentDir = new Vector3(sinAngle, -cosAngle, 0);
        // The tangent (sin, -cos) points along the clockwise path, and subtracting 90 turns the
        // cow so its local up axis lies along it. Example: at angle 90 the cow is above the
        // centre, the tangent is (1,0) with Atan2 0, and the rotation is -90.
        float tangentAngle = Mathf.Atan2(tangentDir.y, tangentDir.x) * RAD_TO_DEG - 90;
        
        // 设置牛的旋转，使其面向切线方向
        cachedTransform.rotation = Quaternion.Euler(0, 0, tangentAngle);
    }
    
    // 检查与其他牛的碰撞
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否碰到了其他牛
        if (other.CompareTag("Player") && !isOnDisc)
        {
            NiCattleController otherCow = other.GetComponent<NiCattleController>();
            // Only a cow that is still free reacts, and only to an object tagged Player that
            // carries an attached cow. Both cows receive the callback, but the attached one
            // ignores it because isOnDisc is true.
            if (otherCow != null && otherCow.IsOnDisc())
            {
                // 碰到了依附的牛，游戏结束
                if (isGameManagerValid)
                {
                    // 清除连击并结束游戏
                    gameManager.ResetCombo();
                    gameManager.GameOver();
                }
                
                // 销毁自己（直接销毁，不检查父子关系以提高性能）
                Destroy(gameObject);
            }
        }
    }
    
    // 检查牛是否已经依附到圆盘
    public bool IsOnDisc()
    {
        return isOnDisc;
    }
    
    // 绘制调试辅助线
    private void OnDrawGizmos()
    {
        if (isOnDisc && discController != null)
        {
            // 绘制旋转轨道
            Gizmos.color = Color.green;
            // Gizmos are drawn only for attached cows and show the orbit around the cached centre.
            Gizmos.DrawWireSphere(rotationCenter, distanceFromCenter);
            
            // 绘制牛到圆盘中心的连线
            Gizmos.color = Color.red;
            Gizmos.DrawLine(cachedTransform.position, rotationCenter);
        }
    }
    
    /// <summary>
    /// Fixed at 50 degrees per second and private, so it cannot be tuned from the inspector.
    /// </summary>
    private float rotationSpeed = 50f;   // 绕圆盘旋转的速度
}
