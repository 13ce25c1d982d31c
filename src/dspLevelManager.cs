/// <summary>
/// dsp 模板的关卡管理器，与 teltavan 共用 Game.teltavanLevelManager（GameMode 即当前关卡组）
/// </summary>
public class dspLevelManager : Game.teltavanLevelManager
{
}
