/*
 * Drives one spawned circle. It hides its own image and shows two child dots that swing in
 * opposite directions, and over expansionDuration it grows its scale while sliding its anchored
 * position along a precomputed straight path. After a one-frame wait, the expansion coroutine
 * fixes the start and end points, then lerps scale and position each frame through their curves.
 * The object destroys itself when it leaves the canvas area in the second half of the run, or when
 * the duration ends. StopExpansion halts everything without destroying the object.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class YcCircleController : MonoBehaviour
{
    [Header("扩散动画设置")]
    [SerializeField] private float expansionDuration = 3f;      // 扩散动画总时长
    [SerializeField] private float maxScale = 5f;               // 最大缩放倍数
    /// <summary>
    /// Both curves map progress from 0 to 1 onto a lerp factor; the defaults are linear.
    /// </summary>
    [SerializeField] private AnimationCurve expansionCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)); // 扩散动画曲线
    
    [Header("移动设置")]
    [SerializeField] private AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0, 0), new Keyframe(1, 1)); // 移动动画曲线
    
    [Header("小点移动设置")]
    [SerializeField] private float dotMoveRange = 200f;         // 小点往返移动范围
    [SerializeField] private float dotMoveSpeed = 1f;           // 小点移动速度
    [SerializeField] private float dotScaleMultiplier = 4f;     // 小点缩放倍数（使其在小圆圈中显著可见）
    
    [Header("红蓝小点引用")]
    [SerializeField] private Transform redDot;
    [SerializeField] private Transform blueDot;
    
    private bool isExpanding = false;
    private Vector3 initialScale;
    /// <summary>
    /// Accumulates only while expanding and is never reset.
    /// </summary>
    private float dotMoveTime = 0f;
    private RectTransform rectTransform;
    private Image mainImage;
    
    // 性能优化：缓存计算结果
    private Vector2 initialPosition;
    private Vector2 targetPosition;
    /// <summary>
    /// Makes CalculateMovementData run once per object.
    /// </summary>
    private bool positionsCalculated = false;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        mainImage = GetComponent<Image>();
        
        // 获取红蓝小点引用
        if (redDot == null)
        {
            // transform.Find looks only at direct children with these exact names. If none is
            // found, the dot stays null and every dot step skips it.
            redDot = transform.Find("RedDot");
        }
        if (blueDot == null)
        {
            blueDot = transform.Find("BlueDot");
        }
    }
    
    private void Start()
    {
        // 记录初始缩放
        initialScale = transform.localScale;
        
        // 确保初始缩放有效（避免0值）
        if (initialScale.x < 0.1f)
        {
            initialScale = new Vector3(0.1f, 0.1f, 1f);
        }
        
        // 应用更大的初始缩放，使其在屏幕上更显著
        transform.localScale = initialScale * 1.2f;
        
        // 初始化小点状态
        InitializeDots();
    }
    
    private void Update()
    {
        // 更新小点往返移动
        if (isExpanding)
        {
            UpdateDotMovement();
        }
    }
    
    private Vector2 GetCanvasSize()
    {
        if (YcGameManager.Instance != null)
        {
            return YcGameManager.Instance.GetScreenSize();
        }
        return new Vector2(Screen.width, Screen.height);
    }
    
    /// <summary>
    /// 开始扩散动画
    /// </summary>
    public void StartExpansion()
    {
        if (isExpanding)
        {
            return;
        }
        
        isExpanding = true;
        
        // 禁用主图像显示
        if (mainImage != null)
        {
            // The main image stays hidden for the rest of the circle's life, so only the dots are
            // seen.
            mainImage.enabled = false;
        }
        
        // 性能优化：批量设置小点可见性，避免多次访问
        EnhanceDotVisibility();
        
        // 开始扩散协程
        StartCoroutine(ExpansionCoroutine());
    }
    
    /// <summary>
    /// 增强小点可见性（性能优化版本）
    /// </summary>
    private void EnhanceDotVisibility()
    {
        // 性能优化：缓存Image组件，避免重复GetComponent调用
        if (redDot != null)
        {
            // Only alpha is forced to 1; the RGB values from the prefab are kept.
            Image redDotImage = redDot.GetComponent<Image>();
            if (redDotImage != null)
            {
                redDotImage.enabled = true;
                // 性能优化：直接修改Alpha通道，避免创建新Color对象
                Color redColor = redDotImage.color;
                redColor.a = 1f;
                redDotImage.color = redColor;
            }
        }
        if (blueDot != null)
        {
            Image blueDotImage = blueDot.GetComponent<Image>();
            if (blueDotImage != null)
            {
                blueDotImage.enabled = true;
                // 性能优化：直接修改Alpha通道，避免创建新Color对象
                Color blueColor = blueDotImage.color;
                blueColor.a = 1f;
                blueDotImage.color = blueColor;
            }
        }
    }
    
    private IEnumerator ExpansionCoroutine()
    {
        // 等待一帧，先让 Start 记录初始缩放 (a fresh clone runs Start after this call; without the wait the target scale is zero)
        yield return null;
        // 预计算起始位置和目标位置
        CalculateMovementData();
        
        float elapsedTime = 0f;
        Vector3 targetScale = initialScale * maxScale;
        // Read after the wait, so it includes the 1.2 boost applied in Start.
        Vector3 startScale = transform.localScale;
        
        while (elapsedTime < expansionDuration)
        {
            if (!isExpanding)
            {
                break;
            }
            
            elapsedTime += Time.deltaTime;
            // Progress can pass 1 on the last frame. Vector3.Lerp and Vector2.Lerp clamp their
            // factor to 0..1, so scale and position cannot overshoot their end values.
            float progress = elapsedTime / expansionDuration;
            
            // 计算扩散进度
            float expansionProgress = expansionCurve.Evaluate(progress);
            transform.localScale = Vector3.Lerp(startScale, targetScale, expansionProgress);
            
            // 计算移动进度（使用预计算的起止位置）
            rectTransform.anchoredPosition = Vector2.Lerp(initialPosition, targetPosition, moveCurve.Evaluate(progress));
            
            // 检查是否已经移出屏幕
            if (progress > 0.5f && IsOffScreen())
            {
                DestroyCircle();
                yield break;
            }
            
            yield return null;
        }
        
        // 动画结束，销毁自身
        DestroyCircle();
    }
    
    /// <summary>
    /// 预计算运动数据（性能优化）
    /// </summary>
    private void CalculateMovementData()
    {
        if (positionsCalculated)
        {
            return; // 避免重复计算
        }
        
        // Read after the spawner has placed the circle, so this is its edge position.
        initialPosition = rectTransform.anchoredPosition;
        
        // 随机选择目标类型
        float randomValue = Random.value;
        Vector2 targetCenter;
        
        // Random.value lies between 0 and 1, so this branch is taken about 70% of the time.
        if (randomValue < 0.7f) // 70%概率移动到画布中心
        {
            targetCenter = Vector2.zero; // 画布中心
        }
        else // 30%概率移动到画布外
        {
            // 从初始位置向外移动一段距离
            targetCenter = -initialPosition * 1.5f;
        }
        
        // 计算移动方向
        Vector2 direction = (targetCenter - initialPosition).normalized;
        
        // 计算目标位置（确保移动到画布外）
        Vector2 canvasSize = GetCanvasSize();
        // Example for 1920x1080: the diagonal is about 2203, times 0.8 gives about 1762. From
        // (960, 0) heading (-1, 0), the end is about (-802, 0), which stays under the 1152
        // off-screen limit, so that circle ends by timeout.
        float moveDistance = Mathf.Sqrt(canvasSize.x * canvasSize.x + canvasSize.y * canvasSize.y) * 0.8f;
        targetPosition = initialPosition + direction * moveDistance;
        
        positionsCalculated = true;
    }
    
    /// <summary>
    /// 检查是否移出屏幕
    /// </summary>
    private bool IsOffScreen()
    {
        Vector2 currentPosition = rectTransform.anchoredPosition;
        Vector2 canvasSize = GetCanvasSize();
        
        // 计算屏幕边界（考虑一定的缓冲区域：0.6倍）
        float screenWidthHalf = canvasSize.x * 0.6f;
        float screenHeightHalf = canvasSize.y * 0.6f;
        
        // A factor of 0.6 puts the limit beyond the canvas edge at 0.5. For example, a width of
        // 1920 has its edge at 960 and its limit at 1152. Positions are measured from the parent
        // centre, where the spawner anchors them.
        return Mathf.Abs(currentPosition.x) > screenWidthHalf || Mathf.Abs(currentPosition.y) > screenHeightHalf;
    }
    
    /// <summary>
    /// 初始化小点状态
    /// </summary>
    private void InitializeDots()
    {
        if (redDot != null)
        {
            redDot.localPosition = Vector3.zero;
            redDot.localScale = Vector3.one * dotScaleMultiplier;
        }
        if (blueDot != null)
        {
            blueDot.localPosition = Vector3.zero;
            blueDot.localScale = Vector3.one * dotScaleMultiplier;
        }
    }
    
    /// <summary>
    /// 更新小点往返移动
    /// </summary>
    private void UpdateDotMovement()
    {
        // The swing period is 2π / dotMoveSpeed seconds, about 6.28 s at speed 1.
        dotMoveTime += Time.deltaTime * dotMoveSpeed;
        
        // 计算往返位置
        Vector2 canvasSize = GetCanvasSize();
        // Example: a width of 1080 scales 200 to 112.5. The red dot sits at +offset and the blue
        // dot at -offset, so they mirror each other.
        float scaledMoveRange = dotMoveRange * (canvasSize.x / 1920f);
        float moveOffset = Mathf.Sin(dotMoveTime) * scaledMoveRange;
        
        // 应用移动
        if (redDot != null)
        {
            redDot.localPosition = new Vector3(moveOffset, 0, 0);
        }
        if (blueDot != null)
        {
            blueDot.localPosition = new Vector3(-moveOffset, 0, 0);
        }
    }
    
    /// <summary>
    /// 销毁圆圈
    /// </summary>
    private void DestroyCircle()
    {
        isExpanding = false;
        // Also ends the expansion coroutine that called this method. Once Destroy takes effect,
        // the manager's list entry compares equal to null and is pruned by CleanupInactiveObjects.
        StopAllCoroutines();
        
        // 销毁自身
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 停止扩散动画
    /// </summary>
    public void StopExpansion()
    {
        isExpanding = false;
        // Leaves scale and position where they were and does not destroy the object; the callers
        // shown here call Destroy right after.
        StopAllCoroutines();
    }
    
    /// <summary>
    /// 是否正在扩散
    /// </summary>
    public bool IsExpanding()
    {
        return isExpanding;
    }
}
