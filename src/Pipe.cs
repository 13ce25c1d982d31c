/*
 * Entering this object's 2D trigger does nothing.
 */
using UnityEngine;

public class Pipe : MonoBehaviour
{
    void OnTriggerEnter2D(Collider2D other)
    {
    }

}
