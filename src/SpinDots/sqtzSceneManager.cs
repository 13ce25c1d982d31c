/*
 * A singleton component that tears down game state when leaving scenes whose names carry the
 * game's markers, when the app quits, and when the UI asks. Awake subscribes to scene-unload,
 * scene-load and quit events, and OnDestroy unsubscribes. Every path ends in CleanupScene. It
 * calls cleanup on the game, sound, score and coin managers, halts coroutines and pending Invokes
 * on the UI and player components, destroys tagged objects and particle systems, and forces a
 * garbage collection. Losing pause or focus while in the Playing state ends the round.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SpinDots
{
    /// <summary>
    /// 双球弹簧穿障碍游戏 - 场景管理器
    /// 负责管理场景加载、资源清理和游戏状态
    /// </summary>
    public class sqtzSceneManager : MonoBehaviour
    {
        // 单例实例
        public static sqtzSceneManager Instance { get; private set; }

        // 主场景名称（返回时加载的场景）
        [Header("场景设置")]
        [SerializeField] private string mainSceneName = "MainScene";

        private void Awake()
        {
            // 单例模式
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                // A duplicate returns before subscribing, so each event handler is registered
                // once, by the surviving instance.
                Destroy(gameObject);
                return;
            }

            // 注册场景卸载事件
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            SceneManager.sceneLoaded += OnSceneLoaded;
            
            // 注册应用程序退出事件
            Application.quitting += OnApplicationQuitting;
        }

        /// <summary>
        /// 场景卸载事件 - 自动清理资源
        /// </summary>
        private void OnSceneUnloaded(Scene scene)
        {
            // 检查是否是双球游戏场景
            if (IsDoubleballGameScene(scene.name))
            {
                Debug.Log($"[自动清理] 检测到双球游戏场景卸载: {scene.name}");
                // One transition can clean up twice. Unloading a matching scene triggers cleanup
                // here, and loading a non-matching one triggers the delayed pass in OnSceneLoaded.
                CleanupScene();
            }
        }

        /// <summary>
        /// 场景加载完成事件 - 确保切换到其他场景时清理资源
        /// </summary>
        private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            // Scene names are matched by case-sensitive substring. For example, "sqtzLevel1"
            // matches, while "MainScene" and "SQTZLevel" do not.
            string sceneName = scene.name;
            
            // 如果加载的不是双球游戏场景，确保清理资源
            if (!IsDoubleballGameScene(sceneName))
            {
                Debug.Log($"[自动清理] 检测到离开双球游戏场景，切换到: {sceneName}");
                // 延迟执行清理，确保所有组件都已初始化完成
                StartCoroutine(DelayedCleanup());
            }
        }

        /// <summary>
        /// 应用程序退出事件
        /// </summary>
        private void OnApplicationQuitting()
        {
            Debug.Log("[自动清理] 应用退出，执行最终清理");
            CleanupScene();
        }

        /// <summary>
        /// 延迟清理（在场景加载完成后执行）
        /// </summary>
        private System.Collections.IEnumerator DelayedCleanup()
        {
            // 等待一帧确保场景完全加载
            yield return null;
            
            // 再次检查是否真的切换到了其他场景
            string currentSceneName = SceneManager.GetActiveScene().name;
            // This checks the active scene, not the scene that was just loaded. If "MainScene" is
            // loaded additively while a "sqtz" scene stays active, no cleanup runs.
            if (!IsDoubleballGameScene(currentSceneName))
            {
                CleanupScene();
            }
        }

        /// <summary>
        /// 检查是否是双球游戏场景
        /// </summary>
        private bool IsDoubleballGameScene(string sceneName)
        {
            // 支持多种可能的场景命名
            return sceneName.Contains("shuangqiu") || 
                   sceneName.Contains("sqtz") || 
                   sceneName.Contains("双球");
        }

        /// <summary>
        /// 返回主场景（供UI调用）
        /// </summary>
        public void ReturnToMainScene()
        {
            // Cleanup runs before the load is requested. The load itself can raise the scene
            // events again, which repeats the cleanup.
            CleanupScene();
            SceneManager.LoadScene(mainSceneName);
        }

        /// <summary>
        /// 重新加载当前场景
        /// </summary>
        public void ReloadCurrentScene()
        {
            CleanupScene();
            // When a matching scene reloads, its unload event runs cleanup again. The reloaded
            // scene also matches, so no delayed pass follows.
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        /// <summary>
        /// 退出游戏（供UI调用）
        /// </summary>
        public void QuitGame()
        {
            CleanupScene();
            // Application.Quit raises the quitting event, which calls CleanupScene a second time.
            // In the editor, Quit does nothing.
            Application.Quit();
        }

        /// <summary>
        /// 清理场景资源
        /// </summary>
        public void CleanupScene()
        {
            Debug.Log("[双球游戏] 开始清理场景资源...");
            
            // 1. 清理游戏管理器
            if (sqtzGameManager.Instance != null)
            {
                // Each manager is touched only when its static Instance is set. A missing manager
                // is skipped instead of throwing.
                sqtzGameManager.Instance.CleanupGameManager();
            }

            // 2. 清理音效管理器
            if (sqtzSoundManager.Instance != null)
            {
                sqtzSoundManager.Instance.CleanupAudio();
            }

            // 3. 清理UI管理器
            var uiManager = FindObjectOfType<sqtzUIManager>();
            // FindObjectOfType returns one active instance or null. An inactive or second UI
            // manager is not cleaned.
            if (uiManager != null)
            {
                // This also cancels the UI's pending Invoke of ShowGameOverUI, which is scheduled
                // one second after GameOver.
                CleanupUIManager(uiManager);
            }

            // 4. 清理玩家控制器
            var playerController = FindObjectOfType<sqtzPlayerController>();
            if (playerController != null)
            {
                CleanupPlayerController(playerController);
            }

            // 5. 清理场景中的所有游戏对象
            CleanupGameObjects();

            // 6. 清理单例引用
            CleanupSingletonReferences();

            // 7. 强制垃圾回收
            System.GC.Collect();

            Debug.Log("[双球游戏] 场景资源清理完成！");
        }

        /// <summary>
        /// 清理UI管理器
        /// </summary>
        private void CleanupUIManager(sqtzUIManager uiManager)
        {
            if (uiManager != null)
            {
                // 停止所有协程
                uiManager.StopAllCoroutines();
                
                // 取消所有延迟调用
                uiManager.CancelInvoke();
            }
        }

        /// <summary>
        /// 清理玩家控制器
        /// </summary>
        private void CleanupPlayerController(sqtzPlayerController playerController)
        {
            if (playerController != null)
            {
                // 停止所有协程
                playerController.StopAllCoroutines();
                
                // 取消所有延迟调用
                playerController.CancelInvoke();
            }
        }

        /// <summary>
        /// 清理场景中的所有游戏对象
        /// </summary>
        private void CleanupGameObjects()
        {
            // 清理障碍物
            var obstacles = GameObject.FindGameObjectsWithTag("Obstacle");
            // FindGameObjectsWithTag finds only active objects. It throws if the tag is not
            // defined in the project.
            foreach (var obstacle in obstacles)
            {
                if (obstacle != null)
                {
                    // Destroy takes effect at the end of the frame, so these objects still exist
                    // for the rest of this cleanup.
                    Destroy(obstacle);
                }
            }

            // 清理金币
            var golds = GameObject.FindGameObjectsWithTag("Gold");
            foreach (var gold in golds)
            {
                if (gold != null)
                {
                    Destroy(gold);
                }
            }

            // 清理粒子系统
            var particles = FindObjectsOfType<ParticleSystem>();
            foreach (var particle in particles)
            {
                if (particle != null)
                {
                    particle.Stop(); // 先停止发射
                    // The whole owning GameObject is destroyed, together with every other
                    // component and child it carries, not just the particle system.
                    Destroy(particle.gameObject); // 销毁整个GameObject
                }
            }

            // 清理其他可能的游戏对象
            var trailRenderers = FindObjectsOfType<TrailRenderer>();
            foreach (var trail in trailRenderers)
            {
                if (trail != null)
                {
                    // Trails are only emptied. Their GameObjects remain in the scene.
                    trail.Clear();
                }
            }
        }

        /// <summary>
        /// 清理单例中的引用
        /// </summary>
        private void CleanupSingletonReferences()
        {
            // 清理分数管理器的引用
            if (sqtzScoreManager.Instance != null)
            {
                // The score and coin managers are cleaned only here. CleanupAudio runs again
                // below, so it is called twice in each CleanupScene.
                sqtzScoreManager.Instance.CleanupScoreManager();
            }

            // 清理金币管理器的引用
            if (sqtzCoinManager.Instance != null)
            {
                sqtzCoinManager.Instance.CleanupCoinManager();
            }

            // 清理音效管理器的引用
            if (sqtzSoundManager.Instance != null)
            {
                sqtzSoundManager.Instance.CleanupAudio();
            }
        }

        /// <summary>
        /// 暂停游戏时的清理
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            // Pausing ends the game only while the state is Playing. A pause in menus or after a
            // loss changes nothing.
            if (pauseStatus)
            {
                // 应用程序暂停时的处理
                if (sqtzGameManager.Instance != null && 
                    sqtzGameManager.Instance.GameState == GameState.Playing)
                {
                    // 如果正在游戏中，结束游戏
                    sqtzGameManager.Instance.GameOver();
                }
            }
        }

        /// <summary>
        /// 焦点变化时的处理
        /// </summary>
        private void OnApplicationFocus(bool hasFocus)
        {
            // Focus loss alone, such as switching windows on desktop, ends a running round even
            // when no pause event arrives.
            if (!hasFocus)
            {
                // 失去焦点时的处理
                if (sqtzGameManager.Instance != null && 
                    sqtzGameManager.Instance.GameState == GameState.Playing)
                {
                    sqtzGameManager.Instance.GameOver();
                }
            }
        }

        /// <summary>
        /// 销毁时的清理
        /// </summary>
        private void OnDestroy()
        {
            // 取消事件注册
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            SceneManager.sceneLoaded -= OnSceneLoaded;
            Application.quitting -= OnApplicationQuitting;
            
            // A destroyed duplicate also runs OnDestroy. This check keeps it from clearing the
            // surviving singleton's Instance.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
