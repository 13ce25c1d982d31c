/*
 * Shakes a UI background by jittering its anchored position, or its local position when it has no
 * RectTransform, around a recorded base point. StartShaking records that base, caches an intensity
 * scaled to the current canvas width, and starts a scheduler coroutine that waits a random
 * interval and then launches one decaying shake. StopShaking stops both coroutines and snaps back
 * to the base. The isShaking flag keeps at most one shake coroutine running, and ShakeOnce starts
 * that same coroutine outside the schedule.
 */
using UnityEngine;
using System.Collections;

public class YcBackgroundShaker : MonoBehaviour
{
    [Header("震动设置")]
    [SerializeField] private float shakeIntensity = 10f;       // 震动强度
    [SerializeField] private float shakeDuration = 0.5f;      // 震动持续时间
    /// <summary>
    /// Both bounds are read by Random.Range on every scheduler cycle, so new values from
    /// SetShakeParams apply from the next wait.
    /// </summary>
    [SerializeField] private float minShakeInterval = 3f;     // 最小震动间隔时间
    [SerializeField] private float maxShakeInterval = 8f;     // 最大震动间隔时间
    
    [Header("震动曲线")]
    [SerializeField] private AnimationCurve shakeCurve = AnimationCurve.EaseInOut(0, 1, 1, 0); // 震动衰减曲线
    
    [Header("安卓性能优化")]
    [SerializeField] private bool enableOnMobile = true;          // 是否在安卓移动设备上启用震动
    [SerializeField] private float mobileIntensityMultiplier = 0.8f; // 移动设备震动强度倍数
    
    /// <summary>
    /// Only one of these is used: rectTransform when present, otherwise targetTransform, which
    /// Awake sets only when rectTransform is missing.
    /// </summary>
    private RectTransform rectTransform; // 背景的RectTransform组件
    private Transform targetTransform;   // 备用Transform引用
    /// <summary>
    /// isShaking covers one running shake, while isShakeEnabled covers the repeating schedule
    /// started by StartShaking.
    /// </summary>
    private bool isShaking = false;      // 是否正在震动
    private bool isShakeEnabled = false; // 是否启用震动
    /// <summary>
    /// Every offset is added to this, and ResetPosition restores it; for a RectTransform it holds
    /// anchoredPosition with z = 0.
    /// </summary>
    private Vector3 originalPosition;    // 原始位置
    private Coroutine shakeCoroutine;    // 震动协程
    private Coroutine shakeSchedulerCoroutine; // 震动调度协程
    
    // 性能优化：缓存数学计算结果
    private float adaptedIntensity;
    /// <summary>
    /// Read only by ShakeOnce, to compute the intensity if Start has not run yet.
    /// </summary>
    private bool intensityCached = false;
    private Vector3 tempPosition; // 避免GC分配
    
    private void Awake()
    {
        // 获取组件引用
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            targetTransform = transform;
        }
        
        // 检查是否在移动设备上运行
        CheckMobilePerformance();
    }
    
    private void Start()
    {
        // 记录原始位置
        RecordOriginalPosition();
        
        // 缓存自适应强度
        CacheAdaptedIntensity();
    }
    
    private void CheckMobilePerformance()
    {
        // 在安卓移动设备上可能需要降低震动强度或禁用
        if (Application.isMobilePlatform && !enableOnMobile)
        {
            enabled = false;
            return;
        }
    }
    
    private void CacheAdaptedIntensity()
    {
        // 性能优化：只计算一次自适应强度
        adaptedIntensity = GetAdaptedShakeIntensity();
        intensityCached = true;
    }
    
    private void RecordOriginalPosition()
    {
        if (rectTransform != null)
        {
            originalPosition = rectTransform.anchoredPosition;
        }
        else if (targetTransform != null)
        {
            originalPosition = targetTransform.localPosition;
        }
    }
    
    /// <summary>
    /// 开始震动
    /// </summary>
    public void StartShaking()
    {
        if (isShakeEnabled || !enabled)
        {
            return;
        }
        
        isShakeEnabled = true;
        
        // 记录当前位置作为震动基准
        RecordOriginalPosition();
        
        // 重新计算自适应强度
        CacheAdaptedIntensity();
        
        // 启动震动调度协程
        shakeSchedulerCoroutine = StartCoroutine(ShakeSchedulerCoroutine());
    }
    
    /// <summary>
    /// 停止震动
    /// </summary>
    public void StopShaking()
    {
        // Returns before touching any coroutine when the schedule was never started, so a shake
        // begun only by ShakeOnce runs on to its own end.
        if (!isShakeEnabled)
        {
            return;
        }
        
        isShakeEnabled = false;
        
        // 停止所有协程
        if (shakeSchedulerCoroutine != null)
        {
            StopCoroutine(shakeSchedulerCoroutine);
            shakeSchedulerCoroutine = null;
        }
        
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
            shakeCoroutine = null;
        }
        
        // 恢复原始位置
        ResetPosition();
        isShaking = false;
    }
    
    /// <summary>
    /// 震动调度协程
    /// </summary>
    private IEnumerator ShakeSchedulerCoroutine()
    {
        while (isShakeEnabled)
        {
            // 随机等待一段时间
            float waitTime = Random.Range(minShakeInterval, maxShakeInterval);
            yield return new WaitForSeconds(waitTime);
            
            // 如果仍然启用震动且当前没有在震动，则执行震动
            if (isShakeEnabled && !isShaking)
            {
                shakeCoroutine = StartCoroutine(ShakeCoroutine());
            }
        }
    }
    
    /// <summary>
    /// 震动协程
    /// </summary>
    private IEnumerator ShakeCoroutine()
    {
        if (isShaking)
        {
            yield break;
        }
        
        // Set before the first yield, so the flag is already true when StartCoroutine returns to
        // the caller.
        isShaking = true;
        float elapsedTime = 0f;
        
        while (elapsedTime < shakeDuration)
        {
            // Time is added before evaluating, so the first frame already uses t > 0 and the last
            // frame can pass 1.
            elapsedTime += Time.deltaTime;
            
            // 计算衰减系数（0-1）
            float normalizedTime = elapsedTime / shakeDuration;
            float shakeFactor = shakeCurve.Evaluate(normalizedTime);
            
            // 计算震动偏移量（性能优化：使用缓存的强度值）
            Vector2 shakeOffset = Random.insideUnitCircle * adaptedIntensity * shakeFactor;
            Vector3 offset = new Vector3(shakeOffset.x, shakeOffset.y, 0f);
            
            // 应用震动（性能优化：使用缓存的位置）
            ApplyShakePosition(offset);
            
            yield return null; // 等待下一帧
        }
        
        // 恢复原始位置
        ResetPosition();
        isShaking = false;
    }
    
    /// <summary>
    /// 获取适配后的震动强度
    /// </summary>
    private float GetAdaptedShakeIntensity()
    {
        // 获取画布大小（考虑Canvas Scaler的影响）
        float baseWidth = 1920f; // 基准分辨率宽度
        float currentWidth;
        
        if (YcGameManager.Instance != null)
        {
            Vector2 canvasSize = YcGameManager.Instance.GetScreenSize();
            currentWidth = canvasSize.x;
        }
        else
        {
            currentWidth = Screen.width;
        }
        
        // Example: a width of 1080 gives a scale of 0.5625, so an intensity of 10 becomes 5.625,
        // and 4.5 on mobile after the 0.8 multiplier.
        float scale = currentWidth / baseWidth;
        
        // 调整震动强度
        float adaptedIntensity = shakeIntensity * scale;
        
        // 在移动设备上进一步调整震动强度
        if (Application.isMobilePlatform)
        {
            adaptedIntensity *= mobileIntensityMultiplier;
        }
        
        return adaptedIntensity;
    }
    
    /// <summary>
    /// 应用震动到位置（性能优化版本）
    /// </summary>
    private void ApplyShakePosition(Vector3 offset)
    {
        if (rectTransform != null)
        {
            // 性能优化：使用缓存的临时向量，避免GC分配
            tempPosition.x = originalPosition.x + offset.x;
            tempPosition.y = originalPosition.y + offset.y;
            tempPosition.z = originalPosition.z;
            // anchoredPosition is a Vector2, so the z value copied above is dropped on assignment.
            rectTransform.anchoredPosition = tempPosition;
        }
        else if (targetTransform != null)
        {
            // 性能优化：使用缓存的临时向量，避免GC分配
            tempPosition = originalPosition + offset;
            targetTransform.localPosition = tempPosition;
        }
    }
    
    /// <summary>
    /// 恢复原始位置
    /// </summary>
    private void ResetPosition()
    {
        if (rectTransform != null)
        {
            rectTransform.anchoredPosition = originalPosition;
        }
        else if (targetTransform != null)
        {
            targetTransform.localPosition = originalPosition;
        }
    }
    
    /// <summary>
    /// 立即触发一次震动
    /// </summary>
    public void ShakeOnce()
    {
        // A running shake is never restarted; the call is ignored until it ends.
        if (isShaking || !enabled)
        {
            return;
        }
        
        // 停止当前震动（如果有）
        if (shakeCoroutine != null)
        {
            StopCoroutine(shakeCoroutine);
        }
        
        // 确保已缓存强度
        if (!intensityCached)
        {
            CacheAdaptedIntensity();
        }
        
        // 开始新的震动
        shakeCoroutine = StartCoroutine(ShakeCoroutine());
    }
    
    /// <summary>
    /// 设置震动参数
    /// </summary>
    public void SetShakeParams(float intensity, float duration, float minInterval, float maxInterval)
    {
        shakeIntensity = intensity;
        shakeDuration = duration;
        minShakeInterval = minInterval;
        maxShakeInterval = maxInterval;
        
        // 重新计算缓存强度
        intensityCached = false;
        // Recomputed at once, so the flag reset above is immediately set back to true.
        CacheAdaptedIntensity();
    }
    
    /// <summary>
    /// 是否正在震动
    /// </summary>
    public bool IsShaking()
    {
        return isShaking;
    }
    
    /// <summary>
    /// 是否启用震动
    /// </summary>
    public bool IsShakeEnabled()
    {
        return isShakeEnabled;
    }
    
    private void OnDestroy()
    {
        // Has an effect only while the schedule is enabled; see StopShaking.
        StopShaking();
    }
}
