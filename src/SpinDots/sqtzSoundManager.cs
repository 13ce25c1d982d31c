/*
 * Plays one-shot effects for the two-ball game through a single AudioSource. The clips are
 * assigned in the inspector, and callers reach them as fields of Instance.
 */
using UnityEngine;

namespace SpinDots
{
    /// <summary>
    /// 双球游戏 - 音效管理器
    /// </summary>
    public class sqtzSoundManager : MonoBehaviour
    {
        public static sqtzSoundManager Instance { get; private set; }

        [Header("音效")]
        public AudioClip button;    // 按钮
        public AudioClip rotate;    // 点击转向
        public AudioClip coin;      // 吃到金币
        public AudioClip gameOver;  // 撞上障碍

        private AudioSource audioSource;

        void Awake()
        {
            if (Instance != null && Instance != this)
            {
                Destroy(gameObject);
                return;
            }
            Instance = this;
            audioSource = GetComponent<AudioSource>();
            // Adds a source when the object has none, so PlaySound works without setup in the
            // scene.
            if (audioSource == null) audioSource = gameObject.AddComponent<AudioSource>();
        }

        // 播放一个音效
        public void PlaySound(AudioClip clip)
        {
            // A null clip is ignored, so an unassigned slot plays nothing; PlayOneShot lets
            // several effects overlap.
            if (clip != null && audioSource != null) audioSource.PlayOneShot(clip);
        }

        // 停止所有声音（可重复调用）
        public void CleanupAudio()
        {
            if (audioSource != null) audioSource.Stop();
        }

        void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }
    }
}
