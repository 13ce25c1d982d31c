namespace MainMenu
{
    /// <summary>
    /// dsp 模板的主菜单UIManager，与 teltavan 共用 teltavanMainMenuUIManager
    /// </summary>
    public class dspUIManager : teltavanMainMenuUIManager
    {
    }
}
