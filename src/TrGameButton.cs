/*
 * Starts a training game from a UI button and loads its scene, with guards against repeated or
 * early clicks. Start binds OnClick to the Button only when sceneName, trainingType and
 * projectName are all set. OnPointerUp also invokes onClick, so every click path goes through
 * IsClickAllowed, which checks the cooldown stamp, the processing flag and interactable. OnClick
 * records the active panel name in PlayerPrefs and applies the panel time limit unless
 * skipPanelTimeCheck is set. It then writes SkipCountdown, asks TrTrainingManager to prepare
 * training and loads the scene, where TrReturnButton reads these PlayerPrefs keys.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.EventSystems;

/// <summary>
/// 游戏场景按钮 - 用于控制场景跳转和训练计时
/// </summary>
public class TrGameButton : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("场景设置")]
    [SerializeField] private string sceneName;

    [Header("训练信息")]
    [SerializeField] private string trainingType;
    [SerializeField] private string projectName;
    
    [Header("触摸设置")]
    [Header("防误触设置")]
    [Tooltip("防止连续点击的间隔时间（秒）")]
    [SerializeField] private float clickCooldown = 0.3f;    // 防止连续点击的间隔时间（秒）
    [Header("特殊场景设置")]
    [Tooltip("勾选后跳过面板时间检查（用于绘本、动画等不受时间限制的场景）")]
    [SerializeField] private bool skipPanelTimeCheck = false;
    
    private Button button;
    /// <summary>
    /// Only OnClick stamps this, and ResetButtonState sets it back to 0; from 0, any click within
    /// the first clickCooldown seconds of Time.time is refused.
    /// </summary>
    private float lastClickTime;    // 上次点击时间
    /// <summary>
    /// Only SetProcessingState sets this; OnDisable and ResetButtonState clear it.
    /// </summary>
    private bool isProcessingClick; // 是否正在处理点击
    
    void Awake()
    {
        // May be null if the object has no Button; the interactable tests then pass and
        // OnPointerUp invokes nothing.
        button = GetComponent<Button>();
    }
    
    /// <summary>
    /// 当按下时触发(触屏按下状态)
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // 在按下时也进行冷却检查，提前阻止误触
        if (!IsClickAllowed())
        {
            return;
        }
    }
    
    /// <summary>
    /// 当松开时触发(触屏松开状态)
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // 防误触检查
        if (!IsClickAllowed())
        {
            // This check stamps nothing, so refusing here blocks only the direct Invoke; the
            // Button's own click still reaches OnClick, which checks again.
            return;
        }
        
        // 触发按钮点击
        if (button != null && button.interactable)
        {
            // This invokes onClick directly on pointer up. The Button's own click on the same press
            // runs the listeners again; OnClick's cooldown stamp lets only the first one through.
            button.onClick.Invoke();
        }
    }
    
    /// <summary>
    /// 检查是否允许点击(防误触)
    /// </summary>
    private bool IsClickAllowed()
    {
        // 检查冷却时间
        if (Time.time - lastClickTime < clickCooldown)
        {
            // Example with clickCooldown 0.3: OnClick at Time.time 10.0 stamps 10.0; a call at
            // 10.2 gives 0.2 < 0.3 and is refused, and one at 10.35 passes.
            return false;
        }
        
        // 检查是否正在处理点击
        if (isProcessingClick)
        {
            return false;
        }
        
        // 检查按钮是否可交互
        if (button != null && !button.interactable)
        {
            return false;
        }
        
        return true;
    }
    
    /// <summary>
    /// 设置按钮为处理中状态
    /// </summary>
    public void SetProcessingState(bool processing)
    {
        // Setting true also makes the Button non-interactable, which blocks its own click as well
        // as IsClickAllowed.
        isProcessingClick = processing;
        if (button != null)
        {
            button.interactable = !processing;
        }
    }
    
    /// <summary>
    /// 重置按钮状态(面板隐藏时调用)
    /// </summary>
    public void ResetButtonState()
    {
        // 重置处理状态
        isProcessingClick = false;
        // With the stamp at 0, the cooldown counts from time zero, so the next click passes at
        // once once Time.time exceeds clickCooldown.
        lastClickTime = 0f;
        
        // 恢复按钮可交互状态
        if (button != null)
        {
            button.interactable = true;
        }
    }
    
    /// <summary>
    /// 当按钮被禁用时重置状态
    /// </summary>
    private void OnDisable()
    {
        // A button disabled while marked processing comes back clickable when it is enabled again.
        ResetButtonState();
    }
    
    private void Start()
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        if (string.IsNullOrEmpty(trainingType) || string.IsNullOrEmpty(projectName))
        {
            return;
        }

        // 绑定点击事件
        Button button = GetComponent<Button>();
        // The local lookup shadows the cached field but finds the same component.
        if (button != null)
        {
            button.onClick.AddListener(OnClick);
        }
    }

    /// <summary>
    /// 按钮点击事件
    /// </summary>
    public void OnClick()
    {
        // 防误触：同一次点击只处理一次
        if (!IsClickAllowed())
        {
            return;
        }
        // The stamp is taken before the early returns below, so a click refused by the time limit
        // or by a missing training manager still starts the cooldown.
        lastClickTime = Time.time;

        // 重要：先记录当前面板名称，确保倒计时时能正确识别面板
        string currentPanelName = GetCurrentTrainingPanelName();
        // These keys are written even when the time check then refuses entry, so they hold the
        // last pressed button's panel, not the last entered game.
        if (!string.IsNullOrEmpty(currentPanelName))
        {
            PlayerPrefs.SetString("CurrentPanel", currentPanelName);
            PlayerPrefs.SetString("LastActivePanel", currentPanelName);
            PlayerPrefs.Save();
        }
        
        // 只有在需要检查时间时才进行检查
        if (!skipPanelTimeCheck && !CheckPanelAvailability(currentPanelName))
        {
            return; // 时间已达到限制，不能进入游戏
        }
        
        // 设置场景跳过计时标记
        PlayerPrefs.SetInt("SkipCountdown", skipPanelTimeCheck ? 1 : 0);
        PlayerPrefs.Save();
        
        // 开始训练计时
        TrTrainingManager trainingManager = TrTrainingManager.Instance;
        if (trainingManager != null)
        {
            trainingManager.PrepareTraining(trainingType, projectName, sceneName);
        }
        else
        {
            // Without the training manager, the scene is not loaded.
            return; // 训练管理器不可用，阻止场景跳转
        }

        // 加载指定场景
        SceneManager.LoadScene(sceneName);
    }
    
    /// <summary>
    /// 检查面板是否可用(时间限制检查)
    /// </summary>
    private bool CheckPanelAvailability(string panelName)
    {
        // With no panel manager there is no time limit.
        if (TrPanelTrainingManager.Instance == null)
        {
            return true; // 如果管理器不存在，允许进入
        }
        
        // 使用面板名称检查是否可用
        return TrPanelTrainingManager.Instance.IsPanelAvailableByName(panelName);
    }

    /// <summary>
    /// 获取当前训练面板名称
    /// </summary>
    private string GetCurrentTrainingPanelName()
    {
        // The selection controller's answer is used first. Otherwise the parent walk starts at
        // this object, e.g. a button under Grid under XiePanel returns XiePanel.
        TrTrainingSelectionController selectionController = FindObjectOfType<TrTrainingSelectionController>();
        if (selectionController != null)
        {
            string currentPanel = selectionController.GetCurrentActivePanelName();
            if (!string.IsNullOrEmpty(currentPanel))
            {
                return currentPanel;
            }
        }
        
        // 如果没有找到，尝试向上查找面板
        Transform current = transform;
        while (current != null)
        {
            string name = current.name;
            if (name.EndsWith("Panel", System.StringComparison.OrdinalIgnoreCase))
            {
                return name;
            }
            current = current.parent;
        }
        
        // A null result makes OnClick skip the PlayerPrefs writes and pass null to the
        // availability check.
        return null;
    }
}
