/*
 * Places a blocking mask over each of seven training panels when a panel is disabled or its daily
 * time has run out, using settings and remaining seconds from TrPanelTrainingManager. Panels are
 * matched to keys by array position. Each key has at most one mask instance and one recorded mask
 * type, held in two dictionaries that are updated together. Status is recomputed on Start, on
 * every enable, when the manager reports settings changes, and for a single panel on request,
 * while a time-exhausted event masks its panel directly. Masks come from prefabs, or from a
 * generated dark overlay with text when a prefab is missing, and hiding only deactivates them so
 * they can be reused.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 面板遮罩控制器
/// 管理训练时间遮罩层的显示和隐藏
/// 当面板时间用完或面板不可用时，显示遮罩层覆盖面板
/// </summary>
public class TrPanelMaskController : MonoBehaviour
{
    [Header("遮罩面板预制体")]
    [Tooltip("今日训练已用完时显示的面板预制体")]
    [SerializeField] private GameObject timeExhaustedPrefab;
    
    [Tooltip("训练项目暂未开放时显示的面板预制体")]
    [SerializeField] private GameObject panelDisabledPrefab;
    
    /// <summary>
    /// Panel i is paired with panelKeys[i], so the Inspector order must follow the key list below;
    /// extra entries on either side are ignored.
    /// </summary>
    [Header("训练面板引用")]
    [Tooltip("训练面板数组，顺序：精细刺激、脱抑制、同时视、立体视、融合视、调节、脑视觉")]
    [SerializeField] private GameObject[] trainingPanels;
    
    // 面板键名数组（与trainingPanels顺序对应）
    private readonly string[] panelKeys = new string[] 
    { 
        "jingxiciji",   // 精细刺激
        "tuoyizhi",     // 脱抑制
        "tongshishi",   // 同时视
        "litishi",      // 立体视
        "rongheshi",    // 融合视
        "tiaojie",      // 调节
        "naoshijue"     // 脑视觉
    };
    
    // 存储已实例化的遮罩对象
    private Dictionary<string, GameObject> maskInstances = new Dictionary<string, GameObject>();
    
    // 存储当前遮罩类型
    private Dictionary<string, MaskType> maskTypes = new Dictionary<string, MaskType>();
    
    /// <summary>
    /// 遮罩类型枚举
    /// </summary>
    public enum MaskType
    {
        TimeExhausted,  // 时间用完遮罩
        PanelDisabled   // 面板不可用遮罩
    }
    
    /// <summary>
    /// Subscribes only if the manager exists at this moment and does not try again later, so a
    /// manager created afterwards sends no events here.
    /// </summary>
    private void Start()
    {
        // 订阅事件
        if (TrPanelTrainingManager.Instance != null)
        {
            TrPanelTrainingManager.Instance.OnPanelTimeExhausted += OnPanelTimeExhausted;
            TrPanelTrainingManager.Instance.OnPanelSettingsUpdated += OnPanelSettingsUpdated;
        }
        
        // 检查所有面板状态
        CheckAllPanelsStatus();
    }
    
    /// <summary>
    /// On the first activation Unity calls OnEnable before Start, so the status is checked twice
    /// then; later enables refresh masks that may have gone stale while this object was inactive.
    /// </summary>
    private void OnEnable()
    {
        // 面板激活时重新检查所有面板状态
        CheckAllPanelsStatus();
    }
    
    private void OnDestroy()
    {
        // 取消事件订阅
        if (TrPanelTrainingManager.Instance != null)
        {
            // Unsubscribes only if a manager instance still exists at destroy time.
            TrPanelTrainingManager.Instance.OnPanelTimeExhausted -= OnPanelTimeExhausted;
            TrPanelTrainingManager.Instance.OnPanelSettingsUpdated -= OnPanelSettingsUpdated;
        }
    }
    
    /// <summary>
    /// 检查所有面板状态，显示或隐藏遮罩
    /// </summary>
    public void CheckAllPanelsStatus()
    {
        // Without the manager no mask changes state.
        if (TrPanelTrainingManager.Instance == null)
            return;
            
        for (int i = 0; i < panelKeys.Length && i < trainingPanels.Length; i++)
        {
            string panelKey = panelKeys[i];
            GameObject panel = trainingPanels[i];
            
            if (panel == null)
                continue;
            
            // 获取面板设置
            TrProject.Data.PanelSetting setting = TrPanelTrainingManager.Instance.GetPanelSetting(panelKey);
            
            if (setting != null)
            {
                // 检查面板是否启用
                bool isPanelDisabled = !setting.IsEnabled;
                // 检查时间是否用完（只有在面板启用时才检查时间）
                bool isTimeExhausted = setting.IsEnabled && 
                    TrPanelTrainingManager.Instance.GetRemainingSeconds(panelKey) <= 0;
                
                // A disabled panel always gets the disabled mask, whatever its time, and time
                // counts only for enabled panels. Example: enabled with 0 seconds left gives
                // TimeExhausted; disabled with 300 seconds left gives PanelDisabled; enabled with
                // 1 second left hides the mask.
                if (isPanelDisabled)
                {
                    // 面板未启用，显示"暂未开放"遮罩
                    ShowMask(panelKey, panel, MaskType.PanelDisabled);
                }
                else if (isTimeExhausted)
                {
                    // 时间已用完，显示"时间用完"遮罩
                    ShowMask(panelKey, panel, MaskType.TimeExhausted);
                }
                else
                {
                    // 面板正常，隐藏遮罩
                    HideMask(panelKey);
                }
            }
            else
            {
                // 无法获取设置，隐藏遮罩（不应该发生）
                HideMask(panelKey);
            }
        }
    }
    
    /// <summary>
    /// 面板时间用完事件处理
    /// </summary>
    private void OnPanelTimeExhausted(string panelKey)
    {
        // 找到对应的面板
        int panelIndex = System.Array.IndexOf(panelKeys, panelKey);
        // Unknown keys give index -1 and are ignored. This event only adds a mask and never hides
        // one.
        if (panelIndex >= 0 && panelIndex < trainingPanels.Length)
        {
            GameObject panel = trainingPanels[panelIndex];
            if (panel != null)
            {
                ShowMask(panelKey, panel, MaskType.TimeExhausted);
            }
        }
    }
    
    /// <summary>
    /// 面板设置更新事件处理
    /// </summary>
    private void OnPanelSettingsUpdated()
    {
        CheckAllPanelsStatus();
    }
    
    /// <summary>
    /// 显示遮罩
    /// </summary>
    private void ShowMask(string panelKey, GameObject panel, MaskType maskType)
    {
        if (panel == null)
            return;
        
        // 检查是否已有遮罩
        if (maskInstances.TryGetValue(panelKey, out GameObject existingMask) && existingMask != null)
        {
            // 如果类型相同，直接显示
            if (maskTypes.TryGetValue(panelKey, out MaskType existingType) && existingType == maskType)
            {
                // The same type is already present, so it is reused and reactivated in case
                // HideMask turned it off.
                existingMask.SetActive(true);
                existingMask.transform.SetAsLastSibling(); // 确保遮罩在最上层
                return;
            }
            else
            {
                // 类型不同，销毁旧的并重新创建
                Object.Destroy(existingMask);
                // Destroy takes effect at the end of the frame, so both entries are removed now
                // and the new mask of the other type can be stored straight away.
                maskInstances.Remove(panelKey);
                maskTypes.Remove(panelKey);
            }
        }
        
        // 选择预制体
        GameObject prefab = maskType == MaskType.TimeExhausted ? timeExhaustedPrefab : panelDisabledPrefab;
        
        // If a stored mask was destroyed elsewhere, its stale entries are simply overwritten
        // below.
        GameObject maskInstance;
        // The prefab is created as a child of the panel, so the mask moves and hides along with
        // it.
        if (prefab != null)
        {
            // 从预制体创建遮罩
            maskInstance = Object.Instantiate(prefab, panel.transform);
        }
        else
        {
            // 如果没有预制体，创建一个简单的文本提示遮罩
            maskInstance = CreateFallbackMask(panel, maskType);
        }
        
        if (maskInstance != null)
        {
            // 设置父对象和位置
            RectTransform maskRect = maskInstance.GetComponent<RectTransform>();
            // Stretches the mask to all four edges of the panel with zero margins, whatever layout
            // the prefab had.
            if (maskRect != null)
            {
                // 让遮罩覆盖整个父面板
                maskRect.anchorMin = Vector2.zero;
                maskRect.anchorMax = Vector2.one;
                maskRect.offsetMin = Vector2.zero;
                maskRect.offsetMax = Vector2.zero;
            }
            
            // 确保遮罩在最上层
            maskInstance.transform.SetAsLastSibling();
            
            // 存储实例
            maskInstances[panelKey] = maskInstance;
            // Both dictionaries are written together, so the type check above always sees the type
            // of the stored instance.
            maskTypes[panelKey] = maskType;
        }
        
        // Logged even when no instance could be created.
        Debug.Log($"[TrPanelMaskController] 显示遮罩: {panelKey}, 类型: {maskType}");
    }
    
    /// <summary>
    /// 创建简单的文本提示遮罩（当没有预制体时使用）
    /// </summary>
    private GameObject CreateFallbackMask(GameObject parent, MaskType maskType)
    {
        // 创建遮罩容器
        GameObject maskContainer = new GameObject("PanelMask_Fallback");
        // Passing false keeps local position, scale and rotation relative to the panel instead of
        // preserving world placement.
        maskContainer.transform.SetParent(parent.transform, false);
        
        // 添加RectTransform
        RectTransform containerRect = maskContainer.AddComponent<RectTransform>();
        containerRect.anchorMin = Vector2.zero;
        containerRect.anchorMax = Vector2.one;
        containerRect.offsetMin = Vector2.zero;
        containerRect.offsetMax = Vector2.zero;
        
        // 添加半透明背景
        Image bgImage = maskContainer.AddComponent<Image>();
        // Black at 85 percent opacity leaves the panel faintly visible. raycastTarget makes the
        // overlay catch clicks, so the buttons under it cannot be pressed.
        bgImage.color = new Color(0f, 0f, 0f, 0.85f);
        bgImage.raycastTarget = true; // 阻挡点击事件
        
        // 创建文本
        GameObject textObj = new GameObject("MessageText");
        textObj.transform.SetParent(maskContainer.transform, false);
        RectTransform textRect = textObj.AddComponent<RectTransform>();
        // The text box spans the middle 80 percent of the width and the band from 30 to 70 percent
        // of the height.
        textRect.anchorMin = new Vector2(0.1f, 0.3f);
        textRect.anchorMax = new Vector2(0.9f, 0.7f);
        textRect.offsetMin = Vector2.zero;
        textRect.offsetMax = Vector2.zero;
        
        Text text = textObj.AddComponent<Text>();
        text.text = maskType == MaskType.TimeExhausted ? "今日训练时间已用完\n请明天再来" : "该训练项目暂未开放";
        // 使用Unity内置字体来避免字体加载问题
        text.font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf");
        text.fontSize = 36;
        text.color = Color.white;
        text.alignment = TextAnchor.MiddleCenter;
        text.horizontalOverflow = HorizontalWrapMode.Wrap;
        // Lines wrap within the width, and text taller than the box spills past it instead of
        // being cut off.
        text.verticalOverflow = VerticalWrapMode.Overflow;
        
        return maskContainer;
    }
    
    /// <summary>
    /// 隐藏遮罩
    /// </summary>
    private void HideMask(string panelKey)
    {
        if (maskInstances.TryGetValue(panelKey, out GameObject maskInstance) && maskInstance != null)
        {
            // The instance and its type stay in the dictionaries, so the next ShowMask of the same
            // type only reactivates it.
            maskInstance.SetActive(false);
        }
    }
    
    /// <summary>
    /// 对外接口：检查单个面板状态
    /// </summary>
    /// <param name="panelName">面板名称</param>
    public void CheckPanelStatus(string panelName)
    {
        // 转换面板名称为键名
        string panelKey = TrProject.Data.PanelKeyMapping.GetPanelKey(panelName);
        // Takes a display name rather than a key; names that PanelKeyMapping cannot map are
        // ignored.
        if (string.IsNullOrEmpty(panelKey))
            return;
        
        // 找到对应的面板
        int panelIndex = System.Array.IndexOf(panelKeys, panelKey);
        if (panelIndex < 0 || panelIndex >= trainingPanels.Length)
            return;
        
        GameObject panel = trainingPanels[panelIndex];
        if (panel == null)
            return;
        
        // 检查面板状态
        if (TrPanelTrainingManager.Instance != null)
        {
            TrProject.Data.PanelSetting setting = TrPanelTrainingManager.Instance.GetPanelSetting(panelKey);
            // Uses the same rule as CheckAllPanelsStatus, except that a missing manager or setting
            // leaves the current mask untouched instead of hiding it.
            if (setting != null)
            {
                bool isPanelDisabled = !setting.IsEnabled;
                bool isTimeExhausted = setting.IsEnabled && 
                    TrPanelTrainingManager.Instance.GetRemainingSeconds(panelKey) <= 0;
                
                if (isPanelDisabled)
                {
                    ShowMask(panelKey, panel, MaskType.PanelDisabled);
                }
                else if (isTimeExhausted)
                {
                    ShowMask(panelKey, panel, MaskType.TimeExhausted);
                }
                else
                {
                    HideMask(panelKey);
                }
            }
        }
    }
}
