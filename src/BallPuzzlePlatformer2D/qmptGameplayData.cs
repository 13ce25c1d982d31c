/*
 * Shared asset holding the score, the level number and the end-of-game state; the lose screen
 * reads LevelNumber to restart.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    [CreateAssetMenu(fileName = "qmptGameplayData", menuName = "CustomObjects/qmptGameplayData", order = 1)]
    public class qmptGameplayData : ScriptableObject
    {
        public int m_ScoreHit;
        public int LevelNumber;
        
        public bool m_GameEnded;
        public int m_GameEndResult = -1;
    }
}
