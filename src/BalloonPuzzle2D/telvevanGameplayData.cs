/*
 * A ScriptableObject asset, created from the editor's asset menu, that holds the score, level
 * number and end state of a round.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{

/// <summary>
/// 游戏内数据的 ScriptableObject
/// 存储游戏分数和关卡信息
/// </summary>
[CreateAssetMenu(fileName = "GameplayData", menuName = "CustomObjects/GameplayData", order = 1)]
public class telvevanGameplayData : ScriptableObject
{
    [Tooltip("本局得分")]
    public int m_ScoreHit;

    [Tooltip("当前关卡编号")]
    public int LevelNumber;

    [Tooltip("游戏是否已结束")]
    public bool m_GameEnded = false;

    /// <summary>
    /// Starts at -1; the tooltip reads 0 as a loss and 1 as a win.
    /// </summary>
    [Tooltip("游戏结果：-1=进行中, 0=失败, 1=胜利")]
    public int m_GameEndResult = -1;
}
}
