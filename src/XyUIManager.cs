/*
 * Switches between the start and game panels and draws a spelling round. DisplayWord builds one
 * tile per letter, and letterTiles stays in word order after ShuffleLetters, which changes only
 * positions, so HighlightCorrectLetter can address tiles by word index. Messages share one
 * optional clear timer held in messageCoroutine; SetMessage cancels it, so the newest message
 * decides what stays on screen. The mode and back buttons call XyGameManager, and translations
 * come from XyAudioManager.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 拼单词界面 - 开始界面（蓝色/红色模式）和游戏界面：目标单词、已拼出的字母、字母按钮、提示和中文释义。
/// It builds one letter tile per letter of the word, coloured by XyGameManager.isBlueMode, and lays them out in a row.
/// </summary>
public class XyUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;
    public GameObject gamePanel;

    [Header("开始界面")]
    public Button blueModeButton;
    public Button redModeButton;

    [Header("游戏界面")]
    public TextMeshProUGUI wordText;        // 目标单词
    public TextMeshProUGUI answerText;      // 已拼出的字母
    public TextMeshProUGUI messageText;     // 选错、完成提示
    public TextMeshProUGUI translationText; // 中文释义
    public Transform letterContainer;
    public GameObject letterButtonPrefab;
    public Button backButton;

    [Header("字母设置")]
    public Color blueColor = Color.blue;
    public Color redColor = Color.red;
    public float letterSpacing = 160f;
    public float wrongMessageTime = 1f;

    // 当前单词和字母按钮（按单词顺序）
    private string currentWord = "";
    /// <summary>
    /// Kept in word order; only PlaceLetters changes the order that is seen on screen.
    /// </summary>
    private List<XyLetterController> letterTiles = new List<XyLetterController>();
    private Coroutine messageCoroutine;

    void Start()
    {
        // The mode buttons are the only callers of StartBlueMode / StartRedMode; back returns to the start panel.
        if (blueModeButton != null)
            blueModeButton.onClick.AddListener(() => { if (XyGameManager.Instance != null) XyGameManager.Instance.StartBlueMode(); });
        if (redModeButton != null)
            redModeButton.onClick.AddListener(() => { if (XyGameManager.Instance != null) XyGameManager.Instance.StartRedMode(); });
        if (backButton != null)
            backButton.onClick.AddListener(() => { if (XyGameManager.Instance != null) XyGameManager.Instance.ShowStartMenu(); });
    }

    // 显示开始界面
    public void ShowStartPanel()
    {
        ClearLetters();
        if (startPanel != null) startPanel.SetActive(true);
        if (gamePanel != null) gamePanel.SetActive(false);
    }

    // 显示游戏界面
    public void ShowGamePanel()
    {
        if (startPanel != null) startPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(true);
    }

    // 显示单词并生成字母按钮
    public void DisplayWord(string word)
    {
        ClearLetters();
        // currentWord must be set before SetAnswer, which builds the underscores from its length.
        currentWord = word;

        if (wordText != null) wordText.text = word;
        SetAnswer(0);
        SetMessage("");
        if (translationText != null) translationText.text = "";

        // Without an XyGameManager the tiles fall back to the blue colour.
        bool blue = XyGameManager.Instance == null || XyGameManager.Instance.isBlueMode;
        for (int i = 0; i < word.Length; i++)
        {
            GameObject tile = Instantiate(letterButtonPrefab, letterContainer);
            tile.name = "Letter_" + word[i];
            XyLetterController letter = tile.GetComponent<XyLetterController>();
            letter.SetLetter(word[i]);
            letter.SetColor(blue ? blueColor : redColor);
            letterTiles.Add(letter);
        }
        PlaceLetters(letterTiles);
    }

    // 打乱字母按钮的位置
    public void ShuffleLetters()
    {
        // Shuffles a copy with Fisher–Yates so letterTiles keeps word order. The int overload of
        // Random.Range excludes its upper bound, so j falls in 0..i.
        List<XyLetterController> order = new List<XyLetterController>(letterTiles);
        for (int i = order.Count - 1; i > 0; i--)
        {
            int j = Random.Range(0, i + 1);
            XyLetterController t = order[i];
            order[i] = order[j];
            order[j] = t;
        }
        PlaceLetters(order);
    }

    // 高亮第index个字母（按单词顺序）
    public void HighlightCorrectLetter(int index)
    {
        // index is zero-based, so highlighting letter 0 of CAT shows C__.
        SetAnswer(index + 1);
        if (index >= 0 && index < letterTiles.Count && letterTiles[index] != null)
        {
            letterTiles[index].SetSelected(true);
            letterTiles[index].ShowCorrectFeedback();
        }
    }

    // 选错提示
    public void ShowWrongSelection()
    {
        SetMessage("选错了，再试试");
        // SetMessage has just stopped any earlier timer, so a second wrong pick restarts the full
        // wrongMessageTime wait.
        messageCoroutine = StartCoroutine(ClearMessageLater());
    }

    // 单词完成
    public void ShowWordCompleted()
    {
        // Setting this message cancels a pending clear timer, so the success text stays up.
        SetMessage("拼写正确！");
        foreach (XyLetterController letter in letterTiles)
        {
            if (letter != null) letter.SetInteractable(false);
        }
    }

    // 显示中文释义（释义由XyAudioManager保存）
    public void ShowChineseTranslation(string word)
    {
        string chinese = XyAudioManager.Instance != null ? XyAudioManager.Instance.GetChineseTranslation(word) : "";
        // When no translation is found, only the word itself is shown.
        if (translationText != null)
            translationText.text = string.IsNullOrEmpty(chinese) ? word : word + "：" + chinese;
    }

    // 清理界面
    public void CleanupUI()
    {
        StopAllCoroutines();
        ClearLetters();
        SetMessage("");
        if (translationText != null) translationText.text = "";
    }

    // 按顺序横排摆放
    private void PlaceLetters(List<XyLetterController> order)
    {
        // Centres the row on x = 0: three tiles at spacing 160 sit at -160, 0 and 160, and four
        // sit at -240, -80, 80 and 240.
        for (int i = 0; i < order.Count; i++)
        {
            ((RectTransform)order[i].transform).anchoredPosition = new Vector2((i - (order.Count - 1) / 2f) * letterSpacing, 0f);
            // Sibling order is set to match, so hierarchy order follows the left-to-right order on
            // screen.
            order[i].transform.SetSiblingIndex(i);
        }
    }

    private void ClearLetters()
    {
        foreach (XyLetterController letter in letterTiles)
        {
            if (letter != null) Destroy(letter.gameObject);
        }
        // Destroy takes effect at the end of the frame, but the list is emptied at once so no
        // stale tiles are reused.
        letterTiles.Clear();
    }

    // 已拼出的字母，未拼的用下划线
    private void SetAnswer(int count)
    {
        if (answerText != null)
            answerText.text = currentWord.Substring(0, count) + new string('_', currentWord.Length - count);
    }

    private void SetMessage(string message)
    {
        if (messageCoroutine != null)
        {
            StopCoroutine(messageCoroutine);
            messageCoroutine = null;
        }
        if (messageText != null) messageText.text = message;
    }

    private IEnumerator ClearMessageLater()
    {
        yield return new WaitForSeconds(wrongMessageTime);
        // The field is cleared first so that the SetMessage call below does not stop this
        // coroutine while it is running.
        messageCoroutine = null;
        SetMessage("");
    }
}
