/*
 * Switches between three panels (eye selection, start and gameplay) by hiding all of them and then
 * showing one, and routes the menu buttons to the MaGameManager singleton. Awake sets the initial
 * visibility and adjusts the Canvas Scaler to the screen shape. Start wires the button listeners
 * and shows the selection panel again. The score text and the fire button are only exposed here,
 * through UpdateScoreText and GetFireButton, for other code to drive.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// MaGame UI管理器，负责处理游戏的UI界面
/// </summary>
public class MaUIManager : MonoBehaviour
{    
    // 界面元素引用
    [SerializeField] private GameObject selectionPanel;     // 眼动选择面板
    [SerializeField] private GameObject startPanel;        // 开始游戏界面
    [SerializeField] private GameObject gamePanel;         // 游戏主界面
    [SerializeField] private Text scoreText;              // 分数显示
    
    // 按钮引用
    [SerializeField] private Button leftEyeButton;        // 左眼按钮
    [SerializeField] private Button rightEyeButton;       // 右眼按钮
    [SerializeField] private Button startGameButton;      // 开始游戏按钮
    [SerializeField] private Button fireButton;           // 发射炮弹按钮
    [SerializeField] private Button backToMenuButton;     // 返回主菜单按钮
    [SerializeField] private Button exitGameButton;       // 退出游戏按钮
    
    private void Awake()
    {
        // 初始化界面显示状态
        if (selectionPanel != null)
        {
            selectionPanel.SetActive(true); // 先显示选择界面
        }
        
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }

        // 根据屏幕比例适配UI
        AdaptUIForScreenSize();
    }
    
    private void Start()
    {
        // 绑定按钮事件
        if (leftEyeButton != null)
        {
            // Each lambda reads MaGameManager.Instance when the button is clicked, not when the
            // listener is added, so the singleton only needs to exist by the first click.
            leftEyeButton.onClick.AddListener(() => MaGameManager.Instance.SelectLeftEye());
        }
        
        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.AddListener(() => MaGameManager.Instance.SelectRightEye());
        }
        
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(() => MaGameManager.Instance.StartGame());
        }
        
        if (backToMenuButton != null)
        {
            backToMenuButton.onClick.AddListener(() => MaGameManager.Instance.ReturnToStartMenu());
        }
        
        if (exitGameButton != null)
        {
            exitGameButton.onClick.AddListener(() => MaGameManager.Instance.ExitGame());
        }
        
        // 开始时显示选择界面
        ShowSelectionPanel();
    }
    
    // 适配不同屏幕尺寸
    private void AdaptUIForScreenSize()
    {
        // 计算屏幕比例
        float screenRatio = (float)Screen.width / Screen.height;
        // Only screens more than 0.1 away from 16:9 (about 1.78) are adjusted. A 2340x1080 screen
        // gives 2.17 and matches height; 1024x768 gives 1.33 and matches width. Near 16:9, the
        // scaler keeps its editor value.
        float targetRatio = 16f / 9f;
        
        // 根据屏幕比例调整UI
        if (Mathf.Abs(screenRatio - targetRatio) > 0.1f)
        {
            // 获取Canvas组件
            Canvas canvas = GetComponent<Canvas>();
            if (canvas != null)
            {
                // 获取Canvas Scaler组件
                CanvasScaler scaler = canvas.GetComponent<CanvasScaler>();
                if (scaler != null)
                {
                    // 根据屏幕比例调整缩放模式
                    if (screenRatio > targetRatio)
                    {
                        scaler.matchWidthOrHeight = 1; // 以高度为基准
                    }
                    else
                    {
                        scaler.matchWidthOrHeight = 0; // 以宽度为基准
                    }
                }
            }
        }
    }
    
    // 显示选择界面
    public void ShowSelectionPanel()
    {
        // Each Show method hides all three panels first, so at most one panel is visible whichever
        // was shown before.
        HideAllPanels();
        if (selectionPanel != null)
        {
            selectionPanel.SetActive(true);
        }
    }
    
    // 显示开始游戏界面
    public void ShowStartPanel()
    {
        HideAllPanels();
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
    }
    
    // 显示游戏主界面
    public void ShowGamePanel()
    {
        HideAllPanels();
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
    }
    
    // 隐藏所有界面
    private void HideAllPanels()
    {
        if (selectionPanel != null)
        {
            selectionPanel.SetActive(false);
        }
        
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    // 更新分数显示
    public void UpdateScoreText(int score)
    {
        if (scoreText != null)
        {
            // The score is appended to a fixed label prefix with no formatting or clamping.
            scoreText.text = "分数: " + score;
        }
    }
    
    // 获取发射按钮引用
    public Button GetFireButton()
    {
        // fireButton gets no listener in this class; callers fetch it here to attach their own.
        return fireButton;
    }
} 
