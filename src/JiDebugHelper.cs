/*
 * Shows a small on-screen debug panel and a console report of whether the game's main components
 * exist in the scene. OnGUI redraws the panel on every GUI event. It reads
 * IxroDorManager.Instance, calls FindObjectOfType for each other component type, and offers
 * buttons that start a game or rerun the manager's private InitializeComponents through
 * reflection. LogComponentStatus performs the same checks as console messages, plus one for
 * JiAudioManager, and can be run from the component's context menu in the Inspector.
 */
using UnityEngine;

/// <summary>
/// 睫状肌训练游戏调试助手 - 优化版本
/// 提供组件状态检查和调试信息显示
/// </summary>
public class JiDebugHelper : MonoBehaviour
{
    [Header("调试设置")]
    [SerializeField] private bool enableDebugUI = true;
    [SerializeField] private bool showComponentStatus = true;
    
    void OnGUI()
    {
        // When disabled the method returns before BeginArea, so no layout group is left open.
        if (!enableDebugUI) return;
        
        // A fixed 300 by 200 pixel box in the top-left corner of the screen.
        GUILayout.BeginArea(new Rect(10, 10, 300, 200));
        GUILayout.BeginVertical("box");
        
        GUILayout.Label("睫状肌训练游戏 - 调试信息", GUI.skin.label);
        GUILayout.Space(5);
        
        // 检查JiGameManager
        if (IxroDorManager.Instance != null)
        {
            GUILayout.Label("✓ IxroDorManager: 已初始化", GUI.skin.label);
            GUILayout.Label($"当前状态: {IxroDorManager.Instance.GetCurrentState()}", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("✗ IxroDorManager: 未初始化", GUI.skin.label);
        }
        
        GUILayout.Space(5);
        
        // 检查JiUIController
        if (FindObjectOfType<JiUIController>() != null)
        {
            GUILayout.Label("✓ JiUIController: 已找到", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("✗ JiUIController: 未找到", GUI.skin.label);
        }
        
        // 检查JiBallMovement
        if (FindObjectOfType<JiBallMovement>() != null)
        {
            GUILayout.Label("✓ JiBallMovement: 已找到", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("✗ JiBallMovement: 未找到", GUI.skin.label);
        }
        
        // 检查JiTimerSystem
        if (FindObjectOfType<JiTimerSystem>() != null)
        {
            GUILayout.Label("✓ JiTimerSystem: 已找到", GUI.skin.label);
        }
        else
        {
            GUILayout.Label("✗ JiTimerSystem: 未找到", GUI.skin.label);
        }
        
        GUILayout.Space(5);
        
        // 测试按钮（针对基本玩法调试）
        if (GUILayout.Button("测试开始游戏"))
        {
            if (IxroDorManager.Instance != null)
            {
                IxroDorManager.Instance.StartGame();
            }
            else
            {
                Debug.LogError("IxroDorManager.Instance 为 null，无法测试开始游戏");
            }
        }
        
        if (GUILayout.Button("强制重新初始化"))
        {
            // The manager is found by scene search here rather than through Instance.
            IxroDorManager gameManager = FindObjectOfType<IxroDorManager>();
            if (gameManager != null)
            {
                // The private method is looked up by name with the NonPublic and Instance flags;
                // if no such method exists, the click does nothing and logs nothing.
                var method = typeof(IxroDorManager).GetMethod("InitializeComponents", 
                    System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                if (method != null)
                {
                    method.Invoke(gameManager, null);
                    Debug.Log("强制重新初始化组件完成");
                }
            }
        }
        
        // Must close BeginVertical and BeginArea in reverse order of opening.
        GUILayout.EndVertical();
        GUILayout.EndArea();
    }
    
    /// <summary>
    /// 输出所有组件的当前状态（基本玩法组件）
    /// </summary>
    [ContextMenu("输出组件状态")]
    public void LogComponentStatus()
    {
        // Unlike the panel, missing components are reported with LogError so they stand out in the
        // console.
        Debug.Log("=== 睫状肌训练游戏组件状态检查 ===");
        
        if (IxroDorManager.Instance != null)
        {
            Debug.Log($"✓ IxroDorManager: 已初始化，当前状态: {IxroDorManager.Instance.GetCurrentState()}");
        }
        else
        {
            Debug.LogError("✗ IxroDorManager: 未初始化");
        }
        
        if (FindObjectOfType<JiUIController>() != null)
        {
            Debug.Log("✓ JiUIController: 已找到");
        }
        else
        {
            Debug.LogError("✗ JiUIController: 未找到");
        }
        
        if (FindObjectOfType<JiBallMovement>() != null)
        {
            Debug.Log("✓ JiBallMovement: 已找到");
        }
        else
        {
            Debug.LogError("✗ JiBallMovement: 未找到");
        }
        
        if (FindObjectOfType<JiTimerSystem>() != null)
        {
            Debug.Log("✓ JiTimerSystem: 已找到");
        }
        else
        {
            Debug.LogError("✗ JiTimerSystem: 未找到");
        }
        
        if (FindObjectOfType<JiAudioManager>() != null)
        {
            Debug.Log("✓ JiAudioManager: 已找到");
        }
        else
        {
            Debug.LogError("✗ JiAudioManager: 未找到");
        }
        
        Debug.Log("=== 组件状态检查完成 ===");
    }
}
