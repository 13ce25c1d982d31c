using UnityEngine;

/// <summary>
/// 插针游戏管理器 - PinHead 按对象名 "JfGameManager" 找到它, 两个针头相碰时结束游戏
/// The pins ride the cows of the disc game here, so the round that ends is NiGameManager's.
/// </summary>
public class JfGameManager : MonoBehaviour
{
    public void GameOver()
    {
        // 针头相碰: 清除连击并结束游戏
        NiGameManager.Instance.ResetCombo();
        NiGameManager.Instance.GameOver();
    }
}
