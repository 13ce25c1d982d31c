/*
 * Provides the scene's single player for the three game feedback clips. Awake registers the static
 * instance, destroys duplicates, and finds or adds an AudioSource that does not play on load and
 * does not loop. Each Play method fires its clip once and does nothing when the source or the clip
 * is missing.
 */
using UnityEngine;

public class ljflSoundManager : MonoBehaviour
{
    public static ljflSoundManager instance;

    [Header("音效资源")]
    public AudioClip correctSound; // 正确音效
    public AudioClip wrongSound; // 错误音效
    public AudioClip successSound; // 成功音效

    private AudioSource audioSource;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // 不需要DontDestroyOnLoad，因为这是场景内的管理器
        }
        else if (instance != this)
        {
            Destroy(gameObject);
            // Returning here keeps a duplicate from configuring an AudioSource on an object that
            // is being destroyed.
            return;
        }
        
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        audioSource.playOnAwake = false;
        audioSource.loop = false;
    }
    
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void PlayCorrectSound()
    {
        if (audioSource != null && correctSound != null)
        {
            // PlayOneShot lets successive clips overlap instead of cutting off the one already
            // playing.
            audioSource.PlayOneShot(correctSound);
        }
    }

    public void PlayWrongSound()
    {
        if (audioSource != null && wrongSound != null)
        {
            audioSource.PlayOneShot(wrongSound);
        }
    }

    public void PlaySuccessSound()
    {
        if (audioSource != null && successSound != null)
        {
            audioSource.PlayOneShot(successSound);
        }
    }
}
