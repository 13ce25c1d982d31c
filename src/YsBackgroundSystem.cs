/*
 * Lets the player pick one of three background levels, each a panel with its own controller, and
 * remembers the pick in a static field shared by every instance. Choosing a level stops the
 * coroutines on all three controllers and hides all three panels. It then shows the chosen panel,
 * restarts that panel's controller and hides the selection panel. On Start an existing pick is
 * applied again; otherwise the selection panel is shown, and disabling any instance clears the
 * remembered pick.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 背景切换系统
/// 使用简单直接的事件处理
/// </summary>
public class YsBackgroundSystem : MonoBehaviour
{
    public enum BackgroundType
    {
        Beginner,
        Intermediate,
        Advanced
    }

    [Header("面板配置")]
    [Tooltip("背景选择面板")]
    public GameObject selectionPanel;
    [Tooltip("初级背景面板")]
    public GameObject beginnerPanel;
    [Tooltip("中级背景面板")]
    public GameObject intermediatePanel;
    [Tooltip("高级背景面板")]
    public GameObject advancedPanel;
    
    [Header("游戏配置")]
    [Tooltip("游戏唯一ID")]
    public string gameId = "DefaultGame";
    
    [Header("按钮配置")]
    [Tooltip("初级按钮")]
    public Button beginnerButton;
    [Tooltip("中级按钮")]
    public Button intermediateButton;
    [Tooltip("高级按钮")]
    public Button advancedButton;
    
    [Header("背景控制器")]
    [Tooltip("初级背景控制器")]
    public Yschuji beginnerController;
    [Tooltip("中级背景控制器")]
    public Yszhongji intermediateController;
    [Tooltip("高级背景控制器")]
    public Yszhongji advancedController;

    /// <summary>
    /// Static and nullable: null means nothing has been chosen yet. The value outlives a single
    /// instance, but any instance's OnDisable resets it.
    /// </summary>
    private static BackgroundType? currentBackgroundType = null;

    void Start()
    {
        // 直接设置按钮事件，不使用独立监听脚本
        SetupButtons();
        
        // 根据当前选择的背景显示
        CheckCurrentBackground();
        
        // 确保所有背景控制器都停止运行
        StopAllBackgroundControllers();
    }
    
    /// <summary>
    /// An unassigned button gets no listener; each lambda passes one fixed level to
    /// SelectBackground.
    /// </summary>
    void SetupButtons()
    {
        if (beginnerButton != null) 
            beginnerButton.onClick.AddListener(() => SelectBackground(BackgroundType.Beginner));
        
        if (intermediateButton != null) 
            intermediateButton.onClick.AddListener(() => SelectBackground(BackgroundType.Intermediate));
        
        if (advancedButton != null) 
            advancedButton.onClick.AddListener(() => SelectBackground(BackgroundType.Advanced));
    }
    
    void CheckCurrentBackground()
    {
        // 确保每次重新打开时都隐藏所有背景面板
        HideAllBackgroundPanels();
        
        // 检查是否有之前的选择记录
        if (currentBackgroundType != null)
        {
            // The cast relies on the null check above; SelectBackground already hides the
            // selection panel itself.
            SelectBackground((BackgroundType)currentBackgroundType);
            if (selectionPanel != null)
                selectionPanel.SetActive(false);
        }
        else
        {
            // 第一次进入，显示背景选择界面
            if (selectionPanel != null)
                selectionPanel.SetActive(true);
        }
    }
    
    void HideAllBackgroundPanels()
    {
        if (beginnerPanel != null) beginnerPanel.SetActive(false);
        if (intermediatePanel != null) intermediatePanel.SetActive(false);
        if (advancedPanel != null) advancedPanel.SetActive(false);
    }

    /// <summary>
    /// StopAllCoroutines stops only coroutines started on that controller component; panel
    /// visibility is left unchanged.
    /// </summary>
    void StopAllBackgroundControllers()
    {
        // 停止所有正在运行的背景交换协程
        if (beginnerController != null)
        {
            beginnerController.StopAllCoroutines();
        }
        if (intermediateController != null)
        {
            intermediateController.StopAllCoroutines();
        }
        if (advancedController != null)
        {
            advancedController.StopAllCoroutines();
        }
    }
    
    // 选择背景类型
    public void SelectBackground(BackgroundType type)
    {
        // Recorded first, so the choice is remembered even when the matching panel is unassigned.
        currentBackgroundType = type;
        
        // 停止所有背景交换协程
        StopAllBackgroundControllers();
        
        // 隐藏所有背景
        HideAllBackgroundPanels();
        
        // 显示选中的背景
        switch (type)
        {
            case BackgroundType.Beginner:
                // A controller is restarted only when its panel exists; an unassigned panel leaves
                // that level blank and its controller stopped.
                if (beginnerPanel != null) 
                {
                    beginnerPanel.SetActive(true);
                    // 使用专用方法重新开始背景交换过程
                    if (beginnerController != null)
                    {
                        beginnerController.RestartSwitchProcess();
                    }
                }
                break;
            case BackgroundType.Intermediate:
                if (intermediatePanel != null) 
                {
                    intermediatePanel.SetActive(true);
                    if (intermediateController != null)
                    {
                        intermediateController.RestartSwitchProcess();
                    }
                }
                break;
            case BackgroundType.Advanced:
                if (advancedPanel != null) 
                {
                    advancedPanel.SetActive(true);
                    if (advancedController != null)
                    {
                        advancedController.RestartSwitchProcess();
                    }
                }
                break;
        }
        
        // 隐藏背景选择面板意味着用户已经选择
        if (selectionPanel != null)
            selectionPanel.SetActive(false);
    }
    
    // 重置背景选择，方便测试
    public void ResetBackgroundSelection()
    {
        // Clears the shared choice so the next Start of any instance shows the selection panel
        // again.
        currentBackgroundType = null;
        
        // 停止所有背景交换协程
        StopAllBackgroundControllers();
        
        HideAllBackgroundPanels();
        
        if (selectionPanel != null)
            selectionPanel.SetActive(true);
    }

    void OnDisable()
    {
        // Unity also calls OnDisable before a component is destroyed, so leaving the scene clears
        // the shared choice as well.
        currentBackgroundType = null;
    }
}
