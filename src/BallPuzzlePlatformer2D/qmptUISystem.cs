/*
 * Shows and hides named screens that are children of this object, through static calls on the one
 * instance m_Main. ShowUI finds a child by name, activates it and moves it to the end of both the
 * sibling order and m_UIStack. RemoveUI and RemoveAllUI act only on screens that are in m_UIStack;
 * they deactivate them and drop them from the list. Every call does nothing while no instance
 * exists.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    // 界面系统：界面是本物体下同名的子物体（"MainMenu"、"game-ui"、"win-ui"、"lose-ui"），按名字显示和移除
    public class qmptUISystem : MonoBehaviour
    {
        public static qmptUISystem m_Main;

        // 当前显示的界面，后显示的在最上层
        public List<GameObject> m_UIStack = new List<GameObject>();

        private void Awake()
        {
            m_Main = this;
        }

        public static void ShowUI(string name)
        {
            if (m_Main == null)
            {
                return;
            }

            // Transform.Find looks among this object's children, so a screen nested deeper needs
            // its path.
            Transform ui = m_Main.transform.Find(name);
            if (ui == null)
            {
                Debug.LogWarning($"[qmptUISystem] UI '{name}' not found!");
                return;
            }

            // The shown screen moves to the top of the stack and draws over the others.
            ui.gameObject.SetActive(true);
            ui.SetAsLastSibling();
            // Removing before adding keeps one entry per screen, even when a screen is shown
            // twice.
            m_Main.m_UIStack.Remove(ui.gameObject);
            m_Main.m_UIStack.Add(ui.gameObject);
        }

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
            }
        }

        public static void RemoveAllUI()
        {
            if (m_Main == null)
            {
                return;
            }

            foreach (GameObject ui in m_Main.m_UIStack)
            {
                if (ui != null)
                {
                    ui.SetActive(false);
                }
            }
            // The list is cleared after the loop rather than item by item inside it, because
            // changing a list while a foreach runs over it throws.
            m_Main.m_UIStack.Clear();
        }

        private void OnDestroy()
        {
            if (m_Main == this)
            {
                m_Main = null;
            }
        }
    }
}
