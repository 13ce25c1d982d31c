/*
 * Drives a joining piece's transform and sprites. Size maps to a uniform scale, Direction turns
 * the object, and Color repaints every child sprite fully opaque.
 */
using UnityEngine;

public class teltavanTileJoin : MonoBehaviour
{
    private Vector2 _direction;
    public float Size { get { return transform.localScale.x; } set { transform.localScale = value * Vector3.one; } }
    /// <summary>
    /// Crossing forward with the value rotates it 90 degrees counter-clockwise to give the up axis.
    /// For example, (1,0) yields up (0,1), so the local x axis lines up with Direction.
    /// </summary>
    public Vector2 Direction { get { return _direction; } set { _direction = value; transform.rotation = Quaternion.LookRotation(Vector3.forward, Vector3.Cross(Vector3.forward, value)); } }
    public Color Color { set { var visibleColor = value.WithAlpha(1f); foreach (var renderer in GetComponentsInChildren<SpriteRenderer>()) { renderer.color = visibleColor; } } }
}
