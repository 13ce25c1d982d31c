/*
 * Drives a four-panel screen flow of main menu, vision test, difficulty selection and training.
 * Each Show method activates one panel and hides the other three. Button handlers look up the
 * vision test, training level, game manager and audio feedback components with FindObjectOfType on
 * every click, and skip the call when one is absent. The vision test calls back into the public
 * display, counter, feedback and completion methods. Training feedback runs as a chain of
 * coroutines on trainingFeedbackText: a pop-in, then a shake or bounce, then an invoked fade-out
 * that resets the text for the next answer.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class velvavexUIManager : MonoBehaviour
{
    [Header("面板引用")]
    public GameObject mainMenuPanel;
    public GameObject visionTestPanel;
    public GameObject trainingPanel;

    [Header("主菜单UI")]
    public Button startTestButton;
    public TextMeshProUGUI titleText;

    [Header("视力测试UI")]
    public RawImage eOptotypeImage;
    public Button upButton;
    public Button downButton;
    public Button leftButton;
    public Button rightButton;
    public TextMeshProUGUI visionLevelText;
    public TextMeshProUGUI questionCountText;
    public TextMeshProUGUI feedbackText;

    [Header("训练选择UI")]
    public GameObject difficultySelectionPanel;
    public Button easyButton;
    public Button mediumButton;
    public Button hardButton;
    public TextMeshProUGUI testResultText;

    [Header("训练UI")]
    public TextMeshProUGUI difficultyText;
    public TextMeshProUGUI statsText;
    public TextMeshProUGUI trainingFeedbackText;
    public Button returnToMenuButton;
    public Button newQuestionButton;

    [Header("颜色设置")]
    public Color correctColor = Color.green;
    public Color incorrectColor = Color.red;

    private void Start()
    {
        // Start runs once, so each listener is added once; calling BindButtons again would stack
        // duplicate listeners and fire every handler twice per click.
        BindButtons();
        ShowMainMenu();
    }

    private void OnDestroy()
    {
        // 停止所有协程，防止引用已销毁的对象
        StopAllCoroutines();
    }

    private void BindButtons()
    {
        if (startTestButton != null)
        {
            startTestButton.onClick.AddListener(OnStartTestClicked);
        }

        // Direction indices 0..3 must match the EDirection order in velvavexVisionTest (Up, Down,
        // Left, Right). Reordering either side makes every answer score against the wrong
        // direction.
        if (upButton != null)
            upButton.onClick.AddListener(() => OnDirectionClicked(0));
        if (downButton != null)
            downButton.onClick.AddListener(() => OnDirectionClicked(1));
        if (leftButton != null)
            leftButton.onClick.AddListener(() => OnDirectionClicked(2));
        if (rightButton != null)
            rightButton.onClick.AddListener(() => OnDirectionClicked(3));

        if (easyButton != null)
            easyButton.onClick.AddListener(() => OnDifficultySelected(velvavexTrainingLevel.Difficulty.Easy));
        if (mediumButton != null)
            mediumButton.onClick.AddListener(() => OnDifficultySelected(velvavexTrainingLevel.Difficulty.Medium));
        if (hardButton != null)
            hardButton.onClick.AddListener(() => OnDifficultySelected(velvavexTrainingLevel.Difficulty.Hard));

        if (returnToMenuButton != null)
            returnToMenuButton.onClick.AddListener(OnReturnToMenu);

        if (newQuestionButton != null)
            newQuestionButton.onClick.AddListener(OnNewQuestionClicked);
    }

    /// <summary>
    /// Clearing both feedback texts here keeps a stale tick or cross from reappearing when the test
    /// or training panel is shown again.
    /// </summary>
    public void ShowMainMenu()
    {
        SetPanelActive(mainMenuPanel, true);
        SetPanelActive(visionTestPanel, false);
        SetPanelActive(trainingPanel, false);
        SetPanelActive(difficultySelectionPanel, false);

        if (feedbackText != null)
        {
            feedbackText.text = "";
        }

        if (trainingFeedbackText != null)
        {
            trainingFeedbackText.text = "";
        }
    }

    public void ShowVisionTest()
    {
        SetPanelActive(mainMenuPanel, false);
        SetPanelActive(visionTestPanel, true);
        SetPanelActive(trainingPanel, false);
        SetPanelActive(difficultySelectionPanel, false);

        if (feedbackText != null)
        {
            feedbackText.text = "";
        }
    }

    public void ShowDifficultySelection(float visionValue, float eHeightMM)
    {
        SetPanelActive(mainMenuPanel, false);
        SetPanelActive(visionTestPanel, false);
        SetPanelActive(trainingPanel, false);
        SetPanelActive(difficultySelectionPanel, true);

        if (testResultText != null)
        {
            // visionValue prints with default float formatting and the height with two decimals,
            // so 0.5 and 5.8 show as "0.5" and "5.80mm".
            testResultText.text = $"视力测试完成！\n视力值: {visionValue}\nGabor斑直径: {eHeightMM:F2}mm\n\n请选择训练难度：";
        }
    }

    public void ShowTraining()
    {
        SetPanelActive(mainMenuPanel, false);
        SetPanelActive(visionTestPanel, false);
        SetPanelActive(trainingPanel, true);
        SetPanelActive(difficultySelectionPanel, false);

        if (trainingFeedbackText != null)
        {
            trainingFeedbackText.text = "";
        }
    }

    private void SetPanelActive(GameObject panel, bool active)
    {
        // Unassigned panels are skipped, so a scene that leaves some panel references empty still
        // switches the assigned ones.
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }

    // 视力测试相关
    public void DisplayEOptotype(Texture2D texture)
    {
        if (eOptotypeImage != null)
        {
            eOptotypeImage.texture = texture;

            // 强制更新UI尺寸以匹配纹理
            RectTransform rectTransform = eOptotypeImage.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // 直接等于生成的像素尺寸，不做缩放
                float size = texture.width;
                // The texture is square, so its width serves for both axes; the 0.1 level gives a
                // 580-unit image and the 1.5 level a 38-unit one.
                rectTransform.sizeDelta = new Vector2(size, size);
            }
        }
    }

    public void UpdateVisionTestInfo(float visionValue, int currentQ, int totalQ)
    {
        if (visionLevelText != null)
        {
            // currentQ arrives already 1-based from the test, so the first question reads 1/3.
            visionLevelText.text = $"当前测试视力: {visionValue}";
        }

        if (questionCountText != null)
        {
            questionCountText.text = $"题目: {currentQ}/{totalQ}";
        }
    }

    public void ShowAnswerFeedback(bool isCorrect)
    {
        if (feedbackText != null)
        {
            feedbackText.text = isCorrect ? "✓ 正确" : "✗ 错误";
            feedbackText.color = isCorrect ? correctColor : incorrectColor;
            // The clear is scheduled by name after 1 s, while the test shows its next question
            // after 0.5 s, so the mark stays visible over the start of the next optotype.
            Invoke("ClearAnswerFeedback", 1.0f);
        }
    }

    private void ClearAnswerFeedback()
    {
        if (feedbackText != null)
        {
            feedbackText.text = "";
        }
    }

    // 训练相关
    public void UpdateTrainingStats(velvavexTrainingLevel.Difficulty difficulty, int totalQuestions, float accuracy)
    {
        if (difficultyText != null)
        {
            // Any enum value outside the three handled cases falls back to the "unknown" label
            // rather than throwing.
            string difficultyStr = difficulty switch
            {
                velvavexTrainingLevel.Difficulty.Easy => "低级",
                velvavexTrainingLevel.Difficulty.Medium => "中级",
                velvavexTrainingLevel.Difficulty.Hard => "高级",
                _ => "未知"
            };
            difficultyText.text = $"训练难度: {difficultyStr}";
        }

        if (statsText != null)
        {
            // accuracy is printed with one decimal and a literal percent sign, so callers pass it
            // on a 0–100 scale: 87.5 shows as "87.5%".
            statsText.text = $"已完成题数: {totalQuestions}\n正确率: {accuracy:F1}%";
        }
    }

    public void ShowTrainingFeedback(bool isCorrect)
    {
        if (trainingFeedbackText != null)
        {
            trainingFeedbackText.text = isCorrect ? "✓ 回答正确！" : "✗ 回答错误";
            trainingFeedbackText.color = isCorrect ? correctColor : incorrectColor;

            // Stopping every coroutine on this component first keeps a previous answer's pop,
            // shake or fade from competing with the new one over the same scale and position.
            StopAllCoroutines();
            StartCoroutine(AnimateFeedbackText(isCorrect));

            // 1.5秒后清除反馈
            Invoke("ClearTrainingFeedback", 1.5f);
        }
    }

    private System.Collections.IEnumerator AnimateFeedbackText(bool isCorrect)
    {
        if (trainingFeedbackText == null) yield break;

        // Starting from zero scale lets the ease grow the text from nothing up to full size.
        trainingFeedbackText.transform.localScale = Vector3.zero;

        float duration = 0.3f;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // 弹性动画
            float scale = EaseOutBack(t);
            // EaseOutBack overshoots before settling, reaching about 1.09 at t = 0.5.
            trainingFeedbackText.transform.localScale = Vector3.one * scale;

            yield return null;
        }

        // The last frame can push t past 1, so the scale is set to exactly one before the
        // follow-up effect reads it.
        trainingFeedbackText.transform.localScale = Vector3.one;

        // 增加震动效果
        if (!isCorrect)
        {
            yield return ShakeText();
        }
        else
        {
            // 正确答案时增加一个额外的弹跳
            yield return BounceText();
        }
    }

    private System.Collections.IEnumerator ShakeText()
    {
        if (trainingFeedbackText == null) yield break;

        // Moves are made relative to the captured position, and the text is put back there at the
        // end; three left-right cycles of two 0.05 s moves take 0.3 s.
        Vector3 originalPos = trainingFeedbackText.transform.localPosition;
        float magnitude = 10f;
        int shakeCount = 3;

        for (int i = 0; i < shakeCount; i++)
        {
            yield return MoveText(originalPos + Vector3.left * magnitude, 0.05f);
            yield return MoveText(originalPos + Vector3.right * magnitude, 0.05f);
        }

        trainingFeedbackText.transform.localPosition = originalPos;
    }

    private System.Collections.IEnumerator BounceText()
    {
        if (trainingFeedbackText == null) yield break;

        // After the pop this is the unit scale, so the text grows to 1.1 and returns within 0.2 s.
        Vector3 originalScale = trainingFeedbackText.transform.localScale;

        // 放大
        yield return ScaleText(originalScale * 1.1f, 0.1f);
        // 恢复
        yield return ScaleText(originalScale, 0.1f);
    }

    private System.Collections.IEnumerator MoveText(Vector3 targetPos, float duration)
    {
        if (trainingFeedbackText == null) yield break;

        Vector3 startPos = trainingFeedbackText.transform.localPosition;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Vector3.Lerp clamps its factor to 0–1, so an overshooting final frame lands on the
            // target, which the line after the loop then sets exactly.
            trainingFeedbackText.transform.localPosition = Vector3.Lerp(startPos, targetPos, elapsed / duration);
            yield return null;
        }

        trainingFeedbackText.transform.localPosition = targetPos;
    }

    private System.Collections.IEnumerator ScaleText(Vector3 targetScale, float duration)
    {
        if (trainingFeedbackText == null) yield break;

        Vector3 startScale = trainingFeedbackText.transform.localScale;
        float elapsed = 0f;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Same clamped interpolation as MoveText, applied to scale.
            trainingFeedbackText.transform.localScale = Vector3.Lerp(startScale, targetScale, elapsed / duration);
            yield return null;
        }

        trainingFeedbackText.transform.localScale = targetScale;
    }

    private float EaseOutBack(float t)
    {
        // 弹性缓动
        float s = 1.70158f;
        float s2 = s + 1f;
        // Worked values: t = 0 gives 1 − 2.70158 + 1.70158 = 0, t = 1 gives 1, and t = 0.5 gives
        // about 1.088.
        return 1f + s2 * Mathf.Pow(t - 1f, 3) + s * Mathf.Pow(t - 1f, 2);
    }

    private void ClearTrainingFeedback()
    {
        if (trainingFeedbackText != null)
        {
            // The fade runs as a coroutine, so a newer answer's StopAllCoroutines in
            // ShowTrainingFeedback halts it.
            StartCoroutine(FadeOutFeedbackText());
        }
    }

    private System.Collections.IEnumerator FadeOutFeedbackText()
    {
        if (trainingFeedbackText == null) yield break;

        float duration = 0.3f;
        float elapsed = 0f;
        Color startColor = trainingFeedbackText.color;
        Vector3 startScale = trainingFeedbackText.transform.localScale;

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            // 淡出效果
            Color currentColor = startColor;
            // Alpha runs from 1 to 0 whatever the starting alpha, while the scale shrinks from its
            // current value to zero.
            currentColor.a = Mathf.Lerp(1f, 0f, t);
            trainingFeedbackText.color = currentColor;

            // 缩小效果
            trainingFeedbackText.transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t);

            yield return null;
        }

        // 完全隐藏
        trainingFeedbackText.text = "";
        // Restoring unit scale and full alpha after clearing the text leaves the label ready for
        // the next ShowTrainingFeedback.
        trainingFeedbackText.transform.localScale = Vector3.one;
        Color finalColor = trainingFeedbackText.color;
        finalColor.a = 1f;
        trainingFeedbackText.color = finalColor;
    }

    // 按钮事件处理
    private void OnStartTestClicked()
    {
        PlayButtonClickSound();
        // The click sound plays and the panel switches even when no vision test exists; in that
        // case the test panel stays empty.
        ShowVisionTest();

        var visionTest = FindObjectOfType<velvavexVisionTest>();
        if (visionTest != null)
        {
            visionTest.StartTest();
        }
    }

    private void OnDirectionClicked(int direction)
    {
        PlayButtonClickSound();
        var visionTest = FindObjectOfType<velvavexVisionTest>();
        if (visionTest != null)
        {
            // The index is passed through unchanged; the test ignores it while its next question
            // is still pending.
            visionTest.AnswerDirection(direction);
        }
    }

    public void OnVisionTestComplete(float visionValue, float eHeightMM)
    {
        // The vision test calls this when it finishes, passing the last level passed and its
        // letter height.
        ShowDifficultySelection(visionValue, eHeightMM);
    }

    private void OnDifficultySelected(velvavexTrainingLevel.Difficulty difficulty)
    {
        PlayButtonClickSound();
        // The training panel is shown whether or not a game manager is found to start the session.
        ShowTraining();

        var gameManager = FindObjectOfType<velvavexGameManager>();
        if (gameManager != null)
        {
            gameManager.StartTraining(difficulty);
        }
    }

    private void OnReturnToMenu()
    {
        PlayButtonClickSound();
        // Only the panels change; no other component is told that the user left.
        ShowMainMenu();
    }

    private void OnNewQuestionClicked()
    {
        PlayButtonClickSound();
        var trainingLevel = FindObjectOfType<velvavexTrainingLevel>();
        if (trainingLevel != null)
        {
            trainingLevel.GenerateNewQuestion();
        }
    }

    private void PlayButtonClickSound()
    {
        // The lookup runs on every click, and a missing component means a silent click rather than
        // an error.
        var audioFeedback = FindObjectOfType<velvavexAudioFeedback>();
        if (audioFeedback != null)
        {
            audioFeedback.PlayClickSound();
        }
    }
}
