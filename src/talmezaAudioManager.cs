/*
 * Plays the game's sound effects: jump, game-over, score and plain coin clips go through one 2D
 * AudioSource on this object with PlayOneShot, while coin sounds given a position use a pool of
 * three 3D sources built in Start under a child holder. A pooled source counts as busy while it
 * plays and is stopped and emptied by a coroutine after its clip length; when all three are busy
 * the coin falls back to the 2D source. A master volume sets the shared source's volume and
 * multiplies the pooled coin volume.
 */
using UnityEngine;
using System.Collections.Generic;

public class talmezaAudioManager : MonoBehaviour
{
    [Header("音效设置")]
    public AudioClip jumpSound;
    
    [Header("音量设置")]
    [Range(0f, 1f)]
    public float jumpVolume = 0.5f;   
    public AudioClip gameOverSound;
    public AudioClip scoreSound;
    public AudioClip coinSound;
    
	[Range(0f, 1f)]
    public float gameOverVolume = 0.7f;
    [Range(0f, 1f)]
    public float scoreVolume = 0.5f;
    [Range(0f, 1f)]
    public float coinVolume = 0.6f;
    
    /// <summary>
    /// Shared 2D source, found or added in Start, so play calls made before Start do nothing.
    /// </summary>
    private AudioSource audioSource;
    
    // 缓存临时AudioSource用于金币音效
    private List<AudioSource> tempAudioSources = new List<AudioSource>();
    /// <summary>
    /// Fixed pool size: at most three positioned coin sounds overlap before later ones fall back to
    /// 2D.
    /// </summary>
    private int maxTempSources = 3;
    private GameObject poolHolder;
    private float masterVolume = 1f;
    
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        // 设置AudioSource
        SetupAudioSource();
        
        // 初始化音频池
        InitializeAudioPool();
    }
    
    void SetupAudioSource()
    {
        if (audioSource == null)
            return;
            
        audioSource.playOnAwake = false;
        audioSource.loop = false;
        audioSource.spatialBlend = 0f; // 2D音效
        audioSource.rolloffMode = AudioRolloffMode.Linear;
        // PlayOneShot multiplies its volume argument by this, so master volume 0.5 with jump
        // volume 0.5 plays at 0.25.
        audioSource.volume = masterVolume;
    }
    
    /// <summary>
    /// 初始化音频池
    /// </summary>
    void InitializeAudioPool()
    {
        poolHolder = new GameObject("AudioSourcePool");
        poolHolder.transform.SetParent(transform);
        
        // 预创建临时AudioSource
        for (int i = 0; i < maxTempSources; i++)
        {
            GameObject tempObj = new GameObject($"TempAudioSource_{i}");
            tempObj.transform.SetParent(poolHolder.transform);
            AudioSource tempSource = tempObj.AddComponent<AudioSource>();
            
            tempSource.playOnAwake = false;
            tempSource.loop = false;
            // Full 3D with linear rolloff: a coin 10 units or more from the listener is silent,
            // and one about 5 units away plays near half volume.
            tempSource.spatialBlend = 1f; // 3D音效
            tempSource.rolloffMode = AudioRolloffMode.Linear;
            tempSource.maxDistance = 10f;
            
            tempAudioSources.Add(tempSource);
        }
    }
    
    /// <summary>
    /// 清理音频资源
    /// </summary>
    public void CleanupAudioSources()
    {
        if (tempAudioSources != null)
        {
            for (int i = 0; i < tempAudioSources.Count; i++)
            {
                AudioSource tempSource = tempAudioSources[i];
                // Only sources still playing are stopped and emptied; idle ones are left as they
                // are.
                if (tempSource != null && tempSource.isPlaying)
                {
                    tempSource.Stop();
                    tempSource.clip = null;
                }
            }
        }
    }
    
    void OnDestroy()
    {
        // 清理音频资源
        CleanupAudioSources();
        
        // 清理池对象
        if (poolHolder != null)
        {
            Destroy(poolHolder);
        }
    }
    
    public void PlayJumpSound()
    {
        PlaySound(jumpSound, jumpVolume);
    }
    
    public void PlayGameOverSound()
    {
        PlaySound(gameOverSound, gameOverVolume);
    }
    
    public void PlayScoreSound()
    {
        PlaySound(scoreSound, scoreVolume);
    }
    
    public void PlayCoinSound()
    {
        PlaySound(coinSound, coinVolume);
    }
    
    // 基于位置的金币音效
    public void PlayCoinSound(Vector3 position)
    {
        if (coinSound == null)
            return;
            
        // 使用池化的AudioSource播放3D音效
        AudioSource tempSource = GetAvailableAudioSource();
        if (tempSource != null)
        {
            // The source is moved to the given point so the 3D settings place the sound there.
            tempSource.transform.position = position;
            tempSource.clip = coinSound;
            // Pooled sources do not inherit the shared source's volume, so the master volume is
            // applied here by multiplication.
            tempSource.volume = coinVolume * masterVolume;
            tempSource.Play();
            
            // 播放完毕后返回池中
            StartCoroutine(ReturnToPoolAfterPlay(tempSource));
        }
        else
        {
            // 池中无可用源时使用2D音效
            PlaySound(coinSound, coinVolume);
        }
    }
    
    void PlaySound(AudioClip clip, float volume)
    {
        if (clip == null || audioSource == null)
            return;
            
        audioSource.PlayOneShot(clip, volume);
    }
    
    /// <summary>
    /// 获取可用的AudioSource
    /// </summary>
    AudioSource GetAvailableAudioSource()
    {
        // 优先使用空闲的AudioSource
        for (int i = 0; i < tempAudioSources.Count; i++)
        {
            AudioSource source = tempAudioSources[i];
            // A source is free when it is not playing; the first free one in list order is taken.
            if (source != null && !source.isPlaying)
            {
                return source;
            }
        }
        
        // 如果没有空闲的，返回null让调用者使用2D音效
        return null;
    }
    
    /// <summary>
    /// 播放完毕后返回池中
    /// </summary>
    System.Collections.IEnumerator ReturnToPoolAfterPlay(AudioSource source)
    {
        if (source == null || source.clip == null)
            yield break;
            
        // 等待音效播放完毕
        yield return new WaitForSeconds(source.clip.length);
        
        // 重置AudioSource状态
        if (source != null)
        {
            source.Stop();
            source.clip = null;
        }
    }
    
    public void StopAllSounds()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
        
        // 清理临时音频源
        CleanupAudioSources();
    }
    
    public void SetMasterVolume(float volume)
    {
        // Stores the master volume; it scales the effect volumes at play time without changing them.
        volume = Mathf.Clamp01(volume);
        masterVolume = volume;
        
        if (audioSource != null)
        {
            audioSource.volume = volume;
        }
    }
}
