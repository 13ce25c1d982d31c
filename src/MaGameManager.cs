/*
 * Tracks the chosen eye, whether a round is running and the score, and tells MaUIManager which
 * panel to show. Start finds the UI manager and binds its fire button to Fire, which adds a point
 * only while a round is running. Every public method uses the UI manager found in Start, so none
 * of them should be called before Start.
 */
using UnityEngine;

/// <summary>
/// MaGame 游戏管理器：选择左眼或右眼，开始游戏后每发射一次炮弹得一分，可返回开始界面或退出到选择界面。
/// MaUIManager's buttons call it through Instance.
/// </summary>
public class MaGameManager : MonoBehaviour
{
    [Header("游戏状态")]
    public bool isLeftEye = true;
    public bool isGamePlaying = false;
    public int currentScore = 0;

    private MaUIManager uiManager;

    // 单例模式
    public static MaGameManager Instance { get; private set; }

    private void Awake()
    {
        // A later instance overwrites Instance; OnDestroy clears it only when it still points to
        // this object.
        Instance = this;
    }

    private void Start()
    {
        uiManager = FindObjectOfType<MaUIManager>();
        if (uiManager != null && uiManager.GetFireButton() != null)
        {
            // MaUIManager hands out the fire button without a listener; firing is bound here.
            uiManager.GetFireButton().onClick.AddListener(Fire);
        }
    }

    public void SelectLeftEye()
    {
        // Choosing an eye only moves to the start panel; it does not start a round.
        isLeftEye = true;
        uiManager.ShowStartPanel();
    }

    public void SelectRightEye()
    {
        isLeftEye = false;
        uiManager.ShowStartPanel();
    }

    public void StartGame()
    {
        // The score is zeroed and displayed before the panel switch.
        currentScore = 0;
        isGamePlaying = true;
        uiManager.UpdateScoreText(currentScore);
        uiManager.ShowGamePanel();
    }

    // 发射炮弹：得一分
    private void Fire()
    {
        if (!isGamePlaying) return;
        currentScore++;
        uiManager.UpdateScoreText(currentScore);
    }

    // 返回开始界面
    public void ReturnToStartMenu()
    {
        isGamePlaying = false;
        uiManager.ShowStartPanel();
    }

    // 退出游戏：回到眼睛选择界面
    public void ExitGame()
    {
        isGamePlaying = false;
        uiManager.ShowSelectionPanel();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
