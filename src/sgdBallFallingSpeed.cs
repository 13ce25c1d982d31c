/*
 * Pushes its Rigidbody2D downward with a constant extra force every physics step.
 */
using UnityEngine;

public class sgdBallFallingSpeed : MonoBehaviour
{
    Rigidbody2D rb;
    void Start()
    {
        rb = GetComponent<Rigidbody2D>();
    }

    private void FixedUpdate()
    {
        rb.AddForce(Vector2.up * -5);
    }
}
