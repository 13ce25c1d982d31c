/*
 * Plays looping background music and one-shot effects through two AudioSources. In Start, any
 * source not assigned is created as a child GameObject and flagged, so cleanup destroys only what
 * this component created. Volume fields are pushed onto the sources at Start and by the setters,
 * which clamp them to 0..1. Play methods log a warning instead of playing when their clip or
 * source is missing.
 */
using UnityEngine;

public class elsSoundManager : MonoBehaviour
{
    [Header("音频源")] public AudioSource musicSource;
    public AudioSource sfxSource;

    [Header("音频资源")] public AudioClip backgroundMusic;
    public AudioClip lineClearSound;
    public AudioClip gameOverSound;

    /// <summary>
    /// These values are applied to the sources at Start, overriding whatever volume an assigned
    /// source already had.
    /// </summary>
    [Header("音量设置")] [Range(0, 1)] public float musicVolume = 0.5f;
    [Range(0, 1)] public float sfxVolume = 0.7f;

    // 为了动态创建音频源，添加标志跟踪我们是否创建了它们
    private bool createdDynamicSources = false;
    // 存储创建的游戏对象引用，便于彻底销毁
    private GameObject musicObj;
    private GameObject sfxObj;

    private void Start()
    {
        // 如果没有设置音频源，创建默认的
        if (musicSource == null)
        {
            musicObj = new GameObject("BackgroundMusic");
            musicObj.transform.parent = transform;
            musicSource = musicObj.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.volume = musicVolume;
            // Marks the sources this component created, so cleanup destroys only its own objects
            // and never Inspector-assigned ones.
            createdDynamicSources = true;
        }
        
        // 同样地，如果没有设置SFX音频源，创建默认的
        if (sfxSource == null)
        {
            sfxObj = new GameObject("SFX");
            sfxObj.transform.parent = transform;
            sfxSource = sfxObj.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.volume = sfxVolume;
            createdDynamicSources = true;
        }
        
        // 确保音量正确
        musicSource.volume = musicVolume;
        sfxSource.volume = sfxVolume;
    }
    
    private void OnDestroy()
    {
        // 清理资源
        StopAndCleanupAudio();
    }
    
    // 停止并清理音频资源
    private void StopAndCleanupAudio()
    {
        // 停止播放
        StopBackgroundMusic();
        if (sfxSource != null && sfxSource.isPlaying)
        {
            sfxSource.Stop();
        }
        
        // 如果是我们创建的游戏对象，彻底销毁它们
        if (createdDynamicSources)
        {
            if (musicObj != null)
            {
                Destroy(musicObj);
            }
            
            if (sfxObj != null)
            {
                Destroy(sfxObj);
            }
        }
        
        // 清空引用
        musicSource = null;
        // After this, play calls only log warnings and StopBackgroundMusic does nothing.
        sfxSource = null;
    }
    
    // 播放背景音乐
    public void PlayBackgroundMusic()
    {
        if (backgroundMusic != null && musicSource != null)
        {
            // Calling this at every new game keeps the track running instead of restarting it.
            if (!musicSource.isPlaying || musicSource.clip != backgroundMusic)
            {
                musicSource.clip = backgroundMusic;
                musicSource.Play();
            }
        }
        else
        {
            Debug.LogWarning("背景音乐或音频源未设置！");
        }
    }
    
    // 停止背景音乐
    public void StopBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }
    
    // 播放消行音效
    public void PlayLineClearSound()
    {
        if (lineClearSound != null && sfxSource != null)
        {
            // PlayOneShot lets effects overlap on one source without replacing its clip.
            sfxSource.PlayOneShot(lineClearSound);
        }
        else
        {
            Debug.LogWarning("消行音效或音频源未设置！");
        }
    }
    
    // 播放游戏结束音效
    public void PlayGameOverSound()
    {
        if (gameOverSound != null && sfxSource != null)
        {
            sfxSource.PlayOneShot(gameOverSound);
        }
        else
        {
            Debug.LogWarning("游戏结束音效或音频源未设置！");
        }
    }
    
    // 设置背景音乐音量
    public void SetMusicVolume(float volume)
    {
        // Inputs outside 0..1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }
    }
    
    // 设置音效音量
    public void SetSfxVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        if (sfxSource != null)
        {
            sfxSource.volume = sfxVolume;
        }
    }
}
