using UnityEngine;

namespace TeldaVel.DrawingAndColoring.Logic
{
    /// <summary>
    /// 音乐和音效的音源（跨场景保留）：第一个 AudioSource 放音乐，第二个放音效
    /// Music and sound-effect sources, kept across scenes: the first AudioSource plays music, the second effects
    /// </summary>
    public class AudioSources : MonoBehaviour
    {
        public static AudioSources instance;

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
            }
            else
            {
                Destroy(gameObject);
            }
        }

        public AudioSource MusicAudioSource()
        {
            var sources = GetComponents<AudioSource>();
            return sources.Length > 0 ? sources[0] : null;
        }

        public AudioSource SFXAudioSource()
        {
            var sources = GetComponents<AudioSource>();
            return sources.Length > 1 ? sources[1] : null;
        }
    }
}
