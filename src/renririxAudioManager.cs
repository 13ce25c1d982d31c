/*
 * Plays the game's sound effects through a single AudioSource. The first instance claims Instance
 * and sets up the source, and later copies destroy themselves. The three Play methods fire their
 * assigned clip as a one-shot at the current volume. It never calls DontDestroyOnLoad, so it lives
 * and dies with its scene.
 */
using UnityEngine;

/// <summary>
/// 音频管理器单例 - 负责播放各种音效
/// </summary>
public class renririxAudioManager : MonoBehaviour
{
    [Header("音效设置")]
    [Tooltip("吐舌头音效")]
    public AudioClip shootSound;
    [Tooltip("抓到害虫音效")]
    public AudioClip catchSound;
    [Tooltip("碰到炸弹音效")]
    public AudioClip bombSound;
    
    [Header("音量设置")]
    [Range(0f, 1f)]
    public float volume = 1f;
    
    private AudioSource audioSource;
    
    // 单例实例
    public static renririxAudioManager Instance { get; private set; }
    
    private void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // The return skips AudioSource setup on a duplicate that is about to be destroyed.
            Destroy(gameObject);
            return;
        }
        
        // 获取或添加AudioSource组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        audioSource.volume = volume;
    }
    
    /// <summary>
    /// 播放吐舌头音效
    /// </summary>
    public void PlayShootSound()
    {
        PlaySound(shootSound);
    }
    
    /// <summary>
    /// 播放抓到害虫音效
    /// </summary>
    public void PlayCatchSound()
    {
        PlaySound(catchSound);
    }
    
    /// <summary>
    /// 播放炸弹音效
    /// </summary>
    public void PlayBombSound()
    {
        PlaySound(bombSound);
    }
    
    /// <summary>
    /// 播放指定音效
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (clip != null && audioSource != null)
        {
            // The volume argument scales the clip on top of audioSource.volume, which SetVolume
            // also sets, so a volume of 0.5 plays at roughly 0.25 loudness.
            audioSource.PlayOneShot(clip, volume);
        }
    }
    
    /// <summary>
    /// 设置音量
    /// </summary>
    public void SetVolume(float newVolume)
    {
        // Out-of-range input is clamped, so 1.4 becomes 1 and -0.2 becomes 0.
        volume = Mathf.Clamp01(newVolume);
        if (audioSource != null)
        {
            audioSource.volume = volume;
        }
    }
    
    private void OnDestroy()
    {
        // Only the registered instance clears the property, so a destroyed duplicate cannot null
        // it out.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
