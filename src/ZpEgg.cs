/*
 * Runs one tappable egg in a guessing round. SetEgg gives it an index and says whether it is the
 * right egg, and it takes the egg and animal sprites from ZpGameManager.Instance at that index.
 * Every frame each egg reads the first touch or the left mouse button and hit-tests it against
 * itself: first a collider check, then a 2D raycast, then a nearest-egg distance fallback. Desktop
 * clicks can also arrive through OnMouseDown. A valid click is allowed only while the manager is
 * in the Playing state; it reports to OnEggClicked, then either reveals the animal with a crack
 * animation or re-arms the egg after one second.
 */
using System.Collections;
using UnityEngine;

public class ZpEgg : MonoBehaviour
{
    [Header("蛋壳设置")]
    public float clickScaleEffect = 0.9f;
    public float scaleAnimationDuration = 0.1f;
    public float crackAnimationDuration = 0.5f;
    
    [Header("音效设置（预留）")]
    public bool playClickSound = true;
    public bool playCrackSound = true;
    
    private bool isCorrectEgg;
    /// <summary>
    /// -1 means no egg is assigned; SetEgg sets it and ResetEgg restores -1.
    /// </summary>
    private int eggIndex = -1;
    /// <summary>
    /// Blocks repeat clicks. It stays set on a correct egg until ResetEgg and clears after one
    /// second on a wrong one.
    /// </summary>
    private bool hasBeenClicked;
    private bool isAnimating;
    private bool isTouchEnabled = true;
    
    private SpriteRenderer spriteRenderer;
    private Collider2D eggCollider;
    /// <summary>
    /// Every scale animation returns to this value, so it must be captured in Awake, before
    /// PlayAppearAnimation in Start sets the scale to zero.
    /// </summary>
    private Vector3 originalScale;
    private Sprite eggSprite;
    private Sprite animalSprite;
    private Camera mainCamera;
    
    private void Awake()
    {
        // Missing components are added so the egg still renders and can be hit on a bare
        // GameObject.
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        
        eggCollider = GetComponent<Collider2D>();
        if (eggCollider == null)
        {
            eggCollider = gameObject.AddComponent<CircleCollider2D>();
        }
        
        // 缓存主摄像机
        mainCamera = Camera.main;
        if (mainCamera == null)
        {
            // 尝试查找任何摄像机
            mainCamera = FindObjectOfType<Camera>();
        }
        
        originalScale = transform.localScale;
    }

    private void Start()
    {
        PlayAppearAnimation();
    }

    private void Update()
    {
        // Each egg polls input on its own, so one tap is tested by every egg in the same frame.
        HandleTouchInput();
    }
    
    /// <summary>
    /// 处理触摸输入（兼容Unity 2017.2.0f3）
    /// </summary>
    private void HandleTouchInput()
    {
        if (!isTouchEnabled) return;
        
        // 处理移动端触摸
        if (Application.isMobilePlatform && Input.touchCount > 0)
        {
            // Only touch 0 in its Began phase counts, so a held finger fires once.
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                Debug.Log($"[ZpEgg] 检测到触摸输入，位置: {touch.position}");
                CheckTouchOnEgg(touch.position);
            }
        }
        
        // 处理鼠标点击（编辑器和桌面平台）
        if (!Application.isMobilePlatform && Input.GetMouseButtonDown(0))
        {
            // On desktop, both this path and OnMouseDown can fire for one click; hasBeenClicked,
            // set by whichever runs first, makes the second call return early.
            Debug.Log($"[ZpEgg] 检测到鼠标点击，位置: {Input.mousePosition}");
            CheckTouchOnEgg(Input.mousePosition);
        }
    }
    
    /// <summary>
    /// 坐标转换和碰撞检测方法
    /// </summary>
    /// <param name="screenPosition">屏幕触摸位置</param>
    private void CheckTouchOnEgg(Vector2 screenPosition)
    {
        if (mainCamera == null)
        {
            Debug.LogError("[ZpEgg] 主摄像机未找到，无法进行触摸检测");
            return;
        }
        
        // 将屏幕坐标转换为世界坐标
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 10f));
        // The depth of 10 does not change x and y for an orthographic camera. OverlapPoint and the
        // distance checks below use only x and y.
        Debug.Log($"[ZpEgg] 触摸世界坐标: {worldPosition}, 蛋位置: {transform.position}");
        
        bool isHit = false;
        
        // 方法1: 直接使用Unity 2017.2.0f3兼容的碰撞器检测
        if (eggCollider != null && eggCollider.OverlapPoint(worldPosition))
        {
            isHit = true;
            Debug.Log($"[ZpEgg] 碰撞器检测命中蛋！索引: {eggIndex}");
        }
        
        // 方法2: 使用2D射线检测作为备选方案
        if (!isHit)
        {
            // This fallback counts only if the first 2D collider the ray reaches is this egg's
            // own.
            Ray ray = mainCamera.ScreenPointToRay(screenPosition);
            RaycastHit2D hit = Physics2D.Raycast(ray.origin, ray.direction);
            
            if (hit.collider != null && hit.collider.gameObject == this.gameObject)
            {
                isHit = true;
                Debug.Log($"[ZpEgg] 射线检测命中蛋！索引: {eggIndex}");
            }
        }
        
        // 方法3: 简单的距离检测作为最后备选
        if (!isHit)
        {
            // This final check accepts a tap within 1.5 world units of the egg centre, even
            // outside the collider, when no other egg is nearer, so one tap registers on one egg.
            float distance = Vector2.Distance(new Vector2(worldPosition.x, worldPosition.y), 
                                            new Vector2(transform.position.x, transform.position.y));
            float hitRadius = 1.5f; // 进一步增大检测半径
            
            // Example: a tap 1.2 units from this egg and 0.8 units from another egg fails here,
            // and that other egg accepts it instead. The array includes this egg, and its own
            // distance passes the >= test.
            if (distance <= hitRadius && System.Array.TrueForAll(FindObjectsOfType<ZpEgg>(), e => Vector2.Distance(worldPosition, e.transform.position) >= distance))
            {
                isHit = true;
                Debug.Log($"[ZpEgg] 距离检测命中蛋！距离: {distance}, 半径: {hitRadius}");
            }
        }
        
        if (isHit)
        {
            Debug.Log($"[ZpEgg] 点击命中蛋！索引: {eggIndex}, 是否正确: {isCorrectEgg}");
            HandleEggClick();
        }
        else
        {
            Debug.Log("[ZpEgg] 点击未命中蛋，碰撞器状态: " + (eggCollider != null ? "存在" : "缺失"));
        }
    }

    /// <summary>
    /// 处理鼠标按下（桌面平台兼容）
    /// </summary>
    private void OnMouseDown()
    {
        // 移动端平台不使用此方法
        if (!Application.isMobilePlatform)
        {
            // OnMouseDown needs an enabled collider, so DisableInteraction also shuts off this
            // path.
            HandleEggClick();
        }
    }
    
    /// <summary>
    /// The sprites come from the manager's arrays at the same index; for example, index 2 uses
    /// eggSprites[2]. If an array is too short, the current sprite is kept. Wrong eggs never
    /// receive an animal sprite.
    /// </summary>
    public void SetEgg(int index, bool isCorrect)
    {
        eggIndex = index;
        isCorrectEgg = isCorrect;
        hasBeenClicked = false;
        
        if (ZpGameManager.Instance != null && 
            ZpGameManager.Instance.eggSprites != null && 
            ZpGameManager.Instance.eggSprites.Length > index)
        {
            eggSprite = ZpGameManager.Instance.eggSprites[index];
            spriteRenderer.sprite = eggSprite;
        }
        
        if (isCorrect && ZpGameManager.Instance != null && 
            ZpGameManager.Instance.animalSprites != null && 
            ZpGameManager.Instance.animalSprites.Length > index)
        {
            animalSprite = ZpGameManager.Instance.animalSprites[index];
        }
        
        EnableInteraction();
    }
    
    private void HandleEggClick()
    {
        Debug.Log($"[ZpEgg] HandleEggClick 被调用，蛋索引: {eggIndex}");
        
        // The flags are checked before the game state, so a blocked click never reaches the
        // manager.
        if (hasBeenClicked || isAnimating || !isTouchEnabled)
        {
            Debug.Log($"[ZpEgg] 点击被阻止 - 已点击: {hasBeenClicked}, 动画中: {isAnimating}, 触摸启用: {isTouchEnabled}");
            return;
        }
        
        if (ZpGameManager.Instance == null || ZpGameManager.Instance.CurrentState != ZpGameManager.GameState.Playing)
        {
            Debug.Log($"[ZpEgg] 游戏状态不正确 - GameManager: {(ZpGameManager.Instance != null ? "存在" : "缺失")}, 状态: {(ZpGameManager.Instance != null ? ZpGameManager.Instance.CurrentState.ToString() : "未知")}");
            return;
        }
        
        Debug.Log("[ZpEgg] 点击有效！开始处理点击事件");
        
        // The flag is set before reporting so that a second input path in the same frame is
        // rejected.
        hasBeenClicked = true;
        PlayClickEffect();
        ZpGameManager.Instance.OnEggClicked(isCorrectEgg);
        
        if (isCorrectEgg)
        {
            StartCoroutine(PlayCrackAnimation());
        }
        else
        {
            // A wrong egg becomes clickable again after one second.
            StartCoroutine(ResetClickState());
        }
    }
    
    private void PlayClickEffect()
    {
        if (isAnimating) return;
        
        // isAnimating blocks new clicks until both halves of the press effect finish: 2 ×
        // scaleAnimationDuration, which is 0.2 s by default.
        isAnimating = true;
        
        if (playClickSound)
        {
            // 预留音效接口
        }
        
        StartCoroutine(ClickEffectCoroutine());
    }
    
    private IEnumerator ClickEffectCoroutine()
    {
        // 缩小
        yield return StartCoroutine(ScaleAnimation(originalScale, originalScale * clickScaleEffect, scaleAnimationDuration));
        
        // 恢复
        yield return StartCoroutine(ScaleAnimation(originalScale * clickScaleEffect, originalScale, scaleAnimationDuration));
        
        isAnimating = false;
    }
    
    private IEnumerator PlayCrackAnimation()
    {
        // The first wait equals both halves of the click effect, so the sprite swap comes after
        // the press effect. The reveal then grows to 1.2× and back, taking 0.25 s each way with
        // the default 0.5 s crackAnimationDuration.
        isAnimating = true;
        
        if (playCrackSound)
        {
            // 预留音效接口
        }
        
        // 等待裂开动画
        yield return new WaitForSeconds(scaleAnimationDuration * 2);
        
        // 显示动物
        if (animalSprite != null)
        {
            spriteRenderer.sprite = animalSprite;
        }
        
        // 播放出现动画
        yield return StartCoroutine(ScaleAnimation(originalScale, originalScale * 1.2f, crackAnimationDuration * 0.5f));
        yield return StartCoroutine(ScaleAnimation(originalScale * 1.2f, originalScale, crackAnimationDuration * 0.5f));
        
        isAnimating = false;
    }
    
    private IEnumerator ResetClickState()
    {
        yield return new WaitForSeconds(1f);
        hasBeenClicked = false;
    }
    
    public void ShowAnimal()
    {
        // This path swaps straight to the animal without the crack wait, then pulses the egg to
        // 1.1× and back over 0.6 s.
        if (isCorrectEgg && animalSprite != null)
        {
            spriteRenderer.sprite = animalSprite;
            PlayHighlightAnimation();
        }
    }
    
    private void PlayHighlightAnimation()
    {
        StartCoroutine(HighlightAnimationCoroutine());
    }
    
    private IEnumerator HighlightAnimationCoroutine()
    {
        yield return StartCoroutine(ScaleAnimation(originalScale, originalScale * 1.1f, 0.3f));
        yield return StartCoroutine(ScaleAnimation(originalScale * 1.1f, originalScale, 0.3f));
    }
    
    private void PlayAppearAnimation()
    {
        // The egg starts invisible at scale zero, and each egg waits a random 0–0.1 s, so a group
        // of eggs appears slightly staggered.
        transform.localScale = Vector3.zero;
        StartCoroutine(AppearAnimationCoroutine());
    }
    
    private IEnumerator AppearAnimationCoroutine()
    {
        yield return new WaitForSeconds(Random.Range(0f, 0.1f));
        yield return StartCoroutine(ScaleAnimation(Vector3.zero, originalScale, 0.5f));
    }
    
    private IEnumerator ScaleAnimation(Vector3 from, Vector3 to, float duration)
    {
        // Lerp clamps t at 1, so an overshooting last frame still ends on to. The final assignment
        // also covers a duration of 0, where the loop never runs. At 30 fps a 0.1 s animation
        // lasts about three or four frames.
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            transform.localScale = Vector3.Lerp(from, to, t);
            yield return null;
        }
        
        transform.localScale = to;
    }
    
    public void ResetEgg()
    {
        // Stopping coroutines first keeps a pending ResetClickState or scale step from changing
        // the egg after the reset.
        StopAllCoroutines();
        
        hasBeenClicked = false;
        isAnimating = false;
        isCorrectEgg = false;
        eggIndex = -1;
        isTouchEnabled = true;
        transform.localScale = originalScale;
        
        // 确保碰撞器重新启用
        EnableInteraction();
        
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = null;
        }
        
        eggSprite = null;
        animalSprite = null;
    }
    
    public void DisableInteraction()
    {
        // The flag stops the Update polling, and disabling the collider blocks OnMouseDown, the
        // overlap test and the raycast test.
        isTouchEnabled = false;
        if (eggCollider != null) eggCollider.enabled = false;
    }
    
    public void EnableInteraction()
    {
        isTouchEnabled = true;
        if (eggCollider != null) eggCollider.enabled = true;
    }
    
    private void OnDestroy()
    {
        // Stops scale coroutines that would otherwise keep writing to this transform.
        StopAllCoroutines();
        
        // 清理引用
        eggSprite = null;
        animalSprite = null;
        mainCamera = null;
    }
    
    public bool IsCorrectEgg => isCorrectEgg;
    public int EggIndex => eggIndex;
    public bool HasBeenClicked => hasBeenClicked;
}
