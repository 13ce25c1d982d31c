/*
 * A sound manager that plays clips by name through one static instance. Awake registers the
 * instance, indexes the inspector's clip array by clip name and sets up two AudioSources: one for
 * one-shot effects and one for looping music. The static play methods first turn a logical name
 * such as "BalloonPop" into a clip name through a mapping table, then look that clip up in the
 * index. Every static method does nothing until Awake has run, and again after OnDestroy clears
 * the instance.
 */
using UnityEngine;
using System.Collections.Generic;

namespace BalloonPuzzle2D
{

public class telvevanSoundGallery : MonoBehaviour
{
    [Header("音效设置")]
    public AudioClip[] sounds;
    /// <summary>
    /// Keyed by clip name; a repeated name gets its array index appended, so the key stays unique.
    /// </summary>
    public Dictionary<string, AudioClip> SoundList;

    [Header("音效名称映射（逻辑名 -> 实际音频名）")]
    [Tooltip("将代码中的逻辑音效名映射到实际的音频文件名")]
    public string gameMusic = "bj17";
    public string balloonAttach = "button";
    public string balloonPop = "爆炸音效";
    /// <summary>
    /// balloonPop and cubeSmash default to the same clip name, so both logical names play one clip.
    /// </summary>
    public string cubeSmash = "爆炸音效";
    public string winSound = "rewarded";
    public string loseSound = "游戏结束蜂鸣声";

    [Header("音频组件")]
    [Tooltip("用于播放音效的 AudioSource")]
    private AudioSource m_SfxAudioSource;
    [Tooltip("用于播放背景音乐的 AudioSource（循环播放）")]
    private AudioSource m_MusicAudioSource;

    [Header("音量设置")]
    [Range(0, 1), Tooltip("背景音乐音量")]
    public float musicVolume = 0.5f;
    [Range(0, 1), Tooltip("音效音量")]
    public float sfxVolume = 1f;

    /// <summary>
    /// Each Awake overwrites this, so with several instances the one that woke last is the one
    /// used.
    /// </summary>
    public static telvevanSoundGallery MainSoundGallery;

    // 音效名称映射字典
    private Dictionary<string, string> soundNameMapping;
    
    /// <summary>
    /// The mapping and the clip index are built before the audio sources, and the static methods
    /// need all three in place.
    /// </summary>
    void Awake()
    {
        
        // 初始化单例
        MainSoundGallery = this;
        
        // 初始化音效名称映射
        InitializeSoundNameMapping();
        
        // 初始化音效字典
        SoundList = new Dictionary<string, AudioClip>();
        for (int i = 0; i < sounds.Length; i++)
        {
            // Empty array slots are skipped, so they never become keys.
            if (sounds[i] == null) continue;
            string soundName = sounds[i].name;
            // Example: clips named "pop" at indices 2 and 5 give the keys "pop" and "pop5", so the
            // second can only be reached as "pop5".
            if (SoundList.ContainsKey(soundName)) soundName += i.ToString();
            SoundList.Add(soundName, sounds[i]);
        }
        
        // 初始化音频组件
        InitializeAudioSources();
    }

    /// <summary>
    /// 初始化音效名称映射表
    /// </summary>
    private void InitializeSoundNameMapping()
    {
        soundNameMapping = new Dictionary<string, string>
        {
            { "GameMusic", gameMusic },
            { "BalloonAttach", balloonAttach },
            { "BalloonPop", balloonPop },
            { "CubeSmash", cubeSmash },
            { "WinSound", winSound },
            { "LoseSound", loseSound }
        };
    }

    /// <summary>
    /// 初始化音频组件
    /// </summary>
    private void InitializeAudioSources()
    {
        // 获取或创建 AudioSource 组件
        AudioSource[] sources = GetComponents<AudioSource>();
        
        // AudioSources already on the object are reused: the first becomes the effects source and
        // the second the music source, and new ones are added only to make up two.
        if (sources.Length == 0)
        {
            // 没有 AudioSource，创建两个
            m_SfxAudioSource = gameObject.AddComponent<AudioSource>();
            m_MusicAudioSource = gameObject.AddComponent<AudioSource>();
        }
        else if (sources.Length == 1)
        {
            // 只有一个 AudioSource，另一个需要创建
            m_SfxAudioSource = sources[0];
            m_MusicAudioSource = gameObject.AddComponent<AudioSource>();
        }
        else
        {
            // 已有两个或更多
            m_SfxAudioSource = sources[0];
            m_MusicAudioSource = sources[1];
        }

        // 配置 AudioSource
        m_SfxAudioSource.loop = false;
        m_SfxAudioSource.playOnAwake = false;
        // The inspector volumes are applied here once; after that only SetSfxVolume and
        // SetMusicVolume change them.
        m_SfxAudioSource.volume = sfxVolume;

        m_MusicAudioSource.loop = true;
        m_MusicAudioSource.playOnAwake = false;
        m_MusicAudioSource.volume = musicVolume;
    }

    /// <summary>
    /// 播放音效（在 SfxAudioSource 上）
    /// </summary>
    /// <param name="soundName">音效名称（逻辑名）</param>
    public static void PlaySound(string soundName)
    {
        // No instance means no sound: the call returns without an error.
        if (MainSoundGallery == null)
        {
            return;
        }

        string actualSoundName = MainSoundGallery.GetActualSoundName(soundName);
        // Names with no matching clip are ignored. PlayOneShot lets effects overlap instead of
        // cutting each other off.
        if (MainSoundGallery.SoundList.ContainsKey(actualSoundName))
        {
            // 使用 SfxAudioSource 播放音效
            MainSoundGallery.m_SfxAudioSource.PlayOneShot(MainSoundGallery.SoundList[actualSoundName]);
        }
    }

    /// <summary>
    /// 播放背景音乐（循环播放，在 MusicAudioSource 上）
    /// </summary>
    /// <param name="musicName">音乐名称（逻辑名）</param>
    public static void PlayBackgroundMusic(string musicName)
    {
        if (MainSoundGallery == null)
        {
            return;
        }

        string actualMusicName = MainSoundGallery.GetActualSoundName(musicName);
        
        if (MainSoundGallery.SoundList.ContainsKey(actualMusicName))
        {
            AudioClip musicClip = MainSoundGallery.SoundList[actualMusicName];
            
            // 如果已经在播放相同的音乐，不重新开始
            if (MainSoundGallery.m_MusicAudioSource.clip == musicClip && 
                MainSoundGallery.m_MusicAudioSource.isPlaying)
            {
                return;
            }
            
            // 设置新背景音乐
            MainSoundGallery.m_MusicAudioSource.clip = musicClip;
            // Play starts the clip from its beginning; this is reached for a new clip, or for the
            // same clip if it was stopped.
            MainSoundGallery.m_MusicAudioSource.Play();
        }
    }

    /// <summary>
    /// 获取实际的音效名称（通过映射表）
    /// </summary>
    /// <param name="logicalName">逻辑名称</param>
    /// <returns>实际的音频文件名</returns>
    private string GetActualSoundName(string logicalName)
    {
        // An unmapped name is returned unchanged, so callers can also pass a raw clip name
        // directly.
        if (soundNameMapping != null && soundNameMapping.ContainsKey(logicalName))
        {
            return soundNameMapping[logicalName];
        }
        return logicalName; // 如果没有映射，直接返回原名称
    }

    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public static void StopBackgroundMusic()
    {
        if (MainSoundGallery != null && MainSoundGallery.m_MusicAudioSource != null)
        {
            MainSoundGallery.m_MusicAudioSource.Stop();
        }
    }

    /// <summary>
    /// 设置背景音乐音量
    /// </summary>
    /// <param name="volume">音量（0-1）</param>
    public static void SetMusicVolume(float volume)
    {
        if (MainSoundGallery != null && MainSoundGallery.m_MusicAudioSource != null)
        {
            // Clamp01 keeps the value within 0 to 1: 1.5 becomes 1 and -0.2 becomes 0. The
            // musicVolume field itself is left unchanged.
            MainSoundGallery.m_MusicAudioSource.volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音量（0-1）</param>
    public static void SetSfxVolume(float volume)
    {
        if (MainSoundGallery != null && MainSoundGallery.m_SfxAudioSource != null)
        {
            MainSoundGallery.m_SfxAudioSource.volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    void OnDestroy()
    {
        // 停止并清理所有音频
        StopBackgroundMusic();
        
        // Every AudioSource on the object is stopped and loses its clip, including any beyond the
        // two this class uses.
        AudioSource[] sources = GetComponents<AudioSource>();
        foreach (AudioSource source in sources)
        {
            if (source != null)
            {
                source.Stop();
                source.clip = null;
            }
        }
        
        // 清除单例引用
        if (MainSoundGallery == this)
        {
            MainSoundGallery = null;
        }
    }
}
}
