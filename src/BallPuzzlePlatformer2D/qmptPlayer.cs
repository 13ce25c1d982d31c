/*
 * Drives the player ball. FixedUpdate sets the horizontal velocity from input each physics step
 * and keeps the vertical velocity, while Update starts a jump whenever the ball touches something.
 * Power-ups call the Apply methods, and each one starts a coroutine that changes a value for a
 * time and then undoes it. Touching a trigger tagged Finish reports a win to qmptGameControl, and
 * m_Main points to the newest ball.
 */
using System.Collections;
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    // 玩家小球：方向键左右滚动，空格跳跃；道具临时改变速度、跳跃力和大小；碰到终点（Finish）就胜利
    public class qmptPlayer : MonoBehaviour
    {
        public static qmptPlayer m_Main;

        public float m_Speed = 4f;
        public float m_JumpForce = 7f;

        private Rigidbody2D m_Rigidbody;
        private Vector3 m_BaseScale;
        // Jumping needs at least one solid contact under way (any collision counts).
        private int m_Contacts;

        private void Awake()
        {
            m_Main = this;
            m_Rigidbody = GetComponent<Rigidbody2D>();
            // Stored before any size change, so every size change scales from this base and ends
            // back at it.
            m_BaseScale = transform.localScale;
        }

        private void Update()
        {
            // 站在物体上才能起跳
            if (m_Contacts > 0 && (Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W)))
            {
                // A jump sets the vertical speed rather than adding to it, so the jump height is
                // the same even if the ball was falling.
                m_Rigidbody.linearVelocity = new Vector2(m_Rigidbody.linearVelocity.x, m_JumpForce);
                qmptSoundGallery.PlaySound("jump", 1f);
            }
        }

        private void FixedUpdate()
        {
            // 左右移动
            m_Rigidbody.linearVelocity = new Vector2(Input.GetAxis("Horizontal") * m_Speed, m_Rigidbody.linearVelocity.y);
        }

        // 加速 amount，持续 duration 秒
        public void ApplySpeedBoost(float amount, float duration)
        {
            StartCoroutine(SpeedBoost(amount, duration));
        }

        // 跳跃力增加 amount，持续 duration 秒
        public void ApplyJumpBoost(float amount, float duration)
        {
            StartCoroutine(JumpBoost(amount, duration));
        }

        // 大小变为原来的 scale 倍，持续 duration 秒
        public void ApplySizeChange(float scale, float duration)
        {
            StartCoroutine(SizeChange(scale, duration));
        }

        private IEnumerator SpeedBoost(float amount, float duration)
        {
            // Boosts add and later subtract their amount, so overlapping boosts stack and then
            // unwind; two +2 boosts take speed from 4 to 8 and back to 4.
            m_Speed += amount;
            yield return new WaitForSeconds(duration);
            m_Speed -= amount;
        }

        private IEnumerator JumpBoost(float amount, float duration)
        {
            // Works the same way as SpeedBoost, adding to the jump strength and then taking it
            // off.
            m_JumpForce += amount;
            yield return new WaitForSeconds(duration);
            m_JumpForce -= amount;
        }

        private IEnumerator SizeChange(float scale, float duration)
        {
            // A later size change overrides this one; each one ends at the original size.
            transform.localScale = m_BaseScale * scale;
            // For example, shrinking to 0.5 for 5 s and then growing to 2 for 3 s one second later
            // gives 0.5, then 2 at 1 s, then the base size at 4 s, and the base size again at 5 s.
            yield return new WaitForSeconds(duration);
            transform.localScale = m_BaseScale;
        }

        private void OnCollisionEnter2D(Collision2D collision)
        {
            // Each collision that begins adds one contact, and each one that ends removes one.
            m_Contacts++;
        }

        private void OnCollisionExit2D(Collision2D collision)
        {
            // The clamp keeps the count at zero or above.
            m_Contacts = Mathf.Max(0, m_Contacts - 1);
        }

        private void OnTriggerEnter2D(Collider2D other)
        {
            // 到达终点
            if (other.CompareTag("Finish") && qmptGameControl.m_Current != null)
            {
                qmptGameControl.m_Current.HandleWin();
            }
        }

        private void OnDestroy()
        {
            if (m_Main == this)
            {
                m_Main = null;
            }
        }
    }
}
