/// <summary>
/// teltavan 模板的提示弹窗，与 dsp 模板共用 dspPopUpPanel
/// </summary>
public class teltavanPopUpPanel : dspPopUpPanel
{
}
