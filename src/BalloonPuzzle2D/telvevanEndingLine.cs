using UnityEngine;

namespace BalloonPuzzle2D
{
    // 终点线类
    public class telvevanEndingLine : MonoBehaviour
    {
        // 碰撞触发
        private void OnTriggerEnter2D(Collider2D other)
        {
            // 玩家碰到终点线就胜利
            if (other.CompareTag("Player"))
            {
                // The win is reported only while a telvevanGameControl is current; otherwise touching
                // the line does nothing.
                if (telvevanGameControl.Current != null)
                {
                    telvevanGameControl.Current.HandleWin();
                }
            }
        }
    }
}
