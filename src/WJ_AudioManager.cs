/*
 * Keeps one audio manager per scene. The first instance wins, fills in any missing AudioSources
 * and loads the looping background clip, but does not start it. ResumeBackgroundMusic starts or
 * continues that clip, PauseBackgroundMusic holds its position, and sound effects play as
 * one-shots through one shared source.
 */
using UnityEngine;

/// <summary>
/// 跑酷音频管理器：背景音乐（菜单暂停、游戏中恢复）、金币与失败音效
/// </summary>
public class WJ_AudioManager : MonoBehaviour
{
    // 单例实例
    public static WJ_AudioManager Instance { get; private set; }

    [Header("音频源")]
    public AudioSource musicSource;   // 背景音乐
    public AudioSource sfxSource;     // 音效

    [Header("音频资源")]
    public AudioClip backgroundMusic;
    public AudioClip coinSound;
    public AudioClip gameOverSound;

    [Range(0f, 1f)]
    public float sfxVolume = 0.8f;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // The return stops a duplicate from adding AudioSources to an object that is being
            // destroyed.
            Destroy(gameObject);
            return;
        }

        // 没有指定音频源时自动添加
        if (musicSource == null)
        {
            musicSource = gameObject.AddComponent<AudioSource>();
        }
        if (sfxSource == null)
        {
            sfxSource = gameObject.AddComponent<AudioSource>();
        }
        musicSource.clip = backgroundMusic;
        musicSource.loop = true;
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PauseBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }

    // 第一次恢复时开始播放
    public void ResumeBackgroundMusic()
    {
        if (musicSource == null || musicSource.clip == null || musicSource.isPlaying)
        {
            return;
        }
        // A paused clip keeps a non-zero time and is continued; a clip that never played has time
        // 0 and is started from the beginning.
        if (musicSource.time > 0f)
        {
            musicSource.UnPause();
        }
        else
        {
            musicSource.Play();
        }
    }

    public void PlayCoinSound()
    {
        PlaySound(coinSound);
    }

    public void PlayGameOverSound()
    {
        PlaySound(gameOverSound);
    }

    // 未指定的音效不播放
    private void PlaySound(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
        {
            // sfxVolume scales the level of sfxSource, so 0.8 plays at 80% of that source's
            // volume.
            sfxSource.PlayOneShot(clip, sfxVolume);
        }
    }
}
