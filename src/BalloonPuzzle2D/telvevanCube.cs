/*
 * Turns a cube into a one-shot smash: Smash plays the CubeSmash sound, spawns the smash prefab at
 * the cube's pose (removed after 5 seconds), destroys the cube and reports a loss to the current
 * game control. Touching a Ground-tagged collider triggers the smash.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{
    // 方块类
    public class telvevanCube : MonoBehaviour
    {        
        // 粉碎特效预制体
        public GameObject m_SmashPrefab;

        // 初始化
        private void Start()
        {
            
        }

        // 粉碎方块
        public void Smash()
        {            
            // 播放粉碎音效
            telvevanSoundGallery.PlaySound("CubeSmash");

            // 生成粉碎特效
            GameObject sm = GameObject.Instantiate(m_SmashPrefab) as GameObject;
            // The effect keeps the cube's X and Y but moves 0.1 toward negative Z, so a cube at
            // (2, 3, 0) spawns its effect at (2, 3, -0.1).
            sm.transform.position = transform.position + new Vector3(0.0f, 0.0f, -0.1f);
            // 继承方块的旋转
            sm.transform.rotation = transform.rotation;
            // 5秒后销毁特效
            GameObject.Destroy(sm, 5.0f);

            // 销毁方块
            GameObject.Destroy(gameObject);

            // 处理游戏失败
            telvevanGameControl.Current.HandleLose();
        }

        // 碰撞检测
        private void OnCollisionEnter2D(Collision2D collision)
        {
            // 碰到地面就粉碎
            if (collision.gameObject.CompareTag("Ground"))
            {
                Smash();
                telvevanGameControl.Current.HandleLose();
            }
        }
    }
}
