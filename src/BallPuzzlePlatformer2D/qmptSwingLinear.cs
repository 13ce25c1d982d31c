/*
 * Oscillates the object along m_Axis around its starting local position.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    public class qmptSwingLinear : MonoBehaviour
    {
        public float m_Speed = 1f;
        public float m_Radius = 1f;
        public Vector3 m_Axis = Vector3.up;

        [HideInInspector]
        public Vector3 m_InitPosition;

        private void Start()
        {
            m_InitPosition = transform.localPosition;
        }

        private void Update()
        {
            // Sine motion: with m_Speed 1 and m_Radius 1, the object swings ±1 unit, completing
            // one full cycle about every 6.28 seconds.
            transform.localPosition = (m_InitPosition + m_Radius * Mathf.Sin(m_Speed * Time.time) * m_Axis);
        }
    }
}
