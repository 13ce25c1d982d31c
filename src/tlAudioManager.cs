/*
 * Plays sound effects and background music through two AudioSources, creating child objects for
 * any that aren't assigned. Effects play as one-shots on the sfx source at masterVolume times
 * sfxVolume, and music loops on the bgm source at masterVolume times 0.3. The volume setters clamp
 * to 0..1 and reapply both sources, and mute toggles both sources without changing their volumes.
 */
using UnityEngine;

public class tlAudioManager : MonoBehaviour
{
    [Header("音效设置")]
    public AudioClip successSound;
    public AudioClip failSound;
    public AudioClip rimHitSound;
    public AudioClip ballBounceSound;
    public AudioClip shootSound;
    public AudioClip gameOverSound;
    
    [Header("音量控制")]
    [Range(0f, 1f)]
    public float masterVolume = 1f;
    [Range(0f, 1f)]
    public float sfxVolume = 0.8f;
    
    [Header("音频源")]
    public AudioSource sfxAudioSource;
    public AudioSource bgmAudioSource;
    
    public static tlAudioManager Instance;
    
    private void Awake()
    {
        // The newest instance wins: an existing one has its whole GameObject destroyed, and
        // Instance is replaced.
        if (Instance != null && Instance != this)
        {
            Destroy(Instance.gameObject);
        }
        Instance = this;
        
        InitializeAudioSources();
    }
    
    private void Start()
    {
        UpdateVolume();
    }
    
    private void InitializeAudioSources()
    {
        if (sfxAudioSource == null)
        {
            GameObject sfxGO = new GameObject("SFX AudioSource");
            sfxGO.transform.SetParent(transform);
            sfxAudioSource = sfxGO.AddComponent<AudioSource>();
        }
        
        if (sfxAudioSource != null)
        {
            sfxAudioSource.playOnAwake = false;
            sfxAudioSource.loop = false;
            // This is only a starting value. Start's UpdateVolume replaces it with master times
            // sfx, so 1 × 0.8 gives 0.8 and 0.5 × 0.8 gives 0.4.
            sfxAudioSource.volume = sfxVolume;
        }
        
        if (bgmAudioSource == null)
        {
            GameObject bgmGO = new GameObject("BGM AudioSource");
            bgmGO.transform.SetParent(transform);
            bgmAudioSource = bgmGO.AddComponent<AudioSource>();
        }
        
        if (bgmAudioSource != null)
        {
            bgmAudioSource.playOnAwake = false;
            bgmAudioSource.loop = true;
            // Music runs at 30% of master volume, and UpdateVolume and PlayBGM keep that ratio.
            bgmAudioSource.volume = 0.3f;
        }
    }
    
    #region 音效播放方法
    
    public void PlaySuccessSound()
    {
        PlaySFX(successSound);
    }
    
    public void PlayFailSound()
    {
        PlaySFX(failSound);
    }
    
    public void PlayRimHitSound()
    {
        PlaySFX(rimHitSound);
    }
    
    public void PlayBallBounceSound()
    {
        PlaySFX(ballBounceSound);
    }
    
    public void PlayShootSound()
    {
        PlaySFX(shootSound);
    }
    
    public void PlayGameOverSound()
    {
        PlaySFX(gameOverSound);
    }
    
    #endregion
    
    #region 核心播放功能
    
    public void PlaySFX(AudioClip clip, float volumeScale = 1f)
    {
        if (clip == null || sfxAudioSource == null)
            return;
        
        // One-shot volume is a scale on top of the source volume, which already holds master times
        // sfx, so only the per-call scale is passed here.
        sfxAudioSource.PlayOneShot(clip, volumeScale);
    }
    
    public void PlayBGM(AudioClip clip, bool loop = true)
    {
        if (clip == null || bgmAudioSource == null)
            return;
        
        // Replaces any current track and starts the new clip from its beginning, with loop as
        // given.
        bgmAudioSource.Stop();
        bgmAudioSource.clip = clip;
        bgmAudioSource.loop = loop;
        bgmAudioSource.volume = masterVolume * 0.3f;
        bgmAudioSource.Play();
    }
    
    public void StopBGM()
    {
        if (bgmAudioSource != null)
        {
            bgmAudioSource.Stop();
        }
    }
    
    public void PauseBGM()
    {
        if (bgmAudioSource != null)
        {
            // Pause keeps the playback position for ResumeBGM, whereas StopBGM rewinds it.
            bgmAudioSource.Pause();
        }
    }
    
    public void ResumeBGM()
    {
        if (bgmAudioSource != null)
        {
            bgmAudioSource.UnPause();
        }
    }
    
    #endregion
    
    #region 音量控制方法
    
    public void SetMasterVolume(float volume)
    {
        // Values outside 0..1 are clamped, so 1.5 becomes 1 and -0.2 becomes 0.
        masterVolume = Mathf.Clamp01(volume);
        UpdateVolume();
    }
    
    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        UpdateVolume();
    }
    
    private void UpdateVolume()
    {
        if (sfxAudioSource != null)
        {
            // Master 0.5 and sfx 0.8 give 0.4 here and 0.15 for music, and one-shot scales
            // multiply on top of that.
            sfxAudioSource.volume = masterVolume * sfxVolume;
        }
        
        if (bgmAudioSource != null)
        {
            bgmAudioSource.volume = masterVolume * 0.3f;
        }
    }
    
    public void SetMute(bool mute)
    {
        if (sfxAudioSource != null)
        {
            // Mute leaves the volumes alone, so unmuting restores the previous levels.
            sfxAudioSource.mute = mute;
        }
        if (bgmAudioSource != null)
        {
            bgmAudioSource.mute = mute;
        }
    }
    
    #endregion
    
    #region 状态查询方法
    
    public bool IsSFXPlaying()
    {
        return sfxAudioSource != null && sfxAudioSource.isPlaying;
    }
    
    public bool IsBGMPlaying()
    {
        return bgmAudioSource != null && bgmAudioSource.isPlaying;
    }
    
    #endregion
    
    private void OnDestroy()
    {
        // Only the current owner clears Instance, so destroying a replaced copy doesn't null out
        // the newer one.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
