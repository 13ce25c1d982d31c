/*
 * Rounds an integer down to a multiple of a power of ten.
 */
using UnityEngine;

public static class PrimitiveExtensions
{
    // 按指定位数向下取整，例如 1234.FloorTo(2) = 1200
    public static int FloorTo(this int value, int digit)
    {
        int divisor = (int)Mathf.Pow(10f, digit);
        // C# division truncates toward zero, so -1234.FloorTo(2) gives -1200.
        return value / divisor * divisor;
    }
}
