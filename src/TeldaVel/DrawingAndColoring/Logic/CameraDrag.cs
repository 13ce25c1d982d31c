using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 拖动相机 / Dragging the camera
    /// </summary>
    public class CameraDrag : MonoBehaviour
    {
        public static bool touchBegan;
        public static bool isRunning;
        public static bool isCameraDraging;
    }
}
