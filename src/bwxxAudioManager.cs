/*
 * Loops the music clip from Start and layers short effects on that same AudioSource; callers reach
 * it through the static am and pass in one of its clips.
 */
using UnityEngine;

/// <summary>
/// 声音：背景音乐循环播放，音效叠加播放。
/// </summary>
public class bwxxAudioManager : MonoBehaviour
{
    public static bwxxAudioManager am;

    public AudioSource audioSource;
    public AudioClip music;
    public AudioClip hitClip;
    public AudioClip explosionClip;
    public AudioClip pickupClip;

    private void Awake()
    {
        am = this;
    }

    private void Start()
    {
        audioSource.clip = music;
        audioSource.loop = true;
        audioSource.Play();
    }

    public void Play(AudioClip clip)
    {
        audioSource.PlayOneShot(clip);
    }
}
