/*
 * Runs a click-to-step game. A left click reaches OnPlayerMove, which steps the player right while
 * canPlayerMove is true and sends the player back to the start otherwise. A step that lands within
 * 0.5 units of the win point ends the round. isGameStarted gates all input, and canPlayerMove is
 * set by SetCanPlayerMove and cleared on init, start and win. OnCountdownFinished switches the
 * traffic light to blue and starts both the UI countdown and the light cycle. A win stops the
 * light and the countdowns, then two seconds later resets the player and calls StartGame again. A
 * static instance, found lazily when not yet set, lets the player script reach this manager.
 */
using UnityEngine;
using System.Collections;

public class GuomaluGameManager : MonoBehaviour
{
    [Header("游戏设置")]
    public Transform playerStartPosition;
    public Transform playerWinPosition;
    public float moveDistance = 1f;
    
    [Header("游戏状态")]
    public bool isGameStarted = false;
    public bool canPlayerMove = false;
    
    [Header("引用")]
    public GuomaluPlayerController playerController;
    public GuomaluTrafficLight trafficLight;
    public GuomaluUIManager uiManager;
    public GuomaluAudioManager audioManager;
    
    private static GuomaluGameManager instance;
    /// <summary>
    /// Falls back to a scene search when Awake has not run yet or the registered instance was
    /// destroyed, so early callers still get a manager, or null if none exists.
    /// </summary>
    public static GuomaluGameManager Instance
    {
        get
        {
            if (instance == null)
            {
                instance = FindObjectOfType<GuomaluGameManager>();
            }
            return instance;
        }
    }
    
    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
        }
        else if (instance != this)
        {
            // A second manager destroys its whole GameObject, not just this component, so the
            // first registered manager remains the instance.
            Destroy(gameObject);
            return;
        }
    }
    
    private void Start()
    {
        InitializeGame();
    }
    
    private void InitializeGame()
    {
        isGameStarted = false;
        canPlayerMove = false;
        
        // 等待一帧，待玩家记录起始位置后再重置玩家位置
        if (playerController != null)
        {
            // Unity does not fix the order of Start calls across objects, so resetting right now
            // could copy a start position that is still Vector3.zero.
            StartCoroutine(ResetPlayerAfterFrame());
        }
        
        if (trafficLight != null)
        {
            trafficLight.StopTrafficLightCycle();
        }
        
        if (uiManager != null)
        {
            uiManager.StopAllCountdowns();
            uiManager.ShowStartPanel();
        }
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        isGameStarted = true;
        // Movement stays off when a round starts. Until SetCanPlayerMove(true) is called, every
        // click during the round counts as a failure.
        canPlayerMove = false;
        
        if (playerController != null)
        {
            playerController.ResetPosition();
            playerController.EnableAnimation(); // 游戏开始时启用动画
        }
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
    }
    
    /// <summary>
    /// 倒计时结束
    /// </summary>
    public void OnCountdownFinished()
    {
        if (trafficLight != null)
        {
            trafficLight.SetBlueLight();
            
            // 在这里调用UIManager的ShowCountdown方法显示倒计时
            if (uiManager != null)
            {
                uiManager.ShowCountdown();
            }
            
            // 开始红绿灯循环
            trafficLight.StartTrafficLightCycle();
        }
    }
    
    /// <summary>
    /// 玩家点击鼠标左键
    /// </summary>
    public void OnPlayerMove()
    {
        // Clicks before StartGame, or during the two-second wait after a win, are ignored here
        // rather than treated as failures.
        if (!isGameStarted)
            return;
            
        if (canPlayerMove)
        {
            // 玩家可以移动
            if (playerController != null)
            {
                playerController.MoveRight();
                audioManager?.PlayMoveSound();
            }
            
            // 检查是否到达终点
            CheckWinCondition();
        }
        else
        {
            // 玩家不能移动时点击，判定失败
            GameOver();
        }
    }
    
    /// <summary>
    /// 检查获胜条件
    /// </summary>
    private void CheckWinCondition()
    {
        if (playerController != null && playerWinPosition != null)
        {
            // The win is judged by distance, not by step count. With moveDistance 1 and a win
            // point 5.2 units right of the start on the same y and z, the fifth step lands 0.2
            // away and wins.
            if (Vector3.Distance(playerController.transform.position, playerWinPosition.position) <= 0.5f)
            {
                GameWin();
            }
        }
    }
    
    /// <summary>
    /// 游戏获胜
    /// </summary>
    public void GameWin()
    {
        isGameStarted = false;
        canPlayerMove = false;
        
        audioManager?.PlayWinSound();
        
        // 停止红绿灯，游戏获胜
        if (trafficLight != null)
        {
            trafficLight.StopTrafficLightCycle();
        }
        
        // 停止所有倒计时
        if (uiManager != null)
        {
            uiManager.StopAllCountdowns();
        }
        
        // 只停止动画，不重置位置
        if (playerController != null)
        {
            playerController.DisableAnimation(); // 游戏结束时禁用动画
        }
        
        // 重新开始游戏
        StartCoroutine(RestartGameAfterWin(2f));
    }
    
    /// <summary>
    /// 游戏失败
    /// </summary>
    public void GameOver()
    {
        // A failure only plays the sound and sends the player back. isGameStarted stays true, so
        // the round continues from the start.
        audioManager?.PlayFailSound();
        
        // 玩家失败，重置位置
        if (playerController != null)
        {
            playerController.ResetPosition();
            playerController.DisableAnimation(); // 游戏结束时禁用动画
        }
    }
    
    /// <summary>
    /// 设置玩家是否可以移动
    /// </summary>
    public void SetCanPlayerMove(bool canMove)
    {
        canPlayerMove = canMove;
    }
    
    /// <summary>
    /// 获胜后重新开始游戏
    /// </summary>
    private IEnumerator RestartGameAfterWin(float delay)
    {
        // WaitForSeconds uses scaled time, so a timeScale of 0 would hold the restart.
        yield return new WaitForSeconds(delay);
        
        // 重置玩家位置
        if (playerController != null)
        {
            playerController.ResetPosition();
            playerController.DisableAnimation(); // 游戏结束时禁用动画
        }
        
        // 重新开始游戏
        StartGame();
    }
    
    private IEnumerator ResetPlayerAfterFrame()
    {
        yield return null;
        if (playerController != null)
        {
            playerController.ResetPosition();
        }
    }
    
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }
}
