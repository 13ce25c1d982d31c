/*
 * Switches between the main scene and the shooting-game scene from a singleton that persists
 * across loads. Each public loader is rejected while isTransitioning is set; otherwise it runs
 * CleanupAndLoadScene, which pauses the game manager, removes balls, stops playing audio, resets
 * UI and input, waits in real time, then loads the target scene asynchronously. The sceneLoaded
 * callback restores Time.timeScale and, when the loaded scene is the game scene, asks the game
 * manager to reset the round. currentSceneName follows the last loaded scene for
 * GetCurrentSceneName.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class tlSceneManager : MonoBehaviour
{
    public static tlSceneManager Instance;

    [Header("场景设置")]
    public string mainSceneName = "MainScene"; // 主场景名
    public string gameSceneName = "tlToulanGame"; // 当前游戏场景名
    
    [Header("清理设置")]
    public bool autoCleanup = true;
    public float cleanupDelay = 0.5f; // 场景切换前的清理延迟
    
    private bool isTransitioning = false; // 防止重复切换
    private string currentSceneName;

    void Awake()
    {
        // 单例化
        if (Instance == null)
        {
            Instance = this;
            // Kept across loads so it can finish the coroutine that loads the next scene; copies
            // that come with a reloaded scene destroy themselves in the else branch.
            DontDestroyOnLoad(gameObject); // 保持管理器在场景切换时不被销毁
            currentSceneName = SceneManager.GetActiveScene().name;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    void Start()
    {
        // 注册场景加载事件
        SceneManager.sceneLoaded += OnSceneLoaded;
        // Both handlers are removed again in OnDestroy.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    /// <summary>
    /// 销毁当前场景并返回主场景
    /// </summary>
    public void ReturnToMainScene()
    {
        if (isTransitioning) return;
        
        StartCoroutine(CleanupAndLoadScene(mainSceneName));
    }

    /// <summary>
    /// 加载娱乐投篮场景
    /// </summary>
    public void LoadToulanGameScene()
    {
        if (isTransitioning) return;
        
        StartCoroutine(CleanupAndLoadScene(gameSceneName));
    }

    /// <summary>
    /// 重新加载当前场景
    /// </summary>
    public void ReloadCurrentScene()
    {
        if (isTransitioning) return;
        
        string currentScene = SceneManager.GetActiveScene().name;
        // Uses the active scene's name at call time, not currentSceneName.
        StartCoroutine(CleanupAndLoadScene(currentScene));
    }

    /// <summary>
    /// 清理并加载场景
    /// </summary>
    private System.Collections.IEnumerator CleanupAndLoadScene(string sceneName)
    {
        // Stays set for the whole sequence and is cleared only after loading ends, so repeated
        // presses start no second load.
        isTransitioning = true;
        
        // 执行清理
        yield return StartCoroutine(CleanupCurrentScene());
        
        // 等待清理完成（PauseGame已把timeScale设为0，按真实时间等待）
        yield return new WaitForSecondsRealtime(cleanupDelay);
        
        // 加载目标场景
        yield return StartCoroutine(LoadSceneAsync(sceneName));
        
        isTransitioning = false;
    }

    /// <summary>
    /// 清理当前场景的所有对象
    /// </summary>
    private System.Collections.IEnumerator CleanupCurrentScene()
    {
        // 通知游戏管理器停止游戏
        if (tlGameManager.Instance != null)
        {
            // Pausing first sets isGameActive false, so balls that report an outcome during
            // cleanup no longer change the score, and input handling stops.
            tlGameManager.Instance.PauseGame();
        }
        
        // 清理所有篮球物体
        CleanupBasketballs();
        
        // 清理音效系统
        CleanupAudio();
        
        // 清理UI
        CleanupUI();
        
        // 清理输入管理器
        CleanupInput();
        
        // 强制垃圾回收
        System.GC.Collect();
        
        yield return null; // 等待一帧确保清理完成
    }

    /// <summary>
    /// 异步加载场景
    /// </summary>
    private System.Collections.IEnumerator LoadSceneAsync(string sceneName)
    {
        AsyncOperation asyncLoad = SceneManager.LoadSceneAsync(sceneName);
        
        // 等待加载完成
        while (!asyncLoad.isDone)
        {
            float progress = Mathf.Clamp01(asyncLoad.progress / 0.9f);
            
            yield return null;
        }
    }

    /// <summary>
    /// 清理篮球物体
    /// </summary>
    private void CleanupBasketballs()
    {
        GameObject[] basketballs = GameObject.FindGameObjectsWithTag("Player");
        foreach (GameObject ball in basketballs)
        {
            if (ball != null)
            {
                // Destroy takes effect at the end of the frame, which the one-frame yield after
                // cleanup waits for.
                Destroy(ball);
            }
        }
    }

    /// <summary>
    /// 清理音效系统
    /// </summary>
    private void CleanupAudio()
    {
        AudioSource[] audioSources = FindObjectsOfType<AudioSource>();
        foreach (AudioSource source in audioSources)
        {
            // Only sources that are playing are stopped; the rest are left as they are.
            if (source != null && source.isPlaying)
            {
                source.Stop();
            }
        }
    }

    /// <summary>
    /// 清理UI
    /// </summary>
    private void CleanupUI()
    {
        tlUIManager uiManager = FindObjectOfType<tlUIManager>();
        if (uiManager != null)
        {
            uiManager.ResetUI();
        }
    }

    /// <summary>
    /// 清理输入管理器
    /// </summary>
    private void CleanupInput()
    {
        tlInputManager inputManager = FindObjectOfType<tlInputManager>();
        if (inputManager != null)
        {
            inputManager.ResetInputManager();
        }
    }

    /// <summary>
    /// 场景加载完成时的回调
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // Runs for every load, including the one this manager starts, and time is set back to 1
        // because the cleanup paused the game.
        currentSceneName = scene.name;

        // 确保时间缩放恢复
        Time.timeScale = 1f;
        
        // 如果是娱乐投篮场景，完全重置游戏状态
        if (scene.name == gameSceneName)
        {
            // Only the game scene gets a reset; other scenes just get normal time back.
            InitializeToulanGame();
        }
    }

    /// <summary>
    /// 场景卸载完成时的回调
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
    }

    /// <summary>
    /// 初始化娱乐投篮游戏
    /// </summary>
    private void InitializeToulanGame()
    {
        // 重置游戏管理器
        if (tlGameManager.Instance != null)
        {
            // ResetGame destroys leftover balls, resets input and starts a new round.
            tlGameManager.Instance.ResetGame();
        }
    }

    /// <summary>
    /// 获取当前场景名
    /// </summary>
    public string GetCurrentSceneName()
    {
        return currentSceneName;
    }

    /// <summary>
    /// 检查是否正在切换场景
    /// </summary>
    public bool IsTransitioning()
    {
        return isTransitioning;
    }

    /// <summary>
    /// 退出游戏（用于调试）
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
    }

    void OnDestroy()
    {
        // 取消事件注册
        SceneManager.sceneLoaded -= OnSceneLoaded;
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // Only the live instance clears the static reference, so a destroyed duplicate leaves it
        // in place.
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 确保时间缩放恢复
        Time.timeScale = 1f;
    }
}
