/*
 * Spins around local y; deltaTime makes 180 a half turn per second at any frame rate.
 */
using UnityEngine;

/// <summary>
/// 金币旋转动画：绕竖直轴匀速旋转
/// </summary>
public class WJ_CoinRotation : MonoBehaviour
{
    public float rotationSpeed = 180f; // 每秒旋转角度

    private void Update()
    {
        transform.Rotate(0f, rotationSpeed * Time.deltaTime, 0f);
    }
}
