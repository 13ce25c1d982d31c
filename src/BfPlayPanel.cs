/*
 * Runs a local-video playback screen around a VideoPlayer taken from BfGameManager. It sends the
 * player's frames to a RawImage through a RenderTexture and mirrors playback in a play/pause
 * button, a progress slider and time and status text. Start wires everything once: it resets the
 * UI, adds button and drag listeners, sets the render target and subscribes to player events.
 * OnEnable re-applies the local/online mode and shows the raster panel on every activation. Player
 * events move the UI from loading to playing, finished or error, while Update refreshes the slider
 * and clock once per second, and drags seek the player at a limited rate.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using DG.Tweening;

/// <summary>
/// 离线播放面板控制器
/// 功能：
/// 1. 本地视频播放（VideoPlayer组件）
/// 2. 播放控制（播放/暂停按钮）
/// 3. 进度显示（滑动条 + 时间文本）
/// </summary>
public class BfPlayPanel : MonoBehaviour
{
    // ========== UI组件引用 ==========
    [Header("UI组件引用")]
    [SerializeField] private RawImage videoDisplay;            // RawImage：视频纹理显示区域
    [SerializeField] private Button playPauseButton;           // Button：播放/暂停按钮
    [SerializeField] private Button backButton;                // Button：返回按钮（跳转到选择面板）
    [SerializeField] private Button localPanelBackButton;      // Button：局部面板返回按钮（本地播放结束时使用）
    [SerializeField] private Slider progressSlider;            // Slider：进度滑动条
    [SerializeField] private Text timeText;                    // Text：时间文本（当前时间 / 总时间）
    [SerializeField] private Text statusText;                  // Text：状态文本（加载中、已就绪等）
    
    // ========== 面板切换：根节点引用 ==========
    [Header("面板切换配置")]
    [SerializeField] private GameObject localVideoRoot;        // 根节点：本地视频播放面板
    
    // ========== 光栅面板控制 ==========
    [Header("光栅面板 - 独立运行")]
    [SerializeField] private GameObject rasterPanel;            // 光栅面板对象
    
    // ========== 播放控制图标 ==========
    [Header("播放控制图标")]
    [SerializeField] private Sprite playIcon;         // 播放图标
    [SerializeField] private Sprite pauseIcon;        // 暂停图标
    
    // ========== 视频播放相关 ==========
    private VideoPlayer videoPlayer;                           // VideoPlayer组件
    /// <summary>
    /// Set true only by OnVideoStarted and false by PauseVideo or OnVideoFinished, so after Play()
    /// is called it stays false until the player's started event arrives; OnPlayPauseButtonClick
    /// reads this flag rather than videoPlayer.isPlaying.
    /// </summary>
    private bool isPlaying = false;                            // 播放状态
    /// <summary>
    /// Raised and cleared by the EventTrigger begin/end drag entries; while true, UpdateProgress
    /// stops writing the slider and OnProgressSliderChanged is allowed to seek.
    /// </summary>
    private bool isDragging = false;                           // 是否正在拖动进度条
    /// <summary>
    /// Stays 0 until OnVideoPrepared copies videoPlayer.length; every seek and progress path checks
    /// for a value above 0, so nothing seeks or divides by the duration before preparation.
    /// </summary>
    private double videoDuration = 0;                          // 视频总时长（秒）
    /// <summary>
    /// Written only by ApplyAspectRatioAdaptation, as video width divided by height (1920x1080
    /// gives about 1.78).
    /// </summary>
    private float videoAspectRatio;                            // 视频原始宽高比
    
    
    
    // ========== 拖动节流变量 ==========
    private float lastDragTime = 0f;                           // 上次拖动跳转时间
    /// <summary>
    /// With 0.1 s, a drag that fires onValueChanged every frame at 60 fps seeks at most about ten
    /// times a second; the exact end position is applied separately on end drag.
    /// </summary>
    private const float DRAG_SEEK_INTERVAL = 0.1f;             // 拖动跳转最小间隔（秒）
    
    // ========== UI更新优化 ==========
    private float lastUpdateTime = 0f;                         // 上次UI更新时间
    /// <summary>
    /// Because the refresh runs once per second, both the clock text and the slider thumb move in
    /// one-second steps during playback.
    /// </summary>
    private const float UI_UPDATE_INTERVAL = 1f;               // UI更新间隔（秒）
    
    // ========== 面板状态 ==========
    private bool isRasterPanelVisible = false;                 // 光栅面板是否可见
    
    // ========== Unity生命周期 ==========
    
    private void Start()
    {
        // 从GameManager获取VideoPlayer引用
        if (BfGameManager.Instance != null)
        {
            // If no BfGameManager instance exists, videoPlayer stays null, SetupVideoPlayer shows
            // a system error and no player events are bound, so the controls stay disabled.
            videoPlayer = BfGameManager.Instance.GetVideoPlayer();
        }
        
        // 初始化UI
        InitializeUI();
        // InitializeUI runs before SetupVideoPlayer so that an error written by setup replaces the
        // loading text rather than being overwritten by it.
        BindEvents();
        // SetupVideoPlayer must run after videoPlayer is fetched; it returns early on a missing
        // player or display, and then no event handlers are attached.
        SetupVideoPlayer();
  
        // 初始化光栅面板（默认隐藏）
        InitializeRasterPanel();
    }
    
    /// <summary>
    /// 面板激活时初始化
    /// </summary>
    private void OnEnable()
    {
        // 面板激活时显示光栅面板
        ShowRasterPanelSimple();

        // 根据当前播放模式切换UI显示（本地/在线）
        if (BfGameManager.Instance != null)
        {
            // Unity calls OnEnable before Start, so on the first activation this runs before
            // InitializeUI, which then resets the status text again.
            ApplyPanelMode(BfGameManager.Instance.GetCurrentPlayMode());
        }
        else
        {
            // 默认显示本地面板
            ApplyPanelMode(BfGameManager.PlayMode.Local);
        }
    }
    
    private void Update()
    {
        // 更新进度和时间显示（每1秒一次）
        float currentTime = Time.time;
        // Time.time is scaled game time, so with a time scale of 0 the periodic refresh stops;
        // lastUpdateTime starts at 0, so the first refresh happens once scene time reaches one
        // second.
        if (currentTime - lastUpdateTime >= UI_UPDATE_INTERVAL)
        {
            UpdateProgress();
            lastUpdateTime = currentTime;
        }
    }
    
    // ========== 初始化方法 ==========
    
    /// <summary>
    /// 初始化UI状态
    /// 设置初始显示内容（未加载、时间为0等）
    /// </summary>
    private void InitializeUI()
    {
        // 设置状态文本
        if (statusText != null)
        {
            statusText.text = "正在加载视频...";
        }

        // 设置时间文本
        if (timeText != null)
        {
            timeText.text = "00:00 / 00:00";
        }

        // 设置进度条
        if (progressSlider != null)
        {
            progressSlider.value = 0;
            // Slider and button stay disabled until OnVideoPrepared or OnVideoReady enables them,
            // so no seek or play request can reach an unprepared player.
            progressSlider.interactable = false; // 视频加载完成前禁用
        }

        // 设置播放按钮
        if (playPauseButton != null)
        {
            playPauseButton.interactable = false; // 视频初始化完成前禁用按钮
            // 设置初始图标为播放图标（未播放状态）
            UpdatePlayPauseButtonIcon(false);
        }
    }

    /// <summary>
    /// 绑定按钮事件
    /// </summary>
    private void BindEvents()
    {
        // 播放/暂停按钮
        if (playPauseButton != null)
        {
            // Listeners are added only here, called once from Start; OnDestroy removes all onClick
            // listeners from these buttons.
            playPauseButton.onClick.AddListener(OnPlayPauseButtonClick);
        }
        
        // 返回按钮
        if (backButton != null)
        {
            backButton.onClick.AddListener(OnBackButtonClick);
        }
        
        // 局部面板返回按钮（本地播放结束时使用）
        if (localPanelBackButton != null)
        {
            localPanelBackButton.onClick.AddListener(OnLocalPanelBackButtonClick);
        }
        
        // 进度条：监听拖动事件
        if (progressSlider != null)
        {
            // 只监听 onValueChanged 进行实时更新
            progressSlider.onValueChanged.AddListener(OnProgressSliderChanged);
            
            // 使用 EventTrigger 监听拖动开始和结束事件（更可靠）
            UnityEngine.EventSystems.EventTrigger eventTrigger = progressSlider.gameObject.GetComponent<UnityEngine.EventSystems.EventTrigger>();
            // An EventTrigger already on the slider is reused; the begin and end drag entries are
            // appended to its existing triggers.
            if (eventTrigger == null)
            {
                eventTrigger = progressSlider.gameObject.AddComponent<UnityEngine.EventSystems.EventTrigger>();
            }
            
            // 拖动开始
            UnityEngine.EventSystems.EventTrigger.Entry beginDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            beginDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.BeginDrag;
            // onValueChanged cannot tell a user drag from a value written by code, so these
            // entries mark the drag gesture; a click on the track that changes the value without
            // dragging moves the thumb but does not seek.
            beginDragEntry.callback.AddListener((eventData) => { OnProgressSliderBeginDrag(); });
            eventTrigger.triggers.Add(beginDragEntry);
            
            // 拖动结束
            UnityEngine.EventSystems.EventTrigger.Entry endDragEntry = new UnityEngine.EventSystems.EventTrigger.Entry();
            endDragEntry.eventID = UnityEngine.EventSystems.EventTriggerType.EndDrag;
            endDragEntry.callback.AddListener((eventData) => { OnProgressSliderEndDrag(); });
            eventTrigger.triggers.Add(endDragEntry);
        }
    }
    
    /// <summary>
    /// 局部面板返回按钮点击事件
    /// 功能：跳转到选择面板（本地播放结束时的局部显示区域）
    /// </summary>
    private void OnLocalPanelBackButtonClick()
    {
        // 停止视频播放
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            // Stop is called only while the player reports playing; a paused player is left as it
            // is before switching panels.
            videoPlayer.Stop();
        }
        
        // 跳转到本地选择页
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowSelectPanel();
        }
    }
    
    /// <summary>
    /// 设置视频播放器
    /// </summary>
    private void SetupVideoPlayer()
    {
        // Without a player the method reports the error and binds no events, so OnVideoPrepared
        // never runs and the controls stay disabled.
        if (videoPlayer == null)
        {
            if (statusText != null)
            {
                statusText.text = "系统错误：视频播放器未初始化";
            }
            return;
        }
        
        // 设置RenderTexture
        if (videoDisplay != null)
        {
            // An existing target texture on the shared player is reused, so the RawImage shows
            // whatever the player already renders into.
            if (videoPlayer.targetTexture != null)
            {
                // VideoPlayer已有target texture，直接使用
                videoDisplay.texture = videoPlayer.targetTexture;
            }
            else
            {
                // VideoPlayer还没有target texture，尝试创建
                // 切换到RenderTexture模式来创建纹理
                videoPlayer.renderMode = VideoRenderMode.RenderTexture;
                
                // 创建默认分辨率的RenderTexture（适配大多数视频）
                RenderTexture renderTexture = new RenderTexture(1280, 720, 0);
                // The texture is a fixed 1280x720 whatever the clip size; the player scales frames
                // into it, and the displayed proportions come from the RawImage rect set in
                // ApplyAspectRatioAdaptation.
                renderTexture.name = "PlayPanelVideoRenderTexture";
                
                // 设置RenderTexture格式，确保支持视频
                renderTexture.format = RenderTextureFormat.ARGB32;
                // Sets no mipmaps, no multisampling and bilinear filtering.
                renderTexture.useMipMap = false;
                renderTexture.antiAliasing = 1;
                renderTexture.filterMode = FilterMode.Bilinear;
                
                // 创建RenderTexture
                renderTexture.Create();
                
                // 验证RenderTexture是否创建成功
                if (renderTexture.IsCreated())
                {
                    // The texture is handed to the player and the RawImage only after IsCreated
                    // succeeds; on failure the method returns before the events are bound.
                    videoPlayer.targetTexture = renderTexture;
                    videoDisplay.texture = renderTexture;
                }
                else
                {
                    if (statusText != null)
                    {
                        statusText.text = "视频渲染初始化失败";
                    }
                    return;
                }
            }
        }
        else
        {
            if (statusText != null)
            {
                statusText.text = "系统错误：视频显示组件未找到";
            }
            return;
        }
        
        // 先移除可能存在的旧事件监听器（避免重复绑定）
        videoPlayer.prepareCompleted -= OnVideoPrepared;
        videoPlayer.started -= OnVideoStarted;
        videoPlayer.loopPointReached -= OnVideoFinished;
        videoPlayer.errorReceived -= OnVideoError;
        
        // 绑定视频播放器事件
        videoPlayer.prepareCompleted += OnVideoPrepared;
        videoPlayer.started += OnVideoStarted;
        videoPlayer.loopPointReached += OnVideoFinished;
        videoPlayer.errorReceived += OnVideoError;
    }

    /// <summary>
    /// 显示状态信息（供视频播放器使用）
    /// </summary>
    /// <param name="message">状态信息</param>
    public void ShowStatus(string message)
    {
        // A null or empty message is replaced by a generic "processing" text, so the status line
        // is never blanked.
        if (string.IsNullOrEmpty(message))
        {
            message = "正在处理...";
        }
        
        if (statusText != null)
        {
            statusText.text = message;
        }
    }
    
    /// <summary>
    /// VideoPlayer加载完成后回调（由VideoPlayer调用）
    /// </summary>
    public void OnVideoReady()
    {
        // 再次确保RenderTexture已设置
        if (videoPlayer != null && videoPlayer.targetTexture != null && videoDisplay != null)
        {
            // 确保RawImage使用VideoPlayer的RenderTexture
            if (videoDisplay.texture != videoPlayer.targetTexture)
            {
                // Reassigned only when the RawImage points at a different texture than the
                // player's current target.
                videoDisplay.texture = videoPlayer.targetTexture;
            }
            
            // 适配视频宽高比
            AdaptVideoAspectRatio();
            
            // 确保视频开始播放（如果已准备好但未播放）
            if (videoPlayer.isPrepared && !videoPlayer.isPlaying)
            {
                // Play is requested only when prepared and not playing; the started event, not
                // this call, then sets isPlaying and swaps the icon.
                videoPlayer.Play();
            }
            
            if (playPauseButton != null)
            {
                // Controls are enabled here as well as in OnVideoPrepared.
                playPauseButton.interactable = true;
            }
            
            if (progressSlider != null)
            {
                progressSlider.interactable = true;
            }
            
            if (statusText != null)
            {
                statusText.text = "视频播放中...";
            }
        }
    }
    
    /// <summary>
    /// 视频加载完成回调
    /// </summary>
    /// <param name="source">视频播放器</param>
    private void OnVideoPrepared(VideoPlayer source)
    {
        // 获取视频总时长
        videoDuration = videoPlayer.length;
        
        // 适配视频宽高比
        AdaptVideoAspectRatio();

        // 更新状态显示
        if (statusText != null)
        {
            // By this point videoDuration has been copied from the player, so the seek and
            // progress paths, which all require a duration above 0, begin to work.
            statusText.text = "视频加载完成，即将开始播放";
        }

        // 启用播放控制
        if (playPauseButton != null)
        {
            playPauseButton.interactable = true;
        }

        if (progressSlider != null)
        {
            progressSlider.interactable = true;
        }

        // 初始化时间显示
        if (videoPlayer != null)
        {
            // Shows the position against the new duration, for example 0 s of a 150 s clip gives
            // "00:00 / 02:30".
            UpdateTimeDisplay(videoPlayer.time);
        }
        
        // VideoPlayer已准备好，开始播放
        PlayVideo();
        
        // 视频开始加载时显示光栅面板
        ShowRasterPanelSimple();
    }
    
    /// <summary>
    /// 视频播放开始回调
    /// </summary>
    /// <param name="source">视频播放器</param>
    private void OnVideoStarted(VideoPlayer source)
    {
        // The only place isPlaying becomes true, so the icon shows pause only after the player has
        // actually started.
        isPlaying = true;
        UpdatePlayPauseButtonIcon(true);

        if (statusText != null)
        {
            statusText.text = "正在播放";
        }
    }
    
    /// <summary>
    /// 视频播放结束回调
    /// </summary>
    /// <param name="source">视频播放器</param>
    private void OnVideoFinished(VideoPlayer source)
    {
        // Marks playback as stopped so the next button press calls PlayVideo instead of
        // PauseVideo.
        isPlaying = false;
        UpdatePlayPauseButtonIcon(false);

        if (statusText != null)
        {
            statusText.text = "播放完成";
        }
        
        // 重置进度条到起点
        if (progressSlider != null)
        {
            // Resets the thumb to the start; while videoDuration is above 0 and no drag is active,
            // the next once-per-second refresh writes the slider from videoPlayer.time again.
            progressSlider.value = 0;
        }
    }
    
    /// <summary>
    /// 视频播放错误回调
    /// </summary>
    /// <param name="source">视频播放器</param>
    /// <param name="message">错误信息</param>
    private void OnVideoError(VideoPlayer source, string message)
    {
        // Logs the raw message before the null or empty check replaces it, so the log shows
        // exactly what the player sent.
        Debug.LogError($"视频播放错误: {message}");
        
        if (string.IsNullOrEmpty(message))
        {
            message = "未知错误";
        }
        
        // 根据错误类型提供更友好的提示
        string errorMessage = $"播放错误: {message}";
        
        // Matching is case-sensitive and the branches are tried in order, first match winning; for
        // example "Can't open file: unsupported codec" contains "unsupported" and gets the format
        // message, not the file-missing one.
        if (message.Contains("not supported") || message.Contains("unsupported") || message.Contains("Unsupported"))
        {
            errorMessage = "视频格式不支持，请选择MP4或其他常见格式";
        }
        else if (message.Contains("permission") || message.Contains("access"))
        {
            errorMessage = "文件访问权限不足，请检查存储权限";
        }
        else if (message.Contains("file not found") || message.Contains("not found") || message.Contains("Can't open"))
        {
            errorMessage = "文件不存在或无法访问，请重新选择";
        }
        else if (message.Contains("content://"))
        {
            // Reached only when none of the earlier phrases matched; the text only changes the
            // status, and nothing here performs a conversion.
            errorMessage = "无法直接播放该文件，正在尝试转换...";
        }

        if (statusText != null)
        {
            // After the message is shown, the coroutine below returns to the select panel ten
            // seconds later; every error event starts its own coroutine.
            statusText.text = errorMessage;
        }
        
        // 显示错误后，延迟返回选择界面（给用户时间看到错误信息）
        StartCoroutine(ReturnToSelectPanelAfterDelay(10f));
    }
    
    /// <summary>
    /// 延迟返回选择界面
    /// </summary>
    /// <param name="delay">延迟时间（秒）</param>
    private System.Collections.IEnumerator ReturnToSelectPanelAfterDelay(float delay)
    {
        // WaitForSeconds uses scaled time. The coroutine ends without switching panels if the
        // object is destroyed (OnDestroy stops all coroutines) or its GameObject is deactivated
        // first.
        yield return new WaitForSeconds(delay);
        
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowSelectPanel();
        }
    }
    
    // ========== 播放控制方法 ==========
    
    /// <summary>
    /// 播放/暂停按钮点击事件
    /// 逻辑：
    /// 1. 如果正在播放 → 暂停
    /// 2. 如果已暂停 → 播放
    /// </summary>
    public void OnPlayPauseButtonClick()
    {
        // Without a player the click does nothing.
        if (videoPlayer == null)
        {
            return;
        }
        
        // Decides from the local flag, so a second click before the started event arrives calls
        // PlayVideo again, which does nothing while the player reports playing.
        if (isPlaying)
        {
            PauseVideo();
        }
        else
        {
            PlayVideo();
        }
    }
    
    /// <summary>
    /// 播放视频
    /// </summary>
    private void PlayVideo()
    {
        if (videoPlayer == null)
        {
            return;
        }
        
        // Play is skipped before preparation.
        if (!videoPlayer.isPlaying && videoPlayer.isPrepared)
        {
            videoPlayer.Play();
        }
    }
    
    /// <summary>
    /// 暂停视频
    /// </summary>
    private void PauseVideo()
    {
        // Pause only acts on a player that reports playing, and it updates the flag, icon and
        // status itself because no player event reports a pause.
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            videoPlayer.Pause();
            isPlaying = false;
            
            // 更新播放按钮显示（暂停状态 → 显示播放图标，准备继续播放）
            UpdatePlayPauseButtonIcon(false);

            if (statusText != null)
            {
                statusText.text = "已暂停";
            }
        }
    }
    
    /// <summary>
    /// 返回按钮点击事件
    /// 功能：跳转到选择面板
    /// </summary>
    public void OnBackButtonClick()
    {
        // 停止视频播放
        if (videoPlayer != null && videoPlayer.isPlaying)
        {
            // Same exit path as the local-panel back button: stop if playing, then hand control to
            // BfGameManager.ShowSelectPanel.
            videoPlayer.Stop();
        }
        
        // 跳转到本地选择页
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowSelectPanel();
        }
    }

    /// <summary>
    /// 进度条值改变事件（实时拖动时调用）
    /// </summary>
    /// <param name="value">进度值（0-1）</param>
    public void OnProgressSliderChanged(float value)
    {
        // 只有在拖动状态才实时更新视频跳转（节流优化）
        if (isDragging && videoPlayer != null && videoDuration > 0)
        {
            // Runs only during a drag and after preparation; value changes written by
            // UpdateProgress or OnVideoFinished arrive here with isDragging false and never seek.
            float currentTime = Time.time;
            
            // 节流：每0.1秒最多执行一次视频跳转（避免频繁跳转卡顿）
            if (currentTime - lastDragTime >= DRAG_SEEK_INTERVAL)
            {
                // Treats the slider value as a fraction of the clip, for example 0.4 on a 150 s
                // clip seeks to 60 s.
                double targetTime = videoDuration * value;
                videoPlayer.time = targetTime;
                // The timestamp is updated only when a seek happens, so values arriving within 0.1
                // s of the last seek are dropped and only the preview text follows them.
                lastDragTime = currentTime;
            }
            
            // 时间文本每次都更新（不影响性能）
            UpdateTimeDisplayForDrag(value);
        }
    }
    
    /// <summary>
    /// 开始拖动进度条
    /// </summary>
    public void OnProgressSliderBeginDrag()
    {
        // From here until end drag, the periodic refresh no longer moves the thumb.
        isDragging = true;
    }
    
    /// <summary>
    /// 结束拖动进度条
    /// </summary>
    public void OnProgressSliderEndDrag()
    {
        // The flag is cleared before the final seek, so the next periodic refresh resumes writing
        // the slider from the player's time.
        isDragging = false;
        
        // 确保最终位置精确跳转
        if (videoPlayer != null && videoDuration > 0 && progressSlider != null)
        {
            // Seeks to the exact release position, which the throttle in OnProgressSliderChanged
            // may have skipped.
            double targetTime = videoDuration * progressSlider.value;
            videoPlayer.time = targetTime;
        }
    }
    
    /// <summary>
    /// 更新进度条（播放过程中调用）
    /// </summary>
    private void UpdateProgress()
    {
        // Skipping during a drag keeps the refresh from pulling the thumb back under the user's
        // pointer; skipping at zero duration avoids dividing by zero.
        if (videoPlayer == null || isDragging || videoDuration <= 0)
        {
            return;
        }
        
        double currentTime = videoPlayer.time;
        
        // 更新进度条
        if (progressSlider != null)
        {
            // For example 45 s into a 150 s clip gives 0.3; setting the value fires
            // onValueChanged, which does not seek because isDragging is false.
            float value = (float)(currentTime / videoDuration);
            progressSlider.value = value;
        }
        
        // 更新时间显示
        UpdateTimeDisplay(currentTime);
    }
    
    /// <summary>
    /// 更新时间显示
    /// </summary>
    /// <param name="currentTime">当前播放时间（秒）</param>
    private void UpdateTimeDisplay(double currentTime)
    {
        if (timeText == null)
        {
            return;
        }
        
        // 格式化时间
        string currentTimeStr = FormatTime(currentTime);
        // The total stays the value cached in OnVideoPrepared and is not re-read from the player.
        string totalTimeStr = FormatTime(videoDuration);
        
        // 更新文本
        timeText.text = $"{currentTimeStr} / {totalTimeStr}";
    }
    /// <summary>
    /// 拖动过程中更新时间显示（预览时间）
    /// </summary>
    /// <param name="sliderValue">滑动条当前值（0-1）</param>
    private void UpdateTimeDisplayForDrag(float sliderValue)
    {
        // Returns when the text is missing or the duration is not yet known.
        if (timeText == null || videoDuration <= 0)
        {
            return;
        }
        
        // 计算预览时间（根据滑动条值计算）
        double previewTime = videoDuration * sliderValue;
        
        // 格式化时间
        string currentTimeStr = FormatTime(previewTime);
        // The preview shows where the thumb points (0.5 on 150 s reads "01:15 / 02:30") even when
        // the throttled seek has not reached that point yet.
        string totalTimeStr = FormatTime(videoDuration);
        
        // 更新文本
        timeText.text = $"{currentTimeStr} / {totalTimeStr}";
    }
    
    /// <summary>
    /// 格式化时间（秒 → 分:秒）
    /// </summary>
    /// <param name="time">时间（秒）</param>
    /// <returns>格式化的时间字符串（如"02:30"）</returns>
    private string FormatTime(double time)
    {
        // Minutes are not wrapped into hours, so 3725 s gives 62 minutes and 5 seconds, shown as
        // "62:05"; 150.7 s truncates to "02:30".
        int minutes = (int)(time / 60);
        int seconds = (int)(time % 60);
        return string.Format("{0:00}:{1:00}", minutes, seconds);
    }

    /// <summary>
    /// 更新播放按钮显示
    /// </summary>
    /// <param name="isPlaying">是否正在播放</param>
    private void UpdatePlayPauseButtonIcon(bool isPlaying)
    {
        // The parameter shadows the isPlaying field, so the icon reflects the caller's argument,
        // not the current flag.
        if (playPauseButton == null)
        {
            return;
        }

        // 尝试从按钮获取Image组件
        Image buttonImage = playPauseButton.GetComponent<Image>();
        
        // The button's own Image sprite is swapped; if the sprite for the requested state is
        // unassigned, the current sprite is left unchanged.
        if (buttonImage != null)
        {
            // 有Image组件，替换按钮背景图片
            if (isPlaying && pauseIcon != null)
            {
                buttonImage.sprite = pauseIcon;
            }
            else if (!isPlaying && playIcon != null)
            {
                buttonImage.sprite = playIcon;
            }
        }
    }
    
    // ========== 光栅面板控制方法 ==========
    
    /// <summary>
    /// 初始化光栅面板
    /// 默认隐藏光栅面板
    /// </summary>
    private void InitializeRasterPanel()
    {
        if (rasterPanel != null)
        {
            // Start runs after the first OnEnable, so on first activation the raster panel that
            // OnEnable just showed is hidden again until OnVideoPrepared shows it.
            rasterPanel.SetActive(false);
            isRasterPanelVisible = false;
        }
    }

    /// <summary>
        /// 简单显示光栅面板（不使用动画）
        /// </summary>
        private void ShowRasterPanelSimple()
        {
            if (rasterPanel == null)
            {
                return;
            }

            // 直接显示光栅面板
            rasterPanel.SetActive(true);
            // The tracked flag, not the object's active state, is what HideRasterPanel checks
            // later.
            isRasterPanelVisible = true;
        }
    
    /// <summary>
    /// 显示光栅面板
    /// </summary>
    public void ShowRasterPanel()
    {
        // Public entry for other components; it does the same as the internal simple show.
        ShowRasterPanelSimple();
    }

    /// <summary>
    /// 根据播放模式切换面板显示
    /// </summary>
    public void ApplyPanelMode(BfGameManager.PlayMode mode)
    {
        // 兜底根节点，确保始终使用同一个根节点控制显隐
        if (localVideoRoot == null)
        {
            // Falls back to this panel's own GameObject, so in online mode TogglePanelRoot
            // deactivates the object running this code.
            localVideoRoot = gameObject;
        }

        // Any mode other than Online is treated as local.
        bool isLocal = mode != BfGameManager.PlayMode.Online;

        TogglePanelRoot(localVideoRoot, isLocal);

        // In online mode the controls are disabled, and the status explains that the panel is for
        // local video only.
        if (!isLocal)
        {
            // 播放面板仅用于本地视频
            // 在线模式下如果误开面板，禁用按钮、显示提示
            if (playPauseButton != null)
            {
                playPauseButton.interactable = false;
            }

            if (progressSlider != null)
            {
                progressSlider.interactable = false;
            }

            if (statusText != null)
            {
                statusText.text = "播放面板仅用于本地视频";
            }
        }
        else
        {
            if (statusText != null)
            {
                // Each local activation resets the status to loading, even if a clip is already
                // playing; the next player callback or OnVideoReady replaces it.
                statusText.text = "正在加载视频...";
            }
        }
    }

    /// <summary>
    /// 根据当前模式切换独立面板的显隐
    /// </summary>
    /// <param name="target">根节点GameObject</param>
    /// <param name="isActive">是否激活</param>
    private void TogglePanelRoot(GameObject target, bool isActive)
    {
        // SetActive is called only on a real change, which avoids re-triggering the target's
        // enable or disable callbacks.
        if (target != null && target.activeSelf != isActive)
        {
            target.SetActive(isActive);
        }
    }
    
    /// <summary>
    /// 隐藏光栅面板
    /// </summary>
    public void HideRasterPanel()
    {
        // Hides only when the flag says it is visible, so a panel activated by other code without
        // ShowRasterPanelSimple is not hidden here.
        if (rasterPanel != null && isRasterPanelVisible)
        {
            rasterPanel.SetActive(false);
            isRasterPanelVisible = false;
        }
    }
    
    // ========== 视频宽高比适配 ==========
    
    /// <summary>
    /// 适配视频宽高比
    /// 根据视频的原始宽高比调整显示区域的尺寸
    /// 当视频宽高比大于容器宽高比时，根据容器宽度计算显示尺寸
    /// </summary>
    private void AdaptVideoAspectRatio()
    {
        if (videoPlayer == null || videoDisplay == null)
        {
            return;
        }

        // 获取视频的原始尺寸
        uint videoWidth = videoPlayer.width;
        // Width and height read 0 until the player knows the frame size, which can happen even
        // inside prepareCompleted.
        uint videoHeight = videoPlayer.height;

        // 检查视频尺寸是否有效
        if (videoWidth == 0 || videoHeight == 0)
        {
            // Zero dimensions defer the fit to a coroutine instead of dividing by zero.
            StartCoroutine(DelayedAdaptAspectRatio());
            return;
        }

        // 应用宽高比适配
        ApplyAspectRatioAdaptation(videoWidth, videoHeight);
    }

    /// <summary>
    /// 延迟尝试适配宽高比（当视频尺寸暂时无效时使用）
    /// </summary>
    private System.Collections.IEnumerator DelayedAdaptAspectRatio()
    {
        // Up to five retries, one frame apart, stopping early once the player reference is gone.
        int maxAttempts = 5;
        int attempts = 0;
        
        while (attempts < maxAttempts && videoPlayer != null)
        {
            yield return null; // 等待一帧
            
            uint videoWidth = videoPlayer.width;
            uint videoHeight = videoPlayer.height;

            if (videoWidth > 0 && videoHeight > 0)
            {
                ApplyAspectRatioAdaptation(videoWidth, videoHeight);
                // Stops as soon as one valid size has been applied, so later attempts do not run.
                yield break;
            }
            
            attempts++;
        }
        
        // 如果多次尝试后仍然无法获取有效尺寸，跳过适配
        if (videoPlayer != null && (videoPlayer.width == 0 || videoPlayer.height == 0))
        {
            // Warns only if the size is still zero after the retries; the display then keeps its
            // previous rect.
            Debug.LogWarning("无法获取视频尺寸，跳过宽高比适配，视频可能显示变形");
        }
    }

    /// <summary>
    /// 应用宽高比适配逻辑
    /// </summary>
    /// <param name="videoWidth">视频宽度</param>
    /// <param name="videoHeight">视频高度</param>
    private void ApplyAspectRatioAdaptation(uint videoWidth, uint videoHeight)
    {
        // 计算视频原始宽高比
        videoAspectRatio = (float)videoWidth / (float)videoHeight;

        // 获取RectTransform组件
        RectTransform videoRectTransform = videoDisplay.rectTransform;
        // Everything below needs the RawImage's parent rect as the fitting box.
        if (videoRectTransform == null)
        {
            return;
        }

        // 获取父容器RectTransform（VideoDisplayContainer）
        RectTransform parentRectTransform = videoRectTransform.parent as RectTransform;
        // Without a RectTransform parent, the nearest Canvas's rect is used as the container
        // instead.
        if (parentRectTransform == null)
        {
            // 如果没有父容器，尝试查找父Canvas
            Canvas parentCanvas = videoRectTransform.GetComponentInParent<Canvas>();
            if (parentCanvas != null)
            {
                parentRectTransform = parentCanvas.GetComponent<RectTransform>();
            }
        }

        if (parentRectTransform == null)
        {
            Debug.LogWarning("无法找到父容器，使用默认显示");
            return;
        }

        // 获取容器的实际尺寸
        float containerWidth = parentRectTransform.rect.width;
        float containerHeight = parentRectTransform.rect.height;

        // 检查容器尺寸是否有效
        if (containerWidth <= 0 || containerHeight <= 0)
        {
            // A zero-sized container, such as during layout before the first rebuild, skips the
            // fit rather than dividing by zero.
            Debug.LogWarning("容器尺寸无效，跳过宽高比适配");
            return;
        }

        // 计算容器的宽高比
        float containerAspectRatio = containerWidth / containerHeight;

        // 计算目标显示尺寸
        float targetWidth, targetHeight;

        // 判断逻辑：
        // 如果视频宽高比大于容器宽高比：以容器宽度为基准计算高度（确保视频完整显示）
        // 否则：以容器高度为基准计算宽度（确保视频不被拉伸）
        if (videoAspectRatio > containerAspectRatio)
        {
            // 视频相对容器更"宽"，以宽度为基准
            targetWidth = containerWidth;
            // For example, a 1920x1080 clip (about 1.78) in a 1000x800 container (1.25) is wider,
            // so it gets 1000 wide and about 562 high.
            targetHeight = containerWidth / videoAspectRatio;
        }
        else
        {
            // 视频相对容器更"窄"或相同，以高度为基准
            targetHeight = containerHeight;
            // For example, a 1080x1920 clip (0.5625) in the same 1000x800 container gets 800 high
            // and 450 wide, leaving side bars.
            targetWidth = containerHeight * videoAspectRatio;
        }

        // 确保不超过容器尺寸
        targetWidth = Mathf.Min(targetWidth, containerWidth);
        // Clamping guards against float rounding pushing one side slightly past the container.
        targetHeight = Mathf.Min(targetHeight, containerHeight);

        // 设置VideoDisplay的尺寸
        videoRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, targetWidth);
        // Sizes are set along both axes against the anchors in effect at this moment, before the
        // anchors are moved to the center.
        videoRectTransform.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, targetHeight);

        // 确保位置正确（中心对齐）
        videoRectTransform.anchoredPosition = Vector2.zero;
        
        // 设置锚点为中心，确保视频显示区域始终在容器中心
        videoRectTransform.anchorMin = new Vector2(0.5f, 0.5f);
        // Point anchors and a pivot at the center, with a zero anchored position, keep the rect
        // centered in the container.
        videoRectTransform.anchorMax = new Vector2(0.5f, 0.5f);
        videoRectTransform.pivot = new Vector2(0.5f, 0.5f);
        
        // 重置RawImage的UV矩形
        if (videoDisplay != null)
        {
            // 重置UV矩形，确保没有裁剪或缩放
            videoDisplay.uvRect = new Rect(0, 0, 1, 1);
        }

        // Logs the source size, ratio and final rect for checking the fit at runtime.
        Debug.Log($"视频宽高比适配完成: 视频尺寸={videoWidth}x{videoHeight}, 宽高比={videoAspectRatio:F2}, 显示尺寸={targetWidth:F0}x{targetHeight:F0}");
    }
    
    /// <summary>
    /// 对象销毁时：释放资源，清理事件监听
    /// </summary>
    private void OnDestroy()
    {
        // 清理拖动状态
        isDragging = false;
        
        // 清理所有协程（避免访问已销毁的对象）
        StopAllCoroutines();
        
        // 清理UI组件的事件监听
        if (playPauseButton != null)
        {
            // RemoveAllListeners clears every runtime onClick listener on these buttons, including
            // any added by other scripts.
            playPauseButton.onClick.RemoveAllListeners();
        }
        
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
        }
        
        if (localPanelBackButton != null)
        {
            localPanelBackButton.onClick.RemoveAllListeners();
        }
        
        if (progressSlider != null)
        {
            // Removes the seek listener; the drag entries stay on the EventTrigger component.
            progressSlider.onValueChanged.RemoveAllListeners();
            // EventTrigger事件会在组件销毁时自动清理，无需手动移除
        }
        
        // 清理VideoPlayer事件监听（避免在已销毁的对象上调用方法）
        if (videoPlayer != null)
        {
            // The player comes from BfGameManager and may outlive this panel, so these handlers
            // are removed so that it does not call back into a destroyed component.
            videoPlayer.prepareCompleted -= OnVideoPrepared;
            videoPlayer.started -= OnVideoStarted;
            videoPlayer.loopPointReached -= OnVideoFinished;
            videoPlayer.errorReceived -= OnVideoError;
        }
    }
}
