/*
 * Runs a round of the castle defence game. Start shows the start panel and keeps the spawner off.
 * StartGame resets the score, play time, spawner and castle, turns the spawner on and starts the
 * music. GameOver stops the monsters and shows the game-over panel. While a round is playing,
 * Update moves the spawn interval and monster speed from their start values to their hardest
 * values over difficultyGrowTime. Letter clicks are sent to the spawner to kill one matching
 * monster, and each kill adds one point. Other scripts reach the manager through the static
 * Instance.
 */
using UnityEngine;

namespace BaoweiChengbao
{
    /// <summary>
    /// 游戏总管理器
    /// - 管理游戏开始 / 游戏中 / 游戏失败三个阶段
    /// - 维护分数、难度值
    /// - 响应按钮点击事件，驱动怪兽对应字母的消灭逻辑
    /// - 协调 UI、怪兽生成器、城堡脚本、音效管理器
    /// </summary>
    public class bwcbGameManager : MonoBehaviour
    {
        [Header("核心引用")]
        [Tooltip("怪兽生成器脚本引用")]
        public bwcbMonsterSpawner monsterSpawner;

        [Tooltip("城堡脚本引用（负责受击与闪烁逻辑，位于 UI 里也无妨）")]
        public bwcbCastle castle;

        [Tooltip("城堡在世界坐标中的目标，用于怪兽移动与判定，建议放在场景中心 (0,0,0)")]
        public Transform castleWorldTarget;

        [Tooltip("UI 管理器引用")]
        public bwcbUIManager uiManager;

        [Tooltip("音频管理器引用")]
        public bwcbAudioManager audioManager;

        [Header("难度相关参数")]
        [Tooltip("游戏开始时的怪兽生成间隔（秒）")]
        public float startSpawnInterval = 2.0f;

        [Tooltip("游戏最难时的怪兽生成间隔（秒），值越小越难")]
        public float minSpawnInterval = 0.6f;

        [Tooltip("游戏开始时怪兽的基础移动速度")]
        public float startMonsterSpeed = 1.5f;

        [Tooltip("游戏最难时怪兽的基础移动速度")]
        public float maxMonsterSpeed = 4.0f;

        [Tooltip("难度从 0 到 1 所需的时间（秒），时间越短难度上升越快")]
        public float difficultyGrowTime = 120f;

        /// <summary>
        /// 单例引用，方便 UI / 怪兽 / 城堡之间通信
        /// 每个 Baowei 场景各自一份实例，互不影响
        /// </summary>
        public static bwcbGameManager Instance { get; private set; }

        /// <summary>
        /// 当前分数
        /// </summary>
        public int Score { get; private set; }

        /// <summary>
        /// 是否处于“进行中”的游戏状态
        /// </summary>
        public bool IsPlaying { get; private set; }

        /// <summary>
        /// Seconds since StartGame, counted only while IsPlaying; this value drives the difficulty
        /// ramp.
        /// </summary>
        private float _playTime;

        private void Awake()
        {
            // A second manager destroys its whole GameObject, so any other components on that
            // object go with it, and the first manager keeps Instance.
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }

            Instance = this;
        }

        private void Start()
        {
            IsPlaying = false;
            Score = 0;
            _playTime = 0f;

            if (uiManager != null)
            {
                uiManager.ShowStartPanel();
                uiManager.UpdateScoreText(Score);
            }

            if (monsterSpawner != null)
            {
                // The spawner stays off until StartGame, so no monsters appear behind the start
                // panel.
                monsterSpawner.enabled = false;
            }
        }

        private void Update()
        {
            if (!IsPlaying)
            {
                return;
            }

            _playTime += Time.deltaTime;

            // Example with the defaults: after 60 s of a 120 s grow time, progress is 0.5, which
            // gives an interval of 1.3 s and a speed of 2.75. After 120 s both values stay at
            // their limits. The Max(1) keeps a zero or negative grow time from dividing by zero,
            // and full difficulty then arrives after one second.
            float progress = Mathf.Clamp01(_playTime / Mathf.Max(1f, difficultyGrowTime));
            float currentInterval = Mathf.Lerp(startSpawnInterval, minSpawnInterval, progress);
            float currentSpeed = Mathf.Lerp(startMonsterSpeed, maxMonsterSpeed, progress);

            if (monsterSpawner != null)
            {
                // These values are written every frame during a round, so any value set on the
                // spawner elsewhere is overwritten.
                monsterSpawner.spawnInterval = currentInterval;
                monsterSpawner.monsterBaseSpeed = currentSpeed;
            }
        }

        public void StartGame()
        {
            IsPlaying = true;
            Score = 0;
            _playTime = 0f;

            if (uiManager != null)
            {
                uiManager.ShowGamePanel();
                uiManager.UpdateScoreText(Score);
            }

            if (monsterSpawner != null)
            {
                monsterSpawner.enabled = true;
                monsterSpawner.ResetSpawner();
            }

            if (castle != null)
            {
                castle.ResetCastle();
            }

            if (audioManager != null)
            {
                audioManager.PlayBgm();
            }
        }

        public void OnLetterButtonClicked(MonsterLetter letter)
        {
            // Clicks outside a round do nothing, not even the click sound.
            if (!IsPlaying)
            {
                return;
            }

            if (audioManager != null)
            {
                audioManager.PlayButtonClick();
            }

            bool killed = false;
            if (monsterSpawner != null)
            {
                killed = monsterSpawner.KillOneMonsterByLetter(letter);
            }

            // A click that matches no monster plays only the click sound and adds no score.
            if (killed)
            {
                if (audioManager != null)
                {
                    audioManager.PlayKillMonster();
                }

                AddScore(1);
            }
        }

        private void AddScore(int value)
        {
            Score += value;
            if (uiManager != null)
            {
                uiManager.UpdateScoreText(Score);
            }
        }

        public void OnCastleHit(int hitCount)
        {
            if (!IsPlaying)
            {
                return;
            }
        }

        public void GameOver()
        {
            // This guard makes repeated calls, such as from castle hits after the third, run the
            // shutdown only once.
            if (!IsPlaying)
            {
                return;
            }

            IsPlaying = false;

            if (monsterSpawner != null)
            {
                monsterSpawner.StopAllMonsters();
                monsterSpawner.enabled = false;
            }

            if (uiManager != null)
            {
                uiManager.ShowGameOverPanel();
            }

            if (audioManager != null)
            {
                audioManager.PlayGameOver();
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears Instance, so destroying a rejected duplicate
            // leaves the real manager reachable.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
