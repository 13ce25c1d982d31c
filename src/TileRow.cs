/*
 * Collects the TileCell components under this row in hierarchy order; TileGrid indexes them by
 * column.
 */
using UnityEngine;
public class TileRow : MonoBehaviour
{
    public TileCell[] cells { get; private set; }

    private void Awake()
    {
        cells = GetComponentsInChildren<TileCell>();
    }
}
