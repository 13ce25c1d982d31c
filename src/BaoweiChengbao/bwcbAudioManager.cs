/*
 * Plays a looping background track and one-shot sound effects through two AudioSource references
 * set in the Inspector. Game code calls PlayBgm and StopBgm for the music and three named methods
 * for effects. Each effect method passes its clip to PlaySfx, which plays it on the shared effects
 * source. Every method returns quietly when the source or clip it needs is unassigned.
 */
using UnityEngine;

namespace BaoweiChengbao
{
    /// <summary>
    /// 音频管理器
    /// - 负责播放背景音乐（循环）
    /// - 负责播放单次音效（按钮、怪兽消灭、游戏失败）
    /// 说明：所有 AudioClip 都通过 Inspector 拖拽赋值，符合项目“通过引用而非 Resources 加载”的规范
    /// </summary>
    public class bwcbAudioManager : MonoBehaviour
    {
        [Header("音源组件")]
        [Tooltip("用于播放背景音乐的 AudioSource（开启 Loop）")]
        public AudioSource bgmSource;

        [Tooltip("用于播放音效的 AudioSource（不需要 Loop）")]
        public AudioSource sfxSource;

        [Header("音频剪辑")]
        [Tooltip("背景音乐剪辑")]
        public AudioClip bgmClip;

        [Tooltip("按钮点击音效剪辑")]
        public AudioClip buttonClickClip;

        [Tooltip("消灭怪兽音效剪辑")]
        public AudioClip killMonsterClip;

        [Tooltip("游戏失败音效剪辑")]
        public AudioClip gameOverClip;

        /// <summary>
        /// 播放背景音乐
        /// </summary>
        public void PlayBgm()
        {
            if (bgmSource == null || bgmClip == null)
            {
                return;
            }

            // Assigning the clip does not restart anything. The isPlaying check below decides
            // whether Play is called, so calling PlayBgm again does not restart a track that is
            // already playing.
            if (bgmSource.clip != bgmClip)
            {
                bgmSource.clip = bgmClip;
            }

            if (!bgmSource.isPlaying)
            {
                // Looping is set here in code, so the track repeats even if the source was not set
                // to loop in the Inspector.
                bgmSource.loop = true;
                bgmSource.Play();
            }
        }

        /// <summary>
        /// 停止背景音乐
        /// </summary>
        public void StopBgm()
        {
            if (bgmSource != null && bgmSource.isPlaying)
            {
                bgmSource.Stop();
            }
        }

        /// <summary>
        /// 播放按钮点击音效
        /// </summary>
        public void PlayButtonClick()
        {
            PlaySfx(buttonClickClip);
        }

        /// <summary>
        /// 播放怪兽被消灭音效
        /// </summary>
        public void PlayKillMonster()
        {
            PlaySfx(killMonsterClip);
        }

        /// <summary>
        /// 播放游戏失败音效
        /// </summary>
        public void PlayGameOver()
        {
            PlaySfx(gameOverClip);
        }

        /// <summary>
        /// 通用的单次音效播放方法
        /// </summary>
        private void PlaySfx(AudioClip clip)
        {
            if (sfxSource == null || clip == null)
            {
                return;
            }

            // PlayOneShot lets several effects overlap on the one source without cutting each
            // other off or replacing its clip.
            sfxSource.PlayOneShot(clip);
        }

        /// <summary>
        /// Stopping on disable means the track does not keep playing once this manager is turned
        /// off or its scene unloads.
        /// </summary>
        private void OnDisable()
        {
            // 场景退出或脚本禁用时，停止背景音乐
            StopBgm();
        }
    }
}
