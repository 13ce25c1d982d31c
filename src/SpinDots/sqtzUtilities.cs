/*
 * Static helpers for UI buttons: one plays the button clip when a sound manager exists, and the
 * other loads a scene by name.
 */
using UnityEngine.SceneManagement;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 通用工具（按钮音效、切换场景）
    /// </summary>
    public static class sqtzUtilities
    {
        // 播放按钮点击音效
        public static void ButtonClickSound()
        {
            if (sqtzSoundManager.Instance != null)
            {
                sqtzSoundManager.Instance.PlaySound(sqtzSoundManager.Instance.button);
            }
        }

        // 切换到指定场景
        public static void GoToScene(string sceneName)
        {
            // Loads in single mode, replacing the current scene.
            SceneManager.LoadScene(sceneName);
        }
    }
}
