/*
 * Pickup that waits for a Player-tagged collider with a qmptPlayer component to enter its trigger,
 * applies a timed effect chosen by powerUpType, and then destroys itself.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    public class qmptPowerUp : MonoBehaviour
    {
        public PowerUpType powerUpType;
        /// <summary>
        /// Used only by Speed and Jump; Shrink and Grow ignore it and pass fixed scales of 0.5 and
        /// 1.5.
        /// </summary>
        public float amount = 3f; // How much to increase
        public float duration = 5f; // Duration of the effect

        private void OnTriggerEnter2D(Collider2D other)
        {
            if (other.CompareTag("Player"))
            {
                // 获取玩家脚本
                qmptPlayer player = other.GetComponent<qmptPlayer>();
                // A Player-tagged object without qmptPlayer leaves the pickup in place, and a type
                // that matches no case is still consumed with no effect.
                if (player != null)
                {
                    // Apply the power-up effect
                    switch (powerUpType)
                    {
                        case PowerUpType.Speed:
                            player.ApplySpeedBoost(amount, duration);
                            break;
                        case PowerUpType.Jump:
                            player.ApplyJumpBoost(amount, duration);
                            break;
                        case PowerUpType.Shrink:
                            player.ApplySizeChange(0.5f, duration);
                            break;
                        case PowerUpType.Grow:
                            player.ApplySizeChange(1.5f, duration);
                            break;
                    }
                    
                    // Destroy the power-up after collection
                    Destroy(gameObject);
                }
            }
        }
    }
}
