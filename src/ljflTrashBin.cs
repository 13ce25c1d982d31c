/*
 * Acts as a drop target for dragged trash items. The item's end-drag hit test calls
 * OnTrashDropped, which compares the item's category with binType. On a match the bin flags the
 * item, pulses its own scale, tells the game manager and destroys the item. On a mismatch it
 * reports the error and sends the item back to where its drag began.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class ljflTrashBin : MonoBehaviour
{
    [Header("垃圾桶类型")]
    public TrashType binType;
    
    [Header("组件引用")]
    public Image binImage; // 垃圾桶图片
    
    [Header("动画设置")]
    public float animationDuration = 0.3f; // 放大/缩小动画持续时间
    public float scaleAmount = 1.2f; // 放大倍数
    
    private RectTransform rectTransform;
    /// <summary>
    /// Captured in Awake and used as the base of every pulse, so repeated pulses do not drift in
    /// size.
    /// </summary>
    private Vector3 originalScale;
    /// <summary>
    /// Blocks overlapping pulses, so a correct drop that arrives during a pulse gets no new
    /// animation.
    /// </summary>
    private bool isAnimating = false;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            originalScale = rectTransform.localScale;
        }
        
        // 如果没有图片，添加一个Image组件
        if (binImage == null)
        {
            binImage = GetComponent<Image>();
        }
        
        // Makes sure an Image exists, because the canvas raycast used for dropping only hits
        // Graphic components.
        if (GetComponent<Image>() == null)
        {
            gameObject.AddComponent<Image>();
        }
    }
    
    public void OnTrashDropped(ljflTrashItem trashItem)
    {
        if (trashItem == null)
        {
            return;
        }
        
        TrashType trashType = trashItem.GetTrashType();
        
        // 检查是否正确分类
        bool isCorrect = (trashType == binType);
        
        // The item is flagged first so that its own end-drag and return code leave it alone while
        // it is being destroyed.
        if (isCorrect)
        {
            // 正确的分类
            trashItem.MarkAsDestroying(); // 确保标记为正在销毁
            PlayCorrectAnimation();
            if (ljflGameManager.instance != null)
            {
                ljflGameManager.instance.OnTrashCorrectlyClassified(trashItem);
            }
            // Destroyed only after the manager call, so the manager can still remove it from its
            // list.
            Destroy(trashItem.gameObject);
        }
        else
        {
            // 错误的分类，返回原始位置
            if (ljflGameManager.instance != null)
            {
                ljflGameManager.instance.OnTrashIncorrectlyClassified();
            }
            trashItem.ReturnToOriginalPosition();
        }
    }

    private void PlayCorrectAnimation()
    {
        if (isAnimating || rectTransform == null)
        {
            return;
        }
        
        StartCoroutine(ScaleAnimationCoroutine());
    }

    private IEnumerator ScaleAnimationCoroutine()
    {
        isAnimating = true;
        
        // 放大阶段
        float elapsedTime = 0;
        // Each half of the pulse takes half the duration: 0.3 s gives 0.15 s of growth and 0.15 s
        // of shrinking.
        float halfDuration = animationDuration / 2;
        
        while (elapsedTime < halfDuration)
        {
            elapsedTime += Time.deltaTime;
            // t can pass 1 on the last frame; Mathf.Lerp clamps it, so the scale stops at
            // scaleAmount.
            float t = elapsedTime / halfDuration;
            float currentScale = Mathf.Lerp(1, scaleAmount, t);
            rectTransform.localScale = originalScale * currentScale;
            yield return null;
        }
        
        // 缩小阶段
        elapsedTime = 0;
        
        while (elapsedTime < halfDuration)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / halfDuration;
            float currentScale = Mathf.Lerp(scaleAmount, 1, t);
            rectTransform.localScale = originalScale * currentScale;
            yield return null;
        }
        
        // 确保恢复原始大小
        rectTransform.localScale = originalScale;
        isAnimating = false;
    }
}
