/*
 * Button handlers for the lose screen: Restart swaps back to the game UI and replays the stored
 * level number, while Exit clears the level, returns to the main menu and destroys the player.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    public class qmptLoseUI : MonoBehaviour
    {
        [SerializeField, Space]
        private qmptGameplayData m_GameplayData;

        public void BtnRestart()
        {
            if (qmptGameControl.m_Current == null)
            {
                Debug.LogError("qmptGameControl.m_Current is null!");
                return;
            }

            if (m_GameplayData == null)
            {
                Debug.LogError("m_GameplayData is null! Please assign it in the Inspector.");
                return;
            }

            // The UI is swapped before StartLevel, and only after both null checks pass, so a
            // failed check leaves the lose screen showing.
            qmptUISystem.RemoveUI("lose-ui");
            qmptUISystem.ShowUI("game-ui");

            qmptGameControl.m_Current.StartLevel(m_GameplayData.LevelNumber);
        }

        public void BtnExit()
        {
            qmptGameControl.m_Current.ClearLevel();
            qmptUISystem.RemoveUI("lose-ui");
            qmptUISystem.ShowUI("MainMenu");

            // 销毁玩家
            if (qmptPlayer.m_Main != null)
            {
                Destroy(qmptPlayer.m_Main.gameObject);
            }

            Cursor.visible = true;
        }
    }
}
