/*
 * Configures the base skill to strike a single target without piercing.
 */
using UnityEngine;
public class GyFireSkill : GySkillBase
{
    protected override void OnSkillInitialized()
    {
        maxTargets = 1;
        piercing = false;
    }
}
