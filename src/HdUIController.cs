/*
 * Shows the start screen or the game screen, with game-over or win panels layered over the game
 * panel. Each Show method sets all four panels at once. Button clicks play a click sound and then
 * forward to HdGameManager. Start wires the buttons and shows the start panel.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 合成大西瓜UI控制器 - 开始、游戏、结束、胜利面板，分数与下一个水果的显示
/// </summary>
public class HdUIController : MonoBehaviour
{
    [Header("面板")]
    public GameObject startPanel;      // 开始面板
    public GameObject gamePanel;       // 游戏面板
    public GameObject gameOverPanel;   // 游戏结束面板（叠在游戏面板上）
    public GameObject winPanel;        // 胜利面板（叠在游戏面板上）

    [Header("按钮")]
    public Button startButton;         // 开始游戏
    public Button restartButton;       // 游戏结束后重新开始
    public Button playAgainButton;     // 胜利后再玩一次

    [Header("文本")]
    public Text scoreText;             // 分数
    public Text nextFruitText;         // 下一个水果

    // 与 HdFruit.FruitType 的顺序一致
    private static readonly string[] fruitNames = { "葡萄", "樱桃", "橙子", "柠檬", "奇异果", "番茄", "桃子", "菠萝", "椰子", "半个西瓜", "西瓜" };

    void Start()
    {
        // Start calls StartGame; restart and play-again both go through RestartGame.
        if (startButton != null) startButton.onClick.AddListener(() => OnButton(false));
        if (restartButton != null) restartButton.onClick.AddListener(() => OnButton(true));
        if (playAgainButton != null) playAgainButton.onClick.AddListener(() => OnButton(true));
        SetPanels(true, false, false, false);
    }

    private void OnButton(bool restart)
    {
        if (HdEffectsManager.Instance != null) HdEffectsManager.Instance.PlayButtonClickSound();
        // The click sound plays even when no game manager exists; in that case the click does
        // nothing more.
        if (HdGameManager.Instance == null) return;
        if (restart) HdGameManager.Instance.RestartGame();
        else HdGameManager.Instance.StartGame();
    }

    public void UpdateScore(int score)
    {
        if (scoreText != null) scoreText.text = "分数: " + score;
    }

    public void UpdateNextFruit(HdFruit.FruitType type)
    {
        int i = (int)type;
        // An enum value outside the name table falls back to its enum name instead of throwing,
        // e.g. a twelfth fruit type would show its identifier.
        if (nextFruitText != null) nextFruitText.text = "下一个: " + (i >= 0 && i < fruitNames.Length ? fruitNames[i] : type.ToString());
    }

    public void ShowGamePanel() { SetPanels(false, true, false, false); }
    /// <summary>
    /// The game panel stays active underneath both overlays.
    /// </summary>
    public void ShowGameOverPanel() { SetPanels(false, true, true, false); }
    public void ShowWinPanel() { SetPanels(false, true, false, true); }

    private void SetPanels(bool start, bool game, bool gameOver, bool win)
    {
        if (startPanel != null) startPanel.SetActive(start);
        if (gamePanel != null) gamePanel.SetActive(game);
        if (gameOverPanel != null) gameOverPanel.SetActive(gameOver);
        if (winPanel != null) winPanel.SetActive(win);
    }
}
