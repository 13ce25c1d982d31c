/*
 * Runs one round of the icon game. StartGame resets score, difficulty counters and flags, then
 * hands off to qpdUIManager and qpdIconSpawner. AddScore adds points and raises difficulty at
 * score thresholds. GameOver stops spawning, shows the end screen and, two seconds later, restarts
 * at the same difficulty. Other classes read state through the static Instance, which is cleared
 * on destroy, and ReturnToMainScene tears the round down before loading another scene.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理器:负责游戏核心逻辑
/// </summary>
public class qpdGameManager : MonoBehaviour
{
    // 单例实例
    public static qpdGameManager Instance;
    
    [Header("游戏状态")]
    public int currentDifficulty = 1;        // 当前选择的难度(1,2,3)
    public int currentScore;                 // 当前得分
    [Header("游戏状态标志")]
    public bool isGameOver;                  // 游戏是否结束
    public bool isPlaying;                   // 游戏是否正在进行
    
    /// <summary>
    /// Score at which the last step happened; thresholds are measured from this score, so steps
    /// come every N points after the previous step, not at fixed multiples.
    /// </summary>
    private int lastScoreForWrongCount;      // 上次达到错误识别数的得分
    private int lastScoreForImage;           // 上次达到图像变化分数的得分
    
    // 动态难度调整
    public int currentImageIndex = 1;        // 当前使用的图片索引
    /// <summary>
    /// Rises by one per scoreToIncreaseWrongCount points and is capped at 10 in
    /// CheckDifficultyIncrease.
    /// </summary>
    public int wrongDirectionCount = 1;      // 可能的错误方向数量
    
    [Header("难度递增设置")]
    public int scoreToIncreaseWrongCount = 300; // 每获得300分增加一定数量错误识别
    public int scoreToChangeImage = 500;       // 每获得500分更换图片
    
    /// <summary>
    /// Awake在对象创建时调用,初始化单例
    /// </summary>
    private void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Start在第一帧前调用
    /// </summary>
    private void Start()
    {
        // 显示开始面板,隐藏游戏面板
        qpdUIManager.Instance.ShowStartPanel();
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame(int difficulty)
    {
        // 设置难度
        currentDifficulty = difficulty;
        
        // 重置分数
        currentScore = 0;
        
        // 初始化游戏难度参数
        currentImageIndex = 1;
        wrongDirectionCount = 1;
        lastScoreForWrongCount = 0;
        lastScoreForImage = 0;
        
        // 重置游戏状态
        isGameOver = false;
        isPlaying = true;
        
        // 切换UI显示
        qpdUIManager.Instance.ShowGamePanel();
        
        // 更新得分显示
        qpdUIManager.Instance.UpdateScore(currentScore);
        
        // 开始生成图标
        qpdIconSpawner.Instance.StartSpawning();
    }
    
    /// <summary>
    /// 增加得分
    /// </summary>
    public void AddScore(int points)
    {
        currentScore += points;
        qpdUIManager.Instance.UpdateScore(currentScore);
        
        // 检查是否需要增加难度
        CheckDifficultyIncrease();
    }
    
    /// <summary>
    /// 检查是否需要增加难度
    /// </summary>
    private void CheckDifficultyIncrease()
    {
        // 检查错误方向数量递增
        if (currentScore - lastScoreForWrongCount >= scoreToIncreaseWrongCount)
        {
            // At most one step per call: if a single AddScore goes from 250 to 900 with the 300
            // threshold, the count rises once, the baseline becomes 900, and the next step needs
            // 1200.
            wrongDirectionCount++;
            wrongDirectionCount = Mathf.Min(wrongDirectionCount, 10);
            lastScoreForWrongCount = currentScore;
            
            // 打印调试信息
            Debug.Log($"难度增加: 错误方向数量 = {wrongDirectionCount}");
        }
        
        // 检查图片变化
        if (currentScore - lastScoreForImage >= scoreToChangeImage)
        {
            // The image index stops at 3; from then on lastScoreForImage is not updated, so the
            // threshold test keeps passing but changes nothing.
            if (currentImageIndex < 3)
            {
                currentImageIndex++;
                lastScoreForImage = currentScore;
                
                // 打印调试信息
                Debug.Log($"切换图片: 使用 {currentDifficulty}.{currentImageIndex}");
            }
        }
    }
    
    /// <summary>
    /// 游戏结束
    /// </summary>
    public void GameOver()
    {
        // This guard makes repeated GameOver calls harmless while a restart is pending, so only
        // one RestartGame gets scheduled.
        if (isGameOver)
        {
            return;
        }

        isGameOver = true;
        // The flags change before the spawner and UI calls, so icon clicks arriving meanwhile
        // already see the game as over.
        isPlaying = false;
        
        // 停止生成图标
        qpdIconSpawner.Instance.StopSpawning();
        
        // 显示游戏结束界面
        qpdUIManager.Instance.ShowGameOver();
        
        // 播放失败音效
        qpdAudioManager.Instance.PlayFailSound();
        
        // 延迟2秒后重新开始游戏
        Invoke(nameof(RestartGame), 2f);
    }
    
    /// <summary>
    /// 重新开始游戏
    /// </summary>
    private void RestartGame()
    {
        // 清除所有现有图标
        qpdIconSpawner.Instance.ClearAllIcons();
        
        // 重新开始游戏
        StartGame(currentDifficulty);
        
        // 隐藏游戏结束界面
        qpdUIManager.Instance.HideGameOver();
    }
    
    /// <summary>
    /// 返回主场景
    /// </summary>
    public void ReturnToMainScene()
    {
        // 清理场景资源
        CleanupScene();
        
        // 加载主场景
        SceneManager.LoadScene("MainScene");
    }
    
    /// <summary>
    /// 清理场景资源
    /// 防止场景切换时的空引用
    /// </summary>
    private void CleanupScene()
    {
        // 停止所有协程
        StopAllCoroutines();

        // 清理图标生成器
        if (qpdIconSpawner.Instance != null)
        {
            // Icons are cleared and then spawning is stopped; both steps are skipped when no
            // spawner instance exists.
            qpdIconSpawner.Instance.ClearAllIcons();
            qpdIconSpawner.Instance.StopSpawning();
        }
        
        // 重置游戏状态
        isGameOver = false;
        // Only the flags and the score are reset here; the difficulty counters are reset by the
        // next StartGame.
        isPlaying = false;
        currentScore = 0;
    }
    
    /// <summary>
    /// OnDestroy在对象销毁时调用
    /// 处理单例的清理
    /// </summary>
    private void OnDestroy()
    {
        // 清理场景资源
        CleanupScene();
        
        // 清理单例引用，防止场景切换时的空引用
        if (Instance == this)
        {
            // The check stops a destroyed duplicate from clearing the live manager's reference.
            Instance = null;
        }
    }
}
