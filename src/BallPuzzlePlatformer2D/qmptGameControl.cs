/*
 * Runs rounds of the ball platformer. StartLevel removes any previous level and ball, resets the
 * round fields in the shared qmptGameplayData, builds the chosen level from qmptContents and
 * places a new ball at its PlayerStart. The ball reports reaching the goal through HandleWin, and
 * HandleLose ends the round as a loss. Both pass through EndGame, which marks the round as ended,
 * plays a sound and swaps the game screen for the result screen.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    // 游戏控制：生成关卡和玩家小球，处理胜利与失败
    public class qmptGameControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; the ball and other scripts call through it.
        /// </summary>
        public static qmptGameControl m_Current;

        [SerializeField, Space(10)]
        private qmptGameplayData m_GameplayData = default;

        [SerializeField, Space(10)]
        private qmptContents m_Contents = default;

        // 玩家小球预制体，出生在关卡里名为 "PlayerStart" 的子物体处
        public GameObject m_PlayerPrefab;

        // 当前关卡实例
        private GameObject m_LevelObject;

        private void Awake()
        {
            m_Current = this;
        }

        private void Start()
        {
            // 进入场景先显示主菜单
            qmptUISystem.ShowUI("MainMenu");
        }

        // 开始第 num 关（重新开始也走这里）
        public void StartLevel(int num)
        {
            ClearLevel();
            if (qmptPlayer.m_Main != null)
            {
                // The new ball's Awake overwrites qmptPlayer.m_Main, so the old ball's OnDestroy
                // sees it is no longer m_Main and leaves the new reference alone.
                Destroy(qmptPlayer.m_Main.gameObject);
            }

            // The restart button replays LevelNumber, so it is set here for every start.
            m_GameplayData.LevelNumber = num;
            m_GameplayData.m_GameEnded = false;
            // -1 means the round has no result yet; EndGame sets 1 for a win and 0 for a loss.
            m_GameplayData.m_GameEndResult = -1;

            // num is a zero-based index into m_Levels, so num 0 is the first level; an index
            // outside the array throws.
            m_LevelObject = Instantiate(m_Contents.m_Levels[num].m_LevelPrefab);
            Transform start = m_LevelObject.transform.Find("PlayerStart");
            // If the level has no child named PlayerStart, the ball spawns at the world origin.
            Instantiate(m_PlayerPrefab, start != null ? start.position : Vector3.zero, Quaternion.identity);

            // The cursor is hidden during play and shown again by EndGame.
            Cursor.visible = false;
        }

        // 清除当前关卡
        public void ClearLevel()
        {
            if (m_LevelObject != null)
            {
                Destroy(m_LevelObject);
                m_LevelObject = null;
            }
        }

        // 到达终点
        public void HandleWin()
        {
            if (m_GameplayData.m_GameEnded)
            {
                return;
            }

            // 小球停在终点
            if (qmptPlayer.m_Main != null)
            {
                // Disabling the script stops input, and turning off simulation freezes the body
                // where it touched the goal.
                qmptPlayer.m_Main.enabled = false;
                qmptPlayer.m_Main.GetComponent<Rigidbody2D>().simulated = false;
            }
            EndGame(1, "win-ui", "win");
        }

        // 小球落地
        public void HandleLose()
        {
            // Only the first end of a round counts, so a ball that falls after the goal doesn't lose.
            if (m_GameplayData.m_GameEnded)
            {
                return;
            }

            EndGame(0, "lose-ui", "lose");
        }

        private void EndGame(int result, string ui, string sound)
        {
            m_GameplayData.m_GameEnded = true;
            m_GameplayData.m_GameEndResult = result;
            qmptSoundGallery.PlaySound(sound);
            // The in-game HUD is hidden before the result screen is shown on top.
            qmptUISystem.RemoveUI("game-ui");
            qmptUISystem.ShowUI(ui);
            Cursor.visible = true;
        }

        private void OnDestroy()
        {
            if (m_Current == this)
            {
                m_Current = null;
            }
        }
    }
}
