/*
 * Holds whether this insect is a bomb, set through Initialize, and can optionally spin it around
 * the z axis every frame.
 */
using UnityEngine;

public class renririxInsect : MonoBehaviour
{
    public bool IsBomb { get; private set; }  

    public void Initialize(bool isBomb)
    {
        IsBomb = isBomb;
    }

    [Header("可选:旋转效果")]
    [Tooltip("是否旋转")]
    public bool shouldRotate;
    [Tooltip("旋转速度")]
    public float rotationSpeed = 50f;

    private void Update()
    {
        if (shouldRotate)
        {
            // Speed is in degrees per second, scaled by frame time, so the spin rate does not
            // depend on frame rate.
            transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
        }
    }
}
