/*
 * A skill that heals instead of dealing damage. Once initialized, it heals the first GyPlayer
 * found in the scene by an amount that grows with the match size. It then floats its own sprite
 * upward and fades it out over two seconds, while the base class destroys it when its two-second
 * lifetime runs out.
 */
using UnityEngine;

/// <summary>
/// 肉类技能 - 恢复角色健康的治疗技能
/// </summary>
public class GyMeatSkill : GySkillBase
{
    [Header("治疗设置")]
    public int baseHealAmount = 20;
    public int healPerMatch = 5;
    
    protected override void OnSkillInitialized()
    {
        maxTargets = 0;
        piercing = false;
        lifetime = 2f; // 恢复效果持续时间
        
        // 计算治疗量
        int bonusMatches = Mathf.Max(0, matchCount - 3);
        // Three matched blocks give the base amount, and each extra block adds healPerMatch, so
        // with the defaults a 5-match heals 20 + 2 * 5 = 30.
        int actualHealAmount = baseHealAmount + bonusMatches * healPerMatch;
        
        // 立即恢复玩家健康
        GyPlayer player = FindObjectOfType<GyPlayer>();
        if (player != null)
        {
            player.Heal(actualHealAmount);
        }
        
        // 播放恢复动画
        StartCoroutine(PlayHealEffect());
    }
    
    private System.Collections.IEnumerator PlayHealEffect()
    {
        // 简单的上浮渐隐动画作为恢复效果
        if (spriteRenderer != null)
        {
            Vector3 startPosition = transform.position;
            Vector3 endPosition = startPosition + Vector3.up * 2f;
            Color originalColor = spriteRenderer.color;
            
            float animationTime = 2f;
            float elapsed = 0f;
            
            // Progress runs from 0 to at least 1 and both Lerps clamp it, so the sprite ends two
            // units above its start and fully transparent.
            while (elapsed < animationTime)
            {
                elapsed += Time.deltaTime;
                float progress = elapsed / animationTime;
                
                // 向上浮动
                transform.position = Vector3.Lerp(startPosition, endPosition, progress);
                
                // 渐渐消失
                Color color = originalColor;
                color.a = Mathf.Lerp(1f, 0f, progress);
                spriteRenderer.color = color;
                
                yield return null;
            }
        }
    }
}
