/// <summary>
/// 游戏状态（全局枚举，jxqCameraController 以 global::GameState 引用）
/// </summary>
public enum GameState
{
    Prepare,   // 准备：等待开始
    Playing,   // 游戏中
    GameOver   // 游戏结束
}
