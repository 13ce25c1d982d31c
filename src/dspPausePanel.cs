/// <summary>
/// 暂停界面
/// </summary>
public class dspPausePanel : dspShowHidable
{
}
