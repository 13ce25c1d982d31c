using BallPuzzlePlatformer2D;
using UnityEngine;

namespace BalloonPuzzle2D
{
    /// <summary>
    /// One asset per level, wrapping that level's prefab (m_LevelPrefab); the same asset as qmptLevel.
    /// </summary>
    [CreateAssetMenu(fileName = "telvevanLevel", menuName = "CustomObjects/telvevanLevel", order = 1)]
    public class telvevanLevel : qmptLevel
    {
    }
}
