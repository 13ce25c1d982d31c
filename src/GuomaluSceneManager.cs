using UnityEngine;

/// <summary>
/// 果瑪路游戏场景管理器
/// 负责场景初始化和状态管理
/// </summary>
public class GuomaluSceneManager : MonoBehaviour
{
    private static GuomaluSceneManager instance;
    private bool wasCycling;  // 暂停前交通灯是否在循环
    private bool wasGameStarted;  // 失去焦点前游戏是否已开始
    public static GuomaluSceneManager Instance
    {
        get
        {
            if (instance == null)
            {
                // Falls back to a scene search when accessed before Awake has run; stays null if
                // no manager is in the scene.
                instance = FindObjectOfType<GuomaluSceneManager>();
            }
            return instance;
        }
    }
    
    void Awake()
    {
        // 单例模式确保只有一个场景管理器
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // The duplicate is removed, but its OnDisable and OnDestroy still run CleanupScene,
            // which finds and stops the shared audio, traffic light and countdowns.
            Destroy(gameObject);
        }
    }
    
    void OnEnable()
    {
        // 场景激活时进行初始化
        InitializeScene();
    }
    
    void OnDisable()
    {
        // 场景禁用时进行清理
        CleanupScene();
    }
    
    /// <summary>
    /// 初始化场景
    /// </summary>
    private void InitializeScene()
    {
        // 确保游戏管理器存在
        if (GuomaluGameManager.Instance == null)
        {
        }
    }
    
    /// <summary>
    /// 清理场景
    /// </summary>
    private void CleanupScene()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 停止音效
        GuomaluAudioManager audioManager = FindObjectOfType<GuomaluAudioManager>();
        // Each lookup may return null when that component is absent from the scene, so that step
        // is skipped.
        if (audioManager != null)
        {
            audioManager.StopAllSounds();
        }
        
        // 停止交通灯
        GuomaluTrafficLight trafficLight = FindObjectOfType<GuomaluTrafficLight>();
        if (trafficLight != null)
        {
            trafficLight.StopTrafficLightCycle();
        }
        
        // 停止倒计时
        GuomaluUIManager uiManager = FindObjectOfType<GuomaluUIManager>();
        if (uiManager != null)
        {
            uiManager.StopAllCountdowns();
        }
    }
    
    /// <summary>
    /// 重新开始游戏（恢复到初始状态）
    /// </summary>
    public void RestartGame()
    {
        // 清理当前场景
        CleanupScene();
        
        // 重新初始化场景
        InitializeScene();
        
    }
    
    /// <summary>
    /// 退出到主菜单
    /// </summary>
    public void ExitToMainMenu()
    {
        // 清理当前场景
        CleanupScene();
    }
    
    void OnDestroy()
    {
        // 确保场景被销毁时清理资源
        CleanupScene();
        
        // 清理静态引用
        if (instance == this)
        {
            // Only the registered instance clears the static field, so destroying a duplicate
            // leaves it intact.
            instance = null;
        }
    }
    
    /// <summary>
    /// 应用暂停状态变化处理
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        // Resuming restarts the traffic light cycle and its countdown when the pause stopped a
        // running cycle; the light keeps its colour and the phase starts over.
        if (pauseStatus)
        {
            // 应用暂停时记下交通灯是否在循环，再清理场景
            GuomaluTrafficLight trafficLight = FindObjectOfType<GuomaluTrafficLight>();
            wasCycling = trafficLight != null && trafficLight.IsCycling;
            CleanupScene();
        }
        else
        {
            // 应用恢复时重新初始化
            InitializeScene();
            
            // 重新启动暂停时停止的交通灯循环和倒计时
            if (wasCycling)
            {
                GuomaluUIManager uiManager = FindObjectOfType<GuomaluUIManager>();
                if (uiManager != null)
                {
                    uiManager.ShowCountdown();
                }
                FindObjectOfType<GuomaluTrafficLight>().StartTrafficLightCycle();
            }
        }
    }
    
    /// <summary>
    /// 应用焦点变化处理
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // 失去焦点时暂停游戏
            if (GuomaluGameManager.Instance != null)
            {
                // Only the start flag is cleared; regaining focus sets it back when it was set.
                wasGameStarted = GuomaluGameManager.Instance.isGameStarted;
                GuomaluGameManager.Instance.isGameStarted = false;
            }
        }
        else if (wasGameStarted && GuomaluGameManager.Instance != null)
        {
            // 恢复焦点时继续游戏
            GuomaluGameManager.Instance.isGameStarted = true;
        }
    }
}
