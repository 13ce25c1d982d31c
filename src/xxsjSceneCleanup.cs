/*
 * Runs game and audio teardown once, on whichever comes first: this component being disabled,
 * being destroyed, or its own scene unloading. After the first run, _hasCleaned makes every later
 * call a no-op.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 控制场景运行时资源的释放流程，确保切换场景后不会残留额外对象（如星星预制体）。
/// 将本脚本挂载在当前场景的管理器对象上即可。
/// </summary>
public class xxsjSceneCleanup : MonoBehaviour
{
    [SerializeField]
    private xxsjGameManager gameManager;

    [SerializeField]
    private xxsjAudioManager audioManager;

    private bool _hasCleaned;

    private void OnEnable()
    {
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        PerformCleanup();
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        PerformCleanup();
    }

    private void OnSceneUnloaded(Scene scene)
    {
        // Unload events for other scenes are ignored.
        if (scene == gameObject.scene)
        {
            PerformCleanup();
        }
    }

    private void PerformCleanup()
    {
        // Disable and destroy both arrive when the scene closes, so the second call returns here.
        if (_hasCleaned)
        {
            return;
        }

        gameManager?.CleanupRuntime();
        audioManager?.StopAllAudio();

        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        _hasCleaned = true;
    }
}
