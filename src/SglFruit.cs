/*
 * Drives one fruit cell on a UI grid: it picks the fruit's sprite from its type and awake flag,
 * passes pointer down, enter and exit to the SglGameManager singleton, and runs coroutine
 * animations for waking, sleeping, selection, removal and movement. Awake resolves missing
 * component references and captures originalScale, which the animations and resets scale from or
 * return to, so Awake must run before any of them. The wake, sleep, removal and move coroutines
 * set the private isAnimating flag. While it is true, pointer events and new wake or sleep
 * requests are ignored. InitializeFruit, ResetFruit and SetFruitType set the type and grid
 * position that the display and the manager read.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;

/// <summary>
/// 水果组件脚本
/// 处理水果的显示、动画和交互逻辑
/// </summary>
public class SglFruit : MonoBehaviour, IPointerDownHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("水果配置")]
    public int fruitType = 0;           // 水果类型
    /// <summary>
    /// Grid column and row, written by InitializeFruit. Nothing in this class reads them.
    /// </summary>
    public int gridX { get; set; }      // 网格X坐标
    public int gridY { get; set; }      // 网格Y坐标
    /// <summary>
    /// Chooses between awakeSprites and sleepSprites in UpdateFruitDisplay. The wake and sleep
    /// coroutines flip it at their start, before the sprite swap.
    /// </summary>
    public bool isAwake = false;        // 是否唤醒状态
    /// <summary>
    /// Kept in step with the selection frame by SetSelected. PlaySelectionAnimation holds the
    /// enlarged scale for as long as this stays true.
    /// </summary>
    public bool isSelected = false;     // 是否被选中
    
    [Header("图片资源")]
    public Sprite[] sleepSprites;       // 睡眠状态的水果图片
    public Sprite[] awakeSprites;       // 唤醒状态的水果图片
    public Sprite selectionFrame;       // 选中框图片
    public Sprite defaultSprite;        // 默认占位图片（当没有设置sleepSprites时使用）
    
    [Header("组件引用")]
    public Image fruitImage;            // 水果显示组件
    public Image selectionFrameImage;   // 选中框组件
    public Button clickButton;          // 点击按钮组件
    
    [Header("动画配置")]
    public float awakeDuration = 0.3f;     // 唤醒时间
    public float destroyDuration = 0.5f;   // 消除时间
    /// <summary>
    /// Multiplier over the removal animation's normalized time. The default eases from 1 at the
    /// start to 0 at the end, so the fruit shrinks away completely.
    /// </summary>
    public AnimationCurve scaleCurve = AnimationCurve.EaseInOut(0, 1, 1, 0);
    
    // 私有变量
    private bool isAnimating = false;
    /// <summary>
    /// Scale captured in Awake. The wake, sleep, selection and removal animations and the resets
    /// all work from it. A near-zero captured scale is replaced by one.
    /// </summary>
    private Vector3 originalScale;
    
    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        // 获取组件引用
        if (fruitImage == null)
        {
            // The lookups fall back to components on the same object when the inspector fields are
            // empty. A missing Image leaves fruitImage null, which makes UpdateFruitDisplay log
            // and return and makes the removal fade skip.
            fruitImage = GetComponent<Image>();
            if (fruitImage == null)
            {
                Debug.LogError($"水果预制体 {gameObject.name} 缺少 Image 组件！");
            }
        }
        
        if (clickButton == null)
        {
            clickButton = GetComponent<Button>();
            if (clickButton == null)
            {
                Debug.LogError($"水果预制体 {gameObject.name} 缺少 Button 组件！");
            }
        }
        
        if (selectionFrameImage == null)
        {
            // 查找选中框子对象
            Transform selectionFrameTransform = transform.Find("SelectionFrame");
            // The frame is looked up as a direct child named SelectionFrame. Without it,
            // SetSelected still updates isSelected but shows no frame.
            if (selectionFrameTransform != null)
            {
                selectionFrameImage = selectionFrameTransform.GetComponent<Image>();
            }
            else
            {
                Debug.LogWarning($"水果预制体 {gameObject.name} 没有找到 SelectionFrame 子对象");
            }
        }
        
        // 保存原始缩放
        originalScale = transform.localScale;
        // A scale whose length is under 0.1 would make every scaled animation nearly invisible, so
        // it is reset to one and written back to the transform. For example, (0.05, 0.05, 0.05)
        // has length about 0.087 and is replaced.
        if (originalScale.magnitude < 0.1f)
        {
            originalScale = Vector3.one;
            transform.localScale = originalScale;
        }
    }
    
    /// <summary>
    /// Runs after Awake, so originalScale is already known. The button stays non-interactable until
    /// SetInteractable enables it.
    /// </summary>
    private void Start()
    {
        // 确保初始状态正确
        if (clickButton != null)
        {
            clickButton.interactable = false; // 初始不可交互
        }
        
        // 强制更新一次显示
        UpdateFruitDisplay();
        
        // 确保选中框初始状态正确
        SetSelected(false);
    }
    
    /// <summary>
    /// 初始化水果
    /// </summary>
    public void InitializeFruit(int type, int x, int y)
    {
        fruitType = type;
        gridX = x;
        gridY = y;
        isAwake = false;
        isSelected = false;
        
        // The sprite comes from the sleeping set because isAwake was just cleared, and the frame
        // is hidden.
        UpdateFruitDisplay();
        SetSelected(false);
        
        // 确保缩放和旋转正确
        transform.localScale = originalScale;
        // Together with the scale reset above, this undoes the shrink and spin left by the removal
        // animation, so a reused fruit starts upright and at full size.
        transform.rotation = Quaternion.identity;
    }
    
    #region 鼠标事件处理
    
    /// <summary>
    /// 鼠标按下事件
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Ignored while a wake, sleep, removal or move coroutine runs. Otherwise the manager
        // starts a new chain with this fruit, subject to its own game-state checks.
        if (isAnimating) return;
        
        // 通知游戏管理器开始拖拽
        SglGameManager gameManager = SglGameManager.Instance;
        if (gameManager != null)
        {
            gameManager.OnDragStart(this);
        }
    }
    
    /// <summary>
    /// 鼠标进入事件
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (isAnimating) return;
        
        // 通知游戏管理器拖拽进入
        SglGameManager gameManager = SglGameManager.Instance;
        if (gameManager != null)
        {
            // While a drag is active, the manager adds this fruit to the chain if it has the first
            // fruit's type and is adjacent to the last fruit.
            gameManager.OnDragEnter(this);
        }
    }
    
    /// <summary>
    /// 鼠标离开事件
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (isAnimating) return;
        
        // 通知游戏管理器拖拽离开
        SglGameManager gameManager = SglGameManager.Instance;
        if (gameManager != null)
        {
            // The manager puts the fruit back to sleep only when it is not part of the current
            // chain.
            gameManager.OnDragExit(this);
        }
    }
    
    #endregion
    
    #region 动画控制
    
    /// <summary>
    /// 播放唤醒动画
    /// </summary>
    public void PlayAwakeAnimation()
    {
        // Already-awake fruits and fruits that are mid-animation are skipped, so repeated enter
        // events do not restart the wake.
        if (isAwake || isAnimating) return;
        
        StartCoroutine(PlayAwakeAnimationCoroutine());
    }
    
    /// <summary>
    /// 唤醒动画协程
    /// </summary>
    private IEnumerator PlayAwakeAnimationCoroutine()
    {
        // Both flags are set before the first yield. This way the sprite swap below picks
        // awakeSprites and further wake or pointer events are refused at once.
        isAnimating = true;
        isAwake = true;
        
        float elapsedTime = 0f;
        Vector3 startScale = originalScale;
        // Peak of the pop, 20 percent larger than originalScale.
        Vector3 targetScale = originalScale * 1.2f; // 选中时放大效果
        
        // 第一阶段：放大
        while (elapsedTime < awakeDuration / 2f)
        {
            elapsedTime += Time.deltaTime;
            // Each half lasts awakeDuration / 2. With the default 0.3 s, a frame at elapsed 0.1
            // gives progress 0.1 / 0.15 ≈ 0.67. Progress can pass 1 on the last frame, but
            // Vector3.Lerp clamps it.
            float progress = elapsedTime / (awakeDuration / 2f);
            
            transform.localScale = Vector3.Lerp(startScale, targetScale, progress);
            
            yield return null;
        }
        
        // 更新显示（切换到唤醒图片）
        UpdateFruitDisplay();
        
        // 第二阶段：回弹
        elapsedTime = 0f;
        // The sprite has switched at the peak, and this second half shrinks back from 1.2x to the
        // original scale.
        while (elapsedTime < awakeDuration / 2f)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / (awakeDuration / 2f);
            
            transform.localScale = Vector3.Lerp(targetScale, startScale, progress);
            
            yield return null;
        }
        
        // 确保最终状态
        transform.localScale = originalScale;
        
        // Cleared only after the final scale is forced, so the loop's last partial step cannot
        // leave an in-between size.
        isAnimating = false;
    }
    
    /// <summary>
    /// 播放睡眠动画
    /// </summary>
    public void PlaySleepAnimation()
    {
        // Only an awake fruit that is not animating can go to sleep. A fruit that is still waking
        // ignores the request and stays awake.
        if (isAnimating || !isAwake) return;
        
        StartCoroutine(SleepAnimationCoroutine());
    }
    
    /// <summary>
    /// 睡眠动画协程
    /// </summary>
    private IEnumerator SleepAnimationCoroutine()
    {
        isAnimating = true;
        isAwake = false;
        
        // 简单的缩放回归动画
        float elapsedTime = 0f;
        // Starts from 1.1x, the size the selection animation grows to, and shrinks to
        // originalScale over half of awakeDuration. The sleeping sprite is applied only after
        // shrinking.
        Vector3 startScale = originalScale * 1.1f;
        Vector3 targetScale = originalScale;
        
        while (elapsedTime < awakeDuration / 2f)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / (awakeDuration / 2f);
            
            transform.localScale = Vector3.Lerp(startScale, targetScale, progress);
            
            yield return null;
        }
        
        // 更新显示（切换到睡眠图片）
        UpdateFruitDisplay();
        
        // 确保最终状态
        transform.localScale = originalScale;
        
        isAnimating = false;
    }
    
    /// <summary>
    /// 播放消除动画
    /// </summary>
    public void PlayDestroyAnimation()
    {
        // Starts regardless of isAnimating. The object is left in place, shrunk, spun and faded,
        // rather than destroyed.
        StartCoroutine(DestroyAnimationCoroutine());
    }
    
    /// <summary>
    /// 消除动画协程
    /// </summary>
    private IEnumerator DestroyAnimationCoroutine()
    {
        isAnimating = true;
        
        float elapsedTime = 0f;
        Vector3 startScale = originalScale;
        Quaternion startRotation = transform.rotation;
        
        while (elapsedTime < destroyDuration)
        {
            elapsedTime += Time.deltaTime;
            // With a destroyDuration of 0.5 s, a frame at 0.25 s gives progress 0.5. The default
            // curve then halves the scale, the fruit has turned 180 degrees, and alpha is 0.5.
            float progress = elapsedTime / destroyDuration;
            
            // 缩放动画
            float scaleMultiplier = scaleCurve.Evaluate(progress);
            transform.localScale = startScale * scaleMultiplier;
            
            // 旋转动画
            transform.rotation = startRotation * Quaternion.Euler(0, 0, progress * 360f);
            
            // 透明度动画
            if (fruitImage != null)
            {
                Color color = fruitImage.color;
                // UpdateFruitDisplay sets alpha back to 1, so a pooled fruit that is reset becomes
                // visible again.
                color.a = 1f - progress;
                fruitImage.color = color;
            }
            
            yield return null;
        }
        
        // 不在这里销毁，由网格管理器处理
        isAnimating = false;
    }
    
    #endregion
    
    #region 视觉更新
    
    /// <summary>
    /// 设置选中状态
    /// </summary>
    public void SetSelected(bool selected)
    {
        // The frame object's active state mirrors the flag directly.
        isSelected = selected;
        
        if (selectionFrameImage != null)
        {
            selectionFrameImage.gameObject.SetActive(selected);
        }
        
        // 播放选中动画（简单的呼吸效果）
        if (selected && !isAnimating)
        {
            // The pulse starts only when selecting while not animating. When deselecting, a pulse
            // that is already running sees isSelected go false and shrinks back by itself.
            StartCoroutine(PlaySelectionAnimation());
        }
    }
    
    /// <summary>
    /// 选中动画协程
    /// </summary>
    private IEnumerator PlaySelectionAnimation()
    {
        // Grows to 1.1x over 0.2 s, waits frame by frame while isSelected stays true, then shrinks
        // back over another 0.2 s.
        Vector3 startScale = originalScale;
        Vector3 targetScale = originalScale * 1.1f;
        
        float elapsedTime = 0f;
        float duration = 0.2f;
        
        // 放大到选中大小
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / duration;
            
            transform.localScale = Vector3.Lerp(startScale, targetScale, progress);
            
            yield return null;
        }
        
        // 如果没有被取消选中，保持放大状态直到取消选中
        while (isSelected)
        {
            yield return null;
        }
        
        // 缩小回原始大小
        elapsedTime = 0f;
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / duration;
            
            transform.localScale = Vector3.Lerp(targetScale, startScale, progress);
            
            yield return null;
        }
        
        // 确保缩放回到原始状态
        transform.localScale = originalScale;
    }
    
    /// <summary>
    /// 更新水果显示
    /// </summary>
    public void UpdateFruitDisplay()
    {
        if (fruitImage == null)
        {
            Debug.LogError($"水果 {gameObject.name} 的 fruitImage 组件未设置！");
            return;
        }
        
        // The awake flag picks the sprite set and fruitType indexes it. For example, type 2 with
        // an awake set of two sprites is out of range and falls back.
        Sprite[] currentSprites = isAwake ? awakeSprites : sleepSprites;
        Sprite spriteToSet = null;
        
        if (currentSprites != null && fruitType >= 0 && fruitType < currentSprites.Length)
        {
            spriteToSet = currentSprites[fruitType];
        }
        
        // 如果没有找到对应的精灵图片，使用默认精灵或创建简单的占位图
        if (spriteToSet == null)
        {
            // A missing array, an out-of-range type or an empty slot falls back to defaultSprite
            // with a warning. Otherwise a placeholder is generated, and a new one is made on every
            // call.
            if (defaultSprite != null)
            {
                spriteToSet = defaultSprite;
                Debug.LogWarning($"水果 {gameObject.name} 类型 {fruitType} 的精灵图片未设置，使用默认图片");
            }
            else
            {
                // 创建一个简单的彩色方块作为临时占位符
                spriteToSet = CreatePlaceholderSprite();
            }
        }
        
        fruitImage.sprite = spriteToSet;
        
        // 确保组件状态正确
        var color = fruitImage.color;
        // Alpha is reset because the removal animation fades it toward zero.
        color.a = 1f; // 确保透明度为1（完全不透明）
        fruitImage.color = color;
        
        // 确保RectTransform大小正确
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // 如果大小太小，设置为默认大小
            if (rectTransform.sizeDelta.magnitude < 10f)
            {
                // A sizeDelta shorter than 10 units, such as zero, is replaced with 80 by 80.
                rectTransform.sizeDelta = new Vector2(80, 80);
            }
            // 确保缩放正常
            if (rectTransform.localScale.magnitude < 0.1f)
            {
                rectTransform.localScale = Vector3.one;
            }
        }
        
        // 强制启用组件
        fruitImage.enabled = true;
        // The Image must stay a raycast target for the pointer handlers in this class to receive
        // events.
        fruitImage.raycastTarget = true;
        
        // 确保游戏对象是激活状态
        gameObject.SetActive(true);
    }
    
    #endregion
    
    #region 对象池相关
    
    /// <summary>
    /// 重置水果状态（对象池使用）
    /// </summary>
    public void ResetFruit()
    {
        isAwake = false;
        isSelected = false;
        // Clearing isAnimating lets pointer events and wake requests through again.
        isAnimating = false;
        
        // 重置变换
        transform.localScale = originalScale;
        transform.rotation = Quaternion.identity;
        
        // 更新显示
        UpdateFruitDisplay();
        SetSelected(false);
    }
    
    /// <summary>
    /// 设置水果类型（对象池使用）
    /// </summary>
    public void SetFruitType(int type)
    {
        // Changes the type in place and refreshes the sprite. Grid position and awake state are
        // left as they are.
        fruitType = type;
        UpdateFruitDisplay();
    }
    
    #endregion
    
    #region 工具方法
    
    /// <summary>
    /// 获取世界位置
    /// </summary>
    public Vector3 GetWorldPosition()
    {
        return transform.position;
    }
    
    /// <summary>
    /// 获取UI位置（用于Canvas布局）
    /// </summary>
    public Vector2 GetUIPosition()
    {
        RectTransform rectTransform = GetComponent<RectTransform>();
        // Returns zero when the object has no RectTransform.
        return rectTransform != null ? rectTransform.anchoredPosition : Vector2.zero;
    }
    
    /// <summary>
    /// 设置是否可交互
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        if (clickButton != null)
        {
            clickButton.interactable = interactable;
        }
    }
    
    #endregion
    
    #region 动画方法
    
    /// <summary>
    /// 播放移动动画（UI专用）
    /// </summary>
    public void PlayMoveAnimation(Vector2 targetPosition, float duration = 0.3f)
    {
        StartCoroutine(UIMoveAnimationCoroutine(targetPosition, duration));
    }
    
    /// <summary>
    /// 播放移动动画（兼容现有调用）
    /// </summary>
    public void PlayMoveAnimation(Vector3 targetPosition, float duration = 0.3f)
    {
        // 将Vector3转换为Vector2
        Vector2 targetPos2D = new Vector2(targetPosition.x, targetPosition.y);
        // The z component is dropped, and x and y are used as an anchored UI position, not a world
        // position.
        StartCoroutine(UIMoveAnimationCoroutine(targetPos2D, duration));
    }
    
    /// <summary>
    /// UI移动动画协程
    /// </summary>
    private System.Collections.IEnumerator UIMoveAnimationCoroutine(Vector2 targetPosition, float duration)
    {
        // A move sets isAnimating too, so pointer events on the fruit are ignored while it slides.
        isAnimating = true;
        
        RectTransform rectTransform = GetComponent<RectTransform>();
        if (rectTransform == null)
        {
            isAnimating = false;
            yield break;
        }
        
        Vector2 startPosition = rectTransform.anchoredPosition;
        float elapsedTime = 0f;
        
        while (elapsedTime < duration)
        {
            elapsedTime += Time.deltaTime;
            float progress = elapsedTime / duration;
            
            // 使用平滑的缓动函数
            float easedProgress = Mathf.SmoothStep(0f, 1f, progress);
            
            // SmoothStep clamps progress and eases both ends. A quarter of the way through the
            // duration the fruit is about 16 percent along, and at the halfway point it is exactly
            // halfway.
            rectTransform.anchoredPosition = Vector2.Lerp(startPosition, targetPosition, easedProgress);
            
            yield return null;
        }
        
        // 确保最终位置准确
        rectTransform.anchoredPosition = targetPosition;
        isAnimating = false;
    }
    
    #endregion
    
    #region 辅助方法 - 创建临时占位图
    
    /// <summary>
    /// 创建简单的占位精灵图片
    /// </summary>
    private Sprite CreatePlaceholderSprite()
    {
        // 创建一个简单的彩色方块作为临时占位符
        Texture2D texture = new Texture2D(32, 32, TextureFormat.RGBA32, false);
        Color[] colors = new Color[]
        {
            Color.red, Color.green, Color.blue, Color.yellow, Color.magenta, Color.cyan
        };
        
        // The colour is picked by fruitType modulo six, so type 7 gets green.
        Color fruitColor = colors[fruitType % colors.Length];
        
        // 创建圆形占位图
        Color[] pixels = new Color[32 * 32];
        Vector2 center = new Vector2(16, 16);
        float radius = 12.8f; // 80% of 16
        
        for (int i = 0; i < pixels.Length; i++)
        {
            // Pixels are indexed row by row, so index 40 is x 8, y 1. That pixel lies 17 from the
            // centre (16, 16), beyond the 12.8 radius, so it is transparent.
            int x = i % 32;
            int y = i / 32;
            Vector2 pos = new Vector2(x, y);
            float distance = Vector2.Distance(pos, center);
            
            if (distance <= radius)
            {
                pixels[i] = fruitColor;
            }
            else
            {
                pixels[i] = Color.clear;
            }
        }
        
        texture.SetPixels(pixels);
        // Passing true for makeNoLongerReadable uploads the pixels and frees the CPU copy, so the
        // texture cannot be edited afterwards.
        texture.Apply(false, true);
        
        // The sprite covers the whole 32 by 32 texture with a centred pivot.
        Sprite placeholderSprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        placeholderSprite.name = $"PlaceholderSprite_Type{fruitType}";
        
        return placeholderSprite;
    }
    
    #endregion
    
    #region 生命周期管理
    
    /// <summary>
    /// 对象销毁时清理事件监听器
    /// </summary>
    private void OnDestroy()
    {
        // 清理按钮事件监听器，防止内存泄漏
        if (clickButton != null)
        {
            clickButton.onClick.RemoveAllListeners();
        }
    }
    
    #endregion
}
