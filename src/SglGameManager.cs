/*
 * Runs the chain-matching game: it holds the game state, the chain of selected fruits and the
 * score, and coordinates the UI, grid, audio and score managers, finding any that are not set in
 * the scene. SglFruit pointer events arrive as OnDragStart, OnDragEnter and OnDragExit, and Update
 * ends the drag when the mouse button is released. A chain of at least minMatchCount fruits is
 * scored, animated away, removed from the grid and followed by a drop and refill, while a shorter
 * chain is put back to sleep. isProcessingMatch blocks new drags during that sequence, and
 * StartNewGame shows the game panel before the grid is built.
 */
using UnityEngine;
using UnityEngine.UI; // 添加UI命名空间支持
using System.Collections;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// 游戏核心管理器
/// 负责游戏状态管理、拖拽逻辑、核心游戏逻辑
/// 支持Android竖屏全民版适配
/// </summary>
public class SglGameManager : MonoBehaviour
{
    [Header("游戏配置")]
    public int gridWidth = 7;           // 网格宽度 - 适配竖屏
    public int gridHeight = 7;          // 网格高度 - 适配竖屏
    public int fruitTypes = 6;          // 水果种类数量
    /// <summary>
    /// Shortest chain that scores. It is also the game-over threshold: the game ends when fewer
    /// fruits than this remain on the grid.
    /// </summary>
    public int minMatchCount = 3;       // 最小消除数量
    
    [Header("分数配置")]
    public int baseScore = 100;         // 基础分数 - 降低难度
    public int bonusScorePerFruit = 50; // 每个额外水果的奖励分数
    
    [Header("游戏状态")]
    public GameState currentGameState = GameState.Menu;
    
    [Header("管理器引用")]
    public SglUIManager uiManager;
    public SglGridManager gridManager;
    public SglAudioManager audioManager;
    public SglScoreManager scoreManager;
    public SglCanvasAdapter canvasAdapter; // 添加Canvas适配器
    
    // 私有变量 - 优化内存分配
    private List<SglFruit> selectedFruits = new List<SglFruit>(10);
    /// <summary>
    /// Running total kept here and pushed to the score manager after each match.
    /// </summary>
    private int currentScore = 0;
    /// <summary>
    /// True from the start of ProcessMatch until the refill finishes. Drag start and drag enter are
    /// refused while it is set.
    /// </summary>
    private bool isProcessingMatch = false;
    /// <summary>
    /// Set by OnDragStart. Update checks it each frame, so a release anywhere on screen ends the
    /// chain.
    /// </summary>
    private bool isDragging = false;
    
    // 游戏状态枚举
    public enum GameState
    {
        Menu,       // 主菜单
        Playing,    // 游戏中
        GameOver,   // 游戏结束
        Paused      // 暂停
    }
    
    // 单例模式
    public static SglGameManager Instance { get; private set; }
    
    private void Awake()
    {
        // The first manager becomes the instance, and any later one destroys its own GameObject.
        if (Instance == null)
        {
            Instance = this;
            // 不使用 DontDestroyOnLoad，每个场景都有自己的管理器
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        InitializeGame();
    }
    
    private void Update()
    {
        // 处理拖拽结束事件
        if (isDragging && Input.GetMouseButtonUp(0))
        {
            // The release is polled here because the fruits only report pointer down, enter and
            // exit.
            OnDragEnd();
        }
        
        // 处理Android返回键
        HandleAndroidBackKey();
    }
    
    /// <summary>
    /// 处理Android返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            switch (currentGameState)
            {
                // Pausing only changes the state. Drag start and drag enter require Playing, so
                // the board stops accepting chains while paused.
                case GameState.Playing:
                    // 游戏中按返回键暂停游戏
                    SetGameState(GameState.Paused);
                    if (uiManager != null)
                    {
                        uiManager.ShowMessage("游戏已暂停，点击继续游戏");
                    }
                    break;
                    
                case GameState.Paused:
                    // 暂停状态按返回键继续游戏
                    SetGameState(GameState.Playing);
                    break;
                    
                case GameState.GameOver:
                    // 游戏结束状态返回主菜单
                    SetGameState(GameState.Menu);
                    break;
                    
                case GameState.Menu:
                    // 主菜单状态退出应用
                    Application.Quit();
                    break;
            }
        }
    }
    
    /// <summary>
    /// 初始化游戏
    /// </summary>
    private void InitializeGame()
    {
        // 确保Canvas适配器正确初始化
        if (canvasAdapter == null)
        {
            // Inspector references are kept when set. Otherwise the first active object of each
            // type in the scene is used.
            canvasAdapter = FindObjectOfType<SglCanvasAdapter>();
        }
        
        // 重新应用Canvas适配，确保重启后适配正确
        if (canvasAdapter != null)
        {
            canvasAdapter.LogScreenInfo();
            // 不需要显式调用ApplyAdaptation，Canvas适配器会自动处理
        }
        else
        {
            Debug.LogWarning("SglGameManager: 未找到Canvas适配器，UI适配可能存在问题！");
        }
        
        // 创建必要的管理器
        if (uiManager == null)
            uiManager = FindObjectOfType<SglUIManager>();
        
        if (gridManager == null)
            gridManager = FindObjectOfType<SglGridManager>();
            
        if (audioManager == null)
            audioManager = FindObjectOfType<SglAudioManager>();
            
        if (scoreManager == null)
            scoreManager = FindObjectOfType<SglScoreManager>();
        
        // 设置初始状态
        SetGameState(GameState.Menu);
        
        // 播放背景音乐
        if (audioManager != null)
        {
            audioManager.PlayBackgroundMusic();
        }
    }
    
    /// <summary>
    /// 设置游戏状态
    /// </summary>
    public void SetGameState(GameState newState)
    {
        // Setting the current state again does nothing. So the SetGameState(Menu) call from
        // InitializeGame shows no panel while the field still holds its Menu default.
        if (currentGameState == newState) return;
        
        Debug.Log($"游戏状态改变: 从 {currentGameState} 到 {newState}");
        currentGameState = newState;
        
        // 根据状态显示相应的面板
        if (uiManager != null)
        {
            // Only Menu and GameOver open a panel here. The game panel is shown by StartNewGame,
            // and Paused shows none.
            switch (newState)
            {
                case GameState.Menu:
                    uiManager.ShowStartPanel(null); // 显示开始面板
                    break;
                    
                case GameState.GameOver:
                    uiManager.ShowGameOverPanel(null); // 显示游戏结束面板
                    break;
            }
        }
    }

    /// <summary>
    /// 开始新游戏
    /// </summary>
    public void StartNewGame()
    {
        // Score, the match flag and the chain are all reset before the state turns to Playing.
        currentScore = 0;
        if (scoreManager != null)
        {
            scoreManager.ResetScore();
        }
        if (uiManager != null)
        {
            uiManager.UpdateScoreDisplay(0);
        }
        
        isProcessingMatch = false;
        ClearSelection();
        
        SetGameState(GameState.Playing);
        
        // 先显示游戏面板，然后生成网格
        if (uiManager != null)
        {
            // The grid is built from the panel's completion callback, one frame later. Without a
            // UI manager, the grid is never generated.
            uiManager.ShowGamePanel(() => {
                // 游戏面板显示完成后，生成网格
                StartCoroutine(GenerateGridWhenReady());
            });
        }
        else
        {
            Debug.LogError("UIManager未找到！");
        }
    }
    
    private IEnumerator GenerateGridWhenReady()
    {
        // 等待一帧让UI更新
        yield return null;
        
        // 生成网格
        if (gridManager != null)
        {
            gridManager.GenerateGrid();
        }
        else
        {
            Debug.LogError("GridManager未找到！");
        }
    }
    
    /// <summary>
    /// 拖拽开始
    /// </summary>
    public void OnDragStart(SglFruit fruit)
    {
        // The pressed fruit starts a fresh chain and replaces any leftover selection.
        if (currentGameState != GameState.Playing || isProcessingMatch) return;
        
        isDragging = true;
        ClearSelection();
        SelectFruit(fruit);
        
        // 播放拖拽开始音效
        if (audioManager != null)
        {
            audioManager.PlayClickSound();
        }
    }
    
    /// <summary>
    /// 鼠标进入水果
    /// </summary>
    public void OnDragEnter(SglFruit fruit)
    {
        // Enter events outside a drag, such as plain hovering, are ignored. A fruit already in the
        // chain is not added again.
        if (!isDragging || currentGameState != GameState.Playing || isProcessingMatch) return;
        
        // 检查是否可以连接
        if (CanConnectToSelected(fruit) && !selectedFruits.Contains(fruit))
        {
            SelectFruit(fruit);
        }
    }
    
    /// <summary>
    /// 鼠标离开水果
    /// </summary>
    public void OnDragExit(SglFruit fruit)
    {
        // 不立即取消选择，等到松手时再决定
        if (!selectedFruits.Contains(fruit))
        {
            // A fruit outside the chain is asked to sleep when the pointer leaves it. SglFruit
            // ignores this if the fruit is not awake or is animating.
            fruit.PlaySleepAnimation();
        }
    }
    
    /// <summary>
    /// 拖拽结束
    /// </summary>
    private void OnDragEnd()
    {
        isDragging = false;
        
        // 检查是否满足最小消除数量
        if (selectedFruits.Count >= minMatchCount)
        {
            // With the default minimum of 3, a chain of 2 is reset, and a chain of 3 or more is
            // scored.
            StartCoroutine(ProcessMatch());
        }
        else
        {
            // 不满足条件，取消所有选择并恢复睡眠状态
            StartCoroutine(ResetAllFruitsToSleep());
        }
    }
    
    /// <summary>
    /// 重置所有水果到睡眠状态
    /// </summary>
    private IEnumerator ResetAllFruitsToSleep()
    {
        // 先取消所有选择状态
        foreach (var fruit in selectedFruits)
        {
            // Each fruit is deselected and asked to sleep. A fruit still in its wake animation
            // ignores the sleep request.
            fruit.SetSelected(false);
            fruit.PlaySleepAnimation();
        }
        
        ClearSelection();
        yield return null;
    }
    
    /// <summary>
    /// 选择水果
    /// </summary>
    private void SelectFruit(SglFruit fruit)
    {
        // The chain keeps selection order. Index 0 fixes the type, and the last entry is the
        // anchor for adjacency.
        selectedFruits.Add(fruit);
        fruit.SetSelected(true); // 直接设置选中状态，显示选中框
        if (!fruit.isAwake)
        {
            fruit.PlayAwakeAnimation();
        }
    }
    
    /// <summary>
    /// 检查是否可以连接到已选择的水果(简化规则)
    /// </summary>
    private bool CanConnectToSelected(SglFruit fruit)
    {
        if (selectedFruits.Count == 0) return false;
        
        // 检查类型是否相同
        if (fruit.fruitType != selectedFruits[0].fruitType) return false;
        
        // 检查是否与最后选中的水果相邻
        SglFruit lastFruit = selectedFruits[selectedFruits.Count - 1];
        // Adjacency is decided by the grid manager. Checking against the last fruit, not any
        // fruit, keeps the chain a connected path.
        return gridManager.AreAdjacent(lastFruit, fruit);
    }
    

    /// <summary>
    /// 处理消除匹配
    /// </summary>
    private IEnumerator ProcessMatch()
    {
        isProcessingMatch = true;
        
        // 计算分数
        int earnedScore = CalculateScore(selectedFruits.Count);
        currentScore += earnedScore;
        
        // 播放消除音效
        if (audioManager != null)
        {
            audioManager.PlayMatchSound();
        }
        
        // 消除动画
        foreach (var fruit in selectedFruits)
        {
            // The removal animations run in parallel. The half-second wait that follows equals
            // SglFruit's default destroyDuration.
            fruit.PlayDestroyAnimation();
        }
        
        // 等待动画完成
        yield return new WaitForSeconds(0.5f);
        
        // 移除已选中的水果
        gridManager.RemoveFruits(selectedFruits);
        
        // 更新分数显示 - 使用ScoreManager
        if (scoreManager != null)
        {
            scoreManager.UpdateScore(currentScore);
            scoreManager.ShowScorePopup(earnedScore, Vector3.zero);
        }
        
        // The list is emptied directly, without deselecting the fruits, after RemoveFruits has
        // used it.
        selectedFruits.Clear();
        
        // 检查游戏是否结束
        if (IsGameOver())
        {
            // When the game ends, the drop and refill are skipped.
            EndGame();
        }
        else
        {
            // 触发下落和补充
            yield return StartCoroutine(gridManager.DropAndRefillFruits());
        }
        
        isProcessingMatch = false;
    }
    
    /// <summary>
    /// 计算分数 - 降低难度，减少分数增长
    /// </summary>
    private int CalculateScore(int matchCount)
    {
        // With baseScore 100, bonus 50 and a minimum of 3, a chain of 5 scores 100 + 2 × 50 = 200,
        // and a chain of 3 scores 100.
        int score = baseScore;
        
        // 3拼为基础分数，每个额外的水果才有奖励
        if (matchCount > minMatchCount)
        {
            score += (matchCount - minMatchCount) * bonusScorePerFruit;
        }
        
        return score;
    }
    
    /// <summary>
    /// 清除选择状态
    /// </summary>
    public void ClearSelection()
    {
        for (int i = 0; i < selectedFruits.Count; i++)
        {
            // Null entries are skipped, for example fruits destroyed while still in the list.
            if (selectedFruits[i] != null)
            {
                selectedFruits[i].SetSelected(false);
            }
        }
        selectedFruits.Clear();
    }
    
    /// <summary>
    /// 检查游戏是否结束
    /// </summary>
    private bool IsGameOver()
    {
        return gridManager.GetFruitCount() < minMatchCount;
    }
    
    /// <summary>
    /// 游戏结束
    /// </summary>
    private void EndGame()
    {
        // 播放游戏结束音效
        if (audioManager != null)
        {
            audioManager.PlayGameOverSound();
        }
        
        // 使用状态机
        SetGameState(GameState.GameOver);
        
        Debug.Log($"游戏结束！最终分数：{currentScore}");
    }
    
    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // The old grid is cleared before StartNewGame builds a new one after the game panel is
        // shown.
        ClearSelection();
        if (gridManager != null)
        {
            gridManager.ClearGrid();
        }
        StartNewGame();
    }
    
    /// <summary>
    /// 获取当前分数
    /// </summary>
    public int GetCurrentScore()
    {
        return currentScore;
    }
    
    /// <summary>
    /// 清理场景资源 - 场景切换前调用
    /// </summary>
    public void CleanupScene()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理选中状态
        ClearSelection();
        
        // 重置状态
        isProcessingMatch = false;
        isDragging = false;
        
        // 清理网格
        if (gridManager != null)
        {
            gridManager.ClearGrid();
        }
        
        // 停止音频
        if (audioManager != null)
        {
            audioManager.StopBackgroundMusic();
            audioManager.StopAllSoundEffects();
        }
        
        // 清理单例引用
        if (Instance == this)
        {
            // The instance is released only if it is this object, so destroying a duplicate leaves
            // the active manager registered.
            Instance = null;
        }
        
        Debug.Log("场景资源清理完成");
    }
    
    /// <summary>
    /// 对象销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        // Runs the same cleanup whenever the object is destroyed, for example when the scene
        // changes.
        CleanupScene();
    }
}
