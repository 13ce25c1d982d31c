/*
 * Drives the start, game and game-over panels and the score and combo texts, and forwards the
 * start and restart buttons to SglGameManager.Instance. Panel changes go through ShowPanel, which
 * fades the current panel out via its CanvasGroup, swaps currentPanel, fades the new panel in and
 * then invokes the optional callback. The score popup and the combo pulse each keep a coroutine
 * handle plus the text, color or scale they overwrote, so a new call can stop the old routine and
 * restore those values first. CleanupUI, also run from OnDestroy, stops coroutines, removes
 * listeners, empties the CanvasGroup cache and hides the panels.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UI管理器组件
/// 管理所有UI面板、分数显示和UI交互
/// 优化版本 - Android性能优化，资源管理改进
/// </summary>
public class SglUIManager : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject gameOverPanel;

    [Header("开始面板组件")]
    public Button startGameButton;
    
    [Header("游戏面板组件")]
    public Text scoreText;
    public Text comboText;

    [Header("游戏结束面板组件")]
    public Button restartButton;
    public Text finalScoreText;
    
    [Header("动画配置（Android优化）")]
    public float panelFadeTime = 0.2f; // 减少动画时间
    public AnimationCurve fadeCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

    // 缓存CanvasGroup组件
    private readonly System.Collections.Generic.Dictionary<GameObject, CanvasGroup> canvasGroupCache = 
        new System.Collections.Generic.Dictionary<GameObject, CanvasGroup>();
    
    // 当前活动面板
    private GameObject currentPanel;

    // 正在播放的连击动画及其原始缩放
    private Coroutine comboAnimation;
    /// <summary>
    /// Scale the combo text had when the latest pulse started; ShowCombo puts it back when it
    /// interrupts a pulse midway.
    /// </summary>
    private Vector3 comboBaseScale;

    // 正在播放的分数弹出动画及其原始文本与颜色
    private Coroutine scorePopupRoutine;
    /// <summary>
    /// Text and color the score label had before the popup replaced them; while a popup runs, new
    /// scores are written here instead of to the label, so they appear when the popup ends.
    /// </summary>
    private string scorePopupBaseText;
    private Color scorePopupBaseColor;

    #region 初始化

    private void Start()
    {
        // Because InitializeUI hides every panel and currentPanel is still null, ShowStartPanel
        // skips the fade-out and only fades the start panel in.
        InitializeUI();
        BindButtonEvents();
        
        // 默认显示开始面板
        ShowStartPanel();
    }

    private void InitializeUI()
    {
        // 隐藏所有面板
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
        
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }
        
        // 初始化文本
        if (scoreText != null)
        {
            scoreText.text = "分数: 0";
        }
        
        if (comboText != null)
        {
            comboText.text = "";
        }
    }

    private void BindButtonEvents()
    {
        // 开始游戏按钮
        if (startGameButton != null)
        {
            startGameButton.onClick.AddListener(OnStartGameClicked);
        }
        
        // 重玩按钮
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartGameClicked);
        }
    }
    #endregion

    #region 分数显示
    
    /// <summary>
    /// 更新分数显示
    /// </summary>
    /// <param name="score">当前分数</param>
    public void UpdateScoreDisplay(int score)
    {
        if (scoreText != null)
        {
            // N0 groups thousands with the current culture's separator; for example, 1234567
            // becomes 1,234,567 under an English culture.
            string formatted = score.ToString("N0"); // 添加千位分隔符
            // A running popup writes scorePopupBaseText back when it ends, so setting the label
            // now would be overwritten; storing the value there makes it the score shown once the
            // popup finishes.
            if (scorePopupRoutine != null)
            {
                scorePopupBaseText = formatted;
            }
            else
            {
                scoreText.text = formatted;
            }
        }
    }
    
    /// <summary>
    /// 显示连击倍数
    /// </summary>
    /// <param name="comboCount">连击倍数</param>
    public void ShowCombo(int comboCount)
    {
        // A combo of 0 or 1 leaves the text and any running pulse untouched.
        if (comboText != null && comboCount > 1) // 只在连击>1时显示
        {
            comboText.text = $"连击 x{comboCount}!";
            
            // 固定位置，避免复杂的动画计算
            RectTransform rectTransform = comboText.GetComponent<RectTransform>();
            if (rectTransform != null)
            {
                // 使用固定的屏幕比例位置，避免计算
                rectTransform.anchorMin = new Vector2(1, 1);
                rectTransform.anchorMax = new Vector2(1, 1);
                // Anchored to the top-right corner, the text sits 50 units left of it and 100
                // units below it.
                rectTransform.anchoredPosition = new Vector2(-50f, -100f); // 固定位置
            }
            
            // 简化动画，避免复杂计算
            if (comboAnimation != null)
            {
                // Without this, a scale caught mid-pulse (for example 1.2x) would be read as the
                // next pulse's base, and the text would grow with each quick combo.
                StopCoroutine(comboAnimation);
                comboText.transform.localScale = comboBaseScale;
            }
            comboAnimation = StartCoroutine(ComboTextAnimation());
        }
    }
    
    /// <summary>
    /// 连击文本缩放动画
    /// </summary>
    /// <returns>协程枚举器</returns>
    private IEnumerator ComboTextAnimation()
    {
        if (comboText == null)
        {
            yield break;
        }
        
        // 保存原始缩放值
        Vector3 originalScale = comboText.transform.localScale;
        comboBaseScale = originalScale;
        // The scale is read at start; a running animation is stopped and its scale restored
        // before a new one begins.
        Vector3 targetScale = originalScale * 1.3f;
        
        // 放大动画
        float duration = 0.15f;
        // Timeline: a 0.15 s grow to 1.3x, a 0.3 s hold, a 0.15 s shrink and a 0.5 s wait, after
        // which the text is cleared, about 1.1 s in all.
        float elapsedTime = 0f;
        
        while (elapsedTime < duration)
        {
            // t can pass 1 on the last frame, but Vector3.Lerp clamps t to 0..1, so the scale
            // never overshoots the target.
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;
            
            // 使用缩放动画，保持位置不变
            comboText.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            
            yield return null;
        }
        
        // 保持放大状态一段时间
        yield return new WaitForSeconds(0.3f);
        
        // 缩小回原状
        elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / duration;
            
            comboText.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            
            yield return null;
        }
        
        // 确保缩放回到原始值
        comboText.transform.localScale = originalScale;
        
        // 等待一段时间
        yield return new WaitForSeconds(0.5f);
        
        // 清空连击文本
        comboText.text = "";
        // Clearing the handle tells ShowCombo that there is nothing to stop or restore next time.
        comboAnimation = null;
    }
    
    /// <summary>
    /// 显示分数增量提示
    /// </summary>
    /// <param name="score">增加的分数</param>
    /// <param name="position">显示位置</param>
    public void ShowScorePopup(int score, Vector3 position)
    {
        // An unfinished popup is stopped and its saved text and color are put back before the new
        // popup starts, so the new popup saves the real score rather than the previous "+n" text.
        if (scorePopupRoutine != null && scoreText != null)
        {
            StopCoroutine(scorePopupRoutine);
            scoreText.text = scorePopupBaseText;
            scoreText.color = scorePopupBaseColor;
            scorePopupRoutine = null;
        }
        scorePopupRoutine = StartCoroutine(ScorePopupAnimation(score, position));
    }
    
    /// <summary>
    /// 分数弹出动画
    /// </summary>
    /// <param name="score">分数</param>
    /// <param name="position">位置</param>
    /// <returns>协程枚举器</returns>
    private IEnumerator ScorePopupAnimation(int score, Vector3 position)
    {
        if (scoreText == null)
        {
            yield break;
        }
        
        // 保存原始文本
        scorePopupBaseText = scoreText.text;
        scorePopupBaseColor = scoreText.color;
        
        // 设置为高亮显示
        scoreText.text = "+" + score.ToString();
        scoreText.color = Color.yellow;
        
        // 等待一段时间
        yield return new WaitForSeconds(0.3f);
        
        // 恢复原始文本
        scoreText.text = scorePopupBaseText;
        scoreText.color = scorePopupBaseColor;
        // Clearing the handle lets UpdateScoreDisplay write straight to the label again.
        scorePopupRoutine = null;
    }
    #endregion
    #region 按钮事件处理
    private void OnStartGameClicked()
    {
        // Without a game manager instance, the click does nothing.
        if (SglGameManager.Instance != null)
        {
            SglGameManager.Instance.StartNewGame();
        }
    }
    
    private void OnRestartGameClicked()
    {
        if (SglGameManager.Instance != null)
        {
            SglGameManager.Instance.RestartGame();
        }
    }
    
    /// <summary>
    /// 设置UI交互状态
    /// 用于在某些情况下禁用/启用UI按钮（如动画播放时）
    /// </summary>
    /// <param name="interactable">是否可交互</param>
    public void SetUIInteractable(bool interactable)
    {
        if (startGameButton != null)
        {
            startGameButton.interactable = interactable;
        }
        
        if (restartButton != null)
        {
            restartButton.interactable = interactable;
        }
    }
    #endregion
    #region 消息提示

    /// <summary>
    /// 显示临时消息提示
    /// </summary>
    /// <param name="message">消息内容</param>
    public void ShowMessage(string message)
    {
        // Each call runs its own coroutine, so several messages can be on screen at once, all
        // centered in the panel that was current when each one started.
        StartCoroutine(ShowMessageCoroutine(message));
    }

    /// <summary>
    /// 显示消息的协程
    /// </summary>
    /// <param name="message">消息内容</param>
    /// <returns>协程枚举器</returns>
    private IEnumerator ShowMessageCoroutine(string message)
    {
        // 创建一个临时的消息文本对象
        GameObject messageObj = new GameObject("Message");
        // The font is copied from scoreText, and the message object lives under the current panel
        // until it is destroyed.
        messageObj.transform.SetParent(currentPanel.transform);
        
        Text messageText = messageObj.AddComponent<Text>();
        messageText.text = message;
        messageText.font = scoreText.font;
        messageText.fontSize = 20;
        messageText.color = Color.white;
        messageText.alignment = TextAnchor.MiddleCenter;
        
        // 设置位置
        RectTransform rectTransform = messageObj.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        rectTransform.anchoredPosition = Vector2.zero;
        rectTransform.sizeDelta = new Vector2(300, 50);
        
        // 淡入动画
        Color startColor = messageText.color;
        startColor.a = 0;
        messageText.color = startColor;
        
        float elapsedTime = 0f;
        float fadeInTime = 0.3f;
        
        // Alpha rises linearly over 0.3 s; the message then holds for 2 s and fades out over the
        // same 0.3 s before being destroyed, about 2.6 s in all.
        while (elapsedTime < fadeInTime)
        {
            elapsedTime += Time.deltaTime;
            float alpha = elapsedTime / fadeInTime;
            Color color = messageText.color;
            color.a = alpha;
            messageText.color = color;
            yield return null;
        }
        
        // 显示一段时间
        yield return new WaitForSeconds(2f);
        
        // 淡出动画
        elapsedTime = 0f;
        while (elapsedTime < fadeInTime)
        {
            elapsedTime += Time.deltaTime;
            float alpha = 1f - (elapsedTime / fadeInTime);
            Color color = messageText.color;
            color.a = alpha;
            messageText.color = color;
            yield return null;
        }
        
        // 销毁消息对象
        Destroy(messageObj);
    }
    #endregion
    #region 公共方法
    /// <summary>
    /// 显示开始面板
    /// </summary>
    /// <param name="onTransitionComplete">切换动画完成后的回调</param>
    public void ShowStartPanel(Action onTransitionComplete = null)
    {
        ShowPanel(startPanel, onTransitionComplete);
    }

    /// <summary>
    /// 显示游戏面板
    /// </summary>
    /// <param name="onTransitionComplete">切换动画完成后的回调</param>
    public void ShowGamePanel(Action onTransitionComplete = null)
    {
        ShowPanel(gamePanel, onTransitionComplete);
    }

    /// <summary>
    /// 显示游戏结束面板
    /// </summary>
    /// <param name="onTransitionComplete">切换动画完成后的回调</param>
    public void ShowGameOverPanel(Action onTransitionComplete = null)
    {
        // 更新最终分数显示
        if (finalScoreText != null && SglGameManager.Instance != null)
        {
            finalScoreText.text = "最终分数: " + SglGameManager.Instance.GetCurrentScore().ToString();
        }
        
        ShowPanel(gameOverPanel, onTransitionComplete);
    }
    
    /// <summary>
    /// 显示指定面板并隐藏其他面板
    /// </summary>
    /// <param name="panelToShow">要显示的面板</param>
    private void ShowPanel(GameObject panelToShow, Action onCompleteCallback = null)
    {
        // A repeated request for the visible current panel invokes the callback at once and starts
        // no fade.
        if (currentPanel == panelToShow && panelToShow != null && panelToShow.activeSelf)
        {
            // 如果要显示的面板已经是当前活动面板且正在显示，则直接调用回调并返回
            onCompleteCallback?.Invoke();
            return;
        }

        StartCoroutine(ShowPanelCoroutine(panelToShow, onCompleteCallback));

    }
    
    /// <summary>
    /// 显示面板的协程
    /// </summary>
    /// <param name="panelToShow">要显示的面板</param>
    /// <param name="onCompleteCallback">完成回调</param>
    /// <returns>协程枚举器</returns>
    private IEnumerator ShowPanelCoroutine(GameObject panelToShow, Action onCompleteCallback = null)
    {
        // 1. 淡出当前面板（如果有）
        if (currentPanel != null && currentPanel.activeSelf)
        {
            // Waiting here makes the fade-out finish before currentPanel changes, so within one
            // transition the old panel is hidden before the new one appears.
            yield return StartCoroutine(FadeOutPanel(currentPanel));
        }

        // Passing a null panel only hides the current one, and the callback is still invoked.
        currentPanel = panelToShow; // 更新当前面板引用
        
        // 2. 淡入新面板
        if (currentPanel != null)
        {
            // FadeInPanel协程内部会设置面板为激活状态
            yield return StartCoroutine(FadeInPanel(currentPanel));
        }

        // 3. 调用完成回调
        onCompleteCallback?.Invoke();
    }
    #endregion
    #region 面板动画
    
    /// <summary>
    /// 获取或创建CanvasGroup组件，使用缓存减少GetComponent调用
    /// </summary>
    private CanvasGroup GetOrCreateCanvasGroup(GameObject panel)
    {
        // Entries are keyed by panel object and stay until CleanupUI clears the cache; after that,
        // lookups call GetComponent again.
        if (canvasGroupCache.TryGetValue(panel, out CanvasGroup cachedGroup))
        {
            return cachedGroup;
        }
        
        CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = panel.AddComponent<CanvasGroup>();
        }
        
        canvasGroupCache[panel] = canvasGroup;
        return canvasGroup;
    }
    
    /// <summary>
    /// 淡入面板动画
    /// </summary>
    private IEnumerator FadeInPanel(GameObject panel)
    {
        // The panel is activated first and alpha is reset to 0, so the fade always starts from
        // transparent, whatever alpha was left from before.
        panel.SetActive(true);
        CanvasGroup canvasGroup = GetOrCreateCanvasGroup(panel);
        canvasGroup.alpha = 0f;
        
        float elapsedTime = 0f;
        // With a panelFadeTime of 0.2, alpha goes from 0 to 1 over about 0.2 s; Mathf.Lerp clamps
        // t, and a value of 0 or less skips the loop and sets alpha to 1 at once.
        while (elapsedTime < panelFadeTime)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / panelFadeTime;
            canvasGroup.alpha = Mathf.Lerp(0f, 1f, t);
            yield return null;
        }
        
        canvasGroup.alpha = 1f;
    }
    
    /// <summary>
    /// 淡出面板动画
    /// </summary>
    private IEnumerator FadeOutPanel(GameObject panel)
    {
        CanvasGroup canvasGroup = GetOrCreateCanvasGroup(panel);
        
        float elapsedTime = 0f;
        // Starting from the current alpha lets a panel caught mid-fade-in fade out from where it
        // is instead of jumping to 1.
        float startAlpha = canvasGroup.alpha;
        
        while (elapsedTime < panelFadeTime)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / panelFadeTime;
            canvasGroup.alpha = Mathf.Lerp(startAlpha, 0f, t);
            yield return null;
        }
        
        canvasGroup.alpha = 0f;
        // Deactivating the panel here makes activeSelf false, which ShowPanel and
        // ShowPanelCoroutine test to decide whether a fade-out is needed.
        panel.SetActive(false);
    }
    #endregion

    #region 内存管理和清理
    
    /// <summary>
    /// 清理UI资源
    /// </summary>
    public void CleanupUI()
    {
        // 停止所有协程
        StopAllCoroutines();
        // StopAllCoroutines leaves these handles set, so they are cleared here to keep later
        // ShowCombo and ShowScorePopup calls from treating stopped routines as running.
        comboAnimation = null;
        scorePopupRoutine = null;
        
        // 清除按钮事件
        if (startGameButton != null)
        {
            // RemoveAllListeners drops every listener added in code, not only those added by
            // BindButtonEvents.
            startGameButton.onClick.RemoveAllListeners();
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
        }
        
        // 清理CanvasGroup缓存
        canvasGroupCache.Clear();
        
        // 隐藏所有面板
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
        
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(false);
        }
        
        // 清空当前面板引用
        currentPanel = null;
        
        Debug.Log("UI资源清理完成");
    }
    
    /// <summary>
    /// 组件销毁时的清理
    /// </summary>
    private void OnDestroy()
    {
        // Runs CleanupUI so that the listeners BindButtonEvents added are removed together with
        // this component.
        CleanupUI();
    }
    #endregion
}
