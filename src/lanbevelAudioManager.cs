/*
 * Keeps one scene-wide instance that plays the button click clip as a one-shot and can stop its
 * source. A later duplicate destroys its own GameObject in Awake. An AudioSource is added when the
 * object has none.
 */
using UnityEngine;

/// <summary>
/// 音效管理器 - 按钮点击音效；场景清理时停止播放
/// </summary>
public class lanbevelAudioManager : MonoBehaviour
{
    public static lanbevelAudioManager Instance { get; private set; }

    public AudioClip buttonClickClip;   // 按钮点击音效

    private AudioSource audioSource;

    private void Awake()
    {
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
            audioSource = gameObject.AddComponent<AudioSource>();
    }

    public void PlayButtonClick()
    {
        if (buttonClickClip != null)
            audioSource.PlayOneShot(buttonClickClip);
    }

    // 停止正在播放的音效
    public void ResetAudioState()
    {
        audioSource.Stop();
    }
}
