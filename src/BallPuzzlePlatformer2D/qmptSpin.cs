/*
 * Rotates the object every frame in local space at m_SpinDirection degrees per second on each
 * axis.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    public class qmptSpin : MonoBehaviour
    {
        public Vector3 m_SpinDirection;

        private void Start()
        {
        }

        private void Update()
        {
            transform.Rotate(Time.deltaTime * m_SpinDirection, Space.Self);
        }
    }
}
