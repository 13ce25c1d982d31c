using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 一个形状的绘画内容（画上去的线和颜色的父物体）
    /// The drawing contents of one shape (the parent of its painted lines and fills)
    /// </summary>
    public class DrawingContents : MonoBehaviour
    {
    }
}
