/*
 * Wraps one AudioSource so other scripts can fire the four clips by name. Start fills a missing
 * source reference, first from this object's components and then by adding one. Every play call
 * goes through PlaySound, which does nothing when the source or the clip is unset.
 */
using UnityEngine;

public class GuomaluAudioManager : MonoBehaviour
{
    [Header("音频源")]
    public AudioSource audioSource;
    
    [Header("音效")]
    public AudioClip countdownSound;
    public AudioClip moveSound;
    public AudioClip winSound;
    public AudioClip failSound;
    
    private void Start()
    {
        // 确保有AudioSource组件
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
        }
        
        // Reached only when nothing was assigned in the Inspector and no AudioSource sits on this
        // object, so a new one is added with Unity's default settings.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    
    /// <summary>
    /// 播放倒计时音效
    /// </summary>
    public void PlayCountdownSound()
    {
        PlaySound(countdownSound);
    }
    
    /// <summary>
    /// 播放移动音效
    /// </summary>
    public void PlayMoveSound()
    {
        PlaySound(moveSound);
    }
    
    /// <summary>
    /// 播放获胜音效
    /// </summary>
    public void PlayWinSound()
    {
        PlaySound(winSound);
    }
    
    /// <summary>
    /// 播放失败音效
    /// </summary>
    public void PlayFailSound()
    {
        PlaySound(failSound);
    }
    
    /// <summary>
    /// 播放指定音效
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            // PlayOneShot lets clips overlap on the same source instead of replacing the one
            // already playing.
            audioSource.PlayOneShot(clip);
        }
    }
    
    /// <summary>
    /// 停止所有音效
    /// </summary>
    public void StopAllSounds()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
    }
    
    private void OnDestroy()
    {
        StopAllSounds();
    }
}
