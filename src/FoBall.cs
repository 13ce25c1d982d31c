/*
 * Moves a ball left at shootSpeed on a Rigidbody2D with no gravity and no rotation, and reports
 * its first contact to FoGameManager. Initialize stores the manager and resets the ball, and Shoot
 * fires it only while it is idle. A trigger tagged "qiang" counts as a goal, and a trigger or
 * collision tagged "zhangai" counts as an obstacle hit.
 */
using UnityEngine;

public class FoBall : MonoBehaviour
{
    [Header("足球设置")]
    public float shootSpeed = 10f; // 射向左边的速度

    private Rigidbody2D rb;
    /// <summary>
    /// isShot and hasCollided together gate Shoot and both contact handlers, so the ball fires once
    /// per reset and reports at most one contact.
    /// </summary>
    private bool isShot = false;
    private FoGameManager gameManager;
    private bool hasCollided = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        rb.gravityScale = 0f;
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        
        // 优化物理设置
        rb.interpolation = RigidbodyInterpolation2D.None;
    }

    public void Initialize(FoGameManager manager)
    {
        gameManager = manager;
        ResetBallState();
    }

    public void ResetBallState()
    {
        isShot = false;
        hasCollided = false;
        
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero; // 使用 linearVelocity 代替已弃用的 velocity
            rb.angularVelocity = 0f;
        }
    }

    // 射向左边
    public void Shoot()
    {
        if (!isShot && rb != null && !hasCollided)
        {
            // 射向左边
            rb.linearVelocity = Vector2.left * shootSpeed;
            
            isShot = true;
        }
    }

    // 碰撞检测
    private void OnTriggerEnter2D(Collider2D other)
    {
        if (hasCollided || !isShot) return;

        if (other.CompareTag("qiang"))
        {
            HandleCollision(() => gameManager?.HandleGoal());
        }
        else if (other.CompareTag("zhangai"))
        {
            HandleCollision(() => gameManager?.HandleObstacleHit());
        }
    }
    
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (hasCollided || !isShot) return;
        
        if (collision.gameObject.CompareTag("zhangai"))
        {
            HandleCollision(() => gameManager?.HandleObstacleHit());
        }
    }
    
    private void HandleCollision(System.Action callback)
    {
        // This flag is set before the ball stops and the callback runs, so a second contact in the
        // same physics step is ignored.
        hasCollided = true;
        
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        
        callback?.Invoke();
    }
    
    private void OnDisable()
    {
        // Resetting on disable means a ball that is re-enabled starts idle and can be shot again.
        ResetBallState();
    }
    
    private void OnDestroy()
    {
        gameManager = null;
        rb = null;
    }
}
