/*
 * Reacts to app lifecycle events and scene unloading. On Android, losing focus or pausing stops
 * the game and all background shakers and lowers the target frame rate, while regaining focus only
 * raises the frame rate again. When a scene unloads, it stops and clears the YcGameManager
 * singleton, calls YcUIManager.ClearInstance, and destroys every remaining circle and UFO. On
 * Android it then forces garbage collection and unloads unused assets, as configured. The static
 * event subscriptions made in Awake are removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class YcSceneExitManager : MonoBehaviour
{
    [Header("安卓性能优化")]
    [SerializeField] private bool forceGarbageCollection = true; // 退出时强制垃圾回收
    [SerializeField] private bool unloadUnusedAssets = true;     // 卸载未使用的资源
    
    private void Awake()
    {
        // 监听场景卸载事件
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        
        // 监听应用焦点变化（安卓切后台检测）
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.focusChanged += OnApplicationFocusChanged;
        }
    }
    
    private void OnApplicationFocusChanged(bool hasFocus)
    {
        // 在安卓设备上，当应用失去焦点时停止游戏逻辑以节省资源
        if (!hasFocus)
        {
            PauseGameForPerformance();
        }
        else
        {
            ResumeGameFromPause();
        }
    }
    
    /// <summary>
    /// Unity sends this message itself. On Android it can arrive together with focusChanged for the
    /// same switch, so the pause steps may run twice, but StopGame and StopShaking return early
    /// when repeated.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // 安卓系统切到后台时暂停游戏逻辑
        if (Application.platform == RuntimePlatform.Android)
        {
            if (pauseStatus)
            {
                PauseGameForPerformance();
            }
            else
            {
                ResumeGameFromPause();
            }
        }
    }
    
    /// <summary>
    /// 为性能优化暂停游戏
    /// </summary>
    private void PauseGameForPerformance()
    {
        // 停止游戏管理器（这会停止所有协程和扩散逻辑）
        if (YcGameManager.Instance != null)
        {
            // StopGame also stops the manager's own shaker; the scene-wide search below catches
            // any others.
            YcGameManager.Instance.StopGame();
        }
        
        // 停止背景震动
        StopAllBackgroundShakers();
        
        // 降低帧率以节省电量
        Application.targetFrameRate = 30;
    }
    
    /// <summary>
    /// 从暂停状态恢复
    /// </summary>
    private void ResumeGameFromPause()
    {
        // 恢复帧率到正常水平
        Application.targetFrameRate = 60;
    }
    
    /// <summary>
    /// 场景卸载时的清理逻辑
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        // 清理游戏管理器实例
        if (YcGameManager.Instance != null)
        {
            YcGameManager.Instance.StopGame();
            // ClearInstance calls StopGame again, which returns early. The manager object remains,
            // but Instance becomes null.
            YcGameManager.ClearInstance(); // 清理静态引用
        }
        
        // 清理UI管理器实例
        if (YcUIManager.Instance != null)
        {
            YcUIManager.ClearInstance(); // 清理UI管理器引用
        }
        
        // 清理所有可能残留的游戏对象
        CleanupRemainingObjects();
        
        // 安卓性能优化：退出时强制垃圾回收
        if (Application.platform == RuntimePlatform.Android)
        {
            PerformMobileMemoryCleanup();
        }
    }
    
    /// <summary>
    /// 清理剩余的游戏对象
    /// </summary>
    private void CleanupRemainingObjects()
    {
        // 清理所有圆圈对象
        YcCircleController[] circles = FindObjectsOfType<YcCircleController>();
        foreach (var circle in circles)
        {
            if (circle != null)
            {
                circle.StopExpansion();
                Destroy(circle.gameObject);
            }
        }
        
        // 清理所有UFO对象
        YcUFOController[] ufos = FindObjectsOfType<YcUFOController>();
        foreach (var ufo in ufos)
        {
            if (ufo != null)
            {
                ufo.StopExpansion();
                Destroy(ufo.gameObject);
            }
        }
        
        // 停止所有背景震动器
        StopAllBackgroundShakers();
    }
    
    /// <summary>
    /// 停止所有背景震动器
    /// </summary>
    private void StopAllBackgroundShakers()
    {
        YcBackgroundShaker[] shakers = FindObjectsOfType<YcBackgroundShaker>();
        foreach (var shaker in shakers)
        {
            if (shaker != null)
            {
                shaker.StopShaking();
            }
        }
    }
    
    /// <summary>
    /// 执行移动端内存清理
    /// </summary>
    private void PerformMobileMemoryCleanup()
    {
        // 强制垃圾回收
        if (forceGarbageCollection)
        {
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
            // The second pass reclaims objects whose finalizers ran after the first pass.
            System.GC.Collect(); // 第二次回收以确保所有对象被释放
        }
        
        // 卸载未使用的资源
        if (unloadUnusedAssets)
        {
            // This starts an asynchronous operation, which is not awaited here.
            Resources.UnloadUnusedAssets();
        }
    }
    
    /// <summary>
    /// 手动触发内存清理
    /// </summary>
    public void ForceMemoryCleanup()
    {
        // Runs on any platform, unlike the cleanup on the scene-unload path.
        CleanupRemainingObjects();
        PerformMobileMemoryCleanup();
    }
    
    private void OnDestroy()
    {
        // 取消事件监听
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 取消应用焦点监听
        if (Application.platform == RuntimePlatform.Android)
        {
            Application.focusChanged -= OnApplicationFocusChanged;
        }
    }
}
