/*
 * Moves a 2D player car sideways along a road using on-screen buttons or the arrow keys, and
 * reacts to trigger contacts with obstacles and coins. Each input only changes targetX, which
 * MoveToPosition clamps to the road bounds. Update then eases the rigidbody toward that value and
 * tilts the sprite toward the direction of travel. A tap or key press jumps by a screen-scaled
 * step, while a held button or key slides the target at longPressSpeed per second. Nothing moves
 * or collides until EnableControl(true) is called, and that call also resets tilt, colour and the
 * target.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using System.Collections;

/// <summary>
/// 玩家控制器脚本
/// 处理玩家角色的移动、碰撞检测和道具收集
/// 专门针对移动设备（手机/平板）优化
/// 支持长按连续移动
/// </summary>
public class GlPlayerController : MonoBehaviour
{
    [SerializeField]
    private float moveSpeed = 5f;               // 移动速度 - 可在Inspector窗口调整
    
    /// <summary>
    /// Awake overwrites this when the screen adapter already exists. Together with carHalfWidth it
    /// sets the bounds MoveToPosition uses when there is no adapter.
    /// </summary>
    [SerializeField]
    private float roadWidth = 10f;              // 基础道路宽度（会根据屏幕自适应）
    [SerializeField]
    private float carHalfWidth = 0.5f;          // 基础车辆半宽
    /// <summary>
    /// This is the base step for one tap or key press. The step actually used is
    /// screenAdaptedMoveDistance, which is kept between half and twice this value.
    /// </summary>
    [SerializeField]
    private float clickMoveDistance = 1.8f;     // 基础点击移动距离（会根据屏幕自适应）
    /// <summary>
    /// Rate factor for the per-frame Lerp in SmoothMoveToTarget; larger values close the gap to
    /// targetX faster.
    /// </summary>
    [SerializeField]
    private float moveSmoothing = 15f;          // 移动平滑度
    /// <summary>
    /// Units per second that the target slides while a button or arrow key is held.
    /// </summary>
    [SerializeField]
    private float longPressSpeed = 5f;          // 长按移动速度
    [SerializeField]
    private float tiltAngle = 20f;              // 最大倾斜角度
    [SerializeField]
    private float tiltSmoothing = 8f;           // 倾斜动画平滑度

    [Header("触摸控制按钮")]
    [SerializeField]
    private Button leftButton;                  // 左移按钮
    [SerializeField]
    private Button rightButton;                 // 右移按钮
    
    // 私有变量
    private Rigidbody2D rb;                     // 2D刚体组件
    private SpriteRenderer spriteRenderer;       // 精灵渲染器
    /// <summary>
    /// Starts false, so input, movement, tilt and trigger handling all stay off until
    /// EnableControl(true) is called.
    /// </summary>
    private bool canControl = false;            // 控制开关
    private float currentTilt = 0f;             // 当前倾斜角度
    /// <summary>
    /// The position the car eases toward. Input methods change only this value, and
    /// SmoothMoveToTarget moves the rigidbody after it.
    /// </summary>
    private float targetX;                      // 目标X位置
    private bool isLeftPressed = false;         // 左键长按状态
    private bool isRightPressed = false;        // 右键长按状态
    private float screenAdaptedMoveDistance;    // 屏幕适配后的移动距离
    
    // 闪烁特效相关
    private Coroutine flashCoroutine;           // 闪烁协程引用
    /// <summary>
    /// FlashSprite saves the colour here so that a flash cut short by the next coin can be undone
    /// before a new one starts.
    /// </summary>
    private Color flashOriginalColor;           // 闪烁前的原始颜色

    /// <summary>
    /// 初始化组件
    /// </summary>
    private void Awake()
    {
        // 获取2D刚体组件
        rb = GetComponent<Rigidbody2D>();
        
        // 如果没有刚体组件，则创建并配置
        if (rb == null)
        {
            // A rigidbody added here gets gravityScale 0 so the car does not fall. A rigidbody
            // already on the object keeps its own settings.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f; // 设置重力为0，防止下落
        }
        
        // 获取精灵渲染器
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 确保有标签
        gameObject.tag = "Player";
        
        // 初始化屏幕适应
        InitializeScreenAdaptation();
    }

    /// <summary>
    /// 游戏开始时初始化
    /// </summary>
    private void Start()
    {
        // 设置按钮事件
        SetupButtonListeners();
        
        // 重置视觉效果
        ResetVisuals();
        
        // 初始化目标位置
        targetX = transform.position.x;
    }

    /// <summary>
    /// 初始化屏幕适应
    /// </summary>
    private void InitializeScreenAdaptation()
    {
        // 查找屏幕适配器
        if (GlScreenAdapter.Instance != null)
        {
            // 使用适配器提供的参数
            roadWidth = GlScreenAdapter.Instance.AdaptedRoadWidth;
            // These values replace the Inspector values, so the fallback bounds in MoveToPosition
            // also use the adapted widths.
            carHalfWidth = GlScreenAdapter.Instance.AdaptedCarHalfWidth;
            
            // 计算适配后的移动距离（保持一致的单屏移动效果）
            screenAdaptedMoveDistance = clickMoveDistance * GlScreenAdapter.Instance.ScaleFactor;
        }
        else
        {
            // 如果没有适配器，按屏幕宽度与基础宽度的比例计算
            float screenWidth = Screen.width;
            // This fallback runs when no adapter exists or its Awake has not yet set Instance. It
            // scales the step by screen width over a 1920 base.
            float baseWidth = 1920f; // 基础宽度
            float scaleFactor = screenWidth / baseWidth;
            
            // 确保缩放因子合理
            scaleFactor = Mathf.Clamp(scaleFactor, 0.5f, 2f);
            // Example: a 1080-wide screen gives 0.5625, which is inside the clamp, so the step is
            // 1.8 × 0.5625 = 1.0125. A 720-wide screen gives 0.375, which is raised to 0.5, for a
            // step of 0.9.
            screenAdaptedMoveDistance = clickMoveDistance * scaleFactor;
        }
        
        // 确保点击移动距离不会太大或太小
        screenAdaptedMoveDistance = Mathf.Clamp(screenAdaptedMoveDistance, clickMoveDistance * 0.5f, clickMoveDistance * 2.0f);
    }

    /// <summary>
    /// 设置按钮事件监听
    /// </summary>
    private void SetupButtonListeners()
    {
        // Both buttons are optional; a missing button simply gets no tap or hold handling.
        if (leftButton != null)
        {
            // 添加按钮事件监听
            leftButton.onClick.AddListener(OnLeftButtonClick);
            // 添加触摸事件监听（长按支持）
            SetupButtonEventTrigger(leftButton.gameObject, 
                () => { isLeftPressed = true; },
                () => { isLeftPressed = false; });
        }
        
        if (rightButton != null)
        {
            // One tap fires the pointer-down and pointer-up entries as well as onClick. The tap
            // therefore adds one full step plus whatever the hold slid during the press.
            rightButton.onClick.AddListener(OnRightButtonClick);
            // 添加触摸事件监听（长按支持）
            SetupButtonEventTrigger(rightButton.gameObject, 
                () => { isRightPressed = true; },
                () => { isRightPressed = false; });
        }
    }

    /// <summary>
    /// 设置按钮事件触发器
    /// </summary>
    private void SetupButtonEventTrigger(GameObject buttonObj, Action onPointerDown, Action onPointerUp)
    {
        // Reuses an EventTrigger already on the button and adds one only when none is present.
        EventTrigger trigger = buttonObj.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = buttonObj.AddComponent<EventTrigger>();
        }
        
        // 清除现有事件
        trigger.triggers.Clear();
        
        // 创建按下事件
        EventTrigger.Entry pointerDown = new EventTrigger.Entry();
        // The list was cleared just above, which drops any entries already on the trigger,
        // including ones set in the Inspector, so calling this again does not stack duplicate
        // handlers.
        pointerDown.eventID = EventTriggerType.PointerDown;
        pointerDown.callback.AddListener((data) => { onPointerDown?.Invoke(); });
        trigger.triggers.Add(pointerDown);
        
        // 创建释放事件
        EventTrigger.Entry pointerUp = new EventTrigger.Entry();
        pointerUp.eventID = EventTriggerType.PointerUp;
        pointerUp.callback.AddListener((data) => { onPointerUp?.Invoke(); });
        trigger.triggers.Add(pointerUp);
        
        // 创建退出事件（手指移出按钮区域）
        EventTrigger.Entry pointerExit = new EventTrigger.Entry();
        pointerExit.eventID = EventTriggerType.PointerExit;
        // Leaving the button counts as a release, so sliding a finger off it stops the hold even
        // without lifting.
        pointerExit.callback.AddListener((data) => { onPointerUp?.Invoke(); });
        trigger.triggers.Add(pointerExit);
    }

    /// <summary>
    /// 左按钮点击处理
    /// </summary>
    private void OnLeftButtonClick()
    {
        if (canControl)
        {
            // The step is taken from targetX rather than the current position, so quick repeated
            // taps add up before the car catches up.
            MoveToPosition(targetX - screenAdaptedMoveDistance);
        }
    }

    /// <summary>
    /// 右按钮点击处理
    /// </summary>
    private void OnRightButtonClick()
    {
        if (canControl)
        {
            MoveToPosition(targetX + screenAdaptedMoveDistance);
        }
    }

    /// <summary>
    /// 移动到指定位置
    /// </summary>
    private void MoveToPosition(float newTargetX)
    {
        // 获取适配后的移动边界
        float leftBound, rightBound;
        // Bounds are fetched on every call, so a RefreshAdaptation on the adapter takes effect
        // here at once.
        if (GlScreenAdapter.Instance != null)
        {
            (leftBound, rightBound) = GlScreenAdapter.Instance.GetMovementBoundaries();
        }
        else
        {
            leftBound = -roadWidth / 2 + carHalfWidth;
            // Example with the defaults: roadWidth 10 and carHalfWidth 0.5 give bounds of -4.5 to
            // 4.5, which keeps the whole car on the road.
            rightBound = roadWidth / 2 - carHalfWidth;
        }
        
        // Because the target is clamped rather than the car, holding past an edge just keeps the
        // target pinned there.
        targetX = Mathf.Clamp(newTargetX, leftBound, rightBound);
    }

    private void Update()
    {
        // Input runs first so this frame's new target is used by the movement and tilt steps.
        // Keyboard and button holds are read in the same frame, so their offsets add up when both
        // are used.
        if (canControl)
        {
            // 处理键盘输入（电脑端支持）
            HandleKeyboardInput();
            
            // 处理长按移动
            HandleLongPressMovement();
            
            // 平滑移动到目标位置
            SmoothMoveToTarget();
            
            // 更新倾斜效果
            UpdateTiltEffect();
        }
    }
    
    /// <summary>
    /// 处理键盘输入（电脑端支持）
    /// </summary>
    private void HandleKeyboardInput()
    {
        // 左箭头键
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            MoveToPosition(targetX - screenAdaptedMoveDistance);
        }
        // 右箭头键
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            MoveToPosition(targetX + screenAdaptedMoveDistance);
        }
        // 按住键持续移动
        else if (Input.GetKey(KeyCode.LeftArrow))
        {
            // A held key reaches these branches only on frames where GetKeyDown was false. The
            // first frame of a press makes a full step, and later frames slide by longPressSpeed ×
            // deltaTime.
            float newTargetX = targetX - longPressSpeed * Time.deltaTime;
            MoveToPosition(newTargetX);
        }
        else if (Input.GetKey(KeyCode.RightArrow))
        {
            float newTargetX = targetX + longPressSpeed * Time.deltaTime;
            MoveToPosition(newTargetX);
        }
    }
    
    /// <summary>
    /// 处理长按移动
    /// </summary>
    private void HandleLongPressMovement()
    {
        // When both buttons report pressed, left wins, because the right branch runs only
        // otherwise.
        if (isLeftPressed)
        {
            // 左键长按：持续向左移动
            float newTargetX = targetX - longPressSpeed * Time.deltaTime;
            MoveToPosition(newTargetX);
        }
        else if (isRightPressed)
        {
            // 右键长按：持续向右移动
            float newTargetX = targetX + longPressSpeed * Time.deltaTime;
            MoveToPosition(newTargetX);
        }
    }

    /// <summary>
    /// 平滑移动到目标位置
    /// </summary>
    private void SmoothMoveToTarget()
    {
        Vector2 currentPosition = rb.position;
        
        // 计算与目标的距离
        float distanceToTarget = Mathf.Abs(targetX - currentPosition.x);
        float speedFactor = moveSmoothing;
        
        // 在接近目标时加快速度
        if (distanceToTarget < 0.5f)
        {
            // Example: at 60 fps with moveSmoothing 15, the car covers about 0.24 of the gap per
            // frame, rising to 0.36 within 0.5 units of the target. Lerp clamps its factor to 1,
            // so on very long frames the car jumps straight to targetX.
            speedFactor *= 1.5f; // 接近目标时加快

        }
        
        float smoothedX = Mathf.Lerp(currentPosition.x, targetX, Time.deltaTime * speedFactor);
        // Only x changes; the current y is written back as it was.
        rb.position = new Vector2(smoothedX, currentPosition.y);
    }

    /// <summary>
    /// 更新倾斜效果
    /// </summary>
    private void UpdateTiltEffect()
    {
        // 计算倾斜方向：如果正在移动则计算方向，否则朝向目标
        float tiltDirection = 0f;
        
        Vector2 currentPosition = rb.position;
        
        // A held button sets the lean even when the target is pinned at an edge. Otherwise the car
        // leans only while it is more than 0.01 units from targetX, then relaxes to upright.
        if (isLeftPressed || isRightPressed)
        {
            // 长按时的倾斜方向
            tiltDirection = isRightPressed ? 1f : -1f;
        }
        else if (Mathf.Abs(currentPosition.x - targetX) > 0.01f)
        {
            // 点击移动时的倾斜方向
            tiltDirection = targetX > currentPosition.x ? 1f : -1f;
        }
        
        // 根据倾斜方向计算目标倾斜角度
        float tiltSmoothingFactor = tiltSmoothing;
        
        // 长按时加快倾斜动画速度
        if (isLeftPressed || isRightPressed)
        {
            tiltSmoothingFactor *= 1.8f; // 长按时加快倾斜
        }
        
        // The sign is flipped, so moving right (direction 1) leans toward -20 degrees about z.
        // While a button is held, the lean changes 1.8 times faster.
        float targetTilt = -tiltDirection * tiltAngle;
        currentTilt = Mathf.Lerp(currentTilt, targetTilt, Time.deltaTime * tiltSmoothingFactor);
        
        // 应用倾斜效果（仅在2D平面上倾斜）
        transform.rotation = Quaternion.Euler(0, 0, currentTilt);
    }

    /// <summary>
    /// 处理碰撞事件
    /// </summary>
    /// <param name="other">碰撞的对象</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Contacts are ignored while control is off, so nothing is handled before the game starts
        // or after control is withdrawn.
        if (!canControl) return;
        
        if (other.CompareTag("zhangai"))
        {
            // 碰到障碍物，游戏结束
            if (GlGameManager.Instance != null)
            {
                // 设置为红色
                if (spriteRenderer != null)
                {
                    // The car turns red before EndGame is called. Only ResetVisuals, through
                    // EnableControl(true) or OnDisable, sets it back to white.
                    spriteRenderer.color = Color.red;
                }
                
                GlGameManager.Instance.EndGame();
            }
        }
        else if (other.CompareTag("jinbi"))
        {
            // 收集道具
            if (GlGameManager.Instance != null)
            {
                // Coin collection and the flash need a game manager, but the coin object is
                // destroyed either way.
                GlGameManager.Instance.CollectCoin();
                
                // 添加闪烁动画（黄色闪烁）
                if (flashCoroutine != null)
                {
                    // A running flash is stopped and its saved colour put back first. Otherwise
                    // the new flash would save yellow as the original colour and leave the car yellow.
                    StopCoroutine(flashCoroutine);
                    if (spriteRenderer != null)
                    {
                        spriteRenderer.color = flashOriginalColor;
                    }
                }
                flashCoroutine = StartCoroutine(FlashSprite());
            }
            
            Destroy(other.gameObject); // 销毁收集的道具
        }
    }

    /// <summary>
    /// 精灵闪烁效果
    /// </summary>
    /// <returns>IEnumerator</returns>
    private IEnumerator FlashSprite()
    {
        if (spriteRenderer != null)
        {
            // 保存原始颜色
            flashOriginalColor = spriteRenderer.color;
            // The local copy keeps the colour captured when this particular flash started.
            Color originalColor = flashOriginalColor;
            
            // 设置闪烁颜色（黄色）
            spriteRenderer.color = Color.yellow;
            
            // 等待短暂时间
            yield return new WaitForSeconds(0.1f);
            
            // 恢复原始颜色
            spriteRenderer.color = originalColor;
        }
        
        // Cleared when the flash finishes, so a later coin does not stop a finished coroutine or
        // restore an old colour.
        flashCoroutine = null;
    }

    /// <summary>
    /// 重置视觉效果
    /// </summary>
    private void ResetVisuals()
    {
        // 重置倾斜角度
        transform.rotation = Quaternion.identity;
        currentTilt = 0f;
        
        // 重置按钮状态
        isLeftPressed = false;
        // Clearing the hold flags and re-anchoring targetX on the current x stops a restart from
        // continuing an old hold or drifting back to an old target.
        isRightPressed = false;
        
        // 重置目标位置
        targetX = transform.position.x;
        
        // 重置精灵颜色
        if (spriteRenderer != null)
        {
            // White is always restored here, which clears both the red from a crash and any yellow
            // left by a flash.
            spriteRenderer.color = Color.white;
        }
    }

    /// <summary>
    /// 启用或禁用控制
    /// </summary>
    /// <param name="enable">true启用控制，false禁用</param>
    public void EnableControl(bool enable)
    {
        // Enabling resets the visuals for a new run. Disabling clears only the hold flags and
        // leaves position, tilt and colour as they are, so a crash stays red and tilted.
        canControl = enable;
        
        if (enable)
        {
            // 恢复视觉状态
            ResetVisuals();
        }
        else
        {
            isLeftPressed = false;
            isRightPressed = false;
        }
    }

    /// <summary>
    /// 禁用时清理资源
    /// </summary>
    private void OnDisable()
    {
        if (flashCoroutine != null)
        {
            // The flash is stopped before ResetVisuals so it cannot later write its saved colour
            // back over the white.
            StopCoroutine(flashCoroutine);
            flashCoroutine = null;
        }
        
        ResetVisuals();
    }
}
