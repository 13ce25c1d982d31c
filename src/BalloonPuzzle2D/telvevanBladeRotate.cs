using UnityEngine;

namespace BalloonPuzzle2D
{
    // 旋转刀片类
    public class telvevanBladeRotate : MonoBehaviour
    {
        // 旋转速度
        public float rotationSpeed = 200f;

        // 每帧更新
        private void Update()
        {
            // 绕Z轴旋转
            transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
        }

        // 碰撞检测
        private void OnCollisionEnter2D(Collision2D col)
        {
            // 碰到玩家就粉碎方块，碰到气球就让气球破裂
            if (col.gameObject.CompareTag("Player"))
            {
                // Only Player-tagged objects that carry a telvevanCube are smashed; a Player without
                // one is ignored.
                telvevanCube cube = col.gameObject.GetComponent<telvevanCube>();
                if (cube != null)
                {
                    cube.Smash();
                }
            }
            else if (col.gameObject.CompareTag("Balloon"))
            {
                // Balloon-tagged objects are expected to carry a telvevanBalloon component.
                col.gameObject.GetComponent<telvevanBalloon>().Kill();
            }
        }
    }
}
