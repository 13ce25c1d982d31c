/*
 * Rebuilds its level buttons on every show from the GameMode set beforehand, clearing the old ones
 * first. Each button shows the level number, plus a check mark when the completion key for that
 * group and level reads 1 from teltavanPrefManager. A click passes the group and level to
 * teltavanGameManager.LoadGame.
 */
using MyGame;
using UnityEngine;
using UnityEngine.UI;

namespace MainMenu
{
    /// <summary>
    /// 选关面板：显示当前关卡组（GameMode）的所有关卡，点击进入游戏；已过的关卡标 ✓
    /// </summary>
    public class teltavanLevelsPanel : dspShowHidable
    {
        [SerializeField] private Text _titleText;
        [SerializeField] private Transform _content;
        [SerializeField] private Button _itemPrefab;

        /// <summary>
        /// 当前关卡组
        /// </summary>
        public LevelGroup GameMode { get; set; }

        /// <summary>
        /// 记录关卡已通过的键
        /// </summary>
        public static string CompletedKey(LevelGroup group, Level level) => $"teltavan_{group.id}_{level.no}";

        protected override void OnShow()
        {
            foreach (Transform child in _content)
            {
                // Destroy takes effect at the end of the frame, so the old children still exist
                // while the new ones are added in this call.
                Destroy(child.gameObject);
            }
            // With no GameMode the list stays empty and the title keeps its previous text.
            if (GameMode == null) return;
            _titleText.text = GameMode.id;
            foreach (var level in GameMode.levels)
            {
                var item = Instantiate(_itemPrefab, _content);
                item.name = "Level" + level.no + "Button";
                // For example, group id "Easy" and level 3 give the key "teltavan_Easy_3"; any
                // value other than 1 counts as not completed.
                bool completed = teltavanPrefManager.GetInt(CompletedKey(GameMode, level)) == 1;
                item.GetComponentInChildren<Text>().text = level.no + (completed ? " ✓" : "");
                var data = new LoadGameData { LevelGroup = GameMode, Level = level };
                item.onClick.AddListener(() => teltavanGameManager.LoadGame(data));
            }
        }
    }
}
