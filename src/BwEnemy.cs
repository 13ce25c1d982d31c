/*
 * Base for enemies. On Start it ensures a gravity-free Rigidbody2D and a collider, tags the object
 * "AI" so player arrows recognise it, and records the spawn position. While alive and the game is
 * Playing, each frame it bobs vertically on a sine wave around that position, then runs the
 * subclass's HandleSpecialBehavior. Die plays a sound, adds scoreValue, informs BwLevelManager and
 * destroys the object, once only.
 */
using UnityEngine;

public abstract class BwEnemy : MonoBehaviour
{
    [Header("基础属性")]
    public int scoreValue = 10;
    public float moveSpeed = 1f;
    public float moveRange = 2f;
    public float minY = -4f;
    public float maxY = 4f;
    
    protected Rigidbody2D rb;
    protected Vector3 initialPosition;
    protected float moveTimer;
    protected bool isDead = false;
    
    protected virtual void Start()
    {
        InitializeComponents();
        InitializeEnemy();
    }
    
    protected virtual void Update()
    {
        if (!isDead && BwGameManager.Instance.currentState == BwGameManager.GameState.Playing)
        {
            HandleMovement();
            HandleSpecialBehavior();
        }
    }
    
    protected virtual void InitializeComponents()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        rb.gravityScale = 0f;
        
        if (GetComponent<Collider2D>() == null)
        {
            gameObject.AddComponent<BoxCollider2D>();
        }

        gameObject.tag = "AI";
    }
    
    protected virtual void InitializeEnemy()
    {
        initialPosition = transform.position;
        // A random starting phase keeps enemies spawned together from bobbing in step.
        moveTimer = Random.Range(0f, Mathf.PI * 2);
    }
    
    protected virtual void HandleMovement()
    {
        // 单摆运动
        moveTimer += Time.deltaTime * moveSpeed;
        // Example: moveRange 2 and initial y 3 give y between 1 and 5, and the clamp to maxY 4
        // flattens the top of each swing at 4.
        float offset = Mathf.Sin(moveTimer) * moveRange;
        float newY = initialPosition.y + offset;
        
        // 限制在游戏区域内
        newY = Mathf.Clamp(newY, minY, maxY);
        
        Vector3 newPosition = new Vector3(transform.position.x, newY, transform.position.z);
        transform.position = newPosition;
    }
    
    protected abstract void HandleSpecialBehavior();
    
    public virtual void Die()
    {
        // The guard keeps score and the level's remaining count from changing twice when several
        // hits land in one frame.
        if (isDead)
            return;
            
        isDead = true;
        
        // 播放死亡音效
        BwGameManager.Instance.PlayEnemyDeathSound();
        
        // 增加分数
        BwGameManager.Instance.AddScore(scoreValue);
        
        // 通知关卡管理器
        if (BwLevelManager.Instance != null)
        {
            BwLevelManager.Instance.OnEnemyDestroyed();
        }
        
        // 销毁敌人
        Destroy(gameObject);
    }
    
    // 检查是否还活着
    public bool IsAlive()
    {
        return !isDead;
    }
}
