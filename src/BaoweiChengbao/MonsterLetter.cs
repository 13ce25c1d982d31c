namespace BaoweiChengbao
{
    /// <summary>
    /// 怪兽身上的字母类型，与 A/B/C/D 四个按钮一一对应
    /// </summary>
    public enum MonsterLetter
    {
        A,
        B,
        C,
        D
    }
}
