/*
 * Moves the player forward at a fixed speed, slides it between three lanes, and reports hits, coin
 * pickups and avoided obstacles to the game manager. Each frame in the Playing state, arrow keys
 * call MoveLane, which sets a target X. CalculateMovement then turns the gap to that target into
 * sideways velocity, and ApplyMovement passes it to the CharacterController. Trigger and
 * controller-hit callbacks end the game on obstacles and collect coins, which go back to an
 * obstacle manager's pool when the coin's parent has one.
 */
using UnityEngine;

/// <summary>
/// 玩家控制器：处理车道切换输入和移动
/// </summary>
public class WJ_PlayerController : MonoBehaviour
{
    [Header("移动设置")]
    public float laneDistance = 4f; // 车道之间的距离
    public float moveSpeed = 10f; // 侧向移动速度
    public float forwardSpeed = 15f; // 前进速度
    public float groundLevel; // 地面高度

    // 单例实例
    public static WJ_PlayerController Instance { get; private set; }

    // 当前车道索引 (0=左, 1=中, 2=右)
    private int currentLane = 1;
    /// <summary>
    /// Absolute world X of the current lane's centre, not an offset from the start position.
    /// </summary>
    private float targetXPosition;

    // 移动方向
    private Vector3 moveDirection;

    // 角色控制器引用
    private CharacterController controller;

    // 动画引用
    private Animator animator;
    private Transform modelTransform;
    private Vector3 startPosition;

    [Header("动画设置")]
    public bool useAnimator = true;

    // 输入防抖时间戳
    private float lastMoveTime;
    /// <summary>
    /// Measured from the last successful lane change, so pressing against the outer edge does not
    /// restart it.
    /// </summary>
    private const float moveInputCooldown = 0.2f; // 防止输入过于频繁

    /// <summary>
    /// A second instance destroys its whole GameObject. Otherwise the player is lifted so its
    /// position sits half the controller height above groundLevel, and that spot becomes the reset
    /// point.
    /// </summary>
    private void Awake()
    {
        // 设置单例
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // 获取CharacterController组件
        controller = GetComponent<CharacterController>();
        if (controller == null)
        {
            Debug.LogError("未找到CharacterController组件！");
            return;
        }

        // 获取动画组件
        animator = GetComponentInChildren<Animator>();

        // 获取模型引用（子对象）
        modelTransform = animator != null ? animator.transform : null;

        // 初始化玩家位置，考虑CharacterController的高度
        Vector3 position = transform.position;
        // 调整y坐标，使玩家站在地面上
        position.y = groundLevel + controller.height * 0.5f;
        // Example: groundLevel 0 and controller height 2 put y at 1.
        transform.position = position;
        startPosition = position;

        // 初始化目标位置和移动参数
        targetXPosition = position.x;
        moveDirection = Vector3.zero;

        // 调整模型位置（如果有子对象）
        AdjustModelPosition();
    }

    private void Update()
    {
        // 只有在游戏运行时才处理玩家输入和移动
        if (WJ_GameManager.Instance != null && WJ_GameManager.Instance.currentState == WJ_GameManager.GameState.Playing)
        {
            // Input is read before movement, so a lane change made this frame already steers this
            // frame.
            HandleKeyboardInput(); // 处理键盘输入
            CalculateMovement();   // 计算移动方向和位置
            ApplyMovement();        // 应用移动
        }
    }

    /// <summary>
    /// 处理键盘输入以切换车道
    /// </summary>
    private void HandleKeyboardInput()
    {
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            MoveLane(-1);
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            MoveLane(1);
        }
    }

    /// <summary>
    /// 计算移动方向和位置
    /// </summary>
    private void CalculateMovement()
    {
        moveDirection = Vector3.zero;

        // 前进方向（Z轴）
        moveDirection.z = forwardSpeed;

        // 按与目标位置的差距计算横向速度，实现平滑移动
        float currentX = transform.position.x;
        // Example with moveSpeed 10: a gap of 4 gives 40, clamped to 20; a gap of 0.5 gives 5, so
        // the player slows as it nears the lane. Gaps of 0.01 or less leave x at zero.
        float xDifference = targetXPosition - currentX;

        // 只有当与目标位置差距较大时才移动
        if (Mathf.Abs(xDifference) > 0.01f)
        {
            // 计算横向移动速度
            moveDirection.x = xDifference * moveSpeed;

            // 限制最大横向速度
            moveDirection.x = Mathf.Clamp(moveDirection.x, -moveSpeed * 2, moveSpeed * 2);
        }

        // 确保不会沉入地面
        moveDirection.y = 0;
    }

    /// <summary>
    /// 应用计算好的移动
    /// </summary>
    private void ApplyMovement()
    {
        // 计算这一帧的移动量
        Vector3 movement = moveDirection * Time.deltaTime;

        // 应用移动
        controller.Move(movement);

        // 确保玩家不会穿透地面
        Vector3 position = transform.position;
        // moveDirection is in units per second, so the step above is that speed times deltaTime.
        // If Move leaves the player below groundLevel, it is placed one unit above it.
        if (position.y < groundLevel)
        {
            position.y = groundLevel + 1f; // 稍微高一点，避免碰撞
            transform.position = position;
        }
    }

    /// <summary>
    /// 切换车道
    /// </summary>
    /// <param name="direction">-1表示左，1表示右</param>
    public void MoveLane(int direction)
    {
        // 输入防抖 - 防止玩家在短时间内连续输入
        if (Time.time - lastMoveTime < moveInputCooldown)
        {
            return;
        }

        // 确保游戏在进行中
        if (WJ_GameManager.Instance == null || WJ_GameManager.Instance.currentState != WJ_GameManager.GameState.Playing)
        {
            return;
        }

        // 计算新车道
        int newLane = Mathf.Clamp(currentLane + direction, 0, 2);

        // 如果车道没变，则不执行操作
        if (newLane == currentLane)
        {
            return;
        }

        // 正常切换车道
        currentLane = newLane;
        // Lanes 0, 1 and 2 map to −laneDistance, 0 and +laneDistance, which is −4, 0 and 4 by
        // default; the clamp above keeps the lane in 0–2.
        targetXPosition = (currentLane - 1) * laneDistance;
        lastMoveTime = Time.time;

        // 播放动画
        TriggerMoveAnimation(direction);
    }

    /// <summary>
    /// 触发移动动画
    /// </summary>
    private void TriggerMoveAnimation(int direction)
    {
        if (useAnimator)
        {
            if (animator != null)
            {
            }
        }
    }

    /// <summary>
    /// 重置玩家位置（游戏重新开始时）
    /// </summary>
    public void ResetPlayer()
    {
        // 重置位置（通过CharacterController来重置以避免位置问题）
        controller.enabled = false;
        // The controller is disabled while the transform is set, since an enabled
        // CharacterController can overwrite a direct position change.
        transform.position = startPosition;
        controller.enabled = true;

        // 重置车道和移动参数
        currentLane = 1;
        targetXPosition = startPosition.x;
        moveDirection = Vector3.zero;

        // 重置输入防抖时间戳
        lastMoveTime = 0f;

        // 重置动画
        if (useAnimator && animator != null)
        {
            animator.enabled = true; // 确保动画组件已启用
            animator.Rebind(); // 重置动画到默认状态
        }
    }

    // 碰撞检测
    private void OnTriggerEnter(Collider other)
    {
        // Obstacles and coins carry trigger colliders, so contact is reported here;
        // OnControllerColliderHit handles the same tags for solid colliders.
        if (other.CompareTag("zhangai"))
        {
            // 碰到障碍物游戏结束
            if (WJ_GameManager.Instance != null)
            {
                WJ_GameManager.Instance.GameOver();
            }
        }
        else if (other.CompareTag("jinbi"))
        {
            // 收集金币
            CollectCoin(other.gameObject);
        }
    }

    /// <summary>
    /// 处理与控制器的碰撞
    /// </summary>
    private void OnControllerColliderHit(ControllerColliderHit hit)
    {
        if (hit.gameObject.CompareTag("zhangai"))
        {
            // 碰到障碍物游戏结束
            if (WJ_GameManager.Instance != null)
            {
                WJ_GameManager.Instance.GameOver();
            }
        }
        else if (hit.gameObject.CompareTag("jinbi"))
        {
            // 收集金币
            CollectCoin(hit.gameObject);
        }
    }

    /// <summary>
    /// 收集金币处理
    /// </summary>
    private void CollectCoin(GameObject coin)
    {
        // 确保对象处于活跃状态
        if (!coin.activeSelf)
            return;

        // 增加金币
        if (WJ_GameManager.Instance != null)
        {
            // The activeSelf check above means a coin reported by both callbacks, or one already
            // returned and deactivated, is counted once.
            WJ_GameManager.Instance.AddCoin();
        }

        // 通过对象池回收金币而不是直接销毁
        WJ_ObstacleManager obstacleManager = coin.transform.parent.GetComponent<WJ_ObstacleManager>();
        if (obstacleManager != null)
        {
            obstacleManager.ReturnCoinToPool(coin);
        }
        else
        {
            // 备用方案：如果找不到对象池，则直接销毁
            Destroy(coin);
        }

        // 播放金币效果
        PlayCoinEffect(coin.transform.position);
    }

    /// <summary>
    /// 播放金币效果
    /// </summary>
    /// <param name="position">效果位置</param>
    private void PlayCoinEffect(Vector3 position)
    {
        // 播放音效
        if (WJ_AudioManager.Instance != null)
        {
            WJ_AudioManager.Instance.PlayCoinSound();
        }
    }

    /// <summary>
    /// 离开障碍物触发器（用于避开判定）
    /// </summary>
    private void OnTriggerExit(Collider other)
    {
        // Each exit from a trigger tagged ObstacleTrigger counts one avoided obstacle.
        if (other.CompareTag("ObstacleTrigger"))
        {
            // 玩家成功避开障碍物，增加避开计数
            if (WJ_GameManager.Instance != null)
            {
                WJ_GameManager.Instance.ObstacleAvoided();
            }
        }
    }

    /// <summary>
    /// 调整模型位置，确保正确对齐
    /// </summary>
    private void AdjustModelPosition()
    {
        if (modelTransform != null)
        {
            // 重置模型的本地位置和旋转
            modelTransform.localPosition = Vector3.zero;
            modelTransform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// 清理所有资源，通常在游戏结束时调用
    /// </summary>
    public void Cleanup()
    {
        // 停止所有协程
        StopAllCoroutines();
    }

    /// <summary>
    /// 当对象销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        // 确保静态引用被清理
        if (Instance == this)
        {
            // Only the registered instance clears the static reference, so destroying a duplicate
            // leaves it in place.
            Instance = null;
        }

        // 清理资源
        Cleanup();
    }
}
