/*
 * While shown, moves the object each frame to the world point under the first touch, or else under
 * the mouse, with z set to 0. Show and Hide switch its sprite renderers and that flag together.
 */
using UnityEngine;

/// <summary>
/// 十字准心 - 跟随触摸或鼠标位置，只在游戏进行时显示；枪沿x轴跟随它的位置
/// Show and Hide switch the renderers only, so FindObjectOfType still finds a hidden crosshair.
/// </summary>
public class DfpCrosshairController : MonoBehaviour
{
    private SpriteRenderer[] renderers;
    private bool isVisible = false;

    private void Awake()
    {
        // Passing true includes inactive children, so renderers under a disabled child are
        // switched as well.
        renderers = GetComponentsInChildren<SpriteRenderer>(true);
        // 开始前隐藏
        SetVisible(false);
    }

    private void Update()
    {
        // While hidden, or with no camera tagged MainCamera, the crosshair stays where it was.
        if (!isVisible || Camera.main == null)
            return;

        // 触摸优先，其次鼠标
        Vector3 inputPosition;
        if (Input.touchCount > 0)
        {
            inputPosition = Input.GetTouch(0).position;
        }
        else if (Input.mousePresent)
        {
            inputPosition = Input.mousePosition;
        }
        else
        {
            return;
        }

        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(inputPosition);
        // z is forced to 0 so the crosshair stays on the 2D plane whatever depth the conversion
        // returns.
        transform.position = new Vector3(worldPosition.x, worldPosition.y, 0f);
    }

    public void Show()
    {
        SetVisible(true);
    }

    public void Hide()
    {
        SetVisible(false);
    }

    private void SetVisible(bool visible)
    {
        isVisible = visible;
        foreach (SpriteRenderer r in renderers)
        {
            r.enabled = visible;
        }
    }
}
