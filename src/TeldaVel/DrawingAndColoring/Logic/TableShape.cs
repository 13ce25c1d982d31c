using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 相册表格里的一个形状 / One shape in the album's table
    /// </summary>
    public class TableShape : MonoBehaviour
    {
        // 选中的形状 / The selected shape
        public static TableShape selectedShape;
    }
}
