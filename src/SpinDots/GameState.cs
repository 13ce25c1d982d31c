/*
 * Declares the round states shared across the SpinDots namespace.
 */
namespace SpinDots
{
    // 游戏状态：准备、进行中、结束前（撞上障碍的一刻）、结束
    public enum GameState
    {
        Prepare,
        Playing,
        PreGameOver,
        GameOver
    }
}
