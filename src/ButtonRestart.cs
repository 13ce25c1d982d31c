/*
 * Reloads the active scene by build index in Single mode after setting Time.timeScale back to 1
 * and forcing a garbage collection. restartCurrentScene does this at once, while SafeRestartScene
 * runs the same steps from a coroutine one frame later.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Time.timeScale is static and survives the reload, so without the reset a scene paused at game
/// over would reload frozen.
/// </summary>
public class ButtonRestart : MonoBehaviour
{
    /// <summary>
    /// 重启当前场景
    /// </summary>
    public void restartCurrentScene()
    {
        // 先恢复时间缩放
        Time.timeScale = 1f;
        
        // 强制垃圾回收，清理资源引用
        System.GC.Collect();
        
        // 使用同步加载确保场景正确重置
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex, LoadSceneMode.Single);
    }
    
    /// <summary>
    /// 安全重启方法，确保所有系统状态正确恢复
    /// </summary>
    public void SafeRestartScene()
    {
        // 先清理可能影响重启的状态
        StartCoroutine(RestartWithDelay());
    }
    
    /// <summary>
    /// 延迟重启，确保所有系统状态正确恢复
    /// </summary>
    System.Collections.IEnumerator RestartWithDelay()
    {
        // 等待一帧，确保所有系统有机会清理
        yield return null;
        
        // 恢复时间缩放
        Time.timeScale = 1f;
        
        // 强制垃圾回收，清理资源引用
        System.GC.Collect();
        
        // 重新加载场景
        SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex, LoadSceneMode.Single);
    }
}
