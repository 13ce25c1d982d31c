/*
 * Keeps one scene-level object that tears down this mini-game's managers and patterns before a
 * scene is loaded or reloaded, and when a scene named as this game unloads. Awake enforces a
 * single instance and subscribes to SceneManager.sceneUnloaded. CleanupScene asks each manager
 * singleton to clean up, then destroys every eldavioPattern object it finds.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 场景管理器 - 管理关卡小游戏场景的生命周期
/// </summary>
public class eldavioSceneManager : MonoBehaviour
{
    [Header("场景设置")]
    [SerializeField] private string mainSceneName = "MainScene";  // 主场景名称

    // 单例
    public static eldavioSceneManager Instance { get; private set; }

    /// <summary>
    /// A second instance destroys its whole GameObject and returns before subscribing, so only the
    /// kept instance handles unload events.
    /// </summary>
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // 监听场景卸载事件（用于清理）
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    void OnDestroy()
    {
        // sceneUnloaded is static, so it would keep calling this object after destruction.
        // Removing a handler that was never added, as a rejected duplicate does, is harmless.
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 场景卸载时的清理
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        if (IsShouQianShouScene(scene.name))
        {
            CleanupScene();
        }
    }

    /// <summary>
    /// 判断是否是手牵手场景
    /// </summary>
    private bool IsShouQianShouScene(string sceneName)
    {
        // This is a case-sensitive substring match, so any scene name containing "eldavio" is treated
        // as this game.
        return sceneName.Contains("shouqianshou") || sceneName.Contains("eldavio");
    }

    /// <summary>
    /// 返回主场景
    /// </summary>
    public void ReturnToMainScene()
    {
        // 清理资源
        CleanupScene();
        
        // 加载主场景
        SceneManager.LoadScene(mainSceneName);
    }

    /// <summary>
    /// 重新加载当前场景
    /// </summary>
    public void ReloadCurrentScene()
    {
        CleanupScene();
        // Cleanup runs before the load, and the active scene is reloaded by name.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// 清理场景资源
    /// </summary>
    private void CleanupScene()
    {
        // 停止所有协程
        StopAllCoroutines();

        // 清理管理器资源
        if (eldavioGameManager.Instance != null)
        {
            eldavioGameManager.Instance.Cleanup();
        }

        if (eldavioUIManager.Instance != null)
        {
            eldavioUIManager.Instance.Cleanup();
        }

        if (eldavioLineManager.Instance != null)
        {
            eldavioLineManager.Instance.Cleanup();
        }

        // 清理所有图案
        eldavioPattern[] patterns = FindObjectsOfType<eldavioPattern>();
        foreach (var pattern in patterns)
        {
            if (pattern != null)
            {
                Destroy(pattern.gameObject);
            }
        }
    }
}
