/*
 * Awake stores this pool in a static field, and GetTile then indexes tilePrefabs by type number,
 * so GetTile works only after Awake.
 */
using UnityEngine;

/// <summary>
/// 方块预制体表：按关卡文件里的类型编号取预制体（0方块 1玩家 2尖刺 3终点旗）
/// </summary>
public class lanbevelPool : MonoBehaviour
{
    [Tooltip("按类型编号排列：Block, Player, Spike, EndFlag")]
    public GameObject[] tilePrefabs;

    private static lanbevelPool instance;

    private void Awake()
    {
        instance = this;
    }

    public static GameObject GetTile(int type)
    {
        return instance.tilePrefabs[type];
    }
}
