/*
 * Asset holding the ordered list of level assets, each of which points at a level prefab.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    [CreateAssetMenu(fileName = "qmptContents", menuName = "CustomObjects/qmptContents", order = 1)]
    public class qmptContents : ScriptableObject
    {
        public qmptLevel[] m_Levels;
    }
}
