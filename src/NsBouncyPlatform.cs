/*
 * A platform subtype that reacts when the base class reports a player landing. It replaces the
 * player's vertical velocity with an upward speed that grows with the speed of the fall, plays the
 * bounce sound, and runs a squash-and-recover scale animation with a short white flash. The
 * isAnimating flag keeps a landing during the animation from starting a second one.
 */
using System.Collections;
using UnityEngine;

public class NsBouncyPlatform : NsPlatform
{
    [Header("弹跳设置")]
    public float bounceForce = 25f; // 增强弹跳力度
    public float minBounceForce = 20f; // 最小弹跳力
    public Color platformColor = new Color(0.3f, 0.8f, 0.3f); // 更鲜艳的绿色
    public float bounceAnimationDuration = 0.15f; // 添加动画持续时间
    
    private SpriteRenderer spriteRenderer;
    private Vector3 originalScale;
    private bool isAnimating = false;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer != null)
        {
            spriteRenderer.color = platformColor;
        }
        
        // 保存原始缩放比例
        originalScale = transform.localScale;
    }

    protected override void OnPlayerLand(GameObject player)
    {
        base.OnPlayerLand(player);
        
        // 获取玩家的刚体
        Rigidbody2D playerRb = player.GetComponent<Rigidbody2D>();
        if (playerRb != null)
        {
            // 根据玩家下落速度计算弹跳力度（增加弹跳高度）
            float fallSpeed = Mathf.Abs(playerRb.linearVelocity.y);
            // fallSpeed is an absolute value, so upward motion also adds to the bounce. With
            // bounceForce 25 and a fall at 10, the result is 25 + 5 = 30; minBounceForce only
            // matters if bounceForce is set below it.
            float bounceVelocity = Mathf.Max(bounceForce + fallSpeed * 0.5f, minBounceForce);
            
            // 确保垂直方向上的弹跳力
            Vector2 currentVelocity = playerRb.linearVelocity;
            // Only the vertical component is replaced; the player's horizontal velocity is carried
            // through unchanged.
            currentVelocity.y = 0; // 先清除垂直速度
            playerRb.linearVelocity = currentVelocity;
            
            // 应用新的垂直速度
            currentVelocity.y = bounceVelocity;
            playerRb.linearVelocity = currentVelocity;
            
            // 播放弹跳音效
            if (NsAudioManager.Instance != null)
            {
                NsAudioManager.Instance.PlaySound(NsAudioManager.SoundType.Bounce);
            }
        }
        
        // 播放弹跳动画
        if (!isAnimating)
        {
            StartCoroutine(BounceAnimation());
        }
    }
    

    
    /// <summary>
    /// 弹跳动画效果
    /// </summary>
    private IEnumerator BounceAnimation()
    {
        isAnimating = true;
        
        // 阶段1: 压缩
        Vector3 compressedScale = new Vector3(originalScale.x * 1.4f, originalScale.y * 0.6f, originalScale.z);
        transform.localScale = compressedScale;
        
        // 平台闪烁效果
        if (spriteRenderer != null)
        {
            Color originalColor = spriteRenderer.color;
            spriteRenderer.color = Color.white;
            // The first 30% of the duration is the hold in the squashed pose. With the default
            // 0.15, that is 0.045s, leaving 0.105s for recovery.
            yield return new WaitForSeconds(bounceAnimationDuration * 0.3f);
            spriteRenderer.color = originalColor;
        }
        else
        {
            yield return new WaitForSeconds(bounceAnimationDuration * 0.3f);
        }
        
        // 阶段2: 弹性恢复
        float elapsed = 0f;
        float remainingTime = bounceAnimationDuration * 0.7f;
        
        while (elapsed < remainingTime)
        {
            elapsed += Time.deltaTime;
            // On the last frame t can pass 1. The loop then ends, and the assignment after it
            // snaps to the exact original scale.
            float t = elapsed / remainingTime;
            float easeT = ElasticEaseOut(t);
            transform.localScale = Vector3.Lerp(compressedScale, originalScale, easeT);
            yield return null;
        }
        
        // 确保恢复到原始状态
        transform.localScale = originalScale;
        isAnimating = false;
    }
    
    /// <summary>
    /// 弹性缓动函数（模拟弹簧效果）
    /// </summary>
    private float ElasticEaseOut(float t)
    {
        // Returns the endpoints exactly so the scale starts and ends precisely.
        if (t == 0f) return 0f;
        if (t == 1f) return 1f;
        
        float amplitude = 0.3f;
        float period = amplitude / 4f;
        
        // The curve overshoots 1 before settling, so the platform briefly grows past its original
        // size. At t = 0.5: 2^-5 × sin((0.5 − 0.075) × 2π / 0.3) + 1 = 0.03125 × 0.5 + 1 ≈ 1.016.
        return Mathf.Pow(2f, -10f * t) * Mathf.Sin((t - period) * (2f * Mathf.PI) / amplitude) + 1f;
    }
}
