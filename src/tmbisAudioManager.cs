/*
 * Plays one looping background track on one source and short effects on another. Every effect
 * method goes through PlaySfx, which silently skips when the source or clip is unassigned, while
 * PlayBgm logs a warning instead. StopAllAudio halts both sources.
 */
using UnityEngine;

/// <summary>
/// 音频管理器
/// </summary>
public class tmbisAudioManager : MonoBehaviour
{
    [Header("音源组件")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("音频资源")]
    [SerializeField] private AudioClip bgmClip;
    [SerializeField] private AudioClip winClip;
    [SerializeField] private AudioClip successClickClip;
    [SerializeField] private AudioClip errorClip;

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBgm()
    {
        if (bgmSource == null)
        {
            Debug.LogWarning("tmbisAudioManager: bgmSource 未配置");
            return;
        }

        if (bgmClip == null)
        {
            Debug.LogWarning("tmbisAudioManager: bgmClip 未配置");
            return;
        }

        // Returns early so that a repeated call while the same clip is already playing does not
        // restart it from the beginning; a different clip or a stopped source falls through and is
        // replaced.
        if (bgmSource.isPlaying && bgmSource.clip == bgmClip)
        {
            return;
        }

        bgmSource.clip = bgmClip;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayWinSfx()
    {
        PlaySfx(winClip);
    }

    /// <summary>
    /// 播放成功点击音效
    /// </summary>
    public void PlaySuccessClickSfx()
    {
        if (successClickClip != null)
        {
            PlaySfx(successClickClip);
        }
    }

    /// <summary>
    /// 播放错误音效
    /// </summary>
    public void PlayErrorSfx()
    {
        PlaySfx(errorClip);
    }

    /// <summary>
    /// 停止所有音频
    /// </summary>
    public void StopAllAudio()
    {
        bgmSource?.Stop();
        sfxSource?.Stop();
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    private void PlaySfx(AudioClip clip)
    {
        if (sfxSource == null || clip == null)
        {
            return;
        }

        // PlayOneShot layers each clip on the same source, so rapid calls overlap rather than cut
        // each other off.
        sfxSource.PlayOneShot(clip);
    }
}
