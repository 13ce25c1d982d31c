/*
 * Plays spoken word clips and short sound effects through two separate AudioSources, and keeps one
 * instance alive across scene loads. Awake claims the static Instance, prepares both sources and
 * builds an uppercase lookup dictionary from the serialized word list. Start then applies volumes
 * and seeds translations, so word lookups work as soon as Awake has run. Word playback goes
 * through the dictionary and records each played key in an access queue and a loaded set; in this
 * code those two collections only feed GetCachedAudioCount. EnsureInstance lets static callers
 * reach a manager that has not registered itself yet.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

public class XyAudioManager : MonoBehaviour
{
    /// <summary>
    /// Each source's volume is master times its channel level, e.g. master 0.5 and sfx 0.7 give the
    /// effects source 0.35; changing a field here at runtime has no effect until
    /// ApplyVolumeSettings runs.
    /// </summary>
    [Header("音量设置")]
    [Range(0f, 1f)]
    public float masterVolume = 1.0f;
    [Range(0f, 1f)]
    public float voiceVolume = 1.0f;
    [Range(0f, 1f)]
    public float sfxVolume = 0.7f;

    [Header("音频源")]
    public AudioSource wordAudioSource;
    public AudioSource sfxAudioSource;

    [Header("音频剪辑")]
    public AudioClip correctSound;
    public AudioClip wrongSound;
    public AudioClip completeSound;
    public AudioClip buttonClickSound;

    /// <summary>
    /// Serialized source for the lookup dictionary and for translations; entries may carry a null
    /// clip (added by SetChineseTranslation) and those are skipped when the dictionary is built.
    /// </summary>
    [Header("单词语音")]
    public List<WordAudioClip> wordAudioClips = new List<WordAudioClip>();

    // 优化：使用字典加快查找速度
    private Dictionary<string, AudioClip> wordAudioDict = new Dictionary<string, AudioClip>();

    [Header("移动端优化设置")]
    [SerializeField] private bool enableAudioCompression = true;
    /// <summary>
    /// Upper bound on how many keys the access queue keeps; keys pushed past it are also dropped
    /// from currentlyLoaded.
    /// </summary>
    [SerializeField] private int maxCachedAudioClips = 20;
    
    // 音频剪辑缓存队列，用于管理内存
    private Queue<string> audioAccessQueue = new Queue<string>();
    // 跟踪当前已加载的音频剪辑
    private HashSet<string> currentlyLoaded = new HashSet<string>();

    // 单例模式
    public static XyAudioManager Instance { get; private set; }

    // 单词音频剪辑类
    [System.Serializable]
    public class WordAudioClip
    {
        /// <summary>
        /// The constructor uppercases this, but entries typed in the Inspector keep their casing,
        /// which is why lookups uppercase again before comparing.
        /// </summary>
        public string word;
        public string chineseTranslation;
        public AudioClip audioClip;

        // 构造函数
        public WordAudioClip(string w, AudioClip clip, string chinese = "")
        {
            // A null word throws here, because ToUpper is called on it.
            word = w.ToUpper();
            audioClip = clip;
            chineseTranslation = chinese;
        }
    }

    /// <summary>
    /// The first instance claims the singleton and survives scene loads; it builds the dictionary
    /// here rather than in Start so that other objects' Start methods can already play words.
    /// </summary>
    private void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            InitializeAudioSources();
            BuildWordAudioDictionary();
        }
        else if (Instance != this)
        {
            // Destroying a duplicate still runs its OnDestroy, which stops and clears only that
            // copy; the Instance check there leaves the surviving singleton registered.
            Destroy(gameObject);
        }
    }

    private void Start()
    {
        ApplyVolumeSettings();
        // Runs after Awake, so the seeded translation-only entries are added after the dictionary
        // was built and never enter it.
        InitializeChineseTranslations();
    }

    /// <summary>
    /// Sources not assigned in the Inspector are created as child objects, so they are destroyed
    /// together with the manager.
    /// </summary>
    private void InitializeAudioSources()
    {
        // 检查是否已分配音频源，如果没有则创建
        if (wordAudioSource == null)
        {
            GameObject wordAudioObj = new GameObject("WordAudioSource");
            wordAudioObj.transform.SetParent(transform);
            wordAudioSource = wordAudioObj.AddComponent<AudioSource>();
        }

        if (sfxAudioSource == null)
        {
            GameObject sfxAudioObj = new GameObject("SFXAudioSource");
            sfxAudioObj.transform.SetParent(transform);
            sfxAudioSource = sfxAudioObj.AddComponent<AudioSource>();
        }

        // 设置基本属性
        if (wordAudioSource != null)
        {
            wordAudioSource.playOnAwake = false;
            wordAudioSource.loop = false;
            // In Unity a lower priority number is more important, so when voices run short the
            // word source (128) is kept over the effects source (200).
            wordAudioSource.priority = 128;
            wordAudioSource.spatialBlend = 0f; // 2D音频
        }

        if (sfxAudioSource != null)
        {
            sfxAudioSource.playOnAwake = false;
            sfxAudioSource.loop = false;
            sfxAudioSource.priority = 200;
            sfxAudioSource.spatialBlend = 0f; // 2D音频
        }
    }

    // 构建单词音频字典以提升查找效率
    private void BuildWordAudioDictionary()
    {
        wordAudioDict.Clear();
        // Each valid entry can register two keys. For example, word text "tall " with a clip named
        // "tall" gives "TALL " and "TALL", both pointing to the same clip; on duplicate keys the
        // earliest list entry wins.
        foreach (var wordAudio in wordAudioClips)
        {
            if (wordAudio.audioClip != null && !string.IsNullOrEmpty(wordAudio.word))
            {
                // 不仅键保存为原始单词（大写），还保存为音频名称（大写）
                // 这样可以匹配单词文本中的"tall "和音频名称"TALL"
                string audioClipName = wordAudio.audioClip.name.ToUpper();
                string wordTextUpper = wordAudio.word.ToUpper();

                // 将单词文本作为键
                if (!wordAudioDict.ContainsKey(wordTextUpper))
                {
                    wordAudioDict.Add(wordTextUpper, wordAudio.audioClip);
                }

                // 将音频剪辑名称也作为键
                if (audioClipName != wordTextUpper && !wordAudioDict.ContainsKey(audioClipName))
                {
                    wordAudioDict.Add(audioClipName, wordAudio.audioClip);
                }

                Debug.Log($"添加音频映射: '{wordTextUpper}' -> '{wordAudio.audioClip.name}'");
                if (audioClipName != wordTextUpper)
                {
                    Debug.Log($"添加音频映射: '{audioClipName}' -> '{wordAudio.audioClip.name}'");
                }
            }
        }

        Debug.Log($"音频字典构建完成，共 {wordAudioDict.Count} 个音频剪辑");
    }

    /// <summary>
    /// 应用音量设置
    /// </summary>
    private void ApplyVolumeSettings()
    {
        if (wordAudioSource != null)
        {
            wordAudioSource.volume = masterVolume * voiceVolume;
        }

        if (sfxAudioSource != null)
        {
            sfxAudioSource.volume = masterVolume * sfxVolume;
        }
    }

    /// <summary>
    /// 播放单词音频
    /// </summary>
    /// <param name="word">单词</param>
    public void PlayWordAudio(string word)
    {
        // A null word throws at ToUpper below, because only the source is checked here.
        if (wordAudioSource == null) return;

        // 查找对应单词的音频剪辑（使用大写字母匹配）
        string upperWord = word.ToUpper();
        
        // 先尝试原始单词匹配（包括带空格的匹配）
        if (wordAudioDict.ContainsKey(upperWord))
        {
            // Assigning a new clip and calling Play restarts the word source, so a new word cuts
            // off the one still playing.
            AudioClip audioClip = wordAudioDict[upperWord];
            if (audioClip != null)
            {
                // 缓存管理
                UpdateAudioAccessQueue(upperWord);
                
                wordAudioSource.clip = audioClip;
                wordAudioSource.Play();
                Debug.Log($"播放单词音频: {upperWord}");
                return;
            }
        }

        // 如果原始单词没有匹配到，尝试添加空格后匹配（用于处理带空格的单词显示）
        string wordWithSpace = upperWord + " ";
        // Fallback for entries whose word text ends in a space, e.g. "tall" becomes "TALL " and
        // matches an entry saved as "tall ".
        if (wordAudioDict.ContainsKey(wordWithSpace))
        {
            AudioClip audioClip = wordAudioDict[wordWithSpace];
            if (audioClip != null)
            {
                // 缓存管理
                UpdateAudioAccessQueue(wordWithSpace);
                
                wordAudioSource.clip = audioClip;
                wordAudioSource.Play();
                Debug.Log($"播放单词音频（带空格版本）: {wordWithSpace}");
                return;
            }
        }

        // Reached when neither key exists or the stored clip is null; completeSound then plays
        // instead of the word.
        Debug.LogWarning($"未找到单词 '{word}' 的音频文件");

        // 如果没有找到音频，播放完成音效
        PlaySFX(completeSound);
    }

    /// <summary>
    /// 播放正确音效
    /// </summary>
    public void PlayCorrectSound()
    {
        PlaySFX(correctSound);
    }

    /// <summary>
    /// 播放错误音效
    /// </summary>
    public void PlayWrongSound()
    {
        PlaySFX(wrongSound);
    }

    /// <summary>
    /// 播放完成音效
    /// </summary>
    public void PlayCompleteSound()
    {
        PlaySFX(completeSound);
    }

    /// <summary>
    /// 播放按钮点击音效
    /// </summary>
    public void PlayButtonClickSound()
    {
        PlaySFX(buttonClickSound);
    }

    /// <summary>
    /// 安全播放按钮点击音效（静态方法，确保实例存在）
    /// </summary>
    public static void SafePlayButtonClick()
    {
        // Goes through EnsureInstance so a button click still plays when Instance has not been
        // set; it does nothing when no manager exists in the scene.
        XyAudioManager audioManager = EnsureInstance();
        if (audioManager != null)
        {
            audioManager.PlayButtonClickSound();
        }
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="clip">音频剪辑</param>
    private void PlaySFX(AudioClip clip)
    {
        if (sfxAudioSource != null && clip != null)
        {
            // PlayOneShot layers clips on the one source, so overlapping effects do not cut each
            // other off, while Stop on the source ends all of them together.
            sfxAudioSource.PlayOneShot(clip);
        }
    }

    /// <summary>
    /// 停止音频
    /// </summary>
    public void StopAllAudio()
    {
        if (wordAudioSource != null)
        {
            wordAudioSource.Stop();
        }

        if (sfxAudioSource != null)
        {
            sfxAudioSource.Stop();
        }
    }

    /// <summary>
    /// 停止单词音频
    /// </summary>
    public void StopWordAudio()
    {
        if (wordAudioSource != null)
        {
            wordAudioSource.Stop();
        }
    }

    /// <summary>
    /// 停止音效
    /// </summary>
    public void StopSFX()
    {
        if (sfxAudioSource != null)
        {
            sfxAudioSource.Stop();
        }
    }

    /// <summary>
    /// 设置音量
    /// </summary>
    /// <param name="volume">音量值 (0-1)</param>
    public void SetMasterVolume(float volume)
    {
        // Out-of-range input is clamped, e.g. 1.5 becomes 1 and -0.2 becomes 0, before both source
        // volumes are recomputed.
        masterVolume = Mathf.Clamp01(volume);
        ApplyVolumeSettings();
    }

    /// <summary>
    /// 设置语音音量
    /// </summary>
    /// <param name="volume">音量值 (0-1)</param>
    public void SetVoiceVolume(float volume)
    {
        voiceVolume = Mathf.Clamp01(volume);
        ApplyVolumeSettings();
    }

    /// <summary>
    /// 设置音效音量
    /// </summary>
    /// <param name="volume">音量值 (0-1)</param>
    public void SetSFXVolume(float volume)
    {
        sfxVolume = Mathf.Clamp01(volume);
        ApplyVolumeSettings();
    }

    /// <summary>
    /// 添加单词音频映射
    /// </summary>
    /// <param name="word">单词</param>
    /// <param name="audioClip">音频剪辑</param>
    public void AddWordAudio(string word, AudioClip audioClip)
    {
        // Registers only the uppercased word, not the clip name, and overwrites an existing key; a
        // later BuildWordAudioDictionary would instead keep the earliest list entry for that word.
        if (audioClip == null || string.IsNullOrEmpty(word)) return;

        string upperWord = word.ToUpper();
        WordAudioClip newWordAudioClip = new WordAudioClip(upperWord, audioClip, "");

        // 添加到列表
        wordAudioClips.Add(newWordAudioClip);

        // 同时更新音频字典以保持一致性
        if (!wordAudioDict.ContainsKey(upperWord))
        {
            wordAudioDict.Add(upperWord, audioClip);
        }
        else
        {
            wordAudioDict[upperWord] = audioClip;
        }
    }

    /// <summary>
    /// 移除单词音频映射
    /// </summary>
    /// <param name="word">单词</param>
    public void RemoveWordAudio(string word)
    {
        // Only the word key is removed, so a separate clip-name key from BuildWordAudioDictionary
        // stays playable; list entries are matched by exact string, so entries stored in lowercase
        // are kept.
        string upperWord = word.ToUpper();

        // 从字典中移除
        if (wordAudioDict.ContainsKey(upperWord))
        {
            wordAudioDict.Remove(upperWord);
        }

        // 从列表中移除所有匹配的项
        // 使用for循环倒序移除以避免在遍历时修改集合
        for (int i = wordAudioClips.Count - 1; i >= 0; i--)
        {
            if (wordAudioClips[i].word == upperWord)
            {
                wordAudioClips.RemoveAt(i);
            }
        }
    }

    /// <summary>
    /// 检查是否存在指定单词的音频
    /// </summary>
    /// <param name="word">单词</param>
    /// <returns>是否存在</returns>
    public bool HasWordAudio(string word)
    {
        string upperWord = word.ToUpper();
        // Checks only the exact uppercased key, not the trailing-space variant that PlayWordAudio
        // also tries.
        return wordAudioDict.ContainsKey(upperWord) && wordAudioDict[upperWord] != null;
    }

    /// <summary>
    /// 获取单词的中文释义
    /// </summary>
    /// <param name="word">单词</param>
    /// <returns>中文释义，未找到时返回空字符串</returns>
    public string GetChineseTranslation(string word)
    {
        string upperWord = word.ToUpper();
        // Linear scan that returns the first matching entry's translation; with no match the
        // result is an empty string.
        foreach (var wordAudio in wordAudioClips)
        {
            if (wordAudio.word.ToUpper() == upperWord)
            {
                return wordAudio.chineseTranslation;
            }
        }
        return "";
    }

    /// <summary>
    /// 设置单词的中文释义
    /// </summary>
    /// <param name="word">单词</param>
    /// <param name="chineseTranslation">中文释义</param>
    public void SetChineseTranslation(string word, string chineseTranslation)
    {
        string upperWord = word.ToUpper();

        // 已存在则更新释义
        for (int i = 0; i < wordAudioClips.Count; i++)
        {
            if (wordAudioClips[i].word.ToUpper() == upperWord)
            {
                // Rewrites the stored word in uppercase so later exact comparisons, such as in
                // RemoveWordAudio, match.
                wordAudioClips[i].word = upperWord;
                wordAudioClips[i].chineseTranslation = chineseTranslation;
                return;
            }
        }

        // 不存在则添加新的条目（无音频）
        WordAudioClip newWordAudioClip = new WordAudioClip(upperWord, null, chineseTranslation);
        // New entries carry no clip, so they provide a translation only and are never added to the
        // dictionary.
        wordAudioClips.Add(newWordAudioClip);
    }

    /// <summary>
    /// 初始化默认的中文释义
    /// </summary>
    public void InitializeChineseTranslations()
    {
        SetChineseTranslation("APPLE", "苹果");
        SetChineseTranslation("BOOK", "书");
        SetChineseTranslation("CAT", "猫");
        SetChineseTranslation("DOG", "狗");
        SetChineseTranslation("EGG", "鸡蛋");
        SetChineseTranslation("FISH", "鱼");
        SetChineseTranslation("GAME", "游戏");
        SetChineseTranslation("HOUSE", "房子");
        SetChineseTranslation("ICE", "冰");
        SetChineseTranslation("JUICE", "果汁");
        SetChineseTranslation("SCHOOL", "学校");
    }
    
    /// <summary>
    /// 预加载音频以减少播放延迟
    /// </summary>
    public void PreloadAudio()
    {
        // StartCoroutine needs this component active and enabled; the coroutine stops if the
        // object is disabled.
        StartCoroutine(PreloadAudioCoroutine());
    }
    
    private System.Collections.IEnumerator PreloadAudioCoroutine()
    {
        // 延迟一帧，让其他初始化完成
        yield return null;
        
        // 临时记录原始音量
        float originalVolume = sfxAudioSource.volume;
        // The clips are played at zero source volume, and the volume in effect before is put back
        // once all four steps finish.
        sfxAudioSource.volume = 0f; // 设置音量为0避免实际播放
        
        // 预播放一些常用音效以完成预加载
        if (correctSound != null)
        {
            sfxAudioSource.PlayOneShot(correctSound);
            // Each present clip adds 0.1 s, so preloading takes up to 0.4 s; a volume set on the
            // effects source during that time is overwritten by the restore.
            yield return new WaitForSeconds(0.1f); // 短暂延迟确保加载
        }
        
        if (wrongSound != null)
        {
            sfxAudioSource.PlayOneShot(wrongSound);
            yield return new WaitForSeconds(0.1f);
        }
        
        if (completeSound != null)
        {
            sfxAudioSource.PlayOneShot(completeSound);
            yield return new WaitForSeconds(0.1f);
        }
        
        if (buttonClickSound != null)
        {
            sfxAudioSource.PlayOneShot(buttonClickSound);
            yield return new WaitForSeconds(0.1f);
        }
        
        // 恢复原始音量
        sfxAudioSource.volume = originalVolume;
    }
    
    /// <summary>
    /// 更新音频访问队列，用于内存管理
    /// </summary>
    private void UpdateAudioAccessQueue(string word)
    {
        // 将当前单词放到队列最前面，其余按原顺序保留
        string[] previousWords = audioAccessQueue.ToArray();
        // The queue is rebuilt with the played key first and the others in their previous order,
        // skipping its old copy. With a limit of 3, queue [A,B,C] and a play of D give [D,A,B],
        // and C leaves currentlyLoaded; playing B on [A,B,C] gives [B,A,C].
        audioAccessQueue.Clear();
        audioAccessQueue.Enqueue(word);
        foreach (string cachedWord in previousWords)
        {
            if (cachedWord == word) continue;
            if (audioAccessQueue.Count < maxCachedAudioClips)
            {
                audioAccessQueue.Enqueue(cachedWord);
            }
            else
            {
                currentlyLoaded.Remove(cachedWord);
            }
        }
        
        // 添加到已加载集合
        currentlyLoaded.Add(word);
        
        // 如果超过最大缓存数量，清理多余的音频
        if (audioAccessQueue.Count > maxCachedAudioClips)
        {
            // The rebuild already stops at the limit; this trim dequeues from the front while the
            // count is still above it.
            CleanupLeastUsedAudio();
        }
    }
    
    /// <summary>
    /// 清理最少使用的音频剪辑
    /// </summary>
    private void CleanupLeastUsedAudio()
    {
        while (audioAccessQueue.Count > maxCachedAudioClips)
        {
            string oldestWord = audioAccessQueue.Dequeue();
            currentlyLoaded.Remove(oldestWord);
        }
    }
    
    /// <summary>
    /// 清理所有音频缓存
    /// </summary>
    public void ClearAudioCache()
    {
        // Clears only the bookkeeping collections and forces a full garbage collection; word clips
        // stay referenced by the dictionary and list.
        audioAccessQueue.Clear();
        currentlyLoaded.Clear();
        
        // 强制垃圾回收以释放内存
        System.GC.Collect();
    }
    
    /// <summary>
    /// 获取当前缓存的音频数量
    /// </summary>
    public int GetCachedAudioCount()
    {
        return currentlyLoaded.Count;
    }
    
    /// <summary>
    /// 应用从后台切换时处理
    /// </summary>
    /// <param name="pauseStatus">暂停状态</param>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Going to the background stops sound and clears the cache, while losing focus below only
        // stops sound.
        if (pauseStatus)
        {
            // 应用进入后台时停止所有音频
            StopAllAudio();
            ClearAudioCache(); // 释放内存
        }
    }
    
    /// <summary>
    /// 焦点更改时处理
    /// </summary>
    /// <param name="hasFocus">是否有焦点</param>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            // 失去焦点时停止音频
            StopAllAudio();
        }
    }
    
    /// <summary>
    /// 带实例创建的安全方法用于确保实例始终存在
    /// </summary>
    public static XyAudioManager EnsureInstance()
    {
        // When Instance is unset, this searches the loaded scenes for an active manager, and
        // creates sources for it if Awake has not done so; it returns null when none exists.
        if (Instance == null)
        {
            Instance = FindObjectOfType<XyAudioManager>();
            if (Instance != null && Instance.sfxAudioSource == null)
            {
                Instance.InitializeAudioSources();
            }
        }

        // 如果单词音频字典还没有构建，且wordAudioClips不为空，则构建字典
        if (Instance != null && Instance.wordAudioDict.Count == 0 && Instance.wordAudioClips.Count > 0)
        {
            // An empty dictionary with list entries means Awake has not built it yet, so it is
            // built here.
            Instance.BuildWordAudioDictionary();
        }

        return Instance;
    }
    
    /// <summary>
    /// 强制清理音频资源
    /// </summary>
    public void CleanupAudio()
    {
        StopAllAudio();
        ClearAudioCache();
    }
    
    /// <summary>
    /// Stops playback and clears bookkeeping, then releases the singleton only if this object holds
    /// it.
    /// </summary>
    private void OnDestroy()
    {
        // 确保在销毁时清理资源
        CleanupAudio();
        
        // 清理单例
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
