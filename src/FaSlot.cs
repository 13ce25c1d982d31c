using UnityEngine;

/// <summary>
/// Marks one place of the tray; a tile whose parent holds it is in the tray and no longer moves (FaBlock.CanBeMoved).
/// </summary>
public class FaSlot : MonoBehaviour
{
}
