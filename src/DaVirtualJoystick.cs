/*
 * Turns presses and drags on a UI rectangle into a direction vector and moves a handle graphic to
 * match; releasing sets both back to zero.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 虚拟摇杆：按住摇杆区域并拖动，InputDirection 给出相对摇杆中心的方向（按半径归一，长度不超过1），松开归零。
/// </summary>
public class DaVirtualJoystick : MonoBehaviour, IPointerDownHandler, IDragHandler, IPointerUpHandler
{
    public RectTransform handle;        // 摇杆手柄
    public float radius = 100f;         // 手柄最大偏移（像素）

    public Vector2 InputDirection { get; private set; }

    // 按下即按当前位置给出方向
    public void OnPointerDown(PointerEventData eventData)
    {
        OnDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        RectTransformUtility.ScreenPointToLocalPointInRectangle((RectTransform)transform, eventData.position, eventData.pressEventCamera, out Vector2 local);
        // The local point is measured from the rectangle's pivot. Example with radius 100: a
        // pointer at (50, 0) gives (0.5, 0); at (300, 400) the vector (3, 4) is clamped to length
        // 1, giving (0.6, 0.8), and the handle sits at (60, 80).
        InputDirection = Vector2.ClampMagnitude(local / radius, 1f);
        if (handle != null) handle.anchoredPosition = InputDirection * radius;
    }

    public void OnPointerUp(PointerEventData eventData)
    {
        ResetJoystick();
    }

    // 摇杆回到中心
    public void ResetJoystick()
    {
        InputDirection = Vector2.zero;
        if (handle != null) handle.anchoredPosition = Vector2.zero;
    }
}
