/// <summary>
/// 关卡格子类型（lanbevel）。关卡文件里的类型 0~3 加1后对应 Block~EndFlag，顺序不能改
/// </summary>
public enum TileType
{
    Empty,    // 空
    Block,    // 方块（文件类型0）
    Player,   // 玩家（文件类型1，读入后格子记为 Empty）
    Spike,    // 尖刺（文件类型2，可带旋转）
    EndFlag   // 终点旗（文件类型3）
}
