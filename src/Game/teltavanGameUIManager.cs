/*
 * Runs the Main scene on its own when no teltavanUnifiedUIManager instance exists. Start picks a
 * level and builds it. The static LevelCompleted event spawns the win effect and shows the
 * completion panel. When a unified manager instance exists, both Start and the completion handler
 * return immediately and do nothing.
 */
using MyGame;
using UnityEngine;

namespace Game
{
    /// <summary>
    /// 游戏场景（Main）的UIManager
    /// 单独运行 Main 场景时由它开始关卡（没有选过关卡则从第一组第一关开始），过关后显示特效和过关面板；
    /// 有统一UI管理器时这些都由统一UI管理器做
    /// </summary>
    public class teltavanGameUIManager : MonoBehaviour
    {
        [SerializeField] private teltavanLevelCompletePanel _levelCompletePanel;
        [SerializeField] private GameObject _winEffect;
        [SerializeField] private teltavanGamePlayPanel _gamePlayPanel;

        private void OnEnable()
        {
            // The event is static, so subscribing in OnEnable and unsubscribing in OnDisable keeps
            // it from calling into a disabled or destroyed manager.
            teltavanLevelManager.LevelCompleted += OnLevelCompleted;
        }

        private void OnDisable()
        {
            teltavanLevelManager.LevelCompleted -= OnLevelCompleted;
        }

        private void Start()
        {
            if (teltavanUnifiedUIManager.Instance != null) return;
            var data = teltavanGameManager.LoadGameData;
            // A null LevelGroup means no level was chosen. The fallback is written back so that
            // UpdateLevelText reads the same level that gets built.
            if (data.LevelGroup == null)
            {
                var group = LevelGroup.All[0];
                data = new LoadGameData { LevelGroup = group, Level = group.levels[0] };
                teltavanGameManager.LoadGameData = data;
            }
            teltavanLevelManager.Instance.InitializeLevel(data.LevelGroup, data.Level);
            _gamePlayPanel.UpdateLevelText();
        }

        private void OnLevelCompleted()
        {
            if (teltavanUnifiedUIManager.Instance != null) return;
            // The effect is spawned at the world origin and is not tracked or destroyed here.
            Instantiate(_winEffect, Vector3.zero, Quaternion.identity);
            _levelCompletePanel.Show(true, null);
        }
    }
}
