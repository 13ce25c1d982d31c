/*
 * Plays a one-shot UI effect on an Image: after StartExpansion, a coroutine grows the object
 * toward maxScale times its Start scale and slides its anchored position toward a random point,
 * while Update pulses the image alpha on a sine wave as long as blinking is on. Awake caches the
 * Image (on this object or a child) and its color, and Start records the base scale and raises it
 * by a factor of 1.3. The coroutine waits one frame before it computes its path and its start
 * scale. The object destroys itself once it crosses the canvas edge after the halfway mark, or
 * when the duration ends, while StopExpansion halts both effects and leaves it in place.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// UFO控制器 - 实现图片扩散和闪烁效果
/// </summary>
public class YcUFOController : MonoBehaviour
{
    [Header("扩散动画设置")]
    [SerializeField] private float expansionDuration = 4f;       // 扩散动画时长
    /// <summary>
    /// Multiplies initialScale, not the current scale: a Start scale of 1 gives a target of 6,
    /// reached from the 1.3 entry scale.
    /// </summary>
    [SerializeField] private float maxScale = 6f;               // 最大缩放倍数
    /// <summary>
    /// Maps normalized time t (elapsed over expansionDuration) to the factor between start and
    /// target scale; the default is a straight line from 0 to 1.
    /// </summary>
    [SerializeField] private AnimationCurve expansionCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); // 扩散曲线
    
    [Header("移动设置")]
    [SerializeField] private AnimationCurve moveCurve = new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(1f, 1f)); // 移动曲线
    
    [Header("闪烁设置")]
    [SerializeField] private float blinkFrequency = 3f;          // 闪烁频率（每秒循环次数）
    [SerializeField] private float blinkMinAlpha = 0.6f;        // 闪烁最小透明度
    [SerializeField] private float blinkMaxAlpha = 1f;           // 闪烁最大透明度
    
    // 组件引用
    private Image imageComponent;
    private RectTransform rectTransform;
    
    // 动画状态
    private bool isExpanding = false;
    private bool isBlinking = false;
    /// <summary>
    /// Set in Start and raised to (0.1, 0.1, 1) when x is below 0.1; the expansion target is this
    /// times maxScale.
    /// </summary>
    private Vector3 initialScale;
    private float blinkTime = 0f;
    
    // 移动相关
    private Vector2 initialPosition;
    private Vector2 targetPosition;
    /// <summary>
    /// Guards CalculateMovementData so the random direction is picked once per object; a restart
    /// after StopExpansion reuses the same path.
    /// </summary>
    private bool positionsCalculated = false;
    
    // 缓存颜色信息
    private Color cachedColor;
    
    void Awake()
    {
        // 获取Image组件
        imageComponent = GetComponent<Image>();
        rectTransform = GetComponent<RectTransform>();
        if (imageComponent == null)
        {
            // If no Image is found here either, alpha updates are skipped but scaling and motion
            // still run.
            imageComponent = GetComponentInChildren<Image>();
        }
        
        // 缓存原始颜色
        if (imageComponent != null)
        {
            cachedColor = imageComponent.color;
        }
    }
    
    void Start()
    {
        // 缓存初始缩放
        initialScale = transform.localScale;
        
        // 确保初始缩放合理
        if (initialScale.x < 0.1f)
        {
            // Only x is checked, so a scale of (0.05, 2, 1) is replaced entirely by (0.1, 0.1, 1).
            initialScale = new Vector3(0.1f, 0.1f, 1f);
        }
        
        // 初始小幅度放大，创造出场效果
        transform.localScale = initialScale * 1.3f;
    }
    
    void Update()
    {
        // 闪烁效果
        if (isBlinking)
        {
            UpdateBlinking();
        }
    }
    
    /// <summary>
    /// 获取画布尺寸
    /// </summary>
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
        // A second call while running is ignored, so only one expansion coroutine runs at a time.
        if (isExpanding) return;
        
        isExpanding = true;
        isBlinking = true;
        
        // 初始透明度
        if (imageComponent != null)
        {
            // Starts the pulse from full opacity; the next Update overwrites alpha with the sine
            // value.
            cachedColor.a = 1f;
            imageComponent.color = cachedColor;
        }
        
        StartCoroutine(ExpansionCoroutine());
    }
    
    /// <summary>
    /// 扩散协程
    /// </summary>
    private System.Collections.IEnumerator ExpansionCoroutine()
    {
        // 等待一帧，先让 Start 记录初始缩放 (a fresh clone runs Start after this call; without the wait the target scale is zero)
        yield return null;
        // 计算移动数据
        CalculateMovementData();
        
        float elapsedTime = 0f;
        Vector3 targetScale = initialScale * maxScale;
        // Read after the one-frame wait, so this is the 1.3x entry scale set by Start.
        Vector3 startScale = transform.localScale;
        
        while (elapsedTime < expansionDuration)
        {
            // If isExpanding is cleared while the loop runs, it exits and falls through to
            // DestroyUFO below.
            if (!isExpanding) break;
            
            elapsedTime += Time.deltaTime;
            // Example: with the default 4 s duration, 2 s elapsed gives t = 0.5.
            float t = elapsedTime / expansionDuration;
            
            // 应用缩放
            transform.localScale = Vector3.Lerp(startScale, targetScale, expansionCurve.Evaluate(t));
            
            // 应用移动
            rectTransform.anchoredPosition = Vector2.Lerp(initialPosition, targetPosition, moveCurve.Evaluate(t));
            
            // 当UFO移动到屏幕外时，停止扩散并销毁
            if (t > 0.5f) // 避免初始时期就销毁
            {
                // Off-screen checks begin only past t = 0.5, which is 2 s of the default 4 s.
                if (IsOffScreen())
                {
                    DestroyUFO();
                    yield break;
                }
            }
            
            yield return null;
        }
        
        // 扩散完成，销毁UFO
        DestroyUFO();
    }
    
    /// <summary>
    /// 计算移动数据
    /// </summary>
    private void CalculateMovementData()
    {
        if (positionsCalculated) return;
        
        initialPosition = rectTransform.anchoredPosition;
        
        // 获取画布尺寸
        Vector2 canvasSize = GetCanvasSize();
        // Example: an 800x600 canvas gives a diagonal of 1000 and a travel distance of 600.
        float screenDiagonal = Mathf.Sqrt(canvasSize.x * canvasSize.x + canvasSize.y * canvasSize.y);
        
        // 计算随机方向（360度）
        float angle = Random.Range(0f, 360f) * Mathf.Deg2Rad;
        Vector2 direction = new Vector2(Mathf.Cos(angle), Mathf.Sin(angle));
        
        // 移动距离为对角线的60%
        float moveDistance = screenDiagonal * 0.6f;
        targetPosition = initialPosition + direction * moveDistance;
        
        positionsCalculated = true;
    }
    
    /// <summary>
    /// 检查是否离开屏幕
    /// </summary>
    private bool IsOffScreen()
    {
        // Treats anchoredPosition as an offset from the canvas centre: on 800x600 the UFO counts
        // as off-screen once |x| > 400 or |y| > 300.
        Vector2 screenPos = rectTransform.anchoredPosition;
        Vector2 canvasSize = GetCanvasSize();
        
        float halfWidth = canvasSize.x * 0.5f;
        float halfHeight = canvasSize.y * 0.5f;
        
        return Mathf.Abs(screenPos.x) > halfWidth || Mathf.Abs(screenPos.y) > halfHeight;
    }
    
    /// <summary>
    /// 更新闪烁效果
    /// </summary>
    private void UpdateBlinking()
    {
        blinkTime += Time.deltaTime * blinkFrequency;
        
        // 使用正弦波创建平滑的闪烁效果
        float sinValue = Mathf.Sin(blinkTime * Mathf.PI * 2);
        // Maps -1..1 to 0..1, so alpha swings from 0.6 at the trough to 1 at the crest with the
        // defaults.
        float normalizedSin = (sinValue + 1f) * 0.5f; // 转换为0-1范围
        
        // 计算当前透明度
        float currentAlpha = Mathf.Lerp(blinkMinAlpha, blinkMaxAlpha, normalizedSin);
        
        // 应用透明度
        if (imageComponent != null)
        {
            cachedColor.a = currentAlpha;
            imageComponent.color = cachedColor;
        }
    }
    
    /// <summary>
    /// 销毁UFO
    /// </summary>
    private void DestroyUFO()
    {
        // 停止动画
        isExpanding = false;
        isBlinking = false;
        // Stops the coroutine before destruction, so no further frame of scaling or motion runs on
        // a dying object.
        StopAllCoroutines();
        
        // 销毁UFO游戏对象
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 停止扩散
    /// </summary>
    public void StopExpansion()
    {
        isExpanding = false;
        isBlinking = false;
        // Unlike DestroyUFO, this leaves the object alive with its current scale, position and
        // alpha.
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
