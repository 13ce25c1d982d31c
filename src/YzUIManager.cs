/*
 * Drives the menu flow through four panels: select, start, game and game-over. Each Show method
 * activates one panel and hides the other three. Start waits one frame, then shows the select
 * panel and wires the menu buttons. It then finds YzGameManager and YzPlayerController and
 * attaches press, release and exit handlers to the two on-screen move buttons. Choosing an eye
 * calls SetEyeSelection and moves to the start panel. The start and restart buttons show the game
 * panel and call StartGame, and back-to-menu calls StopGame before returning to selection. A
 * static Instance holds the first manager created and is cleared when it is destroyed or through
 * ClearInstance.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

public class YzUIManager : MonoBehaviour
{
    [Header("UI面板引用")]
    [SerializeField] private GameObject selectPanel;    // 选择面板
    [SerializeField] private GameObject startPanel;     // 开始面板
    [SerializeField] private GameObject gamePanel;      // 游戏面板
    [SerializeField] private GameObject gameOverPanel;  // 游戏结束面板
    
    /// <summary>
    /// Not serialized, so it is filled only by the scene search in SetupManagers. The move-button
    /// handlers read it each time they fire.
    /// </summary>
    private YzPlayerController playerController;
    

    
    [Header("选择面板按钮")]
    [SerializeField] private Button leftEyeButton;      // 选择左眼按钮
    [SerializeField] private Button rightEyeButton;     // 选择右眼按钮
    
    [Header("开始面板按钮")]
    [SerializeField] private Button startGameButton;    // 开始游戏按钮
    
    [Header("游戏结束面板")]
    [SerializeField] private TextMeshProUGUI finalScoreText;   // 最终分数文本
    [SerializeField] private TextMeshProUGUI highScoreText;    // 最高分文本
    [SerializeField] private Button restartButton;             // 重新开始按钮
    [SerializeField] private Button backToMenuButton;          // 返回主菜单按钮
    

    
    [Header("游戏面板UI")]
    [SerializeField] private TextMeshProUGUI currentScoreText; // 当前分数文本
    [SerializeField] private GameObject pauseButton;           // 暂停按钮（可选）
    
    [SerializeField] private Button leftMoveButton;         // 左移动按钮
    [SerializeField] private Button rightMoveButton;        // 右移动按钮
    
    [Header("游戏管理器引用")]
    [SerializeField] private YzGameManager gameManager;  // 游戏管理器引用
    
    // 单例实例
    public static YzUIManager Instance { get; private set; }
    
    private void Awake()
    {
        // 单例模式设置
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // OnDestroy still runs on this duplicate, and its Instance == this check there keeps
            // the first manager registered.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // 延迟初始化，确保Inspector赋值已完成
        StartCoroutine(DelayedInitialization());
    }

    /// <summary>
    /// Runs InitializeUI, BindButtonEvents, SetupManagers and BindMoveButtonEvents in that order.
    /// The click handlers read gameManager and playerController only when they fire, so binding
    /// them before the references are found still works.
    /// </summary>
    private IEnumerator DelayedInitialization()
    {
        // 等待一帧，确保所有Awake和OnEnable调用完成
        yield return null;

        // 初始化UI
        InitializeUI();

        // 绑定按钮事件
        BindButtonEvents();

        // 设置管理器引用
        SetupManagers();

        // 绑定移动按钮事件
        BindMoveButtonEvents();
    }
    
    /// <summary>
    /// 设置游戏管理器引用
    /// </summary>
    private void SetupManagers()
    {
        // 设置游戏管理器引用
        if (gameManager == null)
        {
            // 首先尝试使用单例实例
            gameManager = YzGameManager.Instance;
        }

        // 如果单例也没有，尝试查找
        if (gameManager == null)
        {
            // The manager is looked up in three steps: the Inspector field, then
            // YzGameManager.Instance, then a scene search. If all three fail, the start button
            // refuses to start the game, while the other buttons still switch panels.
            gameManager = FindObjectOfType<YzGameManager>();
        }

        if (gameManager == null)
        {
            Debug.LogError("【严重错误】YzUIManager 未能找到 YzGameManager 的实例！UI系统将无法启动游戏。请检查场景中是否存在YzGameManager对象，并且脚本已正确挂载。");
        }
        
        // 设置玩家控制器引用
        if (playerController == null)
        {
            playerController = FindObjectOfType<YzPlayerController>();
        }
        
        if (playerController == null)
        {
            Debug.LogError("【错误】YzUIManager 未能找到 YzPlayerController 的实例！移动按钮将无法控制玩家移动。请检查场景中是否存在玩家对象，并且YzPlayerController脚本已正确挂载。");
        }
    }
    /// <summary>
    /// 初始化UI，显示选择面板
    /// </summary>
    private void InitializeUI()
    {
        // 默认显示选择面板
        ShowSelectPanel();
    }
    
    /// <summary>
    /// 绑定按钮事件到对应的处理函数
    /// </summary>
    private void BindButtonEvents()
    {
        // UnityEvent.AddListener does not skip duplicates, so this must run once per manager.
        // OnDestroy removes the same handlers.
        if (leftEyeButton != null)
            leftEyeButton.onClick.AddListener(OnLeftEyeButtonClicked);
            
        if (rightEyeButton != null)
            rightEyeButton.onClick.AddListener(OnRightEyeButtonClicked);
            
        if (startGameButton != null)
            startGameButton.onClick.AddListener(OnStartGameButtonClicked);
            
        if (restartButton != null)
            restartButton.onClick.AddListener(OnRestartButtonClicked);
            
        if (backToMenuButton != null)
            backToMenuButton.onClick.AddListener(OnBackToMenuButtonClicked);
    }
    
    /// <summary>
    /// 左眼按钮点击事件
    /// </summary>
    private void OnLeftEyeButtonClicked()
    {
        if (gameManager != null)
        {
            // Passes true for the left eye; the right-eye handler passes false.
            gameManager.SetEyeSelection(true);
        }
        ShowStartPanel();
    }
    
    /// <summary>
    /// 右眼按钮点击事件
    /// </summary>
    private void OnRightEyeButtonClicked()
    {
        if (gameManager != null)
        {
            gameManager.SetEyeSelection(false);
        }
        ShowStartPanel();
    }
    
    /// <summary>
    /// 开始游戏按钮点击事件
    /// </summary>
    private void OnStartGameButtonClicked()
    {
        // Unlike restart, this handler checks the manager before switching panels, so a missing
        // manager leaves the start panel showing.
        if (gameManager == null)
        {
            Debug.LogError("【严重错误】开始游戏按钮被点击，但 gameManager 引用为空！无法启动游戏。");
            return;
        }
        ShowGamePanel();
        gameManager.StartGame();
    }
    
    /// <summary>
    /// 重新开始游戏按钮点击事件
    /// </summary>
    private void OnRestartButtonClicked()
    {
        // The panel switches before StartGame, so the game panel appears even when no manager was
        // found.
        ShowGamePanel();
        if (gameManager != null)
        {
            gameManager.StartGame();
        }
    }
    
    /// <summary>
    /// 返回主菜单按钮点击事件
    /// </summary>
    private void OnBackToMenuButtonClicked()
    {
        if (gameManager != null)
        {
            // 先停止游戏，再显示主菜单
            gameManager.StopGame();
        }
        ShowSelectPanel();
    }
    
    /// <summary>
    /// 显示选择面板
    /// </summary>
    public void ShowSelectPanel()
    {
        SetPanelActive(selectPanel, true);
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
    }
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        SetPanelActive(selectPanel, false);
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelActive(selectPanel, false);
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
    }
    
    /// <summary>
    /// 显示游戏结束面板
    /// </summary>
    /// <param name="finalScore">本次游戏分数</param>
    /// <param name="highScore">最高分数</param>
    public void ShowGameOverPanel(int finalScore, int highScore)
    {
        SetPanelActive(selectPanel, false);
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, true);
        
        if (finalScoreText != null)
        {
            // Both texts are rewritten on every call. With finalScore 12 and highScore 30 they
            // read "本次分数: 12" and "最高分数: 30".
            finalScoreText.text = "本次分数: " + finalScore.ToString();
        }
        
        if (highScoreText != null)
        {
            highScoreText.text = "最高分数: " + highScore.ToString();
        }
    }
    
    /// <summary>
    /// 更新分数显示
    /// </summary>
    /// <param name="score">当前分数</param>
    public void UpdateScoreDisplay(int score)
    {
        if (currentScoreText != null)
        {
            // Shows the bare number with no label, unlike the game-over texts.
            currentScoreText.text = score.ToString();
        }
    }
    
    /// <summary>
    /// 设置面板的显示状态
    /// </summary>
    /// <param name="panel">面板GameObject</param>
    /// <param name="active">是否激活</param>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // Null panels are skipped, so an unassigned panel never throws and keeps whatever state it
        // had.
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }
    
    /// <summary>
    /// 获取当前显示的面板类型
    /// </summary>
    /// <returns>当前面板类型字符串</returns>
    public string GetCurrentPanelType()
    {
        // Checks run in a fixed order and return the first active panel, so if two panels are
        // active the earlier one is reported. activeInHierarchy also counts a panel under an
        // inactive parent as hidden.
        if (selectPanel != null && selectPanel.activeInHierarchy)
            return "SelectPanel";
        if (startPanel != null && startPanel.activeInHierarchy)
            return "StartPanel";
        if (gamePanel != null && gamePanel.activeInHierarchy)
            return "GamePanel";
        if (gameOverPanel != null && gameOverPanel.activeInHierarchy)
            return "GameOverPanel";
        
        return "Unknown";
    }
    
    /// <summary>
    /// 绑定移动按钮事件
    /// </summary>
    private void BindMoveButtonEvents()
    {
        // 绑定左移动按钮事件
        BindSingleMoveButton(leftMoveButton, "左移动按钮", -1.0f);
        
        // 绑定右移动按钮事件
        BindSingleMoveButton(rightMoveButton, "右移动按钮", 1.0f);
    }
    
    /// <summary>
    /// 绑定单个移动按钮事件
    /// </summary>
    /// <param name="button">移动按钮</param>
    /// <param name="buttonName">按钮名称（用于日志）</param>
    /// <param name="moveValue">移动值（-1为左移动，1为右移动）</param>
    private void BindSingleMoveButton(Button button, string buttonName, float moveValue)
    {
        if (button == null)
        {
            Debug.LogError($"{buttonName} 为空，请在UI管理器中设置该按钮的引用！");
            return;
        }
        
        // 尝试添加EventTrigger组件，如果没有的话
        EventTrigger eventTrigger = button.gameObject.GetComponent<EventTrigger>();
        // An EventTrigger already on the button is reused, and its list is then cleared. This
        // drops any entries set up in the Inspector, and calling the method again does not stack
        // handlers.
        if (eventTrigger == null)
        {
            eventTrigger = button.gameObject.AddComponent<EventTrigger>();
        }
        
        // 清除现有事件
        eventTrigger.triggers.Clear();
        
        // 添加PointerDown事件（按下按钮时开始移动）
        EventTrigger.Entry pointerDownEntry = new EventTrigger.Entry();
        pointerDownEntry.eventID = EventTriggerType.PointerDown;
        // The lambda captures moveValue and buttonName for each button, so each button sends its
        // own direction, -1 or 1. playerController is read when the event fires, not when it is
        // bound.
        pointerDownEntry.callback.AddListener((data) => {
            if (playerController != null)
            {
                playerController.SetMobileInput(moveValue);
            }
            else
            {
                Debug.LogWarning($"玩家控制器为空，无法处理{buttonName}按下事件");
            }
        });
        eventTrigger.triggers.Add(pointerDownEntry);
        
        // 添加PointerUp事件（松开按钮时停止移动）
        EventTrigger.Entry pointerUpEntry = new EventTrigger.Entry();
        pointerUpEntry.eventID = EventTriggerType.PointerUp;
        pointerUpEntry.callback.AddListener((data) => {
            if (playerController != null)
            {
                playerController.SetMobileInput(0); // 停止移动
            }
        });
        eventTrigger.triggers.Add(pointerUpEntry);
        
        // 添加PointerExit事件（手指移出按钮区域时停止移动）
        EventTrigger.Entry pointerExitEntry = new EventTrigger.Entry();
        pointerExitEntry.eventID = EventTriggerType.PointerExit;
        // PointerExit also sends 0, so movement stops as soon as the pointer leaves the button,
        // before it is released.
        pointerExitEntry.callback.AddListener((data) => {
            if (playerController != null)
            {
                playerController.SetMobileInput(0); // 停止移动
            }
        });
        eventTrigger.triggers.Add(pointerExitEntry);
    }
    

    
    /// <summary>
    /// 清除单例实例的引用（用于场景切换后防止访问已销毁的实例）
    /// </summary>
    public static void ClearInstance()
    {
        // Only the static reference is nulled and the object stays alive. When it is later
        // destroyed, its OnDestroy finds Instance no longer equal to itself and leaves the field
        // alone.
        Instance = null;
    }
    
    /// <summary>
    /// 组件销毁时的清理工作
    /// </summary>
    private void OnDestroy()
    {
        // 取消按钮事件
        if (leftEyeButton != null)
            leftEyeButton.onClick.RemoveListener(OnLeftEyeButtonClicked);
            
        if (rightEyeButton != null)
            rightEyeButton.onClick.RemoveListener(OnRightEyeButtonClicked);
            
        if (startGameButton != null)
            startGameButton.onClick.RemoveListener(OnStartGameButtonClicked);
            
        if (restartButton != null)
            restartButton.onClick.RemoveListener(OnRestartButtonClicked);
            
        if (backToMenuButton != null)
            backToMenuButton.onClick.RemoveListener(OnBackToMenuButtonClicked);

        // 清除单例引用
        if (Instance == this)
        {
            // Only the registered instance clears the field, so destroying a duplicate leaves the
            // first manager reachable.
            Instance = null;
        }
    }
}
