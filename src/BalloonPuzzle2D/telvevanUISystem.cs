/*
 * Shows and hides screens that are child objects of this object, found by name, and keeps a list
 * of the shown ones in the order they were last shown. ShowUI lifts a screen to the end of the
 * hierarchy and of the list, and gives its Canvas, if it has one, a sorting order above every one
 * handed out before. RemoveUI hides a listed screen and makes the new end of the list the last
 * screen. Both methods are static and do nothing until Awake has set the instance.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BalloonPuzzle2D
{
    // 界面系统：界面是本物体下同名的子物体（"telvevanMainMenu"、"fljhgame-ui"、"fljhwin-ui"、"fljhlose-ui"），按名字显示和移除
    public class telvevanUISystem : MonoBehaviour
    {
        /// <summary>
        /// Awake overwrites this with the newest instance, and OnDestroy clears it only while it
        /// still points at the object being destroyed, so destroying a replaced instance leaves the
        /// newer reference in place.
        /// </summary>
        public static telvevanUISystem m_Main;

        // 当前显示的界面，后显示的在最上层
        public List<GameObject> m_UIStack = new List<GameObject>();
        // 最后显示的界面
        public GameObject m_LastUI;
        // 下一个界面画布的层级
        public int m_LayerOrder = 1;

        // 初始化单例
        private void Awake()
        {
            m_Main = this;
        }

        // 显示界面
        public static void ShowUI(string name)
        {
            if (m_Main == null)
            {
                return;
            }

            // Transform.Find looks at direct children by name, or follows a slash path, not the
            // whole hierarchy.
            Transform ui = m_Main.transform.Find(name);
            if (ui == null)
            {
                Debug.LogWarning($"[telvevanUISystem] UI '{name}' not found!");
                return;
            }

            // The shown screen moves to the top of the stack; a screen with its own canvas draws on the next layer.
            ui.gameObject.SetActive(true);
            ui.SetAsLastSibling();
            Canvas canvas = ui.GetComponent<Canvas>();
            if (canvas != null)
            {
                canvas.overrideSorting = true;
                // m_LayerOrder only grows, so a screen shown again draws above every earlier one;
                // removing screens never lowers it.
                canvas.sortingOrder = m_Main.m_LayerOrder++;
            }
            // Removing first keeps each screen in the list once: a screen shown again moves from
            // its old place to the end.
            m_Main.m_UIStack.Remove(ui.gameObject);
            m_Main.m_UIStack.Add(ui.gameObject);
            m_Main.m_LastUI = ui.gameObject;
        }

        // 移除界面
        public static void RemoveUI(string name)
        {
            if (m_Main == null)
            {
                return;
            }

            // Removing a screen that is not shown does nothing.
            GameObject ui = m_Main.m_UIStack.Find(u => u != null && u.name == name);
            if (ui != null)
            {
                ui.SetActive(false);
                m_Main.m_UIStack.Remove(ui);
                m_Main.m_LastUI = m_Main.m_UIStack.Count > 0 ? m_Main.m_UIStack[m_Main.m_UIStack.Count - 1] : null;
            }
        }

        // 销毁时清理单例引用
        private void OnDestroy()
        {
            if (m_Main == this)
            {
                m_Main = null;
            }
        }
    }
}
