/*
 * Plays short sound effects through one AudioSource. The first instance to wake becomes the static
 * Instance, later instances destroy their GameObject, and each public method hands its clip to
 * PlaySound.
 */
using UnityEngine;

/// <summary>
/// 音效管理器:控制游戏所有音效播放
/// </summary>
public class qpdAudioManager : MonoBehaviour
{
    // 单例实例
    public static qpdAudioManager Instance;

    [Header("音效剪辑")]
    public AudioClip rotateSound;    // 旋转音效
    public AudioClip clearSound;     // 清除音效
    public AudioClip failSound;      // 失败音效
    
    [Header("音频源")]
    private AudioSource audioSource; // 音频源组件
    
    /// <summary>
    /// Awake在对象创建时调用,初始化单例
    /// </summary>
    private void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
        
        // 获取音频源组件
        audioSource = GetComponent<AudioSource>();
        
        // 如果没有音频源,添加一个
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }
    
    /// <summary>
    /// 播放旋转音效
    /// </summary>
    public void PlayRotateSound()
    {
        PlaySound(rotateSound);
    }
    
    /// <summary>
    /// 播放清除音效
    /// </summary>
    public void PlayClearSound()
    {
        PlaySound(clearSound);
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
            // PlayOneShot layers clips on the same source instead of replacing the current one, so
            // quick successive rotations overlap; a missing clip is skipped silently.
            audioSource.PlayOneShot(clip);
        }
    }
    
    /// <summary>
    /// OnDestroy在对象销毁时调用
    /// 清理静态实例引用，防止场景切换时的空引用
    /// </summary>
    private void OnDestroy()
    {
        // 清理静态实例引用，防止场景切换时的空引用
        if (Instance == this)
        {
            // The check stops a duplicate that is being destroyed from clearing the live
            // instance's reference.
            Instance = null;
        }
    }
}
