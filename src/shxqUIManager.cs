/*
 * Drives three mutually exclusive UI panels for eye selection, starting and gameplay, and wires
 * their buttons to the shxqGameManager singleton and to a shxqLevelManager found in the scene.
 * Start makes sure a game manager exists, shows only the selection panel, registers the click
 * handlers, then adjusts the parent canvas scaler and enlarges buttons for touch. The button
 * handlers route panel changes through the game manager, while the public Show methods here all go
 * through SetActivePanel. That method turns the target panel on and the others off.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Video;
using UnityEngine.UI;
using DG.Tweening;

public class shxqUIManager : MonoBehaviour
{
    [Header("面板引用")]
    [SerializeField] private GameObject selectionPanel;  // 选择面板
    [SerializeField] private GameObject startGamePanel;  // 开始游戏面板
    [SerializeField] private GameObject gameplayPanel;   // 游戏面板

    [Header("选择面板UI")]
    [SerializeField] private Button leftEyeButton;       // 左眼按钮
    [SerializeField] private Button rightEyeButton;      // 右眼按钮

    [Header("开始游戏面板UI")]
    [SerializeField] private Button startButton;         // 开始按钮

    [Header("游戏面板UI")]
    [SerializeField] private Text levelText;             // 关卡显示文本
    [SerializeField] private Button backButton;          // 退出按钮

    // 移动端适配参数
    private CanvasScaler canvasScaler;
    /// <summary>
    /// A 1920x1080 reference gives a ratio of about 1.78, which AdaptUIToMobileResolution compares
    /// against the screen.
    /// </summary>
    private readonly Vector2 referenceResolution = new Vector2(1920f, 1080f);
    /// <summary>
    /// Set once adaptation has run, even when no canvas or scaler was found, so the work is never
    /// retried.
    /// </summary>
    private bool isAdapted = false;

    void Start()
    {
        // 确保GameManager存在
        if (FindObjectOfType<shxqGameManager>() == null)
        {
            // 创建GameManager
            GameObject gameManagerObj = new GameObject("shxqGameManager");
            // A bare object with the component is created so that a game manager exists before any
            // handler below uses shxqGameManager.Instance.
            gameManagerObj.AddComponent<shxqGameManager>();
        }

        // 初始化面板显示状态
        InitializePanels();

        // 设置按钮点击事件
        SetupButtonListeners();
        
        // 移动端UI适配
        AdaptUIToMobileResolution();
        
        // 优化触摸体验
        OptimizeButtonsForMobile();
    }

    /// <summary>
    /// RemoveAllListeners also drops listeners that other code added to these buttons, not only the
    /// ones from SetupButtonListeners.
    /// </summary>
    void OnDestroy()
    {
        // 清理按钮事件监听
        if (leftEyeButton != null)
        {
            leftEyeButton.onClick.RemoveAllListeners();
        }
        
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.RemoveAllListeners();
        }
        
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }
        
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
        }
    }

    /// <summary>
    /// 初始化面板显示状态
    /// </summary>
    private void InitializePanels()
    {
        // If any panel is missing, the error is logged and every panel keeps its scene state;
        // SetActivePanel would throw on a missing panel.
        if (selectionPanel == null || startGamePanel == null || gameplayPanel == null)
        {
            Debug.LogError("面板引用未设置！请在Inspector中设置所有面板引用。");
            return;
        }

        // 显示选择面板，隐藏开始游戏面板
        selectionPanel.SetActive(true);
        startGamePanel.SetActive(false);
        gameplayPanel.SetActive(false);
    }
    
    /// <summary>
    /// 移动端UI适配 - 根据屏幕尺寸调整UI布局
    /// </summary>
    private void AdaptUIToMobileResolution()
    {
        if (isAdapted) return;
        
        // The search starts at this object, so a Canvas on this same object is also found.
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvasScaler = canvas.GetComponent<CanvasScaler>();
            if (canvasScaler != null)
            {
                // 设置移动端参考分辨率
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvasScaler.referenceResolution = referenceResolution;
                
                // 根据屏幕纵横比调整
                float screenRatio = (float)Screen.width / Screen.height;
                float referenceRatio = referenceResolution.x / referenceResolution.y;
                
                // 如果屏幕更宽（横屏），使用匹配高度
                if (screenRatio > referenceRatio)
                {
                    // A screen wider than 1.78 matches height, e.g. 2400x1080 (2.22); a taller one
                    // matches width, e.g. 1080x1920 (0.56).
                    canvasScaler.matchWidthOrHeight = 1f;
                }
                // 如果屏幕更高（竖屏），使用匹配宽度
                else
                {
                    canvasScaler.matchWidthOrHeight = 0f;
                }
                
                // 设置屏幕匹配模式
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            }
        }
        
        isAdapted = true;
    }
    
    /// <summary>
    /// 优化按钮以提升移动端触摸体验
    /// </summary>
    private void OptimizeButtonsForMobile()
    {
        // 为所有按钮应用移动端优化
        OptimizeButtonSize(leftEyeButton);
        OptimizeButtonSize(rightEyeButton);
        OptimizeButtonSize(startButton);
        OptimizeButtonSize(backButton);
    }
    
    /// <summary>
    /// 优化单个按钮的大小和属性
    /// </summary>
    /// <param name="button">要优化的按钮</param>
    private void OptimizeButtonSize(Button button)
    {
        // Each side is raised to at least 120 reference units and never shrunk, e.g. 200x80
        // becomes 200x120.
        if (button == null) return;
        
        // 确保按钮有足够的触控区域
        RectTransform rectTransform = button.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            Vector2 size = rectTransform.sizeDelta;
            
            // 移动端推荐的最小触控尺寸
            const float minTouchSize = 120f; // 增大到120像素确保在移动设备上足够大
            size.x = Mathf.Max(size.x, minTouchSize);
            size.y = Mathf.Max(size.y, minTouchSize);
            
            rectTransform.sizeDelta = size;
        }
        
        // 动画过渡改为颜色变换效果
        if (button.transition == Selectable.Transition.Animation)
        {
            // Buttons using Animation transitions switch to ColorTint; other transition modes are
            // left unchanged.
            button.transition = Selectable.Transition.ColorTint;
        }
    }

    /// <summary>
    /// 设置按钮点击事件
    /// </summary>
    private void SetupButtonListeners()
    {
        // 左眼按钮点击事件
        if (leftEyeButton != null)
        {
            // The left eye is mode 0 and the right eye is mode 1. Each handler sets the mode,
            // resets the level and then shows the start panel, in that order.
            leftEyeButton.onClick.AddListener(() => 
            {
                // 设置游戏为左眼模式
                shxqGameManager.Instance.SetGameMode(0);
                
                // 在切换模式后重置关卡为第1关
                shxqGameManager.Instance.ResetLevel();

                // 切换到开始游戏面板
                shxqGameManager.Instance.ShowStartGamePanel();
            });
        }

        // 右眼按钮点击事件
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.AddListener(() => 
            {
                // 设置游戏为右眼模式
                shxqGameManager.Instance.SetGameMode(1);
                
                // 在切换模式后重置关卡为第1关
                shxqGameManager.Instance.ResetLevel();

                // 切换到开始游戏面板
                shxqGameManager.Instance.ShowStartGamePanel();
            });
        }

        // 开始游戏按钮点击事件
        if (startButton != null)
        {
            // The gameplay panel is shown before the level starts; if no level manager is found,
            // the panel still switches but no level starts.
            startButton.onClick.AddListener(() => 
            {
                // 切换到游戏面板
                shxqGameManager.Instance.ShowGameplayPanel();

                // 通知关卡管理器开始游戏
                shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
                if (levelManager != null)
                {
                    levelManager.StartNewLevel();
                }
            });
        }

        // 退出按钮点击事件
        if (backButton != null)
        {
            // Level resources are cleared before returning to selection, and this step is skipped
            // when no level manager exists.
            backButton.onClick.AddListener(() => 
            {
                // 清理当前关卡资源（删除所有动态生成的GameObject）
                shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
                if (levelManager != null)
                {
                    levelManager.ClearAllResources();
                }
                
                // 切换回选择面板
                shxqGameManager.Instance.ShowSelectionPanel();
            });
        }
    }

    /// <summary>
    /// 显示选择面板
    /// </summary>
    public void ShowSelectionPanel()
    {
        SetActivePanel(selectionPanel);
    }

    /// <summary>
    /// 显示开始游戏面板
    /// </summary>
    public void ShowStartGamePanel()
    {
        SetActivePanel(startGamePanel);
    }

    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGameplayPanel()
    {
        SetActivePanel(gameplayPanel);
        // The level text is refreshed only when this panel is shown, so it reflects CurrentLevel
        // at that moment.
        UpdateLevelText();
    }

    /// <summary>
    /// 设置激活的面板，其他面板为非激活状态
    /// </summary>
    /// <param name="targetPanel">目标面板</param>
    private void SetActivePanel(GameObject targetPanel)
    {
        // 只有当面板状态需要改变时才执行操作，避免不必要的GameObject激活/非激活
        bool needsChange = (targetPanel == selectionPanel && !selectionPanel.activeSelf) ||
                          (targetPanel == startGamePanel && !startGamePanel.activeSelf) ||
                          (targetPanel == gameplayPanel && !gameplayPanel.activeSelf);
        
        // needsChange means the target is inactive; wrongActive means some other panel is on. A
        // target that is none of the three panels leaves needsChange false, so any active panel
        // gets turned off; a null panel field throws when activeSelf is read.
        bool wrongActive = (targetPanel != selectionPanel && selectionPanel.activeSelf) ||
                            (targetPanel != startGamePanel && startGamePanel.activeSelf) ||
                            (targetPanel != gameplayPanel && gameplayPanel.activeSelf);

        if (needsChange || wrongActive)
        {
            // 设置目标面板为活动状态
            if (targetPanel == selectionPanel)
            {
                if (!selectionPanel.activeSelf) selectionPanel.SetActive(true);
            }
            else if (targetPanel == startGamePanel)
            {
                if (!startGamePanel.activeSelf) startGamePanel.SetActive(true);
            }
            else if (targetPanel == gameplayPanel)
            {
                if (!gameplayPanel.activeSelf) gameplayPanel.SetActive(true);
            }

            // 禁用其他面板
            if (targetPanel != selectionPanel && selectionPanel.activeSelf)
                selectionPanel.SetActive(false);
            if (targetPanel != startGamePanel && startGamePanel.activeSelf)
                startGamePanel.SetActive(false);
            if (targetPanel != gameplayPanel && gameplayPanel.activeSelf)
                gameplayPanel.SetActive(false);
        }
    }

    /// <summary>
    /// 更新关卡文本
    /// </summary>
    public void UpdateLevelText()
    {
        if (levelText != null && shxqGameManager.Instance != null)
        {
            // Reading CurrentLevel requires the game manager instance, which is checked above;
            // without it the text keeps its previous value.
            levelText.text = "关卡: " + shxqGameManager.Instance.CurrentLevel.ToString();
        }
    }
}
