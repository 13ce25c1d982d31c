/*
 * Runs rounds of a climbing game in which the view never moves: when the ball rises above
 * scrollLine, the ball and every ring shift down by the excess, so the world scrolls instead.
 * Start records starting positions, and ResetRound restores them and freezes the ball's physics
 * until the first tap that is not over UI. After that, ScrollAndScore runs each frame, scoring one
 * point per ring that drops below the ball and moving rings that fall below -ringSpacing back to
 * the top of the stack. Once Player sets gameOver, Update calls EndRound a single time, guarded by
 * roundEnded, to stop the ball and save the best score.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace RainbowJump.Scripts
{
    /// <summary>
    /// Runs a round. The first tap off the UI starts it; while the ball climbs past the middle the ball and the
    /// rings scroll down, each ring whose centre the ball rises past scores one, and the score raises the
    /// difficulty (and so the rings' speed). Player sets gameOver; the round then stops and the best score is saved.
    /// </summary>
    public class Manager : MonoBehaviour
    {
        // 游戏结束标记(由Player设置)
        public bool gameOver;

        [Header("对象引用")]
        public Player player;
        /// <summary>
        /// Recycling in ScrollAndScore relies on these rings being evenly spaced by ringSpacing, so
        /// that moving one up by ringSpacing times the count lands it just above the top ring.
        /// </summary>
        public Transform[] rings; // 旋转圆环(自下而上)
        public float ringSpacing = 8f; // 圆环间距
        public float scrollLine = 0f; // 小球高于此线时画面上移

        [Header("界面")]
        public Text scoreText;
        public Text bestScoreText;
        public GameObject startTip; // 点击开始提示
        public GameObject gameOverPanel;
        public Text finalScoreText;
        public Button restartButton;

        [Header("音效")]
        public AudioSource audioSource;
        public AudioClip tapSound;
        public AudioClip deathSound;
        public AudioClip buttonSound;

        private const string BestScoreKey = "RainbowJumpBestScore";
        private int score;
        private bool started;
        private bool roundEnded;
        private Vector3 playerStart;
        /// <summary>
        /// ringStarts and ringPassed run parallel to rings and are sized once in Start, so the
        /// rings array must keep its length afterward.
        /// </summary>
        private Vector3[] ringStarts;
        private bool[] ringPassed;

        void Start()
        {
            playerStart = player.transform.position;
            ringStarts = new Vector3[rings.Length];
            ringPassed = new bool[rings.Length];
            for (int i = 0; i < rings.Length; i++) ringStarts[i] = rings[i].position;
            if (restartButton != null) restartButton.onClick.AddListener(RestartGame);
            ResetRound();
        }

        void Update()
        {
            if (!started)
            {
                // 点击屏幕(不在UI上)开始, 同一次点击也让小球起跳
                if (Input.GetMouseButtonDown(0) && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
                {
                    started = true;
                    // Turning on simulation hands the ball to physics; until now it hangs at its
                    // start position.
                    player.rb.simulated = true;
                    startTip.SetActive(false);
                }
                return;
            }
            if (gameOver)
            {
                // roundEnded makes EndRound run only once, even though gameOver stays true until
                // RestartGame.
                if (!roundEnded) EndRound();
                return;
            }
            ScrollAndScore();
        }

        void ScrollAndScore()
        {
            // 小球越过中线时, 小球和圆环一起下移
            float excess = player.transform.position.y - scrollLine;
            // Example: with the ball at y 1.3 and scrollLine 0, the ball and all rings move down
            // 1.3, which leaves the ball exactly on the line.
            if (excess > 0f)
            {
                player.transform.position -= Vector3.up * excess;
                foreach (var ring in rings) ring.position -= Vector3.up * excess;
            }
            for (int i = 0; i < rings.Length; i++)
            {
                // Scoring runs after the scroll. The passed flag keeps a ring from counting again
                // on later frames.
                if (!ringPassed[i] && rings[i].position.y < player.transform.position.y)
                {
                    ringPassed[i] = true;
                    score++;
                    scoreText.text = "分数: " + score;
                }
                // 移出屏幕下方的圆环放回最上方
                if (rings[i].position.y < -ringSpacing)
                {
                    // Example with 4 rings 8 apart: a ring at -8.2 moves to 23.8, one spacing
                    // above the highest ring at 15.8. Clearing its flag lets it score again.
                    rings[i].position += Vector3.up * ringSpacing * rings.Length;
                    ringPassed[i] = false;
                }
            }
        }

        void EndRound()
        {
            roundEnded = true;
            player.rb.simulated = false;
            // Taking the maximum keeps a worse round from lowering the stored best.
            int best = Mathf.Max(score, PlayerPrefs.GetInt(BestScoreKey, 0));
            PlayerPrefs.SetInt(BestScoreKey, best);
            PlayerPrefs.Save();
            finalScoreText.text = "得分: " + score;
            bestScoreText.text = "最高分: " + best;
            gameOverPanel.SetActive(true);
        }

        /// <summary>
        /// 重新开始: 小球和圆环回到起点, 等待点击开始
        /// </summary>
        public void RestartGame()
        {
            PlayButtonSound();
            // gameOver is cleared before ResetRound so the next Update sees a fresh, unstarted
            // round.
            gameOver = false;
            ResetRound();
            player.ResetPlayer();
        }

        void ResetRound()
        {
            score = 0;
            started = false;
            roundEnded = false;
            player.transform.position = playerStart;
            // Freezes the ball until the start tap turns simulation back on.
            player.rb.simulated = false;
            for (int i = 0; i < rings.Length; i++)
            {
                rings[i].position = ringStarts[i];
                ringPassed[i] = false;
            }
            scoreText.text = "分数: 0";
            bestScoreText.text = "最高分: " + PlayerPrefs.GetInt(BestScoreKey, 0);
            gameOverPanel.SetActive(false);
            startTip.SetActive(true);
        }

        /// <summary>
        /// 难度系数: 0.5 起, 每得一分加 0.1, 最高 1.5
        /// </summary>
        public float GetDifficultyMultiplier()
        {
            // Example: a score of 3 gives 0.8; from a score of 10 on the value stays at 1.5.
            return Mathf.Clamp(0.5f + score * 0.1f, 0.5f, 1.5f);
        }

        public void PlayTapSound()
        {
            // The tap sound is suppressed once the round has ended.
            if (!gameOver) PlaySound(tapSound);
        }

        public void PlayDeathSound()
        {
            PlaySound(deathSound);
        }

        public void PlayButtonSound()
        {
            PlaySound(buttonSound);
        }

        void PlaySound(AudioClip clip)
        {
            // Does nothing when the source or the clip is unassigned.
            if (audioSource != null && clip != null) audioSource.PlayOneShot(clip);
        }
    }
}
