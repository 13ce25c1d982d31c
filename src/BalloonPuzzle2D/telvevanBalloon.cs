using UnityEngine;

namespace BalloonPuzzle2D
{
    // 气球类：挂在物体上，给物体的刚体向上的浮力；点击或碰到刀片就破裂
    public class telvevanBalloon : MonoBehaviour
    {
        // 浮力
        public float m_Lift = 5f;

        // 所挂物体的刚体
        private Rigidbody2D m_Body;

        // 初始化
        private void Start()
        {
            // The balloon is a child of the object it carries, so its collider and lift belong to that body.
            m_Body = GetComponentInParent<Rigidbody2D>();
        }

        // 物理帧施加浮力
        private void FixedUpdate()
        {
            if (m_Body != null)
            {
                m_Body.AddForce(Vector2.up * m_Lift);
            }
        }

        // 点击气球让它破裂
        private void OnMouseDown()
        {
            Kill();
        }

        // 气球破裂
        public void Kill()
        {
            telvevanSoundGallery.PlaySound("BalloonPop");
            Destroy(gameObject);
        }
    }
}
