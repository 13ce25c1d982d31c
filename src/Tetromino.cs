// 方块类型（七种俄罗斯方块）
public enum Tetromino
{
    /// <summary>
    /// Declaration order gives I=0 through Z=6 when cast to int.
    /// </summary>
    I,
    O,
    T,
    J,
    L,
    S,
    Z
}
