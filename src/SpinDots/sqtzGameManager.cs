/*
 * Runs the two-ball round as a singleton. While GameState is Playing, Update counts down a spawn
 * timer, places a random obstacle or gold prefab at the top of a random lane, and moves every
 * tracked object down at fallSpeed. An obstacle that crosses the player's height scores one point
 * through sqtzScoreManager, and an object that falls below -spawnY is destroyed. GameOver is
 * called from outside; it passes through PreGameOver and reaches GameOver half a second later.
 * RestartGame reloads the scene, and the static isRestart flag makes the new manager's Start begin
 * play at once. Every real state change is announced through GameStateChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 游戏管理器
    /// 管理游戏状态，从上方生成下落的障碍物和金币；障碍物越过双球即得一分
    /// </summary>
    public class sqtzGameManager : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake by the first manager; a second copy destroys its own GameObject, and
        /// OnDestroy clears the property only if it still points to this one.
        /// </summary>
        public static sqtzGameManager Instance { get; private set; }

        // 游戏状态变化事件（新状态，旧状态）
        public static event Action<GameState, GameState> GameStateChanged;

        // 重新开始时场景重新加载后直接进入游戏
        private static bool isRestart;

        private GameState gameState = GameState.Prepare;
        public GameState GameState
        {
            get { return gameState; }
            private set
            {
                // Setting the same state again does nothing, so subscribers get one event per real
                // change, with the new state first and then the old one.
                if (value == gameState) return;
                GameState oldState = gameState;
                gameState = value;
                GameStateChanged?.Invoke(value, oldState);
            }
        }

        [Header("对象引用")]
        public sqtzPlayerController player;
        public GameObject[] obstaclePrefabs;   // 障碍物（标签 Obstacle）
        public GameObject goldPrefab;          // 金币（标签 Gold）

        [Header("生成设置")]
        public float spawnInterval = 1.2f;     // 生成间隔（秒）
        public float fallSpeed = 3f;           // 下落速度
        public float spawnY = 6f;              // 生成高度
        public float[] lanes = { -1f, 0f, 1f }; // 生成的横向位置
        [Range(0f, 1f)] public float goldChance = 0.3f;

        /// <summary>
        /// Holds only what Spawn created. Entries destroyed or deactivated elsewhere, such as a
        /// collected coin, are dropped in Update instead of being moved.
        /// </summary>
        private readonly List<Transform> fallingObjects = new List<Transform>();
        private float spawnTimer;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
        }

        void Start()
        {
            if (isRestart)
            {
                isRestart = false;
                StartGame();
            }
        }

        void Update()
        {
            if (GameState != GameState.Playing) return;

            spawnTimer -= Time.deltaTime;
            if (spawnTimer <= 0f)
            {
                // StartGame zeroes the timer, so the first object spawns on the first Playing
                // frame and then one every spawnInterval seconds.
                spawnTimer = spawnInterval;
                Spawn();
            }

            // 下落；障碍物越过双球所在高度时得分，出屏后销毁
            float line = player.transform.position.y;
            // Walking backwards lets RemoveAt drop an entry without skipping the one after it.
            for (int i = fallingObjects.Count - 1; i >= 0; i--)
            {
                Transform t = fallingObjects[i];
                if (t == null || !t.gameObject.activeSelf)
                {
                    fallingObjects.RemoveAt(i);
                    continue;
                }
                float oldY = t.position.y;
                t.position += Vector3.down * fallSpeed * Time.deltaTime;
                // A point is scored only on the frame the obstacle passes from at or above the
                // line to below it, so each obstacle scores once. For example, with the line at 0,
                // oldY 0.02 and a step of 0.05, the new y is -0.03 and one point is added.
                if (t.CompareTag("Obstacle") && oldY >= line && t.position.y < line)
                {
                    sqtzScoreManager.Instance.AddScore(1);
                }
                // With spawnY 6, objects start at y 6 and are destroyed once they drop below -6.
                if (t.position.y < -spawnY)
                {
                    fallingObjects.RemoveAt(i);
                    Destroy(t.gameObject);
                }
            }
        }

        void Spawn()
        {
            // With goldChance 0.3, about three spawns in ten are gold. The integer Random.Range
            // excludes its upper bound, so every obstacle prefab and every lane can be picked.
            bool gold = UnityEngine.Random.value < goldChance;
            GameObject prefab = gold ? goldPrefab : obstaclePrefabs[UnityEngine.Random.Range(0, obstaclePrefabs.Length)];
            float x = lanes[UnityEngine.Random.Range(0, lanes.Length)];
            GameObject go = Instantiate(prefab, new Vector3(x, spawnY, 0f), Quaternion.identity);
            fallingObjects.Add(go.transform);
        }

        // 开始游戏
        public void StartGame()
        {
            spawnTimer = 0f;
            GameState = GameState.Playing;
        }

        // 撞上障碍：先进入 PreGameOver，片刻后结束
        public void GameOver()
        {
            // Only the first hit in a Playing round counts; later calls during PreGameOver or
            // GameOver return at once.
            if (GameState != GameState.Playing) return;
            GameState = GameState.PreGameOver;
            if (sqtzSoundManager.Instance != null)
            {
                sqtzSoundManager.Instance.PlaySound(sqtzSoundManager.Instance.gameOver);
            }
            StartCoroutine(CRGameOver());
        }

        IEnumerator CRGameOver()
        {
            yield return new WaitForSeconds(0.5f);
            GameState = GameState.GameOver;
        }

        // 延迟后重新加载本场景并直接开始
        public void RestartGame(float delay)
        {
            StartCoroutine(CRRestartGame(delay));
        }

        IEnumerator CRRestartGame(float delay)
        {
            yield return new WaitForSeconds(delay);
            // The flag is static, so it survives the reload and tells the new manager's Start to
            // call StartGame instead of waiting in Prepare.
            isRestart = true;
            if (sqtzSceneManager.Instance != null)
            {
                sqtzSceneManager.Instance.ReloadCurrentScene();
            }
            else
            {
                SceneManager.LoadScene(SceneManager.GetActiveScene().name);
            }
        }

        // 清理：停止协程和延迟调用，放开下落物的引用（可重复调用）
        public void CleanupGameManager()
        {
            // Stops a pending CRGameOver or CRRestartGame. The list is cleared, but the falling
            // objects themselves are not destroyed.
            StopAllCoroutines();
            CancelInvoke();
            fallingObjects.Clear();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
