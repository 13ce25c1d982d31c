/*
 * Holds a ball's color and its row id for JsGameManager's hit check, and paints that color onto
 * the renderer. If no renderer is assigned, it fetches one from the same object; ballColor is
 * later compared exactly against the player's color.
 */
using UnityEngine;

/// <summary>
/// 目标小球 - 一排三个不同颜色，同一排共享ballGroupId；玩家碰到的必须是自己的颜色
/// </summary>
public class JsTargetBall : MonoBehaviour
{
    public Color ballColor;
    public int ballGroupId;
    public Renderer ballRenderer;

    public void SetColor(Color color)
    {
        ballColor = color;
        if (ballRenderer == null)
        {
            ballRenderer = GetComponent<Renderer>();
        }
        if (ballRenderer != null)
        {
            ballRenderer.material.color = color;
        }
    }
}
