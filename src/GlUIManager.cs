/*
 * Switches the start, in-play and game-over panels and the touch buttons to match a state from
 * GlGameManager, shows the distance as whole metres, and flashes achievement messages with a
 * pulsing scale. Awake first fills any unset panel, text and button fields by looking them up by
 * name, then configures the parent Canvas scaler. Start wires the two buttons and shows the panel
 * for the manager's current state. After that, UpdateUI, UpdateDistanceText and ShowAchievement
 * are called from outside, and one coroutine handle keeps at most one pulse running at a time.
 */
using UnityEngine;
using UnityEngine.UI;

public class GlUIManager : MonoBehaviour
{
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject gameOverPanel;
    
    [SerializeField] private Button startButton;
    [SerializeField] private Button restartButton;
    
    [SerializeField] private Text distanceText;
    [SerializeField] private Text achievementText;
    /// <summary>
    /// Seconds the achievement stays visible; PulseAchievementText hides the text once this much
    /// Time.time has passed since the pulse began.
    /// </summary>
    [SerializeField] private float achievementShowDuration = 3f;
    /// <summary>
    /// Peak scale factor of the pulse; the sine swings the scale between 2 minus this and this, so
    /// 1.2 gives a range of 0.8 to 1.2.
    /// </summary>
    [SerializeField] private float achievementPulseScale = 1.2f;
    /// <summary>
    /// Angular speed fed to the sine, in radians per second; at 5 one full swing takes about 2π/5 ≈
    /// 1.26 s.
    /// </summary>
    [SerializeField] private float achievementPulseSpeed = 5f;
    
    [Header("触摸控制按钮")]
    [SerializeField] private Button leftButton;
    [SerializeField] private Button rightButton;
    
    /// <summary>
    /// Handle of the running pulse, or null; ShowAchievement and OnDisable stop the pulse through
    /// it, and the coroutine clears it when it finishes.
    /// </summary>
    private Coroutine pulseCoroutine;
    /// <summary>
    /// Scale the achievement text is put back to when a pulse is cut short by a new message.
    /// </summary>
    private Vector3 achievementBaseScale = Vector3.one;
    
    // 屏幕自适应设置
    private CanvasScaler canvasScaler;
    private RectTransform canvasRectTransform;
    
    private void Awake()
    {
        // 检查并获取缺失的UI引用
        CheckAndFindMissingUIReferences();
        
        // 初始化UI自适应系统
        InitializeUIAdaptation();
    }
    
    private void Start()
    {
        // 设置按钮事件
        SetupButtonListeners();
        
        // 初始化UI文本
        if (distanceText != null)
        {
            // Shows zero until UpdateDistanceText is first called.
            distanceText.text = "行驶距离: 0米";
        }
        
        if (achievementText != null)
        {
            achievementText.gameObject.SetActive(false);
        }
        
        // 确保初始状态为开始界面
        if (GlGameManager.Instance != null)
        {
            // Awake has already run by now, so the panels found by name are in place before they
            // are toggled.
            UpdateUI(GlGameManager.Instance.CurrentState);
        }
    }
    
    /// <summary>
    /// 初始化UI自适应系统
    /// </summary>
    private void InitializeUIAdaptation()
    {
        // 获取Canvas组件
        Canvas canvas = GetComponentInParent<Canvas>();
        if (canvas != null)
        {
            canvasScaler = canvas.GetComponent<CanvasScaler>();
            canvasRectTransform = canvas.GetComponent<RectTransform>();
            
            // 设置CanvasScaler为Scale With Screen Size模式
            if (canvasScaler != null)
            {
                // Lays the UI out against a 1920×1080 reference; AdaptToScreenRatio, called just
                // below, replaces this 0.5 match weight with 0 or 1.
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvasScaler.referenceResolution = new Vector2(1920, 1080);
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                canvasScaler.matchWidthOrHeight = 0.5f; // 平衡宽度和高度的影响
            }
        }
        
        // 设置屏幕分辨率适配
        AdaptToScreenRatio();
    }
    
    /// <summary>
    /// 适配不同屏幕比例
    /// </summary>
    private void AdaptToScreenRatio()
    {
        // The float cast avoids integer division: a 2400×1080 screen gives 2.22, above 16/9 ≈
        // 1.78, so it matches height (1.0); a 1080×2400 portrait screen gives 0.45 and matches
        // width (0.0). An exactly 16:9 screen takes the else branch.
        float screenRatio = (float)Screen.width / Screen.height;
        float targetRatio = 16f / 9f; // 目标比例
        
        // 根据屏幕比例调整CanvasScaler
        if (screenRatio > targetRatio) // 更宽的屏幕
        {
            if (canvasScaler != null)
            {
                canvasScaler.matchWidthOrHeight = 1.0f; // 匹配高度
            }
        }
        else // 更高的屏幕
        {
            if (canvasScaler != null)
            {
                canvasScaler.matchWidthOrHeight = 0.0f; // 匹配宽度
            }
        }
    }
    
    private void SetupButtonListeners()
    {
        if (startButton != null)
        {
            // Clearing first means the repeated calls from OnEnable and Start leave each button
            // with one runtime listener; RemoveAllListeners leaves listeners set in the Inspector
            // in place.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClick);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(OnRestartButtonClick);
        }
    }
    
    private void CheckAndFindMissingUIReferences()
    {
        // 自动查找可能缺失的UI面板
        if (startPanel == null)
        {
            // GameObject.Find returns only active objects, so a panel that starts inactive has to
            // be assigned in the Inspector instead.
            startPanel = GameObject.Find("GlStartPanel");
            if (startPanel == null)
            {
                Debug.LogError("无法找到开始面板，请确保场景中有名为GlStartPanel的对象");
            }
        }
        
        if (gamePanel == null)
        {
            gamePanel = GameObject.Find("GlGamePanel");
            if (gamePanel == null)
            {
                Debug.LogError("无法找到游戏面板，请确保场景中有名为GlGamePanel的对象");
            }
        }
        
        if (gameOverPanel == null)
        {
            gameOverPanel = GameObject.Find("GlGameOverPanel");
            if (gameOverPanel == null)
            {
                Debug.LogError("无法找到游戏结束面板，请确保场景中有名为GlGameOverPanel的对象");
            }
        }
        
        // 自动查找可能缺失的UI元素
        if (distanceText == null && gamePanel != null)
        {
            // Transform.Find looks only at direct children of the game panel by name, inactive
            // ones included, so the text must sit directly under it.
            Transform distanceTextTransform = gamePanel.transform.Find("GlDistanceText");
            if (distanceTextTransform != null)
            {
                distanceText = distanceTextTransform.GetComponent<Text>();
            }
        }
        
        if (achievementText == null && gamePanel != null)
        {
            Transform achievementTextTransform = gamePanel.transform.Find("GlAchievementText");
            if (achievementTextTransform != null)
            {
                achievementText = achievementTextTransform.GetComponent<Text>();
            }
        }
        
        // 自动查找触摸控制按钮，不依赖父对象
        if (leftButton == null)
        {
            // Searched from the whole scene rather than under a panel, so the buttons may live
            // anywhere, but they must be active at Awake to be found.
            GameObject leftButtonObj = GameObject.Find("GlLeftButton");
            if (leftButtonObj != null)
            {
                leftButton = leftButtonObj.GetComponent<Button>();
            }
        }
        
        if (rightButton == null)
        {
            GameObject rightButtonObj = GameObject.Find("GlRightButton");
            if (rightButtonObj != null)
            {
                rightButton = rightButtonObj.GetComponent<Button>();
            }
        }
    }
    
    /// <summary>
    /// 更新UI显示状态
    /// </summary>
    /// <param name="gameState">游戏状态</param>
    public void UpdateUI(GlGameManager.GameState gameState)
    {
        // Each panel is shown only for its own state; any state other than the three named ones
        // hides all three panels.
        if (startPanel != null)
        {
            startPanel.SetActive(gameState == GlGameManager.GameState.StartMenu);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(gameState == GlGameManager.GameState.Playing);
            
            // 确保游戏UI具有最高的Canvas渲染优先级
            if (gameState == GlGameManager.GameState.Playing)
            {
                // Moving the panel to the end of its sibling list makes the Canvas draw it after,
                // and so above, its siblings.
                gamePanel.transform.SetAsLastSibling();
                
                // 确保距离文本在最前面
                if (distanceText != null)
                {
                    distanceText.gameObject.SetActive(true);
                    // Forced active and white each time play begins, whatever state the text was
                    // left in.
                    distanceText.color = Color.white;
                }
            }
        }
        
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(gameState == GlGameManager.GameState.GameOver);
            
            // 如果游戏结束，则将结束面板也设置为最前面
            if (gameState == GlGameManager.GameState.GameOver)
            {
                gameOverPanel.transform.SetAsLastSibling();
            }
        }
        
        // 更新触摸按钮显示
        UpdateTouchButtonsVisibility(gameState);
    }
    
    /// <summary>
    /// 更新触摸按钮的显示状态
    /// </summary>
    /// <param name="gameState">游戏状态</param>
    private void UpdateTouchButtonsVisibility(GlGameManager.GameState gameState)
    {
        // Touch buttons appear only while playing, in step with the game panel.
        bool shouldShowButtons = gameState == GlGameManager.GameState.Playing;
        
        if (leftButton != null)
        {
            leftButton.gameObject.SetActive(shouldShowButtons);
        }
        
        if (rightButton != null)
        {
            rightButton.gameObject.SetActive(shouldShowButtons);
        }
    }
    
    /// <summary>
    /// 更新距离显示
    /// </summary>
    /// <param name="distance">当前距离</param>
    public void UpdateDistanceText(float distance)
    {
        if (distanceText != null)
        {
            // The fraction is dropped, not rounded: 12.9 shows as 12.
            distanceText.text = "行驶距离: " + Mathf.FloorToInt(distance) + "米";
        }
    }
    
    /// <summary>
    /// 显示成就信息
    /// </summary>
    /// <param name="message">成就信息</param>
    public void ShowAchievement(string message)
    {
        if (achievementText != null)
        {
            // 停止现有的脉冲协程
            if (pulseCoroutine != null)
            {
                // A pulse cut short leaves the text at some in-between scale, so it is put back to
                // the base before the new pulse reads its starting scale.
                StopCoroutine(pulseCoroutine);
                achievementText.transform.localScale = achievementBaseScale;
            }
            
            achievementText.text = message;
            achievementText.gameObject.SetActive(true);
            
            // 设置醒目的颜色
            achievementText.color = Color.yellow;
            
            // 将成就文本设置为最前面
            achievementText.transform.SetAsLastSibling();
            
            // 启动脉冲动画
            pulseCoroutine = StartCoroutine(PulseAchievementText());
        }
    }
    
    /// <summary>
    /// 成就文本脉冲动画
    /// </summary>
    private System.Collections.IEnumerator PulseAchievementText()
    {
        if (achievementText == null)
            yield break;
            
        float startTime = Time.time;
        // Taken as the scale at start; an earlier pulse stopped mid-way has already been reset
        // to this base.
        achievementBaseScale = achievementText.transform.localScale;
        Vector3 originalScale = achievementBaseScale;
        
        while (Time.time - startTime < achievementShowDuration)
        {
            // 使用正弦函数创建脉冲效果
            float scale = 1f + Mathf.Sin((Time.time - startTime) * achievementPulseSpeed) * (achievementPulseScale - 1f);
            achievementText.transform.localScale = originalScale * scale;
            
            yield return null;
        }
        
        // 恢复原始大小并隐藏
        achievementText.transform.localScale = originalScale;
        achievementText.gameObject.SetActive(false);
        
        // Cleared so a later ShowAchievement or OnDisable does not try to stop a finished
        // coroutine.
        pulseCoroutine = null;
    }
    
    private void OnStartButtonClick()
    {
        if (GlGameManager.Instance != null)
        {
            GlGameManager.Instance.StartGame();
        }
    }
    
    private void OnRestartButtonClick()
    {
        if (GlGameManager.Instance != null)
        {
            // Restart goes through the same StartGame call as the start button.
            GlGameManager.Instance.StartGame();
        }
    }
    
    private void OnEnable()
    {
        // Runs before Start on the first enable, and again after each re-enable once OnDisable has
        // removed the listeners.
        SetupButtonListeners();
    }
    
    private void OnDisable()
    {
        // 停止脉冲协程并移除按钮事件监听器
        if (pulseCoroutine != null)
        {
            StopCoroutine(pulseCoroutine);
            pulseCoroutine = null;
        }
        
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
        }
        
        // 重置成就文本状态
        if (achievementText != null)
        {
            achievementText.gameObject.SetActive(false);
            // Reset to one rather than to the stored base scale.
            achievementText.transform.localScale = Vector3.one;
        }
    }
}
