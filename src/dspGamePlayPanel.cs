/// <summary>
/// dsp 模板的游戏界面，与 teltavan 共用 Game.teltavanGamePlayPanel
/// </summary>
public class dspGamePlayPanel : Game.teltavanGamePlayPanel
{
}
