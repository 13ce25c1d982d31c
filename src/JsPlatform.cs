/*
 * Stores the color a platform was given and paints it onto its renderer's material. If no renderer
 * was assigned, it looks for one on the same object first.
 */
using UnityEngine;

/// <summary>
/// 变色平台 - 每段跑道一个；玩家越过时游戏管理器给它换一种颜色，玩家随之变成这个颜色
/// </summary>
public class JsPlatform : MonoBehaviour
{
    public Color platformColor;
    public Renderer platformRenderer;

    public void SetColor(Color color)
    {
        platformColor = color;
        if (platformRenderer == null)
        {
            platformRenderer = GetComponent<Renderer>();
        }
        if (platformRenderer != null)
        {
            platformRenderer.material.color = color;
        }
    }
}
