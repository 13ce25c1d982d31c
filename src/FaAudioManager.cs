/*
 * Keeps one audio object alive across scene loads. In Awake it creates two sources: a looping one
 * for music and one for one-shot effects. Gameplay and UI code reach it through Instance and call
 * the named Play methods. Each of those passes a fixed clip and volume to PlaySound. Music starts
 * in Awake, and other callers can pause or resume it.
 */
using UnityEngine;

public class FaAudioManager : MonoBehaviour
{
    [SerializeField] private AudioClip backgroundMusic;
    [SerializeField] private AudioClip blockClickSound;
    [SerializeField] private AudioClip blockMatchSound;
    private AudioSource musicSource;
    private AudioSource sfxSource;

    public static FaAudioManager Instance { get; private set; }

    /// <summary>
    /// A second copy destroys itself and returns before adding any AudioSource. Only the first
    /// instance owns sources or starts the music.
    /// </summary>
    private void Awake()
    {
        // 单例初始化
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        // 创建音频源
        musicSource = gameObject.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.playOnAwake = false;
        
        sfxSource = gameObject.AddComponent<AudioSource>();
        sfxSource.loop = false;
        sfxSource.playOnAwake = false;
        
        // 播放背景音乐
        PlayBackgroundMusic();
    }

    /// <summary>
    /// Copies destroyed in Awake never match Instance, so only the surviving singleton stops its
    /// effects here.
    /// </summary>
    private void OnDestroy()
    {
        // 如果是单例实例被销毁，停止所有音频
        if (Instance == this && sfxSource != null)
        {
            sfxSource.Stop();
        }
    }

    // 重置状态以便从主场景进入游戏场景时正常工作
    public void ResetState()
    {
        if (sfxSource != null)
        {
            sfxSource.Stop();
        }
    }

    // 播放背景音乐
    public void PlayBackgroundMusic()
    {
        // The isPlaying check stops a repeated call, for example from a later scene, from
        // restarting the track from the beginning.
        if (backgroundMusic != null && musicSource != null && !musicSource.isPlaying)
        {
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }
    
    // 暂停背景音乐
    public void PauseBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }
    
    // 继续背景音乐
    public void ResumeBackgroundMusic()
    {
        if (musicSource != null && !musicSource.isPlaying)
        {
            musicSource.UnPause();
        }
    }
    
    // 播放积木点击音效
    public void PlayBlockClick()
    {
        PlaySound(blockClickSound, 1.0f);
    }
    
    // 播放积木匹配音效
    public void PlayBlockMatch()
    {
        // The match clip plays at 0.3 volume here, while PlayLevelComplete reuses the same clip at
        // full volume.
        PlaySound(blockMatchSound, 0.3f);
    }
    
    // 播放积木掉落音效
    public void PlayBlockDrop()
    {
        // Drops and button clicks reuse the click clip, so these three calls sound the same.
        PlaySound(blockClickSound, 1.0f);
    }

    // 播放关卡完成音效
    public void PlayLevelComplete()
    {
        PlaySound(blockMatchSound, 1.0f);
    }

    // 播放按钮点击音效
    public void PlayButtonClick()
    {
        PlaySound(blockClickSound, 1.0f);
    }
    
    // 播放音效
    private void PlaySound(AudioClip clip, float volume = 1.0f)
    {
        if (clip != null && sfxSource != null)
        {
            sfxSource.PlayOneShot(clip, volume);
        }
    }
}
