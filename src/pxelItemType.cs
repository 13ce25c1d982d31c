/// <summary>
/// 下落物类型（金币、星星），拾取时据此播放对应音效
/// </summary>
public enum pxelItemType
{
    Coin,
    Star
}
