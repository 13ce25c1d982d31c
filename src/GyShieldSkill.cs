/*
 * Grants shields instead of dealing damage. On initialization it adds two shields plus one per
 * matched block beyond three to the first GyPlayer found, for example 4 for a 5-match. Its 0.1 s
 * lifetime then has the base class destroy it almost at once.
 */
using UnityEngine;

/// <summary>
/// 护盾技能 - 为玩家提供护盾保护的防御技能
/// </summary>
public class GyShieldSkill : GySkillBase
{
    [Header("防御设置")]
    public int baseShieldAmount = 2;
    public int shieldPerMatch = 1;
    
    protected override void OnSkillInitialized()
    {
        maxTargets = 0;
        piercing = false;
        lifetime = 0.1f; // 极短持续时间，一次性发动
        
        // 计算护盾数量
        int bonusMatches = Mathf.Max(0, matchCount - 3);
        int actualShieldAmount = baseShieldAmount + bonusMatches * shieldPerMatch;
        
        // 立即给玩家添加护盾
        GyPlayer player = FindObjectOfType<GyPlayer>();
        if (player != null)
        {
            player.AddShield(actualShieldAmount);
        }
        
        // 护盾技能的效果主要由GyPlayer的UpdateShieldEffect方法控制
        // 这个对象只是用来传递护盾信息
    }
}
