/*
 * Drives the app's screen flow and local video playback as a scene singleton. Awake claims the
 * static Instance, resolves panel and player references by searching the scene, makes sure a
 * BfHistoryManager exists and hides every panel, and then Start shows the start panel. Each Show
 * method turns on one of four panels, turns off the others and records a PlayMode that later
 * decides whether play-panel callbacks are sent. Playback runs SetVideoPath, then StartPlayVideo,
 * which configures the VideoPlayer with the stored URL, opens the play panel, calls Prepare and
 * starts a polling coroutine that backs up the player's events and reports a timeout. Errors are
 * shown through the select panel's BfSelectPanel component.
 */
using UnityEngine;
using UnityEngine.Video;
using System.Collections;
using System.IO;
using UnityEngine.Networking;

/// <summary>
/// ValidateReferences looks for a VideoPlayer only on this same GameObject, so an unassigned player
/// must sit next to this component.
/// </summary>
public class BfGameManager : MonoBehaviour
{
    [Header("面板引用")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject selectPanel;
    [SerializeField] private GameObject webViewPanel;
    [SerializeField] private GameObject playPanel;
    
    [Header("管理器引用")]
    [SerializeField] private BfHistoryManager historyManager;
    
    [Header("视频播放组件")]
    [SerializeField] private VideoPlayer videoPlayer;
    
    private string currentVideoPath = "";
    /// <summary>
    /// Reset by StartPlayVideo and set by the prepare and start callbacks. MonitorVideoPlayerStatus
    /// reads it so that it fires the callbacks by hand only while neither has run yet.
    /// </summary>
    private bool hasVideoStarted = false;
    /// <summary>
    /// Written by each Show method. NotifyPlayPanelVideoReady forwards readiness to the play panel
    /// only while this is Local.
    /// </summary>
    private PlayMode currentPlayMode = PlayMode.None;
    
    /// <summary>
    /// Claimed by the first instance in Awake, and released in OnDestroy or CleanupScene.
    /// </summary>
    public static BfGameManager Instance { get; private set; }
    
    public enum PlayMode
    {
        None,
        Local,
        Online
    }
    
    #region Unity生命周期方法
    
    /// <summary>
    /// A second manager destroys its whole GameObject and returns before any setup, so it never
    /// touches the panels or takes Instance.
    /// </summary>
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }

        // Order matters: the references must be resolved before InitializePanels can hide the
        // panels, and Start later shows only the start panel.
        ValidateReferences();
        InitializeHistoryManager();
        InitializePanels();
    }
    
    private void Start()
    {
        ShowStartPanel();
    }
    
    #endregion
    
    #region 初始化方法
    
    /// <summary>
    /// 验证并自动查找缺失的引用
    /// </summary>
    private void ValidateReferences()
    {
        // 记录找到的Canvas数量
        Canvas[] allCanvases = FindObjectsOfType<Canvas>();
        
        // 自动查找Panel引用
        if (startPanel == null)
        {
            // GameObject.Find returns only active objects, so an inactive panel is missed here.
            // The fallback calls Transform.Find on each Canvas, which also matches inactive
            // children, but only direct children with exactly this name.
            startPanel = GameObject.Find("StartPanel");
            if (startPanel == null)
            {
                // 尝试在Canvas下查找
                foreach (Canvas canvas in allCanvases)
                {
                    Transform panelTransform = canvas.transform.Find("StartPanel");
                    if (panelTransform != null)
                    {
                        startPanel = panelTransform.gameObject;
                        break;
                    }
                }
            }
        }
        
        if (selectPanel == null)
        {
            selectPanel = GameObject.Find("SelectPanel");
            if (selectPanel == null)
            {
                // 尝试在Canvas下查找
                foreach (Canvas canvas in allCanvases)
                {
                    Transform panelTransform = canvas.transform.Find("SelectPanel");
                    if (panelTransform != null)
                    {
                        selectPanel = panelTransform.gameObject;
                        break;
                    }
                }
            }
        }
        
        if (webViewPanel == null)
        {
            webViewPanel = GameObject.Find("WebViewPanel");
            if (webViewPanel == null)
            {
                // 尝试在Canvas下查找
                foreach (Canvas canvas in allCanvases)
                {
                    Transform panelTransform = canvas.transform.Find("WebViewPanel");
                    if (panelTransform != null)
                    {
                        webViewPanel = panelTransform.gameObject;
                        break;
                    }
                }
            }
        }
        
        if (playPanel == null)
        {
            // Either name is accepted for the play panel, and PlayPanel is tried first, both here
            // and under each Canvas.
            playPanel = GameObject.Find("PlayPanel") ?? GameObject.Find("PlayerPanel");
            if (playPanel == null)
            {
                // 尝试在Canvas下查找
                foreach (Canvas canvas in allCanvases)
                {
                    Transform panelTransform = canvas.transform.Find("PlayPanel") ?? canvas.transform.Find("PlayerPanel");
                    if (panelTransform != null)
                    {
                        playPanel = panelTransform.gameObject;
                        break;
                    }
                }
            }
        }
        
        if (videoPlayer == null)
        {
            // Only this GameObject is checked; there is no scene-wide search for a VideoPlayer.
            videoPlayer = GetComponent<VideoPlayer>();
        }
        
        // 输出未找到的引用
        if (startPanel == null)
        {
            // A missing panel is only logged. Every later use is null-checked, so panel switching
            // simply skips that panel.
            Debug.LogError("StartPanel not found!");
        }
        
        if (selectPanel == null)
        {
            Debug.LogError("SelectPanel not found!");
        }
        
        if (webViewPanel == null)
        {
            // WebViewPanel gets only a warning. Still, while it is absent, every Show method
            // re-runs this whole search, because they re-validate whenever any of the four panels
            // is null.
            Debug.LogWarning("WebViewPanel not found! WebView功能将不可用");
        }
        
        if (playPanel == null)
        {
            Debug.LogError("PlayPanel not found!");
        }
        
        if (videoPlayer == null)
        {
            Debug.LogError("VideoPlayer component not found!");
        }
    }
    
    /// <summary>
    /// 初始化历史记录管理器
    /// </summary>
    private void InitializeHistoryManager()
    {
        if (historyManager == null)
        {
            // A manager already in the scene is reused before a new one is created, so a
            // scene-placed BfHistoryManager takes precedence.
            historyManager = FindObjectOfType<BfHistoryManager>();
        }
        
        if (historyManager == null)
        {
            // 动态创建BfHistoryManager
            GameObject historyManagerGO = new GameObject("BfHistoryManager");
            // Created on a new root GameObject named BfHistoryManager.
            historyManager = historyManagerGO.AddComponent<BfHistoryManager>();
            Debug.Log("已动态创建BfHistoryManager");
        }
    }
    
    /// <summary>
    /// 初始化面板状态
    /// </summary>
    private void InitializePanels()
    {
        // All panels start hidden, so ShowStartPanel, called from Start, is the one place that
        // decides what is visible first.
        if (startPanel != null)
        {
            startPanel.SetActive(false);
        }
        
        if (selectPanel != null)
        {
            selectPanel.SetActive(false);
        }
        
        if (webViewPanel != null)
        {
            webViewPanel.SetActive(false);
        }
        
        if (playPanel != null)
        {
            playPanel.SetActive(false);
        }
    }
    
    #endregion
    
    #region 面板控制方法
    
    /// <summary>
    /// 显示开始面板
    /// </summary>
    public void ShowStartPanel()
    {
        // 确保引用有效
        if (startPanel == null || selectPanel == null || webViewPanel == null || playPanel == null)
        {
            // Re-resolves references when any is missing. Unity's overloaded null check also
            // counts a destroyed panel as missing here.
            ValidateReferences();
        }
        
        // 重置播放模式
        currentPlayMode = PlayMode.None;
        
        // 切换面板状态
        if (startPanel != null) startPanel.SetActive(true);
        if (selectPanel != null) selectPanel.SetActive(false);
        if (webViewPanel != null) webViewPanel.SetActive(false);
        if (playPanel != null) playPanel.SetActive(false);
    }
    
    /// <summary>
    /// 显示选择面板
    /// </summary>
    public void ShowSelectPanel()
    {
        // 确保引用有效
        if (startPanel == null || selectPanel == null || webViewPanel == null || playPanel == null)
        {
            ValidateReferences();
        }
        
        // 确保播放模式正确设置
        currentPlayMode = PlayMode.Local;
        
        // 切换面板状态
        if (startPanel != null) startPanel.SetActive(false);
        if (selectPanel != null) selectPanel.SetActive(true);
        if (webViewPanel != null) webViewPanel.SetActive(false);
        if (playPanel != null) playPanel.SetActive(false);
    }
    
    /// <summary>
    /// 显示WebView面板
    /// </summary>
    public void ShowWebViewPanel()
    {
        // 确保引用有效
        if (startPanel == null || selectPanel == null || webViewPanel == null || playPanel == null)
        {
            ValidateReferences();
        }
        
        // 确保播放模式正确设置
        currentPlayMode = PlayMode.Online;
        
        // 切换面板状态
        if (startPanel != null) startPanel.SetActive(false);
        if (selectPanel != null) selectPanel.SetActive(false);
        if (webViewPanel != null) webViewPanel.SetActive(true);
        if (playPanel != null) playPanel.SetActive(false);
    }
    
    /// <summary>
    /// 显示播放面板
    /// </summary>
    /// <param name="mode">播放模式</param>
    public void ShowPlayPanel(PlayMode mode = PlayMode.Local)
    {
        // Online never reaches the play panel. It is sent to the WebView panel, and
        // ShowWebViewPanel sets the mode to Online itself.
        if (mode == PlayMode.Online)
        {
            ShowWebViewPanel();
            return;
        }
        
        // 记录播放模式
        currentPlayMode = mode;
        
        // 确保引用有效
        if (startPanel == null || selectPanel == null || webViewPanel == null || playPanel == null)
        {
            ValidateReferences();
        }
        
        // 切换面板状态
        if (startPanel != null) startPanel.SetActive(false);
        if (selectPanel != null) selectPanel.SetActive(false);
        if (webViewPanel != null) webViewPanel.SetActive(false);
        if (playPanel != null) 
        {
            // The panel is activated before it is configured. ApplyPanelMode runs at once, while
            // OnVideoReady waits in DelayedSetupPlayPanel until the end of the frame.
            playPanel.SetActive(true);
            
            // 设置播放面板的模式
            var playPanelScript = playPanel.GetComponent<BfPlayPanel>();
            if (playPanelScript != null)
            {
                playPanelScript.ApplyPanelMode(mode);
                
                // 延迟一帧再设置视频播放器，确保UI完全初始化
                StartCoroutine(DelayedSetupPlayPanel(playPanelScript, mode));
            }
        }
    }
    
    /// <summary>
    /// 获取当前播放模式
    /// </summary>
    public PlayMode GetCurrentPlayMode()
    {
        return currentPlayMode;
    }
    
    #endregion
    
    #region 视频播放控制方法
    
    /// <summary>
    /// 设置视频路径
    /// </summary>
    public void SetVideoPath(string videoPath)
    {
        currentVideoPath = videoPath;
    }
    
    /// <summary>
    /// 开始播放视频
    /// </summary>
    public void StartPlayVideo()
    {
        // 重置视频开始状态
        hasVideoStarted = false;
        
        // 检查视频路径是否有效
        if (string.IsNullOrEmpty(currentVideoPath))
        {
            // A null or empty path stops here and is reported through the select panel, with no
            // panel switch.
            NotifyVideoError("没有选择视频文件");
            return;
        }
        
        // 对于content://类型的路径，尝试复制到私有目录
        if (currentVideoPath.StartsWith("content://"))
        {
            // 尝试将文件复制到应用私有存储
            StartCoroutine(CopyContentUriToPrivateDirectory(currentVideoPath));
        }
        else
        {
            StartPlayVideoInternal();
        }
    }
    
    /// <summary>
    /// 视频准备完成回调
    /// </summary>
    void OnVideoPrepareCompleted(VideoPlayer source)
    {
        // Setting the flag here stops MonitorVideoPlayerStatus from calling this method again on
        // its next poll.
        hasVideoStarted = true;
        
        // 通知PlayPanel视频已就绪，显示控制面板并自动隐藏标题面板
        NotifyPlayPanelVideoReady();
        
        // playOnAwake is off, so this Play call, made once the player reports prepared, is what
        // starts playback.
        if (source.isPrepared)
        {
            source.Play();
        }
    }
    
    /// <summary>
    /// 视频开始播放回调
    /// </summary>
    void OnVideoStarted(VideoPlayer source)
    {
        // Either this callback or OnVideoPrepareCompleted ends the monitor's manual triggering.
        hasVideoStarted = true;
    }
    
    /// <summary>
    /// 视频播放错误回调
    /// </summary>
    void OnVideoPlayerError(VideoPlayer source, string message)
    {
        Debug.LogError($"视频播放错误: {message}");
        
        string errorMessage = $"视频加载失败: {message}";
        
        // Messages are matched by substring. For example, text containing "Unsupported" becomes
        // the MP4 hint, and unmatched text keeps the raw message after a prefix.
        if (message.Contains("Can't open") || message.Contains("content://"))
        {
            errorMessage = "无法打开视频文件。Content URI可能需要转换为本地路径。";
        }
        else if (message.Contains("not supported") || message.Contains("Unsupported"))
        {
            errorMessage = "视频格式不支持，建议选择MP4格式";
        }
        
        // 通知SelectPanel显示错误消息
        NotifyVideoError(errorMessage);
        
        // 清理事件监听器
        if (videoPlayer != null)
        {
            // Handlers are removed so the failed player sends no more callbacks here.
            // StartPlayVideoInternal adds them again on the next attempt.
            videoPlayer.errorReceived -= OnVideoPlayerError;
            videoPlayer.prepareCompleted -= OnVideoPrepareCompleted;
            videoPlayer.started -= OnVideoStarted;
        }
    }
    
    /// <summary>
    /// 通知视频错误
    /// </summary>
    void NotifyVideoError(string errorMessage)
    {
        // The message reaches the user only if the select panel carries a BfSelectPanel; otherwise
        // nothing is shown.
        BfSelectPanel selectPanelScript = selectPanel?.GetComponent<BfSelectPanel>();
        if (selectPanelScript != null)
        {
            selectPanelScript.ShowErrorMessage(errorMessage);
        }
    }
    
    /// <summary>
    /// 获取视频播放器
    /// </summary>
    public VideoPlayer GetVideoPlayer()
    {
        return videoPlayer;
    }

    /// <summary>
    /// 停止视频播放
    /// </summary>
    public void StopVideo()
    {
        // Stop is called only while the player is playing, so a prepared but unplayed player is
        // left as it is.
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            videoPlayer.Stop();
        }
    }

    /// <summary>
    /// 清理场景资源（在场景切换时调用）
    /// </summary>
    public static void CleanupScene()
    {
        // Clearing Instance lets the next scene's manager take the singleton in its Awake, even
        // before this object is destroyed.
        if (Instance != null)
        {
            // 停止视频播放
            Instance.StopVideo();
            
            // 清理单例引用
            Instance = null;
        }
        
        // 清理权限管理器实例
        BfPermissionManager.ClearInstance();
    }

    /// <summary>
    /// 设置视频播放器渲染模式
    /// </summary>
    void SetupVideoPlayerRenderMode()
    {
        // 使用RenderTexture模式确保兼容性
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;
        
        // 检查是否需要重新创建RenderTexture
        if (videoPlayer.targetTexture != null)
        {
            // The old texture's GPU memory is released. Each playback start then creates a new
            // 1280x720 ARGB32 texture with no depth buffer.
            videoPlayer.targetTexture.Release();
        }
        
        // 创建新的RenderTexture
        RenderTexture newTexture = new RenderTexture(1280, 720, 0);
        newTexture.name = "VideoRenderTexture";
        newTexture.format = RenderTextureFormat.ARGB32;
        newTexture.useMipMap = false;
        newTexture.antiAliasing = 1;
        newTexture.filterMode = FilterMode.Bilinear;
        
        // 确保RenderTexture创建成功
        newTexture.Create();
        // If creation fails, the method returns before the assignment, so targetTexture keeps its
        // previous reference.
        if (!newTexture.IsCreated())
        {
            Debug.LogError("创建VideoPlayer RenderTexture失败!");
            return;
        }
        
        // 设置RenderTexture到VideoPlayer
        videoPlayer.targetTexture = newTexture;
    }

    /// <summary>
    /// 通知PlayPanel视频已就绪，可以显示播放控制
    /// </summary>
    void NotifyPlayPanelVideoReady()
    {
        if (playPanel != null)
        {
            BfPlayPanel playPanelScript = playPanel.GetComponent<BfPlayPanel>();
            // Readiness is forwarded only in Local mode. If the play panel has no BfPlayPanel,
            // nothing happens.
            if (currentPlayMode == PlayMode.Local)
            {
                playPanelScript?.OnVideoReady();
            }
        }
    }

    /// <summary>
    /// 监控视频播放器状态
    /// </summary>
    System.Collections.IEnumerator MonitorVideoPlayerStatus()
    {
        // 计算动态超时时间
        float timeoutTime = CalculateDynamicTimeout();
        // Time is counted in fixed 0.5 s steps, not measured. A 15 s timeout therefore allows at
        // most 30 polls.
        float elapsedTime = 0f;
        
        while (elapsedTime < timeoutTime)
        {
            if (videoPlayer != null)
            {
                // 检查视频是否已准备好
                if (videoPlayer.isPrepared && !hasVideoStarted)
                {
                    // 手动触发视频准备完成回调
                    OnVideoPrepareCompleted(videoPlayer);
                }
                
                // 检查视频是否正在播放
                if (videoPlayer.isPlaying && !hasVideoStarted)
                {
                    // 手动触发视频开始播放回调
                    OnVideoStarted(videoPlayer);
                }
                
                // 视频已准备完成并正在播放时停止监控
                if (videoPlayer.isPrepared && videoPlayer.isPlaying)
                {
                    // Monitoring ends early once the player is both prepared and playing, whether
                    // the events or the manual triggers got it there. No timeout is reported in
                    // that case.
                    break;
                }
            }
            
            // 等待0.5秒再检查
            yield return new WaitForSeconds(0.5f);
            elapsedTime += 0.5f;
        }
        
        // 如果超时仍未开始播放，显示详细错误信息
        if (elapsedTime >= timeoutTime && videoPlayer != null && !videoPlayer.isPlaying)
        {
            // Reached only when the full time has run out and the player is still not playing. F0
            // prints the timeout with no decimals, e.g. 55.
            NotifyVideoError($"视频加载超时（{timeoutTime:F0}秒）");
        }
    }

    /// <summary>
    /// 计算动态超时时间（根据视频大小）
    /// </summary>
    float CalculateDynamicTimeout()
    {
        float baseTimeout = 15f; // 基础超时时间
        
        try
        {
            // 如果当前是Content URI模式，给更长的超时时间
            if (!string.IsNullOrEmpty(currentVideoPath))
            {
                if (currentVideoPath.StartsWith("content://"))
                {
                    // Content URI模式需要更长的准备时间
                    return 60f;
                }
                else if (currentVideoPath.StartsWith("file://") || currentVideoPath.StartsWith("/"))
                {
                    // 本地文件模式
                    string filePath = currentVideoPath.Replace("file://", "");
                    
                    if (System.IO.File.Exists(filePath))
                    {
                        System.IO.FileInfo fileInfo = new System.IO.FileInfo(filePath);
                        long fileSize = fileInfo.Length;
                        
                        // 根据文件大小动态计算超时时间
                        // 基础15秒 + 每50MB加10秒，最大120秒
                        float dynamicTimeout = baseTimeout + (fileSize / 52428800f) * 10f;
                        // 52428800 bytes is 50 MiB, so a 200 MiB file gives 15 + 4 × 10 = 55 s. A
                        // 1 GiB file would give about 220 s and is clamped to 120 s, and small
                        // files stay at the 15 s floor.
                        return Mathf.Clamp(dynamicTimeout, baseTimeout, 120f);
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            // If reading the file fails, the 15 s base is used instead of stopping playback.
            Debug.LogWarning($"计算动态超时时间失败: {e.Message}");
        }
        
        return baseTimeout;
    }

    /// <summary>
    /// 将content URI转换为应用私有目录的本地路径
    /// </summary>
    System.Collections.IEnumerator CopyContentUriToPrivateDirectory(string contentUri)
    {
        // 直接跳过文件复制，由VideoPlayer直接处理content URI
        StartPlayVideoInternal();
        yield break;
    }

    /// <summary>
    /// 文件复制成功回调
    /// </summary>
    void OnFileCopySuccess(string filePath)
    {
        if (File.Exists(filePath))
        {
            currentVideoPath = $"file://{filePath}";
            
            // 获取PlayPanel并显示状态
            BfPlayPanel playPanelScript = playPanel?.GetComponent<BfPlayPanel>();
            if (playPanelScript != null)
            {
                playPanelScript.ShowStatus("文件准备完成，正在加载播放器...");
            }
            
            StartPlayVideoInternal();
        }
        else
        {
            Debug.LogError("文件不存在");
            NotifyVideoError("文件复制失败");
        }
    }

    /// <summary>
    /// 文件复制错误回调
    /// </summary>
    void OnFileCopyError(string errorMessage)
    {
        Debug.LogError($"文件复制失败: {errorMessage}");
        NotifyVideoError($"文件复制失败: {errorMessage}");
    }

    /// <summary>
    /// 开始播放视频 - 内部方法
    /// </summary>
    void StartPlayVideoInternal()
    {
        // Without a player, nothing is configured and the visible panel stays as it was.
        if (videoPlayer == null)
        {
            NotifyVideoError("系统错误：视频播放器未初始化");
            return;
        }

        try
        {
            // 确保停止当前播放
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Stop();
            }
            
            // 清理现有事件监听
            videoPlayer.errorReceived -= OnVideoPlayerError;
            // Removing each handler before adding it keeps exactly one subscription per handler
            // across repeated starts. Removing a handler that is not attached does nothing.
            videoPlayer.prepareCompleted -= OnVideoPrepareCompleted;
            videoPlayer.started -= OnVideoStarted;
            
            // 添加新的事件监听
            videoPlayer.errorReceived += OnVideoPlayerError;
            videoPlayer.prepareCompleted += OnVideoPrepareCompleted;
            videoPlayer.started += OnVideoStarted;

            // 设置视频源
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = currentVideoPath;

            // 设置播放参数
            videoPlayer.playOnAwake = false;
            videoPlayer.waitForFirstFrame = false; // 改为false，避免长时间等待
            videoPlayer.skipOnDrop = true; // 改为true，连续播放优先
            videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct; // 音频直接输出

            // GameTime follows scaled game time, so changing Time.timeScale also changes playback
            // speed.
            videoPlayer.timeUpdateMode = VideoTimeUpdateMode.GameTime; // 使用GameTime
            // Next the texture is set up and the play panel shown before Prepare, so the panel is
            // visible while loading. The monitor starts last so that it watches this Prepare call.
            videoPlayer.isLooping = false;

            // 设置渲染模式
            SetupVideoPlayerRenderMode();

            // 首先切换到播放面板
            ShowPlayPanel(PlayMode.Local);
            
            // 开始准备视频
            videoPlayer.Prepare();
            
            // 启动超时检测协程
            StartCoroutine(MonitorVideoPlayerStatus());
        }
        catch (System.Exception e)
        {
            // An exception during setup is logged and shown to the user. Any handlers already
            // added stay attached.
            Debug.LogError($"Video playback initialization failed: {e.Message}");
            NotifyVideoError($"视频播放启动失败: {e.Message}");
        }
    }

    #endregion

    #region 协程方法

    /// <summary>
    /// 延迟设置播放面板
    /// </summary>
    System.Collections.IEnumerator DelayedSetupPlayPanel(BfPlayPanel playPanelScript, PlayMode mode)
    {
        // 等待一帧，确保UI完全初始化
        yield return new WaitForEndOfFrame();

        // Online never gets here, because ShowPlayPanel redirects it, so this check only filters
        // out None. OnVideoReady runs here whether or not the video has loaded, and runs again
        // from NotifyPlayPanelVideoReady once preparation completes.
        if (playPanelScript != null && mode == PlayMode.Local)
        {
            // 立即显示视频播放面板，隐藏标题面板
            playPanelScript.OnVideoReady();
        }
    }

    /// <summary>
    /// 延迟返回选择面板
    /// </summary>
    System.Collections.IEnumerator ReturnToSelectPanelAfterDelay(float delay)
    {
        // WaitForSeconds uses scaled time, so while Time.timeScale is 0 this never reaches
        // ShowSelectPanel.
        yield return new WaitForSeconds(delay);
        ShowSelectPanel();
    }

    #endregion

    #region 清理方法

    void OnDestroy()
    {
        // 清理视频播放器事件监听
        if (videoPlayer != null)
        {
            // Removing the handlers stops the VideoPlayer, which may outlive this component, from
            // calling into a destroyed manager.
            videoPlayer.errorReceived -= OnVideoPlayerError;
            videoPlayer.prepareCompleted -= OnVideoPrepareCompleted;
            videoPlayer.started -= OnVideoStarted;
        }
        
        // 清理静态实例引用
        if (Instance == this)
        {
            // Only the owning instance clears Instance, so a duplicate destroyed in Awake leaves
            // the real singleton in place.
            Instance = null;
        }
    }

    #endregion
}
