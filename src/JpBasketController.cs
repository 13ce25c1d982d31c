/*
 * Moves a player basket left and right from the arrow keys or held UI buttons, and catches the
 * nearest apple in its range on Space or a catch call. Apples are registered and unregistered
 * through OnAppleEnter and OnAppleExit, which fill a set that TryCatchApple searches by squared
 * distance. Movement is gated by canMove plus two direction flags, and Update reads input before
 * it moves, so a press takes effect in the same frame. After a catch the manager runs
 * PlayCatchAnimation, which freezes movement, shakes the basket and apple together and slides both
 * down. It then calls ResetPosition to restore the start point and movement.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 接苹果游戏篮子控制器
/// 负责处理玩家的移动输入和接苹果逻辑
/// </summary>
public class JpBasketController : MonoBehaviour
{
    [Header("移动设置")]
    [SerializeField] private float moveSpeed = 8f;
    /// <summary>
    /// x is the left limit and y the right limit for the basket's world x; HandleMovement clamps to
    /// them, and SetMoveBounds replaces them.
    /// </summary>
    [SerializeField] private Vector2 moveBounds = new Vector2(-8f, 8f);
    
    [Header("动画设置")]
    [SerializeField] private float swingDistance = 2f;
    /// <summary>
    /// One swing sequence lasts this long and contains two complete left-right cycles of the sine
    /// offset.
    /// </summary>
    [SerializeField] private float swingDuration = 0.5f;
    [SerializeField] private float exitSpeed = 10f;
    /// <summary>
    /// The exit slide lasts exitDistance / exitSpeed seconds, 12 / 10 = 1.2 s with these defaults,
    /// so exitSpeed must be above zero for the slide to finish.
    /// </summary>
    [SerializeField] private float exitDistance = 12f;
    
    [Header("初始位置")]
    [SerializeField] private Vector3 initialPosition = new Vector3(0, -4, 0);
    
    // 私有变量
    private Collider2D basketCollider;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Cleared by PlayCatchAnimation and EnableMovement(false), and set again by ResetPosition and
    /// EnableMovement(true); while it is false, Update neither reads the arrow keys nor moves.
    /// </summary>
    private bool canMove = true;
    /// <summary>
    /// The direction flags persist between frames, so movement continues while a key or button is
    /// held; if both flags are set, left wins.
    /// </summary>
    private bool isMovingLeft = false;
    private bool isMovingRight = false;
    private JpGameManager gameManager;
    
    // 存储在范围内的苹果
    private HashSet<JpAppleController> applesInRange = new HashSet<JpAppleController>();

    /// <summary>
    /// 初始化组件和设置
    /// </summary>
    private void Awake()
    {
        // 获取必要组件
        basketCollider = GetComponent<Collider2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 获取游戏管理器引用
        gameManager = JpGameManager.Instance;
        
        // 初始化篮子设置
        InitializeBasket();
    }

    /// <summary>
    /// 游戏开始时重置位置
    /// </summary>
    private void Start()
    {
        // 确保篮子在Awake完成后初始化
        if (gameManager == null)
        {
            // The manager's Awake may run after this one, which leaves Instance null in Awake;
            // looking it up again here retries, and HandleSpaceKeyInput still tolerates null.
            gameManager = JpGameManager.Instance;
        }
        
        // 强制重置篮子位置到初始点
        ResetPosition();
    }

    /// <summary>
    /// 每帧更新，处理输入和移动
    /// </summary>
    private void Update()
    {
        // Input is read before moving, so a press seen this frame already moves the basket this
        // frame.
        HandleKeyboardInput();
        HandleSpaceKeyInput();
        
        if (canMove && (isMovingLeft || isMovingRight))
        {
            HandleMovement();
        }
    }

    /// <summary>
    /// 初始化篮子设置
    /// </summary>
    private void InitializeBasket()
    {
        // 设置碰撞器为触发器
        if (basketCollider != null)
        {
            // As a trigger, the basket reports overlaps as trigger events and does not push
            // falling apples physically.
            basketCollider.isTrigger = true;
        }
        
        // 确保标签设置正确
        if (!gameObject.CompareTag("Player"))
        {
            gameObject.tag = "Player";
        }
        
        // 确保渲染层级正确（在背景上方）
        if (spriteRenderer != null)
        {
            spriteRenderer.sortingOrder = 10;
        }
    }

    /// <summary>
    /// 处理键盘输入（保留键盘支持用于测试）
    /// </summary>
    private void HandleKeyboardInput()
    {
        // 移动输入处理（键盘）
        if (!canMove) return;
        
        // 检测键盘输入
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            // GetKeyDown and GetKeyUp fire once per press and release, so each flag holds between
            // them. While canMove is false both are skipped, but every place that turns canMove
            // off also clears the flags, so a missed release cannot leave the basket sliding. A
            // key still held when movement returns needs a new press.
            isMovingLeft = true;
        }
        else if (Input.GetKeyUp(KeyCode.LeftArrow))
        {
            isMovingLeft = false;
        }
        
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            isMovingRight = true;
        }
        else if (Input.GetKeyUp(KeyCode.RightArrow))
        {
            isMovingRight = false;
        }
    }

    /// <summary>
    /// 处理空格键输入 - 支持连续抓取模式
    /// </summary>
    private void HandleSpaceKeyInput()
    {
        if (Input.GetKeyDown(KeyCode.Space))
        {
            // Space does nothing without a manager, and it only catches while the state is Playing
            // and the game is running. That excludes pause and the manager's catch sequence, which
            // sets running to false.
            if (gameManager == null) return;
            
            // 检查游戏是否正在运行
            if (gameManager.CurrentState == JpGameManager.GameState.Playing && 
                gameManager.IsGameRunning)
            {
                TryCatchApple();
            }
        }
    }

    /// <summary>
    /// 开始向左移动（供UI按钮调用）
    /// </summary>
    public void StartMoveLeft()
    {
        if (canMove)
        {
            // Start requests are refused while movement is disabled, but the stop methods clear
            // their flag unconditionally, so a button release is never lost.
            isMovingLeft = true;
        }
    }
    
    /// <summary>
    /// 停止向左移动（供UI按钮调用）
    /// </summary>
    public void StopMoveLeft()
    {
        isMovingLeft = false;
    }
    
    /// <summary>
    /// 开始向右移动（供UI按钮调用）
    /// </summary>
    public void StartMoveRight()
    {
        if (canMove)
        {
            isMovingRight = true;
        }
    }
    
    /// <summary>
    /// 停止向右移动（供UI按钮调用）
    /// </summary>
    public void StopMoveRight()
    {
        isMovingRight = false;
    }

    /// <summary>
    /// 处理篮子移动
    /// </summary>
    private void HandleMovement()
    {
        // moveInput ends as -1, 0 or 1; when both flags are set the left branch is taken first.
        float moveInput = 0f;
        
        if (isMovingLeft)
        {
            moveInput = -1f;
        }
        else if (isMovingRight)
        {
            moveInput = 1f;
        }
        
        if (Mathf.Abs(moveInput) > 0.1f)
        {
            // 计算新位置
            float newX = transform.position.x + (moveInput * moveSpeed * Time.deltaTime);
            
            // 限制在移动范围内
            newX = Mathf.Clamp(newX, moveBounds.x, moveBounds.y);
            
            // 更新篮子位置
            Vector3 newPosition = transform.position;
            // Example: with moveSpeed 8 and a 0.02 s frame the basket moves 0.16 units; moving
            // right from x = 7.9 gives 8.06, which is clamped to the right bound 8.
            newPosition.x = newX;
            // Only x changes; y and z are copied from the current position, so the basket keeps
            // its height.
            transform.position = newPosition;
        }
    }

    /// <summary>
    /// 设置篮子位置
    /// </summary>
    /// <param name="position"> 新位置 </param>
    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }

    /// <summary>
    /// 重置篮子到初始位置
    /// </summary>
    public void ResetPosition()
    {
        SetPosition(initialPosition);
        // Restoring canMove here is what frees the basket after PlayCatchAnimation, which leaves
        // it false. Clearing the direction flags means nothing moves until a new press.
        canMove = true;
        isMovingLeft = false;
        isMovingRight = false;
        // 不要清理applesInRange，让游戏继续
    }

    /// <summary>
    /// 设置移动边界
    /// </summary>
    /// <param name="leftBound"> 左边界 </param>
    /// <param name="rightBound"> 右边界 </param>
    public void SetMoveBounds(float leftBound, float rightBound)
    {
        moveBounds = new Vector2(leftBound, rightBound);
    }

    /// <summary>
    /// 当有苹果进入接取范围时调用
    /// </summary>
    /// <param name="apple"> 进入范围的苹果 </param>
    public void OnAppleEnter(JpAppleController apple)
    {
        // Because this is a set, a repeated enter for the same apple is a no-op, and OnAppleExit
        // for an apple not in the set does nothing.
        applesInRange.Add(apple);
    }

    /// <summary>
    /// 当苹果离开接取范围时调用
    /// </summary>
    /// <param name="apple"> 离开范围的苹果 </param>
    public void OnAppleExit(JpAppleController apple)
    {
        applesInRange.Remove(apple);
    }
    
    /// <summary>
    /// 尝试接住苹果 - 支持连续抓取多个苹果
    /// </summary>
    public void TryCatchApple()
    {
        // At most one apple is caught per call, the closest one; the others stay in the set for
        // later presses.
        if (applesInRange.Count > 0)
        {
            // 获取最近的苹果
            JpAppleController apple = GetClosestApple();
            // The result is null when every entry is null or destroyed. If TryGetCaught returns
            // false, the apple stays in the set.
            if (apple != null)
            {
                // 使用TryGetCaught方法防止重复抓取
                if (apple.TryGetCaught())
                {
                    // 成功抓取后从范围中移除
                    applesInRange.Remove(apple);
                }
            }
        }
    }
    
    /// <summary>
    /// 获取距离篮子最近的苹果
    /// </summary>
    /// <returns> 最近的苹果控制器 </returns>
    private JpAppleController GetClosestApple()
    {
        if (applesInRange.Count == 0) return null;
        
        JpAppleController closestApple = null;
        float closestDistance = float.MaxValue;
        Vector3 basketPosition = transform.position;
        
        foreach (JpAppleController apple in applesInRange)
        {
            // Unity's overloaded equality makes apples destroyed while still in the set compare
            // equal to null, so they are skipped.
            if (apple == null) continue;
            
            // Squared distance keeps the same ordering as real distance without a square root. For
            // example, apples 3 and 4 units away compare as 9 and 16, so the first wins. With
            // equal distances the strict less-than keeps whichever apple the set yields first.
            float distance = (apple.transform.position - basketPosition).sqrMagnitude;
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestApple = apple;
            }
        }
        
        return closestApple;
    }
    
    /// <summary>
    /// 播放接苹果动画 - 左右晃动时带着苹果移出画面
    /// </summary>
    /// <param name="apple"> 被接住的苹果 </param>
    /// <returns> 动画协程 </returns>
    public IEnumerator PlayCatchAnimation(JpAppleController apple)
    {
        // Movement stays disabled after this coroutine ends; the manager's ResetPosition call
        // afterward turns it back on.
        canMove = false;
        isMovingLeft = false;
        isMovingRight = false;
        
        // 执行带苹果的左右晃动动画
        yield return StartCoroutine(SwingAnimationWithApple(apple));
        
        // 执行带苹果的退场动画
        yield return StartCoroutine(ExitAnimationWithApple(apple));
    }
    
    /// <summary>
    /// 角色+苹果左右晃动动画 - 原地晃动
    /// </summary>
    /// <param name="apple"> 被接住的苹果 </param>
    /// <returns> 动画协程 </returns>
    private IEnumerator SwingAnimationWithApple(JpAppleController apple)
    {
        float elapsedTime = 0f;
        // With the center at the origin, each offset equals the object's world position, so the
        // swing oscillates around where the basket and apple were when it began.
        Vector3 centerPosition = Vector3.zero; // 中心位置
        Vector3 basketOffset = transform.position - centerPosition; // 篮子相对于中心的偏移
        // The apple is read here without a null check, so it must exist when the swing starts; the
        // later checks cover it being destroyed mid-animation.
        Vector3 appleOffset = apple.transform.position - centerPosition; // 苹果相对于中心的偏移
        
        // 原地快速的左右摇晃
        while (elapsedTime < swingDuration)
        {
            elapsedTime += Time.deltaTime;
            // Progress can pass 1 on the last frame; the snap after the loop corrects that.
            // Example with swingDistance 2: at progress 0.125 the offset is sin(pi/2)*2 = +2, at
            // 0.375 it is -2, and at 0.5 and 1 it is back to 0.
            float progress = elapsedTime / swingDuration;
            
            // 快速摇晃效果 - 在持续时间内往返两次
            float swingOffset = Mathf.Sin(progress * Mathf.PI * 4f) * swingDistance;
            
            // 设置篮子位置 - 中心位置 + 偏移 + 摇晃
            transform.position = centerPosition + basketOffset + Vector3.right * swingOffset;
            
            // 如果苹果还存在，让苹果跟随同样的摇晃偏移
            if (apple != null)
            {
                apple.transform.position = centerPosition + appleOffset + Vector3.right * swingOffset;
            }
            
            // Yielding null waits one frame, so the motion advances by Time.deltaTime each frame.
            yield return null;
        }
        
        // 恢复到中心位置 + 初始偏移
        transform.position = centerPosition + basketOffset;
        if (apple != null)
        {
            apple.transform.position = centerPosition + appleOffset;
        }
    }

    /// <summary>
    /// 角色+苹果退场动画 - 带着苹果向下移出画面
    /// </summary>
    /// <param name="apple"> 被接住的苹果 </param>
    /// <returns> 动画协程 </returns>
    private IEnumerator ExitAnimationWithApple(JpAppleController apple)
    {
        Vector3 basketStartPosition = transform.position;
        // A missing apple gets a zero start point that is never used, since every write to the
        // apple is guarded.
        Vector3 appleStartPosition = apple != null ? apple.transform.position : Vector3.zero;
        
        // 两个物体向下移动相同的距离
        Vector3 basketExitPosition = basketStartPosition + Vector3.down * exitDistance;
        Vector3 appleExitPosition = appleStartPosition + Vector3.down * exitDistance;
        
        float elapsedTime = 0f;
        float duration = exitDistance / exitSpeed; // 根据退场速度和距离计算持续时间
        
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // SmoothStep clamps progress to 0..1 and eases in and out, so both ends move slowly.
            // At progress 0.5 both objects are halfway, 6 units down with the default distance.
            float progress = elapsedTime / duration;
            
            // 使用平滑插值移动，两个物体保持同步
            float smoothProgress = Mathf.SmoothStep(0f, 1f, progress);
            
            // 让篮子向下移动
            transform.position = Vector3.Lerp(basketStartPosition, basketExitPosition, smoothProgress);
            
            // 如果苹果还存在，让苹果跟随篮子同步移动
            if (apple != null)
            {
                apple.transform.position = Vector3.Lerp(appleStartPosition, appleExitPosition, smoothProgress);
            }
            
            yield return null;
        }
        
        // 确保最终位置正确
        transform.position = basketExitPosition;
        if (apple != null)
        {
            apple.transform.position = appleExitPosition;
        }
    }

    /// <summary>
    /// 启用或禁用篮子移动
    /// </summary>
    /// <param name="enable"> 是否启用移动 </param>
    public void EnableMovement(bool enable)
    {
        canMove = enable;
        
        if (!enable)
        {
            // Clearing the flags means re-enabling movement does not resume a direction left over
            // from before the disable.
            isMovingLeft = false;
            isMovingRight = false;
        }
    }

    /// <summary>
    /// 获取当前接取范围内苹果数量
    /// </summary>
    /// <returns> 接取范围内的苹果数量 </returns>
    public int GetApplesInRangeCount()
    {
        return applesInRange.Count;
    }

    /// <summary>
    /// 清理接取范围内的苹果（游戏结束时调用）
    /// </summary>
    public void ClearApplesInRange()
    {
        applesInRange.Clear();
    }

    /// <summary>
    /// 设置移动速度
    /// </summary>
    /// <param name="speed"> 新的移动速度 </param>
    public void SetMoveSpeed(float speed)
    {
        // Negative speeds become 0, which stops movement instead of reversing it.
        moveSpeed = Mathf.Max(0, speed);
    }

    /// <summary>
    /// 绘制移动边界的可视化
    /// </summary>
    private void OnDrawGizmos()
    {
        // 绘制移动边界
        Gizmos.color = Color.yellow;
        // The bound markers are one-unit vertical lines drawn at the basket's current height and
        // depth.
        Vector3 leftBound = new Vector3(moveBounds.x, transform.position.y, transform.position.z);
        Vector3 rightBound = new Vector3(moveBounds.y, transform.position.y, transform.position.z);
        
        Gizmos.DrawLine(leftBound + Vector3.up * 0.5f, leftBound - Vector3.up * 0.5f);
        Gizmos.DrawLine(rightBound + Vector3.up * 0.5f, rightBound - Vector3.up * 0.5f);
        
        // 绘制篮子位置
        Gizmos.color = applesInRange.Count > 0 ? Color.green : Color.blue;
        // Green means at least one apple is registered in range, blue means none; the box uses the
        // collider's world bounds.
        if (basketCollider != null)
        {
            Gizmos.DrawWireCube(transform.position, basketCollider.bounds.size);
        }
        
        // 绘制初始位置
        Gizmos.color = Color.cyan;
        // initialPosition is a world point, drawn wherever the basket currently is.
        Gizmos.DrawWireSphere(initialPosition, 0.3f);
    }
}
