/*
 * Switches between the menu, game, game-over and pause panels and sends their buttons to
 * JsGameManager. Awake finds the parent CanvasScaler and logs warnings about its settings; Start
 * then attaches the button listeners and shows the main menu. The public methods update the
 * distance text, show a combo label and show an exit hint. The combo label pops in over 0.2
 * seconds and hides after comboDisplayDuration through a countdown in Update; a coroutine hides
 * the exit hint after exitHintDuration. The start, restart and game-over menu handlers fall back
 * to a scene search when JsGameManager.Instance is null, while the two pause handlers only log an
 * error.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class JsUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject mainMenuPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;
    public GameObject pausePanel;

    [Header("主菜单面板元素")]
    public Button startGameButton;

    [Header("游戏面板元素")]
    public Text distanceText;
    public Text comboText;

    [Header("游戏结束面板元素")]
    public Text finalDistanceText;
    public Button restartButton;
    public Button backToMenuButton;

    [Header("暂停面板元素")]
    public Button resumeButton;
    public Button pauseBackToMenuButton;

    [Header("移动端UI设置")]
    public GameObject exitHintPanel; // 退出提示面板
    public Text exitHintText;       // 退出提示文本
    public float exitHintDuration = 2f; // 退出提示显示时长

    /// <summary>
    /// Seconds the combo label stays up. ShowComboText copies it into comboDisplayTimer, which
    /// Update counts down.
    /// </summary>
    private float comboDisplayDuration = 1f;
    private float comboDisplayTimer;
    private bool isComboVisible;
    /// <summary>
    /// Kept so that a repeated ShowExitHint can cancel the pending hide and restart the full delay.
    /// </summary>
    private Coroutine exitHintCoroutine; // 保存协程引用

    // 移动端UI适配组件
    private Canvas mainCanvas;
    private CanvasScaler canvasScaler;

    void Awake()
    {
        // 获取Canvas组件并进行移动端UI适配
        mainCanvas = GetComponentInParent<Canvas>();
        // Searches this object and its ancestors. If none is found, ValidateUIForMobile logs
        // nothing.
        canvasScaler = GetComponentInParent<CanvasScaler>();

        // 确保UI在不同分辨率下正常显示
        ValidateUIForMobile();
    }

    void Start()
    {
        // 自动注册按钮点击事件
        RegisterButtonEvents();

        // 初始显示主菜单
        ShowMainMenuPanel();

        // 连击提示初始隐藏
        if (comboText != null)
        {
            comboText.gameObject.SetActive(false);
        }

        // 退出提示初始隐藏
        if (exitHintPanel != null)
        {
            exitHintPanel.SetActive(false);
        }
    }

    // 验证移动端UI适配
    private void ValidateUIForMobile()
    {
        if (canvasScaler != null)
        {
            if (canvasScaler.uiScaleMode != CanvasScaler.ScaleMode.ScaleWithScreenSize)
            {
                Debug.LogWarning("建议将Canvas Scaler设置为Scale With Screen Size模式以适配不同屏幕");
            }

            // Only logs a warning; nothing here changes the scaler.
            if (canvasScaler.referenceResolution != new Vector2(1920, 1080))
            {
                Debug.LogWarning($"当前参考分辨率与预期的1920x1080不符");
            }
        }
    }

    void RegisterButtonEvents()
    {
        // 主菜单按钮
        if (startGameButton != null)
        {
            // AddListener appends rather than replaces; here listeners are registered only in
            // Start.
            startGameButton.onClick.AddListener(OnStartGameClicked);
        }

        // 游戏结束按钮
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartClicked);
        }
        if (backToMenuButton != null)
        {
            backToMenuButton.onClick.AddListener(OnBackToMenuClicked);
        }

        // 暂停按钮
        if (resumeButton != null)
        {
            resumeButton.onClick.AddListener(OnResumeClicked);
        }
        if (pauseBackToMenuButton != null)
        {
            pauseBackToMenuButton.onClick.AddListener(OnPauseBackToMenuClicked);
        }
    }

    void Update()
    {
        // 处理连击提示动画
        if (isComboVisible)
        {
            // Counts down in scaled time, so the countdown stops whenever Time.timeScale is 0.
            comboDisplayTimer -= Time.deltaTime;
            if (comboDisplayTimer <= 0f)
            {
                if (comboText != null)
                {
                    comboText.gameObject.SetActive(false);
                }
                isComboVisible = false;
            }
        }
    }

    // ========== 面板切换方法 ==========
    public void ShowMainMenuPanel()
    {
        // Every panel's state is set explicitly, so the result doesn't depend on how the panels
        // were left in the scene.
        SetPanelActive(mainMenuPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, false);
        SetPanelActive(pausePanel, false);
    }

    public void ShowGamePanel()
    {
        SetPanelActive(mainMenuPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(gameOverPanel, false);
        SetPanelActive(pausePanel, false);

        // 重置距离显示
        UpdateDistanceText(0);
    }

    public void ShowGameOverPanel(float finalDistance)
    {
        SetPanelActive(mainMenuPanel, false);
        SetPanelActive(gamePanel, false);
        SetPanelActive(gameOverPanel, true);
        SetPanelActive(pausePanel, false);

        // 显示最终距离
        if (finalDistanceText != null)
        {
            // The 0 format rounds to a whole number; for example, 123.6 shows as 124m.
            finalDistanceText.text = $"{finalDistance:0}m";
        }
    }

    public void ShowPausePanel()
    {
        // Only the pause panel changes, so the game panel stays visible underneath it.
        SetPanelActive(pausePanel, true);
    }

    public void HidePausePanel()
    {
        SetPanelActive(pausePanel, false);
    }

    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    // ========== UI更新方法 ==========

    // 更新距离显示
    public void UpdateDistanceText(float distance)
    {
        if (distanceText != null)
        {
            distanceText.text = $"{distance:0}m";
        }
    }

    // 显示连击提示
    public void ShowComboText(int multiplier)
    {
        if (comboText != null)
        {
            comboText.gameObject.SetActive(true);
            // Example: a multiplier of 3 shows x3.
            comboText.text = $"x{multiplier}";
            comboText.color = new Color(1f, 0.5f, 0f); // 橙色

            // 启动简单的缩放动画
            StartCoroutine(SimpleScaleAnimation());

            // 启动隐藏计时
            comboDisplayTimer = comboDisplayDuration;
            // Each call resets the countdown to the full duration, so a new combo keeps the label
            // up longer.
            isComboVisible = true;
        }
    }

    // 显示退出提示
    public void ShowExitHint()
    {
        if (exitHintPanel != null && exitHintText != null)
        {
            // 如果协程正在运行，先停止它
            if (exitHintCoroutine != null)
            {
                // Stopping the earlier hide first keeps an old timer from hiding the new hint
                // early.
                StopCoroutine(exitHintCoroutine);
            }

            // 显示提示面板
            exitHintPanel.SetActive(true);
            exitHintText.text = "再按一次返回键退出游戏";

            // 启动协程自动隐藏提示
            exitHintCoroutine = StartCoroutine(HideExitHintAfterDelay());
        }
    }

    // 等待指定时间后隐藏退出提示
    private IEnumerator HideExitHintAfterDelay()
    {
        // WaitForSeconds uses scaled time, so the hint stays up while Time.timeScale is 0.
        yield return new WaitForSeconds(exitHintDuration);
        if (exitHintPanel != null)
        {
            exitHintPanel.SetActive(false);
        }
        // 清空协程引用
        exitHintCoroutine = null;
    }

    // 简单缩放动画协程
    private IEnumerator SimpleScaleAnimation()
    {
        if (comboText != null)
        {
            // Starts from zero scale, so each call replays the pop from nothing.
            comboText.transform.localScale = Vector3.zero;

            float duration = 0.2f;
            float elapsed = 0f;

            // 放大阶段
            while (elapsed < duration)
            {
                elapsed += Time.deltaTime;
                // elapsed is advanced before t is computed, so the first frame is already above
                // zero. t can pass 1 on the last frame, but Mathf.Lerp clamps it.
                float t = elapsed / duration;

                // 使用线性插值进行平滑过渡
                float scale = Mathf.Lerp(0f, 1f, t);
                comboText.transform.localScale = Vector3.one * scale;

                yield return null;
            }

            // 确保最终缩放到正常大小
            comboText.transform.localScale = Vector3.one;
        }
    }

    // ========== 按钮事件处理 ==========
    private void OnStartGameClicked()
    {
        // 调用游戏管理器的开始游戏方法（优化：增加null检查）
        if (JsGameManager.Instance != null)
        {
            // FindObjectOfType scans the scene and runs only when the static Instance is null.
            JsGameManager.Instance.StartGame();
        }
        else
        {
            // 降级方案：查找场景中的游戏管理器
            JsGameManager gm = FindObjectOfType<JsGameManager>();
            if (gm != null)
            {
                gm.StartGame();
            }
            else
            {
                Debug.LogError("无法找到游戏管理器");
            }
        }
    }

    private void OnRestartClicked()
    {
        // 调用游戏管理器的重新开始方法（优化：增加null检查）
        if (JsGameManager.Instance != null)
        {
            JsGameManager.Instance.RestartGame();
        }
        else
        {
            // 降级方案：查找场景中的游戏管理器
            JsGameManager gm = FindObjectOfType<JsGameManager>();
            if (gm != null)
            {
                gm.RestartGame();
            }
            else
            {
                Debug.LogError("无法找到游戏管理器");
            }
        }
    }

    private void OnBackToMenuClicked()
    {
        // 调用游戏管理器的重置方法并返回主菜单（优化：增加null检查）
        if (JsGameManager.Instance != null)
        {
            // The same ResetGame call serves the pause panel's menu button below.
            JsGameManager.Instance.ResetGame();
        }
        else
        {
            // 降级方案：查找场景中的游戏管理器
            JsGameManager gm = FindObjectOfType<JsGameManager>();
            if (gm != null)
            {
                gm.ResetGame();
            }
            else
            {
                Debug.LogError("无法找到游戏管理器");
            }
        }
    }

    private void OnResumeClicked()
    {
        // 调用游戏管理器的继续游戏方法并隐藏暂停面板（优化：增加null检查）
        if (JsGameManager.Instance != null)
        {
            JsGameManager.Instance.ResumeGame();
            // The panel is hidden only when the manager exists, so with no manager the pause panel
            // stays up.
            HidePausePanel();
        }
        else
        {
            Debug.LogError("无法找到游戏管理器");
        }
    }

    private void OnPauseBackToMenuClicked()
    {
        // 调用游戏管理器的重置方法并返回主菜单（优化：增加null检查）
        if (JsGameManager.Instance != null)
        {
            JsGameManager.Instance.ResetGame();
            // Same order as resuming: reset the game first, then hide the pause panel.
            HidePausePanel();
        }
        else
        {
            Debug.LogError("无法找到游戏管理器");
        }
    }
}
