/*
 * Lists the four kinds of power-up a pickup can carry.
 */
namespace BallPuzzlePlatformer2D
{
    // 道具类型：加速、跳得更高、变小、变大
    public enum PowerUpType
    {
        Speed,
        Jump,
        Shrink,
        Grow
    }
}
