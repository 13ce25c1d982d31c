/*
 * Drives a two-state light that alternates between a red and a blue sprite on a timer and tells
 * the game manager whether the player may move. Start shows red, and every state change goes
 * through UpdateLightDisplay and then UpdateGameState, so the image and the move flag change
 * together. StartTrafficLightCycle replaces any running cycle with one coroutine, and that
 * coroutine's handle is the only thing IsCycling reads. After each timed flip the cycle also asks
 * the UI manager for a countdown.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 果瑪路交通灯控制脚本
/// 负责控制交通灯的红蓝灯切换逻辑
/// </summary>
public class GuomaluTrafficLight : MonoBehaviour
{
    [Header("交通灯图片")]
    public Image lightImage; // 灯光图片组件
    public Sprite redLightSprite; // 红灯精灵
    public Sprite blueLightSprite; // 蓝灯精灵
    
    [Header("设置")]
    public float lightDuration = 3f;  // 每种灯光持续时间（秒）
    
    /// <summary>
    /// Starts true, so the first flip of a cycle begun from Start's red state turns the light blue.
    /// A cycle always flips from whatever state the last Set call or flip left.
    /// </summary>
    private bool isRedLight = true;  // 当前是否为红灯状态
    private Coroutine trafficLightCoroutine;  // 交通灯协程
    public bool IsCycling => trafficLightCoroutine != null;  // 交通灯是否在循环
    
    
    /// <summary>
    /// 初始化交通灯
    /// </summary>
    private void Start()
    {
        // 游戏开始时默认显示红灯
        SetRedLight();
    }
    
    /// <summary>
    /// 设置为红灯状态
    /// </summary>
    public void SetRedLight()
    {
        isRedLight = true;
        UpdateLightDisplay();
        UpdateGameState();
        Debug.Log("设置为红灯状态");
    }
    
    /// <summary>
    /// 设置为蓝灯状态
    /// </summary>
    public void SetBlueLight()
    {
        isRedLight = false;
        UpdateLightDisplay();
        UpdateGameState();
        Debug.Log("设置为蓝灯状态");
    }
    
    /// <summary>
    /// 启动交通灯循环
    /// </summary>
    public void StartTrafficLightCycle()
    {
        // 如果已经有协程在运行，先停止它
        StopTrafficLightCycle();
        
        // 确保 GameObject 是激活的
        if (!gameObject.activeInHierarchy)
        {
            Debug.LogError("TrafficLight GameObject is not active! Cannot start coroutine.");
            return;
        }
        
        // The handle is kept so StopTrafficLightCycle can stop this exact coroutine. The loop
        // never ends by itself, so IsCycling stays true until that stop.
        trafficLightCoroutine = StartCoroutine(TrafficLightCycle());
    }
    
    /// <summary>
    /// 停止交通灯循环
    /// </summary>
    public void StopTrafficLightCycle()
    {
        if (trafficLightCoroutine != null)
        {
            StopCoroutine(trafficLightCoroutine);
            // Clearing the handle is what makes IsCycling false; without it a stopped cycle would
            // still read as running.
            trafficLightCoroutine = null;
        }
    }
    
    /// <summary>
    /// 交通灯循环协程
    /// </summary>
    private IEnumerator TrafficLightCycle()
    {
        // The wait comes before the flip. With lightDuration 3, the first change comes 3 seconds
        // after the cycle starts and each later one 3 seconds after the last.
        while (true)
        {
            // 等待当前灯光持续时间
            yield return new WaitForSeconds(lightDuration);
            
            // 切换灯光
            isRedLight = !isRedLight;
            UpdateLightDisplay();
            UpdateGameState();
            
            Debug.Log("灯光切换完成，显示倒计时 - 当前灯光: " + (isRedLight ? "红灯" : "蓝灯"));
            
            // 灯光切换完成后显示倒计时
            if (GuomaluGameManager.Instance != null)
            {
                if (GuomaluGameManager.Instance.uiManager != null)
                {
                    GuomaluGameManager.Instance.uiManager.ShowCountdown();
                }
            }
        }
    }
    
    
    /// <summary>
    /// 更新灯光显示
    /// </summary>
    private void UpdateLightDisplay()
    {
        if (lightImage != null)
        {
            // 根据当前状态切换精灵
            lightImage.sprite = isRedLight ? redLightSprite : blueLightSprite;
            lightImage.color = Color.white; // 确保颜色是白色，不影响原图显示
            
            Debug.Log("更新灯光显示: " + (isRedLight ? "红灯" : "蓝灯"));
        }
        else
        {
            Debug.LogError("lightImage 为空！无法显示交通灯");
        }
    }
    
    /// <summary>
    /// 更新游戏状态
    /// </summary>
    private void UpdateGameState()
    {
        if (GuomaluGameManager.Instance != null)
        {
            // Blue allows movement and red forbids it.
            bool canMove = !isRedLight;
            GuomaluGameManager.Instance.SetCanPlayerMove(canMove);
            
            Debug.Log("更新游戏状态: canPlayerMove = " + canMove.ToString() + " (灯光: " + (isRedLight ? "红灯" : "蓝灯") + ")");
        }
        else
        {
            Debug.LogError("GuomaluGameManager.Instance 为空！");
        }
    }
    
    /// <summary>
    /// 销毁时停止协程
    /// </summary>
    private void OnDestroy()
    {
        StopTrafficLightCycle();
    }
} 
