/*
 * Switches between a start panel and a game panel and runs the on-screen 3-2-1 countdowns. The
 * start button calls the game manager's StartGame. ShowGamePanel swaps the panels and starts a
 * one-off sequence that forces the light red, counts down with a sound per tick, shows GO! and
 * then reports OnCountdownFinished. ShowCountdown runs the shorter countdown used between light
 * changes. Only that coroutine is kept in currentCountdownCoroutine, so ShowCountdown,
 * StopAllCountdowns and OnDestroy can cut it off, while the start sequence runs untracked.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 果瑪路UI管理器
/// 负责管理游戏中的UI界面
/// </summary>
public class GuomaluUIManager : MonoBehaviour
{
    
    [Header("UI面板")]
    public GameObject startPanel;  // 开始界面面板
    public GameObject gamePanel;   // 游戏界面面板
    
    [Header("按钮")]
    public Button startGameButton;  // 开始游戏按钮
    
    [Header("倒计时UI")]
    public Text countdownText;     // 倒计时文本
    public GameObject countdownPanel; // 倒计时面板
    
    // 当前倒计时协程
    private Coroutine currentCountdownCoroutine;
    
    /// <summary>
    /// 初始化UI
    /// </summary>
    private void Start()
    {
        InitializeUI();
    }
    
    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitializeUI()
    {
        // 绑定按钮事件
        if (startGameButton != null)
        {
            // Only Start calls InitializeUI. Each extra call would add another handler, and one
            // click would then call StartGame once per handler. OnDestroy removes them all.
            startGameButton.onClick.AddListener(OnStartGameButtonClick);
        }
        
        // 显示开始界面
        ShowStartPanel();
    }
    
    /// <summary>
    /// 显示开始界面
    /// </summary>
    public void ShowStartPanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(true);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 显示游戏界面
    /// </summary>
    public void ShowGamePanel()
    {
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (gamePanel != null)
        {
            gamePanel.SetActive(true);
        }
        
        // 开始倒计时序列
        StartCoroutine(GameStartSequence());
    }
    
    /// <summary>
    /// 游戏开始序列
    /// </summary>
    private IEnumerator GameStartSequence()
    {
        // 立即禁用玩家移动
        if (GuomaluGameManager.Instance != null && GuomaluGameManager.Instance.trafficLight != null)
        {
            // Setting red also sets the player's move flag to false through the light, before any
            // number is shown.
            GuomaluGameManager.Instance.trafficLight.SetRedLight();
        }
        
        // 显示倒计时
        if (countdownPanel != null)
        {
            countdownPanel.SetActive(true);
        }
        
        // Counts 3, 2, 1 in one-second steps, then shows GO! for half a second. The whole sequence
        // takes 3.5 seconds before OnCountdownFinished is called.
        for (int i = 3; i > 0; i--)
        {
            // The tick sound plays only when the text exists; with no countdownText the waits
            // still run, silently.
            if (countdownText != null)
            {
                countdownText.text = i.ToString();
                
                // 播放倒计时音效
                if (GuomaluGameManager.Instance != null && 
                    GuomaluGameManager.Instance.audioManager != null)
                {
                    GuomaluGameManager.Instance.audioManager.PlayCountdownSound();
                }
            }
            
            yield return new WaitForSeconds(1f);
        }
        
        if (countdownText != null)
        {
            countdownText.text = "GO!";
        }
        
        yield return new WaitForSeconds(0.5f);
        
        // 隐藏倒计时面板
        if (countdownPanel != null)
        {
            countdownPanel.SetActive(false);
        }
        
        // 通知游戏管理器倒计时结束
        if (GuomaluGameManager.Instance != null)
        {
            GuomaluGameManager.Instance.OnCountdownFinished();
        }
        
    }
    
    /// <summary>
    /// 显示倒计时（游戏过程中每次切换灯光时调用）
    /// </summary>
    public void ShowCountdown()
    {
        // Both references are needed because ShowCountdownSequence uses them without null checks.
        // If either is missing, the call does nothing.
        if (countdownPanel != null && countdownText != null)
        {
            // 停止之前的倒计时协程，避免冲突
            if (currentCountdownCoroutine != null)
            {
                // Stopping the old run means a light change during a count restarts it at 3,
                // instead of two counts writing to the same text.
                StopCoroutine(currentCountdownCoroutine);
            }
            
            // 启动新的倒计时协程
            currentCountdownCoroutine = StartCoroutine(ShowCountdownSequence());
        }
    }
    
    /// <summary>
    /// 显示倒计时序列（3, 2, 1）
    /// </summary>
    private IEnumerator ShowCountdownSequence()
    {
        countdownPanel.SetActive(true);
        
        for (int i = 3; i > 0; i--)
        {
            countdownText.text = i.ToString();
            
            // 播放倒计时音效
            if (GuomaluGameManager.Instance != null && 
                GuomaluGameManager.Instance.audioManager != null)
            {
                GuomaluGameManager.Instance.audioManager.PlayCountdownSound();
            }
            
            yield return new WaitForSeconds(1f);
        }
        
        countdownPanel.SetActive(false);
        // Cleared here only when the count finishes normally; the stop paths clear the field
        // themselves.
        currentCountdownCoroutine = null;
    }
    
    /// <summary>
    /// 开始游戏按钮点击事件
    /// </summary>
    private void OnStartGameButtonClick()
    {
        if (GuomaluGameManager.Instance != null)
        {
            GuomaluGameManager.Instance.StartGame();
        }
    }
    
    /// <summary>
    /// 停止所有倒计时
    /// </summary>
    public void StopAllCountdowns()
    {
        // 停止当前倒计时协程
        if (currentCountdownCoroutine != null)
        {
            StopCoroutine(currentCountdownCoroutine);
            currentCountdownCoroutine = null;
        }
        
        // 隐藏倒计时面板
        if (countdownPanel != null)
        {
            // Hides the panel even when no tracked coroutine was running, so a panel shown by the
            // start sequence is hidden too.
            countdownPanel.SetActive(false);
        }
    }
    
    /// <summary>
    /// 销毁时清理
    /// </summary>
    private void OnDestroy()
    {
        // 停止倒计时协程
        StopAllCountdowns();
        
        if (startGameButton != null)
        {
            startGameButton.onClick.RemoveAllListeners();
        }
    }
} 
