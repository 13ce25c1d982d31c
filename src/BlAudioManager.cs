using UnityEngine;

/// <summary>
/// 音频管理器 - 播放击中方块、方块破碎和收集能量块的音效
/// </summary>
public class BlAudioManager : MonoBehaviour
{
    public static BlAudioManager Instance { get; private set; }

    [Header("音效")]
    public AudioClip hitBlockSound;      // 击中方块音效
    public AudioClip destroyBlockSound;  // 方块破碎音效
    public AudioClip collectSound;       // 收集能量块音效

    [Range(0f, 1f)]
    public float volume = 0.8f;          // 音效音量

    private AudioSource audioSource;

    private void Awake()
    {
        // BlGameManager adds this component at runtime when the scene has none, so the source is
        // created here as well.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    public void PlayHitBlockSound()
    {
        Play(hitBlockSound);
    }

    public void PlayDestroyBlockSound()
    {
        Play(destroyBlockSound);
    }

    public void PlayCollectSound()
    {
        Play(collectSound);
    }

    // 未指定的音效不播放
    private void Play(AudioClip clip)
    {
        if (clip != null && audioSource != null)
        {
            audioSource.PlayOneShot(clip, volume);
        }
    }
}
