namespace MainMenu
{
    /// <summary>
    /// dsp 模板的主菜单Panel，与 teltavan 共用 teltavanMenuPanel
    /// </summary>
    public class dspMenuPanel : teltavanMenuPanel
    {
    }
}
