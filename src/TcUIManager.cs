/*
 * Switches between a start panel and a game panel, and writes score and difficulty into text
 * fields through editable format strings. Start wires the start button, which plays a click sound
 * and then calls StartGame on the game manager. It also offers a score pop animation, short-lived
 * floating messages and panel fading through a CanvasGroup.
 */
using UnityEngine;
using UnityEngine.UI;

public class TcUIManager : MonoBehaviour
{
    [Header("面板引用")]
    public GameObject startPanel;
    public GameObject gamePanel;
    
    [Header("开始面板组件")]
    public Button startButton;
    public Text titleText;
    
    [Header("游戏面板组件")]
    public Text scoreText;
    public Text difficultyText;
    
    [Header("UI设置")]
    public string scoreFormat = "分数: {0}";
    public string difficultyFormat = "难度: {0}";
    
    private Coroutine scoreAnimationCoroutine;
    private Vector3 scoreBaseScale;
    
    private void Awake()
    {
        // Registration needs the game manager's Awake to have run first; otherwise the inspector
        // reference is kept as it is.
        if (TcGameManager.Instance != null)
        {
            TcGameManager.Instance.uiManager = this;
        }
    }
    
    private void Start()
    {
        InitializeUI();
        ShowStartPanel();
    }
    
    private void InitializeUI()
    {
        if (startButton != null)
        {
            // Clearing runtime listeners first stops a repeated call from adding the handler
            // twice. Listeners set in the inspector are unaffected.
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(OnStartButtonClicked);
        }
        
        if (titleText != null)
        {
            titleText.text = "逃出去";
        }
        
        // Difficulty text stays as it is until the game manager updates it.
        UpdateScore(0);
    }
    
    private void OnStartButtonClicked()
    {
        if (TcGameManager.Instance != null && TcGameManager.Instance.audioManager != null)
        {
            TcGameManager.Instance.audioManager.PlayButtonClickSound();
        }
        
        if (TcGameManager.Instance != null)
        {
            TcGameManager.Instance.StartGame();
        }
    }
    
    public void ShowStartPanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    public void ShowGamePanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
    }
    
    public void UpdateScore(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = string.Format(scoreFormat, score);
        }
    }
    
    public void UpdateDifficulty(int difficulty)
    {
        if (difficultyText != null)
        {
            difficultyText.text = string.Format(difficultyFormat, difficulty);
        }
    }
    
    public void SetScoreTextColor(Color color)
    {
        if (scoreText != null)
        {
            scoreText.color = color;
        }
    }
    
    public void PlayScoreAnimation()
    {
        if (scoreText != null)
        {
            // A running animation is stopped and the text snapped back to the scale captured
            // before it began, so repeated calls don't ratchet the scale upward. Only an idle text
            // has its current scale captured as the base.
            if (scoreAnimationCoroutine != null)
            {
                StopCoroutine(scoreAnimationCoroutine);
                scoreText.transform.localScale = scoreBaseScale;
            }
            else
            {
                scoreBaseScale = scoreText.transform.localScale;
            }
            scoreAnimationCoroutine = StartCoroutine(ScoreScaleAnimation());
        }
    }
    
    private System.Collections.IEnumerator ScoreScaleAnimation()
    {
        Vector3 originalScale = scoreText.transform.localScale;
        Vector3 targetScale = originalScale * 1.2f;
        // Grows to 1.2 times over 0.2 s, then shrinks back over 0.2 s, about 0.4 s in all. t can
        // pass 1 on the last frame, which Vector3.Lerp clamps.
        float duration = 0.2f;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            scoreText.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            yield return null;
        }
        
        elapsed = 0f;
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            scoreText.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            yield return null;
        }
        
        // Snaps exactly to the start scale and clears the handle, which marks the animation as
        // idle.
        scoreText.transform.localScale = originalScale;
        scoreAnimationCoroutine = null;
    }
    
    public void ShowTemporaryMessage(string message, float duration = 2f)
    {
        GameObject messageObj = new GameObject("TempMessage");
        // Falls back to this object's transform when no game panel is set.
        messageObj.transform.SetParent(gamePanel != null ? gamePanel.transform : transform);
        
        Text messageText = messageObj.AddComponent<Text>();
        messageText.text = message;
        messageText.font = scoreText != null ? scoreText.font : Resources.GetBuiltinResource<Font>("Arial.ttf");
        messageText.fontSize = 24;
        messageText.color = Color.yellow;
        messageText.alignment = TextAnchor.MiddleCenter;
        
        // Adding a Text component brings a RectTransform with it, so this lookup finds one. Both
        // anchors at (0.5, 0.7) pin a 200 by 50 box centred horizontally, 70% of the way up the
        // parent.
        RectTransform rectTransform = messageObj.GetComponent<RectTransform>();
        rectTransform.anchorMin = new Vector2(0.5f, 0.7f);
        rectTransform.anchorMax = new Vector2(0.5f, 0.7f);
        rectTransform.sizeDelta = new Vector2(200, 50);
        rectTransform.anchoredPosition = Vector2.zero;
        
        // Removed after duration seconds, which defaults to 2.
        Destroy(messageObj, duration);
    }
    
    public void SetPanelAlpha(GameObject panel, float alpha)
    {
        if (panel != null)
        {
            CanvasGroup canvasGroup = panel.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                // The CanvasGroup is added on first use and reused after that. Only alpha changes,
                // not interactivity.
                canvasGroup = panel.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = alpha;
        }
    }
    
    private void OnDestroy()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
        }
        
        StopAllCoroutines();
    }
}
