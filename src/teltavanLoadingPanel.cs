/// <summary>
/// teltavan 模板的加载界面，与 dsp 模板共用 dspLoadingPanel
/// </summary>
public class teltavanLoadingPanel : dspLoadingPanel
{
}
