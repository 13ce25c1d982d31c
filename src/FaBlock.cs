/*
 * Runs one clickable tile on the board, drawn with either a SpriteRenderer or a UI Image. If no
 * collider exists it adds a BoxCollider2D, so both mouse callbacks and EventSystem pointer events
 * reach it. A click first calls CanBeMoved, which reads the row layout of the parent hierarchy to
 * see whether a tile in the next row overlaps this one. A free tile plays the click sound, records
 * its position and parent, and hands itself to the level controller; a covered white tile is
 * greyed out instead. Hovering scales and tints free tiles, and MoveTo animates a tile to a target
 * and then plays the drop sound.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FaBlock : MonoBehaviour, IPointerClickHandler, IPointerEnterHandler, IPointerExitHandler
{
    private SpriteRenderer spriteRenderer;
    private Image image;
    /// <summary>
    /// Captured in Awake and again on each accepted click, so the level controller can read where
    /// the tile sat just before it was handed over.
    /// </summary>
    private Vector3 originalPosition;
    private Transform originalParent;
    private Collider2D blockCollider;
    /// <summary>
    /// Gates clicks and hover highlighting; when false the tile is drawn grey (0.5, 0.5, 0.5).
    /// Inside this class only SetInteractable changes it, so a tile greyed by a click stays
    /// disabled until outside code calls SetInteractable(true).
    /// </summary>
    private bool isInteractable = true;
    
    public FaBlockType Type { get; private set; }

    public Vector2Int GridPosition { get; set; }
    
    private void Awake()
    {
        // 获取组件
        spriteRenderer = GetComponent<SpriteRenderer>();
        image = GetComponent<Image>();
        blockCollider = GetComponent<Collider2D>();

        // 确保有碰撞体
        if (blockCollider == null)
        {
            if (image != null)  // UI Image组件
            {
                RectTransform rt = GetComponent<RectTransform>();
                if (rt != null)
                {
                    blockCollider = gameObject.AddComponent<BoxCollider2D>();
                    BoxCollider2D boxCollider = blockCollider as BoxCollider2D;
                    boxCollider.size = new Vector2(rt.rect.width, rt.rect.height);
                    boxCollider.enabled = true;
                }
            }
            else if (spriteRenderer != null)  // 精灵渲染器
            {
                blockCollider = gameObject.AddComponent<BoxCollider2D>();
                BoxCollider2D boxCollider = blockCollider as BoxCollider2D;
                boxCollider.size = spriteRenderer.bounds.size;
                boxCollider.enabled = true;
            }
        }
        
        // 保存初始位置和父级
        originalPosition = transform.position;
        originalParent = transform.parent;

        // 设置标签
        gameObject.tag = "AI";
    }
    
    // 设置积木类型
    public void SetType(FaBlockType type)
    {
        // Relies on the enum's numeric order: any value below Type1 or above Type9 is replaced by
        // Type1.
        if (type < FaBlockType.Type1 || type > FaBlockType.Type9)
        {
            type = FaBlockType.Type1; // 默认类型
        }
        
        Type = type;
    }

    // 积木点击
    public void OnPointerClick(PointerEventData eventData)
    {
        bool canMove = CanBeMoved();
        // A covered tile is disabled and greyed only if its red channel is above 0.9, which covers
        // plain white and the (1, 1, 0.8) hover tint. A tile already grey has red 0.5 and is left
        // unchanged.
        if (isInteractable && canMove)
        {
            // 正常移动逻辑
            HandleBlockClick();
        }
        else if (!canMove && spriteRenderer != null && spriteRenderer.color.r > 0.9f)
        {
            // 只对应遮挡蒙板的积木禁用交互
            SetInteractable(false);
        }
        else if (!canMove && image != null && image.color.r > 0.9f)
        {
            // 只对应遮挡蒙板的积木禁用交互
            SetInteractable(false);
        }
    }

    // 当物体被鼠标点击时调用
    private void OnMouseDown()
    {
        // Clicks over an EventSystem object are left to OnPointerClick. Unlike that handler, this
        // path only greys out sprite-based tiles.
        if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
        {
            return;
        }
        // 触发积木点击逻辑
        bool canMove = CanBeMoved();
        if (isInteractable && canMove)
        {
            // 正常移动逻辑
            HandleBlockClick();
        }
        else if (!canMove && spriteRenderer != null && spriteRenderer.color.r > 0.9f)
        {
            // 只对应遮挡蒙板的积木禁用交互
            SetInteractable(false);
        }
    }

    private void HandleBlockClick()
    {
        if (!isInteractable || !CanBeMoved())
        {
            return;
        }
        
        // 播放点击音效
        if (FaAudioManager.Instance != null)
        {
            FaAudioManager.Instance.PlayBlockClick();
        }
        
        // The snapshot is taken before PutBlockToSlot is called, so GetOriginalPosition and
        // GetOriginalParent report the spot the tile was clicked from.
        originalPosition = transform.position;
        originalParent = transform.parent;
        
        // 通知关卡控制器积木被点击
        FaLevelController levelController = FindObjectOfType<FaLevelController>();
        if (levelController != null)
        {
            levelController.PutBlockToSlot(this);
        }
    }

    // 鼠标进入
    public void OnPointerEnter(PointerEventData eventData)
    {
        // The 1.1 scale and pale yellow tint apply only while the tile can move. Exit always
        // restores scale 1 and picks white or grey from isInteractable.
        if (isInteractable && CanBeMoved())
        {
            // 高亮显示
            transform.localScale = Vector3.one * 1.1f;
            if (spriteRenderer != null)
            {
                spriteRenderer.color = new Color(1f, 1f, 0.8f);
            }
            else if (image != null)
            {
                image.color = new Color(1f, 1f, 0.8f);
            }
        }
    }

    // 鼠标离开
    public void OnPointerExit(PointerEventData eventData)
    {
        // 恢复
        transform.localScale = Vector3.one;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = isInteractable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
        else if (image != null)
        {
            image.color = isInteractable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }

    // 当鼠标进入游戏对象时调用
    private void OnMouseEnter()
    {
        // Image tiles already get hover from the pointer handlers, so this returns early and the
        // same highlight is not applied twice.
        if (image != null)
        {
            // image组件用户消息来高亮显示
            return;
        }

        if (isInteractable && CanBeMoved())
        {
            // 高亮显示
            transform.localScale = Vector3.one * 1.1f;
            
            if (spriteRenderer != null)
            {
                spriteRenderer.color = new Color(1f, 1f, 0.8f);
            }
        }
    }
    
    // 当鼠标离开游戏对象时调用
    private void OnMouseExit()
    {
        if (image != null)
        {
            // image组件用户消息来恢复显示
            return;
        }

        // 恢复
        transform.localScale = Vector3.one;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = isInteractable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }

    /// <summary>
    /// Assumes a tile → row → grid hierarchy, where a row's sibling index is its order and the row
    /// at index + 1 can cover this one. Tiles whose parent has an FaSlot are never movable. Tiles
    /// with no parent, no grandparent, or in the last row are always movable.
    /// </summary>
    public bool CanBeMoved()
    {
        if (transform.parent != null && transform.parent.GetComponent<FaSlot>() != null)
        {
            return false;
        }
        
        Transform currentParent = transform.parent;
        if (currentParent == null) return true;
        
        Transform gridManager = currentParent.parent;
        if (gridManager == null) return true;
        
        // 获取当前积木行
        int currentRow = -1;
        for (int i = 0; i < gridManager.childCount; i++)
        {
            if (gridManager.GetChild(i) == currentParent)
            {
                currentRow = i;
                break;
            }
        }
        
        // 最后一行
        if (currentRow == gridManager.childCount - 1 || currentRow == -1) 
        {
            return true;
        }
        
        // 获取当前积木的位置
        Vector3 currentPosition = transform.position;
        
        // 当前行的下一行
        Transform lowerRow = gridManager.GetChild(currentRow + 1);
        
        // 检查下一行是否有积木遮挡
        if (lowerRow != null)
        {
            // 下一行积木的最大偏移范围
            float checkRadius = 0f;
            float yCheckRadius = 0f;
            if (spriteRenderer != null)
            {
                checkRadius = spriteRenderer.bounds.size.x * 0.8f; // 使用80%的值可以确保只有真正重叠的积木才被遮挡
                yCheckRadius = spriteRenderer.bounds.size.y * 0.8f;
            }
            else if (image != null)
            {
                RectTransform rt = GetComponent<RectTransform>();
                if (rt != null)
                {
                    checkRadius = rt.rect.width * 0.8f;
                    yCheckRadius = rt.rect.height * 0.8f;
                }
            }
            // 使用一个足够小的检查半径，避免误判侧面相邻的积木
            checkRadius = spriteRenderer != null ? checkRadius : Mathf.Max(checkRadius, 50f);
            yCheckRadius = spriteRenderer != null ? yCheckRadius : Mathf.Max(yCheckRadius, 50f);
            
            foreach (Transform sibling in lowerRow)
            {
                // 进行碰撞
                if (sibling.GetComponent<FaBlock>() == null)
                {
                    continue;
                }
                
                // 检查x、y方向的距离是否小于checkRadius，且y轴差值小于yCheckRadius
                float distance = Mathf.Abs(currentPosition.x - sibling.position.x);
                float yDistance = Mathf.Abs(currentPosition.y - sibling.position.y);
                if (distance < checkRadius && yDistance < yCheckRadius)
                {
                    // 斜对角存在积木，当前积木被遮挡
                    return false;
                }
            }
        }
        
        return true;
    }

    // 移动到指定位置
    public void MoveTo(Vector3 position, float duration = 0.3f)
    {
        StartCoroutine(MoveCoroutine(position, duration));
    }

    /// <summary>
    /// Lerps linearly by elapsed / duration each frame and then snaps to the exact target, because
    /// the last frame usually stops short. A duration of 0 skips the loop and snaps at once, still
    /// playing the drop sound.
    /// </summary>
    private IEnumerator MoveCoroutine(Vector3 targetPos, float duration)
    {
        Vector3 startPos = transform.position;
        float elapsed = 0;
        
        while (elapsed < duration)
        {
            transform.position = Vector3.Lerp(startPos, targetPos, elapsed / duration);
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        transform.position = targetPos;
        
        // 播放掉落音效
        if (FaAudioManager.Instance != null)
        {
            FaAudioManager.Instance.PlayBlockDrop();
        }
    }

    /// <summary>
    /// Grey tiles stay grey after the pointer leaves, because both exit handlers also read
    /// isInteractable.
    /// </summary>
    public void SetInteractable(bool interactable)
    {
        isInteractable = interactable;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = interactable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
        else if (image != null)
        {
            image.color = interactable ? Color.white : new Color(0.5f, 0.5f, 0.5f, 1f);
        }
    }
    
    public Vector3 GetOriginalPosition()
    {
        return originalPosition;
    }
    
    public Transform GetOriginalParent()
    {
        return originalParent;
    }
    
    /// <summary>
    /// Overwrites only the stored position; the stored parent keeps its last captured value.
    /// </summary>
    public void SetOriginalPosition(Vector3 position)
    {
        originalPosition = position;
    }
}
