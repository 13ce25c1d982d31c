/*
 * Exposes the main menu's Inspector-assigned panels to other scripts through a static Instance.
 */
using UnityEngine;

namespace MainMenu
{
    /// <summary>
    /// 主菜单UIManager
    /// </summary>
    public class teltavanMainMenuUIManager : MonoBehaviour
    {
        [SerializeField]
        private teltavanLevelsPanel _levelsPanel;
        public static teltavanMainMenuUIManager Instance { get; private set; }
        [SerializeField] private teltavanCategoriesPanel _gameModePanel;
        public teltavanCategoriesPanel GameModePanel => _gameModePanel;
        public teltavanLevelsPanel LevelsPanel => _levelsPanel;

        private void Awake()
        {
            // Each Awake overwrites Instance; it stays null until one manager has woken, and with
            // several the last to wake wins.
            Instance = this;
        }
    }
}
