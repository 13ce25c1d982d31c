/*
 * Spins the planet about z. When an enemy touches it during active play, it destroys the enemy,
 * flashes, plays the explosion, shakes the camera hard and ends the game.
 */
using UnityEngine;

/// <summary>
/// 要保卫的星球：慢慢自转，被敌人撞到游戏结束。
/// </summary>
public class bwxxPlanet : MonoBehaviour
{
    public float rotateSpeed = 10f;
    public SpriteRenderer sr;

    private void Update()
    {
        transform.eulerAngles += Vector3.forward * rotateSpeed * Time.deltaTime;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (!other.CompareTag("Enemy") || bwxxGame.g == null || !bwxxGame.g.gameActive)
        {
            return;
        }

        Destroy(other.gameObject);
        bwxxGame.g.SpriteFlash(sr);
        bwxxAudioManager.am.Play(bwxxAudioManager.am.explosionClip);
        bwxxGame.g.cameraController.Shake(0.4f, 0.3f);
        bwxxGame.g.GameOver();
    }
}
