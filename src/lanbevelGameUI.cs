/*
 * Drives the game's menus and in-level HUD and forwards on-screen control presses to the player
 * held by the game manager. Start finds the manager and links it back to this component. It then
 * binds the buttons and counts the level files, and opens either the panel flow (start, level
 * select, game, win) or, when any of the three main panels is unassigned, a compatibility mode. In
 * compatibility mode the level comes from the "SelectedLevel" preference and restart or next-level
 * actions reload the active scene. Level progress lives in preferences named "Level" plus index,
 * where 0 is locked, 1 is unlocked and 2 is completed.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections;
using System;
using TMPro;

/// <summary>
/// 游戏UI管理器
/// 负责管理所有游戏界面和UI交互
/// </summary>
public class lanbevelGameUI : MonoBehaviour
{
    [Header("UI面板")]
    public GameObject startPanel;        // 开始界面面板
    public GameObject levelPanel;        // 关卡选择面板
    public GameObject gamePanel;         // 游戏界面面板
    public GameObject winPanel;          // 胜利界面面板

    [Header("关卡选择")]
    public Transform levelContainer;     // 关卡按钮容器
    public Button levelButtonPrefab;     // 关卡按钮预制体

    [Header("游戏UI")]
    public TMP_Text levelText;           // 关卡文本
    public TMP_Text tutorialText;        // 教程文本
    public RectTransform compass;        // 指南针

    [Header("按钮引用")]
    public Button startButton;           // 开始按钮
    public Button nextLevelButton;       // 下一关按钮
    public Button restartButton;         // 重新开始按钮

    [Header("游戏控制按钮")]
    public Button moveLeftButton;        // 左移按钮
    public Button moveRightButton;       // 右移按钮
    public Button gravityUpButton;       // 重力向上按钮
    public Button gravityLeftButton;     // 重力向左按钮
    public Button gravityRightButton;    // 重力向右按钮
    public Button gravityDownButton;     // 重力向下按钮

    [Header("游戏管理器")]
    public lanbevelGameManager manager;      // 游戏管理器

    /// <summary>
    /// Number of levels, read from the count of text assets under Resources/Levels, or 18 if that
    /// load throws. CreateLevelButtons, ShowWinPanel, OnNextLevel and OnPlayerWin all compare level
    /// indices against it.
    /// </summary>
    private int totalLevels;             // 总关卡数

    #region 兼容性属性
    /// <summary>
    /// 胜利界面兼容性属性
    /// </summary>
    public GameObject winScreen
    {
        // Alias for winPanel, so reading or writing either name affects the same object.
        get { return winPanel; }
        set { winPanel = value; }
    }

    /// <summary>
    /// 指南针GameObject属性
    /// </summary>
    public GameObject compassGameObject
    {
        // Exposes the compass's GameObject and yields null while no compass is assigned.
        get { return compass != null ? compass.gameObject : null; }
        set
        {
            // A null assignment is ignored, but an object without a RectTransform sets compass to
            // null, because GetComponent returns null.
            if (value != null)
                compass = value.GetComponent<RectTransform>();
        }
    }

    /// <summary>
    /// 下一关按钮GameObject属性
    /// </summary>
    public GameObject nextLevelButtonGO
    {
        // Same pattern as compassGameObject: null is ignored, and an object without a Button
        // clears nextLevelButton.
        get { return nextLevelButton != null ? nextLevelButton.gameObject : null; }
        set
        {
            if (value != null)
                nextLevelButton = value.GetComponent<Button>();
        }
    }
    #endregion

    #region Unity生命周期

    /// <summary>
    /// The order matters: the manager must exist before InitializeUI, because InitializeUI writes
    /// the level count into manager.levels. If no manager is found, no buttons are bound and no
    /// panel is shown.
    /// </summary>
    private void Start()
    {
        try
        {
            // 查找GameManager
            manager = FindObjectOfType<lanbevelGameManager>();

            // 检查GameManager是否存在
            if (manager == null)
            {
                Debug.LogWarning("GameUI: 未找到GameManager，游戏可能无法正常运行");
                return;
            }

            // 建立与GameManager的双向引用
            Debug.Log("GameUI: 成功找到GameManager，建立双向引用");
            // Later calls such as RotateCompass, UpdateGameUI and OnPlayerWin are reached through
            // this back reference from the manager.
            manager.ui = this;

            // 初始化UI
            InitializeUI();

            // 检查是否有面板管理
            if (HasPanelManagement())
            {
                // 初始显示开始界面
                ShowStartPanel();

                // 设置第一个关卡为已解锁
                if (PlayerPrefs.GetInt("Level0") == 0)
                {
                    // A missing key reads as 0, so on a fresh save this marks the first level
                    // unlocked and its button becomes clickable.
                    PlayerPrefs.SetInt("Level0", 1);
                }
            }
            else
            {
                // 没有面板管理时，使用兼容模式
                if (manager != null)
                {
                    // Compatibility mode: the level index stored by StartLevel or OnNextLevel
                    // before a scene reload is read back here, so a reloaded scene resumes that
                    // level.
                    manager.levelId = PlayerPrefs.GetInt("SelectedLevel");
                    manager.LoadLevel();
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI Start() 发生异常: {e.Message}");
            Debug.LogError($"异常堆栈: {e.StackTrace}");
        }
    }

    private void OnDestroy()
    {
        ClearGameControlButtons();
        // Stops any compass rotation still running when the component goes away.
        StopAllCoroutines();
    }

    private void Update()
    {
        // 检测 ] 键盘键
        if (Input.GetKeyDown(KeyCode.RightBracket))
        {
            // Pressing the right bracket key erases every stored preference, including level
            // progress and SelectedLevel.
            PlayerPrefs.DeleteAll();
        }
    }

    #endregion

    #region 面板管理

    /// <summary>
    /// 检查是否有面板管理
    /// </summary>
    private bool HasPanelManagement()
    {
        // winPanel is left out of this test, so panel mode still works without a win panel, and
        // ShowWinPanel and SetPanelActive simply skip it.
        return startPanel != null && levelPanel != null && gamePanel != null;
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitializeUI()
    {
        // Each missing button reference is only logged, and the remaining setup continues.
        try
        {
            // 检查并绑定基础按钮
            if (startButton != null)
            {
                startButton.onClick.AddListener(OnStartGame);
            }
            else
            {
                Debug.LogWarning("GameUI: 开始按钮引用丢失");
            }

            if (nextLevelButton != null)
            {
                nextLevelButton.onClick.AddListener(NextLevelButton);
            }
            else
            {
                Debug.LogWarning("GameUI: 下一关按钮引用丢失");
            }

            if (restartButton != null)
            {
                restartButton.onClick.AddListener(OnRestartLevel);
            }
            else
            {
                Debug.LogWarning("GameUI: 重新开始按钮引用丢失");
            }

            // 设置游戏控制按钮
            SetupGameControlButtons();

            // 获取总关卡数
            try
            {
                // The count of assets found is taken as the level count. An empty or missing
                // folder gives 0, and then the level screen shows no buttons.
                TextAsset[] levels = Resources.LoadAll<TextAsset>("Levels");
                totalLevels = levels != null ? levels.Length : 0;
                if (manager != null)
                {
                    manager.levels = totalLevels;
                }
                Debug.Log($"GameUI: 成功加载 {totalLevels} 个关卡");
            }
            catch (System.Exception e)
            {
                Debug.LogError($"GameUI: 加载关卡资源时发生错误: {e.Message}");
                // The fallback count applies only when the load throws, not when it returns zero
                // assets.
                totalLevels = 18; // 使用默认值
                if (manager != null)
                {
                    manager.levels = totalLevels;
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI InitializeUI() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 显示开始界面
    /// </summary>
    public void ShowStartPanel()
    {
        if (!HasPanelManagement()) return;

        // SetPanelActive shows exactly one of the three main panels and always hides the win
        // panel.
        SetPanelActive(0);
    }

    /// <summary>
    /// 显示关卡选择界面
    /// </summary>
    public void ShowLevelPanel()
    {
        if (!HasPanelManagement()) return;

        SetPanelActive(1);
        // The buttons are rebuilt each time the panel opens, so their colours reflect any progress
        // saved since the last visit.
        CreateLevelButtons();
    }

    /// <summary>
    /// 显示游戏界面
    /// </summary>
    public void ShowGamePanel()
    {
        if (!HasPanelManagement()) return;

        SetPanelActive(2);
    }

    /// <summary>
    /// 显示胜利界面
    /// </summary>
    public void ShowWinPanel()
    {
        // This only switches the win panel on. The game panel underneath stays active.
        if (winPanel) winPanel.SetActive(true);

        // 最后一关时隐藏下一关按钮
        if (nextLevelButton && manager != null)
        {
            // Example: with 18 levels, levelId 17 gives 17 + 1 >= 18, so the next-level button is
            // hidden, while levelId 16 keeps it visible.
            bool isLastLevel = manager.levelId + 1 >= totalLevels;
            nextLevelButton.gameObject.SetActive(!isLastLevel);
        }
    }

    /// <summary>
    /// 兼容性方法 - 设置胜利界面（向后兼容）
    /// </summary>
    public void SetWinScreen()
    {
        ShowWinPanel();
    }

    /// <summary>
    /// 设置激活的面板
    /// </summary>
    private void SetPanelActive(int activeIndex)
    {
        // Index 0 is start, 1 is level select and 2 is game. Any other index hides all of them.
        if (startPanel) startPanel.SetActive(activeIndex == 0);
        if (levelPanel) levelPanel.SetActive(activeIndex == 1);
        if (gamePanel) gamePanel.SetActive(activeIndex == 2);
        // The win panel is switched off on every panel change, so it never carries over to another
        // screen.
        if (winPanel) winPanel.SetActive(false);
    }

    #endregion

    #region 关卡选择

    /// <summary>
    /// 创建关卡按钮
    /// </summary>
    private void CreateLevelButtons()
    {
        // If either reference is missing, the level list is left as it is.
        if (levelContainer == null || levelButtonPrefab == null) return;

        // 清除现有按钮
        foreach (Transform child in levelContainer)
        {
            // The prefab itself is spared in case it sits inside the container as a hidden
            // template. Destroy takes effect at the end of the frame, so the loop over children is
            // not disturbed.
            if (child != levelButtonPrefab.transform)
            {
                Destroy(child.gameObject);
            }
        }

        // 创建新按钮
        for (int i = 0; i < totalLevels; i++)
        {
            // Instances are switched on explicitly because the template may be inactive.
            Button levelButton = Instantiate(levelButtonPrefab, levelContainer);
            levelButton.gameObject.SetActive(true);

            // 设置按钮文本
            TMP_Text buttonText = levelButton.GetComponentInChildren<TMP_Text>();
            if (buttonText)
            {
                buttonText.text = "关卡 " + (i + 1);
            }

            // 获取关卡状态
            int levelStatus = PlayerPrefs.GetInt("Level" + i);
            // The stored status decides colour and interactivity. A level that was never stored
            // reads 0 and is shown locked.
            SetLevelButtonStatus(levelButton, levelStatus);

            // 添加点击事件
            int levelIndex = i;
            // Copying i into levelIndex gives each lambda its own value. Capturing i directly
            // would hand every button the final loop value, totalLevels.
            levelButton.onClick.AddListener(() => StartLevel(levelIndex));
        }
    }

    /// <summary>
    /// 设置关卡按钮状态
    /// </summary>
    /// <param name="button">按钮</param>
    /// <param name="status">状态 0-锁定 1-解锁 2-完成</param>
    private void SetLevelButtonStatus(Button button, int status)
    {
        // This assumes the button has an Image component. A status outside 0 to 2 matches no case
        // and leaves the prefab's look and interactivity unchanged.
        Image buttonImage = button.GetComponent<Image>();

        switch (status)
        {
            case 0: // 锁定
                buttonImage.color = new Color(0.5f, 0.2f, 0.2f);
                button.interactable = false;
                break;

            case 1: // 解锁
                buttonImage.color = Color.white;
                button.interactable = true;
                break;

            case 2: // 完成
                buttonImage.color = new Color(0.2f, 0.8f, 0.2f);
                button.interactable = true;
                break;
        }
    }

    #endregion

    #region 游戏逻辑

    /// <summary>
    /// 开始游戏 - 增强版本，包含安全检查
    /// </summary>
    /// <param name="levelIndex">关卡索引</param>
    public void StartLevel(int levelIndex)
    {
        try
        {
            // SelectedLevel is saved first so that a later scene reload in compatibility mode can
            // return to this level.
            Debug.Log($"GameUI: 准备开始关卡 {levelIndex}");

            // 保存关卡选择
            PlayerPrefs.SetInt("SelectedLevel", levelIndex);

            // 安全检查：确保有有效的游戏管理器
            if (manager == null)
            {
                Debug.LogWarning("GameUI: manager引用丢失，尝试重新获取...");
                // This recovers if the manager was replaced, for example after a scene load, and
                // relinks its ui field the same way Start does.
                manager = FindObjectOfType<lanbevelGameManager>();
                if (manager == null)
                {
                    Debug.LogError("GameUI: 无法找到GameManager，无法开始关卡");
                    return;
                }
                // 重新建立双向引用
                manager.ui = this;
                Debug.Log("GameUI: 成功重新建立manager引用");
            }

            // 清理上一关
            Debug.Log("GameUI: 开始清理上一关卡...");
            // The previous level is cleared before levelId changes and LoadLevel runs, so the old
            // level's objects are removed before the new one is built.
            manager.ClearCurrentLevel();
            Debug.Log("GameUI: 上一关卡清理完成");

            // 加载新关卡
            Debug.Log($"GameUI: 开始加载关卡 {levelIndex}...");
            manager.levelId = levelIndex;
            manager.LoadLevel();
            Debug.Log($"GameUI: 关卡 {levelIndex} 加载完成");

            // 切换到游戏界面
            if (HasPanelManagement())
            {
                // UpdateGameUI runs after this, and it reads the levelId just set, so the level
                // label and tutorial match the new level.
                ShowGamePanel();
            }

            // 更新UI
            UpdateGameUI();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"StartLevel发生异常: {e.Message}");
            Debug.LogError($"异常堆栈: {e.StackTrace}");
        }
    }

    /// <summary>
    /// 更新游戏UI
    /// </summary>
    public void UpdateGameUI()
    {
        try
        {
            if (manager == null)
            {
                Debug.LogWarning("GameUI: GameManager为null，无法更新UI");
                return;
            }

            if (levelText != null)
            {
                // The label is 1-based while levelId is 0-based. levelId 0 shows level 1.
                levelText.text = "关卡 " + (manager.levelId + 1);
            }
            else
            {
                Debug.LogWarning("GameUI: 关卡文本组件引用丢失");
            }

            // 更新教程文本
            SetTutorial();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI UpdateGameUI() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 设置教程文本
    /// </summary>
    public void SetTutorial()
    {
        try
        {
            if (tutorialText == null)
            {
                Debug.LogWarning("GameUI: 教程文本组件引用丢失");
                return;
            }

            if (manager == null)
            {
                Debug.LogWarning("GameUI: GameManager为null，无法设置教程文本");
                return;
            }

            // Only levels 0 to 2 carry a hint, and every later level clears the text. A negative
            // levelId goes to the default case and leaves the previous text in place.
            if (manager.levelId < 3)
            {
                switch (manager.levelId)
                {
                    case 0:
                        tutorialText.text = "使用 <b>方向键</b> 移动玩家";
                        break;
                    case 1:
                        tutorialText.text = "使用 <b>WASD</b> 改变重力方向";
                        break;
                    case 2:
                        tutorialText.text = "小心避开 <b>尖刺</b>！";
                        break;
                    default:
                        break;
                }
            }
            else
            {
                tutorialText.text = "";
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI SetTutorial() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 旋转指南针 - 增强版本，包含安全检查
    /// </summary>
    /// <param name="direction">重力方向</param>
    public void RotateCompass(GravityDirection direction)
    {
        try
        {
            if (compass == null)
            {
                Debug.LogWarning("GameUI: 指南针组件引用丢失");
                return;
            }

            // Each call starts a separate coroutine. ResetUIState and OnDestroy stop them with
            // StopAllCoroutines.
            StartCoroutine(RotateCompassCoroutine(direction));
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI RotateCompass() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 指南针旋转协程 - 使用MoveTowardsAngle逐帧旋转到目标角度
    /// </summary>
    /// <param name="dir">重力方向</param>
    private IEnumerator RotateCompassCoroutine(GravityDirection dir)
    {
        // The direction maps to an angle: North 0, East 90, South 180, West 270, anything else 0.
        // These match the 0 to 360 range that localEulerAngles reports.
        if (compass == null) yield break;

        // 计算目标旋转角度
        int targetRotation = dir switch
        {
            GravityDirection.North => 0,
            GravityDirection.South => 180,
            GravityDirection.East => 90,
            GravityDirection.West => 270,
            _ => 0
        };

        // 逐帧旋转到目标角度
        while (compass != null && (int)compass.localEulerAngles.z != targetRotation)
        {
            // MoveTowardsAngle turns the shorter way by at most 1000 degrees per second. At 60 fps
            // one step is about 16.7 degrees, so a turn from 0 to 90 takes about 6 frames. Once
            // the angle lands exactly on the target, the truncated integer check ends the loop.
            compass.localEulerAngles = new Vector3(0, 0, Mathf.MoveTowardsAngle(compass.localEulerAngles.z, targetRotation, 1000f * Time.deltaTime));
            yield return null;
        }
    }

    /// <summary>
    /// 重置UI状态到初始状态
    /// </summary>
    public void ResetUIState()
    {
        try
        {
            Debug.Log("GameUI: 重置UI状态");

            // 重置指南针角度
            if (compass != null)
            {
                // The compass snaps straight back to north instead of turning, and the running
                // rotations are then stopped so none can move it away again.
                compass.localEulerAngles = Vector3.zero;
            }

            // 停止所有协程
            StopAllCoroutines();

            Debug.Log("GameUI: UI状态重置完成");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI ResetUIState() 发生异常: {e.Message}");
        }
    }

    #endregion

    #region 按钮事件处理

    /// <summary>
    /// 开始游戏按钮点击事件
    /// </summary>
    private void OnStartGame()
    {
        try
        {
            Debug.Log("GameUI: 点击开始游戏按钮");

            // 进入关卡选择界面
            if (HasPanelManagement())
            {
                ShowLevelPanel();
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI OnStartGame() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 返回开始界面
    /// </summary>
    public void OnBackToStart()
    {
        // 安全地清理当前关卡实例，但不卸载场景
        if (manager)
        {
            manager.ClearCurrentLevel();
        }

        if (HasPanelManagement())
        {
            // Only the current level's objects were cleared above. In panel mode the scene stays
            // loaded and the start panel is shown, while without panels SafeLoadScene is called
            // with 0.
            ShowStartPanel();
        }
        else
        {
            // 使用安全场景加载
            lanbevelSceneCleanupManager.Instance.SafeLoadScene(0);
        }
    }

    /// <summary>
    /// 下一关按钮点击事件（保持兼容）
    /// </summary>
    public void NextLevelButton()
    {
        OnNextLevel();
    }

    /// <summary>
    /// 下一关按钮点击事件
    /// </summary>
    public void OnNextLevel()
    {
        try
        {
            Debug.Log("GameUI: 点击下一关按钮");

            // 隐藏胜利界面
            if (winPanel != null)
            {
                winPanel.SetActive(false);
            }

            // 安全检查
            if (manager == null)
            {
                Debug.LogWarning("GameUI: GameManager为null，无法进入下一关");
                return;
            }

            // Example: with levelId 4 and 18 levels, nextLevel is 5, which is below 18, so level 5
            // starts. With levelId 17, nextLevel is 18, which is not below 18, so play returns to
            // the start screen.
            int nextLevel = manager.levelId + 1;
            if (nextLevel < totalLevels)
            {
                if (HasPanelManagement())
                {
                    // Panel mode switches level inside the same scene through StartLevel, which
                    // also stores SelectedLevel.
                    StartLevel(nextLevel);
                }
                else
                {
                    // Without panels, the index is stored and the active scene is reloaded.
                    // Start's compatibility branch then reads SelectedLevel and loads that level.
                    PlayerPrefs.SetInt("SelectedLevel", nextLevel);
                    // 使用安全场景加载
                    lanbevelSceneCleanupManager.Instance.SafeLoadScene(SceneManager.GetActiveScene().name);
                }
            }
            else
            {
                // 所有关卡完成，返回主界面
                Debug.Log("GameUI: 所有关卡完成");
                if (HasPanelManagement())
                {
                    ShowStartPanel();
                }
                else
                {
                    // With every level done and no panels, SafeLoadScene is called with 0, the
                    // same call OnBackToStart uses.
                    lanbevelSceneCleanupManager.Instance.SafeLoadScene(0);
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI OnNextLevel() 发生异常: {e.Message}");
        }
    }

    /// <summary>
    /// 重新开始关卡
    /// </summary>
    private void OnRestartLevel()
    {
        try
        {
            Debug.Log("GameUI: 点击重新开始按钮");

            // 隐藏胜利界面
            if (winPanel != null)
            {
                winPanel.SetActive(false);
            }

            // 安全检查
            if (manager == null)
            {
                Debug.LogWarning("GameUI: GameManager为null，无法重新开始关卡");
                return;
            }

            if (HasPanelManagement())
            {
                // Restarting reuses StartLevel with the current index, so the level is cleared and
                // loaded again in the same scene.
                StartLevel(manager.levelId);
            }
            else
            {
                // 使用安全场景加载
                lanbevelSceneCleanupManager.Instance.SafeLoadScene(SceneManager.GetActiveScene().name);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"GameUI OnRestartLevel() 发生异常: {e.Message}");
        }
    }

    #endregion

    #region 游戏控制按钮管理

    /// <summary>
    /// 设置游戏控制按钮
    /// </summary>
    private void SetupGameControlButtons()
    {
        // 优先从GameUI预制体中获取按钮引用
        if (moveLeftButton == null)
            moveLeftButton = FindButtonByName("MoveLeftButton");
        // Buttons assigned in the inspector win, and only empty slots are filled by name lookup.
        // The lookup searches this object's direct children first and then all active objects in
        // the scene.
        if (moveRightButton == null)
            moveRightButton = FindButtonByName("MoveRightButton");
        if (gravityUpButton == null)
            gravityUpButton = FindButtonByName("GravityUpButton");
        if (gravityLeftButton == null)
            gravityLeftButton = FindButtonByName("GravityLeftButton");
        if (gravityRightButton == null)
            gravityRightButton = FindButtonByName("GravityRightButton");
        if (gravityDownButton == null)
            gravityDownButton = FindButtonByName("GravityDownButton");

        // 绑定事件
        if (moveLeftButton != null)
            moveLeftButton.onClick.AddListener(() => OnMoveButtonClick("left"));
        // Each button sends a fixed direction string to the two click handlers below. These
        // listeners are added at runtime and are the ones removed in ClearGameControlButtons.
        if (moveRightButton != null)
            moveRightButton.onClick.AddListener(() => OnMoveButtonClick("right"));
        if (gravityUpButton != null)
            gravityUpButton.onClick.AddListener(() => OnGravityButtonClick("up"));
        if (gravityLeftButton != null)
            gravityLeftButton.onClick.AddListener(() => OnGravityButtonClick("left"));
        if (gravityRightButton != null)
            gravityRightButton.onClick.AddListener(() => OnGravityButtonClick("right"));
        if (gravityDownButton != null)
            gravityDownButton.onClick.AddListener(() => OnGravityButtonClick("down"));
    }

    /// <summary>
    /// 根据名称查找按钮引用
    /// </summary>
    /// <param name="buttonName">按钮名称</param>
    /// <returns>按钮组件</returns>
    private Button FindButtonByName(string buttonName)
    {
        // 首先尝试在GameUI预制体中查找
        Transform buttonTransform = transform.Find(buttonName);
        // Transform.Find with a plain name searches only direct children of this object.
        if (buttonTransform != null)
        {
            Button button = buttonTransform.GetComponent<Button>();
            if (button != null)
                return button;
        }

        // 如果在当前对象中找不到，尝试在整个场景中查找
        GameObject buttonObj = GameObject.Find(buttonName);
        // GameObject.Find finds only active objects, so a button that is inactive at startup stays
        // unbound.
        if (buttonObj != null)
        {
            Button button = buttonObj.GetComponent<Button>();
            if (button != null)
                return button;
        }

        // Returning null leaves that control unbound, and SetupGameControlButtons skips it.
        return null;
    }

    /// <summary>
    /// 清理游戏控制按钮事件
    /// </summary>
    private void ClearGameControlButtons()
    {
        // 清理游戏控制按钮事件
        if (moveLeftButton != null)
            moveLeftButton.onClick.RemoveAllListeners();
        // RemoveAllListeners drops only listeners added from code, so onClick entries set up in
        // the inspector remain.
        if (moveRightButton != null)
            moveRightButton.onClick.RemoveAllListeners();
        if (gravityUpButton != null)
            gravityUpButton.onClick.RemoveAllListeners();
        if (gravityLeftButton != null)
            gravityLeftButton.onClick.RemoveAllListeners();
        if (gravityRightButton != null)
            gravityRightButton.onClick.RemoveAllListeners();
        if (gravityDownButton != null)
            gravityDownButton.onClick.RemoveAllListeners();
    }

    /// <summary>
    /// 移动按钮点击事件
    /// </summary>
    /// <param name="direction">移动方向（left/right）</param>
    public void OnMoveButtonClick(string direction)
    {
        // The click sound plays before any checks, so a press that is then ignored still makes a
        // sound.
        lanbevelAudioManager.Instance.PlayButtonClick();

        // 检查GameManager和玩家是否存在
        if (manager == null || manager.player == null)
            return;

        // 检查玩家是否正在移动或下落
        lanbevelPlayer player = manager.player;
        // Input is dropped while the player is moving or falling, so one move finishes before
        // another can begin.
        if (player.moving)
            return;

        if (player.falling)
            return;

        // 执行玩家移动
        player.MoveInput(direction);
    }

    /// <summary>
    /// 重力按钮点击事件
    /// </summary>
    /// <param name="direction">重力方向（up/left/right/down）</param>
    public void OnGravityButtonClick(string direction)
    {
        // As with movement, the click sound plays even when the press is then ignored.
        lanbevelAudioManager.Instance.PlayButtonClick();

        // 检查GameManager和玩家是否存在
        if (manager == null || manager.player == null)
            return;

        // 检查玩家是否正在移动或下落
        lanbevelPlayer player = manager.player;
        if (player.moving)
            return;

        // A gravity change is also refused while the player is moving or falling.
        if (player.falling)
            return;

        // 禁止向下重力
        if (direction == "down")
            return;

        // 执行重力改变
        player.ChangeGravityInput(direction);
    }

    #endregion

    #region 游戏状态处理

    /// <summary>
    /// 玩家获胜处理
    /// </summary>
    public void OnPlayerWin()
    {
        // 更新关卡解锁进度
        int nextLevel = manager.levelId + 1;
        // The next level is unlocked only when it exists. On the last level only the completion
        // mark below is written.
        if (nextLevel < totalLevels)
        {
            // Example: winning level 4 stores Level5 = 1 here and Level4 = 2 below. The level
            // screen then shows level 5 white and clickable and level 4 green.
            PlayerPrefs.SetInt("Level" + nextLevel, 1); // 1 = 解锁
        }

        // The current level is marked completed before the win panel opens, so the stored progress
        // is already updated when the win screen appears.
        PlayerPrefs.SetInt("Level" + manager.levelId, 2); // 2 = 完成

        // 显示胜利界面
        ShowWinPanel();
    }

    #endregion
}
