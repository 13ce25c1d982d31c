/*
 * Holds the game's persistent state: the left- or right-eye mode, the current level, and which of
 * three screens is showing. One instance survives scene loads. Awake reloads mode and level from
 * PlayerPrefs, and each change to them is saved at once. The screen switches record the state
 * number and forward to the shxqUIManager found in Start. NextLevel saves the raised level,
 * refreshes the label and asks shxqLevelManager to build the next round, sized by
 * GetCurrentLevelNumberCount.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏管理器类，负责管理整个游戏的核心逻辑和状态
/// </summary>
public class shxqGameManager : MonoBehaviour
{
    /// <summary>
    /// 游戏管理器的单例实例
    /// </summary>
    public static shxqGameManager Instance { get; private set; }

    /// <summary>
    /// 游戏模式索引（0表示左眼模式，1表示右眼模式）
    /// </summary>
    public int GameMode { get; private set; }
    
    /// <summary>
    /// 当前关卡编号，从1开始
    /// </summary>
    public int CurrentLevel { get; private set; } = 1;
    
    /// <summary>
    /// 当前游戏状态（0-选择模式界面，1-开始游戏界面，2-游戏界面）
    /// </summary>
    public int CurrentGameState { get; private set; }
    
    /// <summary>
    /// 一局游戏最多出现的数字数量
    /// </summary>
    private const int MAX_NUMBER_COUNT = 40;
    
    /// <summary>
    /// 游戏模式名称数组
    /// </summary>
    private readonly string[] modeNames = { "左眼(蓝色)", "右眼(红色)" };
    
    /// <summary>
    /// UI管理器引用
    /// </summary>
    private shxqUIManager uiManager;

    /// <summary>
    /// 初始化游戏管理器，设置单例实例并加载保存的游戏数据
    /// </summary>
    private void Awake()
    {
        // A later copy destroys its own GameObject and leaves the saved values untouched. Because
        // Instance is set in Awake, it is ready as soon as AddComponent returns.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            // Values are read back without range checks.
            GameMode = PlayerPrefs.GetInt("GameMode", 0);
            CurrentLevel = PlayerPrefs.GetInt("CurrentLevel", 1);
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 游戏被销毁时清理单例引用
    /// </summary>
    private void OnDestroy()
    {
        // Clearing only when this is the registered instance keeps a rejected duplicate's
        // destruction from wiping the live reference.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    /// <summary>
    /// 游戏开始时获取UI管理器引用并显示选择面板
    /// </summary>
    private void Start()
    {
        // 获取UI管理器引用
        uiManager = FindObjectOfType<shxqUIManager>();
        if (uiManager == null)
        {
            Debug.LogError("找不到UI管理器！请确保场景中有shxqUIManager组件。");
        }
        
        // 显示选择模式界面
        ShowSelectionPanel();
    }
    
    /// <summary>
    /// 每帧更新游戏状态
    /// </summary>
    private void Update()
    {
    }
    
    /// <summary>
    /// 处理返回键操作
    /// </summary>
    private void HandleBackButton()
    {
        switch (CurrentGameState)
        {
            case 0: // 在选择模式界面，退出应用程序
                Application.Quit();
                break;
            case 1: // 在开始游戏界面，返回到选择模式界面
                ShowSelectionPanel();
                break;
            case 2: // 在游戏界面，返回到选择模式界面
                // Leaving gameplay first stops the level's coroutines, destroys its numbers and
                // stops its audio, then returns to selection.
                shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
                if (levelManager != null)
                {
                    levelManager.ClearAllResources();
                }
                ShowSelectionPanel();
                break;
        }
    }

    /// <summary>
    /// 设置游戏模式并保存到本地
    /// </summary>
    /// <param name="mode">游戏模式索引（0表示左眼模式，1表示右眼模式）</param>
    public void SetGameMode(int mode)
    {
        // The mode is not range-checked; GetModeName indexes modeNames with it, so only 0 and 1
        // are readable there.
        GameMode = mode;
        PlayerPrefs.SetInt("GameMode", mode);
        PlayerPrefs.Save();
    }

    /// <summary>
    /// 获取当前游戏模式名称
    /// </summary>
    /// <returns>游戏模式名称字符串</returns>
    public string GetModeName()
    {
        return modeNames[GameMode];
    }
    
    /// <summary>
    /// 重置关卡到第一关
    /// </summary>
    public void ResetLevel()
    {
        CurrentLevel = 1;
        PlayerPrefs.SetInt("CurrentLevel", CurrentLevel);
        PlayerPrefs.Save();
    }
    
    /// <summary>
    /// 进入下一关
    /// </summary>
    public void NextLevel()
    {
        // The raised level is saved before the round is built, so a restart resumes at the level
        // just reached.
        CurrentLevel++;
        PlayerPrefs.SetInt("CurrentLevel", CurrentLevel);
        PlayerPrefs.Save();
        
        if (uiManager != null)
        {
            uiManager.UpdateLevelText();
        }
        
        // 开始新关卡
        shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
        if (levelManager != null)
        {
            levelManager.StartNewLevel();
        }
    }
    
    /// <summary>
    /// 获取当前关卡的数字数量
    /// </summary>
    /// <returns>当前关卡的数字数量</returns>
    public int GetCurrentLevelNumberCount()
    {
        // Five numbers per level, capped at 40: level 3 gives 15, and level 8 and above give 40.
        return Mathf.Min(CurrentLevel * 5, MAX_NUMBER_COUNT);
    }
    
    /// <summary>
    /// 切换到选择模式界面
    /// </summary>
    public void ShowSelectionPanel()
    {
        // The state number is recorded even when no UI manager was found.
        CurrentGameState = 0;
        if (uiManager != null)
        {
            uiManager.ShowSelectionPanel();
        }
    }
    
    /// <summary>
    /// 切换到开始游戏界面
    /// </summary>
    public void ShowStartGamePanel()
    {
        CurrentGameState = 1;
        if (uiManager != null)
        {
            uiManager.ShowStartGamePanel();
        }
    }
    
    /// <summary>
    /// 切换到游戏界面
    /// </summary>
    public void ShowGameplayPanel()
    {
        CurrentGameState = 2;
        if (uiManager != null)
        {
            uiManager.ShowGameplayPanel();
        }
    }
    
    /// <summary>
    /// 退出游戏场景，清理资源并销毁游戏管理器
    /// </summary>
    public void ExitScene()
    {
        // 清理协程
        StopAllCoroutines();
        
        // 清理关卡管理器资源
        shxqLevelManager levelManager = FindObjectOfType<shxqLevelManager>();
        // StopAllCoroutines above stops only this component's coroutines; the level manager's are
        // stopped here by ClearAllResources.
        if (levelManager != null)
        {
            levelManager.ClearAllResources();
        }
        
        // 强制垃圾回收
        System.GC.Collect();
        
        // 销毁游戏管理器
        Destroy(gameObject);
    }
}
