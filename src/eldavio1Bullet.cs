using UnityEngine;

/// <summary>
/// 子弹控制：沿发射方向移动，碰撞到靶子后造成伤害
/// </summary>
public class eldavio1Bullet : MonoBehaviour
{
    [Header("子弹设置")]
    [SerializeField] private float eldavioSpeed = 10f; // 子弹移动速度
    [SerializeField] private float eldavioLifeTime = 5f; // 子弹最大存活时间

    private Vector3 eldavioDirection; // 子弹移动方向（单位向量）
    private float eldavioSpawnTime; // 子弹生成时间（用于计时消失）

    private void Start()
    {
        eldavioSpawnTime = Time.time; // 记录生成时间
        // A kinematic body is added only when none exists. The transform moves the bullet, and the
        // body lets 2D contact callbacks fire.
        if (GetComponent<Rigidbody2D>() == null) // 如果没有刚体组件
        {
            Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>(); // 添加刚体
            rb.bodyType = RigidbodyType2D.Kinematic; // 设为运动学类型（不受物理引擎控制，手动移动）
            rb.useFullKinematicContacts = false; // 禁用运动学接触检测（避免误触发碰撞）
        }
        // The direction is always set to left here, whatever the spawn orientation was.
        eldavioDirection = Vector3.left; // 设置子弹向左移动（可根据需求修改为枪口方向）
        transform.rotation = Quaternion.Euler(0, 0, -90); // 调整子弹旋转角度（让子弹正面朝左）
    }

    private void Update()
    {
        transform.position += eldavioDirection * eldavioSpeed * Time.deltaTime; // 按方向和速度移动子弹
        // The bullet is removed after eldavioLifeTime seconds even if it hits nothing. The default is
        // 5 seconds, or 50 units at speed 10.
        if (Time.time - eldavioSpawnTime > eldavioLifeTime) // 如果超过存活时间
        {
            Destroy(gameObject); // 销毁子弹
        }
    }

    // 触发碰撞检测（勾选Collider的Is Trigger后生效）
    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The turntable is checked first, so an object carrying both components breaks the bullet
        // without registering a hit.
        if (collision.GetComponent<eldavio1TurntableController>() != null) // 碰撞到转盘
        {
            Destroy(gameObject);
            return;
        }

        eldavio1Target target = collision.GetComponent<eldavio1Target>(); // 获取碰撞对象上的靶子组件
        if (target != null) // 如果是靶子
        {
            target.eldavioOnHit(); // 触发靶子被命中逻辑
            Destroy(gameObject); // 销毁子弹
        }
    }

    // 刚体碰撞检测（如果靶子有刚体且不是触发器，需保留此方法）
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Same order as the trigger path: the turntable wins over the target.
        if (collision.gameObject.GetComponent<eldavio1TurntableController>() != null)
        {
            Destroy(gameObject);
            return;
        }
        eldavio1Target target = collision.gameObject.GetComponent<eldavio1Target>();
        if (target != null)
        {
            target.eldavioOnHit();
            Destroy(gameObject);
        }
    }
}
