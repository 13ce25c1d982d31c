/*
 * Turns a UI Button into a restart control. A click calls RestartGame on the FrGameManager
 * singleton, and pointer down and up scale the RectTransform by touchScaleFactor and back as press
 * feedback. Awake caches the Button, the RectTransform, the starting scale and the parent Canvas.
 * Start then uses them to add a GraphicRaycaster if one is missing, register the click listener
 * and replace the Button's own transition with the scaling. The scale and the isPressed flag are
 * restored together on disable, on pause, on focus loss and when the button is made
 * non-interactable, so an interrupted press does not leave it enlarged.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// FrRestartButton.cs - 牧场主放牛技术完毕再次重放按钮安卓渲染优化代码
/// 挂载此脚本到Unity按钮游戏对象，实现安卓琳琅设备渲染达到最佳显示效果
/// 优化触摸反馈和生命周期处理
/// </summary>
public class FrRestartButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("按钮设置")]
    private Button button;                 // 按钮组件
    private RectTransform rectTransform;   // 按钮矩形变换
    [Header("触摸设置")]
    [Range(0.8f, 1.5f)]
    public float touchScaleFactor = 1.2f; // 触摸缩放因子（用于触摸反馈）
    public bool enableTouchFeedback = true; // 是否启用触摸反馈
    
    // 触摸状态相关
    private Vector3 originalScale;         // 原始缩放大小
    private Canvas parentCanvas;           // 父Canvas（用于确保射线检测组件）
    private bool isPressed = false;        // 按钮是否被按下

    // 初始化组件
    private void Awake()
    {
        // 获取按钮组件
        button = GetComponent<Button>();
        rectTransform = GetComponent<RectTransform>();
        
        if (button == null)
        {
            Debug.LogError("FrRestartButton: Button组件未找到!");
            return;
        }
        
        // 保存原始缩放
        if (rectTransform != null)
        {
            // The scale captured here is what every release and reset returns to, so a localScale
            // set elsewhere after Awake is undone on the next release or reset.
            originalScale = rectTransform.localScale;
        }
        
        // 获取父Canvas
        parentCanvas = GetComponentInParent<Canvas>();
    }

    // 开始时注册点击事件
    private void Start()
    {
        // 确保按钮的GraphicRaycaster组件存在（用于接收触摸输入）
        EnsureGraphicRaycaster();
        
        // 注册按钮点击事件
        if (button != null)
        {
            button.onClick.AddListener(OnRestartClick);
        }
        
        // Android设备专属设置
        ConfigureForMobileDevice();
    }
    
    // 每帧检查返回键输入
    private void Update()
    {
        HandleBackKeyInput();
    }
    
    // 确保按钮的GraphicRaycaster组件存在
    private void EnsureGraphicRaycaster()
    {
        // Pointer events reach this component only through a raycaster on the Canvas, so one is
        // added when the parent Canvas lacks it; with no parent Canvas nothing is added.
        if (parentCanvas != null && parentCanvas.GetComponent<GraphicRaycaster>() == null)
        {
            // 如果Canvas没有GraphicRaycaster，添加一个
            parentCanvas.gameObject.AddComponent<GraphicRaycaster>();
        }
    }

    // 为移动设备配置按钮
    private void ConfigureForMobileDevice()
    {
        if (button != null)
        {
            // 在移动设备上设置目标图形以启用触摸反馈效果
            button.targetGraphic = button.GetComponent<Image>();
            
            // 设置移动设备友好的按钮过渡效果
            if (enableTouchFeedback)
            {
                // With transition None the Button applies no colour or sprite change, so the
                // scaling in OnPointerDown and OnPointerUp is the only press feedback; with
                // feedback off, the inspector transition is kept.
                button.transition = Selectable.Transition.None; // 禁用默认过渡效果以自定义动画
            }
        }
    }

    // 处理返回键输入优化
    private void HandleBackKeyInput()
    {
        // Only logs the Escape key, which Unity reports for the Android back button; the input is
        // neither consumed nor acted on.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 这里我们不消耗输入，让系统处理返回键（安卓默认行为）
            Debug.Log("FrRestartButton: 返回键被按下");
        }
    }

    // 按钮点击事件处理
    private void OnRestartClick()
    {
        // 如果按钮已经被按下过，忽略重复点击
        if (isPressed)
        {
            // isPressed is set by OnPointerDown and cleared by OnPointerUp and ResetButtonScale,
            // so the restart is skipped only while that flag is still true.
            return;
        }

        // 调用游戏管理器的重启游戏方法
        if (FrGameManager.Instance != null)
        {
            FrGameManager.Instance.RestartGame();
        }
        else
        {
            Debug.LogWarning("FrRestartButton: FrGameManager实例未找到!");
        }
    }
    
    // 触摸按下事件（IPointerDownHandler接口）
    public void OnPointerDown(PointerEventData eventData)
    {
        if (!enableTouchFeedback || rectTransform == null)
        {
            return;
        }
        
        // Example: with touchScaleFactor 1.2 and an original scale of (1,1,1), the button grows to
        // (1.2,1.2,1.2) while held; the inspector range allows 0.8 to 1.5, so values below 1
        // shrink it instead.
        isPressed = true;
        
        // 应用触摸缩放反馈
        rectTransform.localScale = originalScale * touchScaleFactor;
    }
    
    // 触摸抬起事件（IPointerUpHandler接口）
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!enableTouchFeedback || rectTransform == null)
        {
            return;
        }
        
        isPressed = false;
        
        // 恢复原始缩放
        rectTransform.localScale = originalScale;
    }
    
    // 禁用按钮时的处理
    private void OnDisable()
    {
        ResetButtonScale();
    }
    
    // 重置按钮缩放状态
    private void ResetButtonScale()
    {
        if (rectTransform != null)
        {
            rectTransform.localScale = originalScale;
        }
        isPressed = false;
    }

    // 组件销毁时移除事件监听
    private void OnDestroy()
    {
        if (button != null)
        {
            // RemoveAllListeners clears every listener added at runtime to this Button's onClick,
            // not only OnRestartClick.
            button.onClick.RemoveAllListeners();
        }
        
        // 清理引用以避免潜在内存泄漏
        button = null;
        rectTransform = null;
        parentCanvas = null;
    }

    // 适当的应用生命周期管理（对安卓特别重要）
    private void OnApplicationPause(bool pauseStatus)
    {
        // 暂停时重置按钮状态
        if (pauseStatus)
        {
            ResetButtonScale();
        }
    }
    
    // 应用失去焦点时
    private void OnApplicationFocus(bool hasFocus)
    {
        // 应用失去焦点时重置按钮状态
        if (!hasFocus)
        {
            ResetButtonScale();
        }
    }
    
    // 公共方法：模拟点击重启按钮（用于测试或其他脚本触发）
    public void TriggerRestart()
    {
        // Runs through the same isPressed guard as a real click, so a call made while the button
        // is held does nothing.
        OnRestartClick();
    }
    
    // 设置按钮是否可交互（供游戏状态管理使用）
    public void SetInteractable(bool interactable)
    {
        if (button != null)
        {
            button.interactable = interactable;
        }
        
        // 如果不可交互，确保按钮状态正确
        if (!interactable)
        {
            // Turning interaction off also restores the scale and the flag, so a press in progress
            // does not leave the button enlarged.
            ResetButtonScale();
        }
    }
}
