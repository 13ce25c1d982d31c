/*
 * Runs the letter-spelling game loop as a singleton that survives scene loads. It picks a word
 * from XyWordData and accepts letters one at a time through OnLetterSelected. After a word is
 * spelled it waits, shows the translation and plays the word audio, then starts the next word.
 * XyUIManager and XyAudioManager are called only when their references are non-null, so game state
 * advances even when they are absent. A round starts with StartBlueMode or StartRedMode, and
 * ShowStartMenu or CleanupGame end it by clearing isGameActive, which also cancels the pending
 * next word. A coroutine samples the frame rate every few seconds and reacts to low values by
 * clearing the audio cache, forcing a collection and lowering effect volume.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class XyGameManager : MonoBehaviour
{
    // 单例模式
    public static XyGameManager Instance { get; private set; }
    
    // 游戏状态枚举
    public enum GameState
    {
        StartMenu,      // 开始菜单
        Playing,        // 游戏中
        WordComplete    // 单词完成
    }
    
    [Header("游戏状态")]
    public GameState currentState = GameState.StartMenu;
    public bool isGameActive = false;
    public bool isBlueMode = true; // true: 蓝色模式, false: 红色模式
    
    [Header("当前游戏数据")]
    public string currentWord = "";
    public int currentLetterIndex = 0;
    public int wordsCompleted = 0;
    
    [Header("游戏配置")]
    public float wordDisplayTime = 2.0f;
    
    [Header("移动端优化设置")]
    [SerializeField] private float performanceCheckInterval = 5.0f;
    [SerializeField] private bool enablePerformanceOptimization = true;
    
    // 系统引用
    private XyUIManager uiManager;
    private XyWordData wordData;
    private XyAudioManager audioManager;
    private XyMobileAdapter mobileAdapter;
    
    // 性能监控
    private float lastPerformanceCheck = 0f;
    private int frameCount = 0;
    private float avgFrameRate = 60f;
    private const float CACHE_CLEAN_INTERVAL = 30f; // 30秒
    
    // 组件缓存系统 - 避免重复调用FindObjectOfType
    private static Dictionary<System.Type, Component> componentCache = new Dictionary<System.Type, Component>();
    private static float lastCacheCleanTime = 0f;
    
    private void Awake()
    {
        // 单例模式实现
        if (Instance == null)
        {
            // The first instance keeps itself across scene loads and fills its references. Any
            // later copy destroys its own GameObject without running InitializeComponents, so
            // letter input sent through Instance reaches only the first manager.
            Instance = this;
            DontDestroyOnLoad(gameObject);
            InitializeComponents();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    /// <summary>
    /// Start runs after Awake, so the lookups from InitializeComponents are done; the coroutine
    /// waits one more frame before retrying missing references and showing the start menu.
    /// </summary>
    void Start()
    {
        // 重置状态确保干净启动
        ResetGameState();
        
        // 延迟初始化，确保所有组件都已加载
        StartCoroutine(DelayedInitialization());
        
        // 开始性能监控
        if (enablePerformanceOptimization)
        {
            StartCoroutine(PerformanceMonitoring());
        }
    }
    
    private void ResetGameState()
    {
        currentState = GameState.StartMenu;
        isGameActive = false;
        isBlueMode = true;
        currentWord = "";
        currentLetterIndex = 0;
        wordsCompleted = 0;
        // Zeroing the frame counter and the check time makes the first performance sample cover
        // the frames counted since startup.
        frameCount = 0;
        avgFrameRate = 60f;
        lastPerformanceCheck = 0f;
    }
    
    private IEnumerator DelayedInitialization()
    {
        // Waiting one frame gives objects that create a UI or audio manager during their own
        // startup a chance to exist before the lookup is retried.
        yield return null; // 等待一帧
        
        // 重新获取组件引用
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<XyUIManager>();
        }
        
        if (audioManager == null)
        {
            audioManager = XyAudioManager.EnsureInstance();
        }
        
        // 显示开始菜单
        ShowStartMenu();
    }
    
    private void Update()
    {
        // 性能监控
        if (enablePerformanceOptimization)
        {
            // Counted each frame and divided by the elapsed seconds in PerformanceMonitoring,
            // which resets it after every sample.
            frameCount++;
        }
    }
    
    private void InitializeComponents()
    {
        // 获取组件引用
        uiManager = FindObjectOfType<XyUIManager>();
        // Each lookup returns null when the scene has no such object. Only the audio manager and
        // the mobile adapter are created on demand; a missing XyWordData makes StartNewWord return
        // without choosing a word.
        wordData = FindObjectOfType<XyWordData>();
        audioManager = FindObjectOfType<XyAudioManager>();
        mobileAdapter = FindObjectOfType<XyMobileAdapter>();
        
        // 确保音频管理器存在
        if (audioManager == null)
        {
            audioManager = XyAudioManager.EnsureInstance();
        }
        
        // 确保移动端适配器存在
        if (mobileAdapter == null)
        {
            // The created adapter is parented under this persistent object, so it lives as long as
            // the manager.
            GameObject adapterObj = new GameObject("XyMobileAdapter");
            adapterObj.transform.SetParent(transform);
            mobileAdapter = adapterObj.AddComponent<XyMobileAdapter>();
        }
    }
    
    // 显示开始菜单
    public void ShowStartMenu()
    {
        // Clearing isGameActive makes OnLetterSelected ignore input and makes a pending next-word
        // coroutine skip StartNewWord.
        currentState = GameState.StartMenu;
        isGameActive = false;
        
        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }
    
    // 开始蓝色模式
    public void StartBlueMode()
    {
        isBlueMode = true;
        StartGame();
    }
    
    // 开始红色模式
    public void StartRedMode()
    {
        isBlueMode = false;
        StartGame();
    }
    
    // 统一的游戏开始逻辑
    private void StartGame()
    {
        // 设置游戏状态
        currentState = GameState.Playing;
        // The score is reset for the new round, and the game panel is shown before the first word
        // is displayed into it.
        isGameActive = true;
        wordsCompleted = 0;
        
        // 确保UI组件可用
        if (uiManager == null)
        {
            // Falls back to the static component cache when neither Awake nor the delayed
            // initialization found a UI manager.
            uiManager = GetCachedComponent<XyUIManager>();
        }
        
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }
        
        // 开始第一个单词
        StartNewWord();
    }
    
    // 开始新单词
    public void StartNewWord()
    {
        // Without word data the call returns early and keeps the previous currentWord and
        // currentLetterIndex.
        if (wordData == null) return;
        
        currentWord = wordData.GetRandomWord();
        // Index 0 makes the first letter of the new word the next one expected.
        currentLetterIndex = 0;
        
        // 确保UI组件可用
        if (uiManager == null)
        {
            uiManager = GetCachedComponent<XyUIManager>();
        }
        
        if (uiManager != null)
        {
            uiManager.DisplayWord(currentWord);
            uiManager.ShuffleLetters();
        }
        
        // Setting Playing last reopens the input that OnWordCompleted closed by switching to
        // WordComplete.
        currentState = GameState.Playing;
    }
    
    // 字母选择逻辑
    public void OnLetterSelected(char selectedLetter)
    {
        // Input counts only during Playing with the game active, so letters tapped during the
        // post-word delay or on the start menu are dropped.
        if (!isGameActive || currentState != GameState.Playing)
            return;
            
        // 检查选择的字母是否正确
        if (currentLetterIndex < currentWord.Length && 
            char.ToUpper(selectedLetter) == char.ToUpper(currentWord[currentLetterIndex]))
        {
            // 正确选择
            currentLetterIndex++;
            
            // Matching ignores case. With currentWord "Cat" and index 0, selecting 'c' equals 'C',
            // so the index becomes 1 and the UI highlights position 0, the letter just matched.
            if (audioManager != null)
                audioManager.PlayCorrectSound();
                
            if (uiManager != null)
                uiManager.HighlightCorrectLetter(currentLetterIndex - 1);
                
            // 检查是否完成单词
            if (currentLetterIndex >= currentWord.Length)
            {
                // Reached when the index equals the word length, for example after the third
                // correct letter of "Cat".
                OnWordCompleted();
            }
        }
        else
        {
            // 错误选择
            if (audioManager != null)
                audioManager.PlayWrongSound();
                
            // A wrong letter leaves currentLetterIndex unchanged, so the same letter is still
            // expected and nothing is counted.
            if (uiManager != null)
                uiManager.ShowWrongSelection();
        }
    }
    
    // 单词完成处理
    private void OnWordCompleted()
    {
        // 防止重复调用
        if (currentState == GameState.WordComplete)
            return;
            
        // Switching to WordComplete first blocks OnLetterSelected during the delay and makes any
        // second call return at the guard.
        currentState = GameState.WordComplete;
        wordsCompleted++;
        
        // 播放完成音效
        if (audioManager != null)
            audioManager.PlayCompleteSound();
            
        // 显示单词完成效果
        if (uiManager != null)
            uiManager.ShowWordCompleted();
            
        // 播放单词读音并等待
        StartCoroutine(PlayWordAudioAndContinue());
    }
    
    // 播放音频并继续游戏的协程
    private IEnumerator PlayWordAudioAndContinue()
    {
        // 等待完成动画开始
        yield return new WaitForSeconds(0.5f);
        
        // 显示中文翻译
        if (uiManager != null)
        {
            // The 0.5 second pause lets the completion effect start first. With the default
            // wordDisplayTime of 2, the next word appears 2.5 seconds after the last correct
            // letter.
            uiManager.ShowChineseTranslation(currentWord);
        }
        
        if (audioManager != null)
        {
            // 播放单词读音
            audioManager.PlayWordAudio(currentWord);
        }
        
        // 等待单词显示时间，让玩家听完读音和看完动画
        yield return new WaitForSeconds(wordDisplayTime);
        
        // 继续下一个单词
        if (isGameActive)
        {
            // isGameActive is checked again after the wait, so returning to the menu or cleaning
            // up during the delay keeps a new word from starting.
            StartNewWord();
        }
    }
    
    // 性能监控协程
    private IEnumerator PerformanceMonitoring()
    {
        // The flag is rechecked each cycle, so clearing it ends the loop, and Update then stops
        // counting frames as well.
        while (enablePerformanceOptimization)
        {
            yield return new WaitForSeconds(performanceCheckInterval);
            
            // 计算平均帧率
            float currentTime = Time.time;
            if (currentTime - lastPerformanceCheck > 0)
            {
                // Example: 140 frames over a 5 second interval gives 28 frames per second, below
                // the threshold. 260 frames gives 52, which counts as recovered. Averages from 30
                // to 50 change nothing.
                avgFrameRate = frameCount / (currentTime - lastPerformanceCheck);
                frameCount = 0;
                lastPerformanceCheck = currentTime;
                
                // 根据帧率调整性能设置
                HandlePerformanceOptimization();
            }
        }
    }
    
    private void HandlePerformanceOptimization()
    {
        // The value 30 held by CACHE_CLEAN_INTERVAL also serves here as the frames-per-second
        // threshold.
        if (avgFrameRate < CACHE_CLEAN_INTERVAL) // 当帧率过低时
        {
            // 清理音频缓存
            if (audioManager != null)
            {
                audioManager.ClearAudioCache();
            }
            
            // 强制垃圾回收
            if (mobileAdapter != null)
            {
                mobileAdapter.ForceGarbageCollection();
            }
            
            // 降低音效音量
            if (audioManager != null)
            {
                // Each low sample multiplies effect volume by 0.8, for example 0.7 to 0.56, then
                // 0.448.
                audioManager.SetSFXVolume(audioManager.sfxVolume * 0.8f);
            }
        }
        else if (avgFrameRate > 50f) // 帧率恢复正常
        {
            // 恢复音效音量
            if (audioManager != null && audioManager.sfxVolume < 0.7f)
            {
                // Recovery raises volume by 10 percent per sample, capped at 0.7: 0.56, 0.616,
                // 0.6776, then 0.7. Volumes already at or above 0.7 are left alone.
                audioManager.SetSFXVolume(Mathf.Min(0.7f, audioManager.sfxVolume * 1.1f));
            }
        }
    }
    
    // 获取当前帧率信息
    public float GetCurrentFrameRate()
    {
        // Returns the last sampled average, which stays 60 until the first sample completes.
        return avgFrameRate;
    }
    
    // 组件缓存方法 - 减少FindObjectOfType调用
    private T GetCachedComponent<T>() where T : Component
    {
        // The cache is static, so all instances share it and it outlives scene loads. Once more
        // than 30 seconds of game time have passed since the last clean, entries whose components
        // were destroyed are dropped.
        System.Type componentType = typeof(T);
        
        // 每30秒清理一次缓存
        if (Time.time - lastCacheCleanTime > CACHE_CLEAN_INTERVAL)
        {
            CleanComponentCache();
            lastCacheCleanTime = Time.time;
        }
        
        // 尝试从缓存获取
        if (componentCache.TryGetValue(componentType, out Component cachedComponent))
        {
            // Unity's overloaded equality makes a destroyed component compare equal to null, so a
            // stale entry is removed and looked up again instead of being returned.
            if (cachedComponent != null)
            {
                return cachedComponent as T;
            }
            else
            {
                // 移除空引用
                componentCache.Remove(componentType);
            }
        }
        
        // 缓存未命中，查找组件
        T component = FindObjectOfType<T>();
        if (component != null)
        {
            // Only found components are cached, so a type that is missing is searched for again on
            // every call.
            componentCache[componentType] = component;
        }
        
        return component;
    }
    
    // 清理组件缓存
    private void CleanComponentCache()
    {
        // Keys are gathered first because removing entries while enumerating the dictionary would
        // throw.
        List<System.Type> keysToRemove = new List<System.Type>();
        
        foreach (var kvp in componentCache)
        {
            if (kvp.Value == null)
            {
                keysToRemove.Add(kvp.Key);
            }
        }
        
        foreach (var key in keysToRemove)
        {
            componentCache.Remove(key);
        }
    }
    
    // 清理游戏资源
    public void CleanupGame()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 重置游戏状态
        currentWord = "";
        // Coroutines are already stopped at this point, so no delayed StartNewWord can undo this
        // reset; the performance monitoring coroutine ends here too.
        currentLetterIndex = 0;
        wordsCompleted = 0;
        isGameActive = false;
        currentState = GameState.StartMenu;
        
        // 清理UI
        if (uiManager != null)
        {
            uiManager.CleanupUI();
        }
        
        // 清理音频
        if (audioManager != null)
        {
            audioManager.CleanupAudio();
        }
        
        // 清理数据
        if (wordData != null)
        {
            wordData.CleanupData();
        }
    }
    
    void OnDestroy()
    {
        CleanupGame();
        
        // Instance is cleared only when this object holds it, so destroying a duplicate leaves the
        // singleton registered.
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    void OnApplicationPause(bool pauseStatus)
    {
        // Only an active round triggers this; the adapter's own pause handler also collects
        // garbage and stops audio regardless of game state.
        if (pauseStatus && isGameActive)
        {
            // 应用暂停时的处理
            if (audioManager != null)
            {
                audioManager.StopAllAudio();
            }
            
            // 强制垃圾回收
            if (mobileAdapter != null)
            {
                mobileAdapter.ForceGarbageCollection();
            }
        }
    }
    
    void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus && isGameActive)
        {
            // 应用失去焦点时停止音频
            if (audioManager != null)
            {
                audioManager.StopAllAudio();
            }
        }
    }
}
