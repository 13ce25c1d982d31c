using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 相册场景的启动面板 / Start panel of the album scene
    /// </summary>
    public class StartPanel : MonoBehaviour
    {
        /// <summary>
        /// 显示面板 / Show the panel
        /// </summary>
        public void Show()
        {
            gameObject.SetActive(true);
        }
    }
}
