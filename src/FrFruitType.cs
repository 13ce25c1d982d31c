/// <summary>
/// 水果类型 - 数值即 fruitSprites 中对应图片的下标
/// </summary>
public enum FrFruitType
{
    Apple,      // 苹果
    Banana,     // 香蕉
    Grape,      // 葡萄
    Orange,     // 橙子
    Pear,       // 梨
    Strawberry  // 草莓
}
