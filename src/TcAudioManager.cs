/*
 * Holds a looping music source and an effects source, creating either one when it is not assigned.
 * It exposes one method per game event, and each plays its clip as a one-shot on the effects
 * source.
 */
using UnityEngine;

/// <summary>
/// 逃出去音效管理器 - 背景音乐与射击、得分、失败、按钮音效
/// </summary>
public class TcAudioManager : MonoBehaviour
{
    [Header("音源")]
    public AudioSource musicSource;   // 背景音乐（循环）
    public AudioSource sfxSource;     // 音效

    [Header("音频")]
    public AudioClip backgroundMusic;
    public AudioClip shootSound;
    public AudioClip scoreSound;
    public AudioClip failSound;
    public AudioClip buttonClickSound;

    private void Awake()
    {
        if (musicSource == null) musicSource = gameObject.AddComponent<AudioSource>();
        if (sfxSource == null) sfxSource = gameObject.AddComponent<AudioSource>();
        // Looping is forced here, even on a source assigned in the inspector.
        musicSource.loop = true;
    }

    public void PlayBackgroundMusic()
    {
        // Returns while music is already playing, so repeated calls do not restart the track.
        if (backgroundMusic == null || musicSource.isPlaying) return;
        musicSource.clip = backgroundMusic;
        musicSource.Play();
    }

    public void PlayShootSound() { PlaySound(shootSound); }
    public void PlayScoreSound() { PlaySound(scoreSound); }
    public void PlayFailSound() { PlaySound(failSound); }
    public void PlayButtonClickSound() { PlaySound(buttonClickSound); }

    public void StopAllAudio()
    {
        if (musicSource != null) musicSource.Stop();
        if (sfxSource != null) sfxSource.Stop();
    }

    private void PlaySound(AudioClip clip)
    {
        // Missing clips are skipped silently.
        if (clip != null && sfxSource != null) sfxSource.PlayOneShot(clip);
    }
}
