using UnityEngine;
using System.Collections.Generic;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 场景清理管理器 / Scene cleanup manager
    /// 负责在场景切换时清理单例、静态变量和协程
    /// Handles cleanup of singletons, static variables, and coroutines during scene transitions
    /// </summary>
    [DisallowMultipleComponent]
    public class SceneCleanupManager : MonoBehaviour
    {
        public static SceneCleanupManager instance;
        /// <summary>
        /// Static and never cleared by a scene load. It blocks only nested calls, so cleanups that
        /// run one after another each run in full.
        /// </summary>
        private static bool isCleaningUp = false;

        private void Awake()
        {
            // 作为单例 / Make it a singleton
            if (instance == null)
            {
                instance = this;
            }
            else
            {
                // Whichever manager registers first is kept. Later copies remove their whole
                // GameObject, and their OnDestroy does not run a cleanup because they are not the
                // instance.
                Destroy(gameObject);
            }
        }

        private void OnDestroy()
        {
            // 清理自身引用 / Clean up self reference
            if (instance == this)
            {
                // Runs only for the registered instance, so destroying a duplicate leaves shared
                // state alone.
                CleanupCurrentScene();
                instance = null;
            }
        }

        /// <summary>
        /// 清理当前场景的所有单例和静态变量
        /// Clean up all singletons and static variables in current scene
        /// </summary>
        public static void CleanupCurrentScene()
        {
            if (isCleaningUp)
            {
                return; // 防止重复清理 / Prevent duplicate cleanup
            }

            isCleaningUp = true;

            try
            {
                // 清理场景单例 / Clean up scene singletons
                CleanupSingletons();
                
                // 重置静态变量 / Reset static variables
                ResetStaticVariables();
                
                // 停止所有协程 / Stop all coroutines
                StopAllCoroutines();
                
                // 清理音频 / Clean up audio
                CleanupAudio();

            }
            catch (System.Exception e)
            {
                // Only the message is logged. Steps after the one that threw are skipped for this
                // call.
                Debug.LogError($"[SceneCleanupManager] 清理过程中发生错误 / Error during cleanup: {e.Message}");
            }
            finally
            {
                // Reset in finally so a failed cleanup does not block every later one.
                isCleaningUp = false;
            }
        }

        /// <summary>
        /// 清理单例实例 / Clean up singleton instances
        /// </summary>
        private static void CleanupSingletons()
        {
            // 清理AudioSources单例 / Clean up AudioSources singleton
            if (AudioSources.instance != null)
            {
                // 停止音频播放 / Stop audio playback
                try
                {
                    // Stopped here because Destroy takes effect only at the end of the frame, and
                    // playback would otherwise go on until then.
                    var musicSource = AudioSources.instance.MusicAudioSource();
                    var sfxSource = AudioSources.instance.SFXAudioSource();
                    
                    if (musicSource != null)
                        musicSource.Stop();
                    if (sfxSource != null)
                        sfxSource.Stop();
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning($"[SceneCleanupManager] 停止音频时出错 / Error stopping audio: {e.Message}");
                }

                Destroy(AudioSources.instance.gameObject);
                // Cleared now rather than after the deferred Destroy, so other code this frame
                // already sees no instance.
                AudioSources.instance = null;
            }

            // 清理DrawCanvas单例 / Clean up DrawCanvas singleton  
            if (DrawCanvas.instance != null)
            {
                Destroy(DrawCanvas.instance.gameObject);
                DrawCanvas.instance = null;
            }

            // 清理ShapesCanvas单例 / Clean up ShapesCanvas singleton
            if (ShapesCanvas.instance != null)
            {
                Destroy(ShapesCanvas.instance.gameObject);
                ShapesCanvas.instance = null;
                ShapesCanvas.shapeOrder = null;
            }

            // 清理ShapesManager单例和数据 / Clean up ShapesManager singleton and data
            if (ShapesManager.instance != null)
            {
                // 清理引用，避免保持对销毁对象的引用 / Clean up references to avoid holding references to destroyed objects
                if (ShapesManager.instance.shapes != null)
                {
                    foreach (var shape in ShapesManager.instance.shapes)
                    {
                        if (shape != null && shape.gamePrefab != null)
                        {
                            // Drops each shape's prefab reference before the list is cleared, so
                            // emptied entries no longer point at it.
                            shape.gamePrefab = null;
                        }
                    }
                    ShapesManager.instance.shapes.Clear();
                }

                Destroy(ShapesManager.instance.gameObject);
                ShapesManager.instance = null;
            }
        }

        /// <summary>
        /// 重置静态变量 / Reset static variables
        /// </summary>
        private static void ResetStaticVariables()
        {
            // 重置游戏管理器状态 / Reset game manager state
            GameManager.interactable = false;
            GameManager.pointerInDrawArea = false;
            GameManager.clickDownOnDrawArea = false;
            GameManager.uiEvents = null;

            // 重置工具状态 / Reset tool state
            Tool.selectedContentIndex = 0;

            // 重置拖拽和缩放状态 / Reset drag and zoom state
            CameraDrag.touchBegan = false;
            CameraDrag.isRunning = false;
            CameraDrag.isCameraDraging = false;
            
            CameraZoom.zoomStartedBefore = false;
            CameraZoom.isCameraZooming = false;
            CameraZoom.isRunning = false;
            CameraZoom.currentOrthographicSize = 0f;

            // 清理绘图区域静态数据 / Clean up drawing area static data
            if (Area.shapesDrawingContents != null)
            {
                // 清理引用 / Clean up references
                foreach (var content in Area.shapesDrawingContents)
                {
                    if (content != null && content.gameObject != null)
                    {
                        // Area.shapesDrawingContents is cleared right after, so it holds no
                        // references to objects pending destruction.
                        Destroy(content.gameObject);
                    }
                }
                Area.shapesDrawingContents.Clear();
            }

            // 重置形状相关静态变量 / Reset shape related static variables
            TableShape.selectedShape = null;
            Shape.currentShapeIndex = 0;
            ShapesCanvas.shapeOrder = null;

            // 清理形状表格数据 / Clean up shape table data
            if (ShapesTable.shapes != null)
            {
                ShapesTable.shapes.Clear();
            }
        }

        /// <summary>
        /// 停止所有协程 / Stop all coroutines
        /// </summary>
        private static void StopAllCoroutines()
        {
            // This includes the manager itself, so any coroutine already running on it is stopped
            // as well. FindObjectsOfType skips inactive objects, so their coroutines are
            // untouched.
            var allMonoBehaviours = FindObjectsOfType<MonoBehaviour>();
            if (allMonoBehaviours != null)
            {
                foreach (var mb in allMonoBehaviours)
                {
                    if (mb != null && mb.gameObject != null)
                    {
                        try
                        {
                            mb.StopAllCoroutines();
                        }
                        catch (System.Exception e)
                        {
                            Debug.LogWarning($"[SceneCleanupManager] 停止协程时出错 / Error stopping coroutines: {e.Message}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 清理音频 / Clean up audio
        /// </summary>
        private static void CleanupAudio()
        {
            // Like the coroutine pass, this sees only active objects.
            var audioSources = FindObjectsOfType<AudioSource>();
            if (audioSources != null)
            {
                foreach (var source in audioSources)
                {
                    if (source != null && source.isPlaying)
                    {
                        source.Stop();
                    }
                }
            }
        }

        /// <summary>
        /// 执行清理并加载新场景 / Perform cleanup and load new scene
        /// </summary>
        /// <param name="sceneName">要加载的场景名称 / Scene name to load</param>
        public static void CleanupAndLoadScene(string sceneName)
        {
            // A missing name is rejected before anything is cleared, so the current scene keeps
            // its state.
            if (string.IsNullOrEmpty(sceneName))
            {
                Debug.LogError("[SceneCleanupManager] 场景名称为空 / Scene name is empty");
                return;
            }

            // Order matters: cleanup stops every coroutine, including this manager's. The loading
            // coroutine must therefore start afterwards.
            CleanupCurrentScene();
            
            // 使用协程延迟加载场景，确保清理完成 / Use coroutine to delay scene loading, ensure cleanup is complete
            if (instance != null && instance.gameObject != null)
            {
                // CleanupSingletons never destroys this manager, so the coroutine host survives
                // the cleanup.
                instance.StartCoroutine(instance.LoadSceneAfterCleanup(sceneName));
            }
            else
            {
                // 如果没有 instance，直接加载场景 / If no instance, load scene directly
                UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
            }
        }

        /// <summary>
        /// 清理完成后加载场景 / Load scene after cleanup
        /// </summary>
        private System.Collections.IEnumerator LoadSceneAfterCleanup(string sceneName)
        {
            // 等待一帧确保清理完成 / Wait one frame to ensure cleanup is complete
            yield return null;
            
            // 卸载未使用的资源 / Unload unused assets
            Resources.UnloadUnusedAssets();
            // One frame has passed, so the deferred Destroy calls have completed. Those objects no
            // longer hold assets when unused assets are unloaded and memory is collected.
            System.GC.Collect();
            
            // 再等待一帧 / Wait another frame
            yield return null;
            
            // 加载新场景 / Load new scene
            UnityEngine.SceneManagement.SceneManager.LoadScene(sceneName);
        }

        /// <summary>
        /// OnDestroy may run after this and clean up a second time. The guard does not block that,
        /// because the first call has already finished.
        /// </summary>
        private void OnApplicationQuit()
        {
            // 应用退出时清理资源 / Clean up resources when application quits
            CleanupCurrentScene();
        }
    }
}
