/*
 * Handles the main menu buttons through the shared qmptGameControl.m_Current and the static
 * qmptUISystem. Exit clears the level, removes every UI and loads the scene named by
 * mainSceneName, or quits the application when that name is null or empty. A level button swaps
 * the main menu UI for the game UI and starts the chosen level.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BallPuzzlePlatformer2D
{
    public class qmptMainMenuUI : MonoBehaviour
    {
        [SerializeField, Space(10)]
        private qmptDataStorage m_DataStorage = default;
        [SerializeField, Space(10)]
        private qmptGameplayData m_GameplayData = default;
        [Header("场景退出设置"), Tooltip("退出时要加载的主场景名称，例如 'MainScene'")]
        public string mainSceneName = "MainScene";

        public void BtnExit()
        {
            if (!string.IsNullOrEmpty(mainSceneName))
            {
                ExitToMainScene();
            }
            else
            {
                Application.Quit();
            }
        }

        public void ExitToMainScene()
        {
            if (qmptGameControl.m_Current != null)
            {
                // Clearing is skipped when no controller exists, so exiting still works from a
                // menu with no level running.
                qmptGameControl.m_Current.ClearLevel();
            }
            qmptUISystem.RemoveAllUI();
            SceneManager.LoadScene(mainSceneName);
        }

        public void BtnLevel(int num)
        {
            if (qmptGameControl.m_Current == null)
            {
                Debug.LogError("qmptGameControl.m_Current is null!");
                return;
            }
            // The null check above returns before any UI change, so a missing controller leaves
            // the menu on screen.
            qmptUISystem.RemoveUI("MainMenu");
            qmptUISystem.ShowUI("game-ui");
            qmptGameControl.m_Current.StartLevel(num);
        }
    }
}
