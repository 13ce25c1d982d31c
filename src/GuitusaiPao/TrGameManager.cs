/*
 * Runs one round-based game: a theme picked from the menu decides which sprite set is used,
 * StartGame spawns a turtle and a rabbit and starts the obstacle spawner, and a round ends after
 * three obstacle hits, when TrRabbit reaches the turtle, or on Escape. A single Instance lets
 * obstacles, popups, the spawner and the rabbit call back into it for scoring, pooled objects and
 * game over. Obstacles and score popups are made up front in Start and reused by deactivating and
 * re-enqueuing them instead of destroying them. currentState gates input and hit handling, and
 * each change into or out of Playing toggles the same panels, score text and mobile buttons.
 */
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace GuitusaiPao
{
    public class TrGameManager : MonoBehaviour
    {
        /// <summary>
        /// Set by the first manager to wake; any later copy destroys its own GameObject in Awake,
        /// so other scripts always reach this one through it.
        /// </summary>
        public static TrGameManager Instance { get; private set; }

        /// <summary>
        /// Starts as Menu, the enum's first value, unless set in the Inspector; the move handlers,
        /// OnTurtleHitObstacle and the Escape handler all branch on it, and TrRabbit only moves
        /// while it is Playing.
        /// </summary>
        public GameState currentState;
        /// <summary>
        /// Read by GetCurrentThemeSprites; any value other than LeftEye gives the right-eye set.
        /// </summary>
        public GameTheme currentTheme;

        [SerializeField] private ThemeSprites leftEyeTheme;
        [SerializeField] private ThemeSprites rightEyeTheme;

        [Header("UI Elements")]
        [SerializeField] private GameObject menuPanel;
        [SerializeField] private GameObject startPanel;
        [SerializeField] private GameObject gameOverPanel;
        [SerializeField] private Button leftEyeButton;
        [SerializeField] private Button rightEyeButton;
        [SerializeField] private Button startGameButton;
        [SerializeField] private Button restartButton;
        [SerializeField] private TextMeshProUGUI scoreText;

        [Header("Mobile Control Buttons")]
        [SerializeField] private Button moveUpButton;
        [SerializeField] private Button moveDownButton;

        [Header("Game Objects")]
        [SerializeField] private GameObject turtlePrefab;
        [SerializeField] private GameObject rabbitPrefab;
        [SerializeField] private GameObject obstaclePrefab;
        [SerializeField] private GameObject _scorePopupPrefab;

        [Header("Audio")]
        [SerializeField] private AudioClip scoreSound;
        [SerializeField] private AudioClip hitSound;

        [Header("Background")]
        [SerializeField] private SpriteRenderer trackBackground;

        [SerializeField] private TrObstacleSpawner obstacleSpawner;

        /// <summary>
        /// Number of obstacles and popups made up front in InitializeObjectPools; the queues are
        /// not capped at this size, because an empty pool falls back to Instantiate and every
        /// returned object is enqueued.
        /// </summary>
        private const int POOL_SIZE = 10;
        /// <summary>
        /// Holds inactive obstacles; GetObstacleFromPool activates one on the way out and
        /// ReturnObstacleToPool deactivates it on the way in.
        /// </summary>
        private Queue<GameObject> obstaclePool = new Queue<GameObject>();
        private Queue<GameObject> scorePopupPool = new Queue<GameObject>();

        /// <summary>
        /// Turtle and rabbit of the current round, destroyed by CleanupGameObjects and replaced by
        /// SpawnGameObjects.
        /// </summary>
        private GameObject currentTurtle;
        private GameObject currentRabbit;
        private TrRabbit rabbitScript;
        private TrTurtle turtleScript;
        private int score;
        /// <summary>
        /// Obstacle hits this round; OnTurtleHitObstacle ends the game when it reaches 3.
        /// </summary>
        private int hitCount;

        private AudioSource audioSource;

        public GameObject scorePopupPrefab
        {
            get { return _scorePopupPrefab; }
        }

        /// <summary>
        /// Only the first manager keeps itself. It adds an AudioSource when none is attached so the
        /// PlayOneShot calls in AddScore and OnTurtleHitObstacle have one, and creates a
        /// TrScreenAdapter here so SetupCamera in Start finds it.
        /// </summary>
        private void Awake()
        {
            if (Instance == null)
            {
                Instance = this;
                audioSource = GetComponent<AudioSource>();
                if (audioSource == null)
                {
                    audioSource = gameObject.AddComponent<AudioSource>();
                }

                EnsureScreenAdapter();
            }
            else
            {
                Destroy(gameObject);
            }
        }

        /// <summary>
        /// Start runs after every Awake, so the screen adapter exists before SetupCamera
        /// recalculates it; the pools are filled once here and reused across rounds.
        /// </summary>
        private void Start()
        {
            InitializeUI();
            SetupCamera();
            InitializeObjectPools();
        }

        private void EnsureScreenAdapter()
        {
            if (TrScreenAdapter.Instance == null)
            {
                GameObject adapter = new GameObject("TrScreenAdapter");
                adapter.AddComponent<TrScreenAdapter>();
            }
        }

        private void InitializeObjectPools()
        {
            // Each pass adds one of each object, so with both prefabs set each queue starts with
            // 10 inactive objects; a missing prefab leaves its queue empty.
            for (int i = 0; i < POOL_SIZE; i++)
            {
                if (obstaclePrefab != null)
                {
                    GameObject obstacle = Instantiate(obstaclePrefab);
                    obstacle.SetActive(false);
                    obstaclePool.Enqueue(obstacle);
                }

                if (_scorePopupPrefab != null)
                {
                    GameObject popup = Instantiate(_scorePopupPrefab);
                    popup.SetActive(false);
                    scorePopupPool.Enqueue(popup);
                }
            }
        }

        /// <summary>
        /// Listeners are added once, from Start, so restarting never stacks handlers. The mobile
        /// move buttons stay hidden until StartGame shows them.
        /// </summary>
        private void InitializeUI()
        {
            menuPanel.SetActive(true);
            startPanel.SetActive(false);
            gameOverPanel.SetActive(false);
            scoreText.gameObject.SetActive(false);

            leftEyeButton.onClick.AddListener(() => SetTheme(GameTheme.LeftEye));
            rightEyeButton.onClick.AddListener(() => SetTheme(GameTheme.RightEye));
            startGameButton.onClick.AddListener(StartGame);
            restartButton.onClick.AddListener(RestartGame);

            if (moveUpButton != null)
            {
                moveUpButton.onClick.AddListener(OnMoveUpClicked);
                moveUpButton.gameObject.SetActive(false);
            }

            if (moveDownButton != null)
            {
                moveDownButton.onClick.AddListener(OnMoveDownClicked);
                moveDownButton.gameObject.SetActive(false);
            }
        }

        /// <summary>
        /// Ignored outside Playing or before a turtle is spawned, so a press after game over does
        /// nothing.
        /// </summary>
        public void OnMoveUpClicked()
        {
            if (currentState == GameState.Playing && turtleScript != null)
            {
                turtleScript.MoveUp();
            }
        }

        public void OnMoveDownClicked()
        {
            if (currentState == GameState.Playing && turtleScript != null)
            {
                turtleScript.MoveDown();
            }
        }

        private void SetupCamera()
        {
            TrScreenAdapter.Instance?.RecalculateAdaptation();
        }

        /// <summary>
        /// Choosing a theme only moves from the menu panel to the start panel; its sprites are
        /// applied later, when StartGame spawns the characters and when obstacles are taken from
        /// the pool.
        /// </summary>
        private void SetTheme(GameTheme theme)
        {
            currentTheme = theme;
            menuPanel.SetActive(false);
            startPanel.SetActive(true);
        }

        /// <summary>
        /// Serves both the first round and restarts: it clears leftovers first, resets score and
        /// hit count, shows the score text and move buttons, spawns the characters, then resets the
        /// spawner's interval before starting it so each round begins at the base pace.
        /// </summary>
        public void StartGame()
        {
            CleanupGameObjects();

            currentState = GameState.Playing;
            menuPanel.SetActive(false);
            startPanel.SetActive(false);
            gameOverPanel.SetActive(false);
            scoreText.gameObject.SetActive(true);
            scoreText.text = "Score: 0";

            score = 0;
            hitCount = 0;

            if (moveUpButton != null)
                moveUpButton.gameObject.SetActive(true);

            if (moveDownButton != null)
                moveDownButton.gameObject.SetActive(true);

            SpawnGameObjects();

            if (obstacleSpawner != null)
            {
                obstacleSpawner.ResetDifficulty();
                obstacleSpawner.StartSpawning();
            }
        }

        /// <summary>
        /// Destroy takes effect at the end of the frame, so the old characters still exist briefly
        /// while SpawnGameObjects creates the new ones.
        /// </summary>
        private void CleanupGameObjects()
        {
            if (currentTurtle != null)
            {
                Destroy(currentTurtle);
            }

            if (currentRabbit != null)
            {
                Destroy(currentRabbit);
            }

            // FindGameObjectsWithTag and FindObjectsOfType return only active objects, so
            // obstacles and popups already sitting inactive in a queue are not enqueued a second
            // time; only those still on screen are returned.
            GameObject[] remainingObstacles = GameObject.FindGameObjectsWithTag("zhangai");

            foreach (GameObject obstacle in remainingObstacles)
            {
                ReturnObstacleToPool(obstacle);
            }

            TrScorePopup[] remainingPopups = FindObjectsOfType<TrScorePopup>();
            foreach (TrScorePopup popup in remainingPopups)
            {
                ReturnPopupToPool(popup.gameObject);
            }
        }

        private void SpawnGameObjects()
        {
            // All or nothing: if either prefab is missing, neither character is created.
            if (turtlePrefab == null || rabbitPrefab == null)
            {
                return;
            }

            // The turtle starts at x 0 and the rabbit 4 units behind at x -4, equal to TrRabbit's
            // MAX_DISTANCE of 4, so the rabbit does not drift forward until the gap grows past
            // that.
            Vector3 turtlePos = new Vector3(0, 1, 0);
            Vector3 rabbitPos = new Vector3(-4, 1, 0);

            currentTurtle = Instantiate(turtlePrefab, turtlePos, Quaternion.identity);
            currentRabbit = Instantiate(rabbitPrefab, rabbitPos, Quaternion.identity);

            ThemeSprites themeSprites = GetCurrentThemeSprites();
            if (themeSprites != null)
            {
                SetObjectSprite(currentTurtle, themeSprites.turtleSprite);
                SetObjectSprite(currentRabbit, themeSprites.rabbitSprite);
            }

            // The Player tag is how TrObstacle and TrRabbit find the turtle.
            currentTurtle.tag = "Player";

            rabbitScript = currentRabbit.GetComponent<TrRabbit>();
            turtleScript = currentTurtle.GetComponent<TrTurtle>();
        }

        private void SetObjectSprite(GameObject obj, Sprite sprite)
        {
            SpriteRenderer spriteRenderer = obj.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.sprite = sprite;
            }
        }

        /// <summary>
        /// Called by TrObstacle once per scoring obstacle. The popup appears one unit above the
        /// turtle, faces the same way as the main camera, and the coroutine returns it to the pool
        /// after 1 second.
        /// </summary>
        public void AddScore()
        {
            score++;
            if (scoreText != null)
            {
                scoreText.text = $"Score: {score}";
            }

            if (audioSource != null && scoreSound != null)
            {
                audioSource.PlayOneShot(scoreSound);
            }

            if (currentTurtle != null)
            {
                Vector3 scorePosition = currentTurtle.transform.position + Vector3.up;
                GameObject popup = GetPopupFromPool();
                if (popup != null)
                {
                    popup.transform.position = scorePosition;
                    popup.transform.forward = Camera.main.transform.forward;
                    popup.SetActive(true);
                    StartCoroutine(ReturnPopupAfterDelay(popup, 1f));
                }
            }
        }

        /// <summary>
        /// Hands out a queued popup while any remain, otherwise a fresh instance, or null when no
        /// prefab is set; the caller activates it.
        /// </summary>
        private GameObject GetPopupFromPool()
        {
            if (scorePopupPool.Count > 0)
            {
                return scorePopupPool.Dequeue();
            }
            return _scorePopupPrefab != null ? Instantiate(_scorePopupPrefab) : null;
        }

        private System.Collections.IEnumerator ReturnPopupAfterDelay(GameObject popup, float delay)
        {
            yield return new WaitForSeconds(delay);
            ReturnPopupToPool(popup);
        }

        /// <summary>
        /// Only a showing popup goes back, so the popup's own return and this coroutine's return
        /// enqueue it once.
        /// </summary>
        public void ReturnPopupToPool(GameObject popup)
        {
            if (popup != null && popup.activeSelf)
            {
                popup.SetActive(false);
                scorePopupPool.Enqueue(popup);
            }
        }

        /// <summary>
        /// Returns an active scene object, not the prefab asset: a pooled or new obstacle, with the
        /// current theme's obstacle sprite applied when one is set. It is null only when the pool
        /// is empty and no prefab is assigned.
        /// </summary>
        public GameObject GetCurrentObstaclePrefab()
        {
            GameObject obstacle = GetObstacleFromPool();
            if (obstacle != null)
            {
                ThemeSprites themeSprites = GetCurrentThemeSprites();
                if (themeSprites != null && themeSprites.obstacleSprite != null)
                {
                    SetObjectSprite(obstacle, themeSprites.obstacleSprite);
                }
                return obstacle;
            }
            return null;
        }

        private GameObject GetObstacleFromPool()
        {
            if (obstaclePool.Count > 0)
            {
                GameObject obj = obstaclePool.Dequeue();
                obj.SetActive(true);
                return obj;
            }
            // A new instance keeps whatever active state the prefab has and joins the queue only
            // once it is returned.
            return obstaclePrefab != null ? Instantiate(obstaclePrefab) : null;
        }

        /// <summary>
        /// Enqueues whatever it is given; the shown callers pass active obstacles: TrObstacle when
        /// one passes the left boundary, and CleanupGameObjects for those still on screen.
        /// </summary>
        public void ReturnObstacleToPool(GameObject obstacle)
        {
            if (obstacle != null)
            {
                obstacle.SetActive(false);
                obstaclePool.Enqueue(obstacle);
            }
        }

        /// <summary>
        /// Each hit during play sounds, makes the turtle blink and sends the rabbit forward.
        /// Example: hitCount goes 1, 2, 3, and GameOver runs on the third even if the rabbit has
        /// not reached the turtle.
        /// </summary>
        public void OnTurtleHitObstacle()
        {
            if (currentState != GameState.Playing)
                return;

            hitCount++;

            if (audioSource != null && hitSound != null)
            {
                audioSource.PlayOneShot(hitSound);
            }

            if (currentTurtle != null)
            {
                TrTurtle turtle = currentTurtle.GetComponent<TrTurtle>();
                turtle.StartBlinking();
            }

            if (rabbitScript != null)
            {
                rabbitScript.StartCatchup();
            }

            if (hitCount >= 3)
            {
                GameOver();
            }
        }

        /// <summary>
        /// Bound to the restart button in InitializeUI; StartGame clears the finished round's
        /// leftovers and begins a new one.
        /// </summary>
        private void RestartGame()
        {
            gameOverPanel.SetActive(false);
            StartGame();
        }

        /// <summary>
        /// Unity's legacy Input reports the Android back button as Escape, so this also handles the
        /// back button on mobile.
        /// </summary>
        private void Update()
        {
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                HandleBackButton();
            }
        }

        /// <summary>
        /// Back steps out one level: a running game ends, the game-over screen returns to the menu,
        /// and from the menu the app quits. The start panel shown after picking a theme still has
        /// state Menu, so Escape there also quits.
        /// </summary>
        private void HandleBackButton()
        {
            switch (currentState)
            {
                case GameState.Playing:
                    GameOver();
                    break;
                case GameState.GameOver:
                    BackToMenu();
                    break;
                case GameState.Menu:
                    Application.Quit();
                    break;
            }
        }

        /// <summary>
        /// Same cleanup as GameOver, but keeps the game-over panel hidden and shows the menu again
        /// so a new theme can be picked.
        /// </summary>
        private void BackToMenu()
        {
            currentState = GameState.Menu;
            CleanupGameObjects();
            
            startPanel.SetActive(false);
            gameOverPanel.SetActive(false);
            scoreText.gameObject.SetActive(false);
            

            if (moveUpButton != null)
                moveUpButton.gameObject.SetActive(false);
            
            if (moveDownButton != null)
                moveDownButton.gameObject.SetActive(false);

            menuPanel.SetActive(true);
            
            if (obstacleSpawner != null)
            {
                obstacleSpawner.StopSpawning();
            }
        }

        /// <summary>
        /// Public because TrRabbit calls it once it reaches the turtle. The score text is hidden,
        /// not reset; StartGame rewrites it. A second call while already over repeats the same
        /// hiding and cleanup.
        /// </summary>
        public void GameOver()
        {
            currentState = GameState.GameOver;
            gameOverPanel.SetActive(true);
            scoreText.gameObject.SetActive(false);

            if (moveUpButton != null)
                moveUpButton.gameObject.SetActive(false);
                
            if (moveDownButton != null)
                moveDownButton.gameObject.SetActive(false);

            CleanupGameObjects();
            
            if (obstacleSpawner != null)
            {
                obstacleSpawner.StopSpawning();
            }
        }

        private ThemeSprites GetCurrentThemeSprites()
        {
            return currentTheme == GameTheme.LeftEye ? leftEyeTheme : rightEyeTheme;
        }

        /// <summary>
        /// Forces a garbage collection when the app goes to the background; nothing happens on
        /// resume.
        /// </summary>
        private void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus)
            {
                System.GC.Collect();
            }
        }

        /// <summary>
        /// Serializable so each theme's three sprites can be filled in on leftEyeTheme and
        /// rightEyeTheme in the Inspector.
        /// </summary>
        [System.Serializable]
        public class ThemeSprites
        {
            public Sprite turtleSprite;
            public Sprite rabbitSprite;
            public Sprite obstacleSprite;
        }

        public enum GameState
        {
            Menu,
            Playing,
            GameOver
        }

        public enum GameTheme
        {
            LeftEye,
            RightEye
        }
    }
}
