/*
 * Keeps score and level for the snake game and passes changes to SnUIManager. BeginGame zeroes
 * both, places the food and sets Playing; it runs from Start for the first game and from
 * StartNewGame after the snake is reset. GameOver and ExitScene both switch to Menu, and GameOver
 * acts only once per game.
 */
using UnityEngine;

/// <summary>
/// 贪吃蛇游戏管理器（单例）：游戏状态、计分、等级，并驱动SnUIManager。
/// Each food scores pointsPerFood; every pointsPerLevel points raise the level. The game starts
/// as the scene opens; a wall or the snake's own body ends it (SnSnake calls GameOver).
/// </summary>
public class SnGameManager : MonoBehaviour
{
    public static SnGameManager Instance { get; private set; }

    public enum GameState
    {
        Playing,
        Menu
    }

    public GameState currentState = GameState.Menu;

    [Header("引用")]
    public SnSnake snake;
    public SnFood food;
    public SnUIManager uiManager;

    [Header("计分")]
    public int pointsPerFood = 10;
    public int pointsPerLevel = 50;

    private int score;
    private int level = 1;

    private void Awake()
    {
        // Assigned with no duplicate check; OnDestroy clears it only if it still points here.
        Instance = this;
    }

    private void Start()
    {
        // 蛇在自己的Start中生成，这里只开始计分和放置食物
        BeginGame();
    }

    /// <summary>
    /// 重新开始：蛇回到起点
    /// </summary>
    public void StartNewGame()
    {
        if (snake != null)
        {
            snake.ResetSnake();
        }
        BeginGame();
    }

    private void BeginGame()
    {
        score = 0;
        level = 1;
        if (uiManager != null)
        {
            uiManager.UpdateScore(score);
            uiManager.UpdateLevelDisplay(level);
        }
        if (food != null)
        {
            food.SpawnFood();
        }
        currentState = GameState.Playing;
    }

    /// <summary>
    /// 吃到食物加分，够分升级
    /// </summary>
    public void AddScore()
    {
        score += pointsPerFood;
        if (uiManager != null)
        {
            uiManager.UpdateScore(score);
        }

        // pointsPerLevel must be non-zero. Example: with 10 per food and 50 per level, a score of
        // 40 gives level 1 and 50 gives level 2. The level only goes up, and the level-up popup
        // shows only when it does.
        int newLevel = 1 + score / pointsPerLevel;
        if (newLevel > level)
        {
            level = newLevel;
            if (uiManager != null)
            {
                uiManager.UpdateLevelDisplay(level);
                uiManager.ShowLevelUp(level);
            }
        }
    }

    /// <summary>
    /// 撞墙或撞到自己：游戏结束
    /// </summary>
    public void GameOver()
    {
        // Repeated hits in one game show the game-over UI only once.
        if (currentState != GameState.Playing) return;
        currentState = GameState.Menu;
        if (uiManager != null)
        {
            uiManager.ShowGameOver();
        }
        Debug.Log($"贪吃蛇游戏结束，得分：{score}");
    }

    /// <summary>
    /// 退出场景前停止游戏
    /// </summary>
    public void ExitScene()
    {
        currentState = GameState.Menu;
        Debug.Log("退出贪吃蛇场景");
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
