/*
 * Holds one AudioSource and the two clips assigned in the Inspector, and exposes them through
 * read-only properties that match the three arguments AudioManager.Init takes.
 */
using UnityEngine;

namespace EvdeRen
{
    /// <summary>
    /// 音效配置类
    /// </summary>
    public class AudioConfig : MonoBehaviour
    {
        [Header("音效配置")]
        [SerializeField] private AudioSource m_AudioSource;
        
        [Header("音效文件")]
        [SerializeField] private AudioClip m_JumpChargeClip; // 蓄力音效
        [SerializeField] private AudioClip m_LandSuccessClip; // 落地成功音效
        
        public AudioSource AudioSource => m_AudioSource;
        public AudioClip JumpChargeClip => m_JumpChargeClip;
        public AudioClip LandSuccessClip => m_LandSuccessClip;
        
        private void Awake()
        {
            // 确保AudioSource组件存在
            if (m_AudioSource == null)
            {
                // An unassigned field falls back to an AudioSource on the same GameObject, and a
                // source found this way keeps its own settings.
                m_AudioSource = GetComponent<AudioSource>();
            }
            
            if (m_AudioSource == null)
            {
                // Only a source created here is given playOnAwake off and a volume of 0.8.
                m_AudioSource = gameObject.AddComponent<AudioSource>();
                m_AudioSource.playOnAwake = false;
                m_AudioSource.volume = 0.8f; // 默认音量80%
            }
        }
    }
}
