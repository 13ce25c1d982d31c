/*
 * Builds one button per LevelGroup found in Resources the first time the panel is shown. A click
 * hands that group to the levels panel and shows it. _created stops later shows from adding
 * duplicates, so groups added afterwards do not appear.
 */
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    /// <summary>
    /// 分类（游戏模式）面板：每个关卡组一个按钮，点击后打开该组的选关面板
    /// </summary>
    public class teltavanCategoriesPanel : dspShowHidable
    {
        [SerializeField] private Transform _content;
        [SerializeField] private Button _itemPrefab;

        private bool _created;

        protected override void OnShow()
        {
            if (_created) return;
            _created = true;
            foreach (var group in LevelGroup.All)
            {
                var item = Instantiate(_itemPrefab, _content);
                item.name = group.id + "Button";
                item.GetComponentInChildren<Text>().text = group.id;
                // Local copy so each click passes its own group, not the loop's last one.
                var levelGroup = group;
                item.onClick.AddListener(() => OnClickCategory(levelGroup));
            }
        }

        private void OnClickCategory(LevelGroup group)
        {
            var levelsPanel = teltavanMainMenuUIManager.Instance.LevelsPanel;
            levelsPanel.GameMode = group;
            levelsPanel.Show(true, null);
        }
    }
}
