/*
 * Singleton that runs the game's state machine: SetGameState stores the new state, and
 * OnGameStateChanged calls the handler that shows the matching panel, resets data or sets up the
 * level. StartLevel marks a level as endless when its number reaches the level manager's count,
 * clears the previous level's enemies and skills, then forces InGame so StartGame prepares the
 * player, grid and spawner. Victory raises the saved unlock level and, after 1.5 seconds, starts
 * the next level or falls back to level select. Setup runs one frame after Start: it loads
 * progress, fills missing references, hides every panel and forces MainMenu.
 */
using UnityEngine;
using System.Collections;

public class GyGameManager : MonoBehaviour
{
    [Header("游戏状态")]
    public GameState currentState = GameState.MainMenu;
    /// <summary>
    /// Set by StartLevel; endless runs never raise victory through CheckVictoryCondition and never
    /// unlock levels.
    /// </summary>
    public bool isEndlessMode = false;

    [Header("游戏设置")]
    public int playerMaxHealth = 100;
    public int minMatchCount = 3;

    [Header("当前关卡信息")]
    public int currentLevel = 1;
    /// <summary>
    /// Saved under the PlayerPrefs key "MaxUnlockedLevel"; LoadGameData never leaves it below 1.
    /// </summary>
    public int maxUnlockedLevel = 1;

    [Header("游戏数据")]
    public int currentScore = 0;
    /// <summary>
    /// Counts only unpaused InGame seconds; zeroed by ResetGameData.
    /// </summary>
    public float gameTime = 0f;

    [Header("引用组件")]
    public GyUIManager uiManager;
    public GyLevelManager levelManager;
    public GyPlayer player;
    public GyEnemySpawner enemySpawner;
    public GyMatchingSystem matchingSystem;
    public GyAudioManager audioManager;

    [Header("安卓适配组件")]
    public GyPerformanceManager performanceManager;
    public GyUIAdapter uiAdapter;

    /// <summary>
    /// Kept in step with Time.timeScale by PauseGame, ResumeGame and ResetGameData.
    /// </summary>
    public bool isPaused = false;

    /// <summary>
    /// Assigned by the first instance's Awake; every later copy destroys itself.
    /// </summary>
    public static GyGameManager Instance { get; private set; }

    public enum GameState
    {
        MainMenu,
        LevelSelect,
        InGame,
        Victory,
        GameOver
    }

    /// <summary>
    /// The first instance survives scene loads; a second GyGameManager in a loaded scene destroys
    /// its whole GameObject.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        StartCoroutine(DelayedInitializeGame());
    }

    /// <summary>
    /// Delays InitializeGame by one frame after Start.
    /// </summary>
    private IEnumerator DelayedInitializeGame()
    {
        yield return null;
        InitializeGame();
    }

    private void Update()
    {
        if (currentState == GameState.InGame && !isPaused)
        {
            gameTime += Time.deltaTime;
        }

        // Runs every frame, in every state and even while paused.
        HandleAndroidBackButton();
    }

    private void HandleAndroidBackButton()
    {
        // Unity reports the Android back button as Escape. The main menu quits, level select and
        // in-game go to the main menu, and both result screens go to level select.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (currentState)
            {
                case GameState.MainMenu:
                    QuitApplication();
                    break;
                case GameState.LevelSelect:
                    ReturnToMainMenu();
                    break;
                case GameState.Victory:
                case GameState.GameOver:
                    SetGameState(GameState.LevelSelect);
                    break;
                case GameState.InGame:
                    // ReturnToMainMenu also clears enemies and skills and restores timeScale, so a
                    // paused level can be left this way.
                    ReturnToMainMenu();
                    break;
            }
        }
    }

    private void QuitApplication()
    {
        Application.Quit();
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        // Only auto-pauses when the app goes to background mid-level; pauseStatus false is
        // ignored, so nothing here resumes on return.
        if (pauseStatus && currentState == GameState.InGame)
        {
            PauseGame();
        }
    }

    private void OnDestroy()
    {
        // A duplicate that destroyed itself in Awake never loaded data, so only the live instance
        // cleans up and saves.
        if (Instance == this)
        {
            CleanupGame();
        }
    }

    private void InitializeGame()
    {
        // Progress must load before the forced MainMenu state so later unlock checks see the saved
        // value.
        LoadGameData();
        InitializeComponentReferences();

        if (uiManager != null)
        {
            if (uiManager.startGamePanel != null)
                uiManager.startGamePanel.SetActive(false);
            if (uiManager.levelSelectPanel != null)
                uiManager.levelSelectPanel.SetActive(false);
            if (uiManager.gamePanel != null)
                uiManager.gamePanel.SetActive(false);
            if (uiManager.gameOverPanel != null)
                uiManager.gameOverPanel.SetActive(false);
            if (uiManager.victoryPanelObject != null)
                uiManager.victoryPanelObject.SetActive(false);
            if (uiManager.defeatPanelObject != null)
                uiManager.defeatPanelObject.SetActive(false);
        }
        else
        {
            Debug.LogError("uiManager仍为空！无法管理面板");
        }

        // Forced because currentState already starts as MainMenu, and an unforced call would
        // return early without showing the menu.
        SetGameState(GameState.MainMenu, true);

        if (audioManager != null)
        {
            audioManager.PlayBackgroundMusic();
        }
    }

    /// <summary>
    /// Inspector references take priority; only null ones are looked up. Performance manager and UI
    /// adapter are created on new GameObjects when none exist; the others may stay null, which
    /// their callers check.
    /// </summary>
    private void InitializeComponentReferences()
    {
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<GyUIManager>();
            if (uiManager == null)
                Debug.LogError("场景中没有找到GyUIManager组件！");
        }

        if (levelManager == null)
        {
            levelManager = FindObjectOfType<GyLevelManager>();
        }

        if (player == null)
        {
            player = FindObjectOfType<GyPlayer>();
        }

        if (enemySpawner == null)
        {
            enemySpawner = FindObjectOfType<GyEnemySpawner>();
        }

        if (audioManager == null)
        {
            audioManager = FindObjectOfType<GyAudioManager>();
        }

        if (matchingSystem == null)
        {
            matchingSystem = FindObjectOfType<GyMatchingSystem>();
        }

        if (performanceManager == null)
        {
            performanceManager = FindObjectOfType<GyPerformanceManager>();
            if (performanceManager == null)
            {
                GameObject perfManager = new GameObject("PerformanceManager");
                performanceManager = perfManager.AddComponent<GyPerformanceManager>();
            }
        }

        if (uiAdapter == null)
        {
            uiAdapter = FindObjectOfType<GyUIAdapter>();
            if (uiAdapter == null)
            {
                GameObject uiAdapterGO = new GameObject("UIAdapter");
                uiAdapter = uiAdapterGO.AddComponent<GyUIAdapter>();
            }
        }
    }

    private void LoadGameData()
    {
        // A missing key yields 1; a stored value below 1 is raised to 1 below.
        maxUnlockedLevel = PlayerPrefs.GetInt("MaxUnlockedLevel", 1);

        if (maxUnlockedLevel < 1)
        {
            maxUnlockedLevel = 1;
        }
    }

    /// <summary>
    /// Also available from the inspector context menu; saves at once.
    /// </summary>
    [ContextMenu("重置游戏进度")]
    public void ResetGameProgress()
    {
        maxUnlockedLevel = 1;
        PlayerPrefs.SetInt("MaxUnlockedLevel", 1);
        PlayerPrefs.Save();
    }

    private void SaveGameData()
    {
        PlayerPrefs.SetInt("MaxUnlockedLevel", maxUnlockedLevel);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// Same-state calls are ignored unless force is true, e.g. two deaths in a row raise GameOver
    /// once.
    /// </summary>
    public void SetGameState(GameState newState, bool force = false)
    {
        if (!force && currentState == newState)
        {
            return;
        }

        GameState previousState = currentState;
        currentState = newState;

        OnGameStateChanged(previousState, newState);
    }

    /// <summary>
    /// previousState is passed on but only newState picks the handler.
    /// </summary>
    private void OnGameStateChanged(GameState previousState, GameState newState)
    {
        switch (newState)
        {
            case GameState.MainMenu:
                ShowStartGameMenu();
                break;
            case GameState.LevelSelect:
                ShowLevelSelect();
                break;
            case GameState.InGame:
                StartGame();
                break;
            case GameState.Victory:
                OnGameVictory();
                break;
            case GameState.GameOver:
                OnGameOver();
                break;
        }
    }

    private void ShowStartGameMenu()
    {
        if (uiManager != null)
        {
            uiManager.ShowStartGamePanel();
        }
        else
        {
            Debug.LogError("uiManager为空！无法显示开始游戏面板");
        }

        // Returning to the menu also zeroes score and time and sets timeScale back to 1.
        ResetGameData();
    }

    private void ShowLevelSelect()
    {
        if (uiManager != null)
        {
            uiManager.ShowLevelSelectPanel();
        }
    }

    /// <summary>
    /// Order matters: data is reset before InitializeLevel so the new level starts from score 0 and
    /// an unpaused clock.
    /// </summary>
    private void StartGame()
    {
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }

        if (audioManager != null)
        {
            audioManager.PlayBackgroundMusic();
        }

        ResetGameData();
        InitializeLevel();
    }

    public void StartLevel(int levelNumber)
    {
        currentLevel = levelNumber;
        // Example: with a count of 5, levels 5 and above run endless waves while levels 1 to 4 run
        // their own waves.
        isEndlessMode = levelNumber >= levelManager.GetMaxLevelCount();

        ResetWorldForNewLevel();
        // Forced, so a restart while already InGame runs StartGame again and starts the waves anew.
        SetGameState(GameState.InGame, true);
    }

    /// <summary>
    /// Player and grid are reset here and again by InitializeLevel once the state becomes InGame.
    /// </summary>
    private void ResetWorldForNewLevel()
    {
        if (player != null)
        {
            player.InitializePlayer();
        }

        if (matchingSystem != null)
        {
            matchingSystem.InitializeGrid();
        }

        CleanupGameForNewLevel();
    }

    /// <summary>
    /// Endless mode starts open-ended waves; otherwise the spawner runs the waves of currentLevel.
    /// </summary>
    private void InitializeLevel()
    {
        if (player != null)
        {
            player.InitializePlayer();
        }

        if (matchingSystem != null)
        {
            matchingSystem.InitializeGrid();
        }

        if (enemySpawner != null)
        {
            if (isEndlessMode)
            {
                enemySpawner.StartEndlessMode();
            }
            else
            {
                enemySpawner.StartLevel(currentLevel);
            }
        }
    }

    private void OnGameVictory()
    {
        if (uiManager != null)
        {
            uiManager.ShowVictoryPanel();
        }

        if (audioManager != null)
        {
            audioManager.PlayVictorySound();
        }

        // Unlocks only when the cleared level is the newest unlocked one or beyond: clearing level
        // 3 with max 3 saves max 4, while replaying level 2 changes nothing.
        if (!isEndlessMode && currentLevel >= maxUnlockedLevel)
        {
            maxUnlockedLevel = currentLevel + 1;
            SaveGameData();
        }

        // The next level starts by itself after the victory panel has been shown for a while,
        // unless the player has left the victory panel by then.
        StartCoroutine(AutoStartNextLevelAfterVictory());
    }

    /// <summary>
    /// Spawning stops, but enemies already present are left in place.
    /// </summary>
    private void OnGameOver()
    {
        if (uiManager != null)
        {
            uiManager.ShowGameOverPanel();
        }

        if (enemySpawner != null)
        {
            enemySpawner.StopSpawning();
        }
    }

    private IEnumerator AutoStartNextLevelAfterVictory()
    {
        // WaitForSeconds uses scaled time, so a pause during this wait delays the advance.
        yield return new WaitForSeconds(1.5f);

        // Leaving the victory screen within the wait cancels the advance.
        if (currentState != GameState.Victory)
        {
            yield break;
        }

        // Normal mode moves to the next valid level, otherwise to level select; endless mode
        // always goes to level select.
        if (!isEndlessMode && levelManager != null)
        {
            if (levelManager.IsValidLevel(currentLevel + 1))
            {
                StartLevel(currentLevel + 1);
            }
            else
            {
                SetGameState(GameState.LevelSelect);
            }
        }
        else
        {
            SetGameState(GameState.LevelSelect);
        }
    }

    /// <summary>
    /// Time.timeScale 0 freezes scaled time and physics; the performance manager is told as well.
    /// </summary>
    public void PauseGame()
    {
        isPaused = true;
        Time.timeScale = 0f;

        if (performanceManager != null)
        {
            performanceManager.OnGamePause();
        }
    }

    public void ResumeGame()
    {
        isPaused = false;
        Time.timeScale = 1f;

        if (performanceManager != null)
        {
            performanceManager.OnGameResume();
        }
    }

    /// <summary>
    /// Time is restored first; StartLevel forces InGame, so this replays currentLevel even
    /// mid-level.
    /// </summary>
    public void RestartGame()
    {
        ResumeGame();
        StartLevel(currentLevel);
    }

    public void ReturnToMainMenu()
    {
        // A running level's waves, enemies and skills end here, so nothing keeps attacking on the
        // menu.
        CleanupGameForNewLevel();
        ResumeGame();
        SetGameState(GameState.MainMenu);
    }

    /// <summary>
    /// Does not exit the application; it prepares the performance manager and runs the same
    /// teardown as OnDestroy, including the save.
    /// </summary>
    public void QuitGame()
    {
        if (performanceManager != null)
        {
            performanceManager.PrepareForSceneChange();
        }

        CleanupGame();
    }

    /// <summary>
    /// Adds to the running total and pushes the new total to the UI; negative points lower the
    /// score.
    /// </summary>
    public void AddScore(int points)
    {
        currentScore += points;

        if (uiManager != null)
        {
            uiManager.UpdateScore(currentScore);
        }
    }

    private void ResetGameData()
    {
        currentScore = 0;
        gameTime = 0f;
        isPaused = false;
        Time.timeScale = 1f;
    }

    /// <summary>
    /// Victory is checked only when this is called, and only in normal mode once the spawner
    /// reports every enemy defeated.
    /// </summary>
    public void CheckVictoryCondition()
    {
        if (enemySpawner != null && !isEndlessMode && enemySpawner.AllEnemiesDefeated())
        {
            SetGameState(GameState.Victory);
        }
    }

    /// <summary>
    /// Unforced, so a repeated death while already GameOver does nothing.
    /// </summary>
    public void OnPlayerDeath()
    {
        SetGameState(GameState.GameOver);
    }

    /// <summary>
    /// Full teardown: stops this manager's coroutines, including a pending auto-advance, restores
    /// time, clears enemies, destroys every GySkillBase object, stops all audio and saves progress.
    /// </summary>
    private void CleanupGame()
    {
        StopAllCoroutines();

        Time.timeScale = 1f;

        if (enemySpawner != null)
        {
            enemySpawner.StopSpawning();
            enemySpawner.ClearAllEnemies();
        }

        GySkillBase[] skills = FindObjectsOfType<GySkillBase>();
        foreach (var skill in skills)
        {
            if (skill != null && skill.gameObject != null)
            {
                Destroy(skill.gameObject);
            }
        }

        if (audioManager != null)
        {
            audioManager.StopAllSounds();
        }

        SaveGameData();
    }

    /// <summary>
    /// Lighter than CleanupGame: coroutines keep running, music keeps playing because only effects
    /// stop, and nothing is saved.
    /// </summary>
    private void CleanupGameForNewLevel()
    {
        if (enemySpawner != null)
        {
            enemySpawner.StopSpawning();
            enemySpawner.ClearAllEnemies();
        }

        GySkillBase[] skills = FindObjectsOfType<GySkillBase>();
        foreach (var skill in skills)
        {
            if (skill != null && skill.gameObject != null)
            {
                Destroy(skill.gameObject);
            }
        }

        if (audioManager != null)
        {
            audioManager.StopEffectsOnly();
        }
    }

    /// <summary>
    /// Example: with max 3, levels 1 to 3 return true and level 4 returns false.
    /// </summary>
    public bool IsLevelUnlocked(int levelNumber)
    {
        return levelNumber <= maxUnlockedLevel;
    }

    public int GetCurrentLevel()
    {
        return currentLevel;
    }

    public bool IsEndlessMode()
    {
        return isEndlessMode;
    }

    public GameState GetCurrentState()
    {
        return currentState;
    }
}
