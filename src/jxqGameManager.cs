/*
 * Builds a zigzag road of unit tiles starting at the car, where each step goes left or forward,
 * and keeps tilesAhead tiles around the car. While a run is playing, Update casts a ray down from
 * the car: no tile below ends the game, and reaching a new tile scores a point, collects its coin,
 * trims tiles behind and adds tiles ahead. Restart destroys the road, returns the car and camera
 * to the start and rebuilds, without reloading the scene. Car buttons select or unlock car models,
 * but only before a run starts.
 */
using System.Collections.Generic;
using SgLib;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 之字形小车游戏管理器 - 开始、路面生成、计分、吃金币、掉出路面结束、重新开始，以及用金币解锁和选择小车
/// </summary>
public class jxqGameManager : MonoBehaviour
{
    public GameState GameState { get; private set; } = GameState.Prepare;   // 当前游戏状态
    [HideInInspector] public bool gameOver = false;                        // 本局是否已结束

    [Header("游戏对象")]
    public jxqPlayerController playerController;
    public jxqCameraController cameraController;
    public GameObject tilePrefab;          // 路面方块（带BoxCollider，边长1）
    public GameObject coinPrefab;          // 路面上的金币

    [Header("路面设置")]
    [Tooltip("场上保留的路面方块数")]
    public int tilesAhead = 30;
    [Tooltip("每块新路面出现金币的概率")]
    [Range(0f, 1f)] public float coinChance = 0.25f;

    [Header("UI")]
    public GameObject startPanel;
    public GameObject gameOverPanel;
    public Button startButton;
    public Button restartButton;
    public Button[] carButtons;            // 每辆车一个按钮：已解锁则选中，否则用金币解锁
    public Text scoreText;
    public Text coinText;
    public Text finalScoreText;
    public Text messageText;

    private const string BEST_SCORE_KEY = "JXQ_BEST_SCORE";
    private int score;
    private Vector3 carStartPosition;
    private Vector3 lastTilePosition;
    private readonly List<GameObject> tiles = new List<GameObject>();
    private GameObject currentTile;
    private GameObject[] cars;             // 车模型实例，挂在小车下，只显示选中的一辆

    void Start()
    {
        // The car's position at Start is the fixed origin for the first road and for every
        // restart.
        carStartPosition = playerController.transform.position;

        startButton.onClick.AddListener(StartGame);
        restartButton.onClick.AddListener(RestartGame);
        for (int i = 0; i < carButtons.Length; i++)
        {
            // Copied so each button's lambda captures its own index rather than the shared loop
            // variable.
            int index = i;
            carButtons[i].onClick.AddListener(() => SelectCar(index));
        }

        CreateCars();
        BuildRoad();
        ShowPanel(startPanel);
        UpdateUI();
    }

    void Update()
    {
        if (GameState != GameState.Playing || gameOver)
            return;

        // 车下没有路面就掉下去，游戏结束
        Ray ray = new Ray(playerController.transform.position + Vector3.up * 0.5f, Vector3.down);
        if (!Physics.Raycast(ray, out RaycastHit hit, 2f))
        {
            GameOver();
            return;
        }

        // Compared with the last tile so each tile scores once, however many frames the car spends
        // on it.
        if (hit.collider.gameObject != currentTile)
        {
            currentTile = hit.collider.gameObject;
            OnTileReached(currentTile);
        }
    }

    // 开始按钮：小车出发
    public void StartGame()
    {
        if (GameState != GameState.Prepare)
            return;
        GameState = GameState.Playing;
        playerController.isRunning = true;
        ShowPanel(null);
    }

    // 重新开始：清掉路面，小车和相机回到起点
    public void RestartGame()
    {
        foreach (GameObject tile in tiles)
            Destroy(tile);
        tiles.Clear();

        playerController.isRunning = false;
        playerController.dir = Vector3.left;
        playerController.transform.position = carStartPosition;
        playerController.transform.rotation = Quaternion.LookRotation(Vector3.left);
        cameraController.ResetCamera();

        score = 0;
        gameOver = false;
        GameState = GameState.Prepare;
        BuildRoad();
        ShowPanel(startPanel);
        UpdateUI();
    }

    // 选车：已解锁直接选中；未解锁则用金币解锁，金币不够给出提示
    public void SelectCar(int index)
    {
        if (GameState != GameState.Prepare)
            return;

        jxqCharacter car = cars[index].GetComponent<jxqCharacter>();
        // When Unlock returns true this car becomes current; when it returns false only the price
        // message appears, and the previous car stays shown.
        if (car.Unlock())
        {
            jxqCharacterManager.Instance.CurrentCharacterIndex = index;
            messageText.text = "";
        }
        else
        {
            messageText.text = "金币不足，需要 " + car.price + " 金币";
        }
        ShowSelectedCar();
        UpdateUI();
    }

    void GameOver()
    {
        gameOver = true;
        GameState = GameState.GameOver;
        playerController.isRunning = false;

        int best = Mathf.Max(score, PlayerPrefs.GetInt(BEST_SCORE_KEY, 0));
        PlayerPrefs.SetInt(BEST_SCORE_KEY, best);
        PlayerPrefs.Save();
        finalScoreText.text = "得分: " + score + "  最高分: " + best;
        ShowPanel(gameOverPanel);
    }

    // 每到一块新路面加1分，吃掉上面的金币，前方补上新路面
    void OnTileReached(GameObject tile)
    {
        score++;
        if (tile.transform.childCount > 0 && tile.transform.GetChild(0).gameObject.activeSelf)
        {
            // The first child is treated as the coin. It is hidden rather than destroyed and goes
            // away with its tile.
            tile.transform.GetChild(0).gameObject.SetActive(false);
            jxqCoinManager.Instance.AddCoins(1);
        }

        // 身后只留两块
        while (tiles.IndexOf(tile) > 2)
        {
            // Each pass drops the oldest tile: reaching the tile at index 5 removes three, which
            // leaves it at index 2 with two tiles behind it.
            Destroy(tiles[0]);
            tiles.RemoveAt(0);
        }
        // Refills the list to tilesAhead, so with the default 30 and the car at index 2 there are
        // 27 tiles ahead.
        while (tiles.Count < tilesAhead)
            SpawnNextTile();
        UpdateUI();
    }

    // 起点一块加三块直道，后面随机向左或向前
    void BuildRoad()
    {
        // The first tile's centre sits half a unit below the car, so the top of a one-unit tile is
        // level with the car's start.
        lastTilePosition = carStartPosition + Vector3.down * 0.5f;
        SpawnTile(false);
        // Marks the start tile as already reached, so standing on it at the start scores nothing.
        currentTile = tiles[0];
        for (int i = 0; i < 3; i++)
        {
            lastTilePosition += Vector3.left;
            SpawnTile(false);
        }
        while (tiles.Count < tilesAhead)
            SpawnNextTile();
    }

    void SpawnNextTile()
    {
        // Each new tile sits one unit left of or in front of the last one, so the road turns at
        // random.
        lastTilePosition += Random.value < 0.5f ? Vector3.left : Vector3.forward;
        SpawnTile(Random.value < coinChance);
    }

    void SpawnTile(bool withCoin)
    {
        GameObject tile = Instantiate(tilePrefab, lastTilePosition, Quaternion.identity);
        if (withCoin)
            Instantiate(coinPrefab, tile.transform).transform.localPosition = Vector3.up;
        tiles.Add(tile);
    }

    // 车模型：每辆车实例化一份挂在小车下（实例的Awake记下解锁用的ID）
    void CreateCars()
    {
        GameObject[] characters = jxqCharacterManager.Instance.characters;
        cars = new GameObject[characters.Length];
        for (int i = 0; i < characters.Length; i++)
            cars[i] = Instantiate(characters[i], playerController.transform);
        ShowSelectedCar();
    }

    void ShowSelectedCar()
    {
        int current = jxqCharacterManager.Instance.CurrentCharacterIndex;
        for (int i = 0; i < cars.Length; i++)
            cars[i].SetActive(i == current);
    }

    void ShowPanel(GameObject panel)
    {
        startPanel.SetActive(panel == startPanel);
        gameOverPanel.SetActive(panel == gameOverPanel);
    }

    void UpdateUI()
    {
        scoreText.text = "得分: " + score;
        coinText.text = "金币: " + jxqCoinManager.Instance.Coins;
        int current = jxqCharacterManager.Instance.CurrentCharacterIndex;
        for (int i = 0; i < carButtons.Length && i < cars.Length; i++)
        {
            jxqCharacter car = cars[i].GetComponent<jxqCharacter>();
            // The current car's button reads selected, other unlocked cars read select, and locked
            // cars show their price.
            carButtons[i].GetComponentInChildren<Text>(true).text = i == current ? "已选择" : car.IsUnlocked ? "选择" : car.price + " 金币";
        }
    }
}
