/*
 * Spins the object about the Z axis by adding angularSpeed to a stored angle once per frame, so
 * the speed is in degrees per frame and depends on frame rate. The angle is written to
 * eulerAngles, negated for Clockwise; any other direction value turns counterclockwise.
 */
using UnityEngine;

namespace SpinDots
{
    public class sqtzRotateObstacle : MonoBehaviour
    {
        // Object rotate direction value
        [Header("Object's Rotate Direction")]
        public RotateDirection chooseRotateDirection;
        // Angular speed of object
        [Header("Angular speed of object")]
        public float angularSpeed;

        // Angle used in object rotation
        private float alpha;

        // Update is called once per frame
        void Update()
        {
            alpha += angularSpeed;

            ProcessRotateDirectionValue();

            // The rotation is applied before this check, so the frame can show a value above 360.
            // With alpha 358 and speed 5 the object is set to 363, and the next frame restarts
            // from 0, which drops the 3-degree overshoot.
            if (alpha > 360f)
            {
                alpha = 0f;
            }
        }

        
        void ProcessRotateDirectionValue()
        {
            switch (chooseRotateDirection)
            {
                case RotateDirection.CounterClockwise:
                    transform.eulerAngles = new Vector3(0f, 0f, alpha);
                    break;

                case RotateDirection.Clockwise:
                    transform.eulerAngles = new Vector3(0f, 0f, -alpha);
                    break;

                default:
                    transform.eulerAngles = new Vector3(0f, 0f, alpha);
                    break;
            }
        }
    }
}
