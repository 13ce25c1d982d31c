/*
 * A falling physics sphere that gets a random spin and a downward push on start. When it touches
 * an object tagged "Ground" it explodes: it spawns an effect, destroys itself and reports a loss
 * to the current game control.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{
public class telvevanSphere : MonoBehaviour
{
    public GameObject m_ExplosionPrefab;
    void Start()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // 添加随机的旋转力矩和向下的力
            rb.AddTorque(Random.Range(-250f, 250f), ForceMode2D.Impulse);
            rb.AddForce(Vector2.down*50);
        }


    }
    void Update()
    {

    }
    public void Explosion()
    {
       GameObject boomParticle = Instantiate(m_ExplosionPrefab);
       // The -0.1 z offset puts the effect slightly nearer a camera that looks along +z, so the
       // effect draws in front.
       boomParticle.transform.position = this.transform.position + new Vector3(0, 0, -0.1f);
       boomParticle.transform.rotation = this.transform.rotation;
        // The effect is removed after 5 seconds whether or not it has finished.
        Destroy(boomParticle, 5f);
        Destroy(this.gameObject);
       telvevanGameControl.Current.HandleLose();
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Ground"))
        {
            Explosion();

        telvevanGameControl.Current.HandleLose();
        }
    }
}
}
