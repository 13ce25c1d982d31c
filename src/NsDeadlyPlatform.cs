/*
 * A red platform subtype that ends the game on contact. A collision with the player, or a landing
 * reported by the base class, plays the game-over sound and calls NsGameManager.GameOver. Every
 * frame it also pulses the sprite's alpha around platformColor.
 */
using UnityEngine;

public class NsDeadlyPlatform : NsPlatform
{
    [Header("视觉效果")]
    public Color platformColor = Color.red;
    public float flashSpeed = 1.5f; // 闪烁速度
    
    private SpriteRenderer spriteRenderer;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = platformColor;
        }
    }
    
    protected override void Update()
    {
        base.Update();
        
        // 添加闪烁效果
        if (spriteRenderer != null)
        {
            // Alpha swings between 0.4 and 1.0. At flashSpeed 1.5 one full cycle takes 2π / 1.5 ≈
            // 4.19 seconds.
            float alpha = 0.7f + Mathf.Sin(Time.time * flashSpeed) * 0.3f;
            // The color is rebuilt from platformColor each frame, so any tint applied to the
            // sprite elsewhere is overwritten.
            Color color = platformColor;
            color.a = alpha;
            spriteRenderer.color = color;
        }
    }

    protected override void OnCollisionEnter2D(Collision2D collision)
    {
        // 对于有碰撞体的平台，在这里处理接触
        if (collision.gameObject.CompareTag("Player"))
        {
            // Player contacts are handled here without calling the base handler; only non-player
            // collisions go to it.
            GameOver(collision.gameObject);
        }
        else
        {
            // 调用基类方法处理其他情况
            base.OnCollisionEnter2D(collision);
        }
    }

    protected override void OnPlayerLand(GameObject player)
    {
        base.OnPlayerLand(player);
        
        // 玩家踩到致命平台，游戏结束
        GameOver(player);
    }
    
    private void GameOver(GameObject player)
    {
        // 播放游戏结束音效
        if (NsAudioManager.Instance != null)
        {
            NsAudioManager.Instance.PlaySound(NsAudioManager.SoundType.GameOver);
        }
        
        if (NsGameManager.Instance != null)
        {
            NsGameManager.Instance.GameOver();
        }
    }
}
