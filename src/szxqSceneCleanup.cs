/*
 * Stops szxqGameManager and the audio manager when its scene unloads or when this component is
 * disabled or destroyed. It then asks the engine to unload unused assets and run garbage
 * collection. The _hasCleaned flag means this happens once, whichever of the three triggers comes
 * first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 公共场景退出清理组件。
/// 挂在类似 SceneCleanup 的物体上，负责在退出 szxq.unity 时停止游戏协程、清理运行时生成的棋子，并停止音频。
/// </summary>
public class szxqSceneCleanup : MonoBehaviour
{
    [Header("管理器引用")]
    [SerializeField] private szxqGameManager gameManager;
    [SerializeField] private szxqAudioManager audioManager;

    private bool _hasCleaned;

    private void OnEnable()
    {
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        PerformCleanup(); // 确保禁用时也能被清理（防止未通过卸载事件退出）
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        PerformCleanup();
    }

    /// <summary>
    /// sceneUnloaded fires for every scene, so only the unload of this object's own scene triggers
    /// cleanup.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        if (scene == gameObject.scene)
        {
            PerformCleanup();
        }
    }

    private void PerformCleanup()
    {
        // _hasCleaned is never reset, so re-enabling the component does not allow a second
        // cleanup.
        if (_hasCleaned)
        {
            return;
        }

        // 停止 szxq 内部的协程与运行时对象，同时停止所有音频。
        gameManager?.CleanupRuntime();

        audioManager?.StopAllAudio();

        // 释放本场景可能存在的多余资源引用。
        Resources.UnloadUnusedAssets();
        System.GC.Collect();

        _hasCleaned = true;
    }
}
