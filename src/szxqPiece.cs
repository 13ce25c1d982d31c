/*
 * Holds one board piece's type and grid coordinates for szxqGameManager. It also shows the
 * matching sprite on a UI Image and reports pointer clicks back to the manager. The manager sets
 * all of its data through Initialize and SetGridPosition.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 数学消消乐棋子（方块数学）。
/// 挂在棋子预制体上，使用 UI Image 显示图片，点击时通知 szxqGameManager。
/// </summary>
public class szxqPiece : MonoBehaviour, IPointerClickHandler
{
    [Header("组件引用")]
    [SerializeField] private Image pieceImage;

    private szxqGameManager _gameManager;

    /// <summary>
    /// 棋子类型编号（用于在棋盘矩阵中做数值判断）。
    /// 相同的 TypeId 代表同一种棋子。
    /// </summary>
    public int TypeId { get; private set; }

    public int Row { get; private set; }
    public int Column { get; private set; }

    /// <summary>
    /// The scale at Initialize time. SetSelectedVisual always scales from it, so repeated
    /// selections never compound.
    /// </summary>
    private Vector3 _defaultScale;

    /// <summary>
    /// Must run before any other call, because it sets the manager used for clicks and the base
    /// scale used for selection. If no Image was assigned, it looks for one on the same object.
    /// </summary>
    public void Initialize(szxqGameManager gameManager, int row, int column, int typeId, Sprite[] allSprites)
    {
        _gameManager = gameManager;
        Row = row;
        Column = column;
        TypeId = typeId;

        _defaultScale = transform.localScale;

        if (pieceImage == null)
        {
            pieceImage = GetComponent<Image>();
        }

        if (pieceImage != null && allSprites != null && allSprites.Length > 0)
        {
            // A type id beyond the sprite count is clamped to the last sprite, so two types could
            // share an image.
            int safeIndex = Mathf.Clamp(TypeId, 0, allSprites.Length - 1);
            pieceImage.sprite = allSprites[safeIndex];
        }
    }

    /// <summary>
    /// 设置棋子相对于棋盘（RectTransform）的位置。
    /// </summary>
    public void SetToCellPosition(Vector2 localPosition)
    {
        // UI pieces use anchoredPosition so the cell offset lines up with the board's layout
        // space. Other transforms fall back to localPosition.
        if (transform is RectTransform rectTransform)
        {
            rectTransform.anchoredPosition = localPosition;
        }
        else
        {
            transform.localPosition = localPosition;
        }
    }

    /// <summary>
    /// Updates the stored row and column together with the on-screen position.
    /// </summary>
    public void SetGridPosition(int newRow, int newColumn, Vector2 localPosition)
    {
        Row = newRow;
        Column = newColumn;
        SetToCellPosition(localPosition);
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        if (_gameManager != null)
        {
            _gameManager.OnPieceClicked(this);
        }
    }

    /// <summary>
    /// 简单的选中表现：略微放大显示。
    /// </summary>
    public void SetSelectedVisual(bool selected)
    {
        if (selected)
        {
            // A selected piece is 15% larger than its base scale.
            transform.localScale = _defaultScale * 1.15f;
        }
        else
        {
            transform.localScale = _defaultScale;
        }
    }
}
