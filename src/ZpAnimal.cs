/*
 * Shows an animal sprite and animates its scale: it grows from zero on Start, pulses up by
 * scaleAnimation and back on highlight, and shrinks to zero on disappear. Each animation first
 * stops the one tracked in currentAnimation, then runs as a coroutine. useSimpleAnimation swaps
 * the eased tweens for linear interpolation or instant scale changes, and makes the highlight a
 * 0.1 s pulse. originalScale, captured in Awake, is the rest size that animations return to.
 * isAnimating blocks a new highlight while one runs, and pausing or losing focus mid-animation
 * snaps the scale back to originalScale.
 */
using UnityEngine;

public class ZpAnimal : MonoBehaviour
{
    [Header("动物显示设置")]
    public float scaleAnimation = 1.1f;
    public float animationDuration = 0.5f;
    [Header("移动端优化设置")]
    public bool optimizeForMobile = true;
    public bool useSimpleAnimation = false;
    private SpriteRenderer spriteRenderer;
    /// <summary>
    /// Captured in Awake, before PlayAppearAnimation zeroes the scale in Start.
    /// </summary>
    private Vector3 originalScale;
    /// <summary>
    /// PlayHighlightAnimation returns early while this is true, but appear and disappear stop the
    /// running animation and override it.
    /// </summary>
    private bool isAnimating = false;
    private Coroutine currentAnimation;
    
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        
        originalScale = transform.localScale;
        SetupMobileOptimizations();
    }
    
    void Start()
    {
        PlayAppearAnimation();
    }
    
    private void SetupMobileOptimizations()
    {
    }
    
    public void SetAnimal(Sprite animalSprite)
    {
        if (spriteRenderer != null && animalSprite != null)
        {
            spriteRenderer.sprite = animalSprite;
        }
    }
    
    private void PlayAppearAnimation()
    {
        StopCurrentAnimation();
        
        // Zeroed before the branch; the simple path sets the scale straight back, so the object
        // appears at full size within the same frame.
        transform.localScale = Vector3.zero;
        
        if (useSimpleAnimation)
        {
            transform.localScale = originalScale;
        }
        else
        {
            currentAnimation = StartCoroutine(ScaleAnimation(Vector3.zero, originalScale, animationDuration));
        }
    }
    
    public void PlayHighlightAnimation()
    {
        // Ignores a highlight request while any animation is running, including appear or
        // disappear.
        if (isAnimating) return;
        
        StopCurrentAnimation();
        
        if (useSimpleAnimation)
        {
            currentAnimation = StartCoroutine(SimpleHighlightAnimation());
        }
        else
        {
            currentAnimation = StartCoroutine(HighlightAnimationCoroutine());
        }
    }
    
    public void PlayDisappearAnimation()
    {
        StopCurrentAnimation();
        
        if (useSimpleAnimation)
        {
            transform.localScale = Vector3.zero;
        }
        else
        {
            currentAnimation = StartCoroutine(ScaleAnimation(originalScale, Vector3.zero, animationDuration));
        }
    }
    
    private System.Collections.IEnumerator SimpleHighlightAnimation()
    {
        isAnimating = true;
        
        transform.localScale = originalScale * scaleAnimation;
        yield return new WaitForSeconds(0.1f);
        transform.localScale = originalScale;
        
        isAnimating = false;
        currentAnimation = null;
    }
    
    private System.Collections.IEnumerator HighlightAnimationCoroutine()
    {
        isAnimating = true;
        // Each half takes half of animationDuration; with 0.5 s and 1.1, the scale reaches 1.1x at
        // 0.25 s and returns to rest at 0.5 s.
        yield return StartCoroutine(ScaleAnimation(originalScale, originalScale * scaleAnimation, animationDuration * 0.5f));
        yield return StartCoroutine(ScaleAnimation(originalScale * scaleAnimation, originalScale, animationDuration * 0.5f));
        isAnimating = false;
        currentAnimation = null;
    }
    
    /// <summary>
    /// Advances once per frame from the elapsed time. t can pass 1 on the last frame, but Lerp
    /// clamps it, and the final assignment lands exactly on the target. A duration of 0 skips the
    /// loop and jumps straight to the target.
    /// </summary>
    private System.Collections.IEnumerator ScaleAnimation(Vector3 from, Vector3 to, float duration)
    {
        isAnimating = true;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;
            
            if (useSimpleAnimation)
            {
                transform.localScale = Vector3.Lerp(from, to, t);
            }
            else
            {
                // SmoothStep eases the start and end of the tween; the simple path stays linear.
                t = Mathf.SmoothStep(0f, 1f, t);
                transform.localScale = Vector3.Lerp(from, to, t);
            }
            
            yield return null;
        }
        
        transform.localScale = to;
        isAnimating = false;
        currentAnimation = null;
    }
    
    /// <summary>
    /// Clears isAnimating even when no coroutine is tracked.
    /// </summary>
    private void StopCurrentAnimation()
    {
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
            currentAnimation = null;
        }
        isAnimating = false;
    }
    
    /// <summary>
    /// StopAllCoroutines also ends coroutines that currentAnimation doesn't hold. The scale then
    /// returns to rest and the sprite is cleared.
    /// </summary>
    public void ResetAnimal()
    {
        StopCurrentAnimation();
        StopAllCoroutines();
        
        isAnimating = false;
        transform.localScale = originalScale;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.sprite = null;
        }
    }
    
    public void SetVisible(bool visible)
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = visible;
        }
    }
    
    public Sprite GetCurrentSprite()
    {
        return spriteRenderer != null ? spriteRenderer.sprite : null;
    }
    
    /// <summary>
    /// Cancels the running animation so its next frame doesn't overwrite the scale set here.
    /// </summary>
    public void SetScaleImmediate(Vector3 targetScale)
    {
        StopCurrentAnimation();
        transform.localScale = targetScale;
    }
    
    public bool IsAnimating()
    {
        return isAnimating;
    }
    
    void OnDestroy()
    {
        StopCurrentAnimation();
        StopAllCoroutines();
    }
    private void OnApplicationPause(bool pauseStatus)
    {
        // Snapping to originalScale means an interrupted disappear ends at full size rather than
        // zero.
        if (pauseStatus && isAnimating)
        {
            StopCurrentAnimation();
            transform.localScale = originalScale;
        }
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && isAnimating)
        {
            StopCurrentAnimation();
            transform.localScale = originalScale;
        }
    }
}
