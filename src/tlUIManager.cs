/*
 * Switches among the start, game and result panels through SetPanels and writes the score, balls
 * left, combo, timer and grade texts. Every writer skips a field left unassigned. Start wires the
 * buttons to the game manager and scene manager singletons.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 投篮UI管理器 - 开始、游戏、结算面板，分数、剩余球数、连击、倒计时与评级显示
/// </summary>
public class tlUIManager : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;     // 开始面板
    public GameObject gamePanel;      // 游戏面板
    public GameObject gameOverPanel;  // 结算面板

    [Header("按钮")]
    public Button startButton;        // 开始游戏
    public Button restartButton;      // 再来一局
    public Button mainMenuButton;     // 返回主场景

    [Header("游戏面板")]
    public Text scoreText;            // 分数
    public Text ballCountText;        // 剩余球数
    public Text comboText;            // 连击数
    public Text timerText;            // 倒计时
    public GameObject comboEffect;    // 连击特效
    public Text comboEffectText;      // 连击特效文字

    [Header("结算面板")]
    public Text resultText;           // 命中、未中、最高连击
    public Text gradeText;            // 评级

    void Start()
    {
        // The lambdas read Instance when a button is clicked, so the managers need to exist by
        // then, not at Start.
        if (startButton != null) startButton.onClick.AddListener(() => tlGameManager.Instance.StartGame());
        if (restartButton != null) restartButton.onClick.AddListener(() => tlGameManager.Instance.ResetGame());
        if (mainMenuButton != null) mainMenuButton.onClick.AddListener(() => tlSceneManager.Instance.ReturnToMainScene());
    }

    public void ShowStartPanel() { SetPanels(true, false, false); }
    /// <summary>
    /// Entering play also hides any combo effect left from an earlier round.
    /// </summary>
    public void ShowGamePanel() { SetPanels(false, true, false); HideComboEffect(); }

    public void UpdateScore(int score)
    {
        if (scoreText != null) scoreText.text = "得分: " + score;
    }

    public void UpdateBallCount(int remaining, int total)
    {
        // For example, 3 of 10 balls left shows 剩余: 3/10.
        if (ballCountText != null) ballCountText.text = "剩余: " + remaining + "/" + total;
    }

    public void UpdateCombo(int combo)
    {
        if (comboText != null) comboText.text = "连击: " + combo;
    }

    public void UpdateTimer(float current, float total)
    {
        // Both times round up, so 2.1 of 30 seconds shows as 3/30.
        if (timerText != null) timerText.text = "时间: " + Mathf.CeilToInt(current) + "/" + Mathf.CeilToInt(total);
    }

    public void ShowComboEffect(int combo)
    {
        if (comboEffectText != null) comboEffectText.text = combo + " 连击!";
        if (comboEffect != null) comboEffect.SetActive(true);
    }

    public void HideComboEffect()
    {
        if (comboEffect != null) comboEffect.SetActive(false);
    }

    public void ShowGameOverPanel(int scored, int missed, int total, string grade, int maxCombo)
    {
        SetPanels(false, false, true);
        // For example, 7 scored of 10 with 3 missed and a best combo of 4 reads 命中: 7/10  未中: 3
        // 最高连击: 4.
        if (resultText != null) resultText.text = "命中: " + scored + "/" + total + "  未中: " + missed + "  最高连击: " + maxCombo;
        if (gradeText != null) gradeText.text = "评级: " + grade;
    }

    // 离开场景前把界面恢复到初始状态
    public void ResetUI()
    {
        HideComboEffect();
        UpdateScore(0);
        UpdateCombo(0);
        ShowStartPanel();
    }

    /// <summary>
    /// Each panel is set on its own, and an unassigned one is skipped instead of raising an error.
    /// </summary>
    void SetPanels(bool start, bool game, bool gameOver)
    {
        if (startPanel != null) startPanel.SetActive(start);
        if (gamePanel != null) gamePanel.SetActive(game);
        if (gameOverPanel != null) gameOverPanel.SetActive(gameOver);
    }
}
