/*
 * Plays one looping background clip through a single AudioSource, using the assigned one, else one
 * already on this object, else a newly added one. Start copies the serialized clip, loop and
 * volume into that source, then OptimizeForMobile may lower the volume, and only then does
 * playback begin, so the cap applies before the first sound. The public play, stop, pause, resume,
 * volume and toggle methods all act on that same source. The Unity pause and focus callbacks pause
 * it when the app leaves the foreground and unpause it on return.
 */
using UnityEngine;

/// <summary>
/// 音频管理器 - 睫状肌训练游戏
/// 功能：管理背景音乐播放
/// </summary>
public class JiAudioManager : MonoBehaviour
{
    [Header("背景音乐设置")]
    [SerializeField] private AudioSource audioSource;
    [SerializeField] private AudioClip backgroundMusic;
    [SerializeField] private bool playOnStart = true;
    [SerializeField] private bool loop = true;
    [SerializeField] private float volume = 0.5f;
    
    /// <summary>
    /// 初始化组件
    /// </summary>
    void Start()
    {
        // 如果没有AudioSource组件，则获取或添加
        if (audioSource == null)
        {
            // A source already on this object is preferred, so a preconfigured component keeps its
            // other settings, and a new one is added only when none exists.
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
        
        // 配置AudioSource
        audioSource.clip = backgroundMusic;
        audioSource.loop = loop;
        audioSource.volume = volume;
        // Turned off so the source makes no sound until PlayBackgroundMusic decides to play it.
        audioSource.playOnAwake = false;
        
        // 移动端性能优化
        OptimizeForMobile();
        
        // 如果设置为开始时播放，则播放背景音乐
        if (playOnStart && backgroundMusic != null)
        {
            PlayBackgroundMusic();
        }
    }
    
    /// <summary>
    /// 为移动端优化音频设置
    /// </summary>
    private void OptimizeForMobile()
    {
        if (audioSource == null) return;
        
        // 设置音频优先级
        audioSource.priority = 64;
        
        // 移动端音量处理
        if (Application.platform == RuntimePlatform.Android || 
            Application.platform == RuntimePlatform.IPhonePlayer)
        {
            // 限制最大音量以适应移动端
            audioSource.volume = Mathf.Min(volume, 0.7f);
        }
    }
    
    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        // Does nothing while the source is already playing, so repeated calls do not restart the
        // clip from the beginning.
        if (audioSource != null && backgroundMusic != null && !audioSource.isPlaying)
        {
            // 移动端特殊处理：检查全局音量
            if (Application.platform == RuntimePlatform.Android || 
                Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // 全局音量过低时不播放
                if (AudioListener.volume < 0.1f)
                {
                    Debug.Log("系统音量较低，跳过播放背景音乐");
                    return;
                }
            }
            
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }
    
    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseBackgroundMusic()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Pause();
        }
    }
    
    /// <summary>
    /// 继续播放背景音乐
    /// </summary>
    public void ResumeBackgroundMusic()
    {
        if (audioSource != null)
        {
            audioSource.UnPause();
        }
    }
    
    /// <summary>
    /// 设置音量
    /// </summary>
    /// <param name="newVolume">新的音量值</param>
    public void SetVolume(float newVolume)
    {
        // Out-of-range input is clamped, e.g. 1.4 gives 1 and -0.2 gives 0, and the stored field
        // keeps the clamped value too.
        volume = Mathf.Clamp01(newVolume);
        if (audioSource != null)
        {
            audioSource.volume = volume;
        }
    }
    
    /// <summary>
    /// 切换背景音乐播放状态
    /// </summary>
    public void ToggleBackgroundMusic()
    {
        if (audioSource != null)
        {
            if (audioSource.isPlaying)
            {
                PauseBackgroundMusic();
            }
            else
            {
                // UnPause resumes a paused clip; if the source still is not playing afterwards, as
                // before the first Play, the method falls back to PlayBackgroundMusic with its
                // checks.
                ResumeBackgroundMusic();
                if (!audioSource.isPlaying)
                {
                    PlayBackgroundMusic();
                }
            }
        }
    }
    
    /// <summary>
    /// 移动端应用暂停处理
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (audioSource == null) return;
        
        if (pauseStatus)
        {
            // 应用被暂停时暂停音乐
            if (audioSource.isPlaying)
            {
                PauseBackgroundMusic();
            }
        }
        else
        {
            // 应用恢复时继续播放音乐
            if (playOnStart && backgroundMusic != null)
            {
                ResumeBackgroundMusic();
            }
        }
    }
    
    /// <summary>
    /// 移动端应用焦点处理
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        if (audioSource == null) return;
        
        // Mirrors OnApplicationPause, so losing focus pauses and regaining it resumes under the
        // same conditions.
        if (!hasFocus)
        {
            // 失去焦点时暂停音乐
            if (audioSource.isPlaying)
            {
                PauseBackgroundMusic();
            }
        }
        else
        {
            // 获得焦点时继续播放音乐
            if (playOnStart && backgroundMusic != null)
            {
                ResumeBackgroundMusic();
            }
        }
    }
}
