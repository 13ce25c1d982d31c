/*
 * Drives the player craft: horizontal movement from held on-screen buttons or arrow keys, dropping
 * projectiles from a fire point, a bomb stock that refills over time, and a red blink when hit.
 * Buttons and keys only set the moveLeft/moveRight flags, and FixedUpdate turns them into a
 * clamped position change. Firing spends a bomb and starts one refill coroutine that reports
 * counts to LsUIManager. Damage goes to LsGameManager, which owns lives. ResetPlayer, called from
 * LsGameManager.StartGame, restores position, bombs, colour and input.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

public class LsPlayer : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 5f;
    public float leftBoundary = -8f;
    public float rightBoundary = 8f;
    
    [Header("射击设置")]
    public GameObject depthChargePrefab;
    public Transform firePoint;
    
    [Header("控制按钮")]
    public Button leftButton;
    public Button rightButton;
    public Button fireButton;
    
    // 炸弹数量跟踪
    public int maxBombs = 5;
    /// <summary>
    /// Kept between 0 and maxBombs, because FireDepthCharge refuses at 0 and the refill loop stops
    /// at maxBombs.
    /// </summary>
    private int currentBombs;
    public float bombRegenTime = 5f;
    private Rigidbody2D rb;
    /// <summary>
    /// True while RegenerateBombs runs, so a second refill loop cannot start and double the refill
    /// rate.
    /// </summary>
    private bool isBombRegenerating = false;
    
    private float horizontalInput = 0f;
    private bool canMove = true;
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private Coroutine damageEffectCoroutine;
    private bool isBlinking = false; // 标记是否正在闪烁
    
    // 直接数字输入系统
    private bool moveLeft = false;
    /// <summary>
    /// The Start methods set one flag and clear the other. FixedUpdate checks moveLeft first if
    /// both are ever true.
    /// </summary>
    private bool moveRight = false;
    
    private void Awake()
    {
        // 获取或添加组件
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            // Only a body added here gets zero gravity and frozen rotation; an existing body keeps
            // its own settings.
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.gravityScale = 0f;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
        
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
        }
    }
    
    private void Start()
    {
        // 初始化玩家状态
        currentBombs = maxBombs;
        
        // 更新UI显示
        if (LsUIManager.Instance != null)
        {
            LsUIManager.Instance.UpdateBombDisplay(currentBombs);
        }
        
        // 创建火力点
        if (firePoint == null)
        {
            // When none is assigned, a fire point is created half a unit below the player's
            // centre, so projectiles appear under the craft.
            GameObject fp = new GameObject("FirePoint");
            fp.transform.SetParent(transform);
            fp.transform.localPosition = new Vector3(0, -0.5f, 0);
            firePoint = fp.transform;
        }

        
        // 设置按钮事件
        SetupButtons();
    }
    
    // 设置按钮事件
    private void SetupButtons()
    {
        // 添加指针按下和松开时的持续移动控制
        AddPointerHandlers(leftButton, StartMoveLeft, StopMoving);
        AddPointerHandlers(rightButton, StartMoveRight, StopMoving);
        
        // 添加开火按钮事件
        if (fireButton != null)
        {
            fireButton.onClick.RemoveAllListeners();
            fireButton.onClick.AddListener(FireDepthCharge);
        }
    }
    
    // 添加指针按下和松开时的事件处理方法 - 简化版
    private void AddPointerHandlers(Button button, UnityEngine.Events.UnityAction onDown, UnityEngine.Events.UnityAction onUp)
    {
        if (button == null) return;
        
        // 确保按钮设置了正确的属性
        Image buttonImage = button.GetComponent<Image>();
        if (buttonImage != null)
        {
            // The Image must be a raycast target for the EventSystem to deliver pointer events to
            // this button.
            buttonImage.raycastTarget = true;
        }
        
        // 确保按钮有EventTrigger组件
        EventTrigger trigger = button.gameObject.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = button.gameObject.AddComponent<EventTrigger>();
        }
        
        // 清除现有的所有事件
        trigger.triggers.Clear();
        
        // 添加指针按下事件
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
        // Clearing the triggers first keeps repeated setup from stacking handlers. PointerExit
        // also counts as a release, so sliding a finger off the button stops movement.
        pointerDownEntry.eventID = EventTriggerType.PointerDown;
        pointerDownEntry.callback.AddListener((data) => { onDown(); });
        trigger.triggers.Add(pointerDownEntry);
        
        // 添加指针松开事件
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
        pointerUpEntry.eventID = EventTriggerType.PointerUp;
        pointerUpEntry.callback.AddListener((data) => { onUp(); });
        trigger.triggers.Add(pointerUpEntry);
        
        // 添加指针退出事件（确保手指/鼠标移出按钮区域时也停止移动）
        EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry();
        pointerExitEntry.eventID = EventTriggerType.PointerExit;
        pointerExitEntry.callback.AddListener((data) => { onUp(); });
        trigger.triggers.Add(pointerExitEntry);
    }
    
    // 开始向左移动
    public void StartMoveLeft()
    {
        moveLeft = true;
        moveRight = false;
    }
    
    // 开始向右移动
    public void StartMoveRight()
    {
        moveRight = true;
        moveLeft = false;
    }
    
    // 停止移动
    public void StopMoving()
    {
        moveLeft = false;
        moveRight = false;
    }
    
    private void Update()
    {
        // 检查游戏是否正在进行
        if (LsGameManager.Instance == null || !LsGameManager.Instance.IsGamePlaying())
        {
            // Only keyboard reading stops outside a round. Flags set by the buttons still reach
            // FixedUpdate, which has no state check.
            return;
        }
        
        // 处理键盘输入（PC测试用）
        HandleKeyboardInput();
    }
    
    // 使用FixedUpdate处理物理相关的移动
    private void FixedUpdate()
    {
        // 确保刚体存在
        if (rb == null)
        {
            rb = GetComponent<Rigidbody2D>();
            // Without a body, movement is skipped. A body found late gets the same settings Awake
            // gives an added one.
            if (rb == null) return;
            rb.gravityScale = 0f;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }
        
        // 计算水平移动方向
        float moveDirection = 0;
        if (moveLeft)
        {
            moveDirection = -1.0f;
        }
        else if (moveRight)
        {
            moveDirection = 1.0f;
        }
        
        // 直接应用移动
        if (moveDirection != 0 && canMove)
        {
            // 直接计算新位置
            Vector3 currentPosition = transform.position;
            currentPosition.x += moveDirection * moveSpeed * Time.fixedDeltaTime;
            // The position is written directly rather than through velocity. Each step moves
            // moveSpeed × fixedDeltaTime, e.g. 5 × 0.02 = 0.1 units at the default 50 Hz, then
            // clamps x to [leftBoundary, rightBoundary].
            currentPosition.x = Mathf.Clamp(currentPosition.x, leftBoundary, rightBoundary);
            transform.position = currentPosition;
        }
    }
    
    private void HandleKeyboardInput()
    {
        // 键盘输入
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            moveLeft = true;
            moveRight = false;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            moveRight = true;
            moveLeft = false;
        }
        
        // A key release clears only its own flag, so letting go of Left after Right was pressed
        // keeps the rightward move.
        if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            moveLeft = false;
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            moveRight = false;
        }
        
        // 空格键开火
        if (Input.GetKeyDown(KeyCode.Space))
        {
            FireDepthCharge();
        }
    }
    
    // 开火方法
    public void FireDepthCharge()
    {
        // 检查是否有炸弹可用
        if (currentBombs <= 0)
        {
            // With no bombs left, the shot is dropped without feedback.
            return;
        }
        
        // 创建深水炸弹
        if (depthChargePrefab == null)
        {
            return; // 简化错误处理
        }
        
        // firePoint is assigned in Start when left empty, so this relies on Start having run.
        GameObject depthCharge = Instantiate(depthChargePrefab, firePoint.position, Quaternion.identity);
        currentBombs--;
        
        // 更新UI显示
        if (LsUIManager.Instance != null)
        {
            LsUIManager.Instance.UpdateBombDisplay(currentBombs);
        }
        
        // 播放射击音效
        PlayFireSound();
        
        // 启动回充协程（如果尚未回充）
        if (currentBombs < maxBombs && !isBombRegenerating)
        {
            // Firing three times from 5 leaves 2. The single loop then adds one bomb every 5 s and
            // is full again after 15 s.
            StartCoroutine(RegenerateBombs());
        }
    }
    
    // 炸弹回充协程
    private IEnumerator RegenerateBombs()
    {
        isBombRegenerating = true;
        
        while (currentBombs < maxBombs)
        {
            yield return new WaitForSeconds(bombRegenTime);
            // Each bomb returns a full bombRegenTime after the wait begins, because the loop waits
            // before incrementing.
            currentBombs++;
            
            // 更新UI显示
            if (LsUIManager.Instance != null)
            {
                LsUIManager.Instance.UpdateBombDisplay(currentBombs);
            }
        }
        
        isBombRegenerating = false;
    }
    
    // 播放射击音效
    void PlayFireSound()
    {
        // 使用音频管理器播放射击音效
        if (LsAudioManager.Instance != null)
        {
            LsAudioManager.Instance.PlayFireSound();
        }
    }
    
    // 玩家受击伤害处理方法
    public void TakeDamage()
    {
        // 添加生命值减少逻辑
        if (LsGameManager.Instance != null)
        {
            // LsGameManager ignores hits outside Playing, but the blink plays either way.
            LsGameManager.Instance.PlayerTakeDamage();
        }
        
        // 播放受击效果
        PlayDamageEffect();
    }
    
    // 玩家受击闪烁效果
    void PlayDamageEffect()
    {
        // 如果已经在闪烁，不重复启动
        if (isBlinking)
        {
            // A hit during a blink neither restarts nor extends it.
            return;
        }
        
        // 停止之前的闪烁协程（如果存在）
        if (damageEffectCoroutine != null)
        {
            StopCoroutine(damageEffectCoroutine);
        }
        
        // 启动新的闪烁协程
        damageEffectCoroutine = StartCoroutine(DamageEffect());
    }
    
    // 受击特效协程 - 使用单独方法处理SpriteRenderer获取
    IEnumerator DamageEffect()
    {
        isBlinking = true; // 标记正在闪烁
        
        // 确保获取到SpriteRenderer组件
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                // 如果没有SpriteRenderer，直接退出
                isBlinking = false;
                yield break;
            }
            originalColor = spriteRenderer.color;
        }
        
        // 闪烁6次，共1.2秒
        try
        {
            // Six red/normal cycles of 0.1 s each last 1.2 s.
            for (int i = 0; i < 6; i++)
            {
                spriteRenderer.color = Color.red; // 使用简单的红色闪烁效果
                yield return new WaitForSeconds(0.1f);
                spriteRenderer.color = originalColor; // 闪烁过程中不调用恢复函数
                yield return new WaitForSeconds(0.1f);
            }
        }
        finally
        {
            // 确保总是恢复原始颜色
            if (spriteRenderer != null)
            {
                // Restores the colour and clears the flag once the loop ends or the coroutine
                // exits through an exception.
                spriteRenderer.color = originalColor;
            }
            isBlinking = false; // 无论如何都取消闪烁标记
        }
    }
    
    // 设置是否可以移动
    public void SetCanMove(bool canMove)
    {
        this.canMove = canMove;
    }
    
    // 重置玩家状态
    public void ResetPlayer()
    {
        // 重置位置
        transform.position = new Vector3(0, transform.position.y, transform.position.z);
        
        // 重置炸弹
        currentBombs = maxBombs;
        
        // 清除所有协程和计时器
        StopAllCoroutines();
        // StopAllCoroutines can end a refill or blink midway, so their flags and colour are
        // cleared by hand here.
        isBombRegenerating = false;
        isBlinking = false; // 重置闪烁标记
        
        // 重置视觉效果
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }
        
        // 允许移动并重置输入状态
        canMove = true;
        horizontalInput = 0f;
        moveLeft = false;
        moveRight = false;
        
        // 更新UI显示
        if (LsUIManager.Instance != null)
        {
            LsUIManager.Instance.UpdateBombDisplay(currentBombs);
        }
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
    }
    
    // 获取当前炸弹数量
    public int GetCurrentBombCount()
    {
        return currentBombs;
    }
    
    // 禁用时重置视觉效果和移动状态
    private void OnDisable()
    {
        // Restores the colour and clears the movement flags so a re-enabled player neither stays
        // red nor resumes an old move.
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }
        
        // 确保输入状态不会在禁用时保持
        horizontalInput = 0f;
        moveLeft = false;
        moveRight = false;
    }
}
