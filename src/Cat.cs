/*
 * Remembers its position at Start and ends the round through xiaomaokongzhiqi the first time an
 * object tagged "zhangai" hits it while a game is started; ResetCat clears that flag and moves it
 * back.
 */
using UnityEngine;

/// <summary>
/// 小猫：挂在标签为 Player 的物体上。障碍物碰到小猫，本局结束；重新开始时复位。
/// </summary>
public class Cat : MonoBehaviour
{
    private Vector3 startPosition;
    private bool isHit = false;

    void Start()
    {
        startPosition = transform.position;
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        // 只在游戏进行中、且本局还没被砸到时结束
        if (isHit || !collision.gameObject.CompareTag("zhangai"))
        {
            return;
        }
        if (xiaomaokongzhiqi.Instance != null && xiaomaokongzhiqi.Instance.isGameStarted)
        {
            isHit = true;
            xiaomaokongzhiqi.Instance.GameOver();
        }
    }

    public void ResetCat()
    {
        isHit = false;
        transform.position = startPosition;
    }
}
