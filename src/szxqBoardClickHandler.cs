/*
 * Forwards a board click's screen position and press camera to the game manager singleton, and
 * does nothing when no instance exists.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 棋盘点击：挂在棋盘区域（BoardArea）上，点击空格时把选中的棋子移过去。
/// 点在棋子上的点击由 szxqPiece 接收，不会到这里。
/// </summary>
public class szxqBoardClickHandler : MonoBehaviour, IPointerClickHandler
{
    public void OnPointerClick(PointerEventData eventData)
    {
        if (szxqGameManager.Instance != null)
        {
            szxqGameManager.Instance.TryMoveSelectedPieceToPosition(eventData.position, eventData.pressEventCamera);
        }
    }
}
