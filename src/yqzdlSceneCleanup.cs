/*
 * Stops the round, all sounds and its own coroutines whenever its scene unloads, it is destroyed,
 * the application quits, or ReturnToMainScene is called before the main scene loads. CleanupScene
 * can run several times in a row, and the manager calls check for live instances first.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class yqzdlSceneCleanup : MonoBehaviour
{
    public static yqzdlSceneCleanup Instance { get; private set; }

    private string mainSceneName = "MainScene";

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    /// <summary>
    /// Scenes are matched by name, so only the unload of this object's own scene triggers cleanup.
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        if (scene.name == gameObject.scene.name)
        {
            CleanupScene();
        }
    }

    private void CleanupScene()
    {
        if (yqzdlGameManager.Instance != null)
        {
            yqzdlGameManager.Instance.StopGame();
        }

        if (yqzdlAudioManager.Instance != null)
        {
            yqzdlAudioManager.Instance.StopAllSounds();
        }

        StopAllCoroutines();
    }

    public void ReturnToMainScene()
    {
        CleanupScene();
        SceneManager.LoadScene(mainSceneName);
    }

    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;

        CleanupScene();

        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void OnApplicationQuit()
    {
        CleanupScene();
    }
}
