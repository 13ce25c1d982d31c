using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 关卡组（游戏模式/分类），资源文件放在 Resources/teltavanLevels 下
/// </summary>
public class LevelGroup : ScriptableObject
{
    public const string FOLDER = "teltavanLevels";

    // 分类名
    public string id;
    // 该组的所有关卡
    public List<Level> levels = new List<Level>();

    /// <summary>
    /// 所有关卡组
    /// </summary>
    public static LevelGroup[] All => Resources.LoadAll<LevelGroup>(FOLDER);
}
