/*
 * Turns game-state notifications from Y_GameManager into panel visibility and text, and sends
 * button clicks back to the manager through its static Instance. ShowAnswerOptions stores the
 * offered numbers, so a click on answer button i submits the number shown on it, not the button
 * index.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 数人数UI管理器 - 按游戏状态切换面板，显示倒计时、关卡和四个答案选项；按钮调用游戏管理器
/// </summary>
public class Y_UIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;      // 开始页面
    public GameObject gamePanel;       // 准备与移动阶段
    public GameObject selectPanel;     // 数字选择
    public GameObject victoryPanel;    // 胜利（之后自动进入下一关）
    public GameObject gameOverPanel;   // 游戏结束

    [Header("按钮")]
    public Button startButton;         // 开始游戏
    public Button restartButton;       // 重新开始（回到第1关）
    public Button[] answerButtons = new Button[4]; // 四个答案选项

    [Header("文本")]
    public Text countdownText;         // 准备阶段倒计时
    public Text levelText;             // 关卡说明
    public Text resultText;            // 结束时显示正确人数

    /// <summary>
    /// Holds the numbers behind the answer buttons, in button order; OnAnswerClicked reads from it.
    /// </summary>
    private List<int> currentOptions = new List<int>(4);

    private void Start()
    {
        // The buttons reach the manager through its Instance at click time.
        if (startButton != null)
            startButton.onClick.AddListener(() => Y_GameManager.Instance.StartGame());
        if (restartButton != null)
            restartButton.onClick.AddListener(() => Y_GameManager.Instance.RestartGame());

        for (int i = 0; i < answerButtons.Length; i++)
        {
            // Each listener needs its own copy of the index; capturing i would hand every listener
            // the loop's final value, answerButtons.Length.
            int index = i;
            if (answerButtons[i] != null)
                answerButtons[i].onClick.AddListener(() => OnAnswerClicked(index));
        }
    }

    /// <summary>
    /// 游戏状态改变时切换面板
    /// </summary>
    public void OnGameStateChanged(Y_GameManager.GameState state)
    {
        // Each panel is active for exactly one state, except gamePanel, which covers both Prepare
        // and Playing.
        SetPanel(startPanel, state == Y_GameManager.GameState.Start);
        SetPanel(gamePanel, state == Y_GameManager.GameState.Prepare || state == Y_GameManager.GameState.Playing);
        SetPanel(selectPanel, state == Y_GameManager.GameState.Selecting);
        SetPanel(victoryPanel, state == Y_GameManager.GameState.Victory);
        SetPanel(gameOverPanel, state == Y_GameManager.GameState.GameOver);

        Y_GameManager gm = Y_GameManager.Instance;
        if (countdownText != null)
            countdownText.gameObject.SetActive(state == Y_GameManager.GameState.Prepare);
        // The level text is refreshed on entering Prepare, reading currentLevel from the manager.
        if (state == Y_GameManager.GameState.Prepare && levelText != null && gm != null && gm.levelManager != null)
            levelText.text = gm.levelManager.GetLevelDescription(gm.currentLevel);
        if (state == Y_GameManager.GameState.GameOver && resultText != null && gm != null)
            resultText.text = "正确人数: " + gm.GetCorrectAnswer();
    }

    /// <summary>
    /// 显示四个答案选项
    /// </summary>
    public void ShowAnswerOptions(List<int> options)
    {
        // A copy is kept, so the caller can change its list afterwards without changing what
        // clicks submit.
        currentOptions = new List<int>(options);
        for (int i = 0; i < answerButtons.Length; i++)
        {
            if (answerButtons[i] == null) continue;
            // Buttons past the number of options are hidden, so with fewer than four options the
            // rest stay off.
            bool shown = i < currentOptions.Count;
            answerButtons[i].gameObject.SetActive(shown);
            // Passing true also finds a label on an inactive child.
            Text label = answerButtons[i].GetComponentInChildren<Text>(true);
            if (shown && label != null)
                label.text = currentOptions[i].ToString();
        }
    }

    /// <summary>
    /// 更新准备阶段倒计时（向上取整显示秒数）
    /// </summary>
    public void UpdateCountdown(float remainingTime)
    {
        // Rounds up, so 2.3 seconds shows 3, and 0 appears only once the time has reached 0.
        if (countdownText != null)
            countdownText.text = Mathf.CeilToInt(remainingTime).ToString();
    }

    private void OnAnswerClicked(int index)
    {
        if (index < currentOptions.Count)
            Y_GameManager.Instance.CheckAnswer(currentOptions[index]);
    }

    private void SetPanel(GameObject panel, bool active)
    {
        if (panel != null)
            panel.SetActive(active);
    }
}
