/*
 * Loads scenes by name to start the game or return to the main scene, and quits the application.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class renririxSceneLoader : MonoBehaviour
{
    // 启动游戏：跳转到游戏场景
    public void LoadRenririxGame()
    {
        SceneManager.LoadScene("renririxMainGame"); // 加载游戏场景
    }

    // 返回主界面：跳转到主界面场景
    public void LoadMainScene()
    {
        // Before leaving for the main scene, let the game manager clean up its scene; this is
        // skipped when no instance exists.
        if (renririxGameManager.Instance != null)
        {
            renririxGameManager.Instance.CleanupScene();
        }
        SceneManager.LoadScene("MainScene");
    }

    // 退出游戏：仅在打包后生效（编辑器中无效果）
    public void QuitGame()
    {
        Application.Quit(); // 退出应用程序
    }
}
