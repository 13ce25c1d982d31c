using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 游戏场景里要涂色的形状 / A shape to colour in the game scene
    /// </summary>
    public class Shape : MonoBehaviour
    {
        // 当前形状的序号 / Index of the current shape
        public static int currentShapeIndex;
    }
}
