/*
 * Ends the game when something tagged Player, or whose name contains Player, hits this object's
 * collider. It reveals RestartButton and sets Time.timeScale to 0, which freezes physics and
 * scaled time.
 */
using UnityEngine;
using UnityEngine.UI;

public class Dstroy : MonoBehaviour
{
    [Header("UI组件")]
    public Button RestartButton; 

    /// <summary>
    /// Stays true after the first hit until ResetGameState, so later collisions are ignored.
    /// </summary>
    private bool isGameOver = false; // 添加防止重复触发的标志

    private void OnCollisionEnter(Collision collision)
    {
        // 防止重复触发
        if (isGameOver)
            return;
            
        if (collision.gameObject.CompareTag("Player") || collision.gameObject.name.Contains("Player"))
        {
            GameOver();
        }
    }

    private void GameOver()
    {
        // 设置游戏结束标志
        isGameOver = true;

        // 显示重启按钮
        if (RestartButton != null)
            RestartButton.gameObject.SetActive(true);

        // 停止游戏时间
        Time.timeScale = 0f;
    }
    
    /// <summary>
    /// 重置游戏状态标志
    /// </summary>
    public void ResetGameState()
    {
        isGameOver = false;
    }
    
    /// <summary>
    /// 当对象销毁时清理引用
    /// </summary>
    void OnDestroy()
    {
        // 清理按钮引用
        RestartButton = null;
    }
}
