/*
 * Tears down the lasso game's runtime state when this object is destroyed. It has the manager
 * singleton stop its coroutines, remove horses and stop audio, stops a tmbisAudioManager, destroys
 * every horse found, resets the lasso and forces a garbage collection. Pausing the app or losing
 * focus only unloads unused assets and collects garbage, leaving game state alone.
 */
using UnityEngine;

/// <summary>
/// 套马比赛场景清理管理器
/// 负责在玩家离开场景时清理所有运行时产生的资源
/// </summary>
public class tmbisSceneCleanup : MonoBehaviour
{
    [Header("清理设置")]
    [SerializeField] private bool enableDebugLog = true;

    /// <summary>
    /// Runs when this object is destroyed, including on scene unload; objects destroyed earlier
    /// compare equal to null in Unity and are skipped by the checks below.
    /// </summary>
    private void OnDestroy()
    {
        // 场景销毁时执行清理
        CleanupScene();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Runs on pause only, not on resume.
        if (pauseStatus)
        {
            // 应用暂停时也执行清理（如从游戏退回桌面）
            PerformMemoryCleanup();
        }
    }

    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // 应用失去焦点时也执行清理（如切换到其他应用）
            PerformMemoryCleanup();
        }
    }

    /// <summary>
    /// 清理场景
    /// </summary>
    public void CleanupScene()
    {
        if (enableDebugLog)
        {
            Debug.Log("开始清理套马比赛场景...");
        }

        // 清理游戏管理器
        CleanupGameManager();
        
        // 清理音频管理器
        CleanupAudioManager();
        
        // 清理马匹
        CleanupHorses();
        
        // 清理套马杆
        CleanupLasso();
        
        // 强制垃圾回收
        PerformGarbageCollection();

        if (enableDebugLog)
        {
            Debug.Log("套马比赛场景清理完成！");
        }
    }

    /// <summary>
    /// 清理游戏管理器
    /// </summary>
    private void CleanupGameManager()
    {
        if (tmbisGameManager.Instance != null)
        {
            tmbisGameManager.Instance.CleanupRuntime();
        }
    }

    /// <summary>
    /// 清理音频管理器
    /// </summary>
    private void CleanupAudioManager()
    {
        // 查找并清理音频管理器
        var audioManager = FindObjectOfType<tmbisAudioManager>();
        // Found by type, so the first active tmbisAudioManager in the scene is the one stopped.
        if (audioManager != null)
        {
            audioManager.StopAllAudio();
        }
    }

    /// <summary>
    /// 清理马匹
    /// </summary>
    private void CleanupHorses()
    {
        // 查找并清理所有马匹
        var horses = FindObjectsOfType<tmbisHorse>();
        // FindObjectsOfType returns only active objects; each horse is locked before Destroy,
        // which takes effect at the end of the frame.
        foreach (var horse in horses)
        {
            if (horse != null)
            {
                // 禁用点击
                horse.SetClickable(false);
                // 销毁马匹对象
                Destroy(horse.gameObject);
            }
        }
        
        // The count is of horses found, including any the manager's own cleanup already marked for
        // destruction.
        if (enableDebugLog && horses.Length > 0)
        {
            Debug.Log($"清理了 {horses.Length} 匹马");
        }
    }

    /// <summary>
    /// 清理套马杆
    /// </summary>
    private void CleanupLasso()
    {
        // 查找并重置套马杆
        var lasso = FindObjectOfType<tmbisLasso>();
        // The lasso is not destroyed, only stopped and returned to its spawn point.
        if (lasso != null)
        {
            lasso.ResetLasso();
        }
    }

    /// <summary>
    /// 执行内存清理（适用于移动平台）
    /// </summary>
    private void PerformMemoryCleanup()
    {
        if (enableDebugLog)
        {
            Debug.Log("执行内存清理...");
        }

        // 执行清理
        Resources.UnloadUnusedAssets();
        // UnloadUnusedAssets runs asynchronously, so this collection does not wait for it to
        // finish.
        PerformGarbageCollection();
    }

    /// <summary>
    /// 执行垃圾回收
    /// </summary>
    private void PerformGarbageCollection()
    {
        // 强制进行完整的垃圾回收
        System.GC.Collect();
        
        if (enableDebugLog)
        {
            Debug.Log("垃圾回收完成");
        }
    }

    /// <summary>
    /// 手动触发清理（可用于测试）
    /// </summary>
    public static void ManualCleanup()
    {
        // Only the first instance found is cleaned; with none in the scene, nothing happens.
        var cleanupInstance = FindObjectOfType<tmbisSceneCleanup>();
        if (cleanupInstance != null)
        {
            cleanupInstance.CleanupScene();
        }
    }
}
