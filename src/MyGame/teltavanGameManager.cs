/*
 * Routes the game's global screen changes from a singleton: loading a named scene, starting a
 * mini-game with LoadGameData, and returning to level selection. Each entry point first looks for
 * teltavanUnifiedUIManager.Instance and, if it exists, switches UI in place. Otherwise it loads a
 * scene through SceneManager, and LoadGame falls back to a scene named "Main". When showLoading is
 * set and teltavanSharedUIManager.LoadingPanel exists, the panel's Speed is set, the switch runs
 * in its Show callback, and the panel is hidden afterwards.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace MyGame
{
    /// <summary>
    /// 游戏管理器
    /// 负责场景切换、全局游戏状态管理等
    /// </summary>
    public class teltavanGameManager : teltavanSingleton<teltavanGameManager>
    {
        /// <summary>
        /// 总游戏次数计数器
        /// </summary>
        public static int TOTAL_GAME_COUNT
        {
            // The count is read and written through teltavanPrefManager under one key, so getter and
            // setter always share the stored value.
            get => teltavanPrefManager.GetInt("TOTAL_GAME_COUNT");
            set => teltavanPrefManager.SetInt("TOTAL_GAME_COUNT", value);
        }

        #region 加载游戏数据

        /// <summary>
        /// 加载游戏数据（静态属性，用于在场景切换间传递数据）
        /// </summary>
        public static LoadGameData LoadGameData { get; set; }

        /// <summary>
        /// 初始化
        /// </summary>
        protected override void OnInit()
        {
            // Base initialisation runs first. The 60 fps target set afterwards is a global
            // Application setting, so it stays in force across every scene loaded below.
            base.OnInit();

            //设置目标帧率60帧
            Application.targetFrameRate = 60;
        }

        #region 关卡和场景加载

        /// <summary>
        /// 加载场景（显示加载界面并切换场景）
        /// 如果是主菜单且存在统一UI管理器，使用统一UI管理器切换
        /// </summary>
        /// <param name="sceneName">场景名称</param>
        /// <param name="showLoading">是否显示加载界面</param>
        /// <param name="loadingScreenSpeed">加载界面速度</param>
        public static void LoadScene(string sceneName, bool showLoading = true, float loadingScreenSpeed = 5f)
        {
            // 如果是主菜单，并且存在统一UI管理器，使用统一UI管理器切换
            if (sceneName == "MainMenu" && teltavanUnifiedUIManager.Instance != null)
            {
                // Only the exact name "MainMenu" with a live unified manager takes this branch,
                // which switches panels instead of loading a scene. Any other name, or no manager,
                // falls through to SceneManager.LoadScene below.
                var loadingPanel = teltavanSharedUIManager.LoadingPanel;

                // Without showLoading or a loading panel the switch happens at once. Otherwise it
                // waits for the panel's Show callback and hides the panel afterwards.
                if (showLoading && loadingPanel != null)
                {
                    loadingPanel.Speed = loadingScreenSpeed;
                    loadingPanel.Show(true, () =>
                    {
                        teltavanUnifiedUIManager.Instance.SwitchToMainMenu();
                        loadingPanel.Hide();
                    });
                }
                else
                {
                    teltavanUnifiedUIManager.Instance.SwitchToMainMenu();
                }
                return;
            }

            // 否则使用原来的场景加载方式
            var originalLoadingPanel = teltavanSharedUIManager.LoadingPanel;

            if (showLoading && originalLoadingPanel != null)
            {
                // 加载界面速度
                originalLoadingPanel.Speed = loadingScreenSpeed;

                // 显示加载界面，加载界面显示动画完后执行回调切换到场景
                originalLoadingPanel.Show(true, () =>
                {
                    // 切换场景
                    SceneManager.LoadScene(sceneName);
                    // 隐藏加载界面
                    originalLoadingPanel.Hide();
                });
            }
            else
            {
                //直接切换场景
                SceneManager.LoadScene(sceneName);
            }
        }

        /// <summary>
        /// 加载闯关小游戏数据内容（显示加载界面并切换到游戏）
        /// </summary>
        /// <param name="data">游戏数据</param>
        /// <param name="showLoading">是否显示加载界面</param>
        /// <param name="loadingScreenSpeed">加载界面速度</param>
        public static void LoadGame(LoadGameData data, bool showLoading = true, float loadingScreenSpeed = 1f)
        {
            // The data is stored before any branch, so it is already set whether the switch
            // happens at once, in a callback, or after a full scene load. Because the property is
            // static, it survives SceneManager.LoadScene.
            LoadGameData = data;

            // 如果存在统一UI管理器，优先使用统一UI管理器切换到游戏界面
            if (teltavanUnifiedUIManager.Instance != null)
            {
                var uiManager = teltavanUnifiedUIManager.Instance;
                var loadingPanel = teltavanSharedUIManager.LoadingPanel;

                // 如果有加载面板，先显示加载面板
                if (showLoading && loadingPanel != null)
                {
                    // 设置一个标志来跟踪是否已经切换过场景
                    bool hasSwitched = false;
                    
                    // Both the Show callback and the delayed fallback below capture hasSwitched,
                    // so whichever fires first calls SwitchToGamePlay and the other does nothing.
                    // For example, if Show's callback has not run 1.25 s after this call, the
                    // delay switches, and the later callback is skipped.
                    loadingPanel.Speed = loadingScreenSpeed;
                    loadingPanel.Show(true, () =>
                    {
                        // 只在加载面板显示完成后切换场景，避免重复调用
                        if (!hasSwitched)
                        {
                            hasSwitched = true;
                            uiManager.SwitchToGamePlay();
                            // 确保隐藏加载界面
                            if (loadingPanel.Showing)
                            {
                                loadingPanel.Hide();
                            }
                        }
                    });
                    
                    // 作为备用方案，如果1.25秒后还没有切换场景，则强制切换
                    teltavanSimpleCoroutine.Create(uiManager.gameObject)
                        .Delay(1.25f, () =>
                        {
                            if (!hasSwitched)
                            {
                                hasSwitched = true;
                                uiManager.SwitchToGamePlay();
                                if (loadingPanel.Showing)
                                {
                                    loadingPanel.Hide();
                                }
                            }
                        });
                }
                else
                {
                    // 没有加载面板，直接切换场景
                    uiManager.SwitchToGamePlay();
                }
            }
            else
            {
                //使用原来的场景切换方式
                LoadScene("Main", showLoading, loadingScreenSpeed);
            }
        }

        /// <summary>
        /// Mirrors LoadScene's "MainMenu" branch but calls the unified manager's
        /// ReturnToLevelSelection. Without that manager it delegates to LoadScene("MainMenu"),
        /// whose own manager check then also fails, so the scene is loaded through SceneManager.
        /// </summary>
        public static void ReturnToLevelSelection(bool showLoading = true, float loadingScreenSpeed = 5f)
        {
            // 如果存在统一UI管理器，使用统一UI管理器返回
            if (teltavanUnifiedUIManager.Instance != null)
            {
                var loadingPanel = teltavanSharedUIManager.LoadingPanel;

                if (showLoading && loadingPanel != null)
                {
                    loadingPanel.Speed = loadingScreenSpeed;
                    loadingPanel.Show(true, () =>
                    {
                        teltavanUnifiedUIManager.Instance.ReturnToLevelSelection();
                        loadingPanel.Hide();
                    });
                }
                else
                {
                    teltavanUnifiedUIManager.Instance.ReturnToLevelSelection();
                }
                return;
            }

            // 否则使用原来的场景加载方式
            LoadScene("MainMenu", showLoading, loadingScreenSpeed);
        }

        #endregion

        #endregion
    }
}
