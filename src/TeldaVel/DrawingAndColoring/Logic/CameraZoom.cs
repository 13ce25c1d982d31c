/*
 * Holds only static flags and a size about camera zooming; the component itself has no behaviour.
 */
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 缩放相机 / Zooming the camera
    /// </summary>
    public class CameraZoom : MonoBehaviour
    {
        public static bool zoomStartedBefore;
        public static bool isCameraZooming;
        public static bool isRunning;
        public static float currentOrthographicSize;
    }
}
