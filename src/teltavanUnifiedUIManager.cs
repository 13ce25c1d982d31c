/*
 * Switches one scene between menu UI and gameplay UI by toggling root objects, resetting the
 * camera and showing or hiding panels. On Awake it registers a scene-local static instance. It
 * also creates child menu and game UI managers and fills their private panel fields by reflection.
 * SwitchToGamePlay starts the level manager from the game manager's pending load data. While
 * enabled, a static level-completed event starts a guarded coroutine that spawns a win effect and
 * then shows the completion panel. LoadNextLevel picks the next higher-numbered level in the
 * group, or announces that the group is finished.
 */
using System.Collections;
using System.Linq;
using DG.Tweening;
using Game;
using MainMenu;
using MyGame;
using UnityEngine;

public class teltavanUnifiedUIManager : MonoBehaviour
{
    public static teltavanUnifiedUIManager Instance { get; private set; }
    public teltavanUIState CurrentState => _currentState;
    public teltavanCategoriesPanel CategoriesPanel => _categoriesPanel;
    public teltavanLevelsPanel LevelsPanel => _levelsPanel;

    [Header("Menu UI Components")]
    [SerializeField] private GameObject _menuUIRoot;
    [SerializeField] private teltavanCategoriesPanel _categoriesPanel;
    [SerializeField] private teltavanLevelsPanel _levelsPanel;
    [SerializeField] private teltavanMenuPanel _menuPanel;

    [Header("Game UI Components")]
    [SerializeField] private GameObject _gameUIRoot;
    [SerializeField] private teltavanGamePlayPanel _gamePlayPanel;
    [SerializeField] private teltavanLevelCompletePanel _levelCompletePanel;
    [SerializeField] private GameObject _winEffect;

    [Header("Game Components")]
    [SerializeField] private teltavanLevelManager _levelManager;
    [SerializeField] private teltavanSharedUIManager _sharedUIManager;

    [Header("Camera")]
    [SerializeField] private Camera _mainCamera;
    
    /// <summary>
    /// Set to MainMenu by SwitchToMainMenu and ReturnToLevelSelection, and to GamePlay by
    /// SwitchToGamePlay. It is only read through CurrentState.
    /// </summary>
    private teltavanUIState _currentState;
    private teltavanMainMenuUIManager _menuUIManager;
    private teltavanGameUIManager _gameUIManager;
    /// <summary>
    /// Stops repeated LevelCompleted events from starting more than one completion sequence.
    /// SwitchToGamePlay and LoadNextLevel clear it.
    /// </summary>
    private bool _isLevelCompletedProcessing;
    
    /// <summary>
    /// Unlike teltavanSingleton, this instance is not kept across scene loads.
    /// </summary>
    private void Awake()
    {
        // A duplicate destroys itself before touching Instance or creating managers, so the
        // registered instance keeps its own children.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        Instance = this;
        InitializeUIManagers();
    }
    
    private void OnDestroy()
    {
        // Only the registered instance clears the reference. A destroyed duplicate therefore
        // cannot null out the live one.
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    private void Start()
    {
        SwitchToMainMenu();
    }
    
    private void InitializeUIManagers()
    {
        // The null checks keep a second call from creating extra child objects.
        if (_menuUIManager == null)
        {
            GameObject menuManagerGO = new GameObject("MainMenuUIManager");
            menuManagerGO.transform.SetParent(transform);
            _menuUIManager = menuManagerGO.AddComponent<teltavanMainMenuUIManager>();
            
            // GetField returns null when no field has that exact name. The checks below then skip
            // the assignment silently. Note that the categories panel is written into the field
            // named _gameModePanel.
            var menuManagerLevelsField = typeof(teltavanMainMenuUIManager).GetField("_levelsPanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var menuManagerGameModeField = typeof(teltavanMainMenuUIManager).GetField("_gameModePanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
            if (menuManagerLevelsField != null) menuManagerLevelsField.SetValue(_menuUIManager, _levelsPanel);
            menuManagerGameModeField?.SetValue(_menuUIManager, _categoriesPanel);
        }
        
        if (_gameUIManager == null)
        {
            GameObject gameManagerGO = new GameObject("GameUIManager");
            gameManagerGO.transform.SetParent(transform);
            _gameUIManager = gameManagerGO.AddComponent<teltavanGameUIManager>();
            
            // The same reflection injection is used for the game UI manager. Its level-complete
            // panel and win effect are the ones serialized here.
            var gameManagerLevelCompleteField = typeof(teltavanGameUIManager).GetField("_levelCompletePanel", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var gameManagerWinEffectField = typeof(teltavanGameUIManager).GetField("_winEffect", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            
            if (gameManagerLevelCompleteField != null) gameManagerLevelCompleteField.SetValue(_gameUIManager, _levelCompletePanel);
            gameManagerWinEffectField?.SetValue(_gameUIManager, _winEffect);
        }
    }
    
    public void SwitchToMainMenu()
    {
        _currentState = teltavanUIState.MainMenu;
        
        // Cancels any pending completion coroutine, so no win effect or completion panel appears
        // after leaving gameplay.
        StopAllCoroutines();
        
        if (_menuUIRoot != null) _menuUIRoot.SetActive(true);
        if (_gameUIRoot != null) _gameUIRoot.SetActive(false);
        
        if (_mainCamera != null)
        {
            _mainCamera.orthographic = true;
            // Uses the same camera values as ReturnToLevelSelection. Both menu entry points leave
            // the camera identical.
            _mainCamera.orthographicSize = 5f;
        }
        
        // Calls Show only when the panel is hidden, which avoids re-running its show logic.
        if (_categoriesPanel != null && !_categoriesPanel.Showing)
        {
            _categoriesPanel.Show();
        }
    }
    
    public void SwitchToGamePlay()
    {
        _currentState = teltavanUIState.GamePlay;
        
        StopAllCoroutines();
        
        if (_menuUIRoot != null) _menuUIRoot.SetActive(false);
        if (_gameUIRoot != null) _gameUIRoot.SetActive(true);
        
        // Each gameplay-irrelevant panel is hidden only if it is currently showing.
        if (_categoriesPanel != null && _categoriesPanel.Showing)
            _categoriesPanel.Hide();
            
        if (_levelsPanel != null && _levelsPanel.Showing)
            _levelsPanel.Hide();
            
        if (_levelCompletePanel != null && _levelCompletePanel.Showing)
            _levelCompletePanel.Hide();
        
        // Re-arms completion handling for the level about to start.
        _isLevelCompletedProcessing = false;
        
        // Runs after the panels are hidden. The level text is refreshed only after the level
        // manager has been initialized.
        InitializeLevelManager();
        
        if (_gamePlayPanel != null)
            _gamePlayPanel.UpdateLevelText();
    }
    
    public void ShowMainMenu()
    {
        SwitchToMainMenu();
    }
    
    /// <summary>
    /// Same as SwitchToMainMenu, except that it also hides the levels panel, so only the categories
    /// panel remains.
    /// </summary>
    public void ReturnToLevelSelection()
    {
        _currentState = teltavanUIState.MainMenu;
        
        StopAllCoroutines();
        
        if (_menuUIRoot != null) _menuUIRoot.SetActive(true);
        if (_gameUIRoot != null) _gameUIRoot.SetActive(false);
        
        if (_mainCamera != null)
        {
            _mainCamera.orthographic = true;
            _mainCamera.orthographicSize = 5f;
        }
        
        if (_levelsPanel != null && _levelsPanel.Showing)
        {
            _levelsPanel.Hide();
        }
        
        if (_categoriesPanel != null && !_categoriesPanel.Showing)
        {
            _categoriesPanel.Show();
        }
    }
    
    public void LoadNextLevel()
    {
        // Clears the guard before any early return below, so a later completion can still be
        // processed.
        _isLevelCompletedProcessing = false;
        
        if (_levelCompletePanel != null && _levelCompletePanel.Showing)
        {
            _levelCompletePanel.Hide();
        }
        
        if (teltavanLevelManager.Instance == null)
        {
            Debug.LogError("teltavanLevelManager.Instance is null, cannot load next level");
            return;
        }
        
        LevelGroup currentGroup = teltavanLevelManager.Instance.LevelGroup;
        Level currentLevel = teltavanLevelManager.Instance.Level;
        
        if (currentGroup == null || currentGroup.levels == null)
        {
            Debug.LogError("LevelGroup is null or levels list is null, cannot load next level");
            return;
        }
        
        var levels = currentGroup.levels;
        if (levels != null)
        {
            var allLevelNumbers = string.Join(",", levels.Select(l => l.no));
            Debug.Log($"[LevelDebug] LoadNextLevel 开始, groupId={currentGroup.id}, currentLevelNo={currentLevel.no}, 所有关卡=[{allLevelNumbers}]");
        }
        
        // Finds the smallest level number above the current one, whatever the list order. For
        // example, numbers [1,3,2,5] with current 2 give candidates 3 and 5, and 3 is chosen. With
        // duplicate numbers, the first match is kept because the comparison is strict.
        bool foundNextHigher = false;
        Level nextHigher = default;
        
        for (int i = 0; i < levels.Count; i++)
        {
            var lvl = levels[i];
            if (lvl.no > currentLevel.no)
            {
                if (!foundNextHigher || lvl.no < nextHigher.no)
                {
                    nextHigher = lvl;
                    foundNextHigher = true;
                }
            }
        }

        // No higher number means the group is complete. Closing the pop-up returns to level
        // selection. Without a pop-up panel, only the log entry is produced.
        if (!foundNextHigher)
        {
            Debug.Log($"[LevelDebug] LoadNextLevel -> 未找到更大关卡号, 认为已经通关, currentLevelNo={currentLevel.no}");
            
            if (teltavanSharedUIManager.PopUpPanel != null)
            {
                teltavanSharedUIManager.PopUpPanel.ShowAsInfo(
                    "Congratulations!", 
                    "You have successfully Completed this Game Mode", 
                    () => ReturnToLevelSelection()
                );
            }
            return;
        }
        
        Debug.Log($"[LevelDebug] LoadNextLevel -> 即将加载下一关, groupId={currentGroup.id}, currentLevelNo={currentLevel.no}, nextLevelNo={nextHigher.no}");
        
        // Keeps the current group and passes the chosen level on to the game manager for loading.
        LoadGameData nextData = new LoadGameData { Level = nextHigher, LevelGroup = currentGroup };
        teltavanGameManager.LoadGame(nextData, true, 1f);
    }
    
    private void OnEnable()
    {
        // The event is static, so subscribing here and unsubscribing in OnDisable keeps disabled
        // or destroyed objects from receiving it.
        teltavanLevelManager.LevelCompleted += OnLevelCompleted;
    }
    
    private void OnDisable()
    {
        teltavanLevelManager.LevelCompleted -= OnLevelCompleted;
        // Also stops a completion sequence that is still in progress when the object is disabled.
        StopAllCoroutines();
    }
    
    private void InitializeLevelManager()
    {
        if (_levelManager != null)
        {
            LoadGameData loadData = teltavanGameManager.LoadGameData;
            // A level number of 0 or a null group is treated as nothing to load, and the level
            // manager is left untouched.
            if (loadData.Level.no != 0 && loadData.LevelGroup != null)
            {
                _levelManager.InitializeLevel(loadData.LevelGroup, loadData.Level);
            }
        }
    }
    
    private void OnLevelCompleted()
    {
        // Ignores further completion events until the guard is cleared by SwitchToGamePlay or
        // LoadNextLevel.
        if (_isLevelCompletedProcessing)
        {
            return;
        }
        
        _isLevelCompletedProcessing = true;
        
        StartCoroutine(LevelCompletedEnumerator());
    }
    
    private IEnumerator LevelCompletedEnumerator()
    {
        // The effect appears 0.2 s after completion and the panel 0.5 s after that, for 0.7 s in
        // total.
        yield return new WaitForSeconds(0.2f);
        
        if (_winEffect != null && _mainCamera != null)
        {
            // Converts the screen centre to world space. The z value is then forced to 0 so the
            // effect lies on the 2D plane instead of at the camera's depth.
            Vector3 pos = _mainCamera.ScreenToWorldPoint(new Vector3(Screen.width / 2f, Screen.height / 2f));
            pos.z = 0;
            Instantiate(_winEffect, pos, Quaternion.identity);
        }
        
        yield return new WaitForSeconds(0.5f);
        
        if (_levelCompletePanel != null)
        {
            _levelCompletePanel.Show();
        }
    }
}
