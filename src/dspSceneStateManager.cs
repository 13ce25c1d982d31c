/*
 * Switches between the main-menu and gameplay views of the scene it lives in, and records which
 * one is current. Each static Show method reads the scene's own Instance and returns silently if
 * there is none. It then sets _currentState and hides or shows the serialized panels, skipping any
 * panel left unassigned in the Inspector. The instance is never auto-created or kept across
 * scenes, so every scene needs its own copy. Its initialisation at Awake always starts in the
 * main-menu view.
 */
using UnityEngine;

/// <summary>
/// 场景状态管理器：统一管理游戏的主界面和游戏界面状态
/// 主界面：显示 DSP_MainMenu 场景中的界面
/// 游戏界面：显示 DSP_Game 场景中的界面
/// 注意：此脚本应挂载在每个场景的 GameObject 上，并在该场景自动初始化
/// </summary>
public class dspSceneStateManager : dspSingleton<dspSceneStateManager>
{
    /// <summary>
    /// 场景状态枚举
    /// </summary>
    public enum SceneState
    {
        MainMenu,      // 主界面 (DSP_MainMenu 场景)
        GamePlay       // 游戏界面 (DSP_Game 场景)
    }

    private SceneState _currentState = SceneState.MainMenu;

    // DSP_MainMenu 场景的 UI 管理器
    [SerializeField]
    private MainMenu.dspUIManager _mainMenuUIManager;

    // DSP_Game 场景的 UI 管理器
    [SerializeField]
    private Game.dspUIManager _gameUIManager;

    // DSP_Game 场景的 GamePlayPanel 引用
    [SerializeField]
    private dspGamePlayPanel _gamePlayPanel;

    // DSP_Game 场景的 LevelManager 引用
    [SerializeField]
    private dspLevelManager _levelManager;

    // DSP_MainMenu 场景的主菜单面板
    [SerializeField]
    private MainMenu.dspMenuPanel _mainMenuPanel;

    // 禁用自动创建实例，避免每个场景都创建一个新的
    static dspSceneStateManager()
    {
        // Runs before Instance is first read, so a scene without this component gets null back
        // instead of an empty GameObject whose serialized panel references are all unset.
        SetAutoCreation(false);
    }

    /// <summary>
    /// 不跨场景持久化，每个场景都自己管理
    /// </summary>
    protected override bool PersistAcrossScenes => false;

    /// <summary>
    /// 获取当前场景状态
    /// </summary>
    public static SceneState CurrentState
    {
        get
        {
            // With no manager in the current scene, callers see MainMenu rather than a null
            // reference.
            return Instance?._currentState ?? SceneState.MainMenu;
        }
    }

    protected override void OnInit()
    {
        // The base OnInit is empty, so ShowMainMenu is the only work done when the manager
        // initialises at Awake.
        base.OnInit();
        // 初始化时显示主界面
        ShowMainMenu();
    }

    /// <summary>
    /// 显示主界面（DSP_MainMenu 场景的界面）
    /// </summary>
    public static void ShowMainMenu()
    {
        if (Instance == null)
            return;

        Instance._currentState = SceneState.MainMenu;

        // 隐藏游戏界面
        if (Instance._gamePlayPanel != null)
        {
            Instance._gamePlayPanel.Hide();
        }

        // 显示主界面面板
        if (Instance._mainMenuPanel != null)
        {
            // The whole menu GameObject is activated directly rather than through a Show call, and
            // ShowGamePlay and ShowLevelsPanel deactivate it the same way.
            Instance._mainMenuPanel.gameObject.SetActive(true);
        }
        if (Instance._mainMenuUIManager != null)
        {
            // Only the UI manager reference is null-checked here; GameModePanel and LevelsPanel
            // are assumed to be assigned on it.
            Instance._mainMenuUIManager.GameModePanel.Hide();
            Instance._mainMenuUIManager.LevelsPanel.Hide();
        }
    }

    /// <summary>
    /// 显示游戏界面（DSP_Game 场景的界面，包括 GamePlayPanel）
    /// </summary>
    public static void ShowGamePlay()
    {
        if (Instance == null)
            return;

        Instance._currentState = SceneState.GamePlay;

        // 隐藏主界面面板
        if (Instance._mainMenuPanel != null)
        {
            Instance._mainMenuPanel.gameObject.SetActive(false);
        }
        if (Instance._mainMenuUIManager != null)
        {
            Instance._mainMenuUIManager.GameModePanel.Hide();
            Instance._mainMenuUIManager.LevelsPanel.Hide();
        }

        // 显示游戏界面（GamePlayPanel）
        if (Instance._gamePlayPanel != null)
        {
            // UpdateLevelText runs after Show on every entry to gameplay, so the label reflects
            // the level loaded since the panel was last visible.
            Instance._gamePlayPanel.Show();
            // 刷新等级文本
            Instance._gamePlayPanel.UpdateLevelText();
        }
    }

    /// <summary>
    /// 显示等级选择界面
    /// </summary>
    public static void ShowLevelsPanel()
    {
        if (Instance == null)
            return;

        // Level selection belongs to the main-menu scene, so the state stays MainMenu even though
        // the main menu panel itself is hidden.
        Instance._currentState = SceneState.MainMenu;

        // 隐藏游戏界面
        if (Instance._gamePlayPanel != null)
        {
            Instance._gamePlayPanel.Hide();
        }

        // 隐藏主菜单面板
        if (Instance._mainMenuPanel != null)
        {
            Instance._mainMenuPanel.gameObject.SetActive(false);
        }

        // 从 MainMenu 场景打开等级选择界面
        if (Instance._mainMenuUIManager != null)
        {
            // 隐藏游戏模式面板
            Instance._mainMenuUIManager.GameModePanel.Hide();

            // 显示等级选择面板
            var levelsPanel = Instance._mainMenuUIManager.LevelsPanel;
            if (levelsPanel != null)
            {
                // 从 LevelManager 获取游戏模式
                if (dspLevelManager.Instance != null)
                {
                    // Without a level manager in the scene, the panel keeps whatever GameMode it
                    // already had.
                    levelsPanel.GameMode = dspLevelManager.Instance.GameMode;
                }

                levelsPanel.Show();
            }
        }
    }
}
