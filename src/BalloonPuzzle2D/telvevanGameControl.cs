/*
 * Judges one round of the balloon puzzle. OnEnable clears the ended flag and the result in the
 * shared telvevanGameplayData. HandleWin and HandleLose pass through EndGame, which records the
 * first result only while the controller is enabled, plays a sound and, after m_ResultDelay
 * seconds, swaps the game screen for the result screen. Disabling the controller or calling
 * ResetGameState cancels a result screen that has not appeared yet.
 */
using System.Collections;
using UnityEngine;

namespace BalloonPuzzle2D
{
    // 游戏控制器类：一局的胜负。游戏管理器开始一关时启用它，回到主菜单时停用它
    public class telvevanGameControl : MonoBehaviour
    {
        // 当前控制器
        public static telvevanGameControl Current;

        /// <summary>
        /// A shared data asset, so its flags keep their values outside this component and must be
        /// reset by OnEnable and ResetGameState.
        /// </summary>
        [SerializeField] private telvevanGameplayData m_GameplayData;

        // 结算界面出现前的等待（秒），让特效播完
        public float m_ResultDelay = 1f;

        // 初始化
        private void Awake()
        {
            Current = this;
        }

        // 进入场景时先到主菜单（主菜单会停用本控制器，开始游戏时再启用）
        private void Start()
        {
            // Without the game manager, the controller stays enabled and no menu appears.
            if (telvevanGameManager.Instance != null)
            {
                telvevanGameManager.Instance.ShowMainMenu();
            }
        }

        // 每次启用都是新的一局
        private void OnEnable()
        {
            // -1 marks a round that has no result yet.
            m_GameplayData.m_GameEnded = false;
            m_GameplayData.m_GameEndResult = -1;
        }

        // 停用时取消未显示的结算界面
        private void OnDisable()
        {
            // Disabling a component does not stop its coroutines, so the pending result screen is
            // stopped here.
            StopAllCoroutines();
        }

        // 胜利
        public void HandleWin()
        {
            EndGame(1, "WinSound", "fljhwin-ui");
        }

        // 失败
        public void HandleLose()
        {
            EndGame(0, "LoseSound", "fljhlose-ui");
        }

        // Only the first result of a round counts: a cube that falls after crossing the line doesn't lose.
        private void EndGame(int result, string sound, string ui)
        {
            // A disabled controller ignores results, for example a cube that falls while the main
            // menu is showing.
            if (m_GameplayData.m_GameEnded || !isActiveAndEnabled)
            {
                return;
            }

            m_GameplayData.m_GameEnded = true;
            m_GameplayData.m_GameEndResult = result;
            telvevanSoundGallery.PlaySound(sound);
            // With the default m_ResultDelay of 1, the result screen appears one second after the
            // sound.
            StartCoroutine(ShowResult(ui));
        }

        // 稍等后显示结算界面
        private IEnumerator ShowResult(string ui)
        {
            yield return new WaitForSeconds(m_ResultDelay);
            // The in-game HUD is hidden first, so only the result screen remains.
            telvevanUISystem.RemoveUI("fljhgame-ui");
            telvevanUISystem.ShowUI(ui);
        }

        // 重置游戏状态（离开场景时）
        public void ResetGameState()
        {
            // Does what disabling and re-enabling would do for the round state, without disabling
            // the component.
            StopAllCoroutines();
            m_GameplayData.m_GameEnded = false;
            m_GameplayData.m_GameEndResult = -1;
        }

        // 销毁时清理引用
        private void OnDestroy()
        {
            if (Current == this)
            {
                Current = null;
            }
        }
    }
}
