/*
 * Asset wrapping one level's prefab; qmptContents lists these in an array.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    [CreateAssetMenu(fileName = "qmptLevel", menuName = "CustomObjects/qmptLevel", order = 1)]
    public class qmptLevel : ScriptableObject
    {
        [Header("Data")]
        public GameObject m_LevelPrefab;
    }
}
