/*
 * Makes sure the scene's EventSystem drives UI input through StandaloneInputModule. On Awake it
 * finds an EventSystem; if that object has no StandaloneInputModule, it destroys every input
 * module on it and adds a StandaloneInputModule. When no EventSystem exists it only logs an error
 * and changes nothing.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// qpdInputSystemFixer - 输入系统修复工具
/// </summary>
public class qpdInputSystemFixer : MonoBehaviour
{
    private void Awake()
    {
        EventSystem eventSystem = FindObjectOfType<EventSystem>();
        
        if (eventSystem == null)
        {
            Debug.LogError("[qpdInputSystemFixer] 场景中没有找到EventSystem! 请添加EventSystem对象!");
            return;
        }
        
        StandaloneInputModule inputModule = eventSystem.GetComponent<StandaloneInputModule>();
        
        if (inputModule == null)
        {
            Debug.Log("[qpdInputSystemFixer] 未找到StandaloneInputModule, 正在添加...");
            
            // 先移除可能存在的新输入系统模块
            var baseInputModules = eventSystem.GetComponents<BaseInputModule>();
            foreach (var module in baseInputModules)
            {
                if (module != null)
                {
                    Debug.Log($"[qpdInputSystemFixer] 移除输入模块: {module.GetType().Name}");
                    Destroy(module);
                }
            }
            
            // 添加StandaloneInputModule
            eventSystem.gameObject.AddComponent<StandaloneInputModule>();
            Debug.Log("[qpdInputSystemFixer] 已成功添加StandaloneInputModule! 按钮现在应该可以点击了。");
        }
        else
        {
            Debug.Log("[qpdInputSystemFixer] EventSystem已经配置了StandaloneInputModule, 输入系统正常。");
        }
    }
}
