/// <summary>
/// 象棋棋子颜色（红方、黑方）
/// </summary>
public enum XqPieceColor
{
    Red,
    Black
}
