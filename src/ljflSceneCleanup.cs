/*
 * Clears the trash manager's items when this object is disabled or destroyed or the app is paused,
 * and on resume starts a fresh round if the manager still marks a game as active.
 */
using UnityEngine;

public class ljflSceneCleanup : MonoBehaviour
{
    private void OnDisable()
    {
        CleanupResources();
    }

    private void OnDestroy()
    {
        CleanupResources();
    }

    private void CleanupResources()
    {
        // 清理垃圾游戏管理器
        if (ljflGameManager.instance != null)
        {
            ljflGameManager.instance.ClearAllTrash();
        }
    }

    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            CleanupResources();
        }
        else if (ljflGameManager.instance != null && ljflGameManager.instance.isGameActive)
        {
            // 恢复时重新开始被暂停清空的一局
            ljflGameManager.instance.StartNewGame();
        }
    }
}
