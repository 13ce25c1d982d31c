/*
 * Keeps the skill prefabs. GetSkillPrefab scans them in array order and returns the first whose
 * GySkillBase has the requested skillType, or null, skipping null entries and prefabs without the
 * component. ClearAllSkills destroys every scene object that carries a GySkillBase. Instance is
 * set in Awake and cleared in OnDestroy by that same object.
 */
using UnityEngine;

/// <summary>
/// 技能管理器 - 保存各投掷技能的预制体（按预制体上GySkillBase的skillType查找）并清理场景中的技能
/// </summary>
public class GySkillManager : MonoBehaviour
{
    public static GySkillManager Instance { get; private set; }

    [Header("技能预制体")]
    public GameObject[] skillPrefabs;

    private void Awake()
    {
        Instance = this;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public GameObject GetSkillPrefab(GySkillType skillType)
    {
        foreach (GameObject prefab in skillPrefabs)
        {
            GySkillBase skill = prefab != null ? prefab.GetComponent<GySkillBase>() : null;
            if (skill != null && skill.skillType == skillType)
            {
                return prefab;
            }
        }
        return null;
    }

    public void ClearAllSkills()
    {
        // The whole GameObject is destroyed, not just the component, and removal takes effect at
        // the end of the frame.
        foreach (GySkillBase skill in FindObjectsOfType<GySkillBase>())
        {
            Destroy(skill.gameObject);
        }
    }
}
