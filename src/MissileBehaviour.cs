using UnityEngine;

/// <summary>
/// 追踪导弹：沿自身朝向飞行并不断转向目标，撞上飞机时通知飞机游戏结束。
/// CameraBehaviour spawns it and sets target; it turns the way PlaneBehaviour does.
/// </summary>
public class MissileBehaviour : MonoBehaviour
{
    [Header("追踪目标")]
    public Transform target;

    [Header("导弹参数")]
    public float speed = 7f;
    public float rotateSpeed = 90f;

    // 缓存组件
    private Rigidbody2D rb;
    private CameraBehaviour cameraBehaviour;

    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
        if (Camera.main != null)
            cameraBehaviour = Camera.main.GetComponent<CameraBehaviour>();
    }

    void FixedUpdate()
    {
        // 游戏结束后不再追踪，沿当前方向直飞
        if (target != null && !IsGameOver())
        {
            Vector2 direction = (Vector2)target.position - rb.position;
            direction.Normalize();
            // The cross is -1 for a target straight to the left, so the missile turns left at rotateSpeed.
            float rotateAmount = Vector3.Cross(direction, transform.up).z;
            rb.angularVelocity = -rotateSpeed * rotateAmount;
        }
        else
        {
            rb.angularVelocity = 0f;
        }

        rb.linearVelocity = transform.up * speed;
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // 击中飞机：飞机爆炸，导弹销毁
        PlaneBehaviour plane = other.GetComponentInParent<PlaneBehaviour>();
        if (plane != null && !IsGameOver())
        {
            plane.gameOver(transform);
            Destroy(gameObject);
        }
    }

    private bool IsGameOver()
    {
        return cameraBehaviour != null && cameraBehaviour.gameOver;
    }
}
