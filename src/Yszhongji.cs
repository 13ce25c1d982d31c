/// <summary>
/// 中级背景切换 - 与初级 Yschuji 相同的多组图片切换，使用中级（或高级）面板的图片组
/// </summary>
public class Yszhongji : Yschuji
{
}
