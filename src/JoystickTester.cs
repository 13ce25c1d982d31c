/*
 * Reads a single pointer and turns a drag into X and Y values from -1 to 1 for on-screen
 * inspection. The pointer is the first touch, or else the left mouse button, and the drag must
 * begin inside a circle around a UI button. Start derives that circle from the button's
 * RectTransform. Each Update runs HandleInput, which tracks press, drag and release, then
 * UpdateDebugDisplay writes the state into a Text. The values are private and only appear in the
 * log, the text and a Scene-view gizmo.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 摇杆输入测试工具 - 帮助调试摇杆输入问题
/// </summary>
public class JoystickTester : MonoBehaviour
{
    [Header("测试设置")]
    public Button joystickButton;
    /// <summary>
    /// SetupJoystick replaces this when the button has a RectTransform, so the Inspector value only
    /// survives if that lookup fails.
    /// </summary>
    public float joystickRadius = 100f;
    
    [Header("显示信息")]
    public Text debugText;
    
    // 摇杆状态
    private Vector2 joystickCenter;
    private bool isTouching = false;
    private float currentInputX = 0f;
    private float currentInputY = 0f;
    
    void Start()
    {
        SetupJoystick();
    }
    
    /// <summary>
    /// 设置摇杆参数
    /// </summary>
    private void SetupJoystick()
    {
        if (joystickButton != null)
        {
            RectTransform rect = joystickButton.GetComponent<RectTransform>();
            if (rect != null)
            {
                // The press test compares this anchoredPosition with canvas-local points, so the
                // two agree only when the button's anchor reference coincides with the canvas
                // pivot, for example a direct child anchored at the canvas center.
                joystickCenter = rect.anchoredPosition;
                
                // 自动计算半径
                float size = Mathf.Max(rect.sizeDelta.x, rect.sizeDelta.y);
                // Example: a 200 by 160 button gives 0.6 times 200, i.e. 120, a bit beyond its
                // half-width so presses near the edge still count.
                joystickRadius = size * 0.6f; // 可以调整系数
                
                Debug.Log($"[摇杆测试] 设置完成 - 中心: {joystickCenter}, 半径: {joystickRadius}");
            }
        }
        else
        {
            Debug.LogWarning("[摇杆测试] 摇杆按钮未设置！");
        }
    }
    
    void Update()
    {
        HandleInput();
        UpdateDebugDisplay();
    }
    
    /// <summary>
    /// 处理输入
    /// </summary>
    private void HandleInput()
    {
        if (joystickButton == null) return;
        
        Canvas canvas = joystickButton.GetComponentInParent<Canvas>();
        if (canvas == null) return;
        
        bool hasInput = false;
        Vector2 inputPosition = Vector2.zero;
        bool inputDown = false;
        bool inputUp = false;
        
        // 检测输入
        if (Input.touchCount > 0)
        {
            // Only the first touch is read, and while any finger is down the mouse is ignored.
            Touch touch = Input.GetTouch(0);
            inputPosition = touch.position;
            hasInput = true;
            inputDown = touch.phase == TouchPhase.Began;
            inputUp = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        }
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
        {
            // This branch is entered on the press frame, while held, and on the release frame, so
            // inputDown and inputUp can each be observed.
            inputPosition = Input.mousePosition;
            hasInput = true;
            inputDown = Input.GetMouseButtonDown(0);
            inputUp = Input.GetMouseButtonUp(0);
        }
        
        if (!hasInput)
        {
            // Losing every pointer ends an active drag the same way a release does, zeroing both
            // axes.
            if (isTouching)
            {
                isTouching = false;
                currentInputX = 0f;
                currentInputY = 0f;
            }
            return;
        }
        
        // 转换为本地坐标
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            inputPosition,
            canvas.worldCamera,
            out localPoint
        );
        
        // 处理触摸开始
        if (inputDown)
        {
            float distance = Vector2.Distance(localPoint, joystickCenter);
            // A press outside the circle is ignored, so later drag frames leave the values
            // unchanged.
            if (distance <= joystickRadius)
            {
                isTouching = true;
                Debug.Log($"[摇杆测试] 触摸开始 - 位置: {localPoint}, 距离: {distance}");
            }
        }
        // 处理触摸结束
        else if (inputUp)
        {
            isTouching = false;
            currentInputX = 0f;
            currentInputY = 0f;
            Debug.Log("[摇杆测试] 触摸结束");
        }
        // 处理拖拽
        else if (isTouching)
        {
            Vector2 offset = localPoint - joystickCenter;
            
            // 限制在圆形范围内
            if (offset.magnitude > joystickRadius)
            {
                // Example: radius 120 and offset (60, -180), magnitude about 189.7, clamps to
                // about (37.9, -113.8), giving inputs of about 0.32 and -0.95.
                offset = offset.normalized * joystickRadius;
            }
            
            // 计算归一化输入值
            currentInputX = offset.x / joystickRadius;
            currentInputY = offset.y / joystickRadius;
        }
    }
    
    /// <summary>
    /// 更新调试显示
    /// </summary>
    private void UpdateDebugDisplay()
    {
        if (debugText != null)
        {
            debugText.text = $"摇杆状态:\n" +
                           $"触摸中: {isTouching}\n" +
                           $"输入X: {currentInputX:F2}\n" +
                           $"输入Y: {currentInputY:F2}\n" +
                           $"中心位置: {joystickCenter}\n" +
                           $"半径: {joystickRadius:F1}";
        }
    }
    
    /// <summary>
    /// 在Scene视图中绘制摇杆范围
    /// </summary>
    void OnDrawGizmos()
    {
        if (joystickButton != null)
        {
            Gizmos.color = isTouching ? Color.green : Color.yellow;
            Vector3 worldCenter = joystickButton.transform.position;
            // The canvas-unit radius is multiplied by 0.01, so 120 draws a 1.2-unit sphere at the
            // button's world position, green during a drag and yellow otherwise.
            Gizmos.DrawWireSphere(worldCenter, joystickRadius * 0.01f); // 缩放到世界单位
        }
    }
}
