using UnityEngine;

namespace BalloonPuzzle2D
{
    /// <summary>
    /// This level list asset holds one telvevanLevel per entry, as qmptContents does for qmptLevel.
    /// </summary>
    [CreateAssetMenu(fileName = "telvevanContents", menuName = "CustomObjects/telvevanContents", order = 1)]
    public class telvevanContents : ScriptableObject
    {
        public telvevanLevel[] m_Levels;
    }
}
