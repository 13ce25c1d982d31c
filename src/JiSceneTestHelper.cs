/*
 * Offers a debug panel, a hotkey and two Inspector context-menu commands for checking the game
 * manager and its components, mainly after a scene is entered again. The panel and the key read
 * state through IxroDorManager.Instance and scene searches, and the panel's first button calls
 * StartGame. A counting pass logs how many objects of each component type the scene holds, so
 * duplicate copies show up in the log.
 */
using UnityEngine;

/// <summary>
/// 场景测试助手 - 用于验证场景重新进入时的状态
/// 挂载到开始场景中的任意GameObject上进行测试
/// </summary>
public class JiSceneTestHelper : MonoBehaviour
{
    /// <summary>
    /// Turning the panel off leaves the hotkey and the context-menu commands working.
    /// </summary>
    [Header("测试设置")]
    [SerializeField] private bool enableTestUI = true;
    [SerializeField] private KeyCode testKey = KeyCode.T;
    
    /// <summary>
    /// The key defaults to T and runs the same check as the panel's second button.
    /// </summary>
    void Update()
    {
        // 按T键测试状态
        if (Input.GetKeyDown(testKey))
        {
            TestSceneReentryState();
        }
    }
    
    void OnGUI()
    {
        // When shown, the panel sits in the top-right corner: its left edge is 320 px from the
        // right side of the screen, and it is 310 px wide and 250 px tall.
        if (!enableTestUI) return;
        
        // 显示测试UI
        GUILayout.BeginArea(new Rect(Screen.width - 320, 10, 310, 250));
        GUILayout.BeginVertical("box");
        
        GUILayout.Label("场景重新进入测试", GUI.skin.label);
        GUILayout.Space(5);
        
        // 显示当前状态
        GUILayout.Label("=== 组件状态 ===", GUI.skin.label);
        
        if (IxroDorManager.Instance != null)
        {
            GUILayout.Label($"✅ GameManager: {IxroDorManager.Instance.GetCurrentState()}", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("❌ GameManager: 未找到", GUI.skin.label);
        }
        
        // OnGUI can run several times per frame, and each pass repeats these scene searches.
        var uiController = FindObjectOfType<JiUIController>();
        if (uiController != null)
        {
            GUILayout.Label("✅ UIController: 已找到", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("❌ UIController: 未找到", GUI.skin.label);
        }
        
        var ballMovement = FindObjectOfType<JiBallMovement>();
        if (ballMovement != null)
        {
            GUILayout.Label($"✅ BallMovement: {(ballMovement.IsMoving() ? "运动中" : "静止")}", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("❌ BallMovement: 未找到", GUI.skin.label);
        }
        
        var timerSystem = FindObjectOfType<JiTimerSystem>();
        if (timerSystem != null)
        {
            GUILayout.Label($"✅ TimerSystem: {(timerSystem.IsTimerRunning() ? "运行中" : "停止")}", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("❌ TimerSystem: 未找到", GUI.skin.label);
        }
        
        GUILayout.Space(10);
        
        // The button goes through TestStartGame, so it follows StartGame's rule that play begins
        // only from the Start state.
        if (GUILayout.Button("测试开始游戏"))
        {
            TestStartGame();
        }
        
        if (GUILayout.Button($"快速测试 (按{testKey}键)"))
        {
            TestSceneReentryState();
        }
        
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
    
    /// <summary>
    /// 测试开始游戏功能
    /// </summary>
    private void TestStartGame()
    {
        Debug.Log("🧪 开始测试游戏启动功能...");
        
        if (IxroDorManager.Instance != null)
        {
            Debug.Log("✅ 通过测试助手调用 StartGame()");
            IxroDorManager.Instance.StartGame();
        }
        else
        {
            // When the static reference is empty, a scene search is tried as a fallback before the
            // test gives up.
            Debug.LogError("❌ IxroDorManager.Instance 为 null，测试失败");
            
            // 尝试直接查找
            var gameManager = FindObjectOfType<IxroDorManager>();
            if (gameManager != null)
            {
                Debug.Log("✅ 通过 FindObjectOfType 找到 GameManager，调用 StartGame()");
                gameManager.StartGame();
            }
            else
            {
                Debug.LogError("💥 无法找到 IxroDorManager，测试彻底失败");
            }
        }
    }
    
    /// <summary>
    /// 测试场景重新进入状态
    /// </summary>
    private void TestSceneReentryState()
    {
        Debug.Log("🧪 === 场景重新进入状态测试 ===");
        
        // 检查GameManager
        if (IxroDorManager.Instance != null)
        {
            Debug.Log($"✅ IxroDorManager 单例存在，状态：{IxroDorManager.Instance.GetCurrentState()}");
        }
        else
        {
            Debug.LogError("❌ IxroDorManager 单例不存在");
        }
        
        // 检查事件订阅状态
        Debug.Log("📡 事件订阅状态：无法从外部检查（C# 事件访问限制）");
        
        // 检查组件引用
        CheckAllComponents();
        
        Debug.Log("🧪 === 测试完成 ===");
    }
    
    /// <summary>
    /// 检查所有组件
    /// </summary>
    private void CheckAllComponents()
    {
        // FindObjectsOfType counts only active objects, so inactive copies are missed; duplicate
        // warnings are logged only for the manager and the UI controller.
        Debug.Log("🔍 检查所有组件...");
        
        // 检查所有单例实例
        var gameManagers = FindObjectsOfType<IxroDorManager>();
        Debug.Log($"📊 IxroDorManager 实例数量：{gameManagers.Length}");
        
        var uiControllers = FindObjectsOfType<JiUIController>();
        Debug.Log($"📊 JiUIController 实例数量：{uiControllers.Length}");
        
        var ballMovements = FindObjectsOfType<JiBallMovement>();
        Debug.Log($"📊 JiBallMovement 实例数量：{ballMovements.Length}");
        
        var timerSystems = FindObjectsOfType<JiTimerSystem>();
        Debug.Log($"📊 JiTimerSystem 实例数量：{timerSystems.Length}");
        
        // 检查是否有重复实例
        if (gameManagers.Length > 1)
        {
            Debug.LogWarning($"⚠️ 发现 {gameManagers.Length} 个 IxroDorManager 实例，可能存在重复");
        }
        
        if (uiControllers.Length > 1)
        {
            Debug.LogWarning($"⚠️ 发现 {uiControllers.Length} 个 JiUIController 实例，可能存在重复");
        }
    }
    
    /// <summary>
    /// 手动测试场景状态（可在Inspector中右键调用）
    /// </summary>
    [ContextMenu("强制测试场景状态")]
    public void ForceTestSceneState()
    {
        // Shows in the component's context menu, so the check can run without the panel or the
        // key.
        TestSceneReentryState();
    }
    
    /// <summary>
    /// 手动重置所有组件（可在Inspector中右键调用）
    /// </summary>
    [ContextMenu("重置所有组件")]
    public void ResetAllComponents()
    {
        Debug.Log("🔄 重置所有组件...");
        
        if (IxroDorManager.Instance != null)
        {
            // Only the game state is reset; other components change only through what the switch
            // to Start does.
            IxroDorManager.Instance.ResetGame();
            Debug.Log("✅ 游戏状态已重置");
        }
        else
        {
            Debug.LogError("❌ 无法重置：IxroDorManager.Instance 为 null");
        }
    }
}
