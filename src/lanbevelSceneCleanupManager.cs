/*
 * Keeps one persistent manager that tidies the running game scene before a load requested through
 * SafeLoadScene. The cleanup stops coroutines on other behaviours, stops scene audio, zeroes 2D
 * rigidbody motion, resets the game UI and can force a collection and an asset unload.
 * InitializeGameScene must be called first to record the active scene name, because a safe load
 * only cleans up once that name is set. A load by the same name counts as a restart, which only
 * resets physics and UI. The work runs in a coroutine on this manager that waits one frame before
 * calling SceneManager.LoadScene, while ForceLoadScene loads with no cleanup at all.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System.Collections;

/// <summary>
/// 场景清理管理器 - 确保场景切换时资源正确清理
/// </summary>
public class lanbevelSceneCleanupManager : MonoBehaviour
{
    /// <summary>
    /// Backing field shared by the lazy getter and Awake, so whichever runs first decides the
    /// surviving instance.
    /// </summary>
    private static lanbevelSceneCleanupManager instance;
    public static lanbevelSceneCleanupManager Instance
    {
        get
        {
            // With no instance yet, reading Instance builds a new persistent object carrying this
            // component, so callers never get null. AddComponent runs Awake right away, which has
            // already set instance to the same component before the assignment here.
            if (instance == null)
            {
                // 创建清理管理器
                GameObject go = new GameObject("SceneCleanupManager");
                instance = go.AddComponent<lanbevelSceneCleanupManager>();
                DontDestroyOnLoad(go);
            }
            return instance;
        }
    }
    
    [Header("清理设置")]
    public bool forceGarbageCollection = true; // 是否强制垃圾回收
    public bool enableDebugLog = false;        // 是否开启调试日志
    
    /// <summary>
    /// An empty string means no game scene is recorded; together with hasInitialized it gates the
    /// cleanup in both load coroutines.
    /// </summary>
    private string currentGameSceneName = "";   // 当前游戏场景名称
    private bool hasInitialized = false;        // 是否已初始化
    
    void Awake()
    {
        // A second copy, for example one placed in a scene that is loaded again, destroys its own
        // object so that only the first copy survives across loads.
        if (instance == null)
        {
            instance = this;
            DontDestroyOnLoad(gameObject);
            
            if (enableDebugLog)
                Debug.Log("[场景清理] 场景清理管理器已初始化");
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// 初始化游戏场景信息
    /// </summary>
    public void InitializeGameScene()
    {
        // Records whichever scene is active at call time, so the call belongs inside the game
        // scene, not in a menu before that scene loads.
        currentGameSceneName = SceneManager.GetActiveScene().name;
        hasInitialized = true;
        
        if (enableDebugLog)
            Debug.Log($"[场景清理] 已初始化游戏场景: {currentGameSceneName}");
    }
    
    /// <summary>
    /// 安全的场景切换方法（通过索引）
    /// </summary>
    public void SafeLoadScene(int sceneIndex)
    {
        // The coroutine runs on this persistent object, so it keeps going after the calling
        // scene's objects are torn down.
        StartCoroutine(SafeLoadSceneCoroutine(sceneIndex));
    }
    
    /// <summary>
    /// 安全的场景切换方法（通过名称）
    /// </summary>
    public void SafeLoadScene(string sceneName)
    {
        StartCoroutine(SafeLoadSceneCoroutine(sceneName));
    }
    
    /// <summary>
    /// 安全场景切换协程（通过索引）
    /// </summary>
    IEnumerator SafeLoadSceneCoroutine(int sceneIndex)
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 准备切换到场景索引: {sceneIndex}");
            
        // 如果当前在游戏场景，执行完整清理
        if (hasInitialized && !string.IsNullOrEmpty(currentGameSceneName))
        {
            // Cleanup clears hasInitialized and the scene name, so later safe loads do nothing
            // extra until InitializeGameScene is called again. A load by index never counts as a
            // restart, even when the index is the current scene.
            CleanupCurrentGameScene();
            yield return null;
        }
        
        // 直接切换场景
        SceneManager.LoadScene(sceneIndex);
    }
    
    /// <summary>
    /// 安全场景切换协程（通过名称）
    /// </summary>
    IEnumerator SafeLoadSceneCoroutine(string sceneName)
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 准备切换到场景: {sceneName}");
            
        // 如果当前在游戏场景，执行完整清理
        if (hasInitialized && !string.IsNullOrEmpty(currentGameSceneName))
        {
            // 如果是重新开始游戏（相同场景），只重置不销毁
            if (sceneName == currentGameSceneName)
            {
                // A restart keeps hasInitialized and the scene name, so after the reload the same
                // name still counts as a restart without a new InitializeGameScene call.
                ResetCurrentGameScene();
            }
            else
            {
                // 不同场景，执行完整清理
                CleanupCurrentGameScene();
            }
            yield return null;
        }
        
        // 直接切换场景
        SceneManager.LoadScene(sceneName);
    }
    
    /// <summary>
    /// 清理当前游戏场景
    /// </summary>
    void CleanupCurrentGameScene()
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 开始清理游戏场景: {currentGameSceneName}");
        
        // 1. 停止所有协程
        StopAllGameCoroutines();
        
        // 2. 清理音频
        CleanupSceneAudio();
        
        // 3. 重置物理状态
        ResetPhysicsState();
        
        // 4. 清理UI状态
        CleanupUIState();
        
        // 5. 强制垃圾回收
        if (forceGarbageCollection)
        {
            // GC.Collect runs while the old scene's objects are still loaded. UnloadUnusedAssets
            // starts an asynchronous unload whose operation is not awaited here.
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
            
            if (enableDebugLog)
                Debug.Log("[场景清理] 执行垃圾回收");
        }
        
        // 重置状态
        hasInitialized = false;
        currentGameSceneName = "";
        
        if (enableDebugLog)
            Debug.Log("[场景清理] 游戏场景清理完成");
    }
    
    /// <summary>
    /// 重置当前游戏场景（不完全清理，用于重新开始游戏）
    /// </summary>
    void ResetCurrentGameScene()
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 重置游戏场景: {currentGameSceneName}");
        
        // 只重置物理状态和UI状态，不停止协程（因为场景会重新加载）
        ResetPhysicsState();
        CleanupUIState();
    }
    
    /// <summary>
    /// 停止当前场景的所有协程
    /// </summary>
    void StopAllGameCoroutines()
    {
        // 查找所有MonoBehaviour脚本并停止协程
        MonoBehaviour[] scripts = FindObjectsOfType<MonoBehaviour>();
        int stoppedCount = 0;
        
        // FindObjectsOfType also returns objects living in the persistent scene, so coroutines on
        // other persistent managers are stopped too. Only this manager is skipped, which keeps the
        // calling load coroutine alive.
        foreach (var script in scripts)
        {
            if (script != null && script != this)
            {
                // An exception from any one component is swallowed so the loop still reaches the
                // rest; stoppedCount then leaves that component out.
                try
                {
                    script.StopAllCoroutines();
                    stoppedCount++;
                }
                catch (System.Exception)
                {
                }
            }
        }
        
        if (enableDebugLog && stoppedCount > 0)
            Debug.Log($"[场景清理] 停止了 {stoppedCount} 个组件的协程");
    }
    
    /// <summary>
    /// 清理场景音频资源
    /// </summary>
    void CleanupSceneAudio()
    {
        // 通知音频管理器重置
        if (lanbevelAudioManager.Instance != null)
        {
            lanbevelAudioManager.Instance.ResetAudioState();
        }
        
        // 停止并清理场景中所有非全局的音频源
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        int cleanedCount = 0;
        
        foreach (var source in audioSources)
        {
            // Sources on an object named exactly AudioManager, or in the DontDestroyOnLoad scene,
            // keep playing; every other source is stopped but not destroyed. With two scene
            // sources and one persistent music source, for example, cleanedCount ends at 2.
            if (source != null && source.gameObject.name != "AudioManager")
            {
                // 不停止常驻（DontDestroyOnLoad）场景中的音频
                if (source.gameObject.scene.name != "DontDestroyOnLoad")
                {
                    source.Stop();
                    cleanedCount++;
                }
            }
        }
        
        if (enableDebugLog && cleanedCount > 0)
            Debug.Log($"[场景清理] 清理了 {cleanedCount} 个场景音频源");
    }
    
    /// <summary>
    /// 重置物理状态
    /// </summary>
    void ResetPhysicsState()
    {
        // 重置所有刚体的速度和角速度
        Rigidbody2D[] rigidbodies = FindObjectsOfType<Rigidbody2D>();
        
        foreach (var rb in rigidbodies)
        {
            if (rb != null)
            {
                // Only linear and angular velocity are zeroed; positions, rotations and body types
                // stay as they are.
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
            }
        }
        
        // The logged count covers every body found, including any on persistent objects.
        if (enableDebugLog && rigidbodies.Length != 0)
            Debug.Log($"[场景清理] 重置了 {rigidbodies.Length} 个刚体状态");
    }
    
    /// <summary>
    /// 清理UI状态
    /// </summary>
    void CleanupUIState()
    {
        // 通知游戏UI重置状态
        lanbevelGameUI gameUI = FindObjectOfType<lanbevelGameUI>();
        if (gameUI != null)
        {
            // Only the first lanbevelGameUI found is reset.
            gameUI.ResetUIState();
            
            if (enableDebugLog)
                Debug.Log("[场景清理] 重置游戏UI状态");
        }
    }
    
    /// <summary>
    /// 强制立即切换场景（无清理）
    /// </summary>
    public void ForceLoadScene(int sceneIndex)
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 强制切换到场景索引: {sceneIndex}");
        // Loads in this frame without touching hasInitialized, so a recorded scene name stays set
        // for the next safe load.
        SceneManager.LoadScene(sceneIndex);
    }
    
    /// <summary>
    /// 强制立即切换场景（无清理）
    /// </summary>
    public void ForceLoadScene(string sceneName)
    {
        if (enableDebugLog)
            Debug.Log($"[场景清理] 强制切换到场景: {sceneName}");
        SceneManager.LoadScene(sceneName);
    }
}
