/*
 * Shows one dot as a sprite tinted dotColor and scaled to dotScale at Start, and pulses it
 * whenever a line is connected or disconnected. ConnectLine and DisconnectLine store or clear the
 * line, set isConnected and call PlayTouchFeedback, which starts a grow-then-shrink coroutine
 * unless one is already running. The pulse scales relative to the size saved in Start and ends
 * exactly on it.
 */
using UnityEngine;
using System.Collections;

/// <summary>
/// 点脚本
/// 控制单个点的行为和属性
/// </summary>
public class LiDot : MonoBehaviour
{
    [Header("点设置")]
    public int id;
    public float dotScale = 0.7f;
    public Color dotColor;
    public bool isConnected;
    
    [Header("触摸反馈")]
    public float touchScale = 1.2f;
    public float animationDuration = 0.15f;
    public AnimationCurve touchCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);
    
    [Header("引用")]
    public SpriteRenderer spriteRenderer;
    
    private LiLine connectedLine;
    [HideInInspector]
    public LiGridNode gridNode;
    private Vector3 originalScale;
    private bool isAnimating;
    
    void Start()
    {
        // 设置点的颜色
        if (spriteRenderer != null)
        {
            spriteRenderer.color = dotColor;
        }
        
        // 设置点的大小
        transform.localScale = new Vector3(dotScale, dotScale, 1f);
        // Saved after scaling so the pulse has a resting size; any other change to localScale is
        // reset to this value when the next pulse ends.
        originalScale = transform.localScale;
        
        // 初始化状态
        isConnected = false;
    }
    
    /// <summary>
    /// 触摸时播放过渡效果
    /// </summary>
    public void PlayTouchFeedback()
    {
        // A call that arrives while a pulse is running is ignored rather than restarting the
        // pulse.
        if (!isAnimating)
        {
            StartCoroutine(TouchFeedbackAnimation());
        }
    }
    
    /// <summary>
    /// 触摸反馈动画
    /// </summary>
    private IEnumerator TouchFeedbackAnimation()
    {
        isAnimating = true;
        
        // With the defaults 0.7 and 1.2, the peak x and y scale is 0.84; z also grows, from 1 to
        // 1.2, because the whole vector is multiplied.
        Vector3 targetScale = originalScale * touchScale;
        
        // 放大动画
        float elapsedTime = 0f;
        while (elapsedTime < animationDuration / 2f)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / (animationDuration / 2f);
            float curveValue = touchCurve.Evaluate(t);
            transform.localScale = Vector3.Lerp(originalScale, targetScale, curveValue);
            yield return null;
        }
        
        // 缩小动画
        elapsedTime = 0f;
        while (elapsedTime < animationDuration / 2f)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / (animationDuration / 2f);
            // Evaluating at 1 - t plays the grow curve backwards; each half lasts
            // animationDuration / 2, which is 0.075 s by default.
            float curveValue = touchCurve.Evaluate(1f - t);
            transform.localScale = Vector3.Lerp(originalScale, targetScale, curveValue);
            yield return null;
        }
        
        // Ends on the saved size exactly, whatever the final frame's overshooting t produced.
        transform.localScale = originalScale;
        isAnimating = false;
    }
    
    /// <summary>
    /// 连接到一条线
    /// </summary>
    /// <param name="line">连接的线</param>
    public void ConnectLine(LiLine line)
    {
        connectedLine = line;
        isConnected = true;
        // 触摸时播放过渡效果
        PlayTouchFeedback();

    }
    
    /// <summary>
    /// 断开线的连接
    /// </summary>
    public void DisconnectLine()
    {
        connectedLine = null;
        isConnected = false;
        
        // 触摸时播放过渡效果
        PlayTouchFeedback();

    }
    
    /// <summary>
    /// 获取点的位置
    /// </summary>
    /// <returns>点的位置</returns>
    public Vector3 GetPosition()
    {
        return transform.position;
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        connectedLine = null;
        gridNode = null;
    }
}
