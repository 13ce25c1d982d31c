using System.Collections.Generic;
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 放形状的画布 / The canvas that holds the shapes
    /// </summary>
    public class ShapesCanvas : MonoBehaviour
    {
        public static ShapesCanvas instance;
        /// <summary>
        /// 画布上形状的顺序 / The shapes of the canvas in their order
        /// </summary>
        public static List<Shape> shapeOrder;

        private void Awake()
        {
            if (instance == null) instance = this;
        }
    }
}
