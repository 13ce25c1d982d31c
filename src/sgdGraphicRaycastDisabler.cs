/*
 * Turns off raycastTarget on the attached Graphic in Awake, so UI pointer raycasts pass through
 * it.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 关闭所在Graphic组件的射线检测
/// </summary>
[RequireComponent(typeof(Graphic))]
public class sgdGraphicRaycastDisabler : MonoBehaviour
{
    private void Awake()
    {
        Graphic graphic = GetComponent<Graphic>();
        if (graphic != null)
        {
            graphic.raycastTarget = false;
        }
    }
}
