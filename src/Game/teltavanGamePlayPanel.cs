/*
 * Play-screen panel: it shows the current level number, restarts the level by rebuilding it, and
 * returns to level selection.
 */
using MyGame;
using UnityEngine;
using UnityEngine.UI;

namespace Game
{
    /// <summary>
    /// 游戏界面：关卡号、重玩和返回选关
    /// </summary>
    public class teltavanGamePlayPanel : dspShowHidable
    {
        [SerializeField] private Text _levelText;

        /// <summary>
        /// 刷新关卡号
        /// </summary>
        public void UpdateLevelText()
        {
            // Reads the number from the shared LoadGameData, so that data must be set before this
            // runs, as teltavanGameUIManager.Start does.
            _levelText.text = "Level " + teltavanGameManager.LoadGameData.Level.no;
        }

        /// <summary>
        /// 重玩本关：清掉所有的线
        /// </summary>
        public void OnClickRestart()
        {
            // Restart hands the manager's own current group and level back to InitializeLevel,
            // which destroys every tile and line and rebuilds the grid from scratch.
            var levelManager = teltavanLevelManager.Instance;
            levelManager.InitializeLevel(levelManager.LevelGroup, levelManager.Level);
        }

        /// <summary>
        /// 返回选关
        /// </summary>
        public void OnClickBack()
        {
            teltavanGameManager.ReturnToLevelSelection();
        }
    }
}
