/*
 * Scales a UI element up while it is pressed and back to its starting size when released, driven
 * by the event system's pointer down and up callbacks. Each press or release stops any running
 * scale animation and starts a new one from the current scale, so quick taps blend without jumps.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// 按钮触摸效果脚本
/// 为移动端按钮提供触摸反馈动画效果
/// </summary>
public class ZpButtonTouchEffect : MonoBehaviour, IPointerDownHandler, IPointerUpHandler
{
    [Header("触摸效果设置")]
    public float scaleMultiplier = 1.1f; // 缩放倍数
    public float animationDuration = 0.1f; // 动画持续时间
    
    private Vector3 originalScale;
    private Coroutine scaleCoroutine;
    
    void Start()
    {
        // The rest size is captured once in Start, so scale changes made elsewhere afterwards are
        // not treated as the resting size.
        originalScale = transform.localScale;
    }
    
    /// <summary>
    /// 触摸按下时的回调
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }
        scaleCoroutine = StartCoroutine(ScaleAnimation(originalScale * scaleMultiplier));
    }
    
    /// <summary>
    /// 触摸抬起时的回调
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }
        scaleCoroutine = StartCoroutine(ScaleAnimation(originalScale));
    }
    
    /// <summary>
    /// 缩放动画协程
    /// </summary>
    /// <param name="targetScale">目标缩放值</param>
    IEnumerator ScaleAnimation(Vector3 targetScale)
    {
        Vector3 startScale = transform.localScale;
        float elapsed = 0f;
        
        while (elapsed < animationDuration)
        {
            elapsed += Time.deltaTime;
            // Example: with a 0.1 s duration at 60 frames per second, progress rises about 0.17
            // per frame. Vector3.Lerp clamps values above 1 and the assignment after the loop sets
            // the exact target. A duration of 0 skips the loop entirely.
            float progress = elapsed / animationDuration;
            
            transform.localScale = Vector3.Lerp(startScale, targetScale, progress);
            yield return null;
        }
        
        transform.localScale = targetScale;
        scaleCoroutine = null;
    }
    
    void OnDestroy()
    {
        if (scaleCoroutine != null)
        {
            StopCoroutine(scaleCoroutine);
        }
    }
}
