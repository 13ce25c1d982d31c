/*
 * Controls which scene icons of one training panel are visible. An icon is the parent object of a
 * TrGameButton and is identified by its GameObject name. The panel's setting from
 * TrPanelTrainingManager picks the mode: "all" shows every icon, and "weekly_random" shows
 * SceneCount icons chosen once per Sunday-based week. That weekly choice is stored in PlayerPrefs
 * under keys built from panelKey and avoids last week's picks when enough other icons remain.
 * Start must collect the icons before any visibility is applied, and later enables reapply the
 * stored choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Random = System.Random;

/// <summary>
/// 面板场景控制器
/// 挂载在二级面板上，负责控制训练场景的显示/隐藏
/// </summary>
public class TrPanelSceneController : MonoBehaviour
{
    [Header("面板配置")]
    [Tooltip("当前面板的键名")]
    [SerializeField] private string panelKey;
    
    [Tooltip("面板中所有游戏按钮的父容器")]
    [SerializeField] private Transform gameButtonsContainer;
    
    // 存储本周随机展示的场景列表
    private List<string> visibleScenes = new List<string>();
    
    // 存储本周开始日期的存储键名
    private string WeekStartKey => $"PanelWeekStart_{panelKey}";
    
    // 存储本周展示场景的存储键名
    private string VisibleScenesKey => $"PanelVisibleScenes_{panelKey}";
    
    // 缓存所有场景图标
    private List<GameObject> allSceneIcons = new List<GameObject>();
    
    private void Start()
    {
        // 收集所有场景图标
        CollectSceneIcons();
        
        // 应用场景显示设置
        ApplySceneVisibility();
    }
    
    /// <summary>
    /// Skipped until Start has collected the icons; on the first activation OnEnable runs before
    /// Start, while the list is still empty.
    /// </summary>
    private void OnEnable()
    {
        // 面板激活时重新应用场景显示（防止面板切换后状态丢失）
        if (allSceneIcons.Count > 0)
        {
            ApplySceneVisibility();
        }
    }
    
    /// <summary>
    /// 收集所有场景图标
    /// 场景图标结构：TrScenButton → TrGameButton → Image(Source Image)
    /// TrGameButton在TrScenButton下面
    /// </summary>
    private void CollectSceneIcons()
    {
        allSceneIcons.Clear();
        
        // With no container assigned, this panel's own transform is searched instead.
        if (gameButtonsContainer == null)
        {
            gameButtonsContainer = transform;
        }
        
        // 获取所有TrGameButton组件
        TrGameButton[] gameButtons = gameButtonsContainer.GetComponentsInChildren<TrGameButton>(true);
        
        // The search includes inactive objects, so icons hidden by an earlier choice are still
        // found. Several buttons under one parent add that parent only once.
        foreach (TrGameButton gameButton in gameButtons)
        {
            // TrGameButton的父对象是场景图标容器
            Transform sceneIconContainer = gameButton.transform.parent;
            
            if (sceneIconContainer != null && !allSceneIcons.Contains(sceneIconContainer.gameObject))
            {
                allSceneIcons.Add(sceneIconContainer.gameObject);
            }
        }
    }
    
    /// <summary>
    /// 应用场景显示/隐藏设置
    /// </summary>
    public void ApplySceneVisibility()
    {
        if (TrPanelTrainingManager.Instance == null)
        {
            return;
        }
        
        // 将panelKey转换为标准键名
        string standardKey = ConvertToStandardKey(panelKey);
        
        // 获取面板设置
        var setting = TrPanelTrainingManager.Instance.GetPanelSetting(standardKey);
        // A missing setting shows every icon; a SceneMode other than the two below leaves the
        // icons as they are.
        if (setting == null)
        {
            // 如果没有设置，默认显示全部
            ShowAllSceneIcons();
            return;
        }
        
        // 根据场景展示模式应用显示逻辑
        if (setting.SceneMode == "all")
        {
            ShowAllSceneIcons();
        }
        else if (setting.SceneMode == "weekly_random")
        {
            ApplyWeeklyRandomMode(setting.SceneCount);
        }
    }
    
    /// <summary>
    /// 显示所有场景图标
    /// </summary>
    private void ShowAllSceneIcons()
    {
        foreach (GameObject iconContainer in allSceneIcons)
        {
            if (iconContainer != null)
            {
                iconContainer.SetActive(true);
            }
        }
    }
    
    /// <summary>
    /// 应用每周随机展示模式
    /// </summary>
    private void ApplyWeeklyRandomMode(int sceneCount)
    {
        // 获取当前周的开始日期（周日为一周的开始）
        string currentWeekStart = GetCurrentWeekStart();
        
        // 检查是否需要重新生成本周场景
        string savedWeekStart = PlayerPrefs.GetString(WeekStartKey, "");
        
        // The stored choice is reused only when the stored week matches and the list is non-empty.
        // Stored names that no longer match an icon simply match nothing.
        if (savedWeekStart == currentWeekStart)
        {
            // 同一周，加载已保存的场景
            string savedScenes = PlayerPrefs.GetString(VisibleScenesKey, "");
            if (!string.IsNullOrEmpty(savedScenes))
            {
                // Names are joined with commas when saved, so splitting on ',' gives back the
                // stored list.
                visibleScenes = savedScenes.Split(',').ToList();
                ApplyVisibility();
                return;
            }
        }
        
        // 新的一周或没有保存的场景，生成新的随机场景（排除上周的场景）
        GenerateWeeklyRandomScenes(sceneCount);
    }
    
    /// <summary>
    /// 生成本周随机展示的场景
    /// </summary>
    /// <param name="sceneCount">需要展示的场景数量</param>
    private void GenerateWeeklyRandomScenes(int sceneCount)
    {
        // 获取所有场景名称
        List<string> allSceneNames = new List<string>();
        foreach (GameObject iconContainerObj in allSceneIcons)
        {
            if (iconContainerObj != null)
            {
                allSceneNames.Add(iconContainerObj.name);
            }
        }
        
        if (allSceneNames.Count == 0)
        {
            ShowAllSceneIcons();
            return;
        }
        
        // 如果场景总数小于等于需要展示的数量，直接显示全部
        if (allSceneNames.Count <= sceneCount)
        {
            // Nothing is random here. All names are saved, so the same-week check above reuses
            // them for the rest of the week.
            ShowAllSceneIcons();
            
            // 保存为本周场景
            SaveWeeklyScenes(allSceneNames);
            return;
        }
        
        // 获取上周展示的场景
        List<string> excludedScenes = new List<string>();
        string previousScenes = PlayerPrefs.GetString($"PanelLastWeekScenes_{panelKey}", "");
        if (!string.IsNullOrEmpty(previousScenes))
        {
            excludedScenes = previousScenes.Split(',').ToList();
        }
        
        // 过滤掉上周的场景
        List<string> candidateScenes = allSceneNames.Where(s => !excludedScenes.Contains(s)).ToList();
        
        // 如果候选场景不足，使用所有场景
        if (candidateScenes.Count < sceneCount)
        {
            // Example: icons A to E, sceneCount 3, last week A and B. The candidates C, D and E
            // are enough, so all three are shown in random order. If last week was A, B and C,
            // only D and E remain, so all five become eligible again.
            candidateScenes = new List<string>(allSceneNames);
        }
        
        // 随机选择场景
        Random rnd = new Random();
        // Sorting by random keys shuffles the candidates, and Take keeps the first sceneCount. A
        // sceneCount of 0 keeps none, which hides every icon, and the empty saved list causes a
        // new draw on the next call.
        visibleScenes = candidateScenes.OrderBy(x => rnd.Next()).Take(sceneCount).ToList();
        
        // 保存本周场景
        SaveWeeklyScenes(visibleScenes);
        
        // 应用显示
        ApplyVisibility();
    }
    
    /// <summary>
    /// 保存本周场景数据
    /// </summary>
    private void SaveWeeklyScenes(List<string> scenes)
    {
        string currentWeekStart = GetCurrentWeekStart();
        
        // 保存上周场景（用于下周排除）
        string lastWeekScenes = PlayerPrefs.GetString(VisibleScenesKey, "");
        // The list being replaced becomes last week's list, which GenerateWeeklyRandomScenes reads
        // for exclusion. If no list is stored, the earlier exclusion list is kept.
        if (!string.IsNullOrEmpty(lastWeekScenes))
        {
            PlayerPrefs.SetString($"PanelLastWeekScenes_{panelKey}", lastWeekScenes);
        }
        
        // 保存本周场景
        PlayerPrefs.SetString(WeekStartKey, currentWeekStart);
        PlayerPrefs.SetString(VisibleScenesKey, string.Join(",", scenes));
        // Writes the keys to disk now instead of waiting for the application to quit.
        PlayerPrefs.Save();
        
        visibleScenes = scenes;
    }
    
    /// <summary>
    /// 应用场景可见性
    /// </summary>
    private void ApplyVisibility()
    {
        foreach (GameObject iconContainerObj in allSceneIcons)
        {
            if (iconContainerObj != null)
            {
                // Matching is by exact GameObject name, so icons that share a name are shown or
                // hidden together.
                bool shouldShow = visibleScenes.Contains(iconContainerObj.name);
                iconContainerObj.SetActive(shouldShow);
            }
        }
    }
    
    /// <summary>
    /// 获取当前周的开始日期（周日为一周的开始）
    /// </summary>
    private string GetCurrentWeekStart()
    {
        DateTime now = DateTime.Now;
        
        // 计算本周的开始日期（周日）
        int diff = (int)now.DayOfWeek;
        // Sunday is DayOfWeek 0, so a Wednesday (3) steps back three days. Date drops the time of
        // day, so every call within the same local week returns the same string.
        DateTime weekStart = now.AddDays(-diff).Date;
        
        return weekStart.ToString("yyyy-MM-dd");
    }
    
    /// <summary>
    /// 获取当前面板的所有场景名称
    /// </summary>
    public List<string> GetAllSceneNames()
    {
        // Empty until Start has collected the icons.
        return allSceneIcons
            .Where(icon => icon != null)
            .Select(icon => icon.name)
            .ToList();
    }
    
    /// <summary>
    /// 手动刷新场景显示（用于调试或强制刷新）
    /// </summary>
    public void RefreshSceneVisibility()
    {
        // 清除本周场景记录，强制重新生成
        PlayerPrefs.DeleteKey(WeekStartKey);
        // The last-week key is not deleted. With the current list gone, SaveWeeklyScenes will not
        // overwrite it, so the old exclusion still applies.
        PlayerPrefs.DeleteKey(VisibleScenesKey);
        PlayerPrefs.Save();
        
        // 重新应用设置
        ApplySceneVisibility();
    }
    
    /// <summary>
    /// 将面板名称转换为标准键名
    /// </summary>
    private string ConvertToStandardKey(string key)
    {
        if (string.IsNullOrEmpty(key))
            return key;
        
        // 如果已经是标准键名，直接返回
        switch (key)
        {
            // Accepts either the Chinese panel name or the key itself and returns the key.
            case "精细刺激":
            case "jingxiciji":
                return "jingxiciji";
            case "脱抑制":
            case "tuoyizhi":
                return "tuoyizhi";
            case "同时视":
            case "tongshishi":
                return "tongshishi";
            case "融合视":
            case "rongheshi":
                return "rongheshi";
            case "立体视":
            case "litishi":
                return "litishi";
            case "调节":
            case "tiaojie":
                return "tiaojie";
            case "脑视觉":
            case "naoshijue":
                return "naoshijue";
            default:
                // 尝试使用PanelKeyMapping转换
                string convertedKey = TrProject.Data.PanelKeyMapping.GetPanelKey(key);
                // Falls back to the input when no mapping exists, so an unknown key reaches
                // GetPanelSetting unchanged.
                return string.IsNullOrEmpty(convertedKey) ? key : convertedKey;
        }
    }
}
