/*
 * Keeps one UI manager per scene, fits the canvas scaler to the current screen, and switches among
 * start, in-game and game-over panels. Awake claims the static Instance and configures scaling.
 * Start looks up any unassigned panels by lists of candidate names, and one frame later finds and
 * wires the start, restart and lane buttons. These buttons forward to WJ_GameManager and
 * WJ_PlayerController when those exist.
 */
using UnityEngine;
using UnityEngine.UI;

public class WJ_UIManager : MonoBehaviour
{
    // 单例实例
    public static WJ_UIManager Instance { get; private set; }
    
    // 参考分辨率（假设设计分辨率为1920x1080）
    public Vector2 referenceResolution = new Vector2(1920, 1080);
    [Header("UI适配设置")]
    // 主Canvas引用
    public Canvas mainCanvas;
    // CanvasScaler组件
    public CanvasScaler canvasScaler;
    
    [Header("UI面板管理")]
    public GameObject startPanel; // 开始游戏界面
    public GameObject gamePanel; // 游戏进行中界面
    public GameObject gameOverPanel; // 游戏结束界面
    
    [Header("移动控制按钮")]
    public Button leftButton;
    public Button rightButton;
    
    [Header("游戏控制按钮")]
    public Button startGameButton;
    public Button restartButton;
    
    void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second copy destroys its whole GameObject and returns before touching the canvas.
            Destroy(gameObject);
            return;
        }
        
        // 初始化Canvas引用
        if (mainCanvas == null)
        {
            // Without Inspector references, the Canvas and then its CanvasScaler are taken from
            // this object.
            mainCanvas = GetComponent<Canvas>();
        }
        
        if (canvasScaler == null && mainCanvas != null)
        {
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
        }
        
        // 设置UI自适应
        SetupUIScaling();
    }
    
    void Start()
    {
        // 延迟一帧后设置按钮事件
        StartCoroutine(SetupButtonsAfterDelay());
        
        // 尝试自动查找UI面板
        AutoFindUIPanels();
    }
    
    // 自动查找UI面板
    void AutoFindUIPanels()
    {
        // 查找开始面板
        if (startPanel == null)
        {
            // Names are tried in order and the first match wins. GameObject.Find returns only
            // active objects, so a panel that is inactive at Start is not found this way.
            string[] panelNames = {"StartPanel", "开始面板", "MenuPanel", "StartGamePanel"};
            foreach (string name in panelNames)
            {
                GameObject panel = GameObject.Find(name);
                if (panel != null)
                {
                    startPanel = panel;
                    break;
                }
            }
        }
        
        // 查找游戏面板
        if (gamePanel == null)
        {
            string[] panelNames = {"GamePanel", "游戏面板", "PlayingPanel", "InGamePanel"};
            foreach (string name in panelNames)
            {
                GameObject panel = GameObject.Find(name);
                if (panel != null)
                {
                    gamePanel = panel;
                    break;
                }
            }
        }
        
        // 查找结束面板
        if (gameOverPanel == null)
        {
            string[] panelNames = {"GameOverPanel", "结束面板", "EndPanel", "GameEndPanel"};
            foreach (string name in panelNames)
            {
                GameObject panel = GameObject.Find(name);
                if (panel != null)
                {
                    gameOverPanel = panel;
                    break;
                }
            }
        }
    }
    
    // 显示菜单界面
    public void ShowMenuPanel()
    {
        // Each Show method turns exactly one panel on and the other two off.
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
    }
    
    // 显示游戏界面
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
    }
    
    // 显示游戏结束界面
    public void ShowGameOverPanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, true);
    }
    
    // 设置面板激活状态
    void SetPanelActive(GameObject panel, bool active)
    {
        // A missing panel is reported only when it should be shown; hiding a null panel is
        // silently skipped.
        if (panel != null)
        {
            panel.SetActive(active);
        }
        else if (active)
        {
            // 如果要显示但找不到面板，发出警告
            Debug.LogWarning("UI面板引用为空");
        }
    }
    
    // 为了确保所有脚本都初始化完成后修改按钮，使用协程延迟一帧
    System.Collections.IEnumerator SetupButtonsAfterDelay()
    {
        // Waiting one frame lets the Start methods of other components run before the buttons are
        // looked up and wired.
        yield return null; // 等待一帧
        
        // 设置移动按钮
        SetupMobileControls();
        
        // 设置游戏控制按钮
        SetupGameControlButtons();
    }
    
    // 设置游戏控制按钮
    void SetupGameControlButtons()
    {
        // 尝试查找开始游戏按钮（如果未通过Inspector设置）
        if (startGameButton == null)
        {
            string[] startButtonNames = {"StartGameButton", "StartButton", "开始游戏"};
            foreach (string name in startButtonNames)
            {
                GameObject buttonObj = GameObject.Find(name);
                if (buttonObj != null)
                {
                    // If the found object has no Button component, the field stays null and no
                    // listener is added.
                    startGameButton = buttonObj.GetComponent<Button>();
                    break;
                }
            }
        }
        
        // 设置开始游戏按钮事件
        if (startGameButton != null)
        {
            // Removing listeners first keeps repeated setup from stacking duplicate StartGame
            // calls. RemoveAllListeners does not touch listeners set in the Inspector.
            startGameButton.onClick.RemoveAllListeners();
            startGameButton.onClick.AddListener(StartGame);
        }
        
        // 尝试查找重启游戏按钮（如果未通过Inspector设置）
        if (restartButton == null)
        {
            string[] restartButtonNames = {"RestartButton", "重新开始"};
            foreach (string name in restartButtonNames)
            {
                GameObject buttonObj = GameObject.Find(name);
                if (buttonObj != null)
                {
                    restartButton = buttonObj.GetComponent<Button>();
                    break;
                }
            }
        }
        
        // 设置重启游戏按钮事件
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
        }
    }
    
    // 开始游戏
    void StartGame()
    {
        // Without a game manager in the scene the button does nothing.
        if (WJ_GameManager.Instance != null)
        {
            WJ_GameManager.Instance.StartGame();
        }
    }
    
    // 重启游戏
    void RestartGame()
    {
        if (WJ_GameManager.Instance != null)
        {
            WJ_GameManager.Instance.RestartGame();
        }
    }
    
    // 设置UI缩放
    void SetupUIScaling()
    {
        if (canvasScaler != null)
        {
            // 设置CanvasScaler为"缩放屏幕"模式
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            
            // 设置参考分辨率
            canvasScaler.referenceResolution = referenceResolution;
            
            // 根据屏幕宽高比动态调整缩放策略
            float screenAspect = (float)Screen.width / (float)Screen.height;
            // Example: a 2400×1080 screen (aspect 2.22) is wider than 1920×1080 (1.78), so scaling
            // follows height. A 768×1024 screen (0.75) follows width. Either way the whole
            // reference layout fits on screen.
            float refAspect = referenceResolution.x / referenceResolution.y;
            
            if (screenAspect >= refAspect)
            {
                // 屏幕比参考分辨率更宽，以高度为基准
                canvasScaler.matchWidthOrHeight = 1f;
            }
            else
            {
                // 屏幕比参考分辨率更高，以宽度为基准
                canvasScaler.matchWidthOrHeight = 0f;
            }
            
            // 设置屏幕匹配模式为"按宽高匹配"
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
        }
        else
        {
            // Without a CanvasScaler the canvas keeps whatever scaling it already has.
            Debug.LogWarning("没有找到CanvasScaler组件，UI可能无法正确适配不同分辨率");
        }
    }
    
    void SetupMobileControls()
    {
        // 设置移动按钮事件
        if (leftButton != null)
        {
            leftButton.onClick.RemoveAllListeners();
            // −1 moves one lane left and +1 one lane right. The player controller is looked up at
            // click time, so it need not exist when the buttons are wired.
            leftButton.onClick.AddListener(() => 
            {
                if (WJ_PlayerController.Instance != null)
                {
                    WJ_PlayerController.Instance.MoveLane(-1);
                }
            });
        }
        
        if (rightButton != null)
        {
            rightButton.onClick.RemoveAllListeners();
            rightButton.onClick.AddListener(() => 
            {
                if (WJ_PlayerController.Instance != null)
                {
                    WJ_PlayerController.Instance.MoveLane(1);
                }
            });
        }
    }
    
    void OnDestroy()
    {
        // Only the registered instance clears Instance, so destroying a duplicate does not unset
        // the live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
