/*
 * Holds the running game state: the score and its label, the player reference, and two
 * AudioSources, one for looping music and one for one-shot effects. Awake claims the static
 * Instance or destroys a duplicate before audio setup, and Start shows the initial score and
 * starts the music. CfFruit calls AddScore, PlayerEatFruit and PlayerEatBomb; the two eat calls
 * play a throttled sound and switch the player's sprite. On destroy it stops audio and makes the
 * scene's CfFruitSpawner stop and clear its items.
 */
using UnityEngine;
using UnityEngine.UI;

public class CfGameManager : MonoBehaviour
{
    public static CfGameManager Instance { get; private set; }

    [Header("分数设置")]
    public Text scoreText;
    /// <summary>
    /// Changed only by AddScore and ResetScore, each of which refreshes the label.
    /// </summary>
    private int score;

    [Header("角色引用")]
    public CfPlayerController player;
    
    [Header("性能优化设置")]
    [Range(0.05f, 0.3f)] public float audioDelay = 0.1f; // 音频播放延迟
    public bool enableAudioEffects = true; // 是否启用音效
    public bool enableBackgroundMusic = true; // 是否启用背景音乐
    /// <summary>
    /// The Time.time of the last effect that actually played, compared against audioDelay.
    /// </summary>
    private float lastAudioPlayTime; // 上次音频播放时间
    
    [Header("音频设置")]
    public AudioSource musicSource;    // 背景音乐播放器
    public AudioSource effectSource;   // 音效播放器
    public AudioClip backgroundMusic;
    public AudioClip eatFruitSound;
    public AudioClip eatBombSound;
    
    private void Awake()
    {
        // 设置单例，确保全局只有一个GameManager实例
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("检测到多个CfGameManager实例，销毁重复实例");
            Destroy(gameObject);
            // Returning here keeps the duplicate from configuring or creating audio sources.
            return;
        }

        SetupAudioSources();
    }

    private void Start()
    {
        // Refreshes the label so it shows 0 before any points arrive.
        UpdateScoreText();
        if (enableBackgroundMusic)
        {
            PlayBackgroundMusic();
        }
    }

    /// <summary>
    /// 当对象被销毁时清理引用
    /// </summary>
    private void OnDestroy()
    {
        // 清理单例引用
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 停止所有音频
        StopAllAudio();
        
        // 清理相关组件引用
        CleanupFruitSpawner();
    }
    
    /// <summary>
    /// 停止所有音频播放
    /// </summary>
    private void StopAllAudio()
    {
        // 停止背景音乐
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
        
        // 停止音效播放
        if (effectSource != null && effectSource.isPlaying)
        {
            effectSource.Stop();
        }
    }
    
    /// <summary>
    /// 清理水果生成器相关资源
    /// </summary>
    private void CleanupFruitSpawner()
    {
        // Uses the spawner FindObjectOfType returns; if there is none, nothing happens.
        CfFruitSpawner spawner = FindObjectOfType<CfFruitSpawner>();
        if (spawner != null)
        {
            // 确保水果生成器停止工作
            spawner.StopSpawning();
            
            // 清理活跃水果列表引用
            spawner.ClearAllFruits();
        }
    }

    /// <summary>
    /// 设置AudioSource组件
    /// </summary>
    private void SetupAudioSources()
    {
        // 设置音乐播放器
        SetupMusicSource();
        
        // 设置音效播放器
        SetupEffectSource();
    }
    
    /// <summary>
    /// 设置背景音乐播放器
    /// </summary>
    private void SetupMusicSource()
    {
        if (musicSource == null)
        {
            // A scene object named MusicSource is reused before a new child is created, and an
            // AudioSource is added only if that object lacks one.
            GameObject musicObj = GameObject.Find("MusicSource");
            if (musicObj == null)
            {
                musicObj = new GameObject("MusicSource");
                musicObj.transform.SetParent(this.transform);
            }
            musicSource = musicObj.GetComponent<AudioSource>();
            if (musicSource == null)
            {
                musicSource = musicObj.AddComponent<AudioSource>();
            }
        }
        
        // 配置背景音乐播放器
        musicSource.loop = true;
        musicSource.playOnAwake = false;
        musicSource.volume = 0.3f; // 背景音乐音量适中
        // In Unity, lower priority numbers win, so 128 ranks below the effects' 64 when voices run
        // short.
        musicSource.priority = 128;
    }
    
    /// <summary>
    /// 设置音效播放器
    /// </summary>
    private void SetupEffectSource()
    {
        if (effectSource == null)
        {
            // Same lookup-or-create pattern as the music source, using the name EffectSource.
            GameObject effectObj = GameObject.Find("EffectSource");
            if (effectObj == null)
            {
                effectObj = new GameObject("EffectSource");
                effectObj.transform.SetParent(this.transform);
            }
            effectSource = effectObj.GetComponent<AudioSource>();
            if (effectSource == null)
            {
                effectSource = effectObj.AddComponent<AudioSource>();
            }
        }
        
        // 配置音效播放器
        effectSource.loop = false;
        effectSource.playOnAwake = false;
        effectSource.volume = 0.8f; // 音效音量较高
        effectSource.priority = 64; // 优先级高于背景音乐
    }

    /// <summary>
    /// 播放背景音乐
    /// </summary>
    public void PlayBackgroundMusic()
    {
        if (!enableBackgroundMusic || musicSource == null || backgroundMusic == null)
            return;
            
        // A track that is already playing is left alone instead of being restarted.
        if (!musicSource.isPlaying)
        {
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }

    /// <summary>
    /// 停止背景音乐
    /// </summary>
    public void StopBackgroundMusic()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            musicSource.Stop();
        }
    }

    /// <summary>
    /// 设置音乐音量
    /// </summary>
    /// <param name="volume">音乐音量（0-1）</param>
    public void SetMusicVolume(float volume)
    {
        if (musicSource != null)
        {
            // Clamp01 keeps input inside 0 to 1; for example, 1.5 becomes 1.
            musicSource.volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音效音量（0-1）</param>
    public void SetEffectVolume(float volume)
    {
        if (effectSource != null)
        {
            effectSource.volume = Mathf.Clamp01(volume);
        }
    }

    /// <summary>
    /// 加分
    /// </summary>
    public void AddScore(int points)
    {
        // Points are added as given, so a negative value lowers the score.
        score += points;
        UpdateScoreText();
    }

    /// <summary>
    /// 重置分数
    /// </summary>
    public void ResetScore()
    {
        score = 0;
        UpdateScoreText();
    }

    /// <summary>
    /// 获取当前分数
    /// </summary>
    public int GetScore()
    {
        return score;
    }

    private void UpdateScoreText()
    {
        if (scoreText != null)
        {
            scoreText.text = "分数: " + score.ToString();
        }
    }

    public void PlayerEatFruit()
    {
        // The sound may be skipped by the throttle, but the sprite still changes whenever player
        // is set.
        PlaySoundEffect(eatFruitSound);
        // 切换Player为吃到水果的状态
        if (player != null)
        {
            player.UpdateSpriteToFruitState();
        }
    }

    public void PlayerEatBomb()
    {
        PlaySoundEffect(eatBombSound);
        // 切换Player为吃到炸弹的状态
        if (player != null)
        {
            player.UpdateSpriteToBombState();
        }
    }

    /// <summary>
    /// 播放音效（优化版本，避免同时播放过多音效）
    /// </summary>
    /// <param name="clip">要播放的音效</param>
    private void PlaySoundEffect(AudioClip clip)
    {
        // 检查是否启用音效且播放条件满足
        if (!enableAudioEffects || effectSource == null || clip == null)
            return;

        // 控制播放频率，避免同时播放过多音效
        if (Time.time - lastAudioPlayTime < audioDelay)
        {
            // With audioDelay 0.1, a fruit at 2.00 s plays, another at 2.05 s is silent, and one
            // at 2.12 s plays.
            return; // 如果距离上次播放时间太短，跳过播放
        }

        // 播放音效
        effectSource.PlayOneShot(clip);
        
        // 记录播放时间
        lastAudioPlayTime = Time.time;
    }

    /// <summary>
    /// 切换音效开关
    /// </summary>
    public void ToggleAudioEffects()
    {
        enableAudioEffects = !enableAudioEffects;
        if (!enableAudioEffects && effectSource != null)
        {
            // Stop also cuts off PlayOneShot sounds already playing on this source.
            effectSource.Stop();
        }
    }

    /// <summary>
    /// 切换背景音乐开关
    /// </summary>
    public void ToggleBackgroundMusic()
    {
        // Flipping the flag alone would not change playback, so the matching Play or Stop follows.
        enableBackgroundMusic = !enableBackgroundMusic;
        if (enableBackgroundMusic)
        {
            PlayBackgroundMusic();
        }
        else
        {
            StopBackgroundMusic();
        }
    }

    /// <summary>
    /// 暂停背景音乐
    /// </summary>
    public void PauseAudio()
    {
        if (musicSource != null && musicSource.isPlaying)
        {
            // Pause keeps the playback position so that ResumeAudio continues from there.
            musicSource.Pause();
        }
    }

    /// <summary>
    /// 恢复背景音乐
    /// </summary>
    public void ResumeAudio()
    {
        // Resumes only while the flag is still on, so music switched off during a pause stays
        // silent.
        if (musicSource != null && !musicSource.isPlaying && enableBackgroundMusic)
        {
            musicSource.UnPause();
        }
    }
}
