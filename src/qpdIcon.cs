/*
 * Turns each spawned icon into a clickable tile that rotates 45 degrees per click. Awake wires its
 * Button to OnIconClicked, which ignores clicks during a turn or after game over, plays a sound
 * and starts RotateAnimation. Once the turn settles and 0.1 seconds pass, the icon asks
 * qpdIconSpawner to check the row stored in rowIndex. GetNormalizedRotation gives the angle
 * snapped to a multiple of 45.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 图标类:挂在每个生成的图标上,负责处理旋转逻辑
/// </summary>
public class qpdIcon : MonoBehaviour
{
    [Header("组件引用")]
    private Image iconImage;           // 图标显示组件
    private Button iconButton;         // 点击按钮组件
    
    [Header("旋转设置")]
    public float currentRotation;      // 当前旋转角度
    public float rotationSpeed = 200f; // 旋转速度
    private bool isRotating;           // 是否正在旋转
    
    [Header("所属行信息")]
    public int rowIndex;               // 图标所在的行索引
    
    [Header("分数显示")]
    public GameObject scoreTextPrefab; // 分数文本预制体
    private Canvas parentCanvas;       // 父画布
    
    /// <summary>
    /// Awake在对象创建时调用,初始化组件引用
    /// </summary>
    private void Awake()
    {
        // 获取图像组件
        iconImage = GetComponent<Image>();
        
        // 获取或添加按钮组件
        iconButton = GetComponent<Button>();
        // A Button is added when missing, so an icon object with only an Image still becomes
        // clickable.
        if (iconButton == null)
        {
            iconButton = gameObject.AddComponent<Button>();
        }
        
        // 注册点击事件
        iconButton.onClick.AddListener(OnIconClicked);
        
        // 获取父画布
        parentCanvas = GetComponentInParent<Canvas>();
    }
    
    /// <summary>
    /// 设置图标图片
    /// </summary>
    public void SetSprite(Sprite sprite)
    {
        if (iconImage != null)
        {
            iconImage.sprite = sprite;
        }
    }
    
    /// <summary>
    /// 设置图标旋转角度
    /// </summary>
    public void SetRotation(float rotation)
    {
        // 将角度规范化到0-360范围
        currentRotation = rotation % 360f;
        
        // 应用到Transform
        transform.localRotation = Quaternion.Euler(0, 0, currentRotation);
    }
    
    /// <summary>
    /// 设置图标所在行索引
    /// </summary>
    public void SetRowIndex(int index)
    {
        rowIndex = index;
    }
    
    /// <summary>
    /// 图标点击事件处理
    /// </summary>
    private void OnIconClicked()
    {
        // 如果游戏结束或正在旋转,不响应点击
        if (qpdGameManager.Instance.isGameOver || isRotating)
        {
            return;
        }
        
        // 播放旋转音效
        qpdAudioManager.Instance.PlayRotateSound();
        
        // 开始旋转动画(45度)
        StartCoroutine(RotateAnimation(45));
    }
    
    /// <summary>
    /// 旋转动画协程
    /// </summary>
    private IEnumerator RotateAnimation(float degrees)
    {
        isRotating = true;
        
        // The modulo wraps the end angle, so a turn starting at 315 ends at 0 rather than 360.
        float targetRotation = (currentRotation + degrees) % 360;
        float startRotation = currentRotation;
        float elapsed = 0f;
        // With the default speed of 200, a turn lasts 45 / 200 = 0.225 seconds.
        float duration = degrees / rotationSpeed; // 根据角度和速度计算旋转时间

        // 逐帧更新旋转角度
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            // Mathf.Lerp clamps t to 1, so the last frame's overshoot of elapsed cannot push the
            // angle past startRotation + degrees.
            currentRotation = Mathf.Lerp(startRotation, startRotation + degrees, t);
            transform.localRotation = Quaternion.Euler(0, 0, currentRotation);
            yield return null;
        }
        
        // 确保精确到达目标角度
        currentRotation = targetRotation;
        transform.localRotation = Quaternion.Euler(0, 0, currentRotation);
        
        // The flag is cleared before the 0.1 second wait, so another click can start a new turn
        // before this turn's row check runs.
        isRotating = false;
        
        // 检查所在行是否完成
        yield return new WaitForSeconds(0.1f); // 短暂延迟后检查，确保UI更新
        qpdIconSpawner.Instance.CheckRowComplete(rowIndex);
    }
    
    /// <summary>
    /// 获取图标当前规范化的角度(45度的倍数)
    /// </summary>
    public float GetNormalizedRotation()
    {
        // 将当前旋转角度四舍五入到最近的45度倍数
        return Mathf.Round(currentRotation / 45f) * 45f % 360f;
    }
    
    /// <summary>
    /// 显示分数文本
    /// </summary>
    public void ShowScoreText()
    {
        if (scoreTextPrefab != null && parentCanvas != null)
        {
            // The score text is parented to the canvas rather than to the icon, so it stays on
            // screen and is destroyed after 2 seconds even when the icon goes first.
            GameObject scoreText = Instantiate(scoreTextPrefab, parentCanvas.transform);
            RectTransform scoreRectTransform = scoreText.GetComponent<RectTransform>();
            
            if (scoreRectTransform != null)
            {
                // 设置分数文本位置
                scoreRectTransform.position = transform.position;
            }
            
            // 设置自动销毁时间
            Destroy(scoreText, 2f);
        }
    }
    
    /// <summary>
    /// 销毁图标
    /// </summary>
    public void DestroyIcon(float delay = 0f)
    {
        // With the default delay of 0, destruction takes place at the end of the current frame,
        // not immediately.
        Destroy(gameObject, delay);
    }

    /// <summary>
    /// OnDestroy在对象销毁时调用
    /// 清理UI事件和协程引用，防止场景切换时的空引用
    /// </summary>
    private void OnDestroy()
    {
        // 清理UI事件监听器
        if (iconButton != null)
        {
            iconButton.onClick.RemoveAllListeners();
        }
        
        // 停止任何正在进行的协程
        StopAllCoroutines();
    }
}
