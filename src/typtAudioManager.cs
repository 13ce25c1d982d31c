/*
 * Plays looping background music on one AudioSource and one-shot effects on another. Effects can
 * overlap each other and the music without interrupting it. Every method returns quietly when its
 * source or clip is not assigned, and StopAllAudio stops both sources.
 */
using UnityEngine;

/// <summary>
/// 游戏音频管理器。
/// - BGM：循环播放
/// - 音效：胜利、失败、跳跃
/// </summary>
public class typtAudioManager : MonoBehaviour
{
    [Header("音源组件")]
    [SerializeField] private AudioSource bgmSource;
    [SerializeField] private AudioSource sfxSource;

    [Header("音频资源")]
    [SerializeField] private AudioClip bgmClip;
    [SerializeField] private AudioClip winClip;
    [SerializeField] private AudioClip failClip;
    [SerializeField] private AudioClip jumpClip;

    /// <summary>
    /// 播放背景音乐（如果当前已经播放同一首BGM，则保持原样，不会从头开始）
    /// </summary>
    public void PlayBgm()
    {
        if (bgmSource == null || bgmClip == null)
        {
            return;
        }

        // Returns early only when this exact clip is already playing. A different clip, or the
        // same one stopped, gets reassigned, set to loop and restarted from the beginning.
        if (bgmSource.isPlaying && bgmSource.clip == bgmClip)
        {
            // 已经在播放同一首背景音乐，不重复 Play，避免重头开始
            return;
        }

        bgmSource.clip = bgmClip;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBgm()
    {
        if (bgmSource != null)
        {
            bgmSource.Stop();
        }
    }

    /// <summary>
    /// 播放胜利音效
    /// </summary>
    public void PlayWinSfx()
    {
        PlaySfx(winClip);
    }

    /// <summary>
    /// 播放失败音效
    /// </summary>
    public void PlayFailSfx()
    {
        PlaySfx(failClip);
    }

    /// <summary>
    /// 播放跳跃音效
    /// </summary>
    public void PlayJumpSfx()
    {
        PlaySfx(jumpClip);
    }

    /// <summary>
    /// PlayOneShot lets several effects sound at once on sfxSource, since a new effect does not cut
    /// off one still playing.
    /// </summary>
    private void PlaySfx(AudioClip clip)
    {
        if (sfxSource == null || clip == null)
        {
            return;
        }

        sfxSource.PlayOneShot(clip);
    }
    /// <summary>
    /// 停止所有音频（用于场景退出时的公共清理）。
    /// </summary>
    public void StopAllAudio()
    {
        // Stopping sfxSource also halts one-shot effects still playing on it.
        if (bgmSource != null)
        {
            bgmSource.Stop();
        }

        if (sfxSource != null)
        {
            sfxSource.Stop();
        }
    }
}
