/*
 * Jumps this object forward by twice its BoxCollider2D width once it has moved left past minus
 * that width. This happens only while the game has started and is not over, which lets two
 * equal-width tiles leapfrog each other.
 */
using UnityEngine;

public class RepeatingBackground : MonoBehaviour
{
    private BoxCollider2D groundCollider;
    private float groundHorizontalLength;
    private Vector2 groundOffset;
    private bool isGameActive = false;

    void Start()
    {
        // 初始化地面组件和尺寸
        groundCollider = GetComponent<BoxCollider2D>();
        // Without a BoxCollider2D, length and offset stay zero, so repositioning adds nothing.
        if (groundCollider != null)
        {
            groundHorizontalLength = groundCollider.size.x;
            // Example: a collider width of 20 gives an offset of 40, so a tile at x = -20.1 jumps
            // to 19.9.
            groundOffset = new Vector2(groundHorizontalLength * 2f, 0f);
        }
    }

    void Update()
    {
        // 优化循环判断，减少频繁的游戏状态检查
        bool gameState = GameControl.instance != null && GameControl.instance.gameStarted && !GameControl.instance.gameOver;
        if (gameState != isGameActive)
        {
            isGameActive = gameState;
        }
        
        // 如果X位置小于 -groundHorizontalLength，说明图片已移出屏幕
        if (isGameActive && transform.position.x < -groundHorizontalLength)
        {
            // Only the x position is shifted; the offset has no y part.
            RepositionBackground();
        }
    }

    /// <summary>
    /// 重置地面位置，实现循环滚动
    /// </summary>
    private void RepositionBackground()
    {
        // 地面偏移，刚好能衔接上，然后实现无限滚动
        transform.position = (Vector2)transform.position + groundOffset;
    }
    
    /// <summary>
    /// 游戏重新开始时调用
    /// </summary>
    private void OnGameRestart()
    {
        // Stops wrapping until the next Update sees an active game.
        isGameActive = false;
    }
}
