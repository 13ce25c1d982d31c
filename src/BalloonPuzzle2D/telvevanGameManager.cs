/*
 * Singleton that moves the game between the main menu and level play. StartGame stores the chosen
 * number in the gameplay data and loads that level's prefab from the contents list; RestartLevel
 * reloads the stored number, and ContinueNextLevel advances it with wraparound first. Every load
 * destroys the one held level instance before making a new one, and ShowMainMenu stops coroutines
 * and destroys it outright. Game control and UI steps are skipped when their static handles are
 * null.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{
    // 游戏管理器类
    public class telvevanGameManager : MonoBehaviour
    {
        // 单例实例
        public static telvevanGameManager Instance;

        // 游戏状态
        [field: Header("Game State")]
        public bool IsInMainMenu { get; private set; } = true;

        /// <summary>
        /// Both references are set in the Inspector; StartGame and ContinueNextLevel return without
        /// doing anything if either is missing, while RestartLevel checks only the gameplay data.
        /// </summary>
        [Header("References")]
        [SerializeField] private telvevanGameplayData m_GameplayData;
        [SerializeField] private telvevanContents m_Contents;

        // 当前关卡实例
        private GameObject m_CurrentLevelInstance;

        // 初始化单例
        void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A later manager destroys its whole GameObject and leaves the first one as
                // Instance.
                Destroy(this.gameObject);
            }
        }

        // 初始化
        void Start()
        {
        }

        // 显示主菜单
        public void ShowMainMenu()
        {
            IsInMainMenu = true;

            // 停止所有正在运行的协程
            StopAllRunningCoroutines();

            // 卸载当前关卡
            UnloadCurrentLevel();

            // 停用游戏控制器
            if (telvevanGameControl.Current != null)
            {
                // Deactivating the controller's GameObject also stops its Update and collision
                // callbacks until StartGame switches it back on.
                telvevanGameControl.Current.gameObject.SetActive(false);
            }

            // 停止音频
            telvevanSoundGallery.StopBackgroundMusic();

            // 处理UI界面
            if (telvevanUISystem.m_Main != null)
            {
                // 先移除游戏相关的UI
                telvevanUISystem.RemoveUI("fljhgame-ui");
                telvevanUISystem.RemoveUI("fljhwin-ui");
                telvevanUISystem.RemoveUI("fljhlose-ui");

                // 然后显示主菜单
                telvevanUISystem.ShowUI("telvevanMainMenu");
            }

            // 显示鼠标光标
            Cursor.visible = true;

            // 恢复正常时间流速
            Time.timeScale = 1.0f;
        }

        // 开始游戏
        public void StartGame(int levelNumber)
        {
            if (m_GameplayData == null || m_Contents == null)
            {
                return;
            }

            IsInMainMenu = false;

            // 加载选定关卡
            m_GameplayData.LevelNumber = levelNumber;

            // 移除主菜单UI
            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.RemoveUI("telvevanMainMenu");
            }

            // 加载游戏内容
            LoadLevel(levelNumber);

            // 激活游戏控制器
            if (telvevanGameControl.Current != null)
            {
                telvevanGameControl.Current.gameObject.SetActive(true);
            }

            // 显示游戏UI
            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.ShowUI("fljhgame-ui");
            }

            // 播放背景音乐
            telvevanSoundGallery.PlayBackgroundMusic("GameMusic");
        }

        // 重新开始关卡
        public void RestartLevel()
        {
            if (m_GameplayData == null)
            {
                return;
            }

            // 使用游戏数据中的关卡号重启
            LoadLevel(m_GameplayData.LevelNumber);

            // 激活游戏控制器
            if (telvevanGameControl.Current != null)
            {
                // Switching off then on runs the controller's OnDisable and OnEnable again even
                // when it was already active, so each reload reaches it as a fresh enable.
                telvevanGameControl.Current.gameObject.SetActive(false);
                telvevanGameControl.Current.gameObject.SetActive(true);
            }

            // 显示游戏UI，并且移除结算UI
            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.RemoveUI("fljhwin-ui");
                telvevanUISystem.RemoveUI("fljhlose-ui");
                telvevanUISystem.ShowUI("fljhgame-ui");
            }
        }

        // 继续下一关
        public void ContinueNextLevel()
        {
            // With three levels, LevelNumber 2 gives nextLevel 3, which is past the last index 2
            // and wraps to 0; LevelNumber 0 simply goes to 1.
            if (m_GameplayData == null || m_Contents == null)
            {
                return;
            }

            // 获取下一关卡号
            int nextLevel = m_GameplayData.LevelNumber + 1;

            // 检查是否有下一关
            if (nextLevel > m_Contents.m_Levels.Length - 1)
            {
                // 如果已经是最后一关，则返回第一关
                nextLevel = 0;
            }

            // 更新关卡号
            m_GameplayData.LevelNumber = nextLevel;

            // 加载新关卡
            LoadLevel(nextLevel);

            // 激活游戏控制器
            if (telvevanGameControl.Current != null)
            {
                telvevanGameControl.Current.gameObject.SetActive(false);
                telvevanGameControl.Current.gameObject.SetActive(true);
            }

            // 显示游戏UI，并且移除结算UI
            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.RemoveUI("fljhwin-ui");
                telvevanUISystem.ShowUI("fljhgame-ui");
            }
        }

        // 加载关卡
        private void LoadLevel(int levelNumber)
        {
            // 确保先卸载之前的关卡
            UnloadCurrentLevel();

            // 确保关卡号在有效范围内
            if (levelNumber >= 0 && levelNumber < m_Contents.m_Levels.Length)
            {
                // A number outside 0 to Length-1, such as -1, leaves no level loaded, because the
                // previous one was already destroyed above; m_Contents is used here without a null
                // check.
                telvevanLevel currentLevel = m_Contents.m_Levels[levelNumber];

                // 检查是否为空
                if (currentLevel == null)
                {
                    // A null entry here, or a null prefab below, also ends with no level instance.
                    return;
                }

                // 获取关卡预制体
                GameObject levelPrefab = currentLevel.m_LevelPrefab;

                if (levelPrefab != null)
                {
                    // 实例化关卡
                    m_CurrentLevelInstance = Instantiate(levelPrefab);
                }
            }
        }

        // 卸载当前关卡
        private void UnloadCurrentLevel()
        {
            if (m_CurrentLevelInstance != null)
            {
                // Destroy takes effect at the end of the frame; clearing the field at once means
                // it only ever refers to the newly instantiated level.
                Destroy(m_CurrentLevelInstance);
                m_CurrentLevelInstance = null;
            }
        }

        // 停止所有正在运行的协程
        private void StopAllRunningCoroutines()
        {
            // Coroutines are stopped on the game control, the UI system and this manager, so none
            // keeps running into the menu.
            if (telvevanGameControl.Current != null)
            {
                telvevanGameControl.Current.StopAllCoroutines();
            }

            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.m_Main.StopAllCoroutines();
            }

            // 停止自身的协程
            StopAllCoroutines();
        }

        // 销毁时清理单例引用
        void OnDestroy()
        {
            // Only the registered instance clears the static, so a destroyed duplicate leaves the
            // live Instance in place.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
