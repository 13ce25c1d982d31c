/*
 * Holds a tile's x and y position, its type and a linked object.
 */
using UnityEngine;

public class lanbevelTile : MonoBehaviour
{
    public int x , y;

    public TileType type;
    public GameObject tile;
}
