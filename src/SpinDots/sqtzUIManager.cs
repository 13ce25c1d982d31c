using UnityEngine;
using UnityEngine.UI;

namespace SpinDots
{
    /// <summary>
    /// Shows and hides screen panels in response to game-state and score events; the text fields
    /// are refreshed from the managers every frame.
    /// </summary>
    public class sqtzUIManager : MonoBehaviour
    {
        #region FIELDS

        // Object references
        [Header("Object References")]
        public GameObject mainCanvas;
        public GameObject characterSelectionUI;
        public GameObject header;
        public GameObject title;
        public Text score;        // Text showing game score
        public Text bestScore;    // Text showing best score
        public Text coinText;     // Text showing number of coins
        public GameObject newBestScore;
        public GameObject playBtn;
        public GameObject restartBtn;
        public GameObject menuButtons;
        
        // 游戏说明
        [Header("游戏说明")]
        public GameObject gameplayInstructions;  // 游戏说明面板

        // Animator of Text Score (Score)
        private Animator scoreAnimator;

        #endregion
        #region MONOBEHAVIOR METHODS

        // OnEnable() runs when the object becomes enabled/active
        void OnEnable()
        {
            // Register game state changed event
            sqtzGameManager.GameStateChanged += GameManager_GameStateChanged;

            // Register score updated event
            sqtzScoreManager.ScoreUpdated += OnScoreUpdated;
        }

        // OnDisable() runs when the object becomes disabled/inactive
        void OnDisable()
        {
            // Unregister game state changed event
            sqtzGameManager.GameStateChanged -= GameManager_GameStateChanged;

            // Unregister score updated event
            sqtzScoreManager.ScoreUpdated -= OnScoreUpdated;
        }

        #endregion
        #region CUSTOM METHODS

        // Start() runs on the first frame before Update()
        void Start()
        {
            // Get score GameObject's Animator component
            scoreAnimator = score.GetComponent<Animator>();

            // Reset all object references
            Reset();

            // Show start UI
            ShowStartUI();
        }

        
        // Update() runs once per frame
        void Update()
        {
            // Update score text value
            score.text = sqtzScoreManager.Instance.Score.ToString();

            // Update best score text value
            bestScore.text = sqtzScoreManager.Instance.HighScore.ToString();

            // Update number of coins text value
            coinText.text = sqtzCoinManager.Instance.Coins.ToString();
        }

        // Manage UI once the game state has changed
        void GameManager_GameStateChanged(GameState newState, GameState oldState)
        {
            // PreGameOver deliberately leaves the screen unchanged. GameOver shows its screen
            // after one second through Invoke by method name, so renaming ShowGameOverUI breaks
            // that call without a compile error.
            if (newState == GameState.Playing)
            {
                // Show GUI
                ShowGameUI();
            }
            else if (newState == GameState.PreGameOver)
            {
            }
            else if (newState == GameState.GameOver)
            {
                // Show GameOver GUI after some delay
                Invoke("ShowGameOverUI", 1f);
            }
        }

        // New score value event
        void OnScoreUpdated(int newScore)
        {
            // Play score animation
            scoreAnimator.Play("NewScore");
        }

        // Reset all object references
        void Reset()
        {
            // The name matches Unity's editor Reset message, so the editor also calls this when
            // the component is added or reset.
            mainCanvas.SetActive(true);
            characterSelectionUI.SetActive(false);
            header.SetActive(false);
            title.SetActive(false);
            score.gameObject.SetActive(false);
            newBestScore.SetActive(false);
            playBtn.SetActive(false);
            menuButtons.SetActive(false);
            
            // 初始化游戏说明
            if (gameplayInstructions != null)
            {
                gameplayInstructions.SetActive(false);
            }
        }

        // Method with start button event to play the game
        public void StartGame()
        {
            sqtzGameManager.Instance.StartGame();
        }

        // Method with some event to end the game
        public void EndGame()
        {
            sqtzGameManager.Instance.GameOver();
        }

        // Method with restart button event to restart the game
        public void RestartGame()
        {
            sqtzGameManager.Instance.RestartGame(0.2f);
        }


        // Show start UI
        public void ShowStartUI()
        {
            header.SetActive(true);
            title.SetActive(true);
            playBtn.SetActive(true);
            // restartBtn is hidden only here, because Reset does not touch it.
            restartBtn.SetActive(false);
            menuButtons.SetActive(true);
            
            // 显示游戏说明
            if (gameplayInstructions != null)
            {
                gameplayInstructions.SetActive(true);
            }
        }

        // Show Game UI
        public void ShowGameUI()
        {
            header.SetActive(true);
            title.SetActive(false);
            score.gameObject.SetActive(true);
            playBtn.SetActive(false);
            menuButtons.SetActive(false);
            
            // 游戏进行时隐藏说明
            if (gameplayInstructions != null)
            {
                gameplayInstructions.SetActive(false);
            }
        }

        /// <summary>
        /// The new-best marker shows only when the score manager reports a new high score. The
        /// instructions panel is not touched here, so it stays hidden from ShowGameUI.
        /// </summary>
        public void ShowGameOverUI()
        {
            header.SetActive(true);
            title.SetActive(false);
            score.gameObject.SetActive(true);
            newBestScore.SetActive(sqtzScoreManager.Instance.HasNewHighScore);
            playBtn.SetActive(false);
            restartBtn.SetActive(true);
            menuButtons.SetActive(true);
        }
        
        // Show Character Selection Scene
        public void ShowCharacterSelectionScene()
        {
            // The main canvas and the character selection screen are shown one at a time, never
            // together.
            mainCanvas.SetActive(false);
            characterSelectionUI.SetActive(true);
        }
        
        // Close Character Selection Scene and Show MainScene
        public void CloseCharacterSelectionScene()
        {
            mainCanvas.SetActive(true);
            characterSelectionUI.SetActive(false);
        }

        // Button Click Sound
        public void ButtonClickSound()
        {
            sqtzUtilities.ButtonClickSound();
        }
        
        // 返回主场景（退出游戏）
        public void ReturnToMainScene()
        {
            // The click sound is requested before the scene changes.
            ButtonClickSound();
            
            if (sqtzSceneManager.Instance != null)
            {
                sqtzSceneManager.Instance.ReturnToMainScene();
            }
            else
            {
                // The fallback uses the literal "MainScene" rather than the scene manager's
                // serialized name, and it skips CleanupScene.
                sqtzUtilities.GoToScene("MainScene");
            }
        }
        
        // 退出游戏
        public void QuitGame()
        {
            ButtonClickSound();
            // This quits without calling CleanupScene; cleanup on exit then depends on the scene
            // manager's Application.quitting handler.
            Application.Quit();
        }
        
        // 手动触发场景清理（用于测试或特殊情况）
        public void ManualCleanup()
        {
            // Does nothing when no scene manager instance exists.
            if (sqtzSceneManager.Instance != null)
            {
                sqtzSceneManager.Instance.CleanupScene();
            }
        }

        #endregion
    }
}
