/*
 * Asset holding one vertical and one horizontal sprite for each of 12 levels; the game manager
 * reads a sprite by 1-based level and orientation, and ValidateData checks the whole table.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "zalnotorLevelData", menuName = "指方向/关卡数据配置")]
public class zalnotorLevelData : ScriptableObject
{
    [System.Serializable]
    public class LevelSprites
    {
        [Header("关卡图片")]
        [Tooltip("垂直方向的图片(需要按上按钮)")]
        public Sprite verticalSprite;
        
        [Tooltip("水平方向的图片(需要按下按钮)")]
        public Sprite horizontalSprite;
    }

    [Header("关卡配置")]
    [Tooltip("12个难度的图片配置")]
    [SerializeField] private LevelSprites[] levels = new LevelSprites[12];

    /// <summary>
    /// Returns null after logging for a level outside 1..12, an array too short, a null entry or a
    /// missing sprite; level 3 with isVertical false reads levels[2].horizontalSprite.
    /// </summary>
    public Sprite GetLevelSprite(int level, bool isVertical)
    {
        if (level < 1 || level > 12)
        {
            Debug.LogError($"关卡编号{level}超出范围(1-12)!");
            return null;
        }

        int index = level - 1;
        
        if (levels == null || levels.Length <= index)
        {
            Debug.LogError($"关卡数据未正确配置,缺少关卡{level}的数据!");
            return null;
        }

        LevelSprites levelData = levels[index];
        if (levelData == null)
        {
            Debug.LogError($"关卡{level}的数据为空!");
            return null;
        }

        Sprite sprite = isVertical ? levelData.verticalSprite : levelData.horizontalSprite;
        
        if (sprite == null)
        {
            Debug.LogError($"关卡{level}的{(isVertical ? "垂直" : "水平")}图片未设置!");
        }

        return sprite;
    }

    /// <summary>
    /// Logs every problem found instead of stopping at the first; the array must hold exactly 12
    /// entries, and a null entry skips its sprite checks.
    /// </summary>
    public bool ValidateData()
    {
        if (levels == null || levels.Length != 12)
        {
            Debug.LogError("关卡数据数组长度不正确,应该为12!");
            return false;
        }

        bool isValid = true;
        for (int i = 0; i < levels.Length; i++)
        {
            if (levels[i] == null)
            {
                Debug.LogError($"关卡{i + 1}的数据为空!");
                isValid = false;
                continue;
            }

            if (levels[i].verticalSprite == null)
            {
                Debug.LogError($"关卡{i + 1}的垂直图片未设置!");
                isValid = false;
            }

            if (levels[i].horizontalSprite == null)
            {
                Debug.LogError($"关卡{i + 1}的水平图片未设置!");
                isValid = false;
            }
        }

        return isValid;
    }
}
