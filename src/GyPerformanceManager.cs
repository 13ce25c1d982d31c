/*
 * Keeps one persistent instance that sets the frame rate and, on coroutine timers, forces managed
 * garbage collection and unloads unused assets. Awake keeps the first instance and destroys any
 * later duplicate; each Start method stops a running loop of its kind before starting a new one,
 * so repeated calls never stack loops. Periodic collection is skipped while the game manager
 * reports the InGame state, and the debug-only memory monitor collects whenever managed heap use
 * passes 200 MB. Pause and focus loss drop the frame rate to 30 and collect, and resuming restores
 * targetFrameRate.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// 性能管理器 - 优化游戏性能和内存使用
/// </summary>
public class GyPerformanceManager : MonoBehaviour
{
    public static GyPerformanceManager Instance { get; private set; }
    
    [Header("性能优化设置")]
    public bool enableAutoGC = true;
    public float gcInterval = 10f; // 每10秒进行一次垃圾回收
    public float memoryCheckInterval = 5f; // 每5秒检查内存使用
    
    [Header("质量设置")]
    public bool optimizeForMobile = true;
    public int targetFrameRate = 60;
    public bool enableMemoryMonitoring = false;
    
    private Coroutine gcCoroutine;
    private Coroutine memoryMonitorCoroutine;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // Survives scene loads, so the singleton and its coroutines persist, and a copy placed
            // in a later scene is destroyed by the else branch.
            DontDestroyOnLoad(gameObject);
            InitializePerformanceManager();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    

    
    private void InitializePerformanceManager()
    {
        // 设置目标帧率
        if (optimizeForMobile)
        {
            Application.targetFrameRate = targetFrameRate;
        }
        
        // 启动自动垃圾回收
        if (enableAutoGC)
        {
            StartAutoGC();
        }
        
        // 启动内存监控（仅在开发版）
        if (enableMemoryMonitoring && Debug.isDebugBuild)
        {
            StartMemoryMonitoring();
        }
    }
    
    public void StartAutoGC()
    {
        if (gcCoroutine != null)
        {
            StopCoroutine(gcCoroutine);
        }
        gcCoroutine = StartCoroutine(AutoGCCoroutine());
    }
    
    public void StopAutoGC()
    {
        if (gcCoroutine != null)
        {
            StopCoroutine(gcCoroutine);
            gcCoroutine = null;
        }
    }
    
    private IEnumerator AutoGCCoroutine()
    {
        while (true)
        {
            // The wait comes first, so the first collection happens gcInterval seconds after start
            // rather than immediately.
            yield return new WaitForSeconds(gcInterval);
            
            // 只在游戏不是关键状态时进行垃圾回收
            if (GyGameManager.Instance == null || GyGameManager.Instance.GetCurrentState() != GyGameManager.GameState.InGame)
            {
                ForceGarbageCollection();
            }
        }
    }
    
    public void ForceGarbageCollection()
    {
        // 执行强制垃圾回收
        System.GC.Collect();
        // The second Collect reclaims objects whose finalizers have just run, which the first pass
        // could only queue for finalization.
        System.GC.WaitForPendingFinalizers();
        System.GC.Collect();
        
        // 卸载未使用的资源
        Resources.UnloadUnusedAssets();
    }
    
    public void StartMemoryMonitoring()
    {
        if (memoryMonitorCoroutine != null)
        {
            StopCoroutine(memoryMonitorCoroutine);
        }
        memoryMonitorCoroutine = StartCoroutine(MemoryMonitorCoroutine());
    }
    
    public void StopMemoryMonitoring()
    {
        if (memoryMonitorCoroutine != null)
        {
            StopCoroutine(memoryMonitorCoroutine);
            memoryMonitorCoroutine = null;
        }
    }
    
    private IEnumerator MemoryMonitorCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(memoryCheckInterval);
            
            float memUsage = GetMemoryUsage();
            Debug.Log($"[PerformanceManager] 当前内存使用: {memUsage:F1}MB");
            
            // 如果内存使用过高，强制垃圾回收
            if (memUsage > 200f) // 200MB阈值
            {
                Debug.LogWarning("[PerformanceManager] 内存使用过高，执行垃圾回收");
                ForceGarbageCollection();
            }
        }
    }
    
    public float GetMemoryUsage()
    {
        // GetTotalMemory(false) reports managed heap bytes without forcing a collection, and
        // dividing twice by 1024 gives megabytes, so 209715200 bytes reads as 200.
        return System.GC.GetTotalMemory(false) / 1024f / 1024f;
    }
    
    // 在场景切换时调用
    public void PrepareForSceneChange()
    {
        ForceGarbageCollection();
        
        // 停止所有音频
        if (GyAudioManager.Instance != null)
        {
            GyAudioManager.Instance.StopAllSounds();
        }
        
        // 清理技能对象
        if (GySkillManager.Instance != null)
        {
            GySkillManager.Instance.ClearAllSkills();
        }
    }
    
    // 暂停时优化
    public void OnGamePause()
    {
        // 降低帧率以节省电量
        Application.targetFrameRate = 30;
        
        // 执行垃圾回收
        ForceGarbageCollection();
    }
    
    public void OnGameResume()
    {
        // 恢复目标帧率
        Application.targetFrameRate = targetFrameRate;
    }
    
    /// <summary>
    /// Pausing and focus loss are handled alike: OnGamePause sets 30 fps whatever optimizeForMobile
    /// says and forces a collection, and returning calls OnGameResume, which sets targetFrameRate.
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            OnGamePause();
        }
        else
        {
            OnGameResume();
        }
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            OnGamePause();
        }
        else
        {
            OnGameResume();
        }
    }
    
    private void OnDestroy()
    {
        StopAutoGC();
        StopMemoryMonitoring();
    }
}
