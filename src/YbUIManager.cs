/*
 * Switches between the start, game and game-over panels and routes four buttons to YbGameManager.
 * Start and restart set the Playing state, and the two step buttons call JumpOneStep and
 * JumpTwoStep. Any click sets a shared 0.15 s cooldown that blocks every button handler until
 * Update counts it down. Each frame, the step buttons are made interactable only while
 * YbGameManager is Playing and the cooldown has expired. Awake configures the sibling
 * CanvasScaler; Start wires the listeners and shows the start panel.
 */
using UnityEngine;
using UnityEngine.UI;

public class YbUIManager : MonoBehaviour
{
	[SerializeField] private GameObject gamePanel;
	[SerializeField] private GameObject startPanel;
	[SerializeField] private GameObject gameOverPanel;
	[SerializeField] private Text scoreText;
	[SerializeField] private Text finalScoreText;

	[Header("触摸控制按钮")]
	[SerializeField] private Button oneStepButton;
	[SerializeField] private Button twoStepButton;
	[SerializeField] private Button startButton;
	[SerializeField] private Button restartButton;

	// 触摸反馈
	private float buttonCooldown = 0f;
	/// <summary>
	/// Seconds during which every button handler ignores clicks after any accepted click.
	/// </summary>
	private const float BUTTON_COOLDOWN_TIME = 0.15f;
	/// <summary>
	/// Mirrors the interactable value last written to the step buttons. Starting true means the
	/// first Update outside Playing switches them off.
	/// </summary>
	private bool lastButtonState = true;

	// 屏幕适配
	private Canvas canvas;
	private CanvasScaler canvasScaler;

	private void Awake()
	{
		// 获取Canvas引用
		canvas = GetComponent<Canvas>();
		canvasScaler = GetComponent<CanvasScaler>();
		
		// 设置Canvas适配移动端
		SetupCanvasForMobile();
	}

	/// <summary>
	/// 设置Canvas以适配移动端屏幕
	/// </summary>
	private void SetupCanvasForMobile()
	{
		if (canvasScaler != null)
		{
			// 使用Scale With Screen Size模式
			canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
			// Layout is authored for 1920x1080. A match of 0.5 weighs width and height scaling
			// equally.
			canvasScaler.referenceResolution = new Vector2(1920, 1080);
			canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
			canvasScaler.matchWidthOrHeight = 0.5f; // 平衡匹配宽高
			canvasScaler.referencePixelsPerUnit = 100;
		}
	}

	private void Start()
	{
		HideAllPanels();
		ShowStartPanel();
		SetupButtonEvents();
	}

	/// <summary>
	/// 设置按钮事件监听器，确保只添加一次
	/// </summary>
	private void SetupButtonEvents()
	{
		// 移除所有现有监听器，防止重复添加
		if (startButton != null)
		{
			// RemoveAllListeners clears only listeners added from code, not persistent ones set in
			// the inspector, so a persistent click handler would still fire as well.
			startButton.onClick.RemoveAllListeners();
			startButton.onClick.AddListener(OnStartButtonClick);
		}

		if (restartButton != null)
		{
			restartButton.onClick.RemoveAllListeners();
			restartButton.onClick.AddListener(OnRestartButtonClick);
		}
		
		if (oneStepButton != null)
		{
			oneStepButton.onClick.RemoveAllListeners();
			oneStepButton.onClick.AddListener(OnOneStepButtonClick);
		}
		
		if (twoStepButton != null)
		{
			twoStepButton.onClick.RemoveAllListeners();
			twoStepButton.onClick.AddListener(OnTwoStepButtonClick);
		}
	}

	private void Update()
	{
		// 更新按钮冷却时间
		if (buttonCooldown > 0)
		{
			// The value may end slightly below zero; every check uses > 0 or <= 0, so that is
			// harmless.
			buttonCooldown -= Time.deltaTime;
		}

		// 更新按钮交互状态
		UpdateButtonInteractivity();
	}

	/// <summary>
	/// 更新按钮交互状态
	/// </summary>
	private void UpdateButtonInteractivity()
	{
		// Playing is the only state in which the step buttons can be interactable.
		if (YbGameManager.Instance != null && YbGameManager.Instance.CurrentState == YbGameManager.GameState.Playing)
		{
			bool shouldBeInteractable = buttonCooldown <= 0;
			
			// 只在状态改变时更新
			if (lastButtonState != shouldBeInteractable)
			{
				// Writing only on a change avoids setting interactable every frame.
				lastButtonState = shouldBeInteractable;
				
				if (oneStepButton != null)
					oneStepButton.interactable = shouldBeInteractable;
				
				if (twoStepButton != null)
					twoStepButton.interactable = shouldBeInteractable;
			}
		}
		else
		{
			// 游戏未进行时禁用按钮
			if (lastButtonState)
			{
				// Runs once per transition out of Playing, because lastButtonState is false
				// afterwards.
				lastButtonState = false;
				if (oneStepButton != null)
					oneStepButton.interactable = false;
				
				if (twoStepButton != null)
					twoStepButton.interactable = false;
			}
		}
	}

	private void OnDestroy()
	{
		// 移除所有按钮事件监听器
		if (startButton != null)
			startButton.onClick.RemoveAllListeners();
		
		if (restartButton != null)
			restartButton.onClick.RemoveAllListeners();
		
		if (oneStepButton != null)
			oneStepButton.onClick.RemoveAllListeners();
		
		if (twoStepButton != null)
			twoStepButton.onClick.RemoveAllListeners();

		// 清空引用
		gamePanel = null;
		startPanel = null;
		gameOverPanel = null;
		scoreText = null;
		finalScoreText = null;
		oneStepButton = null;
		twoStepButton = null;
		startButton = null;
		restartButton = null;
	}

	/// <summary>
	/// 隐藏所有UI面板
	/// </summary>
    private void HideAllPanels()
    {
        if (gamePanel != null)
            gamePanel.SetActive(false);
        
        if (startPanel != null)
            startPanel.SetActive(false);
        
        if (gameOverPanel != null)
            gameOverPanel.SetActive(false);
    }

	/// <summary>
	/// 显示开始面板
	/// </summary>
    public void ShowStartPanel()
    {
        HideAllPanels();
        if (startPanel != null)
            startPanel.SetActive(true);
        // Hides the step buttons' GameObjects. The interactable flag is separate and is managed by
        // Update.
        SetGameControlButtonsActive(false);
    }
	
	/// <summary>
	/// 显示游戏面板
	/// </summary>
    public void ShowGamePanel()
    {
        HideAllPanels();
        if (gamePanel != null)
            gamePanel.SetActive(true);
        SetGameControlButtonsActive(true);
        // Marks the step buttons as enabled without writing interactable. If a click's cooldown is
        // still running, the next Update writes false, and then true once the cooldown expires.
        lastButtonState = true;
    }

	/// <summary>
	/// 显示游戏结束面板
	/// </summary>
    public void ShowGameOverPanel(int score)
    {
        HideAllPanels();
        // Shows the score passed in, not scoreText's current value.
        if (finalScoreText != null)
            finalScoreText.text = "最终得分: " + score.ToString();
        
        if (gameOverPanel != null)
            gameOverPanel.SetActive(true);
        
        SetGameControlButtonsActive(false);
    }
	
	/// <summary>
	/// 设置游戏控制按钮的显示状态
	/// </summary>
	private void SetGameControlButtonsActive(bool active)
	{
		if (oneStepButton != null)
			oneStepButton.gameObject.SetActive(active);
		
		if (twoStepButton != null)
			twoStepButton.gameObject.SetActive(active);
	}

	/// <summary>
	/// 更新分数文本
	/// </summary>
	public void UpdateScoreText(int score)
	{
		if (scoreText != null)
		{
			scoreText.text = "分数: " + score.ToString();
		}
	}

	/// <summary>
	/// 开始按钮点击事件
	/// </summary>
	public void OnStartButtonClick()
	{
		// The cooldown is shared, so a start click also blocks a step click for 0.15 s.
		if (buttonCooldown > 0) return;
		
		buttonCooldown = BUTTON_COOLDOWN_TIME;
		PlayButtonClickFeedback();
		
		if (YbGameManager.Instance != null)
			YbGameManager.Instance.SetGameState(YbGameManager.GameState.Playing);
	}

	/// <summary>
	/// 重新开始按钮点击事件
	/// </summary>
	public void OnRestartButtonClick()
	{
		if (buttonCooldown > 0) return;
		
		buttonCooldown = BUTTON_COOLDOWN_TIME;
		PlayButtonClickFeedback();
		
		if (YbGameManager.Instance != null)
			YbGameManager.Instance.SetGameState(YbGameManager.GameState.Playing);
	}

	/// <summary>
	/// 向右一级跳按钮点击事件
	/// </summary>
	public void OnOneStepButtonClick()
	{
		// Repeated taps inside the cooldown window are dropped, so at most one jump fires per 0.15
		// s.
		if (buttonCooldown > 0) return;
		
		buttonCooldown = BUTTON_COOLDOWN_TIME;
		PlayButtonClickFeedback();
		
		if (YbGameManager.Instance != null)
			YbGameManager.Instance.JumpOneStep();
	}

	/// <summary>
	/// 向右二级跳按钮点击事件
	/// </summary>
	public void OnTwoStepButtonClick()
	{
		if (buttonCooldown > 0) return;
		
		buttonCooldown = BUTTON_COOLDOWN_TIME;
		PlayButtonClickFeedback();
		
		if (YbGameManager.Instance != null)
			YbGameManager.Instance.JumpTwoStep();
	}

	/// <summary>
	/// 播放按钮点击反馈
	/// </summary>
	private void PlayButtonClickFeedback()
	{
	}
}
