/*
 * Plays looping background music on one AudioSource and click, clear and game-over one-shots on
 * another at sfxVolume. Awake adds any source that was not assigned. A missing clip makes the
 * matching call do nothing.
 */
using UnityEngine;

/// <summary>
/// 数字消消乐音频管理器 - 背景音乐与点击、消除、结束音效。
/// 只在本场景 szxq.unity 中使用。
/// </summary>
public class szxqAudioManager : MonoBehaviour
{
    [Header("音频源")]
    [SerializeField] private AudioSource bgmSource;   // 背景音乐（循环）
    [SerializeField] private AudioSource sfxSource;   // 音效

    [Header("音频资源")]
    [SerializeField] private AudioClip bgmClip;
    [SerializeField] private AudioClip clickClip;
    [SerializeField] private AudioClip clearClip;
    [SerializeField] private AudioClip gameOverClip;

    [Range(0f, 1f)]
    [SerializeField] private float sfxVolume = 0.8f;

    private void Awake()
    {
        // 没有指定音频源时自动添加
        if (bgmSource == null)
        {
            bgmSource = gameObject.AddComponent<AudioSource>();
        }

        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
        }
    }

    public void PlayBgm()
    {
        if (bgmSource == null || bgmClip == null)
        {
            return;
        }

        // Reassigning the clip and calling Play restarts the music from the beginning on every
        // call.
        bgmSource.clip = bgmClip;
        bgmSource.loop = true;
        bgmSource.Play();
    }

    public void PlayClickSfx()
    {
        PlaySfx(clickClip);
    }

    public void PlayClearSfx()
    {
        PlaySfx(clearClip);
    }

    public void PlayGameOverSfx()
    {
        PlaySfx(gameOverClip);
    }

    public void StopAllAudio()
    {
        if (bgmSource != null)
        {
            // Stopping the effects source also cuts any one-shots still playing on it.
            bgmSource.Stop();
        }

        if (sfxSource != null)
        {
            sfxSource.Stop();
        }
    }

    // 未指定的音效不播放
    private void PlaySfx(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
        {
            // PlayOneShot lets effects overlap on the shared source, and sfxVolume scales each
            // shot.
            sfxSource.PlayOneShot(clip, sfxVolume);
        }
    }
}
