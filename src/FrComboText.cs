/*
 * Shows one combo counter as pop-up text. ShowCombo writes the count, activates the object, places
 * it at a screen position kept inside the screen, and plays one of two scale sequences that end by
 * hiding the object again. Awake registers the single instance, records the starting scale and
 * hides the object until the first combo. Each sequence is tagged with the transform as its
 * target, so Kill, Pause and Play on the transform reach it.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Combo显示组件
/// 显示连击数并播放动画效果
/// </summary>
public class FrComboText : MonoBehaviour
{
    /// <summary>
    /// Both are read from this GameObject in Awake rather than assigned in the Inspector.
    /// </summary>
    [Header("UI组件")]
    private Text comboText;
    private RectTransform rectTransform;
    
    [Header("动画设置")]
    public bool enableAnimation = true;
    
    private Vector3 originalScale;
    
    public static FrComboText Instance { get; private set; }
    
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // 获取组件
        comboText = GetComponent<Text>();
        rectTransform = GetComponent<RectTransform>();
        
        // 验证组件
        if (comboText == null)
        {
            Debug.LogError("FrComboText: Text组件未找到!");
            // If either component is missing, the object stays active, originalScale stays at zero
            // and ShowCombo does nothing.
            return;
        }
        if (rectTransform == null)
        {
            Debug.LogError("FrComboText: RectTransform组件未找到!");
            return;
        }
        
        // 记录原始缩放
        originalScale = transform.localScale;
        
        // 确保初始为隐藏状态
        gameObject.SetActive(false);
    }
    
    /// <summary>
    /// 显示Combo动画
    /// </summary>
    /// <param name="comboCount">连击数</param>
    /// <param name="screenPosition">屏幕位置</param>
    public void ShowCombo(int comboCount, Vector3 screenPosition)
    {
        if (comboText == null || rectTransform == null) return;
        
        // 设置文本内容
        comboText.text = $"{comboCount} 连击!";
        
        // 激活对象
        gameObject.SetActive(true);
        
        // 设置屏幕位置并确保在屏幕内
        Vector3 clampedPosition = ClampToScreen(screenPosition);
        // Screen coordinates are written straight to the world position, which lines up for a
        // screen-space overlay canvas.
        rectTransform.position = clampedPosition;
        
        // 重置缩放
        transform.localScale = originalScale;
        
        // 播放动画
        if (enableAnimation)
        {
            PerformFullAnimation();
        }
        else
        {
            PerformSimpleAnimation();
        }
    }
    
    /// <summary>
    /// 将屏幕位置限制在屏幕范围内
    /// </summary>
    private Vector3 ClampToScreen(Vector3 screenPosition)
    {
        // 获取文本框大小
        float width = rectTransform.rect.width * 0.5f;
        // Half the rect size is kept as a margin; for example, a 200-wide text on a 1080-pixel
        // screen keeps x between 100 and 980.
        float height = rectTransform.rect.height * 0.5f;
        
        // X坐标限制
        float minX = width;
        float maxX = Screen.width - width;
        float clampedX = Mathf.Clamp(screenPosition.x, minX, maxX);
        
        // Y坐标限制
        float minY = height;
        float maxY = Screen.height - height;
        float clampedY = Mathf.Clamp(screenPosition.y, minY, maxY);
        
        return new Vector3(clampedX, clampedY, screenPosition.z);
    }
    
    /// <summary>
    /// 执行完整动画（缩放+消失）
    /// </summary>
    private void PerformFullAnimation()
    {
        // Killing tweens on the transform first lets a new combo restart the pop from the original
        // scale instead of stacking on a running one.
        DOTween.Kill(transform);
        
        // 创建动画序列
        Sequence animationSequence = DOTween.Sequence().SetTarget(transform);
        
        // 缩放动画：先放大后缩小
        animationSequence.Append(transform.DOScale(originalScale * 1.5f, 0.2f).SetEase(Ease.OutBack));
        // Full timing is 0.2 s up to 1.5×, 0.1 s back, a 0.7 s hold and a 0.3 s shrink to zero,
        // 1.3 s in all.
        animationSequence.Append(transform.DOScale(originalScale, 0.1f).SetEase(Ease.InQuad));
        
        // 停留一段时间
        animationSequence.AppendInterval(0.7f);
        
        // 消失动画
        animationSequence.Append(transform.DOScale(Vector3.zero, 0.3f).SetEase(Ease.InBack));
        
        // 动画完成后隐藏
        animationSequence.OnComplete(() => 
        {
            // After shrinking to zero the object is hidden and its scale restored, so the next
            // ShowCombo starts at the right size.
            if (gameObject != null)
            {
                gameObject.SetActive(false);
                transform.localScale = originalScale; // 重置缩放
            }
        });
    }
    
    /// <summary>
    /// 执行简单动画（直接消失）
    /// </summary>
    private void PerformSimpleAnimation()
    {
        DOTween.Kill(transform);
        
        // 简单的缩放消失动画
        Sequence simpleSequence = DOTween.Sequence().SetTarget(transform);
        
        // 放大一下
        simpleSequence.Append(transform.DOScale(originalScale * 1.3f, 0.15f).SetEase(Ease.OutQuad));
        
        // 停留
        simpleSequence.AppendInterval(0.5f);
        
        // 直接缩小消失
        simpleSequence.Append(transform.DOScale(Vector3.zero, 0.2f).SetEase(Ease.InQuad));
        
        simpleSequence.OnComplete(() => 
        {
            if (gameObject != null)
            {
                gameObject.SetActive(false);
                transform.localScale = originalScale;
            }
        });
    }
    
    
    /// <summary>
    /// 强制隐藏Combo文本
    /// </summary>
    public void ForceHide()
    {
        // Kills the running sequence before hiding so its OnComplete does not run later.
        DOTween.Kill(transform);
        gameObject.SetActive(false);
        transform.localScale = originalScale; // 重置缩放
    }
    
    /// <summary>
    /// 销毁时清理
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this) Instance = null;
        
        // 清理动画和引用
        DOTween.Kill(transform);
        
        comboText = null;
        rectTransform = null;
    }
    
    /// <summary>
    /// 应用暂停时停止动画
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            DOTween.Pause(transform);
        }
        else
        {
            DOTween.Play(transform);
        }
    }
    
    /// <summary>
    /// 应用焦点变化时停止动画
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus pauses the combo tweens just as pausing the app does, and regaining focus
        // resumes them.
        if (!hasFocus)
        {
            DOTween.Pause(transform);
        }
        else
        {
            DOTween.Play(transform);
        }
    }
}
