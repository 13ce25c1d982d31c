/*
 * Drives a sound on/off button. The state is stored in PlayerPrefs under "SoundEnabled",
 * defaulting to on, and applied by setting AudioListener.volume, which mutes or unmutes all audio.
 * Start loads the stored value, applies it, binds the button and sets the label. ToggleSound and
 * SetSoundEnabled save, apply and relabel on each change.
 */
using UnityEngine;
using UnityEngine.UI;

namespace RainbowJump.Scripts
{
    public class SettingsButton : MonoBehaviour
    {
        [Header("音效控制")]
        public Button soundToggleButton; // 音效开关按钮
        public Text soundButtonText; // 按钮文本
        /// <summary>
        /// These are the label strings shown for the on and off states.
        /// </summary>
        public string soundOnText = "音效：开";
        public string soundOffText = "音效：关";

        [Header("音效设置")]
        public AudioClip buttonClickSound; // 按钮点击音效

        /// <summary>
        /// This default is replaced in Start by the stored value.
        /// </summary>
        private bool isSoundEnabled = true; // 当前音效状态
        private AudioSource audioSource; // 音效源
        private Manager gameManager; // 游戏管理器引用

        void Start()
        {
            // The settings are loaded before the display is updated so that the label matches the
            // stored state. The listener volume changes only once this object starts.
            InitializeSettings();
        }

        /// <summary>
        /// 初始化设置
        /// </summary>
        void InitializeSettings()
        {
            // 获取或创建音效源
            SetupAudioSource();
            
            // 获取Manager的引用
            gameManager = Object.FindObjectOfType<Manager>();
            
            // 加载保存的设置
            LoadSoundSettings();
            
            // 绑定按钮事件
            SetupButtonEvents();
            
            // 更新按钮显示
            UpdateButtonDisplay();
        }

        /// <summary>
        /// 设置音效源
        /// </summary>
        void SetupAudioSource()
        {
            audioSource = GetComponent<AudioSource>();
            // A source added here keeps Unity's default settings, which is enough for PlayOneShot.
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }

        /// <summary>
        /// 加载音效设置
        /// </summary>
        void LoadSoundSettings()
        {
            // 从PlayerPrefs加载音效设置
            isSoundEnabled = PlayerPrefs.GetInt("SoundEnabled", 1) == 1;
            
            // 应用设置
            ApplySoundSettings();
        }

        /// <summary>
        /// 设置按钮事件
        /// </summary>
        void SetupButtonEvents()
        {
            if (soundToggleButton != null)
            {
                // The listener added here is removed in OnDestroy.
                soundToggleButton.onClick.AddListener(ToggleSound);
            }
        }

        /// <summary>
        /// 切换音效开关
        /// </summary>
        public void ToggleSound()
        {
            // 播放点击音效（在切换前且已启用时播放）
            PlayButtonSound();
            
            // 切换状态
            isSoundEnabled = !isSoundEnabled;
            
            // 保存设置
            SaveSoundSettings();
            
            // 应用设置
            ApplySoundSettings();
            
            // 更新按钮显示
            UpdateButtonDisplay();
        }

        /// <summary>
        /// 保存音效设置
        /// </summary>
        void SaveSoundSettings()
        {
            PlayerPrefs.SetInt("SoundEnabled", isSoundEnabled ? 1 : 0);
            // Saving writes the preference out at once, rather than waiting for the application to
            // quit.
            PlayerPrefs.Save();
        }

        /// <summary>
        /// 应用音效设置
        /// </summary>
        void ApplySoundSettings()
        {
            // 设置全局音效开关
            AudioListener.volume = isSoundEnabled ? 1f : 0f;
        }

        /// <summary>
        /// 更新按钮显示
        /// </summary>
        void UpdateButtonDisplay()
        {
            if (soundButtonText != null)
            {
                // The text only changes when a Text reference is assigned.
                soundButtonText.text = isSoundEnabled ? soundOnText : soundOffText;
            }
        }

        /// <summary>
        /// 播放按钮点击音效
        /// </summary>
        void PlayButtonSound()
        {
            // ToggleSound calls this before flipping the flag, so turning sound off still plays a
            // click at full volume, while turning it on plays none. The Manager's button sound is
            // used only when this component's own source or clip is missing.
            if (audioSource != null && buttonClickSound != null && isSoundEnabled)
            {
                // 直接播放按钮音效
                audioSource.PlayOneShot(buttonClickSound);
            }
            else if (gameManager != null && isSoundEnabled)
            {
                // 或者通过游戏管理器播放
                gameManager.PlayButtonSound();
            }
        }

        /// <summary>
        /// 获取当前音效状态
        /// </summary>
        public bool IsSoundEnabled()
        {
            return isSoundEnabled;
        }

        /// <summary>
        /// 设置音效状态（外部调用）
        /// </summary>
        public void SetSoundEnabled(bool enabled)
        {
            // This path skips the click sound and saves even when the value has not changed.
            isSoundEnabled = enabled;
            SaveSoundSettings();
            ApplySoundSettings();
            UpdateButtonDisplay();
        }

        /// <summary>
        /// 清理资源
        /// </summary>
        void OnDestroy()
        {
            // 取消按钮事件监听
            if (soundToggleButton != null)
            {
                // Removing the listener keeps the button from calling ToggleSound on a destroyed
                // component.
                soundToggleButton.onClick.RemoveListener(ToggleSound);
            }
            
            // 清理对游戏管理器的引用
            gameManager = null;
            
            // 清理音效源引用
            audioSource = null;
        }
    }
}
