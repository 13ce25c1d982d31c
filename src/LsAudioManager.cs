/*
 * Keeps a single scene instance that plays fire, hit and explosion clips as one-shots on one
 * source at a fixed volume. The first instance to Awake becomes Instance and adds an AudioSource
 * if none was assigned. Any later instance destroys its whole GameObject.
 */
using UnityEngine;

/// <summary>
/// 猎杀潜航音频管理器 - 播放开火、击中和爆炸音效
/// </summary>
public class LsAudioManager : MonoBehaviour
{
    [Header("音频源")]
    [SerializeField] private AudioSource sfxSource;           // 音效音频源

    [Header("游戏音效")]
    [SerializeField] private AudioClip fireSound;             // 投放深水炸弹音效
    [SerializeField] private AudioClip hitSound;              // 导弹击中音效
    [SerializeField] private AudioClip explosionSound;        // 潜艇爆炸音效

    [SerializeField] private float sfxVolume = 0.8f;          // 音效音量

    // 单例实例
    public static LsAudioManager Instance { get; private set; }

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
            // 没有指定音频源时自动添加
            if (sfxSource == null)
            {
                sfxSource = gameObject.AddComponent<AudioSource>();
            }
        }
        else
        {
            // This removes the entire GameObject, including any other components on it.
            Destroy(gameObject);
        }
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so destroying a duplicate leaves the first
        // one in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayFireSound()
    {
        PlaySound(fireSound);
    }

    public void PlayHitSound()
    {
        PlaySound(hitSound);
    }

    public void PlayExplosionSound()
    {
        PlaySound(explosionSound);
    }

    // 未指定的音效不播放
    private void PlaySound(AudioClip clip)
    {
        if (clip != null && sfxSource != null)
        {
            // sfxVolume scales each clip, e.g. 0.8 plays it at 80% of the source's own volume.
            sfxSource.PlayOneShot(clip, sfxVolume);
        }
    }
}
