/*
 * Keeps a single audio player for success and failure clips. The first instance registers as the
 * static Instance, and later ones destroy their own GameObject. The survivor plays its assigned
 * clips through an AudioSource it finds or adds.
 */
using UnityEngine;

public class zalnotorAudioManager : MonoBehaviour
{
    public static zalnotorAudioManager Instance { get; private set; }

    [Header("音量设置")]
    [SerializeField, Range(0f, 1f)]
    private float volume = 1.0f;

    [Header("音效配置")]
    [SerializeField]
    private AudioClip successSound;
    [SerializeField]
    private AudioClip failSound;

    private AudioSource audioSource;

    private void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            // Returning keeps the duplicate from configuring an AudioSource on an object already
            // being destroyed.
            return;
        }

        // 获取 AudioSource 组件
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }

        // 配置音频源为 2D 音效
        audioSource.playOnAwake = false;
        audioSource.volume = volume;
    }

    /// <summary>
    /// 播放成功音效
    /// </summary>
    public void PlaySuccessSound()
    {
        PlaySound(successSound);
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
        if (audioSource == null)
        {
            Debug.LogWarning("AudioSource组件未初始化!");
            return;
        }

        if (clip == null)
        {
            Debug.LogWarning("音效文件未设置!");
            return;
        }

        // PlayOneShot's scale multiplies the source volume, which is set to the same value, so a
        // volume of 0.5 plays at 0.25.
        audioSource.PlayOneShot(clip, volume);
    }

    /// <summary>
    /// 设置音量 (0-1)
    /// </summary>
    public void SetVolume(float newVolume)
    {
        // Out-of-range input is clamped, e.g. 1.4 becomes 1 and −0.2 becomes 0.
        volume = Mathf.Clamp01(newVolume);
        if (audioSource != null)
        {
            audioSource.volume = volume;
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
        // 清理静态引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
