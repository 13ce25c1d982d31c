/*
 * Singleton that resets the balloon game's shared runtime state around scene changes. CleanupScene
 * stops coroutines on the game control, UI system and game manager, stops and clears every
 * AudioSource on the main sound gallery, destroys all UI on the stack and resets its bookkeeping,
 * resets the game control's state, and restores time scale and cursor. It runs before
 * ReturnToMainScene, ReloadCurrentScene and QuitGame act, and whenever an unloaded scene's name
 * passes the balloon-game name test.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace BalloonPuzzle2D
{
    // 场景管理器类
    public class telvevanSceneManager : MonoBehaviour
    {
        // 单例实例
        public static telvevanSceneManager Instance { get; private set; }

        // 主菜单场景名
        [Header("场景设置")]
        [SerializeField] private string mainSceneName = "MainScene";

        // 初始化单例
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
            }
            else
            {
                Destroy(gameObject);
                // The duplicate returns before subscribing, so only the surviving instance listens
                // for unloads.
                return;
            }

            // 监听场景卸载事件
            SceneManager.sceneUnloaded += OnSceneUnloaded;
        }

        // 销毁时取消订阅
        private void OnDestroy()
        {
            // Removing a handler that was never added has no effect, so for a destroyed duplicate
            // this line changes nothing.
            SceneManager.sceneUnloaded -= OnSceneUnloaded;

            if (Instance == this)
            {
                Instance = null;
            }
        }

        // 场景卸载时执行清理
        private void OnSceneUnloaded(Scene scene)
        {
            // 检查卸载的场景是否是吹气球游戏场景
            if (IsBaloonGameScene(scene.name))
            {
                // Cleanup also runs after an unload, so the shared systems are reset even when the
                // scene was left without going through this class.
                CleanupScene();
            }
        }

        // 返回主场景
        public void ReturnToMainScene()
        {
            // 执行清理
            CleanupScene();

            // 加载主场景
            SceneManager.LoadScene(mainSceneName);
        }

        // 重新加载当前场景
        public void ReloadCurrentScene()
        {
            // 执行清理
            CleanupScene();

            // 重新加载当前场景
            SceneManager.LoadScene(SceneManager.GetActiveScene().name);
        }

        // 执行场景清理
        private void CleanupScene()
        {            
            // 停止所有协程
            StopAllCoroutinesInScene();

            // 清理音频系统
            CleanupAudioSystem();

            // 清理UI系统
            CleanupUISystem();

            // 清理游戏控制器
            CleanupGameControl();

            // 清理游戏管理器
            CleanupGameManager();

            // 恢复时间流速
            Time.timeScale = 1.0f;

            // 显示鼠标光标
            Cursor.visible = true;
        }

        // 停止场景中所有的协程
        private void StopAllCoroutinesInScene()
        {
            // 停止游戏控制器的协程
            if (telvevanGameControl.Current != null)
            {
                telvevanGameControl.Current.StopAllCoroutines();
            }

            // 停止UI系统的协程
            if (telvevanUISystem.m_Main != null)
            {
                telvevanUISystem.m_Main.StopAllCoroutines();
            }

            // 停止游戏管理器的协程
            if (telvevanGameManager.Instance != null)
            {
                telvevanGameManager.Instance.StopAllCoroutines();
            }
        }

        // 清理音频系统
        private void CleanupAudioSystem()
        {
            if (telvevanSoundGallery.MainSoundGallery != null)
            {
                // 停止背景音乐
                telvevanSoundGallery.StopBackgroundMusic();

                // 停止所有音效
                AudioSource[] audioSources = telvevanSoundGallery.MainSoundGallery.GetComponents<AudioSource>();
                // GetComponents looks only at the sound gallery's own GameObject, not its
                // children.
                foreach (var audioSource in audioSources)
                {
                    if (audioSource != null)
                    {
                        audioSource.Stop();
                        // With the clip cleared, a later Play on this source has nothing to replay
                        // until a new clip is assigned.
                        audioSource.clip = null;
                    }
                }
            }
        }

        // 清理UI系统
        private void CleanupUISystem()
        {
            // Entries are destroyed from the top of the stack down; Destroy is deferred to the end
            // of the frame and the list is emptied only after the loop, so the indices stay valid
            // throughout.
            if (telvevanUISystem.m_Main != null && telvevanUISystem.m_Main.m_UIStack != null)
            {
                // 清除所有UI
                for (int i = telvevanUISystem.m_Main.m_UIStack.Count - 1; i >= 0; i--)
                {
                    if (telvevanUISystem.m_Main.m_UIStack[i] != null)
                    {
                        Destroy(telvevanUISystem.m_Main.m_UIStack[i]);
                    }
                }

                telvevanUISystem.m_Main.m_UIStack.Clear();
                // The last-UI reference and layer counter are reset together with the emptied
                // stack.
                telvevanUISystem.m_Main.m_LastUI = null;
                telvevanUISystem.m_Main.m_LayerOrder = 1;
            }
        }

        // 清理游戏控制器
        private void CleanupGameControl()
        {
            // 使用游戏控制器的内置重置方法
            if (telvevanGameControl.Current != null)
            {
                telvevanGameControl.Current.ResetGameState();
            }
        }

        // 清理游戏管理器
        private void CleanupGameManager()
        {
           
        }

        // 检查是否是吹气球游戏场景
        private bool IsBaloonGameScene(string sceneName)
        {
            // The test is case-sensitive: "BalloonLevel" and "balloon_2" match, but "BALLOON" and
            // "MainScene" do not.
            return sceneName.Contains("fulijihua") ||
                   sceneName.Contains("telvevan") ||
                   sceneName.Contains("balloon") ||
                   sceneName.Contains("Balloon");
        }

        // 退出游戏
        public void QuitGame()
        {
            // Cleanup runs before quitting; in the editor Application.Quit does nothing, so this
            // still leaves the systems reset.
            CleanupScene();
            Application.Quit();
        }
    }
}
