/*
 * Falling ball that gets a random spin and a downward push when it spawns; when it touches a
 * Ground-tagged collider it explodes, plays a sound, and reports a loss to qmptGameControl.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    public class qmptSphere : MonoBehaviour
    {
        public GameObject m_ExplosionPrefab;

        private void Start()
        {
            Rigidbody2D rb = GetComponent<Rigidbody2D>();

            if (rb != null)
            {
                // 添加随机扭矩（2D用Torque代替3D的Rigidbody.angularVelocity）
                float randomTorque = Random.Range(-250f, 250f); // 2D扭矩范围调整
                // Impulse mode applies the whole torque at once, anywhere from -250 to 250.
                rb.AddTorque(randomTorque, ForceMode2D.Impulse); // 直接添加扭矩

                // 添加向下的力
                rb.AddForce(Vector2.down * 50f);
            }
        }

        private void Update()
        {
        }

        public void Explosion()
        {
            // 播放爆炸音效
            qmptSoundGallery.PlaySound("explosion", 1f);

            GameObject explosion = Instantiate(m_ExplosionPrefab);
            explosion.transform.position = transform.position + new Vector3(0, 0, -0.1f);
            explosion.transform.rotation = transform.rotation;
            Destroy(explosion, 5);
            // Destroy is deferred to the end of the frame, so HandleLose below still runs; the
            // explosion object is removed after 5 seconds.
            Destroy(gameObject);
            
            qmptGameControl.m_Current.HandleLose();
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            if (collision.gameObject.CompareTag("Ground"))
            {
                Explosion();
            }
        }
    }
}
