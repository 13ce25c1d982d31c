using System;

/// <summary>
/// 关卡：编号和格子数据
/// rows 每行一个字符串，'.' 为空格子，字母为同色的两个端点（A 为颜色组的第 0 种颜色）
/// </summary>
[Serializable]
public struct Level
{
    // 关卡编号（从 1 开始，0 表示没有关卡）
    public int no;
    // 格子数据（正方形，行数即边长）
    public string[] rows;
}
