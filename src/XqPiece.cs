/*
 * Represents one xiangqi piece: its type, side, grid cell and selection state, plus how it looks
 * and where it sits. Awake makes sure the object has a sprite renderer, a trigger collider, a
 * kinematic body and a hidden highlight child. Setting BoardPosition moves the transform through
 * the board manager. Setting IsSelected refreshes the visuals: highlight, 1.15x enlargement,
 * sprite choice and size fitted to the cell. The board manager is only found in Start, so an
 * Initialize call made before then stores the cell and sprite while positioning waits for Start.
 * Legal moves come from the board manager's rule engine.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 象棋棋子类
/// </summary>
public class XqPiece : MonoBehaviour
{
    [Header("棋子图片设置")]
    [Tooltip("红方棋子图片：0帅、1仕、2相、3车、4马、5炮、6兵")]
    [SerializeField] private Sprite[] redPieceSprites = new Sprite[7];
    [Tooltip("黑方棋子图片：0将、1士、2象、3车、4马、5炮、6卒")]
    [SerializeField] private Sprite[] blackPieceSprites = new Sprite[7];

    [SerializeField] private XqPieceType pieceType;
    [SerializeField] private XqPieceColor pieceColor;
    /// <summary>
    /// Grid coordinates; the world position is always derived from them through the board manager.
    /// </summary>
    [SerializeField] private Vector2Int boardPosition;
    [SerializeField] private bool isSelected = false;

    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private GameObject selectedEffect;
    
    // 保存正常尺寸，用于取消选中状态时恢复
    private Vector3 normalScale = Vector3.one;

    /// <summary>
    /// Not serialized and set only in Start; before then UpdatePosition does nothing and
    /// AdjustPieceSize assumes a cell size of 1.
    /// </summary>
    private XqBoardManager boardManager;

    /// <summary>
    /// 获取棋子类型
    /// </summary>
    public XqPieceType PieceType => pieceType;

    /// <summary>
    /// 获取棋子颜色
    /// </summary>
    public XqPieceColor PieceColor => pieceColor;

    /// <summary>
    /// 获取或设置棋子在棋盘上的位置
    /// </summary>
    public Vector2Int BoardPosition
    {
        get => boardPosition;
        set
        {
            // The setter moves the transform at once, which is how MoveTo takes effect on screen.
            boardPosition = value;
            UpdatePosition();
        }
    }

    /// <summary>
    /// 是否被选中
    /// </summary>
    public bool IsSelected
    {
        get => isSelected;
        set
        {
            // Each assignment refreshes highlight, scale and sprite, even if the value is
            // unchanged.
            isSelected = value;
            UpdateVisual();
        }
    }

    /// <summary>
    /// 初始化组件引用
    /// </summary>
    private void Awake()
    {
        // 获取或添加SpriteRenderer
        if (spriteRenderer == null)
        {
            // Runs only when nothing was assigned in the inspector; an error is logged but a
            // renderer is still added so the piece can draw.
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                Debug.LogError($"棋子 {gameObject.name} 缺少SpriteRenderer组件，正在添加...");
                spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
            }
        }

        // 确保SpriteRenderer设置正确
        if (spriteRenderer != null)
        {
            // 设置较高的排序顺序确保在棋盘上方
            spriteRenderer.sortingOrder = 10;
            
            // 设置为简单绘制模式
            spriteRenderer.drawMode = SpriteDrawMode.Simple;
        }

        // 确保有碰撞体用于点击检测
        if (GetComponent<BoxCollider2D>() == null)
        {
            // Added as a trigger so clicks can be detected without physical collisions.
            BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
        }
        
        // 确保有刚体组件，用于碰撞检测
        if (GetComponent<Rigidbody2D>() == null)
        {
            // A kinematic body with zero gravity stays in place, and 2D trigger contacts need a
            // Rigidbody2D on one of the objects.
            Rigidbody2D rb = gameObject.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.gravityScale = 0;
        }

        // 查找选中效果
        if (selectedEffect == null)
        {
            // 查找是否有子物体是选中效果
            if (transform.childCount > 0)
            {
                // Only the first child is examined, and only by whether its name contains
                // "Selected" or "Effect".
                Transform firstChild = transform.GetChild(0);
                if (firstChild.name.Contains("Selected") || firstChild.name.Contains("Effect"))
                {
                    selectedEffect = firstChild.gameObject;
                }
            }

            // 没有找到，创建一个
            if (selectedEffect == null)
            {
                GameObject effectObj = new GameObject("SelectedEffect");
                effectObj.transform.SetParent(transform);
                effectObj.transform.localPosition = Vector3.zero;
                
                SpriteRenderer effectRenderer = effectObj.AddComponent<SpriteRenderer>();
                // Below the piece's order of 10; UpdateVisual later sets it to the piece's order
                // minus one.
                effectRenderer.sortingOrder = 5; // 位于棋子的下方
                effectRenderer.color = new Color(1f, 1f, 0f, 0.5f); // 半透明黄色
                
                // 尝试加载选中效果精灵
                Sprite selectSprite = Resources.Load<Sprite>("Textures/UI/SelectedEffect");
                // FindObjectsOfTypeAll returns every sprite currently loaded, so the fallback
                // takes the first name match and depends on what is in memory; with none found,
                // the effect has no sprite and shows nothing.
                if (selectSprite != null)
                {
                    effectRenderer.sprite = selectSprite;
                }
                else
                {
                    // 尝试查找名称匹配的精灵
                    Sprite[] sprites = Resources.FindObjectsOfTypeAll<Sprite>();
                    foreach (var sprite in sprites)
                    {
                        if (sprite.name.Contains("Select") || sprite.name.Contains("Effect"))
                        {
                            effectRenderer.sprite = sprite;
                            break;
                        }
                    }
                }
                
                selectedEffect = effectObj;
            }

            // 初始状态隐藏效果
            if (selectedEffect != null)
            {
                // A found or created effect always starts hidden, even if isSelected was
                // serialized as true; UpdateVisual in Start reapplies it.
                selectedEffect.SetActive(false);
            }
        }
    }

    /// <summary>
    /// 初始化游戏逻辑
    /// </summary>
    private void Start()
    {
        // 尝试查找棋盘管理器
        if (boardManager == null)
        {
            // Lookup only happens here, not in Awake, so a piece instantiated and initialized in
            // the same frame gets its position only when Start calls UpdatePosition.
            boardManager = FindObjectOfType<XqBoardManager>();
            if (boardManager == null)
            {
                // Without a manager, the piece stays at its spawn transform and GetPossibleMoves
                // returns an empty list.
                Debug.LogError("找不到棋盘管理器(XqBoardManager)！请确保场景中存在此组件。");
            }
        }

        // 初始化位置
        UpdatePosition();
        
        // 确保视觉效果正确
        UpdateVisual();
    }

    /// <summary>
    /// 初始化棋子
    /// </summary>
    public void Initialize(XqPieceType type, XqPieceColor color, Vector2Int position)
    {
        // Fields are written directly rather than through the properties, so visuals are refreshed
        // once and position once.
        pieceType = type;
        pieceColor = color;
        boardPosition = position;
        
        // 更新视觉和位置
        UpdateVisual();
        UpdatePosition();
    }

    /// <summary>
    /// 更新棋子的世界位置
    /// </summary>
    private void UpdatePosition()
    {
        if (boardManager != null)
        {
            // Skipped without a manager; Start calls this again once the manager is found.
            transform.position = boardManager.GetWorldPosition(boardPosition);
        }
    }

    /// <summary>
    /// 更新棋子视觉效果
    /// </summary>
    private void UpdateVisual()
    {
        // 更新选中效果
        if (selectedEffect != null)
        {
            // Shown and hidden here only; the colour, order and scale below apply on selection.
            selectedEffect.SetActive(isSelected);
            
            // 如果选中，确保选中效果可见
            if (isSelected)
            {
                // 设置选中效果的颜色
                SpriteRenderer effectRenderer = selectedEffect.GetComponent<SpriteRenderer>();
                if (effectRenderer != null)
                {
                    // Replaces the half-transparent yellow set when the effect was created in
                    // Awake.
                    effectRenderer.color = new Color(1f, 0.92f, 0.016f, 0.8f); // 琥珀色，80%不透明
                    // Ties the highlight to the piece's current order, e.g. 10 gives 9.
                    effectRenderer.sortingOrder = spriteRenderer.sortingOrder - 1; // 确保选中效果在棋子后面一点
                    
                    // 确保选中效果位置对齐
                    selectedEffect.transform.localPosition = Vector3.zero;
                }
                
                // 选中时棋子略微放大
                transform.localScale = GetNormalScale() * 1.15f;
            }
            else
            {
                // 取消选中时恢复正常大小
                transform.localScale = GetNormalScale();
            }
        }

        // 设置棋子图片
        if (spriteRenderer != null)
        {
            // 根据棋子类型和颜色选择对应的图片
            Sprite pieceSprite = GetPieceSprite();
            // A valid sprite also recomputes normalScale, so selection scaling uses the fitted
            // size rather than Vector3.one.
            if (pieceSprite != null)
            {
                spriteRenderer.sprite = pieceSprite;
                spriteRenderer.color = Color.white; // 确保颜色正常
                
                // 根据图片大小和棋盘格子大小调整
                AdjustPieceSize();
            }
            else
            {
                // 如果没有设置图片，使用形状和颜色区分
                Debug.LogWarning($"棋子 {GetPieceName()} ({pieceColor} {pieceType}) 没有设置图片，将使用简单颜色区分");
                // Used when the arrays are empty, too short, or hold null for this piece.
                CreateSimpleColorVisual();
            }
        }
        else
        {
            Debug.LogError($"棋子 {gameObject.name} 没有SpriteRenderer组件!");
        }
    }
    
    /// <summary>
    /// 获取棋子的正常尺寸
    /// </summary>
    private Vector3 GetNormalScale()
    {
        // Holds Vector3.one until AdjustPieceSize has run with a sprite.
        return normalScale;
    }
    
    /// <summary>
    /// 调整棋子尺寸以适应棋盘格子
    /// </summary>
    private void AdjustPieceSize()
    {
        if (spriteRenderer == null || spriteRenderer.sprite == null) return;
        
        // 计算合适的缩放比例
        float cellSize = 1.0f;
        // Stays at 1.0 when the manager is not yet found, e.g. during an Initialize call made
        // before Start.
        if (boardManager != null)
        {
            cellSize = boardManager.GetCellSize();
        }
        
        // 根据图片大小和棋盘格子大小计算缩放比
        float targetSize = cellSize * 0.8f; // 留出一点空间
        // Example: cell size 1.2 gives a target of 0.96; a 1.28x1.28 sprite gives scale 0.75, so
        // the longer side fills 80% of the cell.
        float spriteWidth = spriteRenderer.sprite.bounds.size.x;
        float spriteHeight = spriteRenderer.sprite.bounds.size.y;
        
        // 计算需要的缩放比例
        float scaleX = targetSize / Mathf.Max(spriteWidth, spriteHeight);
        
        // 设置统一的正常尺寸
        normalScale = new Vector3(scaleX, scaleX, 1);
        
        // 重要：同时设置标准缩放
        transform.localScale = isSelected ? normalScale * 1.15f : normalScale;
        
        // 更新碰撞体以匹配图片大小
        BoxCollider2D collider = GetComponent<BoxCollider2D>();
        if (collider != null)
        {
            // Size is in local units, so it scales with the transform: a 1.28 sprite gives 1.536
            // local, about 1.15 world units at scale 0.75.
            collider.size = new Vector2(spriteWidth, spriteHeight);
            
            // 增大碰撞体范围，提高触碰精度
            collider.size *= 1.2f; // 碰撞体增大20%
        }
        
        // 确保选中效果大小一致
        if (selectedEffect != null)
        {
            selectedEffect.transform.localPosition = Vector3.zero;
            
            // 需要相对于棋子图片尺寸进行调整
            SpriteRenderer effectRenderer = selectedEffect.GetComponent<SpriteRenderer>();
            if (effectRenderer != null && effectRenderer.sprite != null)
            {
                float effectWidth = effectRenderer.sprite.bounds.size.x;
                float effectHeight = effectRenderer.sprite.bounds.size.y;
                // The effect is a child, so it inherits the piece's scale; these ratios only fit
                // its sprite to the piece sprite, plus 10%. Example: a 2x2 effect sprite on a 1.28
                // piece gives 0.64 × 1.1 = 0.704.
                float pieceRatio = spriteWidth / effectWidth;
                float heightRatio = spriteHeight / effectHeight;
                
                selectedEffect.transform.localScale = new Vector3(pieceRatio * 1.1f, heightRatio * 1.1f, 1);
            }
            else
            {
                // 如果无法获取精确尺寸，使用简单的倍数方法
                selectedEffect.transform.localScale = Vector3.one * 1.1f;
            }
        }
    }

    /// <summary>
    /// 获取棋子对应的图像
    /// </summary>
    private Sprite GetPieceSprite()
    {
        // Empty or null arrays return null, which sends UpdateVisual to the plain colour fallback.
        if ((pieceColor == XqPieceColor.Red && (redPieceSprites == null || redPieceSprites.Length == 0)) ||
            (pieceColor == XqPieceColor.Black && (blackPieceSprites == null || blackPieceSprites.Length == 0)))
        {
            return null;
        }

        // 获取棋子类型对应的索引
        int spriteIndex;
        // Indices follow the tooltip order of the sprite arrays; an unknown type returns null.
        switch (pieceType)
        {
            case XqPieceType.General: spriteIndex = 0; break;
            case XqPieceType.Advisor: spriteIndex = 1; break;
            case XqPieceType.Elephant: spriteIndex = 2; break;
            case XqPieceType.Chariot: spriteIndex = 3; break;
            case XqPieceType.Horse: spriteIndex = 4; break;
            case XqPieceType.Cannon: spriteIndex = 5; break;
            case XqPieceType.Soldier: spriteIndex = 6; break;
            default: return null;
        }

        // 确保索引在范围内
        if ((pieceColor == XqPieceColor.Red && spriteIndex >= redPieceSprites.Length) ||
            (pieceColor == XqPieceColor.Black && spriteIndex >= blackPieceSprites.Length))
        {
            // Guards arrays shorter than 7, e.g. a length of 5 leaves Cannon and Soldier without
            // sprites.
            return null;
        }

        // 返回对应图片
        return pieceColor == XqPieceColor.Red ? 
            redPieceSprites[spriteIndex] : 
            blackPieceSprites[spriteIndex];
    }

    /// <summary>
    /// 创建简单的颜色形状视觉效果（当没有图片时）
    /// </summary>
    private void CreateSimpleColorVisual()
    {
        // 设置颜色
        if (pieceColor == XqPieceColor.Red)
        {
            // The tint shows on whatever sprite is found below; with none, the renderer draws
            // nothing and only the text remains.
            spriteRenderer.color = new Color(0.8f, 0.2f, 0.2f); // 红色
        }
        else
        {
            spriteRenderer.color = new Color(0.2f, 0.2f, 0.2f); // 黑色
        }
        
        // 设置形状 (使用圆形作为基础)
        Sprite[] sprites = Resources.FindObjectsOfTypeAll<Sprite>();
        // Takes the first loaded sprite whose name matches, so the result depends on which sprites
        // are in memory.
        foreach (var sprite in sprites)
        {
            if (sprite.name.Contains("Circle") || sprite.name.Contains("Round") || 
                sprite.name.Contains("圆形") || sprite.name.Contains("球"))
            {
                spriteRenderer.sprite = sprite;
                break;
            }
        }
        
        // 添加文本显示
        if (spriteRenderer.sprite == null)
        {
            // 如果没找到圆形精灵，创建一个文本显示
            GameObject textObj = null;
            
            // 尝试查找已有的文本对象
            Transform textTransform = transform.Find("PieceText");
            // Reuses an existing PieceText child, so repeated calls do not stack text objects.
            if (textTransform != null)
            {
                textObj = textTransform.gameObject;
            }
            else
            {
                // 创建新的文本对象
                textObj = new GameObject("PieceText");
                textObj.transform.SetParent(transform);
                textObj.transform.localPosition = Vector3.zero;
            }
            
            TextMesh textMesh = textObj.GetComponent<TextMesh>();
            if (textMesh == null)
            {
                textMesh = textObj.AddComponent<TextMesh>();
            }
            
            // Shows the Chinese character from GetPieceName for this side.
            textMesh.text = GetPieceName();
            textMesh.color = Color.white;
            textMesh.fontSize = 16;
            textMesh.alignment = TextAlignment.Center;
            textMesh.anchor = TextAnchor.MiddleCenter;
        }
    }

    /// <summary>
    /// 获取棋子所有可能的移动位置
    /// </summary>
    public List<Vector2Int> GetPossibleMoves()
    {
        // Returns an empty list rather than null when no manager is available.
        List<Vector2Int> moves = new List<Vector2Int>();
        
        if (boardManager != null)
        {
            moves = boardManager.GetRuleEngine().GetPossibleMoves(this);
        }
        
        return moves;
    }

    /// <summary>
    /// 移动棋子到指定位置
    /// </summary>
    public void MoveTo(Vector2Int newPosition)
    {
        // Goes through the property so the transform follows the new cell.
        BoardPosition = newPosition;
    }

    /// <summary>
    /// 获取棋子类型的字符名称
    /// </summary>
    public string GetPieceName()
    {
        // Unrecognised types fall through and return an empty string.
        string name = "";
        switch (pieceType)
        {
            case XqPieceType.General:
                name = pieceColor == XqPieceColor.Red ? "帅" : "将";
                break;
            case XqPieceType.Advisor:
                name = pieceColor == XqPieceColor.Red ? "仕" : "士";
                break;
            case XqPieceType.Elephant:
                name = pieceColor == XqPieceColor.Red ? "相" : "象";
                break;
            case XqPieceType.Chariot:
                name = "车";
                break;
            case XqPieceType.Horse:
                name = "马";
                break;
            case XqPieceType.Cannon:
                name = "炮";
                break;
            case XqPieceType.Soldier:
                name = pieceColor == XqPieceColor.Red ? "兵" : "卒";
                break;
        }
        return name;
    }
}
