/*
 * Switches between the start, game and game-over panels, shows the score with a short
 * grow-and-shrink pulse, and forwards start and restart clicks and the Escape key to the game
 * manager. Each Show method hides all three panels first, so at most one is active. Start records
 * the score text's scale, which every pulse returns to, and configures the parent canvas scaler
 * once.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using DG.Tweening;

/// <summary>
/// UI管理器 - 负责处理游戏界面显示和更新
/// </summary>
public class BlUIManager : MonoBehaviour
{
    [Header("游戏面板")]
    public GameObject startPanel;   // 开始面板
    public GameObject gamePanel;    // 游戏面板
    public GameObject gameOverPanel; // 游戏结束面板
    
    [Header("按钮引用")]
    public Button startGameButton;      // 开始游戏按钮
    public Button restartGameButton;    // 重新开始游戏按钮
    
    [Header("游戏UI元素")]
    public TextMeshProUGUI scoreText;   // 分数文本
    public Text finalScoreText;         // 最终分数文本
    
    [Header("分数动画设置")]
    public float scoreScaleDuration = 0.3f; // 分数放大动画持续时间
    public float scoreMaxScale = 1.3f;      // 分数最大放大倍数
    
    // 私有变量
    private Vector3 scoreOriginalScale;
    /// <summary>
    /// Handle of the running pulse, kept so that a new score can stop the old pulse before starting
    /// another.
    /// </summary>
    private Coroutine scoreAnimationCoroutine;
    private Canvas mainCanvas;
    private CanvasScaler canvasScaler;
    /// <summary>
    /// Set even when no canvas or scaler is found, so configuration is attempted only once.
    /// </summary>
    private bool canvasInitialized = false;
    
    private void Start()
    {
        // 初始化按钮监听器
        SetupButtonListeners();
        
        // 记录分数初始大小
        if (scoreText != null)
        {
            scoreOriginalScale = scoreText.transform.localScale;
        }
        
        // 配置Canvas设置以确保UI显示正确
        EnsureCanvasSettings();
    }
    
    // 确保Canvas设置正确，避免UI显示问题
    private void EnsureCanvasSettings()
    {
        if (canvasInitialized)
            return;
            
        // 获取父Canvas
        mainCanvas = GetComponentInParent<Canvas>();
        if (mainCanvas != null)
        {
            // 获取CanvasScaler组件
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
            if (canvasScaler != null)
            {
                // Scales against a 1920 by 1080 reference, and a match value of 0 makes scale
                // follow screen width only; for example, a screen 960 pixels wide halves the UI
                // size.
                canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
                canvasScaler.referenceResolution = new Vector2(1920, 1080);
                canvasScaler.matchWidthOrHeight = 0;
                canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
                
                // 确保Canvas排序顺序高于背景层
                if (mainCanvas.renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    // The sort order is changed only for overlay canvases.
                    mainCanvas.sortingOrder = 100; // 设置较高的排序顺序，确保UI在背景层上方
                }
            }
        }
        
        canvasInitialized = true;
    }
    
    private void OnDestroy()
    {
        // 清理协程
        if (scoreAnimationCoroutine != null)
        {
            StopCoroutine(scoreAnimationCoroutine);
        }
        StopAllCoroutines();
        
        // 清理按钮监听器
        CleanupButtonListeners();
    }
    
    private void CleanupButtonListeners()
    {
        if (startGameButton != null)
        {
            startGameButton.onClick.RemoveAllListeners();
        }
        
        if (restartGameButton != null)
        {
            restartGameButton.onClick.RemoveAllListeners();
        }
    }
    
    // 设置按钮监听器
    private void SetupButtonListeners()
    {
        if (startGameButton != null)
        {
            // Clearing first keeps a repeated setup from adding a second StartGame or RestartGame
            // call to each click.
            startGameButton.onClick.RemoveAllListeners(); // 清除之前的监听器
            startGameButton.onClick.AddListener(() => {
                if (BlGameManager.Instance != null) {
                    BlGameManager.Instance.StartGame();
                }
            });
        }
        
        if (restartGameButton != null)
        {
            restartGameButton.onClick.RemoveAllListeners(); // 清除之前的监听器
            restartGameButton.onClick.AddListener(() => {
                if (BlGameManager.Instance != null) {
                    BlGameManager.Instance.RestartGame();
                }
            });
        }
    }
    
    // 隐藏所有面板
    private void HideAllPanels()
    {
        if (startPanel != null) startPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
    }
    
    // 显示开始面板
    public void ShowStartPanel()
    {
        HideAllPanels();
        if (startPanel != null) startPanel.SetActive(true);
    }
    
    // 显示游戏面板
    public void ShowGamePanel()
    {
        HideAllPanels();
        if (gamePanel != null) gamePanel.SetActive(true);
        
        // 确保分数为0
        UpdateScoreDisplay(0);
    }
    
    // 显示游戏结束面板
    public void ShowGameOverPanel()
    {
        HideAllPanels();
        if (gameOverPanel != null) gameOverPanel.SetActive(true);
        
        // 显示最终分数
        if (finalScoreText != null && BlScoreManager.Instance != null)
        {
            // Reads the score manager directly, so a score of 42 shows "Score: 42"; without a
            // score manager, the previous text stays.
            finalScoreText.text = "Score: " + BlScoreManager.Instance.CurrentScore;
        }
    }
    
    // 更新分数显示
    public void UpdateScoreDisplay(int score)
    {
        if (scoreText != null)
        {
            // Every update restarts the pulse, even when the value has not changed.
            scoreText.text = score.ToString();
            
            // 播放放大动画
            PlayScoreAnimation();
        }
    }
    
    // 播放分数放大动画
    private void PlayScoreAnimation()
    {
        if (scoreAnimationCoroutine != null)
        {
            // Stopping the old pulse leaves the text at its current size, and the new pulse starts
            // again from the recorded scale.
            StopCoroutine(scoreAnimationCoroutine);
        }
        
        scoreAnimationCoroutine = StartCoroutine(AnimateScoreText());
    }
    
    // 分数放大动画协程
    private IEnumerator AnimateScoreText()
    {
        if (scoreText == null)
            yield break;
            
        // 放大
        float timer = 0;
        // Each half lasts scoreScaleDuration / 2, which is 0.15 s by default, growing to 1.3 times
        // the size and then shrinking back. Lerp clamps its factor, so a frame that overshoots the
        // half ends exactly at the target. With a duration of 0, both loops are skipped and the
        // scale simply snaps back.
        while (timer < scoreScaleDuration / 2)
        {
            timer += Time.deltaTime;
            float scale = timer / (scoreScaleDuration / 2);
            scoreText.transform.localScale = Vector3.Lerp(scoreOriginalScale, scoreOriginalScale * scoreMaxScale, scale);
            yield return null;
        }
        
        // 缩小
        timer = 0;
        while (timer < scoreScaleDuration / 2)
        {
            timer += Time.deltaTime;
            float scale = timer / (scoreScaleDuration / 2);
            scoreText.transform.localScale = Vector3.Lerp(scoreOriginalScale * scoreMaxScale, scoreOriginalScale, scale);
            yield return null;
        }
        
        // 确保回到原始大小
        scoreText.transform.localScale = scoreOriginalScale;
    }
    
    // 添加Android返回键处理
    private void Update()
    {
        // 检查Android返回键（KeyCode.Escape）
        HandleAndroidBackButton();
    }
    
    private void HandleAndroidBackButton()
    {
        // Panels are checked in the order start, game, game over, and only the first active one is
        // handled; with none active, Escape does nothing.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 根据当前面板状态执行返回操作
            if (startPanel != null && startPanel.activeInHierarchy)
            {
                // 在开始面板时，不做任何操作
                HandleBackButtonInStartPanel();
            }
            else if (gamePanel != null && gamePanel.activeInHierarchy)
            {
                // 在游戏面板时，停止游戏并返回开始界面
                HandleBackButtonInGame();
            }
            else if (gameOverPanel != null && gameOverPanel.activeInHierarchy)
            {
                // 在游戏结束面板时，返回开始界面
                HandleBackButtonInGameOver();
            }
        }
    }
    
    private void HandleBackButtonInStartPanel()
    {
        // 在开始面板时不做任何操作，避免直接退出应用
    }
    
    private void HandleBackButtonInGame()
    {
        // 在游戏中时，停止游戏并返回开始界面
        if (BlGameManager.Instance != null)
        {
            // Stops the game before showing the start panel; without a game manager, nothing
            // changes.
            BlGameManager.Instance.StopGame();
            ShowStartPanel();
        }
    }
    
    private void HandleBackButtonInGameOver()
    {
        // 在游戏结束界面时，返回开始界面
        if (BlGameManager.Instance != null)
        {
            // Only the panel changes here; the game manager is not called, although it must exist
            // for the panel to switch.
            ShowStartPanel();
        }
    }
}
