/*
 * Central audio hub: Awake registers the component as the static MainSoundGallery, indexes the
 * clip array by name, and sets up one looping music source and one one-shot effects source, and
 * then Start begins the background music. Static PlaySound calls look up clips by name and play
 * them through the effects source, while the volume setters clamp the levels and apply them to the
 * sources. The MuteMusic flag in qmptDataStorage gates both music and effects, and ToggleMute
 * flips it, saves it, and starts or stops the music to match.
 */
using System.Collections.Generic;
using UnityEngine;

namespace BallPuzzlePlatformer2D
{
    // 音效中心
    public class qmptSoundGallery : MonoBehaviour
    {
        [Header("音效设置")]
        public AudioClip[] sounds;
        /// <summary>
        /// Filled in Awake from sounds and keyed by each clip's name, which is the name that
        /// PlaySound callers must pass.
        /// </summary>
        public Dictionary<string, AudioClip> SoundList;
        
        [Header("背景音乐")]
        public AudioClip backgroundMusicClip;
        
        [Header("音量控制")]
        [Range(0f, 1f)]
        public float musicVolume = 0.5f;
        [Range(0f, 1f)]
        public float sfxVolume = 0.8f;
        
        // Main sound gallery instance
        public static qmptSoundGallery MainSoundGallery;
        
        // 音频源
        private AudioSource musicSource;
        private AudioSource sfxSource;

        private void Awake()
        {
            // Assigned before anything else, so if several galleries wake, the last one becomes
            // the target of the static calls.
            MainSoundGallery = this;

            SoundList = new Dictionary<string, AudioClip>();
            for (int i = 0; i < sounds.Length; i++)
            {
                if (sounds[i] == null)
                    continue;

                string soundName = sounds[i].name;
                if (SoundList.ContainsKey(soundName))
                {
                    // Duplicate names get the array index appended: two clips named jump at
                    // indices 0 and 3 are stored as jump and jump3.
                    soundName = soundName + i.ToString();
                }
                SoundList.Add(soundName, sounds[i]);
            }
            
            // 初始化音频源
            SetupAudioSources();
        }
        
        private void Start()
        {
            // 游戏开始时播放背景音乐
            PlayBackgroundMusic();
        }
        
        /// <summary>
        /// 设置音频源
        /// </summary>
        private void SetupAudioSources()
        {
            // 使用已有的AudioSource组件或创建新的
            AudioSource[] existingSources = GetComponents<AudioSource>();
            
            if (existingSources.Length == 0)
            {
                // 创建两个音频源：一个用于音乐，一个用于音效
                musicSource = gameObject.AddComponent<AudioSource>();
                sfxSource = gameObject.AddComponent<AudioSource>();
            }
            else if (existingSources.Length == 1)
            {
                // 只有一个音频源：用于音乐，创建一个新的用于音效
                musicSource = existingSources[0];
                sfxSource = gameObject.AddComponent<AudioSource>();
            }
            else
            {
                // 已有两个音频源
                musicSource = existingSources[0];
                sfxSource = existingSources[1];
            }
            
            // 配置音乐音频源
            musicSource.loop = true;
            musicSource.playOnAwake = false;
            // The Inspector volumes are copied to the sources here, so later changes must go
            // through SetMusicVolume or SetSFXVolume to take effect.
            musicSource.volume = musicVolume;
            
            // 配置音效音频源
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
            sfxSource.volume = sfxVolume;
        }
        
        /// <summary>
        /// 播放背景音乐
        /// </summary>
        public void PlayBackgroundMusic()
        {
            // The isPlaying check keeps repeated calls from restarting a track that is already
            // playing.
            if (backgroundMusicClip != null && musicSource != null && !musicSource.isPlaying)
            {
                // 检查是否静音
                if (qmptDataStorage.Instance != null && qmptDataStorage.Instance.MuteMusic)
                {
                    return;
                }
                
                musicSource.clip = backgroundMusicClip;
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
        /// 播放音效
        /// </summary>
        /// <param name="soundName">音效名称</param>
        public static void PlaySound(string soundName)
        {
            if (MainSoundGallery == null)
            {
                Debug.LogWarning("[qmptSoundGallery] MainSoundGallery is null!");
                return;
            }

            // 检查是否静音
            if (qmptDataStorage.Instance != null && qmptDataStorage.Instance.MuteMusic)
            {
                return;
            }

            if (MainSoundGallery.SoundList.ContainsKey(soundName))
            {
                MainSoundGallery.sfxSource.PlayOneShot(MainSoundGallery.SoundList[soundName]);
            }
            else
            {
                Debug.LogWarning($"[qmptSoundGallery] Sound '{soundName}' not found in SoundList!");
            }
        }
        
        /// <summary>
        /// 播放音效（带音量调节）
        /// </summary>
        /// <param name="soundName">音效名称</param>
        /// <param name="volumeScale">音量缩放（0-1）</param>
        public static void PlaySound(string soundName, float volumeScale)
        {
            // Unlike the one-argument overload, this one returns silently when the gallery or the
            // clip name is missing.
            if (MainSoundGallery == null) return;
            
            // 检查是否静音
            if (qmptDataStorage.Instance != null && qmptDataStorage.Instance.MuteMusic)
            {
                return;
            }
            
            if (MainSoundGallery.SoundList.ContainsKey(soundName))
            {
                // PlayOneShot's scale multiplies the source volume, and sfxVolume is applied here
                // again: with sfxVolume 0.8 and volumeScale 1, the clip plays at 0.8 × 0.8 = 0.64.
                MainSoundGallery.sfxSource.PlayOneShot(MainSoundGallery.SoundList[soundName], volumeScale * MainSoundGallery.sfxVolume);
            }
        }
        
        /// <summary>
        /// 设置背景音乐音量
        /// </summary>
        /// <param name="volume">音量（0-1）</param>
        public static void SetMusicVolume(float volume)
        {
            if (MainSoundGallery != null && MainSoundGallery.musicSource != null)
            {
                // Out-of-range input is clamped, so 1.3 becomes 1 and -0.2 becomes 0; nothing
                // happens until a gallery has run Awake.
                MainSoundGallery.musicVolume = Mathf.Clamp01(volume);
                MainSoundGallery.musicSource.volume = MainSoundGallery.musicVolume;
            }
        }
        
        /// <summary>
        /// 设置音效音量
        /// </summary>
        /// <param name="volume">音量（0-1）</param>
        public static void SetSFXVolume(float volume)
        {
            if (MainSoundGallery != null && MainSoundGallery.sfxSource != null)
            {
                // This also changes the base that the two-argument PlaySound scales from, through
                // both sfxVolume and the source volume.
                MainSoundGallery.sfxVolume = Mathf.Clamp01(volume);
                MainSoundGallery.sfxSource.volume = MainSoundGallery.sfxVolume;
            }
        }
        
        /// <summary>
        /// 切换静音状态
        /// </summary>
        public static void ToggleMute()
        {
            if (qmptDataStorage.Instance != null)
            {
                // The flag is saved before the music reacts, and with no storage instance the call
                // does nothing at all.
                qmptDataStorage.Instance.MuteMusic = !qmptDataStorage.Instance.MuteMusic;
                qmptDataStorage.Instance.SaveData();
                
                // 更新背景音乐状态
                if (qmptDataStorage.Instance.MuteMusic)
                {
                    MainSoundGallery?.StopBackgroundMusic();
                }
                else
                {
                    MainSoundGallery?.PlayBackgroundMusic();
                }
            }
        }

        private void OnDestroy()
        {
            // Only the registered instance clears the static reference, so destroying an older
            // duplicate does not orphan the active one.
            if (MainSoundGallery == this)
            {
                MainSoundGallery = null;
            }
        }
    }
}
