/*
 * Stops the game manager and all audio through their singletons, skipping any that is missing,
 * when this object is destroyed, when the application quits, or when ManualCleanup is called.
 */
using UnityEngine;

public class zalnotorSceneCleanup : MonoBehaviour
{
    private void OnDestroy()
    {
        CleanupScene();
    }

    private void OnApplicationQuit()
    {
        CleanupScene();
    }

    private void CleanupScene()
    {
        if (zalnotorGameManager.Instance != null)
        {
            zalnotorGameManager.Instance.StopGame();
        }

        if (zalnotorAudioManager.Instance != null)
        {
            zalnotorAudioManager.Instance.StopAllSounds();
        }

        Debug.Log("指方向场景已清理完成");
    }

    public void ManualCleanup()
    {
        CleanupScene();
    }
}
