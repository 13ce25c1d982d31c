/// <summary>
/// 统一UI管理器的界面状态：主菜单或游戏中
/// </summary>
public enum teltavanUIState
{
    MainMenu,
    GamePlay
}
