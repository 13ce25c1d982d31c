/*
 * Switches scenes through one entry point. LoadScene rejects empty names, the recorded current
 * scene and calls made mid-switch. It then shows the loading panel, has the game manager clean up,
 * and loads the scene directly. ReturnToMainMenu goes through the same checks.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class KsSceneManager : MonoBehaviour
{
    // 单例模式
    public static KsSceneManager Instance { get; private set; }
    // 场景过渡效果
    [Header("场景过渡设置")]
    [SerializeField] private GameObject loadingPanel;
    
    // 当前场景名称
    private string currentSceneName;
    // 是否正在切换场景
    private bool isTransitioning;
    
    void Awake()
    {
        // 单例模式初始化
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 获取当前场景名称
        currentSceneName = SceneManager.GetActiveScene().name;
        
        // 确保加载面板隐藏
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(false);
        }
    }
    
    private void OnDestroy()
    {
        // 清理单例
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    // 加载场景
    public void LoadScene(string sceneName)
    {
        if (isTransitioning)
            return;
        
        if (string.IsNullOrEmpty(sceneName))
        {
            Debug.LogError("场景名称为空");
            return;
        }
        
        // 检查是否已经在目标场景
        if (sceneName == currentSceneName)
        {
            // currentSceneName comes from Awake or the last LoadScene, so asking for the main menu
            // while already in it just logs and returns.
            Debug.LogWarning("尝试加载当前已经加载的场景: " + sceneName);
            return;
        }
        
        // 开始场景过渡
        StartSceneTransition(sceneName);
    }
    
    // 开始场景过渡动画
    private void StartSceneTransition(string sceneName)
    {
        isTransitioning = true;
        
        // 显示加载面板
        if (loadingPanel != null)
        {
            loadingPanel.SetActive(true);
        }
        
        // 清理当前场景资源
        CleanupCurrentScene();
        
        // 直接加载场景，避免协程延迟导致的卡顿
        SceneManager.LoadScene(sceneName);
        currentSceneName = sceneName;
        // The flag is set and cleared within this one call, so it only blocks LoadScene calls made
        // during it, such as from cleanup code.
        isTransitioning = false;
    }
    
    // 返回主菜单
    public void ReturnToMainMenu()
    {
        LoadScene("MainMenu");
    }
    
    // 清理当前场景
    private void CleanupCurrentScene()
    {
        // 清理当前场景中的单例实例
        if (KsGameManager.Instance != null)
        {
            // ExitScene stops the game manager's round timers and destroys its animals before the
            // new scene loads.
            KsGameManager.Instance.ExitScene();
        }
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消所有Invoke调用
        CancelInvoke();
        
        // 强制垃圾回收
        System.GC.Collect();
    }
    
    public void QuitApplication()
    {
    }
}
