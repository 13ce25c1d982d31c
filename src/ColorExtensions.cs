/*
 * Returns a copy of the color with a new alpha; the caller's color is left unchanged.
 */
using UnityEngine;

public static class ColorExtensions
{
    // 返回修改透明度后的颜色
    public static Color WithAlpha(this Color color, float a)
    {
        color.a = a;
        return color;
    }
}
