/*
 * Drives the win screen. Continue advances the shared level number, wrapping past the last level,
 * swaps the win UI for the game UI and starts that level. Returning to the menu clears the level,
 * swaps the UI, destroys the player object and shows the cursor.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
	public class qmptWinUI : MonoBehaviour
	{
		[SerializeField, Space(10)]
		private qmptGameplayData m_GameplayData = default;

		[SerializeField, Space(10)]
		private qmptContents m_Contents = default;

		private void Start()
		{
		}

		private void Update()
		{
		}

		public void Continue()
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
			
			if (m_Contents == null)
			{
				Debug.LogError("m_Contents is null! Please assign it in the Inspector.");
				return;
			}

			// All three checks come first, so a failed check leaves LevelNumber unchanged. For
			// example, with 5 levels LevelNumber 4 becomes 5, which exceeds 4, so it wraps to 0.
			m_GameplayData.LevelNumber += 1;
			if (m_GameplayData.LevelNumber > m_Contents.m_Levels.Length - 1)
			{
				m_GameplayData.LevelNumber = 0;
			}

			qmptUISystem.RemoveUI("win-ui");
			qmptUISystem.ShowUI("game-ui");
			qmptGameControl.m_Current.StartLevel(m_GameplayData.LevelNumber);
		}

		public void BtnBackToMenu()
		{
			qmptGameControl.m_Current.ClearLevel();
			qmptUISystem.RemoveUI("win-ui");
			qmptUISystem.ShowUI("MainMenu");

			// Destroy the player GameObject
			if (qmptPlayer.m_Main != null)
			{
				Destroy(qmptPlayer.m_Main.gameObject);
			}

			Cursor.visible = true;
		}
	}
}
