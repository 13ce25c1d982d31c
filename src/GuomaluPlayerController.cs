/*
 * Forwards every left mouse press, read each frame, to GuomaluGameManager.OnPlayerMove, which
 * decides whether MoveRight runs. MoveRight shifts the transform directly by a fixed step and
 * fires the Animator trigger named in moveAnimationTrigger. The start position is captured in
 * Start and restored by ResetPosition.
 */
using UnityEngine;

public class GuomaluPlayerController : MonoBehaviour
{
    [Header("移动设置")]
    public float moveDistance = 1f; // 向右移动的距离
    public string moveAnimationTrigger = "Move"; // 移动动画触发器名
    
    [Header("动画控制")]
    public Animator playerAnimator; // 玩家动画控制器
    
    private Vector3 startPosition;
    
    private void Start()
    {
        // Captured once, here. ResetPosition returns to this point even if the object is placed
        // elsewhere later. A reset made before this Start runs uses Vector3.zero.
        startPosition = transform.position;
        
        // 获取Animator组件
        if (playerAnimator == null)
        {
            playerAnimator = GetComponent<Animator>();
        }
        
        // 初始状态下启用Animator，确保动画可以播放
        if (playerAnimator != null)
        {
            playerAnimator.enabled = true;
        }
    }
    
    private void Update()
    {
        HandleInput();
    }
    
    /// <summary>
    /// 处理玩家输入
    /// </summary>
    private void HandleInput()
    {
        // 检测鼠标左键点击
        if (Input.GetMouseButtonDown(0))
        {
            // 通知游戏管理器玩家按下了鼠标左键
            if (GuomaluGameManager.Instance != null)
            {
                GuomaluGameManager.Instance.OnPlayerMove();
            }
        }
    }
    
    /// <summary>
    /// 向右移动
    /// </summary>
    public void MoveRight()
    {
        // 使用GameManager中的移动距离，若未找到则使用默认值
        float actualMoveDistance = moveDistance;
        if (GuomaluGameManager.Instance != null)
        {
            // Whenever a manager exists, its moveDistance overrides this component's own value, so
            // the local field only matters when no manager exists.
            actualMoveDistance = GuomaluGameManager.Instance.moveDistance;
        }
        
        // 直接通过代码修改位置进行移动
        transform.position += Vector3.right * actualMoveDistance;
        
        // 播放移动动画
        PlayMoveAnimation();
    }
    
    /// <summary>
    /// 播放移动动画
    /// </summary>
    private void PlayMoveAnimation()
    {
        if (playerAnimator != null)
        {
            // 使用SetTrigger触发指定的动画触发器
            if (!string.IsNullOrEmpty(moveAnimationTrigger))
            {
                playerAnimator.SetTrigger(moveAnimationTrigger);
            }
        }
    }
    
    /// <summary>
    /// 重置玩家到初始位置
    /// </summary>
    public void ResetPosition()
    {
        transform.position = startPosition;
    }
    
    /// <summary>
    /// 启用玩家动画
    /// </summary>
    public void EnableAnimation()
    {
        if (playerAnimator != null)
        {
            playerAnimator.enabled = true;
        }
    }
    
    /// <summary>
    /// 禁用玩家动画
    /// </summary>
    public void DisableAnimation()
    {
        if (playerAnimator != null)
        {
            // Rebind returns the Animator to its default state and rebinds its properties. The
            // component itself stays enabled.
            playerAnimator.Rebind(); // 重置动画状态
        }
    }
    
    private void OnDestroy()
    {
    }
}
