//结构体定义文件方便传参数
public struct LoadGameData
{
    //关卡组
    public LevelGroup LevelGroup { get; set; }
    //关卡
    public Level Level { get; set; }
}
