/*
 * Plays a looping background track and short correct or wrong effects through child AudioSources
 * built in Awake, reached through the static Instance held by the first copy to wake. Effects go
 * either through one shared source with PlayOneShot or, when optimizeForMobile is on, through a
 * fixed pool. In the pool, a source moves from the availableEffectSources queue to the
 * activeEffectSources list when it plays. It goes back to the queue when a cleanup pass, its
 * completion coroutine or StopAllEffects finds it done; with none free, the oldest playing one is
 * reused. Volume and mute setters push values to every source in both collections.
 */
using System.Collections.Generic;
using UnityEngine;

public class ZpAudioManager : MonoBehaviour
{
    [Header("音频设置")]
    public AudioClip backgroundMusic;
    public AudioClip correctSound;
    public AudioClip wrongSound;
    
    [Header("音量设置")]
    [Range(0f, 1f)]
    public float musicVolume = 0.5f;
    [Range(0f, 1f)]
    public float effectVolume = 0.8f;
    
    [Header("移动端优化设置")]
    public bool optimizeForMobile = true;
    /// <summary>
    /// Read only by CreateEffectPool during Awake, so changing it later does not resize the pool.
    /// With the default 3, a fourth overlapping effect cuts off the oldest one.
    /// </summary>
    public int maxSimultaneousEffects = 3; // 最多同时播放的音效数量
    
    private AudioSource musicSource;
    private AudioSource effectSource;
    /// <summary>
    /// Idle pooled sources, kept inactive and handed out in first-in, first-out order.
    /// </summary>
    private Queue<AudioSource> availableEffectSources = new Queue<AudioSource>();
    /// <summary>
    /// Pooled sources in the order they started playing, so index 0 is always the oldest;
    /// GetAvailableEffectSource relies on this order.
    /// </summary>
    private List<AudioSource> activeEffectSources = new List<AudioSource>();
    
    /// <summary>
    /// Set by the first manager to wake and cleared again only in CleanupAudioManager.
    /// </summary>
    public static ZpAudioManager Instance { get; private set; }
    
    private void Awake()
    {
        // A second manager destroys its own GameObject. Its OnDestroy still runs
        // CleanupAudioManager, but the Instance == this check there leaves the first manager
        // registered.
        if (Instance == null)
        {
            Instance = this;
            // The sources must exist before Start calls PlayBackgroundMusic.
            InitializeAudioSources();
            OptimizeAudioForMobile();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        PlayBackgroundMusic();
    }
    
    /// <summary>
    /// 移动端音频优化设置
    /// </summary>
    private void OptimizeAudioForMobile()
    {
    }
    
    /// <summary>
    /// 音频设置方法
    /// </summary>
    private void InitializeAudioSources()
    {
        // 创建背景音乐音频源
        GameObject musicObj = new GameObject("BackgroundMusic");
        // Parenting the sources under this object makes them go away with the manager.
        musicObj.transform.SetParent(transform);
        musicSource = musicObj.AddComponent<AudioSource>();
        musicSource.loop = true;
        musicSource.playOnAwake = false;
        musicSource.volume = musicVolume;
        // In Unity a lower priority number wins when voices run short, so the music at 0 is the
        // last to be dropped.
        musicSource.priority = 0; // 高优先级
        
        // 创建音效音频源
        GameObject effectObj = new GameObject("SoundEffects");
        effectObj.transform.SetParent(transform);
        effectSource = effectObj.AddComponent<AudioSource>();
        effectSource.loop = false;
        effectSource.playOnAwake = false;
        // The volume is copied here; later changes to effectVolume reach the sources only through
        // SetEffectVolume.
        effectSource.volume = effectVolume;
        effectSource.priority = 128; // 中等优先级
        
        // 如果启用移动端优化，预创建音频源池
        if (optimizeForMobile)
        {
            // With the flag off no pool exists, and PlaySoundEffect falls back to effectSource.
            CreateEffectPool();
        }
    }
    
    /// <summary>
    /// 创建音频源池优化移动端性能
    /// </summary>
    private void CreateEffectPool()
    {
        for (int i = 0; i < maxSimultaneousEffects; i++)
        {
            GameObject effectObj = new GameObject($"PooledEffect_{i}");
            effectObj.transform.SetParent(transform);
            
            AudioSource source = effectObj.AddComponent<AudioSource>();
            source.loop = false;
            source.playOnAwake = false;
            source.volume = effectVolume;
            source.priority = 200; // 低优先级，避免影响背景音乐
            
            // Pooled objects start inactive and are switched on only while they play.
            effectObj.SetActive(false);
            availableEffectSources.Enqueue(source);
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        if (musicSource != null && backgroundMusic != null)
        {
            // 避免重复播放同一首背景音乐
            if (musicSource.clip == backgroundMusic && musicSource.isPlaying)
            {
                return;
            }
            
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        // Pause keeps the playback position, so the UnPause in ResumeBackgroundMusic continues
        // from there.
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Pause();
        }
    }
    
    /// <summary>
    /// 继续播放背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (musicSource != null)
        {
            musicSource.UnPause();
        }
    }
    
    /// <summary>
    /// 播放正确音效
    /// </summary>
    public void PlayCorrectSound()
    {
        PlaySoundEffect(correctSound);
    }
    
    /// <summary>
    /// 播放错误音效
    /// </summary>
    public void PlayWrongSound()
    {
        PlaySoundEffect(wrongSound);
    }
    
    /// <summary>
    /// 播放音效（兼容方法）
    /// </summary>
    /// <param name="clip">音效片段</param>
    private void PlaySoundEffect(AudioClip clip)
    {
        // A missing clip, such as an unassigned wrongSound, is skipped without any message.
        if (clip == null) return;
        
        // 如果启用移动端优化，使用音频源池
        if (optimizeForMobile)
        {
            // The flag is read at play time, but the pool is built only in Awake, so switching the
            // flag on later leaves no sources to hand out.
            PlaySoundEffectWithPool(clip);
        }
        else
        {
            // 传统方式播放音效
            if (effectSource != null)
            {
                // PlayOneShot lets overlapping effects mix on the single source, with no count
                // limit.
                effectSource.PlayOneShot(clip);
            }
        }
    }
    
    /// <summary>
    /// 使用音频源池播放音效（移动端优化）
    /// </summary>
    /// <param name="clip">音效片段</param>
    private void PlaySoundEffectWithPool(AudioClip clip)
    {
        // 清理已完成的音效
        CleanupFinishedEffects();
        
        // 获取可用的音频源
        AudioSource source = GetAvailableEffectSource();
        // Null only when the queue and the active list are both empty, for example when
        // maxSimultaneousEffects is 0. In that case the effect is dropped. Otherwise a coroutine
        // reclaims the source after the clip's length.
        if (source != null)
        {
            source.clip = clip;
            // An AudioSource on an inactive GameObject cannot play, so the object is switched on
            // before Play.
            source.gameObject.SetActive(true);
            source.Play();
            
            // 添加到活跃列表
            activeEffectSources.Add(source);
            
            // 启动协程清理
            StartCoroutine(HandleEffectCompletion(source, clip.length));
        }
    }
    
    /// <summary>
    /// 获取可用的音效源
    /// </summary>
    private AudioSource GetAvailableEffectSource()
    {
        if (availableEffectSources.Count > 0)
        {
            return availableEffectSources.Dequeue();
        }
        
        // 如果没有可用的源，尝试回收最老的活跃源
        if (activeEffectSources.Count > 0)
        {
            // Example: with three pooled sources all playing, a fourth request stops the one
            // started first and hands it back for the new clip, so the three most recent effects
            // keep sounding.
            AudioSource oldestSource = activeEffectSources[0];
            activeEffectSources.RemoveAt(0);
            oldestSource.Stop();
            return oldestSource;
        }
        
        return null;
    }
    
    /// <summary>
    /// 清理已完成的音效
    /// </summary>
    private void CleanupFinishedEffects()
    {
        // The loop runs backwards so that RemoveAt(i) does not shift entries not yet visited.
        for (int i = activeEffectSources.Count - 1; i >= 0; i--)
        {
            AudioSource source = activeEffectSources[i];
            // isPlaying is also false for a source stopped elsewhere, so such sources are
            // reclaimed here as well.
            if (source != null && !source.isPlaying)
            {
                ReturnEffectSourceToPool(source);
                activeEffectSources.RemoveAt(i);
            }
        }
    }
    
    /// <summary>
    /// 将音效源返回到池中
    /// </summary>
    private void ReturnEffectSourceToPool(AudioSource source)
    {
        if (source != null)
        {
            // Clearing the clip and deactivating puts the source back in the state
            // CreateEffectPool gives a fresh one.
            source.Stop();
            source.clip = null;
            source.gameObject.SetActive(false);
            availableEffectSources.Enqueue(source);
        }
    }
    
    /// <summary>
    /// 处理音效播放完成
    /// </summary>
    private System.Collections.IEnumerator HandleEffectCompletion(AudioSource source, float duration)
    {
        // Example: a 0.8 s clip is reclaimed about 0.9 s after it starts, unless the next play's
        // CleanupFinishedEffects pass reclaims it first.
        yield return new WaitForSeconds(duration + 0.1f); // 额外0.1秒缓冲
        
        // The Contains check skips a source that CleanupFinishedEffects or StopAllEffects has
        // already put back into the queue.
        if (source != null && activeEffectSources.Contains(source))
        {
            activeEffectSources.Remove(source);
            ReturnEffectSourceToPool(source);
        }
    }
    
    /// <summary>
    /// 设置背景音乐音量
    /// </summary>
    /// <param name="volume">音量值 (0-1)</param>
    public void SetMusicVolume(float volume)
    {
        // Clamp01 keeps the value in 0–1, so 1.5 becomes 1 and -0.2 becomes 0.
        musicVolume = Mathf.Clamp01(volume);
        if (musicSource != null)
        {
            musicSource.volume = musicVolume;
        }
    }
    
    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音量值 (0-1)</param>
    public void SetEffectVolume(float volume)
    {
        effectVolume = Mathf.Clamp01(volume);
        // effectSource serves the non-pooled path; the loops below cover pooled sources, whether
        // idle or playing, so the next effect uses the new level.
        if (effectSource != null)
        {
            effectSource.volume = effectVolume;
        }
        
        // 更新池中的音频源音量
        foreach (var source in availableEffectSources)
        {
            if (source != null)
                source.volume = effectVolume;
        }
        
        foreach (var source in activeEffectSources)
        {
            if (source != null)
                source.volume = effectVolume;
        }
    }
    
    /// <summary>
    /// 静音/取消静音
    /// </summary>
    /// <param name="mute">是否静音</param>
    public void SetMute(bool mute)
    {
        // Mute is set per source, so every source the manager created is updated, idle pooled ones
        // included.
        if (musicSource != null)
        {
            musicSource.mute = mute;
        }
        if (effectSource != null)
        {
            effectSource.mute = mute;
        }
        
        // 更新池中的音频源静音状态
        foreach (var source in availableEffectSources)
        {
            if (source != null)
                source.mute = mute;
        }
        
        foreach (var source in activeEffectSources)
        {
            if (source != null)
                source.mute = mute;
        }
    }
    
    /// <summary>
    /// 检查是否正在播放背景音乐
    /// </summary>
    public bool IsPlayingMusic()
    {
        return musicSource != null && musicSource.isPlaying;
    }
    
    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllEffects()
    {
        if (effectSource != null)
        {
            effectSource.Stop();
        }
        
        // 停止池中所有活跃的音效
        foreach (var source in activeEffectSources)
        {
            // ReturnEffectSourceToPool only enqueues into the queue, so this loop over the list is
            // not disturbed, and the list is cleared afterwards. Pending completion coroutines
            // later find these sources absent from the list and do nothing.
            if (source != null)
            {
                source.Stop();
                ReturnEffectSourceToPool(source);
            }
        }
        activeEffectSources.Clear();
    }
    
    /// <summary>
    /// 音频管理器清理方法
    /// </summary>
    public void CleanupAudioManager()
    {
        // 停止所有音频
        StopBackgroundMusic();
        StopAllEffects();
        // Any completion coroutines still waiting are cancelled after the effects have been
        // stopped.
        StopAllCoroutines();
        
        // 清理音频源池
        if (availableEffectSources != null)
        {
            // Only the references are dropped; the child GameObjects stay until the manager's own
            // GameObject is destroyed.
            availableEffectSources.Clear();
        }
        
        if (activeEffectSources != null)
        {
            activeEffectSources.Clear();
        }
        
        // 重置单例
        if (Instance == this)
        {
            Instance = null;
        }
        
        Debug.Log("AudioManager已清理完成");
    }
    
    /// <summary>
    /// OnDestroy方法 - 清理资源
    /// </summary>
    private void OnDestroy()
    {
        CleanupAudioManager();
    }
    
    /// <summary>
    /// 移动端专用QAQ
    /// </summary>
    /// <param name="pauseStatus">是否暂停</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // When the app goes to the background, the music pauses while effects are stopped rather
        // than paused, so on return only the music resumes.
        if (pauseStatus)
        {
            PauseBackgroundMusic();
            StopAllEffects();
        }
        else
        {
            ResumeBackgroundMusic();
        }
    }
    
    /// <summary>
    /// 移动端专用QAQ
    /// </summary>
    /// <param name="hasFocus">是否获得焦点</param>
    private void OnApplicationFocus(bool hasFocus)
    {
        // A focus change pauses or resumes only the music and leaves effects playing.
        if (!hasFocus)
        {
            PauseBackgroundMusic();
        }
        else
        {
            ResumeBackgroundMusic();
        }
    }
}
