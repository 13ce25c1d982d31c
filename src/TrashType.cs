/// <summary>
/// 垃圾分类类型，垃圾和垃圾桶共用（厨余垃圾、可回收物、有害垃圾、其他垃圾）
/// </summary>
public enum TrashType
{
    KitchenWaste,
    Recyclable,
    Harmful,
    Other
}
