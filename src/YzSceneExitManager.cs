/*
 * Stops game state when a scene unloads, and when a mobile app loses focus or is paused. Awake
 * subscribes to SceneManager.sceneUnloaded, and to Application.focusChanged on mobile. OnDestroy
 * removes both under the same conditions. Losing focus or pausing stops YzGameManager and the
 * background music, while regaining it does nothing. A scene unload also clears the UI singleton
 * and destroys every remaining enemy, pickup and bullet. On mobile it can then unload unused
 * assets and force a garbage collection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 场景退出管理器
/// 负责在场景退出时进行资源清理，防止游戏切换后闪退
/// </summary>
public class YzSceneExitManager : MonoBehaviour
{
    
    [Header("移动端性能优化")]
    [SerializeField] private bool forceGarbageCollection = true;
    [SerializeField] private bool unloadUnusedAssets = true;
    
    private void Awake()
    {
        // 监听场景卸载事件
        SceneManager.sceneUnloaded += OnSceneUnloaded;
        
        // 监听应用程序暂停/恢复事件（移动端重要）
        if (Application.isMobilePlatform)
        {
            Application.focusChanged += OnApplicationFocusChanged;
        }
    }
    
    /// <summary>
    /// 应用程序焦点改变时调用（移动端专用）
    /// </summary>
    /// <param name="hasFocus">是否获得焦点</param>
    private void OnApplicationFocusChanged(bool hasFocus)
    {     
        if (!hasFocus)
        {
            // 游戏失去焦点时停止游戏逻辑
            PauseGameForPerformance();
        }
        else
        {
            // 游戏重新获得焦点时恢复（如果之前是正常游戏状态）
            ResumeGameFromPause();
        }
    }
    
    /// <summary>
    /// 应用程序暂停时调用（移动端专用）
    /// </summary>
    /// <param name="pauseStatus">暂停状态</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Unity sends OnApplicationPause on every platform, so this check limits pause handling to
        // mobile, matching the focus subscription in Awake.
        if (Application.isMobilePlatform)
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
    /// 暂停游戏逻辑以优化性能
    /// </summary>
    private void PauseGameForPerformance()
    {
        // 停止游戏管理器
        if (YzGameManager.Instance != null)
        {
            YzGameManager.Instance.StopGame();
        }
        
        // 停止音频播放
        if (YzAudioManager.Instance != null)
        {
            YzAudioManager.Instance.StopBackgroundMusic();
        }
    }
    
    /// <summary>
    /// 从暂停状态恢复游戏
    /// </summary>
    private void ResumeGameFromPause()
    {
        // 注意：这里不自动恢复游戏，需要用户手动操作
        // 这样确保在切换游戏时不会意外启动游戏
    }
    
    /// <summary>
    /// 场景卸载时调用
    /// </summary>
    /// <param name="scene">被卸载的场景</param>
    private void OnSceneUnloaded(Scene scene)
    {
        // 停止所有游戏逻辑
        if (YzGameManager.Instance != null)
        {
            YzGameManager.Instance.StopGame();
        }
        
        // 停止音频
        if (YzAudioManager.Instance != null)
        {
            YzAudioManager.Instance.StopBackgroundMusic();
        }
        
        // 清理UI管理器
        if (YzUIManager.Instance != null)
        {
            // ClearInstance only nulls the static reference. The YzUIManager object itself is not
            // destroyed here.
            YzUIManager.ClearInstance();
        }
        
        // 清理可能存在的残留物体
        CleanupRemainingObjects();
        
        // 强制垃圾回收（移动端重要）
        if (Application.isMobilePlatform)
        {
            PerformMobileMemoryCleanup();
        }
    }
    private void CleanupRemainingObjects()
    {
        // 清理可能残留的敌机
        YzEnemyController[] enemies = FindObjectsOfType<YzEnemyController>();
        foreach (YzEnemyController enemy in enemies)
        {
            if (enemy != null)
            {
                Destroy(enemy.gameObject);
            }
        }
        
        // 清理可能残留的道具
        YzPowerUpController[] powerUps = FindObjectsOfType<YzPowerUpController>();
        foreach (YzPowerUpController powerUp in powerUps)
        {
            if (powerUp != null)
            {
                Destroy(powerUp.gameObject);
            }
        }
        
        // 清理可能残留的子弹
        YzBulletController[] bullets = FindObjectsOfType<YzBulletController>();
        foreach (YzBulletController bullet in bullets)
        {
            if (bullet != null)
            {
                Destroy(bullet.gameObject);
            }
        }
    }
    
    /// <summary>
    /// 执行移动端内存清理
    /// </summary>
    private void PerformMobileMemoryCleanup()
    {
        if (unloadUnusedAssets)
        {
            // UnloadUnusedAssets starts an asynchronous operation that is not awaited, so the
            // collection below can run before it finishes.
            Resources.UnloadUnusedAssets();
        }
        
        if (forceGarbageCollection)
        {
            System.GC.Collect();
        }
    }
    
    private void OnDestroy()
    {
        // 取消监听事件
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 移除应用程序焦点监听
        if (Application.isMobilePlatform)
        {
            Application.focusChanged -= OnApplicationFocusChanged;
        }
    }
}
