/*
 * Controls the player. Arrow keys or UI buttons set a direction that FixedUpdate turns into
 * vertical velocity, clamped between minY and maxY. Left mouse clicks fire rightward player
 * arrows, limited by shootCooldown. Movement and shooting happen only while BwGameManager is
 * Playing; otherwise the body is stopped every physics step. Touching an object tagged "jiansu"
 * destroys it and ends the game through GameLose.
 */
using UnityEngine;

public class BwPlayer : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 5f;
    public float minY = -4f;
    public float maxY = 4f;
    
    [Header("射击设置")]
    public float shootCooldown = 0.3f;
    public float arrowSpeed = 15f;
    public Transform shootPoint;
    public GameObject arrowPrefab;
    
    private Rigidbody2D rb;
    private float lastShootTime;
    private int moveDirection = 0; // 1为向上，-1为向下，0为停止
    
    void Start()
    {
        InitializeComponents();
        SetupShootPoint();
    }
    
    void OnDestroy()
    {
        // 停止刚体运动
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        
        // 确保停止所有可能的 Invoke
        CancelInvoke();
    }
    
    void Update()
    {
        // Reads BwGameManager.Instance every frame, so a manager must be present in the scene.
        if (BwGameManager.Instance.currentState != BwGameManager.GameState.Playing)
        {
            // 当游戏暂停时，停止移动但保持其他状态
            if (moveDirection != 0)
            {
                moveDirection = 0;
                rb.linearVelocity = Vector2.zero;
            }
            return;
        }
        
        HandleKeyboardInput();
        HandleMouseInput();
    }
    
    /// <summary>
    /// Up takes priority when both keys are held. A direction set by a UI button stays until
    /// StopMoving is called or an arrow key is released.
    /// </summary>
    void HandleKeyboardInput()
    {
        // 键盘控制 - 上下方向键
        if (Input.GetKey(KeyCode.UpArrow))
        {
            moveDirection = 1;
        }
        else if (Input.GetKey(KeyCode.DownArrow))
        {
            moveDirection = -1;
        }
        else if (Input.GetKeyUp(KeyCode.UpArrow) || Input.GetKeyUp(KeyCode.DownArrow))
        {
            moveDirection = 0;
        }
    }
    
    void HandleMouseInput()
    {
        // 鼠标点击射击
        if (Input.GetMouseButtonDown(0))
        {
            TryShoot();
        }
    }
    
    void FixedUpdate()
    {
        if (BwGameManager.Instance.currentState == BwGameManager.GameState.Playing)
        {
            HandleMovement();
        }
        else
        {
            // 游戏暂停时停止刚体运动
            rb.linearVelocity = Vector2.zero;
        }
    }
    
    void InitializeComponents()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        rb.gravityScale = 0f;
        rb.linearDamping = 5f;
        
        // The tag is set in code, overwriting whatever tag the prefab had.
        gameObject.tag = "Player";
        
        if (GetComponent<Collider2D>() == null)
        {
            gameObject.AddComponent<BoxCollider2D>();
        }
    }
    
    void SetupShootPoint()
    {
        if (shootPoint == null)
        {
            GameObject shootPointObj = new GameObject("ShootPoint");
            shootPointObj.transform.SetParent(transform);
            // The shoot point sits half a unit to the right of the player's centre.
            shootPointObj.transform.localPosition = new Vector3(0.5f, 0f, 0f);
            shootPoint = shootPointObj.transform;
        }
    }
    
    void HandleMovement()
    {
        float moveInput = moveDirection;
        
        // moveDirection is only -1, 0 or 1, so this just tests whether it is nonzero.
        if (Mathf.Abs(moveInput) > 0.1f)
        {
            Vector2 moveVector = new Vector2(0, moveInput * moveSpeed);
            rb.linearVelocity = moveVector;
            
            // 限制在上下边界内
            Vector3 pos = transform.position;
            // The clamp runs after the velocity is set. Example: at y 4.1 with maxY 4, the player
            // is moved back to 4 while still pushing up, so it holds at the edge.
            pos.y = Mathf.Clamp(pos.y, minY, maxY);
            transform.position = pos;
        }
        else
        {
            // 确保停止移动
            rb.linearVelocity = Vector2.zero;
        }
    }
    
    public void TryShoot()
    {
        // Example: with cooldown 0.3 and the last shot at 2.0 s, a click at 2.25 s is ignored and
        // one at 2.3 s fires. lastShootTime starts at 0, so the first shot needs Time.time ≥ 0.3.
        if (BwGameManager.Instance.currentState == BwGameManager.GameState.Playing && 
            Time.time - lastShootTime >= shootCooldown)
        {
            Shoot();
        }
    }
    
    void Shoot()
    {
        if (arrowPrefab != null && shootPoint != null)
        {
            GameObject arrow = Instantiate(arrowPrefab, shootPoint.position, shootPoint.rotation);

            BwArrow arrowScript = arrow.GetComponent<BwArrow>();
            if (arrowScript != null)
            {
                arrowScript.SetArrowProperties(true); // 玩家弓箭-jiasu
            }
            
            Rigidbody2D arrowRb = arrow.GetComponent<Rigidbody2D>();
            if (arrowRb != null)
            {
                // The arrow always flies right at arrowSpeed, regardless of the player's rotation.
                arrowRb.linearVelocity = Vector2.right * arrowSpeed;
            }
            
            lastShootTime = Time.time;
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检测敌人弓箭碰撞 - 玩家碰撞到jiansu标签的弓箭时销毁
        if (other.CompareTag("jiansu"))
        {
            // GameLose returns early when already in Lose, so further hits only remove the arrows.
            Destroy(other.gameObject);
            BwGameManager.Instance.GameLose();
        }
    }
    
    // 供UI按钮调用的方法
    public void StartMovingUp()
    {
        if (BwGameManager.Instance.currentState == BwGameManager.GameState.Playing)
        {
            moveDirection = 1;
        }
    }
    
    public void StartMovingDown()
    {
        if (BwGameManager.Instance.currentState == BwGameManager.GameState.Playing)
        {
            moveDirection = -1;
        }
    }
    
    public void StopMoving()
    {
        moveDirection = 0;
    }
    
    /// <summary>
    /// Puts the player back at y 0, stops it, and clears the shot cooldown.
    /// </summary>
    public void ResetPlayer()
    {
        transform.position = new Vector3(transform.position.x, 0f, transform.position.z);
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }
        lastShootTime = 0f;
    }
}
