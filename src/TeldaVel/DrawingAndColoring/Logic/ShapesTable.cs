using System.Collections.Generic;
using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 相册的形状表格 / The album's table of shapes
    /// </summary>
    public class ShapesTable : MonoBehaviour
    {
        public static List<TableShape> shapes = new List<TableShape>();
    }
}
