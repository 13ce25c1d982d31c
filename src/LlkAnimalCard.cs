/*
 * Drives one tile of a pair-matching board. A button click on the tile goes to the LlkGameManager
 * found in the scene, and the manager answers by calling SetSelected, MatchSuccess or MatchFail.
 * InitCard must run before each use, because a reused tile can come back shrunk, faded or
 * inactive, and InitCard restores its type, sprite, colour, scale, flags and interactability.
 * isPlayingAnimation is shared by the match and fail routines and blocks both clicks and new
 * animations until the running coroutine ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class LlkAnimalCard : MonoBehaviour
{
    [Tooltip("卡片的动物类型ID")]
    public int animalTypeId;
    
    [Tooltip("卡片是否已经被消除")]
    public bool isMatched = false;
    
    [Tooltip("卡片是否已被选中")]
    public bool isSelected = false;
    
    private Image cardImage;
    private Button cardButton;
    private Animator animator;
    private LlkGameManager gameManager;
    private Vector3 originalScale = Vector3.one;
    private Color originalColor = Color.white;
    private bool isPlayingAnimation = false;
    
    private void Awake()
    {
        CacheComponents();
        // The scale read at wake-up becomes the base that selection multiplies and InitCard
        // restores, so a prefab scaled in the editor keeps its size.
        originalScale = transform.localScale;
        originalColor = Color.white;
        
        // 添加点击事件
        if (cardButton != null)
        {
            cardButton.onClick.AddListener(OnCardTouch);
        }
    }
    
    private void CacheComponents()
    {
        cardImage = GetComponent<Image>();
        cardButton = GetComponent<Button>();
        animator = GetComponent<Animator>();
    }
    
    private void Start()
    {
        if (gameManager == null)
        {
            // While this stays null, OnCardTouch ignores every touch.
            gameManager = FindObjectOfType<LlkGameManager>();
        }
    }
    
    public void InitCard(int typeId, Sprite sprite)
    {
        animalTypeId = typeId;
        if (cardImage != null)
        {
            cardImage.sprite = sprite;
            cardImage.color = originalColor;
        }
        isMatched = false;
        isSelected = false;
        isPlayingAnimation = false;
        
        if (cardButton != null)
        {
            cardButton.interactable = true;
        }
        
        transform.localScale = originalScale;
        gameObject.SetActive(true);
    }
    
    private void OnCardTouch()
    {
        // Touches are dropped while an animation runs, after the card is matched, or when no round
        // is active, so a fading card cannot be picked again.
        if (isPlayingAnimation || isMatched || gameManager == null || !gameManager.IsGameActive())
        {
            return;
        }
        
        gameManager.OnCardSelected(this);
    }
    
    public void SetSelected(bool selected)
    {
        if (isSelected == selected)
        {
            return; // 状态未变化，避免重复设置
        }
        
        isSelected = selected;
        
        // 使用缩放效果表示选中状态
        if (selected)
        {
            // Selection is shown only by scale, 10% above the stored base, e.g. (1,1,1) becomes
            // (1.1,1.1,1.1). Deselecting assigns the base back instead of dividing, so no rounding
            // drift builds up.
            transform.localScale = originalScale * 1.1f;
        }
        else
        {
            transform.localScale = originalScale;
        }
    }
    
    public void MatchSuccess()
    {
        if (isMatched || isPlayingAnimation)
        {
            return; // 防止重复触发
        }
        
        // The flag is set before the animation starts, so a second call during the fade returns at
        // once and the card stays unclickable.
        isMatched = true;
        isPlayingAnimation = true;
        
        if (cardButton != null)
        {
            cardButton.interactable = false;
        }
        
        StartCoroutine(PlayMatchAnimation());
    }
    
    private IEnumerator PlayMatchAnimation()
    {
        // 如果有动画组件，优先使用动画
        if (animator != null && animator.runtimeAnimatorController != null)
        {
            // The wait is a fixed 0.5 seconds, not read from the clip, and the card is deactivated
            // once it ends.
            animator.SetTrigger("Match");
            // 等待动画完成
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            // 否则使用代码实现动画效果
            yield return StartCoroutine(PlaySimpleMatchAnimation());
        }
        
        // 隐藏卡片
        gameObject.SetActive(false);
        isPlayingAnimation = false;
    }
    
    private IEnumerator PlaySimpleMatchAnimation()
    {
        float duration = 0.5f;
        float timer = 0;
        Vector3 startScale = transform.localScale;
        Color startColor = cardImage != null ? cardImage.color : Color.white;
        
        while (timer < duration)
        {
            timer += Time.deltaTime;
            // t passes 1 on the last frame, e.g. a timer of 0.51 gives 1.02, but Lerp clamps it,
            // so the card ends at zero scale and full transparency.
            float t = timer / duration;
            
            // 消除动画：缩小并渐隐
            transform.localScale = Vector3.Lerp(startScale, Vector3.zero, t);
            
            if (cardImage != null)
            {
                cardImage.color = Color.Lerp(startColor, new Color(1, 1, 1, 0), t);
            }
            
            yield return null;
        }
    }
    
    public void MatchFail()
    {
        if (isPlayingAnimation)
        {
            return; // 防止重复触发
        }
        
        // isMatched is not set here, so the card can be picked again once the flash ends and
        // SetSelected(false) has shrunk it back.
        isPlayingAnimation = true;
        StartCoroutine(PlayFailAnimation());
    }
    
    private IEnumerator PlayFailAnimation()
    {
        // 如果有动画组件，优先使用动画
        if (animator != null && animator.runtimeAnimatorController != null)
        {
            animator.SetTrigger("Fail");
            // 等待动画完成
            yield return new WaitForSeconds(0.5f);
        }
        else
        {
            // 否则使用代码实现动画效果
            yield return StartCoroutine(PlaySimpleFailAnimation());
        }
        
        // 重置选中状态
        SetSelected(false);
        isPlayingAnimation = false;
    }
    
    private IEnumerator PlaySimpleFailAnimation()
    {
        // 简单的失败动画：快速闪烁红色
        if (cardImage == null)
            yield break;
            
        float duration = 0.25f;
        float timer = 0;
        Color failColor = Color.red;
        
        while (timer < duration)
        {
            timer += Time.deltaTime;
            float t = timer / duration;
            
            // 闪烁效果
            cardImage.color = Color.Lerp(failColor, originalColor, t);
            
            yield return null;
        }
        
        // 恢复原始颜色
        cardImage.color = originalColor;
    }
    
    private void OnDestroy()
    {
        // 移除事件绑定
        if (cardButton != null)
        {
            cardButton.onClick.RemoveListener(OnCardTouch);
        }
        
        // 确保所有协程都被停止
        StopAllCoroutines();
        
        // 释放引用
        gameManager = null;
        cardImage = null;
        cardButton = null;
        animator = null;
    }
    
    // 当卡片变为不可见时，确保停止所有动画
    private void OnBecameInvisible()
    {
        // Only the busy flag is reset; scale, colour and active state keep whatever values the
        // stopped coroutine last wrote.
        if (isPlayingAnimation)
        {
            StopAllCoroutines();
            isPlayingAnimation = false;
        }
    }
} 
