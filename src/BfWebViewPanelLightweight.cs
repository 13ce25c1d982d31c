/*
 * Plays videos from URLs inside the UI through a Unity VideoPlayer that renders into a 1920×1080
 * RenderTexture shown on a RawImage. Video buttons in two groups are paired by index with
 * inspector URLs. A click hides the selection content, asks BfGameManager to show the web view
 * panel, and calls LoadUrl. LoadUrl remembers the URL and plays it only when IsVideoStreamUrl
 * accepts it; otherwise it reports that web pages are unsupported. Playback takes two steps:
 * PlayVideoStream calls Prepare, then the prepareCompleted handler subscribed in Start calls Play.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;

/// <summary>
/// 面板3：轻量级Web视频播放组件
/// 使用VideoPlayer组件播放视频流
/// 包含按钮：返回启动页 / 刷新 / 一层、二层视频按钮
/// 挂载在面板3的GameObject上
/// </summary>
public class BfWebViewPanelLightweight : MonoBehaviour
{
    /// <summary>
    /// Points at the component that ran Awake most recently. OnDestroy clears it only when it still
    /// points at this one.
    /// </summary>
    public static BfWebViewPanelLightweight Instance { get; private set; }

    [Header("UI组件")]
    [SerializeField] private Button backButton;          // 返回按钮
    [SerializeField] private Button refreshButton;       // 刷新按钮
    [SerializeField] private Text statusText;            // 状态文本
    [SerializeField] private RawImage videoDisplay;      // 视频显示区域

    [Header("视频按钮配置 - 一层（儿歌/启蒙）")]
    [SerializeField] private Button[] levelOneVideoButtons; // 一层视频按钮数组
    [SerializeField] private string[] levelOneVideoUrls;    // 一层网页URL数组（与按钮一一对应）

    [Header("视频按钮配置 - 二层（电影/长视频）")]
    [SerializeField] private Button[] levelTwoVideoButtons; // 二层视频按钮数组
    [SerializeField] private string[] levelTwoVideoUrls;    // 二层网页URL数组（与按钮一一对应）

    /// <summary>
    /// When selectionContentRoot is left empty, Awake uses this panel's own GameObject, so
    /// StartOnlinePlayback then hides the whole panel.
    /// </summary>
    [Header("PlayerPanel联动")]
    [SerializeField] private GameObject selectionContentRoot; // 选择页所有内容根节点（用于显式控制显隐）

    /// <summary>
    /// Optional: when unassigned, InitializeVideoPlayer creates one on a new child object named
    /// "VideoPlayer".
    /// </summary>
    [Header("视频播放组件")]
    [SerializeField] private VideoPlayer videoPlayer;        // VideoPlayer组件（用于MP4等视频文件）

    // 内部状态
    private string currentUrl = "";

    // ==================== Unity生命周期 ====================

    private void Awake()
    {
        Instance = this;

        // 尝试自动推断选择页根节点（面板2本身）
        if (selectionContentRoot == null)
        {
            selectionContentRoot = gameObject;
        }

        InitializeUI();
    }

    void Start()
    {
        BindEvents();
        InitializeVideoPlayer();
    }

    // ==================== 初始化方法 ====================

    private void InitializeUI()
    {
        // 初始化状态文本
        if (statusText != null)
        {
            statusText.text = "请选择要播放的视频";
        }
    }

    private void BindEvents()
    {
        // 绑定返回按钮
        if (backButton != null)
        {
            // OnEnable runs before Start on first activation, and both call BindEvents. Clearing
            // first leaves exactly one listener per button.
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(OnBackButtonClick);
        }

        // 绑定刷新按钮
        if (refreshButton != null)
        {
            refreshButton.onClick.RemoveAllListeners();
            refreshButton.onClick.AddListener(RefreshPage);
        }

        // 绑定视频按钮事件
        BindVideoButtonEvents();
    }

    /// <summary>
    /// 绑定视频按钮点击事件
    /// </summary>
    private void BindVideoButtonEvents()
    {
        // 绑定一层按钮事件
        BindVideoButtonGroup(levelOneVideoButtons, levelOneVideoUrls, "一层");

        // 绑定二层按钮事件
        BindVideoButtonGroup(levelTwoVideoButtons, levelTwoVideoUrls, "二层");
    }

    /// <summary>
    /// 绑定按钮组点击事件
    /// </summary>
    private int BindVideoButtonGroup(Button[] buttons, string[] urls, string groupName)
    {
        if (buttons == null || urls == null || buttons.Length == 0 || urls.Length == 0)
        {
            return 0;
        }

        // Pairing stops at the shorter array, so 4 buttons with 6 URLs binds at most buttons 0–3.
        // Null buttons and empty URLs are skipped and not counted.
        int boundButtonCount = Mathf.Min(buttons.Length, urls.Length);
        int boundCount = 0;

        for (int i = 0; i < boundButtonCount; i++)
        {
            Button button = buttons[i];
            string url = urls[i];

            if (button == null || string.IsNullOrEmpty(url))
            {
                continue;
            }

            button.onClick.RemoveAllListeners();
            string capturedUrl = url;
            // Each lambda captures the URL of its own iteration, so every button plays its own
            // address.
            button.onClick.AddListener(() => OnVideoButtonClick(capturedUrl));
            boundCount++;
        }

        return boundCount;
    }

    /// <summary>
    /// 视频按钮点击处理
    /// </summary>
    private void OnVideoButtonClick(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            if (statusText != null)
            {
                statusText.text = "URL为空";
            }
            return;
        }

        StartOnlinePlayback(url);
    }

    /// <summary>
    /// 在线播放入口：PlayerPanel优先
    /// </summary>
    private void StartOnlinePlayback(string url)
    {
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(false);
        }

        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowWebViewPanel();
        }

        LoadUrl(url);
    }

    /// <summary>
    /// 初始化VideoPlayer组件
    /// </summary>
    private void InitializeVideoPlayer()
    {
        // Both an inspector-assigned player and a newly created one get the settings below, so
        // inspector values for these properties are overridden.
        if (videoPlayer == null)
        {
            // 创建VideoPlayer组件
            GameObject videoPlayerObj = new GameObject("VideoPlayer");
            videoPlayerObj.transform.SetParent(transform);
            videoPlayer = videoPlayerObj.AddComponent<VideoPlayer>();
        }

        // 配置VideoPlayer
        videoPlayer.playOnAwake = false;
        // With waitForFirstFrame off, playback time starts without waiting for the first decoded
        // frame. skipOnDrop lets the player drop frames to keep up. GameTime ties video time to
        // game time, so Time.timeScale affects it. Direct audio goes straight to the output
        // without an AudioSource.
        videoPlayer.waitForFirstFrame = false;
        videoPlayer.skipOnDrop = true;
        videoPlayer.audioOutputMode = VideoAudioOutputMode.Direct;
        videoPlayer.timeUpdateMode = VideoTimeUpdateMode.GameTime;
        videoPlayer.isLooping = false;

        // 设置视频渲染模式为RenderTexture，输出到videoDisplay
        SetupVideoPlayerRenderMode();

        // 绑定视频事件
        videoPlayer.prepareCompleted += OnVideoPrepared;
        // These three handlers are subscribed once here and removed in OnDestroy. OnVideoPrepared
        // is the only caller of Play, so without this subscription a prepared video never starts.
        videoPlayer.started += OnVideoStarted;
        videoPlayer.errorReceived += OnVideoError;
    }

    /// <summary>
    /// 设置VideoPlayer渲染模式
    /// </summary>
    private void SetupVideoPlayerRenderMode()
    {
        // 设置渲染模式为RenderTexture
        videoPlayer.renderMode = VideoRenderMode.RenderTexture;

        // 创建RenderTexture用于视频输出
        if (videoPlayer.targetTexture != null)
        {
            // Frees the GPU resources of any texture the player already targets before it is
            // replaced.
            videoPlayer.targetTexture.Release();
        }

        // Fixed at 1920×1080 with depth 0, meaning no depth buffer, in ARGB32 with a single sample
        // and no mipmaps.
        RenderTexture renderTexture = new RenderTexture(1920, 1080, 0);
        renderTexture.name = "WebViewVideoRenderTexture";
        renderTexture.format = RenderTextureFormat.ARGB32;
        renderTexture.useMipMap = false;
        renderTexture.antiAliasing = 1;
        renderTexture.filterMode = FilterMode.Bilinear;
        renderTexture.Create();

        // On failure the method returns before the new texture reaches either the player or the
        // RawImage.
        if (!renderTexture.IsCreated())
        {
            Debug.LogError("创建VideoPlayer RenderTexture失败!");
            return;
        }

        videoPlayer.targetTexture = renderTexture;

        // 将RenderTexture赋值给videoDisplay的texture
        if (videoDisplay != null)
        {
            // The RawImage shows whatever the player writes into this texture, so no per-frame
            // copying is needed.
            videoDisplay.texture = renderTexture;
        }
    }

    // ==================== 核心方法 ====================

    /// <summary>
    /// 加载指定URL
    /// </summary>
    /// <param name="url">要加载的URL</param>
    public void LoadUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            if (statusText != null)
            {
                statusText.text = "URL为空";
            }
            return;
        }

        // Saved before the type check, so RefreshPage replays even a URL that was rejected as a
        // web page.
        currentUrl = url;

        // 检查URL类型
        if (IsVideoStreamUrl(url))
        {
            // 视频URL，使用VideoPlayer播放
            PlayVideoStream(url);
        }
        else
        {
            // 网页URL，在轻量级版本中不支持
            if (statusText != null)
            {
                statusText.text = "当前使用轻量级模式，仅支持视频流播放。\n网页URL需要使用WebView插件。";
            }
            Debug.LogWarning($"[BfWebViewPanelLightweight] 网页URL不支持直接播放: {url}");
        }
    }

    /// <summary>
    /// 判断URL是否为视频流
    /// </summary>
    private bool IsVideoStreamUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            return false;
        }

        // 转换为小写进行检查
        url = url.ToLower();

        // 检查是否包含视频相关关键词
        string[] videoKeywords = new string[] { ".mp4", ".m3u8", ".flv", ".avi", ".mov", ".mkv", ".webm" };

        foreach (string keyword in videoKeywords)
        {
            if (url.Contains(keyword))
            {
                return true;
            }
        }

        // 检查是否包含视频播放参数（如某些网站的视频URL）
        if (url.StartsWith("http://") || url.StartsWith("https://"))
        {
            // 某些网站的视频URL可能包含特定参数
            if (url.Contains("/video/") || url.Contains("/stream/") || url.Contains(".m3u8"))
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// 播放视频流
    /// </summary>
    /// <param name="url">视频URL</param>
    private void PlayVideoStream(string url)
    {
        // Null only if InitializeVideoPlayer has not run yet, since it creates a player whenever
        // none is assigned.
        if (videoPlayer == null)
        {
            Debug.LogError("[BfWebViewPanelLightweight] VideoPlayer未初始化");
            return;
        }

        try
        {
            // 停止当前播放
            if (videoPlayer.isPlaying)
            {
                videoPlayer.Stop();
            }

            // 设置视频URL
            videoPlayer.source = VideoSource.Url;
            videoPlayer.url = url;

            // 更新状态
            if (statusText != null)
            {
                // The status stays at loading until prepareCompleted fires. Prepare runs
                // asynchronously, so load failures arrive through errorReceived rather than this
                // catch.
                statusText.text = "正在加载视频...";
            }

            // 预加载视频
            videoPlayer.Prepare();

            Debug.Log($"[BfWebViewPanelLightweight] 开始加载视频: {url}");
        }
        catch (System.Exception e)
        {
            Debug.LogError($"[BfWebViewPanelLightweight] 播放视频失败: {e.Message}");
            if (statusText != null)
            {
                statusText.text = $"播放失败: {e.Message}";
            }
        }
    }

    /// <summary>
    /// 视频准备完成回调
    /// </summary>
    private void OnVideoPrepared(VideoPlayer source)
    {
        Debug.Log("[BfWebViewPanelLightweight] 视频准备完成，开始播放");
        if (statusText != null)
        {
            statusText.text = "视频加载完成";
        }
        // Calls Play on the field rather than on source. The two are the same object because the
        // handler is only subscribed to that player.
        videoPlayer.Play();
    }

    /// <summary>
    /// 视频开始播放回调
    /// </summary>
    private void OnVideoStarted(VideoPlayer source)
    {
        Debug.Log("[BfWebViewPanelLightweight] 视频开始播放");
        if (statusText != null)
        {
            statusText.text = "正在播放";
        }
    }

    /// <summary>
    /// 视频错误回调
    /// </summary>
    private void OnVideoError(VideoPlayer source, string message)
    {
        Debug.LogError($"[BfWebViewPanelLightweight] 视频播放错误: {message}");
        if (statusText != null)
        {
            // currentUrl is left as it is, so the refresh button can retry the same URL.
            statusText.text = $"播放失败: {message}\n提示：某些网站的视频URL需要解析后才能播放";
        }
    }

    /// <summary>
    /// 刷新当前页面
    /// </summary>
    public void RefreshPage()
    {
        if (string.IsNullOrEmpty(currentUrl))
        {
            if (statusText != null)
            {
                statusText.text = "请先选择要播放的视频";
            }
            return;
        }

        // 重新加载URL
        LoadUrl(currentUrl);
    }

    // ==================== 按钮事件处理 ====================

    /// <summary>
    /// 返回按钮点击处理
    /// 停止播放并返回启动面板
    /// </summary>
    public void OnBackButtonClick()
    {
        // 停止视频播放
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            // Only a playing clip is stopped. currentUrl is kept, so RefreshPage can load it again
            // later.
            videoPlayer.Stop();
        }

        // 显式恢复选择页内容
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(true);
        }

        // 返回启动面板
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowStartPanel();
        }
    }

    // ==================== 当面板激活时 ====================

    private void OnEnable()
    {
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(true);
        }

        // OnEnable fires on every activation, and on the first one before Start. The selection
        // content and prompt therefore reset each time, while the player and currentUrl are kept.
        BindEvents();

        // 重新打开时只更新状态，不重置
        if (statusText != null)
        {
            statusText.text = "请选择要播放的视频";
        }
    }

    // ==================== 当面板销毁时 ====================

    private void OnDestroy()
    {
        // 清理静态实例引用
        if (Instance == this)
        {
            Instance = null;
        }

        // 清理按钮事件监听
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
        }
        if (refreshButton != null)
        {
            refreshButton.onClick.RemoveAllListeners();
        }

        // 清理视频按钮事件监听
        CleanupButtonListeners(levelOneVideoButtons);
        CleanupButtonListeners(levelTwoVideoButtons);

        // 清理VideoPlayer事件监听
        if (videoPlayer != null)
        {
            // Unsubscribes the three handlers added in InitializeVideoPlayer, so the player no
            // longer calls into this component.
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.started -= OnVideoStarted;
            videoPlayer.errorReceived -= OnVideoError;
        }
    }

    /// <summary>
    /// Removes runtime listeners from every non-null button in the array, whether or not
    /// BindVideoButtonGroup bound it.
    /// </summary>
    private void CleanupButtonListeners(Button[] buttons)
    {
        if (buttons == null)
        {
            return;
        }

        foreach (Button button in buttons)
        {
            if (button != null)
            {
                button.onClick.RemoveAllListeners();
            }
        }
    }
}
