using UnityEngine;

/// <summary>
/// FtfAudioManager - 游戏音频管理器
/// 
/// 功能说明：
/// - 管理游戏背景音乐的播放和循环
/// - 处理各种音效的播放（正确选择、错误选择、过关、游戏结束）
/// - 提供音量控制功能
/// - 统一管理游戏中的所有音频资源
/// 
/// 使用方法：
/// 1. 将此脚本添加到场景中的一个空GameObject上
/// 2. 在Inspector中分配音频片段到对应字段
/// 3. 其他脚本可以通过FtfAudioManager.Instance访问音频功能
/// 
/// 音频文件说明：
/// - backgroundMusic: 背景音乐
/// - flagCorrectSound: 正确选择音效
/// - flagWrongSound: 错误选择音效  
/// - levelCompleteSound: 过关音效
/// - gameOverSound: 游戏结束音效
/// </summary>
public class FtfAudioManager : MonoBehaviour
{
    [Header("音频源")]
    public AudioSource musicSource;    // 背景音乐音频源
    public AudioSource soundSource;   // 音效音频源

    [Header("音频资源")]
    public AudioClip backgroundMusic;      // 背景音乐
    public AudioClip flagCorrectSound;    // 正确选择音效
    public AudioClip flagWrongSound;      // 错误选择音效
    public AudioClip levelCompleteSound;  // 过关音效
    public AudioClip gameOverSound;       // 游戏结束音效

    [Header("音量设置")]
    [Range(0f, 1f)]
    public float musicVolume = 0.5f;      // 音乐音量
    [Range(0f, 1f)]
    public float soundVolume = 0.7f;      // 音效音量

    // 单例模式，确保全局只有一个AudioManager实例
    private static FtfAudioManager instance;
	/// <summary>
	/// 获取音频管理器单例实例
	/// </summary>
	public static FtfAudioManager Instance => instance;

    /// <summary>
    /// Unity生命周期方法 - 在脚本实例被加载时调用
    /// 用于设置单例模式，确保只有一个AudioManager实例
    /// </summary>
	private void Awake()
	{
        // 单例模式实现：如果已存在实例且不是当前对象，则销毁当前对象
        if (instance != null && instance != this)
		{
			// A later duplicate destroys its whole GameObject, not just this component, and
			// returns before touching the audio sources.
			Destroy(gameObject);
			return;
		}
        
        // 设置单例实例
        instance = this;
        
        // 初始化音频源
        InitializeAudioSources();
	}

	/// <summary>
	/// 初始化音频源
	/// 如果音频源为空，则创建新的音频源
	/// </summary>
	private void InitializeAudioSources()
	{
		// 初始化背景音乐源
		if (musicSource == null)
		{
			// 创建专门的背景音乐GameObject
			GameObject musicObj = new GameObject("Background Music");
			// Sources created here are children of the manager, so they are destroyed with it.
			musicObj.transform.SetParent(transform);
			musicSource = musicObj.AddComponent<AudioSource>();
			musicSource.loop = true;  // 背景音乐需要循环播放
			musicSource.playOnAwake = false;  // 不自动播放
			// The slider volumes only take effect here for sources built at runtime.
			// Inspector-assigned sources keep their own volume until a play or setter call.
			musicSource.volume = musicVolume;  // 设置音量
			musicSource.spatialBlend = 0;  // 2D音效，不受距离影响
		}
		
		// 初始化音效源
		if (soundSource == null)
		{
			// 创建专门的音效GameObject
			GameObject soundObj = new GameObject("Sound Effects");
			soundObj.transform.SetParent(transform);
			soundSource = soundObj.AddComponent<AudioSource>();
			soundSource.loop = false;  // 音效不循环
			soundSource.playOnAwake = false;  // 不需要自动播放
			soundSource.volume = soundVolume;  // 设置音量
			soundSource.spatialBlend = 0;  // 2D音效
		}
	}

	/// <summary>
	/// 播放背景音乐
	/// 会检查音频源状态和音频片段是否与当前播放的内容一致
	/// </summary>
	public void PlayBackgroundMusic()
	{
		// 确保音频源有效且有背景音乐
		if (musicSource != null && backgroundMusic != null)
		{
			// 如果音乐未播放或当前播放的不是目标音乐，则开始播放
			if (!musicSource.isPlaying || musicSource.clip != backgroundMusic)
			{
				musicSource.clip = backgroundMusic;  // 设置音频片段
				musicSource.volume = musicVolume;    // 应用音量设置
				musicSource.Play();                  // 开始播放
			}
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
	/// 播放正确国旗选择的音效
	/// </summary>
	public void PlayFlagCorrectSound()
	{
		PlaySoundEffect(flagCorrectSound);
	}

	/// <summary>
	/// 播放错误国旗选择的音效
	/// </summary>
	public void PlayFlagWrongSound()
	{
		PlaySoundEffect(flagWrongSound);
	}

	/// <summary>
	/// 播放关卡完成音效
	/// </summary>
	public void PlayLevelCompleteSound()
	{
		PlaySoundEffect(levelCompleteSound);
	}

	/// <summary>
	/// 播放游戏结束音效
	/// </summary>
	public void PlayGameOverSound()
	{
		PlaySoundEffect(gameOverSound);
	}

	/// <summary>
	/// 播放音效的通用方法
	/// </summary>
	/// <param name="clip">要播放的音效片段</param>
	private void PlaySoundEffect(AudioClip clip)
	{
		// 确保音频源和音效片段都有效
		if (soundSource != null && clip != null)
		{
			// This volume is shared by all overlapping one-shots on the source, so changing it
			// affects effects that are still playing.
			soundSource.volume = soundVolume;  // 应用音量设置
			soundSource.PlayOneShot(clip);    // 播放单次音效（不影响其他音效）
		}
	}
	
	/// <summary>
	/// 设置音乐音量
	/// </summary>
	/// <param name="volume">音量值 (0.0-1.0)</param>
	public void SetMusicVolume(float volume)
	{
		// 将音量限制在0-1范围内
		musicVolume = Mathf.Clamp01(volume);
		if (musicSource != null)
		{
			musicSource.volume = musicVolume;  // 更新音频源音量
		}
	}
	
	/// <summary>
	/// 设置音效音量
	/// </summary>
	/// <param name="volume">音量值 (0.0-1.0)</param>
	public void SetSoundVolume(float volume)
	{
		// 将音量限制在0-1范围内
		soundVolume = Mathf.Clamp01(volume);
		if (soundSource != null)
		{
			soundSource.volume = soundVolume;  // 更新音频源音量
		}
	}
	
	/// <summary>
	/// 停止所有音频播放
	/// </summary>
	public void StopAllAudio()
	{
		StopBackgroundMusic();  // 停止背景音乐
		if (soundSource != null)
		{
			// Stop on the source also cuts effects started with PlayOneShot on it.
			soundSource.Stop();  // 停止所有音效
		}
	}
	
	/// <summary>
	/// Unity生命周期方法 - 在脚本实例被销毁时调用
	/// 用于清理资源和重置单例
	/// </summary>
	private void OnDestroy()
	{
		StopAllAudio();  // 停止所有音频
		// A duplicate being destroyed must not clear the surviving instance.
		if (instance == this)
		{
			instance = null;  // 清空单例引用
		}
	}
}
