/// <summary>
/// 象棋棋子类型，顺序与棋子图片数组一致（0帅/将、1仕/士、2相/象、3车、4马、5炮、6兵/卒）
/// </summary>
public enum XqPieceType
{
    /// <summary>
    /// Implicit values run 0 to 6 in this order, matching the image indices.
    /// </summary>
    General,
    Advisor,
    Elephant,
    Chariot,
    Horse,
    Cannon,
    Soldier
}
