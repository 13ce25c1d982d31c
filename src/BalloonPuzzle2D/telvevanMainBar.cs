/*
 * At Start, turns this object's Rigidbody2D into a dynamic body of mass 5, so gravity and
 * collisions move it.
 */
using UnityEngine;

namespace BalloonPuzzle2D
{
    // 主板类
    public class telvevanMainBar : MonoBehaviour
    {
        private Rigidbody2D rb;

        // 初始化
        private void Start()
        {
            // 获取刚体组件
            rb = GetComponent<Rigidbody2D>();
            // 设置为可移动刚体
            rb.bodyType = RigidbodyType2D.Dynamic;
            // 设置质量
            rb.mass = 5f;
        }
    }
}
