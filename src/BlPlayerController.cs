/*
 * Moves a kinematic 2D body left and right along the bottom of the screen, driven by the arrow
 * keys or by two on-screen buttons that are held down, and keeps it between edges worked out from
 * the main orthographic camera. Start wires the buttons, measures the bounds and begins a loop
 * that tells physics to ignore bullet colliders. Update does nothing until EnableControl is
 * called; after that it turns two shared direction flags into a displacement for each frame.
 * Button callbacks and keyboard polling write those flags, and DisableControl and ResetPosition
 * clear them. Touching a trigger tagged as an obstacle asks the game manager to end the game.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 玩家控制器 - 左右移动控制
/// </summary>
public class BlPlayerController : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 2f;
    /// <summary>
    /// World units kept free between the player's clamped edge and the camera edge, on each side.
    /// </summary>
    public float screenEdgeMargin = 0.5f;

    [Header("触摸控制")]
    public Button leftMoveButton; // 左移动按钮
    public Button rightMoveButton; // 右移动按钮

    // 屏幕边界
    private float leftBound;
    private float rightBound;
    /// <summary>
    /// Stays false until CalculateScreenBounds succeeds, and Update keeps retrying every frame
    /// while it does, for example when no main camera exists yet.
    /// </summary>
    private bool boundsCalculated = false;

    // 组件引用
    private Rigidbody2D rb;
    private Collider2D playerCollider;
        
    // 游戏状态
    private bool controlEnabled = false;

    // 移动状态
    private bool isMovingLeft = false;
    private bool isMovingRight = false;
    
    // 性能优化
    private int collisionCheckFrame = 0;
    private const int COLLISION_CHECK_INTERVAL = 5; // 每5次触发检查一次碰撞

    void Start()
    {
        // The bullet-ignoring loop started at the end of Start needs playerCollider, which this
        // call finds or creates.
        InitializeComponents();
        SetupTouchControls();
        CalculateScreenBounds();

        // 设置玩家标签
        if (string.IsNullOrEmpty(gameObject.tag) || gameObject.tag != "Player")
        {
            gameObject.tag = "Player";
        }
        
        // 启动忽略子弹碰撞协程
        StartCoroutine(IgnoreBulletCollisionsRoutine());
    }

    private void InitializeComponents()
    {
        // 获取Rigidbody2D
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // An added body is kinematic with no gravity, so it only moves where MovePlayer places
            // it.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.simulated = true;
        }
                        
        // 获取Collider2D
        playerCollider = GetComponent<Collider2D>();
        if (playerCollider == null)
        {
            var boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.isTrigger = true;
            boxCollider.size = Vector2.one;
            playerCollider = boxCollider;
        }
        else
        {
            // An existing collider is forced into trigger mode, so contacts arrive through
            // OnTriggerEnter2D instead of pushing the body.
            playerCollider.isTrigger = true;
        }
    }

    /// <summary>
    /// Hooks press, release and pointer-exit on each button, so movement lasts only while the
    /// button is held; the exit event also stops movement when the finger slides off. New entries
    /// are appended to whatever entries the button's EventTrigger already has.
    /// </summary>
    private void SetupTouchControls()
    {
        if (leftMoveButton != null)
        {
            // 添加EventTrigger组件到按钮
            var leftTrigger = leftMoveButton.gameObject.GetComponent<EventTrigger>();
            if (leftTrigger == null)
            {
                leftTrigger = leftMoveButton.gameObject.AddComponent<EventTrigger>();
            }

            // 按下事件
            var downEntry = new EventTrigger.Entry();
            downEntry.eventID = EventTriggerType.PointerDown;
            downEntry.callback.AddListener((data) => { StartMovingLeft(); });
            leftTrigger.triggers.Add(downEntry);

            // 抬起事件
            var upEntry = new EventTrigger.Entry();
            upEntry.eventID = EventTriggerType.PointerUp;
            upEntry.callback.AddListener((data) => { StopMovingLeft(); });
            leftTrigger.triggers.Add(upEntry);

            // 退出事件
            var exitEntry = new EventTrigger.Entry();
            exitEntry.eventID = EventTriggerType.PointerExit;
            exitEntry.callback.AddListener((data) => { StopMovingLeft(); });
            leftTrigger.triggers.Add(exitEntry);
        }

        if (rightMoveButton != null)
        {
            // 添加EventTrigger组件到按钮
            var rightTrigger = rightMoveButton.gameObject.GetComponent<EventTrigger>();
            if (rightTrigger == null)
            {
                rightTrigger = rightMoveButton.gameObject.AddComponent<EventTrigger>();
            }

            // 按下事件
            var downEntry = new EventTrigger.Entry();
            downEntry.eventID = EventTriggerType.PointerDown;
            downEntry.callback.AddListener((data) => { StartMovingRight(); });
            rightTrigger.triggers.Add(downEntry);

            // 抬起事件
            var upEntry = new EventTrigger.Entry();
            upEntry.eventID = EventTriggerType.PointerUp;
            upEntry.callback.AddListener((data) => { StopMovingRight(); });
            rightTrigger.triggers.Add(upEntry);

            // 退出事件
            var exitEntry = new EventTrigger.Entry();
            exitEntry.eventID = EventTriggerType.PointerExit;
            exitEntry.callback.AddListener((data) => { StopMovingRight(); });
            rightTrigger.triggers.Add(exitEntry);
        }
    }
    
    void OnDestroy()
    {
        // 清理协程
        StopAllCoroutines();
        
        // 清理事件监听
        CleanupButtonEvents();
    }
    
    /// <summary>
    /// Clears every entry on each button's EventTrigger, including entries that this class did not
    /// add.
    /// </summary>
    private void CleanupButtonEvents()
    {
        if (leftMoveButton != null)
        {
            var leftTrigger = leftMoveButton.gameObject.GetComponent<EventTrigger>();
            if (leftTrigger != null)
            {
                leftTrigger.triggers.Clear();
            }
        }
        
        if (rightMoveButton != null)
        {
            var rightTrigger = rightMoveButton.gameObject.GetComponent<EventTrigger>();
            if (rightTrigger != null)
            {
                rightTrigger.triggers.Clear();
            }
        }
    }

    void Update()
    {
        // While control is disabled, neither movement nor the periodic bound refresh runs.
        if (!controlEnabled)
            return;

        HandleKeyboardInput();

        // 处理移动
        if (isMovingLeft || isMovingRight)
        {
            ProcessMovement();
        }

        // 定期重新计算边界
        if (!boundsCalculated || (Time.frameCount % 300 == 0))
        {
            // Bounds are refreshed every 300th frame (about every five seconds at 60 fps), so a
            // change in camera size, aspect or player scale is picked up.
            CalculateScreenBounds();
        }
    }

    private void HandleKeyboardInput()
    {
        // 键盘输入
        if (Input.GetKey(KeyCode.LeftArrow))
        {
            // Pressing left also clears the right flag, so only one direction is active; the left
            // flag is cleared again on the frame the key comes up.
            if (!isMovingLeft)
            {
                isMovingLeft = true;
                isMovingRight = false;
            }
        }
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            isMovingLeft = false;
        }
        
        if (Input.GetKey(KeyCode.RightArrow))
        {
            if (!isMovingRight)
            {
                isMovingRight = true;
                isMovingLeft = false;
            }
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            isMovingRight = false;
        }
    }

    /// <summary>
    /// Left wins if both flags are set; at moveSpeed 2 and 60 fps, each frame moves the player
    /// about 0.033 units.
    /// </summary>
    private void ProcessMovement()
    {
        Vector2 movement = Vector2.zero;

        // 使用基础移动速度
        if (isMovingLeft)
        {
            movement.x = -moveSpeed * Time.deltaTime;
        }
        else if (isMovingRight)
        {
            movement.x = moveSpeed * Time.deltaTime;
        }

        if (movement != Vector2.zero)
        {
            MovePlayer(movement);
        }
    }

    // 开始向左移动
    public void StartMovingLeft()
    {
        // Start requests are dropped while control is disabled, but the Stop methods always clear
        // their flag, so releasing a button never leaves the player drifting.
        if (controlEnabled)
        {
            isMovingLeft = true;
            isMovingRight = false;
        }
    }

    // 停止向左移动
    public void StopMovingLeft()
    {
        isMovingLeft = false;
    }

    // 开始向右移动
    public void StartMovingRight()
    {
        if (controlEnabled)
        {
            isMovingRight = true;
            isMovingLeft = false;
        }
    }

    // 停止向右移动
    public void StopMovingRight()
    {
        isMovingRight = false;
    }

    /// <summary>
    /// Writes the rigidbody position directly, which teleports the kinematic body; x is clamped to
    /// the bounds and y is kept. Before any bounds are measured, both bounds are 0, which pins x at
    /// 0.
    /// </summary>
    private void MovePlayer(Vector2 movement)
    {
        Vector2 currentPosition = rb.position;
        Vector2 newPosition = currentPosition + movement;

        // 应用边界限制
        newPosition.x = Mathf.Clamp(newPosition.x, leftBound, rightBound);

        // 应用位置变化
        rb.position = newPosition;
    }

    private void CalculateScreenBounds()
    {
        Camera cam = Camera.main;
        if (cam == null)
        {
            Debug.LogError("找不到主相机！");
            // The bounds keep their old values and boundsCalculated stays false, so Update tries
            // again on the next frame.
            return;
        }

        // 计算屏幕宽度（世界坐标）
        float screenWidth = 2f * cam.orthographicSize * cam.aspect;
        
        // 玩家宽度的一半
        float playerHalfWidth = transform.localScale.x / 2f;

        // 计算左右边界
        leftBound = -screenWidth / 2f + playerHalfWidth + screenEdgeMargin;
        // Player width is taken as the local x scale. Example: orthographicSize 5 and aspect
        // 0.5625 give a width of 5.625; with scale x 1 (half width 0.5) and margin 0.5, leftBound
        // is -1.8125 and rightBound is 1.8125.
        rightBound = screenWidth / 2f - playerHalfWidth - screenEdgeMargin;
        
        boundsCalculated = true;
    }

    // 外部控制方法
    public void EnableControl()
    {
        controlEnabled = true;
    }

    public void DisableControl()
    {
        controlEnabled = false;
        // 重置移动状态
        isMovingLeft = false;
        isMovingRight = false;
    }

    public void ResetPosition()
    {
        // 重置移动状态
        isMovingLeft = false;
        isMovingRight = false;

        // 将玩家重置到屏幕底部中央
        Vector3 centerPosition = new Vector3(0, -4f, 0);
        // Moves the transform rather than the rigidbody, to x 0, y -4; the bounds are then
        // recomputed immediately instead of waiting for Update.
        transform.position = centerPosition;
        
        boundsCalculated = false;
        CalculateScreenBounds();
    }

    private System.Collections.IEnumerator IgnoreBulletCollisionsRoutine()
    {
        // 每2秒检查一次子弹碰撞
        while (true)
        {
            // Every two seconds, colliders on active objects tagged Pin are excluded from contact
            // with the player. Bullets spawned between passes rely on IgnoreBulletCollision or on
            // the tag check in OnTriggerEnter2D.
            yield return new WaitForSeconds(2f);
            
            if (playerCollider != null)
            {
                // 查找场上所有子弹
                GameObject[] bullets = GameObject.FindGameObjectsWithTag("Pin");
                foreach (GameObject bullet in bullets)
                {
                    if (bullet != null && bullet.activeInHierarchy)
                    {
                        Collider2D bulletCollider = bullet.GetComponent<Collider2D>();
                        if (bulletCollider != null)
                        {
                            // 设置忽略碰撞
                            Physics2D.IgnoreCollision(playerCollider, bulletCollider, true);
                        }
                    }
                }
            }
        }
    }
    
    // 碰撞检测
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 性能优化：减少碰撞检测频率
        collisionCheckFrame++;
        if (collisionCheckFrame % COLLISION_CHECK_INTERVAL != 0)
        {
            return;
        }
        
        // 忽略子弹
        if (other.CompareTag("Pin"))
        {
            return;
        }
        
        // 检查是否碰撞到障碍物
        if (other.CompareTag("zhangai"))
        {
            // 游戏结束
            if (BlGameManager.Instance != null)
            {
                // Only an object tagged zhangai ends the game; any other tag falls through with no
                // effect.
                BlGameManager.Instance.GameOver();
            }
            return;
        }
        
        // 如果没有匹配任何tag，不做处理
    }
    
    // 公开方法：从子弹管理器调用，忽略特定碰撞体的碰撞
    public void IgnoreBulletCollision(Collider2D bulletCollider)
    {
        if (bulletCollider != null && playerCollider != null)
        {
            // Lets bullet code exclude a new bullet immediately, instead of waiting up to two
            // seconds for the periodic pass.
            Physics2D.IgnoreCollision(playerCollider, bulletCollider, true);
        }
    }
}
