/*
 * Completion panel whose Next button loads the next level through the unified UI manager when one
 * exists, and otherwise returns to level selection.
 */
using MyGame;

namespace Game
{
    /// <summary>
    /// 过关面板
    /// </summary>
    public class teltavanLevelCompletePanel : dspShowHidable
    {
        /// <summary>
        /// 下一关；单独的 Main 场景没有统一UI管理器，回到主菜单选关
        /// </summary>
        public void OnClickNext()
        {
            if (teltavanUnifiedUIManager.Instance != null)
            {
                teltavanUnifiedUIManager.Instance.LoadNextLevel();
            }
            else
            {
                teltavanGameManager.ReturnToLevelSelection();
            }
        }
    }
}
