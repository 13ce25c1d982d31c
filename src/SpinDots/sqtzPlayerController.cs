/*
 * Turns the two-ball pair and checks what it touches while the game is Playing. Each screen press
 * that is not over a UI element adds turnAngle to a target angle, and the parent's z rotation
 * moves toward it at rotateSpeed degrees per second. Each child ball then probes a circle of
 * ballRadius: an obstacle calls GameOver on sqtzGameManager, and gold is removed and adds one
 * coin.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 玩家控制器
    /// 两个球（子物体）绕中心排开；每次点击屏幕两球转过四分之一圈（横排 ↔ 竖排）；碰到障碍结束游戏，碰到金币加一枚金币
    /// </summary>
    public class sqtzPlayerController : MonoBehaviour
    {
        [Header("旋转")]
        public float turnAngle = 90f;      // 每次点击转过的角度
        public float rotateSpeed = 720f;   // 每秒旋转角度
        public float ballRadius = 0.3f;    // 球的半径

        private float targetAngle;         // 要转到的角度

        void Update()
        {
            sqtzGameManager gameManager = sqtzGameManager.Instance;
            if (gameManager == null || gameManager.GameState != GameState.Playing) return;

            // 点击屏幕（不在按钮上）：再转四分之一圈
            if (Input.GetMouseButtonDown(0) && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
            {
                // Repeat keeps the target within 0 to 360, so 270 + 90 becomes 0, and
                // MoveTowardsAngle takes the shorter way round.
                targetAngle = Mathf.Repeat(targetAngle + turnAngle, 360f);
                if (sqtzSoundManager.Instance != null)
                {
                    sqtzSoundManager.Instance.PlaySound(sqtzSoundManager.Instance.rotate);
                }
            }

            float angle = Mathf.MoveTowardsAngle(transform.eulerAngles.z, targetAngle, rotateSpeed * Time.deltaTime);
            transform.eulerAngles = new Vector3(0f, 0f, angle);

            foreach (Transform ball in transform)
            {
                CheckBall(ball);
                // Stops checking the other ball once a hit has ended play, so a single frame
                // cannot add further game-over handling or coin pickups.
                if (gameManager.GameState != GameState.Playing) return;
            }
        }

        // 检查一个球碰到的障碍物和金币
        void CheckBall(Transform ball)
        {
            foreach (Collider2D hit in Physics2D.OverlapCircleAll(ball.position, ballRadius))
            {
                if (hit.CompareTag("Obstacle"))
                {
                    sqtzGameManager.Instance.GameOver();
                    return;
                }
                if (hit.CompareTag("Gold"))
                {
                    // Deactivating the coin makes sqtzGameManager's Update drop it from its list
                    // on its next pass, because that loop checks activeSelf.
                    hit.gameObject.SetActive(false);
                    Destroy(hit.gameObject);
                    sqtzCoinManager.Instance.AddCoins(1);
                    if (sqtzSoundManager.Instance != null)
                    {
                        sqtzSoundManager.Instance.PlaySound(sqtzSoundManager.Instance.coin);
                    }
                }
            }
        }
    }
}
