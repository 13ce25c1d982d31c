using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 绘画用的画布 / The canvas that the drawing goes on
    /// </summary>
    public class DrawCanvas : MonoBehaviour
    {
        public static DrawCanvas instance;

        private void Awake()
        {
            if (instance == null) instance = this;
        }
    }
}
