namespace Game
{
    /// <summary>
    /// dsp 模板的游戏UIManager，与 teltavan 共用 teltavanGameUIManager
    /// </summary>
    public class dspUIManager : teltavanGameUIManager
    {
    }
}
