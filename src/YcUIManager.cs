/*
 * Switches among three panels (eye select, start, game) by activating one and hiding the others,
 * and records which one is shown in a string that the Android back key uses to pick where to go.
 * Start shows the select panel, wires the three buttons, and falls back to YcGameManager.Instance
 * when no manager was assigned. Eye buttons pass the choice (true for left) to the game manager
 * and move to the start panel, and the start button shows the game panel and then starts the game.
 * OnDestroy removes the listeners and clears the static instance only when it refers to this
 * object.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理器 - 管理游戏的各个UI面板和界面切换
/// </summary>
public class YcUIManager : MonoBehaviour
{
    [Header("UI面板引用")]
    [SerializeField] private GameObject selectPanel;      // 用眼选择界面
    [SerializeField] private GameObject startPanel;       // 开始游戏界面
    [SerializeField] private GameObject gamePanel;        // 游戏界面
    
    [Header("按钮引用")]
    [SerializeField] private Button leftEyeButton;        // 左眼自由射击按钮
    [SerializeField] private Button rightEyeButton;       // 右眼自由射击按钮
    [SerializeField] private Button startGameButton;      // 开始游戏按钮
    
    [Header("游戏管理器引用")]
    [SerializeField] private YcGameManager gameManager;
    
    // 当前激活的面板类型
    private string currentPanelType = "SelectPanel";
    
    // 单例实例
    public static YcUIManager Instance { get; private set; }
    
    void Awake()
    {
        // 仅在Awake阶段赋值Instance，不设为null
        if (Instance == null)
        {
            // The first instance wins; any later copy destroys its whole GameObject.
            Instance = this;
        }
        else
        {
            // 如果已经存在实例，销毁重复的对象
            Destroy(gameObject);
        }
    }
    
    void Start()
    {
        // 初始化UI状态
        InitializeUI();
        
        // 绑定按钮事件
        BindButtonEvents();
        
        // 自动查找游戏管理器（如果没有在Inspector中设置）
        if (gameManager == null)
        {
            // Every click handler null-checks gameManager, so with no manager the panels still
            // switch but no game is started or stopped.
            gameManager = YcGameManager.Instance;
        }
    }
    
    void Update()
    {
        // 处理安卓返回键
        HandleAndroidBackKey();
    }
    
    /// <summary>
    /// 处理安卓返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        // 检测Android系统返回键
        if (Application.platform == RuntimePlatform.Android && Input.GetKeyDown(KeyCode.Escape))
        {
            string currentPanel = currentPanelType;
            
            switch (currentPanel)
            {
                case "SelectPanel":
                    // 第一个界面按返回键 - 直接退出游戏，不弹出确认界面
                    QuitApplication();
                    break;
                    
                case "StartPanel":
                    // 第二个界面 - 返回到第一个界面
                    ShowSelectPanel();
                    break;
                    
                case "GamePanel":
                    // 第三个界面时停止游戏并返回到第一个界面
                    BackToSelectPanel();
                    break;
            }
        }
    }
    
    /// <summary>
    /// 直接退出应用
    /// </summary>
    private void QuitApplication()
    {
        // Unity ignores this call in the editor, so the back action on the select panel only takes
        // effect in a device build.
        Application.Quit();
    }
    
    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitializeUI()
    {
        // 设置初始面板状态 - 显示第一个界面(SelectPanel)
        ShowSelectPanel();
    }
    
    /// <summary>
    /// 绑定按钮事件
    /// </summary>
    private void BindButtonEvents()
    {
        // 左眼按钮
        if (leftEyeButton != null)
        {
            leftEyeButton.onClick.AddListener(OnLeftEyeButtonClicked);
            // AddButtonTouchFeedback only resets the button's scale to one.
            AddButtonTouchFeedback(leftEyeButton);
        }
        
        // 右眼按钮
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.AddListener(OnRightEyeButtonClicked);
            AddButtonTouchFeedback(rightEyeButton);
        }
        
        // 开始游戏按钮
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(OnStartGameButtonClicked);
            AddButtonTouchFeedback(startGameButton);
        }
    }
    
    /// <summary>
    /// 初始化按钮的触摸反馈状态
    /// </summary>
    private void AddButtonTouchFeedback(Button button)
    {
        // 重置按钮缩放
        button.transform.localScale = Vector3.one;
    }
    
    /// <summary>
    /// 左眼按钮点击事件
    /// </summary>
    private void OnLeftEyeButtonClicked()
    {
        // 设置玩家选择左眼
        if (gameManager != null)
        {
            // true selects the left eye; the right button passes false.
            gameManager.SetEyeSelection(true);
        }
        
        // 切换到开始游戏界面
        ShowStartPanel();
    }
    
    /// <summary>
    /// 右眼按钮点击事件
    /// </summary>
    private void OnRightEyeButtonClicked()
    {
        // 设置玩家选择右眼
        if (gameManager != null)
        {
            gameManager.SetEyeSelection(false);
        }
        
        // 切换到开始游戏界面
        ShowStartPanel();
    }
    
    /// <summary>
    /// 开始游戏按钮点击事件
    /// </summary>
    private void OnStartGameButtonClicked()
    {
        // 切换到游戏界面
        ShowGamePanel();
        
        // 开始游戏
        if (gameManager != null)
        {
            gameManager.StartGame();
        }
    }
    
    /// <summary>
    /// 显示选择眼睛界面（第一个界面）
    /// </summary>
    public void ShowSelectPanel()
    {
        SetPanelActive(selectPanel, true);
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        
        currentPanelType = "SelectPanel";
    }
    
    /// <summary>
    /// 显示开始游戏界面（第二个界面）
    /// </summary>
    public void ShowStartPanel()
    {
        SetPanelActive(selectPanel, false);
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        
        currentPanelType = "StartPanel";
    }
    
    /// <summary>
    /// 显示游戏界面（第三个界面）
    /// </summary>
    public void ShowGamePanel()
    {
        SetPanelActive(selectPanel, false);
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        
        currentPanelType = "GamePanel";
    }
    
    /// <summary>
    /// 设置面板激活状态
    /// </summary>
    private void SetPanelActive(GameObject panel, bool active)
    {
        // Skips SetActive when the state already matches, and an unassigned panel is simply left
        // out of the switch.
        if (panel != null && panel.activeSelf != active)
        {
            panel.SetActive(active);
        }
    }
    
    /// <summary>
    /// 返回到第一个界面并停止游戏
    /// </summary>
    public void BackToSelectPanel()
    {
        // 停止游戏
        if (gameManager != null)
        {
            // The game is stopped before the select panel is shown; the back key on the game panel
            // takes this same path.
            gameManager.StopGame();
        }
        
        // 切换到选择界面
        ShowSelectPanel();
    }
    
    /// <summary>
    /// 获取当前面板类型
    /// </summary>
    public string GetCurrentPanelType()
    {
        return currentPanelType;
    }
    
    /// <summary>
    /// 清除静态实例引用（用于场景切换时）
    /// </summary>
    public static void ClearInstance()
    {
        // Drops the reference without destroying the object, so the Awake of a new manager can
        // become the instance.
        Instance = null;
    }
    
    /// <summary>
    /// UI销毁时的清理
    /// </summary>
    private void OnDestroy()
    {
        // 清理按钮监听器
        if (leftEyeButton != null)
        {
            // Listeners are removed only when the button still exists.
            leftEyeButton.onClick.RemoveListener(OnLeftEyeButtonClicked);
        }
        
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.RemoveListener(OnRightEyeButtonClicked);
        }
        
        if (startGameButton != null)
        {
            startGameButton.onClick.RemoveListener(OnStartGameButtonClicked);
        }
        
        // 设置Instance为null
        if (Instance == this)
        {
            // Only the registered instance clears the reference, so a destroyed duplicate leaves
            // the live manager reachable.
            Instance = null;
        }
    }
}
