/*
 * Plays the charge and landing sounds through one shared AudioSource. It is a plain class with no
 * Unity lifecycle, so Init must be called before the play methods do anything. Before Init and
 * after Destroy, the null checks make every method a no-op. The charge sound loops as the source's
 * own clip, while the landing sound is layered on top as a one-shot.
 */
using UnityEngine;

namespace EvdeRen
{
    /// <summary>
    /// 音效管理器 - 纯C#类，替代MonoBehaviour单例
    /// </summary>
    public class AudioManager
    {
        private AudioSource m_AudioSource;
        private AudioClip m_JumpChargeClip; // 蓄力音效
        private AudioClip m_LandSuccessClip; // 落地成功音效

        /// <summary>
        /// 初始化音效管理器
        /// </summary>
        public void Init(AudioSource audioSource, AudioClip jumpChargeClip, AudioClip landSuccessClip)
        {
            m_AudioSource = audioSource;
            m_JumpChargeClip = jumpChargeClip;
            m_LandSuccessClip = landSuccessClip;
            
            // 确保AudioSource设置正确
            if (m_AudioSource != null)
            {
                // Init overwrites these settings on whatever source it receives, including one
                // already configured elsewhere.
                m_AudioSource.playOnAwake = false;
                m_AudioSource.volume = 0.8f;
            }
        }

        /// <summary>
        /// 销毁音效管理器
        /// </summary>
        public void Destroy()
        {
            m_AudioSource = null;
            m_JumpChargeClip = null;
            m_LandSuccessClip = null;
        }

        /// <summary>
        /// 播放蓄力音效
        /// </summary>
        public void PlayJumpChargeSound()
        {
            if (m_AudioSource != null && m_JumpChargeClip != null)
            {
                // Stopping before the clip is swapped makes each call restart the charge loop from
                // its beginning.
                m_AudioSource.Stop();
                m_AudioSource.clip = m_JumpChargeClip;
                m_AudioSource.loop = true;
                m_AudioSource.Play();
            }
        }

        /// <summary>
        /// 停止蓄力音效
        /// </summary>
        public void StopJumpChargeSound()
        {
            // The clip comparison keeps this from stopping a different clip that was assigned to
            // the same source.
            if (m_AudioSource != null && m_AudioSource.isPlaying && 
                m_AudioSource.clip == m_JumpChargeClip)
            {
                m_AudioSource.Stop();
                // Looping is switched off only here, so the source stays looping if this branch is
                // skipped.
                m_AudioSource.loop = false;
            }
        }

        /// <summary>
        /// 播放落地成功音效
        /// </summary>
        public void PlayLandSuccessSound()
        {
            if (m_AudioSource != null && m_LandSuccessClip != null)
            {
                // PlayOneShot plays over the current clip without replacing it, so a running
                // charge loop keeps going.
                m_AudioSource.PlayOneShot(m_LandSuccessClip);
            }
        }
    }
}
