/*
 * Makes a UI trash image draggable and holds its category. Drag start saves the anchored position
 * and parent, fades the item and moves it under the canvas root so it draws above other panels.
 * During the drag it follows the pointer. Drag end raycasts the canvas for a bin and hands the
 * item to that bin; otherwise it restores the saved parent and position. The destroying flag lets
 * a bin stop later drag and return code from touching an item it is removing.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class ljflTrashItem : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
{
    [Header("组件引用")]
    public Image trashImage; // 垃圾图片
    private TrashType trashType;
    
    private RectTransform rectTransform;
    private Canvas canvas;
    private CanvasGroup canvasGroup;
    
    private Vector2 originalPosition;
    private Transform originalParent;
    private bool isBeingDestroyed = false;

    private void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        
        if (trashImage == null)
        {
            trashImage = GetComponent<Image>();
        }
        
        canvasGroup = GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = gameObject.AddComponent<CanvasGroup>();
        }
        
        // The nearest canvas above supplies the drag root, the camera used to convert the pointer
        // and the raycaster.
        canvas = GetComponentInParent<Canvas>();
    }

    public void SetTrashType(TrashType type, Sprite sprite)
    {
        trashType = type;
        
        if (trashImage != null && sprite != null)
        {
            trashImage.sprite = sprite;
        }
    }
    
    public TrashType GetTrashType()
    {
        return trashType;
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        originalPosition = rectTransform.anchoredPosition;
        originalParent = rectTransform.parent;
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 0.6f;
            // Turned off so the pointer passes through the dragged item to whatever lies beneath
            // it.
            canvasGroup.blocksRaycasts = false;
        }
        
        // The item sits under the canvas root only while it is dragged; a miss restores the saved
        // parent.
        rectTransform.SetParent(canvas.transform);
    }

    public void OnDrag(PointerEventData eventData)
    {
        if (canvas != null)
        {
            Vector2 localPoint;
            // Maps the pointer into the canvas rect's local space using the canvas camera, then
            // back to world space to place the item.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                canvas.transform as RectTransform, 
                eventData.position, 
                canvas.worldCamera, 
                out localPoint
            );
            rectTransform.position = canvas.transform.TransformPoint(localPoint);
        }
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        // 如果正在销毁，直接返回
        if (isBeingDestroyed)
        {
            return;
        }
        
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;
        }
        
        bool hasDroppedOnBin = false;
        
        if (canvasGroup != null)
        {
            // Kept off during the hit test so the dragged item itself does not appear among the
            // results.
            canvasGroup.blocksRaycasts = false;
        }
        
        // 检查是否放到垃圾桶上
        GraphicRaycaster raycaster = canvas.GetComponent<GraphicRaycaster>();
        if (raycaster != null)
        {
            var results = new System.Collections.Generic.List<RaycastResult>();
            // The hit objects are checked with GetComponent, so a bin is found only when its
            // script sits on the same object as the Graphic that was hit.
            raycaster.Raycast(eventData, results);
            
            foreach (var result in results)
            {
                ljflTrashBin bin = result.gameObject.GetComponent<ljflTrashBin>();
                if (bin != null)
                {
                    bin.OnTrashDropped(this);
                    hasDroppedOnBin = true;
                    break; // 找到垃圾桶后立即退出
                }
            }
        }
        
        // 恢复CanvasGroup的blocksRaycasts
        if (canvasGroup != null)
        {
            canvasGroup.blocksRaycasts = true;
        }
        
        // 如果没有放到垃圾桶上，且还没有被销毁，返回原位置
        if (!hasDroppedOnBin && !isBeingDestroyed)
        {
            // A rejecting bin has already returned the item and an accepting bin has flagged it,
            // so this branch only handles drops outside every bin.
            rectTransform.SetParent(originalParent);
            rectTransform.anchoredPosition = originalPosition;
        }
    }
    
    public void MarkAsDestroying()
    {
        isBeingDestroyed = true;
    }
    
    public void ReturnToOriginalPosition()
    {
        // Returning after MarkAsDestroying avoids reparenting an object that a bin has just
        // scheduled for destruction.
        if (isBeingDestroyed)
        {
            return;
        }
        
        // 确保CanvasGroup状态正确
        if (canvasGroup != null)
        {
            canvasGroup.alpha = 1f;
            canvasGroup.blocksRaycasts = true;
        }
        
        // 确保不在Canvas上拖动
        if (rectTransform != null && originalParent != null)
        {
            rectTransform.SetParent(originalParent);
            rectTransform.anchoredPosition = originalPosition;
        }
    }
}
