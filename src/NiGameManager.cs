/*
 * Runs one round at a time. StartGame destroys every existing cow, clears score and combo, and
 * hides both panels. While a round is active, each click not over UI spawns a cow at the disc
 * position heading along sendDirection. AddScore, ResetCombo and GameOver are called from outside.
 * GameOver freezes the round, saves the larger of this score and the stored best, and shows the
 * result panel; texts are refreshed after every change to score or combo.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 牛上圆盘游戏管理器 - 开始、点击放牛、计分连击、游戏结束与重新开始
/// A tap off the UI sends a cow from the disc centre towards the rim; a cow that reaches the rim scores (more in a
/// quick combo), a walking cow that touches one on the rim ends the game.
/// </summary>
public class NiGameManager : MonoBehaviour
{
    public static NiGameManager Instance { get; private set; }

    [Header("牛与圆盘")]
    [SerializeField] private GameObject cattlePrefab;   // 牛预制体(带NiCattleController, 标签Player)
    [SerializeField] private NiDiscController disc;     // 圆盘
    [SerializeField] private Vector2 sendDirection = Vector2.up; // 放牛方向
    [SerializeField] private float cattleSpeed = 5f;    // 牛的行走速度
    [SerializeField] private float comboWindow = 1.5f;  // 连击间隔(秒)

    [Header("UI")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private Button startButton;
    [SerializeField] private Text scoreText;
    [SerializeField] private Text comboText;
    [SerializeField] private GameObject gameOverPanel;
    [SerializeField] private Text finalScoreText;
    [SerializeField] private Text bestScoreText;
    [SerializeField] private Button restartButton;

    private const string BestScoreKey = "NiBestScore";
    private bool isGameActive;
    private int score;
    private int combo;
    /// <summary>
    /// Starting at -100 puts the first score of a round outside the combo window, so it begins at
    /// combo 1.
    /// </summary>
    private float lastScoreTime = -100f;

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Both buttons call StartGame, so a restart is the same full reset as a first start.
        startButton.onClick.AddListener(StartGame);
        restartButton.onClick.AddListener(StartGame);
        startPanel.SetActive(true);
        gameOverPanel.SetActive(false);
        UpdateTexts();
    }

    private void Update()
    {
        // 游戏中点击屏幕(不在UI上)放出一头牛
        if (isGameActive && Input.GetMouseButtonDown(0) && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
        {
            SendCattle();
        }
    }

    private void SendCattle()
    {
        GameObject cow = Instantiate(cattlePrefab, disc.transform.position, Quaternion.identity);
        // The direction is normalized here, so cattleSpeed alone sets the pace; the prefab must
        // carry NiCattleController.
        cow.GetComponent<NiCattleController>().Initialize(sendDirection.normalized, cattleSpeed, disc);
    }

    public bool IsGameActive()
    {
        return isGameActive;
    }

    public void StartGame()
    {
        // 清掉上一局的牛
        foreach (var cow in FindObjectsOfType<NiCattleController>()) Destroy(cow.gameObject);
        score = 0;
        combo = 0;
        lastScoreTime = -100f;
        isGameActive = true;
        startPanel.SetActive(false);
        gameOverPanel.SetActive(false);
        UpdateTexts();
    }

    /// <summary>
    /// 一头牛到达圆盘边缘: 间隔在连击时间内则连击+1, 每头牛得连击数的分
    /// </summary>
    public void AddScore(Vector3 position)
    {
        // With a window of 1.5, scores at 10.0 s, 11.0 s and 13.0 s give combos 1, 2 and 1 and add
        // 1 + 2 + 1 = 4 points.
        combo = Time.time - lastScoreTime <= comboWindow ? combo + 1 : 1;
        lastScoreTime = Time.time;
        score += combo;
        UpdateTexts();
    }

    public void ResetCombo()
    {
        combo = 0;
        UpdateTexts();
    }

    public void GameOver()
    {
        // Further calls in the same round return early, so the best score is saved only once.
        if (!isGameActive) return;
        isGameActive = false;
        // The stored best never drops below its previous value.
        int best = Mathf.Max(score, PlayerPrefs.GetInt(BestScoreKey, 0));
        PlayerPrefs.SetInt(BestScoreKey, best);
        PlayerPrefs.Save();
        finalScoreText.text = "得分: " + score;
        bestScoreText.text = "最高分: " + best;
        gameOverPanel.SetActive(true);
    }

    private void UpdateTexts()
    {
        scoreText.text = "得分: " + score;
        // The combo text is blank at 0 or 1 and reads "连击 xN" from 2 upward.
        comboText.text = combo > 1 ? "连击 x" + combo : "";
    }
}
