/*
 * Runs a falling-platform round. StartGame clears every platform and tracked coin, resets the
 * counters and the player, and pre-fills the space below the player with platforms spaced one rise
 * interval apart, so the screen looks as if play had already been running. While Playing, Update
 * spawns one random platform at spawnY every spawnInterval seconds, counts it as a floor, and ends
 * the round once the player's y leaves the band between bottomY and ceilingY. GameOver freezes the
 * player's physics and stores the best floor in PlayerPrefs. Platforms and the player read
 * CurrentState through Instance, so they stop as soon as the state leaves Playing.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 无尽下落(100层)游戏管理器。
/// Play starts with the scene: platforms (plain, bouncy or deadly, some with a coin) come up from below the screen
/// and each one that appears is a floor passed. The player ends the game by falling out of the bottom, by being
/// carried into the ceiling, or on a deadly platform. Restart clears the screen and starts over in place.
/// </summary>
public class NsGameManager : MonoBehaviour
{
    public enum GameState { Playing, GameOver }

    /// <summary>
    /// Set in Awake with no duplicate check, so the last instance to wake is the one that platforms
    /// and the player read.
    /// </summary>
    public static NsGameManager Instance { get; private set; }

    [Header("对象")]
    [SerializeField] private NsPlayer player;
    [SerializeField] private NsCamera gameCamera;
    [SerializeField] private NsPlatform platformPrefab;
    [SerializeField] private NsBouncyPlatform bouncyPlatformPrefab;
    [SerializeField] private NsDeadlyPlatform deadlyPlatformPrefab;
    [SerializeField] private NsCoin coinPrefab;

    [Header("生成设置")]
    [SerializeField] private float spawnInterval = 1.2f;  // 新平台的间隔(秒)
    [SerializeField] private float spawnY = -6f;          // 新平台出现的高度(屏幕下方)
    [SerializeField] private float spawnRangeX = 4f;
    [SerializeField] private float bouncyChance = 0.2f;
    [SerializeField] private float deadlyChance = 0.2f;
    [SerializeField] private float coinChance = 0.3f;
    [SerializeField] private float ceilingY = 5f;         // 顶部
    [SerializeField] private float bottomY = -5.5f;       // 掉出底部

    [Header("UI")]
    [SerializeField] private Text floorText;
    [SerializeField] private Text coinText;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private Text finalText;
    [SerializeField] private Button restartButton;

    private const string BestFloorKey = "NsBestFloor";
    /// <summary>
    /// Coins are tracked here so StartGame can destroy them; RemoveCoinReference drops an entry,
    /// and any entry already destroyed compares equal to null and is skipped.
    /// </summary>
    private readonly List<GameObject> activeCoins = new List<GameObject>();
    private Vector3 playerStart;
    private float spawnTimer;
    private int floor;
    private int coins;

    public GameState CurrentState { get; private set; } = GameState.Playing;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Captured once, before StartGame moves anything, so every restart returns the player to
        // its position in the scene.
        playerStart = player.transform.position;
        restartButton.onClick.AddListener(StartGame);
        StartGame();
    }

    public void StartGame()
    {
        // Also finds bouncy and deadly platforms, because both are subclasses of NsPlatform
        // (SpawnRandom assigns them to an NsPlatform variable).
        foreach (var p in FindObjectsOfType<NsPlatform>()) Destroy(p.gameObject);
        foreach (var c in activeCoins) if (c != null) Destroy(c);
        activeCoins.Clear();
        floor = 0;
        coins = 0;
        spawnTimer = 0f;
        player.transform.position = playerStart;
        var rb = player.GetComponent<Rigidbody2D>();
        rb.linearVelocity = Vector2.zero;
        rb.simulated = true;
        if (gameCamera != null) gameCamera.ResetCamera();
        // 开局: 玩家脚下一块普通平台, 下方再两块
        Spawn(platformPrefab, new Vector3(playerStart.x, playerStart.y - 1f, 0f), false);
        // RiseGap must be positive for this loop to end. Example with defaults (start y 0,
        // riseSpeed 2, interval 1.2, gap 2.4): the first platform is at -1, then random ones go at
        // -3.4 and -5.8, and -8.2 falls below spawnY -6, so the loop stops.
        for (float y = playerStart.y - 1f - RiseGap(); y >= spawnY; y -= RiseGap()) SpawnRandom(y);
        CurrentState = GameState.Playing;
        gameOverPanel.SetActive(false);
        UpdateTexts();
        if (NsAudioManager.Instance != null) NsAudioManager.Instance.PlayMusic();
    }

    private float RiseGap()
    {
        // Gives the distance a platform rises during one spawn interval, so seeded platforms sit
        // where timed spawns would have reached. It uses only the plain prefab's riseSpeed.
        return platformPrefab.riseSpeed * spawnInterval;
    }

    private void Update()
    {
        if (CurrentState != GameState.Playing) return;
        spawnTimer += Time.deltaTime;
        if (spawnTimer >= spawnInterval)
        {
            // Subtracting instead of zeroing keeps the leftover time, so spacing stays even under
            // uneven frame times; at most one platform spawns per frame.
            spawnTimer -= spawnInterval;
            SpawnRandom(spawnY);
            // A floor counts a spawned platform, not a landing.
            floor++;
            UpdateTexts();
        }
        float y = player.transform.position.y;
        // The ceiling matters because rising platforms carry the player upward.
        if (y < bottomY || y > ceilingY) GameOver();
    }

    private void SpawnRandom(float y)
    {
        float r = Random.value;
        // One roll splits [0,1). With 0.2 and 0.2, r below 0.2 gives deadly, below 0.4 gives
        // bouncy, and the remaining 60% gives plain. Only a plain platform can get a coin, decided
        // by a second roll.
        NsPlatform prefab = r < deadlyChance ? deadlyPlatformPrefab : r < deadlyChance + bouncyChance ? (NsPlatform)bouncyPlatformPrefab : platformPrefab;
        Spawn(prefab, new Vector3(Random.Range(-spawnRangeX, spawnRangeX), y, 0f), prefab == platformPrefab && Random.value < coinChance);
    }

    private void Spawn(NsPlatform prefab, Vector3 position, bool withCoin)
    {
        Instantiate(prefab, position, Quaternion.identity);
        // The coin is placed 0.8 above the platform and is not parented to it.
        if (withCoin) activeCoins.Add(Instantiate(coinPrefab, position + Vector3.up * 0.8f, Quaternion.identity).gameObject);
    }

    public void AddCoins(int amount)
    {
        // Coins collected after game over are ignored.
        if (CurrentState != GameState.Playing) return;
        coins += amount;
        UpdateTexts();
    }

    public void RemoveCoinReference(GameObject coin)
    {
        activeCoins.Remove(coin);
    }

    public void GameOver()
    {
        // Guards against several triggers in one frame, for example a deadly platform and the
        // bottom line together, so the round ends and the best floor is saved only once.
        if (CurrentState != GameState.Playing) return;
        CurrentState = GameState.GameOver;
        player.StopMoving();
        player.GetComponent<Rigidbody2D>().simulated = false;
        // Taking the maximum means a worse run never lowers the stored best; Save writes it to
        // disk at once.
        int best = Mathf.Max(floor, PlayerPrefs.GetInt(BestFloorKey, 0));
        PlayerPrefs.SetInt(BestFloorKey, best);
        PlayerPrefs.Save();
        finalText.text = $"到达第 {floor} 层  金币 {coins}  最高第 {best} 层";
        gameOverPanel.SetActive(true);
    }

    private void UpdateTexts()
    {
        floorText.text = $"第 {floor} 层";
        coinText.text = $"金币: {coins}";
    }
}
