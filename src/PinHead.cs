/*
 * Ends the game when this object's trigger touches a collider tagged "PinHead", calling GameOver
 * on the JfGameManager component of the scene object named "JfGameManager". The reference is
 * looked up lazily and retried on Start, OnEnable and each matching hit, so a manager that appears
 * later is still found.
 */
using UnityEngine;

public class PinHead : MonoBehaviour
{
    // 游戏管理器
    private JfGameManager gameManager;
    
    void Start()
    {
        // 获取游戏管理器引用
        FindGameManager();
    }
    
    /// <summary>
    /// 查找并确保有有效的游戏管理器引用
    /// </summary>
    private void FindGameManager()
    {
        if (gameManager == null)
        {
            // GameObject.Find matches only active objects, so an inactive manager is not found and
            // the hit is ignored.
            GameObject gmObj = GameObject.Find("JfGameManager");
            if (gmObj != null)
            {
                gameManager = gmObj.GetComponent<JfGameManager>();
            }
        }
    }
    
    void OnEnable()
    {
        // 重新启用时确保有游戏管理器引用
        if (gameManager == null)
        {
            FindGameManager();
        }
    }
    
    void OnTriggerEnter2D(Collider2D collision)
    {
        // 当检测到PinHead标签的物体触碰时结束游戏
        if (collision.CompareTag("PinHead"))
        {
            // 确保有游戏管理器引用
            if (gameManager == null)
            {
                FindGameManager();
            }
            
            // 安全地调用游戏结束
            if (gameManager != null)
            {
                gameManager.GameOver();
            }
        }
    }
    
    /// <summary>
    /// 确保游戏管理器引用被正确清理
    /// </summary>
    void OnDestroy()
    {
        // 清理引用
        gameManager = null;
    }
}
