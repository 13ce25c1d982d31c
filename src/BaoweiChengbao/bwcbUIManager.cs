/*
 * Switches between the start, game and game-over panels, keeping exactly one of the assigned
 * panels active. Writes the score into the TextMeshPro field, the legacy Text field, or both.
 * Forwards letter, start and retry clicks to the bwcbGameManager singleton. Listeners are added
 * once in Awake, and every inspector reference is optional and skipped when unassigned.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

namespace BaoweiChengbao
{
    /// <summary>
    /// UI 管理器
    /// - 负责控制开始面板 / 游戏面板 / 失败面板的显示与隐藏
    /// - 负责更新分数文字
    /// - 将按钮点击转发给 bwcbGameManager
    /// </summary>
    public class bwcbUIManager : MonoBehaviour
    {
        [Header("面板引用")]
        [Tooltip("开始面板对象（包含开始游戏按钮）")]
        public GameObject startPanel;

        [Tooltip("游戏主面板对象（包含分数文本、A/B/C/D 按钮）")]
        public GameObject gamePanel;

        [Tooltip("游戏失败面板对象")]
        public GameObject gameOverPanel;

        [Header("文本与按钮")]
        [Tooltip("分数文本（可以是 Text 或 TextMeshProUGUI，根据实际使用情况）")]
        public TextMeshProUGUI scoreTextTMP;

        [Tooltip("如果使用传统 Text 组件，可以在这里指定（与 TMP 任选其一）")]
        public Text scoreTextUGUI;

        [Tooltip("字母 A 按钮")]
        public Button buttonA;

        [Tooltip("字母 B 按钮")]
        public Button buttonB;

        [Tooltip("字母 C 按钮")]
        public Button buttonC;

        [Tooltip("字母 D 按钮")]
        public Button buttonD;

        [Tooltip("开始游戏按钮")]
        public Button startGameButton;

        [Tooltip("失败面板中的返回或重新开始按钮（可选）")]
        public Button retryButton;

        /// <summary>
        /// Listeners are added and never removed. Each lambda captures its own constant letter, so
        /// all four buttons share a single handler.
        /// </summary>
        private void Awake()
        {
            // 绑定按钮回调
            if (buttonA != null) buttonA.onClick.AddListener(() => OnLetterButtonClicked(MonsterLetter.A));
            if (buttonB != null) buttonB.onClick.AddListener(() => OnLetterButtonClicked(MonsterLetter.B));
            if (buttonC != null) buttonC.onClick.AddListener(() => OnLetterButtonClicked(MonsterLetter.C));
            if (buttonD != null) buttonD.onClick.AddListener(() => OnLetterButtonClicked(MonsterLetter.D));

            if (startGameButton != null) startGameButton.onClick.AddListener(OnStartGameClicked);
            if (retryButton != null) retryButton.onClick.AddListener(OnRetryClicked);
        }

        /// <summary>
        /// 显示开始面板
        /// </summary>
        public void ShowStartPanel()
        {
            // Each Show method sets all three panels explicitly, so the result does not depend on
            // which panel was visible before.
            if (startPanel != null) startPanel.SetActive(true);
            if (gamePanel != null) gamePanel.SetActive(false);
            if (gameOverPanel != null) gameOverPanel.SetActive(false);
        }

        /// <summary>
        /// 显示游戏主面板
        /// </summary>
        public void ShowGamePanel()
        {
            if (startPanel != null) startPanel.SetActive(false);
            if (gamePanel != null) gamePanel.SetActive(true);
            if (gameOverPanel != null) gameOverPanel.SetActive(false);
        }

        /// <summary>
        /// 显示游戏失败面板
        /// </summary>
        public void ShowGameOverPanel()
        {
            if (startPanel != null) startPanel.SetActive(false);
            if (gamePanel != null) gamePanel.SetActive(false);
            if (gameOverPanel != null) gameOverPanel.SetActive(true);
        }

        /// <summary>
        /// 更新分数文字
        /// </summary>
        public void UpdateScoreText(int score)
        {
            // The score is shown as a bare number, for example 120 becomes "120".
            string text = $"{score}";
            // Both text components are updated when both are assigned.
            if (scoreTextTMP != null)
            {
                scoreTextTMP.text = text;
            }

            if (scoreTextUGUI != null)
            {
                scoreTextUGUI.text = text;
            }
        }

        /// <summary>
        /// 字母按钮被点击时的统一回调
        /// </summary>
        private void OnLetterButtonClicked(MonsterLetter letter)
        {
            // If no game manager instance exists, the click is silently ignored.
            if (bwcbGameManager.Instance != null)
            {
                bwcbGameManager.Instance.OnLetterButtonClicked(letter);
            }
        }

        /// <summary>
        /// 开始按钮点击
        /// </summary>
        private void OnStartGameClicked()
        {
            // Starting the game, including any reset, is left entirely to the manager's StartGame.
            if (bwcbGameManager.Instance != null)
            {
                bwcbGameManager.Instance.StartGame();
            }
        }

        /// <summary>
        /// 失败面板中的重新开始/返回按钮点击
        /// </summary>
        private void OnRetryClicked()
        {
            // Retry calls the same StartGame as the start button, so a retry goes through the same
            // reset path as a first start.
            if (bwcbGameManager.Instance != null)
            {
                // 这里选择直接重新开始游戏
                bwcbGameManager.Instance.StartGame();
            }
        }
    }
}
