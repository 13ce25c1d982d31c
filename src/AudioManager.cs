/*
 * A singleton that plays the snake's eat sound: Awake sets Instance and makes sure an AudioSource
 * exists, PlayEatSound plays the clip once, and OnDestroy clears Instance only if it still points
 * here.
 */
using UnityEngine;

/// <summary>
/// 贪吃蛇音效管理器（单例）：吃到食物时播放音效
/// </summary>
public class AudioManager : MonoBehaviour
{
    public static AudioManager Instance { get; private set; }

    [Header("音效")]
    public AudioClip eatSound;

    private AudioSource audioSource;

    private void Awake()
    {
        // A later AudioManager's Awake replaces this one.
        Instance = this;
        audioSource = GetComponent<AudioSource>();
        // Adds an AudioSource when the object has none, so PlayEatSound always has one to play
        // through.
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    public void PlayEatSound()
    {
        // With no clip assigned, eating makes no sound.
        if (eatSound != null)
        {
            audioSource.PlayOneShot(eatSound);
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
