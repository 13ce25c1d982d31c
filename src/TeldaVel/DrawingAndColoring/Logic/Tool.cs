using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 绘画工具 / A drawing tool
    /// </summary>
    public class Tool : MonoBehaviour
    {
        // 选中的内容（颜色、贴纸等）序号 / Index of the selected content (colour, sticker ...)
        public static int selectedContentIndex;
    }
}
