using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;

namespace RainbowJump.Scripts
{
    /// <summary>
    /// 场景切换时的资源清理和回收脚本
    /// 用于在场景加载时清理不需要的资源和释放内存
    /// </summary>
    public class SceneCleanup : MonoBehaviour
    {
        [Header("清理设置")]
        public bool cleanupOnSceneLoad = true;
        public bool cleanupOnDestroy = true;
        public bool enableDebugLog = false;
        
        /// <summary>
        /// The first instance wins. A second copy in the same scene destroys itself in Awake; the
        /// instance lives with its scene, so later scenes are left alone.
        /// </summary>
        private static SceneCleanup instance;
        
        /// <summary>
        /// 初始化清理管理器
        /// </summary>
        void Awake()
        {
            // 单例模式
            if (instance == null)
            {
                instance = this;
                
                // 监听场景加载事件
                if (cleanupOnSceneLoad)
                {
                    // cleanupOnSceneLoad is read here and again in OnDestroy to unsubscribe, so it
                    // should keep the same value between the two.
                    SceneManager.sceneLoaded += OnSceneLoaded;
                }
                
                if (enableDebugLog)
                {
                    Debug.Log("[SceneCleanup] 场景清理管理器已初始化");
                }
            }
            else
            {
                // Destroys the whole duplicate GameObject, including any other components on it.
                Destroy(gameObject);
            }
        }
        
        /// <summary>
        /// 场景加载完成后的清理回调
        /// </summary>
        void OnSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            if (enableDebugLog)
            {
                // sceneLoaded arrives after the new scene's Awake and OnEnable but before Start.
                // The cleanup therefore resets objects that have already run Awake.
                Debug.Log($"[SceneCleanup] 场景 '{scene.name}' 已加载，开始清理资源");
            }
            
            // 立即执行清理
            PerformCleanup();
        }
        
        /// <summary>
        /// 执行资源清理
        /// </summary>
        void PerformCleanup()
        {
            // 清理音频资源
            CleanupAudio();
            
            // 清理物理引用
            CleanupPhysics();
            
            // 清理静态引用
            CleanupStaticReferences();
            
            // 清理Unity资源
            CleanupUnityResources();
            
            // 在满足特定条件时运行GC
            if (ShouldForceGarbageCollection())
            {
                ForceGarbageCollection();
            }
            
            if (enableDebugLog)
            {
                Debug.Log("[SceneCleanup] 资源清理完成");
            }
        }

        /// <summary>
        /// 清理音频资源
        /// </summary>
        void CleanupAudio()
        {
            // Only active objects are found, so inactive ones keep their state.
            var audioSources = FindObjectsOfType<AudioSource>();
            foreach (var audio in audioSources)
            {
                if (audio != null && !audio.playOnAwake)
                {
                    audio.Stop();
                    // The clip is cleared on every active source that does not play on awake, so
                    // sources started by the loaded scene keep playing. Code that uses PlayOneShot or
                    // assigns its clip before playing is unaffected.
                    audio.clip = null;
                }
            }
            
            if (enableDebugLog && audioSources.Length > 0)
            {
                Debug.Log($"[SceneCleanup] 清理了 {audioSources.Length} 个音频源");
            }
        }
        
        /// <summary>
        /// 清理物理引用
        /// </summary>
        void CleanupPhysics()
        {
            var rigidbodies = FindObjectsOfType<Rigidbody2D>();
            foreach (var rb in rigidbodies)
            {
                if (rb != null)
                {
                    // Zeroes velocity on every active 2D body, kinematic ones included.
                    rb.linearVelocity = Vector2.zero;
                    rb.angularVelocity = 0f;
                }
            }
            
            if (enableDebugLog && rigidbodies.Length > 0)
            {
                Debug.Log($"[SceneCleanup] 重置了 {rigidbodies.Length} 个刚体");
            }
        }
        
        /// <summary>
        /// 清理静态引用
        /// </summary>
        void CleanupStaticReferences()
        {
            // 重置 Time.timeScale
            Time.timeScale = 1f;
            // 清理 Input 状态
            Input.ResetInputAxes();
            
            if (enableDebugLog)
            {
                Debug.Log("[SceneCleanup] 清理了静态引用");
            }
        }
        
        /// <summary>
        /// 清理Unity资源
        /// </summary>
        void CleanupUnityResources()
        {
            // 清理 TrailRenderer 的拖尾
            var trailRenderers = FindObjectsOfType<TrailRenderer>();
            foreach (var trail in trailRenderers)
            {
                if (trail != null)
                {
                    // Drops the recorded points so a trail does not streak from an earlier
                    // position.
                    trail.Clear();
                }
            }
            
            // 清理 LineRenderer 的线段
            var lineRenderers = FindObjectsOfType<LineRenderer>();
            foreach (var line in lineRenderers)
            {
                if (line != null)
                {
                    // With zero points the line draws nothing until its owner sets positions
                    // again.
                    line.positionCount = 0;
                }
            }
            
            if (enableDebugLog && (trailRenderers.Length > 0 || lineRenderers.Length > 0))
            {
                Debug.Log($"[SceneCleanup] 清理了 {trailRenderers.Length} 个拖尾和 {lineRenderers.Length} 个线渲染器");
            }
        }
        
        /// <summary>
        /// 判断是否应该强制垃圾回收
        /// </summary>
        bool ShouldForceGarbageCollection()
        {
            return false;
        }
        
        /// <summary>
        /// 强制回收
        /// </summary>
        void ForceGarbageCollection()
        {
            // 显式回收未使用的内存
            GC.Collect();
            GC.WaitForPendingFinalizers();
            
            // 使用 Unity 的资源回收机制
            UnityEngine.Resources.UnloadUnusedAssets();
            
            if (enableDebugLog)
            {
                Debug.Log("[SceneCleanup] 执行了强制垃圾回收");
            }
        }
        
        /// <summary>
        /// 手动触发清理
        /// </summary>
        public static void ManualCleanup()
        {
            if (instance != null)
            {
                // Before the first instance's Awake this only logs a warning.
                instance.PerformCleanup();
            }
            else
            {
                Debug.LogWarning("[SceneCleanup] 清理管理器未初始化，无法执行手动清理");
            }
        }
        
        /// <summary>
        /// 设置调试日志
        /// </summary>
        public static void SetDebugLog(bool enable)
        {
            if (instance != null)
            {
                // Affects only the live instance and does nothing when there is none.
                instance.enableDebugLog = enable;
            }
        }
        
        /// <summary>
        /// 应用暂停/恢复时的处理
        /// </summary>
        void OnApplicationPause(bool pauseStatus)
        {
        }
        
        /// <summary>
        /// 清理资源
        /// </summary>
        void OnDestroy()
        {
            // Destroyed duplicates skip this block, so they neither unsubscribe nor clear the live
            // instance.
            if (instance == this)
            {
                // 取消场景加载监听
                if (cleanupOnSceneLoad)
                {
                    SceneManager.sceneLoaded -= OnSceneLoaded;
                }
                
                // 执行最终清理
                if (cleanupOnDestroy)
                {
                    // OnDestroy also runs when the application quits, so this cleanup runs then
                    // too.
                    PerformCleanup();
                }
                
                instance = null;
                
                if (enableDebugLog)
                {
                    Debug.Log("[SceneCleanup] 场景清理管理器已销毁");
                }
            }
        }
    }
}
