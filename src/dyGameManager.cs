/*
 * Runs rounds of the fish game. StartGame clears every enemy fish, resets score, level and the
 * player, and arms the spawn timer; while a round is playing, Update spawns a fish from a random
 * side every spawnInterval seconds. AddScore raises the level as points accumulate, and GameOver
 * hides the player and shows the final score; both do nothing outside a round. The start and
 * restart buttons both call StartGame, so a restart reuses the scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 大鱼吃小鱼游戏管理器：开始、生成敌方鱼、计分升级、游戏结束和重新开始。
/// Eating a fish adds its level to the score; every scorePerLevel points raise the player one
/// level, up to maxLevel. Fish spawn at levels 1 to playerLevel + 1, so some are always too big.
/// </summary>
public class dyGameManager : MonoBehaviour
{
    public static dyGameManager Instance { get; private set; }

    [Header("玩家")]
    public dyPlayerFish playerFish;
    public int playerLevel = 1;         // 玩家等级
    public int maxLevel = 5;            // 最高等级
    public int scorePerLevel = 5;       // 每升一级所需分数

    [Header("敌方鱼")]
    public dyEnemyFish enemyFishPrefab;
    public float spawnInterval = 1.5f;  // 生成间隔（秒）
    public float spawnX = 10f;          // 从屏幕两侧外生成
    public float spawnRangeY = 4f;

    [Header("界面")]
    public GameObject startPanel;
    public GameObject gameOverPanel;
    public Text scoreText;
    public Text levelText;
    public Text finalScoreText;
    public Button startButton;
    public Button restartButton;

    private int score;
    private bool isPlaying;
    private float spawnTimer;

    void Awake()
    {
        Instance = this;
    }

    void Start()
    {
        if (startButton != null) startButton.onClick.AddListener(StartGame);
        if (restartButton != null) restartButton.onClick.AddListener(StartGame);
        if (startPanel != null) startPanel.SetActive(true);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        if (playerFish != null) playerFish.gameObject.SetActive(false);
        UpdateUI();
    }

    void Update()
    {
        if (!isPlaying) return;
        spawnTimer -= Time.deltaTime;
        if (spawnTimer <= 0f)
        {
            spawnTimer = spawnInterval;
            SpawnEnemyFish();
        }
    }

    // 开始（或重新开始）游戏：清掉场上的鱼，分数和等级归零
    public void StartGame()
    {
        foreach (dyEnemyFish fish in FindObjectsOfType<dyEnemyFish>())
        {
            Destroy(fish.gameObject);
        }
        score = 0;
        playerLevel = 1;
        // The first fish appears half a second after the start rather than a full interval later.
        spawnTimer = 0.5f;
        if (playerFish != null)
        {
            playerFish.gameObject.SetActive(true);
            playerFish.ResetPlayer();
        }
        if (startPanel != null) startPanel.SetActive(false);
        if (gameOverPanel != null) gameOverPanel.SetActive(false);
        isPlaying = true;
        UpdateUI();
    }

    // 从左或右侧生成一条敌方鱼
    void SpawnEnemyFish()
    {
        if (enemyFishPrefab == null) return;
        float side = Random.value < 0.5f ? -1f : 1f;
        // Fish start just beyond the screen edge at spawnX on the chosen side, at a random height
        // within spawnRangeY of the centre.
        Vector3 pos = new Vector3(side * spawnX, Random.Range(-spawnRangeY, spawnRangeY), 0f);
        dyEnemyFish fish = Instantiate(enemyFishPrefab, pos, Quaternion.identity);
        // The integer Random.Range excludes its upper bound, so levels run from 1 to playerLevel +
        // 1, capped at maxLevel: at level 2 they are 1 to 3, and at level 5 with maxLevel 5 they
        // are 1 to 5.
        fish.fishLevel = Random.Range(1, Mathf.Min(playerLevel + 1, maxLevel) + 1);
        fish.swimSpeed = Random.Range(1f, 2.5f);
        // The direction is opposite to the side, so a fish spawned on the right swims left across
        // the screen.
        fish.direction = -side;
    }

    // 吃掉一条鱼：加上它的等级分，够分即升级
    public void AddScore(int points)
    {
        if (!isPlaying) return;
        score += points;
        // The level follows the total score: with scorePerLevel 5, scores 0 to 4 give level 1, 5
        // to 9 give level 2, and 20 or more give level 5 when maxLevel is 5. Within a round it
        // only rises.
        int level = Mathf.Min(maxLevel, 1 + score / scorePerLevel);
        if (level > playerLevel)
        {
            playerLevel = level;
            if (playerFish != null) playerFish.UpdateLevel(playerLevel);
        }
        UpdateUI();
    }

    // 被更大的鱼吃掉：游戏结束
    public void GameOver()
    {
        if (!isPlaying) return;
        isPlaying = false;
        if (playerFish != null) playerFish.gameObject.SetActive(false);
        if (finalScoreText != null) finalScoreText.text = "最终分数: " + score;
        if (gameOverPanel != null) gameOverPanel.SetActive(true);
    }

    void UpdateUI()
    {
        if (scoreText != null) scoreText.text = "分数: " + score;
        if (levelText != null) levelText.text = "等级: " + playerLevel;
    }

    void OnDestroy()
    {
        if (Instance == this) Instance = null;
    }
}
