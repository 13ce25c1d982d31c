/// <summary>
/// Panel type that adds nothing to its dspShowHidable base.
/// </summary>
public class dspTutorialPanel : dspShowHidable
{
}
