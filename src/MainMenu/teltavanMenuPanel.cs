/*
 * Handles main menu button clicks: Play opens the game mode panel through the UI manager
 * singleton, while Exit does nothing.
 */
using UnityEngine;

namespace MainMenu
{
    /// <summary>
    /// 主菜单Panel
    /// </summary>
    public class teltavanMenuPanel : MonoBehaviour
    {
        public void OnClickPlay()
        {
            // Both guards log an error and return instead of throwing, covering a scene without
            // the manager or an unassigned panel field.
            if (teltavanMainMenuUIManager.Instance == null) {
                Debug.LogError("teltavanMainMenuUIManager.Instance 为空！请确保场景中存在 teltavanMainMenuUIManager 对象。");
                return;
            }
            if (teltavanMainMenuUIManager.Instance.GameModePanel == null) {
                Debug.LogError("GameModePanel 为空！请在 teltavanMainMenuUIManager 的 Inspector 中赋值 _gameModePanel 字段。");
                return;
            }
            teltavanMainMenuUIManager.Instance.GameModePanel.Show(true, null);
        }

        public void OnClickExit()
        {
        }
    }
}
