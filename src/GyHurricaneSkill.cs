/*
 * Skill variant that enables piercing and sets maxTargets to -1 when initialized.
 */
using UnityEngine;

public class GyHurricaneSkill : GySkillBase
{
    protected override void OnSkillInitialized()
    {
        piercing = true;
        maxTargets = -1;
    }
}
