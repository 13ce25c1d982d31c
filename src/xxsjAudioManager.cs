/*
 * Plays a looping background clip on one AudioSource, and success, error and win clips as
 * one-shots on a second one. StopAllAudio halts both sources. A missing source or clip makes a
 * call do nothing, and PlayBgm also logs a warning in that case.
 */
using UnityEngine;

/// <summary>
/// 所有小游戏的通用音频管理器
/// 提供播放背景音乐和音效的功能
/// </summary>
public class xxsjAudioManager : MonoBehaviour
{
    #region Inspector Fields
    [Header("音源组件")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource sfxSource;
    
    [Header("音频资源")]
    [SerializeField] private AudioClip bgmClip;
    [SerializeField] private AudioClip successClip;
    [SerializeField] private AudioClip errorClip;
    [SerializeField] private AudioClip winClip;
    #endregion

    #region Public Methods
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBgm()
    {
        if (bgmSource == null)
        {
            Debug.LogWarning($"{nameof(xxsjAudioManager)}: bgmSource 未配置");
            return;
        }

        if (bgmClip == null)
        {
            Debug.LogWarning($"{nameof(xxsjAudioManager)}: bgmClip 未配置");
            return;
        }

        // A disabled source cannot play, so it is enabled first.
        if (!bgmSource.enabled)
        {
            bgmSource.enabled = true;
        }

        // Repeated calls while the same clip is playing do not restart it from the beginning.
        if (bgmSource.isPlaying && bgmSource.clip == bgmClip)
        {
            return;
        }

        bgmSource.clip = bgmClip;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    /// <summary>
    /// 播放成功音效
    /// </summary>
    public void PlaySuccessSfx()
    {
        PlaySfx(successClip);
    }

    /// <summary>
    /// 播放错误音效
    /// </summary>
    public void PlayErrorSfx()
    {
        PlaySfx(errorClip);
    }

    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayWinSfx()
    {
        PlaySfx(winClip);
    }

    /// <summary>
    /// 停止所有音频
    /// </summary>
    public void StopAllAudio()
    {
        bgmSource?.Stop();
        sfxSource?.Stop();
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// 播放音效的通用方法
    /// </summary>
    private void PlaySfx(AudioClip clip)
    {
        if (sfxSource == null || clip == null)
        {
            return;
        }

        // PlayOneShot leaves the source's clip untouched and lets effects overlap instead of
        // cutting each other off.
        sfxSource.PlayOneShot(clip);
    }
    #endregion
}
