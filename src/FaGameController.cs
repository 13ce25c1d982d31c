/*
 * Runs the menu and level flow in a singleton: start panel, level select, game, then the win or
 * game-over panel. In Start it builds one level button per level and keeps progress in
 * PlayerPrefs: HighestLevel for unlocks and a best score per level. StartLevel clears the slots
 * through the slot manager and asks the level controller to build the board. Outside code calls
 * AddScore and CheckGameState during play. A win saves progress and starts a 1.5 s coroutine that
 * opens the next level. ReturnToMainScene stops that coroutine, clears the board, and loads
 * MainScene.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class FaGameController : MonoBehaviour
{
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject levelSelectPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject winPanel;
    [SerializeField] private GameObject gameOverPanel;

    [SerializeField] private Button startButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button returnToMainButton;

    [SerializeField] private Text levelText;
    [SerializeField] private Text scoreText;

    [SerializeField] private Transform levelButtonContainer;
    [SerializeField] private GameObject levelButtonPrefab;

    [SerializeField] private FaLevelController levelController;
    [SerializeField] private FaSlotManager slotManager;

    /// <summary>
    /// Capped at 50 in Start whatever the inspector holds; for example, 80 becomes 50. It bounds
    /// both the generated buttons and the wrap-around in AutoLoadNextLevel.
    /// </summary>
    [SerializeField] private int maxLevel = 50;
    private int currentLevel = 1;

    private int currentScore = 0;

    public static FaGameController Instance { get; private set; }

    /// <summary>
    /// Later copies destroy their GameObject. The first one stays registered until its own
    /// OnDestroy clears Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        // 添加按钮事件
        startButton.onClick.AddListener(OpenLevelSelectPanel);
        restartButton.onClick.AddListener(RestartLevel);
        
        // 添加返回主场景按钮事件
        if (returnToMainButton != null)
        {
            returnToMainButton.onClick.AddListener(ReturnToMainScene);
        }
        
        // 确保游戏结束面板的按钮事件正确绑定
        if (gameOverPanel != null)
        {
            // Only the first Button under the game-over panel is rebound. Its existing listeners
            // are removed so it calls RestartLevel alone, and ShowGameOverPanel repeats this each
            // time the panel opens.
            Button gameOverButton = gameOverPanel.GetComponentInChildren<Button>();
            if (gameOverButton != null)
            {
                gameOverButton.onClick.RemoveAllListeners();
                gameOverButton.onClick.AddListener(RestartLevel);
            }
        }

        maxLevel = Mathf.Min(maxLevel, 50);

        // 生成关卡按钮
        GenerateLevelButtons();

        // 初始化显示
        ShowStartPanel();
        
        // 检查是否需要初始化最高关卡为1
        if (PlayerPrefs.GetInt("HighestLevel", 0) < 1)
        {
            // Sets the unlock record to at least 1. GenerateLevelButtons has already run, but its
            // GetInt default of 1 gives the same unlock state when the key is missing.
            PlayerPrefs.SetInt("HighestLevel", 1);
            PlayerPrefs.Save();
        }
    }
    
    // 生成关卡按钮
    private void GenerateLevelButtons()
    {
        // 获取最高已解锁关卡
        int highestLevel = PlayerPrefs.GetInt("HighestLevel", 1);
        
        for (int i = 1; i <= maxLevel; i++)
        {
            GameObject levelButton = Instantiate(levelButtonPrefab, levelButtonContainer);
            // A for-loop variable is shared by all iterations, so the lambda captures this
            // per-iteration copy; without it every button would receive maxLevel + 1. Labels are
            // zero-padded below 10: 7 shows "07" and 12 shows "12".
            int levelNumber = i; // 创建一个新变量保存当前循环的值
            levelButton.GetComponentInChildren<Text>().text = levelNumber < 10 ? "0" + levelNumber.ToString() : levelNumber.ToString();
            
            // 绑定按钮事件
            levelButton.GetComponent<Button>().onClick.AddListener(() => StartLevel(levelNumber));
            
            // 设置按钮交互状态
            levelButton.GetComponent<Button>().interactable = levelNumber <= highestLevel;
        }
    }

    // 显示开始面板
    private void ShowStartPanel()
    {
        startPanel.SetActive(true);
        levelSelectPanel.SetActive(false);
        gamePanel.SetActive(false);
        winPanel.SetActive(false);
        gameOverPanel.SetActive(false);
    }

    // 打开关卡选择面板
    private void OpenLevelSelectPanel()
    {
        // 播放按钮点击音效
        FaAudioManager.Instance.PlayButtonClick();
        
        // Button states are refreshed after this because HighestLevel may have risen since the
        // buttons were built in Start.
        startPanel.SetActive(false);
        levelSelectPanel.SetActive(true);
        gamePanel.SetActive(false);
        winPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        
        // 更新关卡按钮状态
        UpdateLevelButtons();
    }

    // 开始关卡
    public void StartLevel(int level)
    {
        // 播放按钮点击音效
        FaAudioManager.Instance.PlayButtonClick();
        
        // Every start, including restarts and the automatic next level, resets the score to 0 and
        // empties the slots before the level controller loads the board.
        currentLevel = level;
        currentScore = 0;
        UpdateScoreText();
        
        // 清除所有插槽
        if (slotManager != null)
        {
            slotManager.ClearAllSlots();
        }
        
        startPanel.SetActive(false);
        levelSelectPanel.SetActive(false);
        gamePanel.SetActive(true);
        winPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        
        if (levelText != null)
        {
            levelText.text = "关卡: " + currentLevel.ToString();
        }

        // 加载关卡
        if (levelController != null)
        {
            levelController.LoadLevel(level);
        }
    }

    private void UpdateScoreText()
    {
        if (scoreText != null)
        {
            scoreText.text = "分数: " + currentScore.ToString();
        }
    }
    // 添加分数
    public void AddScore(int points)
    {
        // Points are added without any cap, and a negative value lowers the score.
        currentScore += points;
        UpdateScoreText();
    }

    // 检查游戏状态
    public void CheckGameState()
    {
        if (levelController == null)
        {
            return;
        }
        
        // Tests for a win before game over. A win needs both the board count and the occupied-slot
        // count to be 0. A missing slot manager counts as no occupied slots and never reports game
        // over.
        int blockCount = levelController.GetActiveBlockCount();
        int slotBlockCount = slotManager != null ? slotManager.GetOccupiedSlotCount() : 0;

        // 当所有积木都移出棋盘且插槽都清空时玩家获胜
        if (blockCount == 0 && slotBlockCount == 0)
        {
            ShowLevelComplete();
        }
        // 当所有插槽满且没有匹配的积木时失败
        else if (slotManager != null && slotManager.IsGameOver())
        {
            ShowGameOverPanel();
        }
    }

    // 显示过关
    private void ShowLevelComplete()
    {
        // 如果winPanel不存在，直接进入下一关
        if (winPanel == null)
        {
            // 直接自动进入下一关
            StartCoroutine(AutoLoadNextLevel());
            // Returning here skips SaveLevelProgress and the completion sound, so with no win
            // panel the unlock record and best score are not updated.
            return;
        }
        
        // 保存关卡进度
        SaveLevelProgress();
        
        // 播放过关音效
        if (FaAudioManager.Instance != null)
        {
            FaAudioManager.Instance.PlayLevelComplete();
        }
        
        // 显示过关面板
        if (startPanel != null) startPanel.SetActive(false);
        if (levelSelectPanel != null) levelSelectPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);

        winPanel.SetActive(true);
        // Moving the panel to the last sibling makes it draw after, and so above, the other
        // children of its parent.
        winPanel.transform.SetAsLastSibling();

        Canvas winCanvas = winPanel.GetComponentInParent<Canvas>();
        if (winCanvas != null && winCanvas.renderMode == RenderMode.WorldSpace)
        {
            if (winPanel.GetComponent<RectTransform>() != null)
            {
                Camera mainCamera = Camera.main;
                if (mainCamera != null)
                {
                    // In a world-space canvas the panel is placed 5 units along the camera's
                    // forward direction and given the camera's rotation, so it faces the view.
                    winPanel.transform.position = mainCamera.transform.position + mainCamera.transform.forward * 5f;
                    winPanel.transform.rotation = mainCamera.transform.rotation;
                }
            }
        }

        foreach (Transform child in winPanel.transform)
        {
            child.gameObject.SetActive(true);
        }

        // 自动进入下一关（延迟1.5秒）
        StartCoroutine(AutoLoadNextLevel());
    }

    // 显示游戏结束面板
    public void ShowGameOverPanel()
    {
        // 播放游戏结束音效
        if (FaAudioManager.Instance != null)
        {
            // The game-over cue reuses the button click sound.
            FaAudioManager.Instance.PlayButtonClick();
        }
        
        // 隐藏过关面板
        if (winPanel != null)
        {
            winPanel.SetActive(false);
        }
        
        // 显示游戏结束面板
        if (gameOverPanel != null)
        {
            gameOverPanel.SetActive(true);
            
            // 确保游戏结束面板的按钮事件正确绑定
            Button gameOverButton = gameOverPanel.GetComponentInChildren<Button>();
            if (gameOverButton != null)
            {
                // 移除旧的事件监听器，避免重复
                gameOverButton.onClick.RemoveAllListeners();
                // 添加新的事件监听器
                gameOverButton.onClick.AddListener(RestartLevel);
            }
        }
    }

    // 重新开始当前关卡
    public void RestartLevel()
    {
        // 播放按钮点击音效
        if (FaAudioManager.Instance != null)
        {
            FaAudioManager.Instance.PlayButtonClick();
        }
        
        // 隐藏游戏结束面板
        if (gameOverPanel != null)
        {
            // StartLevel, called below, sets all panels again, clears the slots and resets the
            // score, so a restart rebuilds the level from scratch.
            gameOverPanel.SetActive(false);
        }
        
        // 显示游戏面板
        gamePanel.SetActive(true);
        
        // 重新开始当前关卡
        StartLevel(currentLevel);
    }
    
    // 自动进入下一关
    private IEnumerator AutoLoadNextLevel()
    {
        // 延迟1.5秒，让玩家看到过关效果
        yield return new WaitForSeconds(1.5f);
        
        // 隐藏过关面板
        if (winPanel != null)
        {
            // After the 1.5 s wait the next level is currentLevel + 1, wrapping to 1 past
            // maxLevel. With maxLevel 50, finishing level 12 starts 13, and finishing level 50
            // starts level 1.
            winPanel.SetActive(false);
        }
        
        // 计算下一关卡
        int nextLevel = (currentLevel + 1 <= maxLevel) ? (currentLevel + 1) : 1;
        
        // 开始下一关
        StartLevel(nextLevel);
    }
    
    // 保存关卡进度
    private void SaveLevelProgress()
    {
        // 获取当前最高关卡
        int highestLevel = PlayerPrefs.GetInt("HighestLevel", 1);
        
        // 如果当前关卡就是最高关卡，解锁下一关
        if (currentLevel == highestLevel)
        {
            // Unlocks only when the finished level is the newest unlocked one, so replaying an
            // earlier level changes nothing. Example: with HighestLevel 4, finishing level 4
            // writes 5, while finishing level 2 writes nothing.
            PlayerPrefs.SetInt("HighestLevel", currentLevel + 1);
        }
        
        // 保存当前关卡的最高分数
        int bestScore = PlayerPrefs.GetInt("Level" + currentLevel.ToString() + "Score", 0);
        // Best scores are stored per level under keys such as Level3Score and are replaced only by
        // a strictly higher score.
        if (currentScore > bestScore)
        {
            PlayerPrefs.SetInt("Level" + currentLevel.ToString() + "Score", currentScore);
        }
        PlayerPrefs.Save();
    }
    
    // 更新关卡按钮状态
    private void UpdateLevelButtons()
    {
        int highestLevel = PlayerPrefs.GetInt("HighestLevel", 1);
        
        int index = 0;
        foreach (Transform child in levelButtonContainer)
        {
            // Assumes the container's children are in level order, so the nth child is level n.
            // Example: HighestLevel 3 enables buttons 1 to 3 and shows StarIcon on 1 and 2, the
            // levels already passed.
            index++;
            Button button = child.GetComponent<Button>();
            button.interactable = index <= highestLevel;
            
            // 显示已通关的关卡
            Transform starIcon = child.Find("StarIcon");
            if (starIcon != null)
            {
                starIcon.gameObject.SetActive(index < highestLevel);
            }
        }
    }

    // 强制显示过关面板
    public void ForceShowWinPanel()
    {
        // 隐藏其他面板
        if (startPanel != null) startPanel.SetActive(false);
        if (levelSelectPanel != null) levelSelectPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        
        // 显示过关面板
        if (winPanel != null)
        {
            // Unlike ShowLevelComplete, this does nothing at all without a win panel. When the
            // panel has no parent Canvas, it enables a Renderer and plays a ParticleSystem on the
            // panel itself.
            winPanel.SetActive(true);
            
            // 确保WinPanel及其子对象都是可见的
            foreach (Transform child in winPanel.transform)
            {
                child.gameObject.SetActive(true);
            }
            
            // 重置WinPanel的层级顺序，确保它在最上层
            winPanel.transform.SetAsLastSibling();
            
            // 确保WinPanel在摄像机前方可见
            Canvas winCanvas = winPanel.GetComponentInParent<Canvas>();
            if (winCanvas != null)
            {
                // 如果是World Space模式，调整WinPanel的位置
                if (winCanvas.renderMode == RenderMode.WorldSpace)
                {
                    // 获取主摄像机
                    Camera mainCamera = Camera.main;
                    if (mainCamera != null)
                    {
                        // 将WinPanel放在摄像机前方一定距离
                        winPanel.transform.position = mainCamera.transform.position + mainCamera.transform.forward * 5f;
                        winPanel.transform.rotation = mainCamera.transform.rotation;
                    }
                }
            }
            else
            {
                // 如果父级没有Canvas，检查WinPanel本身是否有Renderer组件
                Renderer renderer = winPanel.GetComponent<Renderer>();
                if (renderer != null)
                {
                    renderer.enabled = true;
                }
                
                // 确保有ParticleSystem的特效物体正确播放
                ParticleSystem particleSystem = winPanel.GetComponent<ParticleSystem>();
                if (particleSystem != null)
                {
                    particleSystem.Play();
                }
            }
            
            // 保存关卡进度
            SaveLevelProgress();
            
            // 播放过关音效
            if (FaAudioManager.Instance != null)
            {
                FaAudioManager.Instance.PlayLevelComplete();
            }
            
            // 自动进入下一关
            StartCoroutine(AutoLoadNextLevel());
        }
    }
    
    // 返回主场景
    public void ReturnToMainScene()
    {
        // 播放按钮点击音效
        if (FaAudioManager.Instance != null)
        {
            FaAudioManager.Instance.PlayButtonClick();
        }
        
        // 清理游戏场景状态
        CleanupGameState();
        
        // 确保音频管理器的状态被重置
        if (FaAudioManager.Instance != null)
        {
            // The audio manager survives the scene load, so only its one-shot effects are stopped
            // here; the background music keeps playing.
            FaAudioManager.Instance.ResetState();
        }
        
        // 加载主场景
        SceneManager.LoadScene("MainScene");
    }
    
    // 清理游戏状态
    private void CleanupGameState()
    {
        // 重置游戏状态
        currentScore = 0;
        
        // 清除所有插槽
        if (slotManager != null)
        {
            slotManager.ClearAllSlots();
        }
        
        // 清除所有积木
        if (levelController != null)
        {
            levelController.ClearBlocks();
        }
        
        // 隐藏所有面板
        if (startPanel != null) startPanel.SetActive(false);
        if (levelSelectPanel != null) levelSelectPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (winPanel != null) winPanel.SetActive(false);
        // Coroutines are stopped after the panels are hidden. This cancels a pending
        // AutoLoadNextLevel, which would otherwise call StartLevel while the scene changes.
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        
        // 停止所有协程，避免加载第一关
        StopAllCoroutines();
    }
    
    // 在场景销毁时清理
    private void OnDestroy()
    {
        // 确保只有当前实例被销毁时才重置单例
        if (Instance == this)
        {
            // Clearing Instance lets the controller in a newly loaded scene register itself in its
            // own Awake.
            Instance = null;
        }
        // 停止所有协程
        StopAllCoroutines();
    }
}
