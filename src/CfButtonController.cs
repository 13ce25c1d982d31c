/*
 * Turns a UI element into a hold-to-move control. Pointer events set an isPressed flag, and Update
 * calls MoveLeft or MoveRight on the scene's CfPlayerController every frame while that flag stays
 * set. The player is looked up once in Start, so one must exist by then. Release, pointer exit,
 * disabling, SetButtonEnabled(false) and SimulateRelease all clear the flag and restore the saved
 * image colour. SimulatePress sets the flag only while the Button is interactable.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class CfButtonController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerExitHandler
{
    [Header("按钮设置")]
    public bool isLeftButton;
    private CfPlayerController playerController;
    /// <summary>
    /// Read by Update every frame; any path that clears it stops movement on the next frame.
    /// </summary>
    private bool isPressed;
    
    // 优化相关字段
    private Button buttonComponent; // 对应的Unity按钮组件
    private Image buttonImage; // 按钮图片组件（用于视觉反馈）
    private Color originalColor; // 保存原始颜色
    private Color pressedColor; // 按下时的颜色
    
    [Header("性能优化设置")]
    public bool enableVisualFeedback = true; // 启用视觉反馈

    private void Start()
    {
        FindPlayerController();
        SetupButtonComponents();
        SetupVisualFeedback();
    }

    private void Update()
    {
        // 只有在按钮被按下且玩家控制器存在时才处理移动
        if (isPressed && playerController != null)
        {
            // Runs once for each frame the press lasts, so a longer hold means more move calls.
            ProcessMovement();
        }
    }

    /// <summary>
    /// 查找并获取玩家控制器组件
    /// </summary>
    private void FindPlayerController()
    {
        // Takes whichever CfPlayerController FindObjectOfType returns. If there is none, this
        // button never moves anything, because the lookup is not repeated.
        playerController = FindObjectOfType<CfPlayerController>();
        if (playerController == null)
        {
            Debug.LogError("找不到CfPlayerController组件!");
        }
    }

    /// <summary>
    /// 设置按钮组件
    /// </summary>
    private void SetupButtonComponents()
    {
        buttonComponent = GetComponent<Button>();
        if (buttonComponent == null)
        {
            Debug.LogWarning("CfButtonController没有找到Button组件");
        }

        buttonImage = GetComponent<Image>();
        if (buttonImage == null)
        {
            Debug.LogWarning("CfButtonController没有找到Image组件");
        }
    }

    /// <summary>
    /// 设置视觉反馈相关的颜色
    /// </summary>
    private void SetupVisualFeedback()
    {
        // The colour is captured once here: RGB is scaled by 0.8 and alpha is kept, so white
        // (1,1,1,1) becomes (0.8,0.8,0.8,1).
        if (!enableVisualFeedback || buttonImage == null)
        {
            return;
        }

        // 保存原始颜色
        originalColor = buttonImage.color;
        // 计算按下时的颜色（稍微变暗）
        pressedColor = new Color(originalColor.r * 0.8f, originalColor.g * 0.8f, originalColor.b * 0.8f, originalColor.a);
    }

    /// <summary>
    /// 处理移动逻辑
    /// </summary>
    private void ProcessMovement()
    {
        if (isLeftButton)
        {
            playerController.MoveLeft();
        }
        else
        {
            playerController.MoveRight();
        }
    }

    /// <summary>
    /// 应用视觉反馈
    /// </summary>
    /// <param name="pressed">是否按下状态</param>
    private void ApplyVisualFeedback(bool pressed)
    {
        if (!enableVisualFeedback || buttonImage == null)
        {
            return;
        }

        // 根据按下状态更新颜色
        buttonImage.color = pressed ? pressedColor : originalColor;
    }

    /// <summary>
    /// 当按钮被按下时调用（Unity事件系统）
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        isPressed = true;
        ApplyVisualFeedback(true);
    }

    /// <summary>
    /// 当按钮被释放时调用（Unity事件系统）
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        isPressed = false;
        ApplyVisualFeedback(false);
    }

    /// <summary>
    /// 当鼠标离开按钮区域时调用（Unity事件系统）
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        // Dragging off the button counts as a release, so the player does not keep moving after
        // the pointer leaves.
        isPressed = false;
        ApplyVisualFeedback(false);
    }

    /// <summary>
    /// 设置按钮是否可用
    /// </summary>
    public void SetButtonEnabled(bool enabled)
    {
        if (buttonComponent != null)
        {
            buttonComponent.interactable = enabled;
        }

        // Disabling also cancels an active hold, so movement stops at once.
        if (!enabled)
        {
            isPressed = false;
            ApplyVisualFeedback(false);
        }
    }

    /// <summary>
    /// 模拟按钮被按下（用于其他脚本调用）
    /// </summary>
    public void SimulatePress()
    {
        // Needs a Button component that is interactable; with no Button this does nothing.
        if (buttonComponent != null && buttonComponent.interactable)
        {
            isPressed = true;
            ApplyVisualFeedback(true);
        }
    }

    /// <summary>
    /// 模拟按钮被释放（用于其他脚本调用）
    /// </summary>
    public void SimulateRelease()
    {
        // Unlike SimulatePress, this has no conditions.
        isPressed = false;
        ApplyVisualFeedback(false);
    }

    /// <summary>
    /// 检查按钮是否被按下
    /// </summary>
    /// <returns>按钮是否按下</returns>
    public bool IsPressed()
    {
        return isPressed;
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    private void OnDestroy()
    {
        // 清理引用
        playerController = null;
        buttonComponent = null;
        buttonImage = null;
        isPressed = false;
    }

    /// <summary>
    /// 当对象被禁用时调用
    /// </summary>
    private void OnDisable()
    {
        // 对象被禁用时重置状态
        isPressed = false;
        // Resets the hold so the button is not stuck pressed when it is enabled again.
        ApplyVisualFeedback(false);
    }
}
