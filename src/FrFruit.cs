/*
 * Drives one fruit on the board: it stores its type and grid cell, polls touch and mouse input
 * each frame, and reports a tap to FrGameManager.OnFruitSelected. Awake enlarges the collider for
 * easier taps, makes it a trigger and sets the base scale from FrGameManager.fruitScale.
 * SetFruitType, SetGridPosition, ToggleSelected and MoveTo change its look, data and place. While
 * a MoveTo tween runs, input is ignored, and ResetState clears selection, motion and tweens.
 */
using UnityEngine;
using DG.Tweening;

public class FrFruit : MonoBehaviour
{
    public FrFruitType fruitType;
    /// <summary>
    /// The grid cell is kept only as data; moving the fruit does not change it, only
    /// SetGridPosition does.
    /// </summary>
    public int row;
    public int column;
    
    [Header("触摸优化")]
    [Range(0.8f, 2f)]
    public float touchAreaScale = 1.2f;
    public bool enableTouchFeedback = true;
    
    private SpriteRenderer spriteRenderer;
    private bool isSelected;
    /// <summary>
    /// The running MoveTo tween, kept so a new move can kill it and so its OnComplete can clear
    /// isMoving.
    /// </summary>
    private Tween currentTween;
    private bool isMoving;
    
    // 触摸检测优化
    private Camera mainCamera;
    private Collider2D fruitCollider;
    private Vector3 originalScale;
    private float lastTouchTime;
    /// <summary>
    /// Minimum gap in seconds between accepted taps; it also sets each half of the touch-feedback
    /// pulse.
    /// </summary>
    private const float TOUCH_COOLDOWN = 0.05f; // 防止连续触发
    
    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 获取或添加Collider2D
        fruitCollider = GetComponent<Collider2D>();
        if (fruitCollider == null)
        {
            // A missing collider is replaced with a circle, so every fruit can be hit-tested.
            fruitCollider = gameObject.AddComponent<CircleCollider2D>();
        }
        
        // 优化碰撞体设置
        ConfigureColliderForTouch();
        
        isSelected = false;
        // Falls back to scale 1 when no game manager exists at the time Awake runs.
        float scale = FrGameManager.Instance != null ? FrGameManager.Instance.fruitScale : 1f;
        originalScale = Vector3.one * scale;
        transform.localScale = originalScale;
        
        // 缓存主摄像机
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            mainCamera = FindObjectOfType<Camera>();
        }
    }
    
    /// <summary>
    /// 配置碰撞体以优化触摸体验
    /// </summary>
    private void ConfigureColliderForTouch()
    {
        // 扩大碰撞体范围，让触摸更容易
        if (fruitCollider is CircleCollider2D circleCollider)
        {
            // CircleCollider2D grows its radius and BoxCollider2D its size; other collider types
            // keep their size.
            circleCollider.radius *= touchAreaScale;
        }
        else if (fruitCollider is BoxCollider2D boxCollider)
        {
            boxCollider.size *= touchAreaScale;
        }
        
        // 设置为触发器，不影响物理碰撞
        fruitCollider.isTrigger = true;
        
        Debug.Log("FrFruit: 触摸区域已优化");
    }
    
    private void Update()
    {
        HandleTouchInput();
    }
    
    /// <summary>
    /// 优化的触摸输入处理
    /// </summary>
    private void HandleTouchInput()
    {
        // Each fruit polls input itself every frame; a moving fruit ignores taps until its move
        // completes.
        if (isMoving || mainCamera == null) return;
        
        // 防止过快连续触摸
        if (Time.time - lastTouchTime < TOUCH_COOLDOWN) return;
        
        // 检查触摸输入
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            // Only the first touch, and only its Began phase, counts, so a held or dragged finger
            // does not select again.
            if (touch.phase == TouchPhase.Began)
            {
                Vector3 touchPosition = mainCamera.ScreenToWorldPoint(touch.position);
                touchPosition.z = 0;
                
                if (IsPointInTouchArea(touchPosition))
                {
                    lastTouchTime = Time.time;
                    OnFruitTouched();
                }
            }
        }
        
        // 检查鼠标输入（编辑器测试用）
        if (Input.GetMouseButtonDown(0))
        {
            Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
            mousePosition.z = 0;
            
            if (IsPointInTouchArea(mousePosition))
            {
                lastTouchTime = Time.time;
                OnFruitTouched();
            }
        }
    }
    
    /// <summary>
    /// 检查点击是否在触摸区域内
    /// </summary>
    private bool IsPointInTouchArea(Vector3 worldPoint)
    {
        // The test uses the collider's axis-aligned bounds, so for a circle the corners of its
        // enclosing square also count as hits.
        if (fruitCollider == null) return false;
        
        // 使用碰撞体的bounds进行检测
        return fruitCollider.bounds.Contains(worldPoint);
    }
    
    /// <summary>
    /// 水果被触摸时的处理
    /// </summary>
    private void OnFruitTouched()
    {
        if (enableTouchFeedback)
        {
            // 触摸反馈动画
            PerformTouchFeedback();
        }
        
        // 通知游戏管理器
        if (FrGameManager.Instance != null)
        {
            FrGameManager.Instance.OnFruitSelected(this);
        }
    }
    
    /// <summary>
    /// 执行触摸反馈动画
    /// </summary>
    private void PerformTouchFeedback()
    {
        DOTween.Kill(transform);
        
        Sequence touchFeedback = DOTween.Sequence();
        // Pulses to 1.1× and back, 0.05 s each way, on unscaled time.
        touchFeedback.Append(transform.DOScale(originalScale * 1.1f, TOUCH_COOLDOWN))
                    .Append(transform.DOScale(originalScale, TOUCH_COOLDOWN))
                    .SetUpdate(true);
    }
    
    /// <summary>
    /// The sprite is swapped only when both the renderer and the sprite exist; the type is set
    /// either way.
    /// </summary>
    public void SetFruitType(FrFruitType type, Sprite sprite)
    {
        fruitType = type;
        if (spriteRenderer != null && sprite != null)
        {
            spriteRenderer.sprite = sprite;
        }
    }
    
    public void SetGridPosition(int newRow, int newColumn)
    {
        row = newRow;
        column = newColumn;
    }
    
    /// <summary>
    /// The this == null test relies on Unity's overloaded equality, which reports a destroyed
    /// component as null.
    /// </summary>
    public void ToggleSelected(bool selected)
    {
        // 检查对象是否已被销毁
        if (this == null || transform == null) return;
        
        isSelected = selected;
        
        DOTween.Kill(transform);
        
        float scale = FrGameManager.Instance != null ? FrGameManager.Instance.fruitScale : 1f;
        // A selected fruit grows to 1.125× the board scale and turns yellow (fruitScale 0.8 gives
        // 0.9); a deselected fruit returns to the base scale and white over 0.2 s.
        float targetScale = selected ? scale * 1.125f : scale;
        Color targetColor = selected ? Color.yellow : Color.white;
        
        transform.DOScale(Vector3.one * targetScale, 0.2f)
                .SetUpdate(true)
                .SetEase(Ease.OutQuad);
                
        if (spriteRenderer != null)
        {
            spriteRenderer.DOColor(targetColor, 0.2f)
                         .SetUpdate(true)
                         .SetEase(Ease.OutQuad);
        }
    }
    
    public Tween MoveTo(Vector3 endPosition, float duration)
    {
        // 确保没有正在进行的移动动画
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
            currentTween = null;
        }
        
        // isMoving blocks input in HandleTouchInput until OnComplete runs; a killed tween skips
        // OnComplete, which is why ResetState clears the flag itself.
        isMoving = true;
        
        Ease curveType = Ease.OutBack;
        // OutBack overshoots the target slightly before settling; the returned tween lets callers
        // wait for or chain the move.
        currentTween = transform.DOMove(endPosition, duration)
                               .SetEase(curveType)
                               .SetUpdate(true)
                               .OnComplete(() => 
                               {
                                   isMoving = false;
                                   currentTween = null;
                               });
                            
        return currentTween;
    }
    
    /// <summary>
    /// 重置水果状态
    /// </summary>
    public void ResetState()
    {
        // Restores the unselected, idle state at the base scale and white color, and kills both
        // transform tweens and the current move.
        isSelected = false;
        isMoving = false;
        transform.localScale = originalScale;
        if (spriteRenderer != null)
        {
            spriteRenderer.color = Color.white;
        }
        DOTween.Kill(transform);
        if (currentTween != null)
        {
            currentTween.Kill();
            currentTween = null;
        }
    }
    
    private void OnDestroy()
    {
        // 清理动画
        if (currentTween != null && currentTween.IsActive())
        {
            currentTween.Kill();
            currentTween = null;
        }
        DOTween.Kill(transform);
        
        // 清理引用
        spriteRenderer = null;
        fruitCollider = null;
        mainCamera = null;
    }
    
    /// <summary>
    /// 应用暂停时停止动画
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Only tweens targeting the transform are paused; the sprite color tween from
        // ToggleSelected has the renderer as its target.
        if (pauseStatus)
        {
            DOTween.Pause(transform);
        }
        else
        {
            DOTween.Play(transform);
        }
    }
}
