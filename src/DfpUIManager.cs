/*
 * Switches between the eye-selection, start and game panels so that at most one is active, and
 * forwards button clicks to the game manager, which calls back here to change panels and show the
 * score. Each click handler re-reads DfpGameManager.Instance when its cached reference is missing.
 * The countdown and popup helpers show timed elements. The popup sequence waits, shows two objects
 * with a sound, hides them again and then asks the disc spawner for its next round.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;
using System.Collections;

public class DfpUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject selectionPanel;
    public GameObject startPanel;
    public GameObject gamePanel;

    [Header("选择面板按钮")]
    public Button leftEyeButton;
    public Button rightEyeButton;

    [Header("开始面板按钮")]
    public Button startGameButton;

    [Header("游戏面板元素")]
    public TextMeshProUGUI scoreText;
    public TextMeshProUGUI countdownText;
    public Image countdownBackground;

    [Header("弹出对象")]
    public GameObject popupObject1;
    public GameObject popupObject2;

    // 缓存WaitForSeconds对象以减少内存分配
    private static readonly WaitForSeconds waitHalfSecond = new WaitForSeconds(0.5f);
    private static readonly WaitForSeconds waitOneAndHalfSeconds = new WaitForSeconds(1.5f);

    private DfpGameManager gameManager;

    private void Start()
    {
        // The manager's Start also shows the selection panel, so either order of the two Start
        // calls ends on selection.
        gameManager = DfpGameManager.Instance;

        // 设置按钮事件
        SetupButtonEvents();

        // 确保弹出对象初始状态为隐藏
        InitializePopupObjects();

        // 初始化显示选择界面
        ShowSelectionPanel();
    }
    
    // 非静态辅助方法来刷新gameManager引用
    private void EnsureGameManagerReference()
    {
        if (gameManager == null)
        {
            gameManager = DfpGameManager.Instance;
        }
    }

    private void SetupButtonEvents()
    {
        if (leftEyeButton != null)
        {
            // Each call adds listeners without removing any, so this setup runs only once, from
            // Start.
            leftEyeButton.onClick.AddListener(() => {
                EnsureGameManagerReference();
                if (gameManager != null) {
                    gameManager.SelectLeftEye();
                }
            });
        }

        if (rightEyeButton != null)
        {
            rightEyeButton.onClick.AddListener(() => {
                EnsureGameManagerReference();
                if (gameManager != null) {
                    gameManager.SelectRightEye();
                }
            });
        }

        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(() => {
                EnsureGameManagerReference();
                if (gameManager != null) {
                    gameManager.StartGame();
                }
            });
        }
    }

    public void ShowSelectionPanel()
    {
        ShowPanel(selectionPanel);
    }

    public void ShowStartPanel()
    {
        ShowPanel(startPanel);
    }

    public void ShowGamePanel()
    {
        ShowPanel(gamePanel);
    }

    /// <summary>
    /// Each panel is active only when it is the target; passing null hides all three, and an
    /// unassigned panel field is skipped.
    /// </summary>
    private void ShowPanel(GameObject targetPanel)
    {
        // 只显示目标面板，隐藏其他面板
        SetPanelActive(selectionPanel, selectionPanel == targetPanel);
        SetPanelActive(startPanel, startPanel == targetPanel);
        SetPanelActive(gamePanel, gamePanel == targetPanel);
    }

    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = $"{score}";
        }
    }

    public void ShowCountdown(int seconds)
    {
        // Both the text and its background must be assigned, or the call does nothing; the
        // background takes the mode colour, blue or red.
        if (countdownText != null && countdownBackground != null)
        {
            countdownText.gameObject.SetActive(true);
            countdownBackground.gameObject.SetActive(true);
            countdownText.text = seconds.ToString();

            // 设置对应模式颜色
        EnsureGameManagerReference();
            if (gameManager != null)
            {
                Color modeColor = gameManager.GetModeColor();
                countdownBackground.color = modeColor;
            }
        }
    }

    public void HideCountdown()
    {
        if (countdownText != null && countdownBackground != null)
        {
            countdownText.gameObject.SetActive(false);
            countdownBackground.gameObject.SetActive(false);
        }
    }
    
    // 设置按钮是否可点击
    public void SetButtonInteractable(Button button, bool interactable)
    {
        if (button != null)
        {
            button.interactable = interactable;
        }
    }
    
    // 设置所有按钮的可点击状态
    public void SetAllButtonsInteractable(bool interactable)
    {
        SetButtonInteractable(leftEyeButton, interactable);
        SetButtonInteractable(rightEyeButton, interactable);
        SetButtonInteractable(startGameButton, interactable);
    }

    public void ShowGameOver(int finalScore)
    {
        // 回到选择界面
        ShowSelectionPanel();
    }

    // 更新UI颜色主题以匹配当前模式
    public void UpdateColorTheme()
    {
        EnsureGameManagerReference();
        if (gameManager == null) return;

        Color modeColor = gameManager.GetModeColor();

        // 更新按钮颜色
        if (leftEyeButton != null)
        {
            // ColorBlock is a struct, so it is copied, changed and assigned back. The selected
            // eye's button gets the mode colour as its normal colour, and the other button gets
            // white.
            ColorBlock colors = leftEyeButton.colors;
            colors.normalColor = gameManager.isLeftEye ? modeColor : Color.white;
            leftEyeButton.colors = colors;
        }

        if (rightEyeButton != null)
        {
            ColorBlock colors = rightEyeButton.colors;
            colors.normalColor = !gameManager.isLeftEye ? modeColor : Color.white;
            rightEyeButton.colors = colors;
        }
    }

    // 面板切换动画
    public void FadeInPanel(GameObject panel)
    {
        if (panel != null)
        {
            CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                // A CanvasGroup is added on demand because the fade works through its alpha; alpha
                // is set to zero before activation so the panel does not show at full opacity
                // first.
                canvasGroup = panel.AddComponent<CanvasGroup>();
            }

            canvasGroup.alpha = 0;
            panel.SetActive(true);

            StartCoroutine(FadeInCoroutine(canvasGroup));
        }
    }

    private IEnumerator FadeInCoroutine(CanvasGroup canvasGroup)
    {
        float duration = 0.5f;
        float elapsedTime = 0;
        
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            // Scaled deltaTime drives the fade, so it stalls while timeScale is 0; at 60 fps it
            // takes about 30 frames, and the assignment after the loop leaves alpha at exactly 1.
            canvasGroup.alpha = Mathf.Lerp(0, 1, elapsedTime / duration);
            yield return null;
        }
        
        canvasGroup.alpha = 1;
    }

    // 显示弹出对象
    public void ShowPopupObjects()
    {
        StartCoroutine(PopupObjectsCoroutine());
    }

    /// <summary>
    /// Runs for about 2 s in all: a 0.5 s delay, 1.5 s visible, then a request for the next disc
    /// round.
    /// </summary>
    private IEnumerator PopupObjectsCoroutine()
    {
        // 等待0.5秒
        yield return waitHalfSecond;
        
        // 同时出现两个弹出对象
        if (popupObject1 != null)
        {
            popupObject1.SetActive(true);
        }
        
        if (popupObject2 != null)
        {
            popupObject2.SetActive(true);
        }
        
        // 播放弹出声音
        if (DfpGameManager.Instance != null)
        {
            DfpGameManager.Instance.PlayPopupSound();
        }
        
        // 保持显示1.5秒
        yield return waitOneAndHalfSeconds;
        
        // 同时隐藏两个弹出对象
        if (popupObject1 != null)
        {
            popupObject1.SetActive(false);
        }
        
        if (popupObject2 != null)
        {
            popupObject2.SetActive(false);
        }
        
        // 触发下一波飞盘生成
        TriggerNextDiscGeneration();
    }
    
    // 触发下一波飞盘生成
    public void TriggerNextDiscGeneration()
    {
        if (DfpGameManager.Instance != null)
        {
            // The spawner is reached through the manager's lazy lookup; with no manager, nothing
            // happens and no warning is logged.
            DfpDiscSpawner spawner = DfpGameManager.Instance.GetDiscSpawner();
            if (spawner != null)
            {
                spawner.TriggerNextRound();
            }
            else
            {
                Debug.LogWarning("未找到飞盘生成器，无法触发下一轮生成");
            }
        }
    }

    private void InitializePopupObjects()
    {
        if (popupObject1 != null)
        {
            // Both popups start hidden, so they appear only when PopupObjectsCoroutine reveals
            // them.
            popupObject1.SetActive(false);
        }
        
        if (popupObject2 != null)
        {
            popupObject2.SetActive(false);
        }
    }
}
