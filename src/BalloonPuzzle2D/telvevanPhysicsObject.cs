using UnityEngine;

namespace BalloonPuzzle2D
{
    // 物理对象类
    public class telvevanPhysicsObject : MonoBehaviour
    {
        // 粉碎特效预制体
        public GameObject m_SmashPrefab;

        // 初始化
        void Start()
        {
            
        }

        // 每帧更新
        void Update()
        {
           
        }

        // 粉碎对象
        public void Smash()
        {
            // 实例化并播放粉碎特效
            GameObject sm = GameObject.Instantiate(m_SmashPrefab) as GameObject;
            // This uses the same -0.1 Z offset as telvevanCube, but smashing here plays no sound and
            // reports no loss.
            sm.transform.position = transform.position + new Vector3(0.0f, 0.0f, -0.1f);
            // 粉碎特效继承物体的旋转
            sm.transform.rotation = transform.rotation;
            // 5秒后销毁特效
            GameObject.Destroy(sm, 5.0f);

            // 销毁物体
            GameObject.Destroy(gameObject);
        }
    }
}
