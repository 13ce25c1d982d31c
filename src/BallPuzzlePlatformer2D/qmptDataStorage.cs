/*
 * Keeps the mute setting as a singleton: Awake reads it from the PlayerPrefs key qmptMuteMusic,
 * stored as 1 for muted and 0 otherwise, and SaveData writes it back. A change to MuteMusic lasts
 * past the session only after SaveData is called.
 */
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    // 数据存储：保存玩家设置（音乐静音），用 PlayerPrefs 持久化
    public class qmptDataStorage : MonoBehaviour
    {
        public static qmptDataStorage Instance;

        // MuteMusic silences both music and effects (qmptSoundGallery checks it).
        public bool MuteMusic;

        private void Awake()
        {
            // The newest instance wins.
            Instance = this;
            // 读取上次保存的设置
            MuteMusic = PlayerPrefs.GetInt("qmptMuteMusic", 0) == 1;
        }

        // 保存设置
        public void SaveData()
        {
            PlayerPrefs.SetInt("qmptMuteMusic", MuteMusic ? 1 : 0);
            PlayerPrefs.Save();
        }

        private void OnDestroy()
        {
            // Clears the static reference only if a newer instance has not already replaced it.
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
