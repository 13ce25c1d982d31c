/*
 * Moves a 2D player sprite inside the orthographic camera view, driven by the mouse or an
 * on-screen joystick, and settles trigger contacts with enemy fish. Each unpaused frame, Update
 * runs HandleMouseInput, then HandleVirtualJoystickInput, then MovePlayer. The two input handlers
 * only write targetPosition, and MovePlayer steps the transform toward it at moveSpeed. The mouse
 * handler sets isMousePressed, and the joystick handler reads it in the same frame and skips its
 * work while it is set. Every target is clamped to the minX..maxY bounds. These bounds come from
 * the camera size minus the sprite's half extents.
 */
using UnityEngine;

public class dyPlayerFish : MonoBehaviour
{
    public float moveSpeed = 3f;                // 移动速度

    [Header("鼠标控制设置(Windows)")]
    public bool enableMouseControl = true;      // 启用鼠标控制

    [Header("虚拟摇杆控制")]
    public DaVirtualJoystick virtualJoystick;   // 虚拟摇杆引用

    /// <summary>
    /// World point the fish is moving toward, with z kept at 0. Both input handlers write it, and
    /// Start and ResetPlayer reset it.
    /// </summary>
    private Vector3 targetPosition;
    /// <summary>
    /// Reused scratch vector for the joystick handler. It keeps its last value after the stick is
    /// released.
    /// </summary>
    private Vector3 moveDirection = Vector3.zero;   // 虚拟摇杆的移动方向
    
    public bool mouseFollowMode = false;        // 是否启用鼠标跟随玩家模式

    // 玩家鱼的组件
    public SpriteRenderer fishSprite;           // 鱼的精灵渲染器
    public Sprite[] fishSprites;               // 对应各等级的鱼图片
    
    // 画面边界
    private Camera mainCamera;
    /// <summary>
    /// Until UpdateScreenBounds runs with a camera these are all 0, so every clamp would pin the
    /// target to the origin.
    /// </summary>
    private float minX, maxX, minY, maxY;
    
    // 触摸状态跟踪
    private bool isMousePressed = false;
    
    void Start()
    {
        // 初始化组件
        if (fishSprite == null)
        {
            fishSprite = GetComponent<SpriteRenderer>();
            if (fishSprite == null)
            {
                Debug.LogError("未找到SpriteRenderer组件");
            }
        }
        
        // 检查图片数组
        if (fishSprites == null || fishSprites.Length == 0)
        {
            Debug.LogError("鱼的精灵图片未设置");
        }
        
        // 获取主摄像机
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            UpdateScreenBounds();
        }
        else
        {
            Debug.LogError("未找到主摄像机");
        }
        
        // 初始化虚拟摇杆引用
        if (virtualJoystick == null)
        {
            virtualJoystick = FindObjectOfType<DaVirtualJoystick>();
            if (virtualJoystick == null)
            {
                Debug.LogWarning("未找到虚拟摇杆控制器，请在Inspector中指定virtualJoystick");
            }
        }
        
        // 初始化时重置玩家位置到屏幕中心
        transform.position = Vector3.zero;
        // Matching the target to the position keeps MovePlayer from drifting on the first frame.
        targetPosition = transform.position;
    }
    
    // 更新屏幕边界（处理分辨率变化）
    void UpdateScreenBounds()
    {
        if (mainCamera == null) return;
        
        // 考虑摄像机的正交尺寸，确保角色完全在屏幕内
        float cameraHeight = mainCamera.orthographicSize;
        // Multiplication comes first, so the int screen sizes are divided as floats. For example,
        // size 5 on a 1920x1080 screen gives a half-width of 5*1920/1080 ≈ 8.89.
        float cameraWidth = cameraHeight * Screen.width / Screen.height;
        
        // 计算角色尺寸的一半，确保角色边缘不会超出屏幕
        float characterWidth = fishSprite != null ? fishSprite.bounds.extents.x : 0.5f;
        float characterHeight = fishSprite != null ? fishSprite.bounds.extents.y : 0.5f;
        
        // 设置边界，考虑角色尺寸
        minX = -cameraWidth + characterWidth;
        maxX = cameraWidth - characterWidth;
        minY = -cameraHeight + characterHeight;
        maxY = cameraHeight - characterHeight;
    }    // Update is called once per frame
    void Update()
    {
        // 如果游戏暂停，不处理移动
        if (Time.timeScale == 0) return;
        
        // 如果摄像机改变，更新边界
        if (mainCamera == null)
        {
            // A camera that appears later is picked up here, and bounds are computed once for it.
            mainCamera = Camera.main;
            if (mainCamera == null) return;
            UpdateScreenBounds();
        }
        
        // The order matters. The mouse handler decides isMousePressed before the joystick handler
        // checks it, and MovePlayer consumes whatever target the two left behind.
        HandleMouseInput();
        HandleVirtualJoystickInput();
        MovePlayer();
    }
    
    // 处理鼠标输入
    void HandleMouseInput()
    {
        if (!enableMouseControl || mainCamera == null) return;
        
        // 模式1：鼠标跟随模式
        if (mouseFollowMode)
        {
            // Follow mode chases the cursor every frame with no button held, and it never sets
            // isMousePressed.
            Vector3 mousePos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            // ScreenToWorldPoint carries the camera's z, so it is flattened back onto the play
            // plane.
            mousePos.z = 0;
            
            // 限制鼠标目标位置在画面内
            float limitedX = Mathf.Clamp(mousePos.x, minX, maxX);
            float limitedY = Mathf.Clamp(mousePos.y, minY, maxY);
            targetPosition = new Vector3(limitedX, limitedY, 0);
        }
        // 模式2：点击移动模式 (鱼吃鱼游戏中的标准操作)
        else
        {
            // A nonzero stick direction counts as active and overrides a held mouse button.
            bool joystickActive = virtualJoystick != null && virtualJoystick.InputDirection.sqrMagnitude > 0f;
            bool mousePressed = Input.GetMouseButton(0) && !joystickActive;
            bool mouseUp = Input.GetMouseButtonUp(0);
            
            // 当鼠标按下时进行处理
            if (mousePressed)
            {
                isMousePressed = true;
                
                // 实时更新鼠标位置，确保流畅的跟随
                Vector3 mousePos = mainCamera.ScreenToWorldPoint(Input.mousePosition);
                mousePos.z = 0;
                
                // 限制目标位置在屏幕边界内
                float limitedX = Mathf.Clamp(mousePos.x, minX, maxX);
                float limitedY = Mathf.Clamp(mousePos.y, minY, maxY);
                targetPosition = new Vector3(limitedX, limitedY, 0);
            }
            // 当鼠标松开时重置状态
            else if (mouseUp || joystickActive)
            {
                isMousePressed = false;
            }
        }
    }
    
    // 处理虚拟摇杆输入
    void HandleVirtualJoystickInput()
    {
        // 如果启用了鼠标控制且鼠标正在按下，则优先使用鼠标控制
        if (enableMouseControl && isMousePressed) return;
        
        // Without a joystick the fish only responds to the mouse.
        if (virtualJoystick == null) return;
        
        // 获取虚拟摇杆的输入方向
        Vector2 joystickDirection = virtualJoystick.InputDirection;
        
        // 如果摇杆有输入
        if (joystickDirection.magnitude > 0f)
        {
            // 标准化方向向量
            Vector2 normalizedDirection = joystickDirection.normalized;
            
            // 设置移动方向（2D平面上的方向）
            moveDirection.Set(normalizedDirection.x, normalizedDirection.y, 0f);
            
            // 根据摇杆方向翻转鱼
            if (normalizedDirection.x != 0f)
            {
                // Any nonzero x flips the fish, even a nearly vertical push.
                transform.localScale = new Vector3(normalizedDirection.x > 0 ? 1 : -1, 1, 1);
            }
            
            // 基于虚拟摇杆方向计算目标位置
            Vector3 targetPos = transform.position + moveDirection * moveSpeed * Time.deltaTime;
            
            // 限制目标位置在屏幕边界内
            float limitedX = Mathf.Clamp(targetPos.x, minX, maxX);
            float limitedY = Mathf.Clamp(targetPos.y, minY, maxY);
            targetPosition = new Vector3(limitedX, limitedY, 0);
        }
    }
    
    // 移动玩家
    void MovePlayer()
    {
        // 移动到目标位置
        if (Vector3.Distance(transform.position, targetPosition) > 0.01f)
        {
            // 使用MoveTowards并乘以Time.deltaTime确保平滑移动
            transform.position = Vector3.MoveTowards(transform.position, targetPosition, moveSpeed * Time.deltaTime);
            
            // 根据移动方向翻转鱼
            float xDifference = targetPosition.x - transform.position.x;
            if (Mathf.Abs(xDifference) > 0.1f)
            {
                // 向右移动时，确保鱼朝右
                // 向左移动时，确保鱼朝左
                transform.localScale = new Vector3(xDifference > 0 ? 1 : -1, 1, 1);
            }
        }
    }
    
    /// <summary>
    /// A level equal to the player's counts as edible. If the enemy component or the game manager
    /// is missing, the contact is ignored.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否碰到带zhangai标签的敌方鱼
        if (other.CompareTag("zhangai"))
        {
            // 获取敌方鱼的等级
            dyEnemyFish enemyFish = other.GetComponent<dyEnemyFish>();
            // Both references are needed to compare levels and to report the outcome.
            if (enemyFish != null && dyGameManager.Instance != null)
            {
                // 如果敌方鱼等级大于玩家等级，则判定失败
                if (enemyFish.fishLevel > dyGameManager.Instance.playerLevel)
                {
                    // 触发游戏结束
                    dyGameManager.Instance.GameOver();
                }
                else // 玩家可以吃掉敌方鱼
                {
                    // 播放吃鱼音效
                    if (dySoundManager.Instance != null)
                    {
                        dySoundManager.Instance.PlayEatSound();
                    }
                    
                    // 增加分数
                    dyGameManager.Instance.AddScore(enemyFish.fishLevel);
                    
                    // 销毁敌方鱼
                    Destroy(other.gameObject);
                }
            }
        }
    }
    
    // 更新玩家鱼的等级图片
    public void UpdateLevel(int level)
    {
        // Levels are 1-based. Level 3 uses fishSprites[2], and levels outside 1..Length leave the
        // sprite unchanged.
        if (fishSprite != null && fishSprites != null && level > 0 && level <= fishSprites.Length)
        {
            fishSprite.sprite = fishSprites[level - 1];
        }
    }
    
    // 重置玩家状态
    public void ResetPlayer()
    {
        // 重置为第1级鱼
        UpdateLevel(1);
        
        // 重置位置到屏幕中央
        transform.position = Vector3.zero;
        // Clearing the target keeps MovePlayer from pulling the fish back toward where it was
        // before the reset.
        targetPosition = Vector3.zero;
        
        // 重置鼠标状态
        isMousePressed = false;
        
        // 重置虚拟摇杆
        if (virtualJoystick != null)
        {
            // Clearing the stick stops it from immediately setting a new target.
            virtualJoystick.ResetJoystick();
        }
    }
    
    // Canvas尺寸变化时更新边界
    void OnRectTransformDimensionsChange()
    {
        // Recomputes the bounds from the current camera and sprite. The call returns early if
        // Start has not yet found a camera.
        UpdateScreenBounds();
    }
}
