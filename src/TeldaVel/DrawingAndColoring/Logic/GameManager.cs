using UnityEngine;
using UnityEngine.EventSystems;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 游戏场景的状态 / State of the game scene
    /// </summary>
    public class GameManager : MonoBehaviour
    {
        // 是否可以画 / Whether drawing is allowed
        public static bool interactable;
        // 指针是否在绘画区域内 / Whether the pointer is over the drawing area
        public static bool pointerInDrawArea;
        // 是否在绘画区域内按下 / Whether the press began on the drawing area
        public static bool clickDownOnDrawArea;
        // 界面的事件系统 / The UI's event system
        public static EventSystem uiEvents;
    }
}
