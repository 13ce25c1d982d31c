using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using System.IO;
using System.Runtime.InteropServices;

/// <summary>
/// 选择面板类 - 处理视频选择功能
/// 负责视频文件选择、文件管理和播放启动
/// </summary>
public class BfSelectPanel : MonoBehaviour
{
    /// <summary>
    /// Each assigned button gets one listener in Start, and those listeners are removed in
    /// OnDestroy; unassigned buttons are skipped.
    /// </summary>
    [Header("UI组件引用")]
    [SerializeField] private Button openVideoButton;         // 打开视频按钮
    [SerializeField] private Button useDefaultVideoButton;   // 使用默认视频按钮
    [SerializeField] private Button onlineVideoButton;       // 在线视频按钮
    [SerializeField] private Button backToModeSelectButton;  // 返回模式选择按钮
    [SerializeField] private Text titleText;                 // 标题文本
    /// <summary>
    /// The only user-facing feedback; every write to it is null-checked, so the panel still works
    /// without it.
    /// </summary>
    [SerializeField] private Text statusText;                // 状态文本

    [Header("历史记录UI")]
    [SerializeField] private Transform historyContainer;     // 历史记录容器
    /// <summary>
    /// If the prefab lacks a BfHistoryItem component, one is added after instantiation.
    /// </summary>
    [SerializeField] private GameObject historyItemPrefab;  // 历史记录项预制体
    [SerializeField] private ScrollRect historyScrollRect;  // 滚动视图组件

    [Header("调试配置")]
    [SerializeField] private Text debugLogText;             // 调试日志输出文本（可选）

    /// <summary>
    /// Folders are searched in this order, and the first folder containing a file with a known
    /// extension supplies the video.
    /// </summary>
    [Header("默认视频路径配置")]
    [SerializeField] private string[] defaultVideoPaths = {
        "/storage/emulated/0/DCIM/Camera/",
        "/storage/emulated/0/Movies/",
        "/storage/emulated/0/Download/",
        "/sdcard/DCIM/Camera/",
        "/sdcard/Movies/",
        "/sdcard/Download/"
    };
    
    /// <summary>
    /// Unity生命周期 - 初始化
    /// </summary>
    void Start()
    {
        // 初始化UI
        InitializeUI();

        // 绑定按钮事件
        BindButtonEvents();

        // 加载历史记录
        LoadHistoryList();
    }
    
    /// <summary>
    /// 绑定所有按钮的事件
    /// </summary>
    private void BindButtonEvents()
    {
        // 绑定打开视频按钮
        if (openVideoButton != null)
        {
            openVideoButton.onClick.AddListener(OnOpenVideoButtonClick);
        }

        // 绑定使用默认视频按钮
        if (useDefaultVideoButton != null)
        {
            useDefaultVideoButton.onClick.AddListener(OnUseDefaultVideoButtonClick);
        }

        // 绑定在线视频按钮
        if (onlineVideoButton != null)
        {
            onlineVideoButton.onClick.AddListener(OnOnlineVideoButtonClick);
        }

        // 绑定返回模式选择按钮
        if (backToModeSelectButton != null)
        {
            backToModeSelectButton.onClick.AddListener(OnBackToModeSelectButtonClick);
        }
    }

    /// <summary>
    /// 返回模式选择按钮点击事件
    /// </summary>
    private void OnBackToModeSelectButtonClick()
    {
        
        if (BfGameManager.Instance != null)
        {
            // When the manager singleton is missing, the click does nothing.
            BfGameManager.Instance.ShowStartPanel();
        }
    }

    /// <summary>
    /// 初始化UI界面
    /// </summary>
    private void InitializeUI()
    {
        // 设置标题
        if (titleText != null)
        {
            titleText.text = "视频播放器";
        }

        // 设置初始状态文本
        if (statusText != null)
        {
            statusText.text = "请选择要播放的视频文件，或使用默认视频进行测试";
        }
    }

    /// <summary>
    /// 打开视频按钮点击事件 - 触发系统文件选择
    /// </summary>
    public void OnOpenVideoButtonClick()
    {
        if (statusText != null)
        {
            // SelectVideoFile then picks the Android picker or the Windows dialog depending on the
            // platform.
            statusText.text = "正在检查权限...";
        }

        // 启动文件选择流程
        StartCoroutine(SelectVideoFile());
    }

    /// <summary>
    /// 处理权限请求结果
    /// </summary>
    /// <param name="granted">权限是否被授予</param>
    private void OnPermissionResult(bool granted)
    {
        // On grant the picker opens straight away; on denial only the status text changes.
        if (granted)
        {
            if (statusText != null)
            {
                statusText.text = "正在打开文件选择器...";
            }

            // 现在有权限了，显示视频选择器
            SelectVideoFileAndroid();
        }
        else
        {
            if (statusText != null)
            {
                statusText.text = "需要存储权限才能选择文件，请在设置中授予权限";
            }
        }
    }

    /// <summary>
    /// 使用默认视频按钮点击事件 - 自动查找默认视频文件
    /// </summary>
    public void OnUseDefaultVideoButtonClick()
    {
        if (statusText != null)
        {
            statusText.text = "正在查找默认视频文件...";
        }

        // 开始查找默认视频文件
        StartCoroutine(FindAndUseDefaultVideo());
    }

    /// <summary>
    /// 在线视频按钮点击事件 - 打开WebView播放面板
    /// </summary>
    public void OnOnlineVideoButtonClick()
    {
        if (statusText != null)
        {
            statusText.text = "正在打开在线视频...";
        }

        // 通过游戏管理器切换到WebView面板
        if (BfGameManager.Instance != null)
        {
            // Leaving for the online panel is entirely up to BfGameManager; no path is set here.
            BfGameManager.Instance.ShowWebViewPanel();
        }
        else
        {
            if (statusText != null)
            {
                statusText.text = "系统错误，请重启应用";
            }
        }
    }
    
    /// <summary>
    /// 选择视频文件
    /// </summary>
    private System.Collections.IEnumerator SelectVideoFile()
    {
        // Android opens the native picker here. Other platforms go through the Windows dialog.
        if (Application.platform == RuntimePlatform.Android)
        {
            // The picker answers later through OnVideoPickerResult, so this coroutine ends before
            // the user has chosen anything.
            SelectVideoFileAndroid();
            yield break;
        }
        // GetOpenFileName is a modal call, so the main thread is blocked until the dialog closes.
        yield return StartCoroutine(SelectVideoFileWindows());
    }
    
    /// <summary>
    /// Android平台的文件选择实现
    /// </summary>
    private void SelectVideoFileAndroid()
    {
        // Any failure in the Java interop, including running on a platform without it, is caught
        // and reported in the status text.
        try
        {
            // 直接打开原生文件选择器
            using (AndroidJavaClass playerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
            {
                // currentActivity is the Unity player's running Android activity, which the picker
                // needs as its host.
                using (AndroidJavaObject activity = playerClass.GetStatic<AndroidJavaObject>("currentActivity"))
                {
                    if (activity == null)
                    {
                        Debug.LogError("无法获取Activity");
                        return;
                    }

                    // The Java object receives the activity, this GameObject's name and the
                    // callback method name; no C# reference to it is kept.
                    new AndroidJavaObject("com.bofangqi.videopicker.VideoPickerFragment", activity, gameObject.name, "OnVideoPickerResult");
                    if (statusText != null)
                    {
                        statusText.text = "文件选择器已打开，请选择视频文件";
                    }
                }
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError($"打开文件选择器失败: {e.Message}");
            if (statusText != null)
            {
                statusText.text = "无法打开文件选择器";
            }
        }
    }
    
    /// <summary>
    /// Android文件选择器回调
    /// </summary>
    private void OnVideoPickerResult(string result)
    {
        // 处理 VIDEO_SELECTED:文件路径 格式，文件中保存着视频URI
        if (result.StartsWith("VIDEO_SELECTED"))
        {
            // Example: "VIDEO_SELECTED:a.txt" takes the text after the first colon, "a.txt", as
            // the file that holds the URI; a bare "VIDEO_SELECTED" falls back to
            // selected_video_uri.txt in persistentDataPath.
            try
            {
                // 确定保存URI的文件路径
                string uriFilePath;
                if (result.Contains(":"))
                {
                    uriFilePath = result.Substring(result.IndexOf(':') + 1);
                }
                else
                {
                    uriFilePath = Application.persistentDataPath + "/selected_video_uri.txt";
                }

                // A missing file, an empty file or a read error is each treated as a cancellation.
                // The file is deleted after a successful read so that a later callback cannot
                // reuse the old URI.
                if (File.Exists(uriFilePath))
                {
                    string fileContent = File.ReadAllText(uriFilePath);
                    if (!string.IsNullOrEmpty(fileContent))
                    {
                        result = fileContent;
                        File.Delete(uriFilePath);
                    }
                    else
                    {
                        result = "CANCELLED";
                    }
                }
                else
                {
                    result = "CANCELLED";
                }
            }
            catch (System.Exception e)
            {
                Debug.LogError($"读取URI失败: {e.Message}");
                result = "CANCELLED";
            }
        }

        // A reply that does not start with VIDEO_SELECTED is used as the URI itself, unless it is
        // "CANCELLED" or empty.
        if (result == "CANCELLED")
        {
            if (statusText != null)
            {
                statusText.text = "您取消了文件选择";
            }
        }
        else if (string.IsNullOrEmpty(result))
        {
            Debug.LogError("收到空的URI");
            if (statusText != null)
            {
                statusText.text = "错误：未收到有效的视频路径";
            }
        }
        else
        {
            // 现在直接接收到真正的视频URI，无需解析
            string videoPath = result;

            if (statusText != null)
            {
                statusText.text = "视频选择成功，正在处理...";
            }

            ProcessSelectedVideo(videoPath);
        }
    }
    
    /// <summary>
    /// 查找并使用默认视频文件
    /// </summary>
    private System.Collections.IEnumerator FindAndUseDefaultVideo()
    {
        string foundVideoPath = "";
        bool foundVideo = false;

        // 支持的视频格式
        string[] videoExtensions = { ".mp4", ".avi", ".mov", ".3gp", ".mkv", ".wmv", ".flv" };

        // 搜索配置的路径列表
        foreach (string searchPath in defaultVideoPaths)
        {
            // Each folder has its own try, so one unreadable folder is only logged and the search
            // goes on to the next.
            try
            {
                if (Directory.Exists(searchPath))
                {
                    // 获取目录下的所有文件
                    string[] allFiles = Directory.GetFiles(searchPath);

                    // 查找视频文件
                    foreach (string filePath in allFiles)
                    {
                        // Lower-casing lets names such as CLIP.MP4 match the lower-case extension
                        // list.
                        string fileName = Path.GetFileName(filePath).ToLower();

                        // 检查是否是视频文件
                        foreach (string ext in videoExtensions)
                        {
                            if (fileName.EndsWith(ext))
                            {
                                foundVideoPath = filePath;
                                foundVideo = true;
                                break;
                            }
                        }

                        // The flag carries the match out of the nested loops: extension, then
                        // file, then folder.
                        if (foundVideo) break;
                    }
                }
            }
            catch (System.Exception e)
            {
                Debug.LogWarning($"Path access failed {searchPath}: {e.Message}");
            }

            if (foundVideo) break;

            // Waits one frame after each folder that had no match, so six folders take up to six
            // frames.
            yield return null; // 等待一帧，避免卡顿
        }

        if (foundVideo && !string.IsNullOrEmpty(foundVideoPath))
        {
            if (statusText != null)
            {
                statusText.text = "找到视频文件: " + Path.GetFileName(foundVideoPath);
            }

            // 等待1秒让用户看到找到的视频
            yield return new WaitForSeconds(1f);

            ProcessSelectedVideo(foundVideoPath);
        }
        else
        {
            if (statusText != null)
            {
                statusText.text = "未找到本地视频，使用在线测试视频";
            }

            // When no folder yields a file, a fixed remote sample address is used instead. It
            // starts with http, so CheckFileSizeAndProcess skips the local size check.
            string testVideoUrl = "https://sample-videos.com/zip/10/mp4/SampleVideo_1280x720_1mb.mp4";

            // 等待1秒
            yield return new WaitForSeconds(1f);

            ProcessSelectedVideo(testVideoUrl);
        }
    }

    /// <summary>
    /// Windows平台的文件选择实现
    /// </summary>
    private System.Collections.IEnumerator SelectVideoFileWindows()
    {
        if (statusText != null)
        {
            statusText.text = "正在打开文件选择器...";
        }

        // 直接调用Windows文件选择对话框
        yield return null; // 等待一帧，确保UI更新
        
        // The yield above lets the status text render once before this call blocks the frame.
        string selectedPath = OpenWindowsFileDialog();

        if (string.IsNullOrEmpty(selectedPath))
        {
            if (statusText != null)
            {
                statusText.text = "已取消选择文件";
            }
            yield break;
        }

        if (!string.IsNullOrEmpty(selectedPath))
        {
            // 转换为正确的URI格式
            if (!selectedPath.StartsWith("file://") && !selectedPath.StartsWith("http"))
            {
                // 确保路径使用正斜杠
                selectedPath = selectedPath.Replace('\\', '/');
                selectedPath = "file://" + selectedPath;
            }
            
            if (statusText != null)
            {
                statusText.text = "已选择文件，正在处理...";
            }
            
            // 等待一帧确保UI更新
            yield return null;
            
            // 处理选择的视频
            ProcessSelectedVideo(selectedPath);
        }
    }
    
    /// <summary>
    /// 打开Windows文件选择对话框
    /// </summary>
    private string OpenWindowsFileDialog()
    {
        try
        {
            OpenFileName ofn = new OpenFileName();
            // The Windows API uses the struct size to tell which OPENFILENAME layout it has been
            // given.
            ofn.structSize = Marshal.SizeOf(ofn);
            // The filter is made of null-separated pairs: a display name followed by its
            // semicolon-separated patterns.
            ofn.filter = "视频文件\0*.mp4;*.avi;*.mov;*.mkv;*.wmv;*.flv;*.3gp\0所有文件\0*.*\0";
            ofn.filterIndex = 1;
            // A buffer of 256 null characters; maxFile tells the dialog how much room it has to
            // write the chosen path.
            ofn.file = new string(new char[256]);
            ofn.maxFile = ofn.file.Length;
            ofn.fileTitle = new string(new char[64]);
            ofn.maxFileTitle = ofn.fileTitle.Length;
            ofn.initialDir = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
            ofn.title = "选择视频文件";
            ofn.flags = 0x00081008; // OFN_EXPLORER | OFN_FILEMUSTEXIST | OFN_NOCHANGEDIR

            if (GetOpenFileName(ofn))
            {
                // When marshalled back, the buffer holds the full selected path.
                return ofn.file;
            }

            // A false return, such as after the user cancels, gives null, and the caller reads
            // that as a cancellation.
            return null;
        }
        catch (System.Exception e)
        {
            Debug.LogError($"打开文件对话框失败: {e.Message}");
            
            // 显示错误信息
            if (statusText != null)
            {
                statusText.text = $"打开文件对话框失败: {e.Message}";
            }
            
            return null;
        }
    }
    
    /// <summary>
    /// 默认视频文件选择
    /// </summary>
    private System.Collections.IEnumerator SelectVideoFileDefault()
    {
        if (statusText != null)
        {
            statusText.text = "使用默认测试视频";
        }

        // 使用StreamingAssets中的测试视频
        string videoPath = Application.streamingAssetsPath + "/test_video.mp4";

        // 稍等片刻
        yield return new WaitForSeconds(0.5f);

        // 处理选择的视频
        ProcessSelectedVideo(videoPath);
    }
    
    /// <summary>
    /// 处理Android视频URI
    /// </summary>
    private string ProcessAndroidVideoUri(string uri)
    {
        // 如果URI为空，直接返回
        if (string.IsNullOrEmpty(uri))
        {
            return uri;
        }

        // 保持原始URI，不进行任何转换
        string result = uri;
        return result;
    }

    /// <summary>
    /// 处理选择的视频文件
    /// </summary>
    private void ProcessSelectedVideo(string videoPath)
    {
        // Every selection route passes through here, so an empty path is rejected in one place.
        if (string.IsNullOrEmpty(videoPath))
        {
            if (statusText != null)
            {
                statusText.text = "未选择文件，请重新选择";
            }
            return;
        }

        // Android平台特殊处理 - 不进行转换，让BfGameManager处理
        string processedPath = ProcessAndroidVideoUri(videoPath);

        if (statusText != null)
        {
            statusText.text = "正在验证视频文件...";
        }
        
        // 确保GameObject处于活动状态
        if (!gameObject.activeInHierarchy)
        {
            // StartCoroutine fails on an inactive GameObject, so the panel is activated before the
            // coroutine below starts.
            gameObject.SetActive(true);
        }

        // 确保组件处于启用状态
        if (!enabled)
        {
            enabled = true;
        }
        
        // 检查文件大小并给出相应提示
        StartCoroutine(CheckFileSizeAndProcess(processedPath));
    }

    /// <summary>
    /// 检查文件大小并处理视频
    /// </summary>
    private System.Collections.IEnumerator CheckFileSizeAndProcess(string videoPath)
    {
        // 检查游戏管理器实例
        if (BfGameManager.Instance == null)
        {
            // Returning before any history entry is written means a missing manager leaves no
            // trace of the attempt.
            if (statusText != null)
            {
                statusText.text = "系统错误，请重启应用";
            }
            yield break;
        }
        
        // 尝试获取文件大小来给用户更好的反馈
        long fileSize = -1;

        // 对于不同类型的URI，采用不同的处理策略
        // 只处理file://路径，content://路径直接继续，由BfGameManager处理
        if (videoPath.StartsWith("file://") || (!videoPath.StartsWith("http") && !videoPath.StartsWith("content://")))
        {
            // 本地文件，获取大小
            string localPath = videoPath.Replace("file://", "");
            if (System.IO.File.Exists(localPath))
            {
                try
                {
                    System.IO.FileInfo fileInfo = new System.IO.FileInfo(localPath);
                    fileSize = fileInfo.Length;

                    string sizeText = FormatFileSize(fileSize);

                    if (statusText != null)
                    {
                        statusText.text = $"文件大小: {sizeText} - 正在准备播放...";
                    }
                }
                catch (System.Exception e)
                {
                    Debug.LogWarning($"获取文件大小失败: {e.Message}");
                }
            }
        }
        else if (videoPath.StartsWith("content://"))
        {
            // Android URI，直接播放大文件处理
            if (statusText != null)
            {
                statusText.text = "正在准备复制文件到本地，大文件可能需要较长时间...";
            }
        }
        
        // 显示大文件的加载提示
        if (fileSize > 104857600) // 100MB以上
        {
            // 104857600 is 100 × 1024 × 1024; a 150 MB file shows this notice for two seconds and
            // later also gets the large-file loading message.
            if (statusText != null)
            {
                string sizeText = FormatFileSize(fileSize);
                statusText.text = $"检测到大文件 ({sizeText})，预计需要较长加载时间，请耐心等候...";
            }

            // 等待2秒让用户看到提示
            yield return new WaitForSeconds(2f);
        }

        // 对于Android URI，增加延迟让用户看到操作过程
        if (videoPath.StartsWith("content://"))
        {
            yield return new WaitForSeconds(1f);
        }
        
        // 尝试播放视频
        try
        {
            // 添加到历史记录
            AddToHistory(videoPath);

            // 设置视频路径并开始播放
            BfGameManager.Instance.SetVideoPath(videoPath);

            if (statusText != null)
            {
                // 52428800 is 50 × 1024 × 1024.
                if (fileSize > 52428800) // 50MB以上
                {
                    statusText.text = "正在加载大视频文件，请稍候片刻...";
                }
                else
                {
                    statusText.text = "正在加载视频，请稍候...";
                }
            }
            
            // The history entry and path are recorded before playback starts, so an exception from
            // StartPlayVideo still leaves the entry in history.
            BfGameManager.Instance.StartPlayVideo();
        }
        catch (System.Exception e)
        {
            Debug.LogError($"播放失败: {e.Message}");
            if (statusText != null)
            {
                statusText.text = "视频播放失败，请选择其他文件";
            }
        }
    }
    
    /// <summary>
    /// 添加视频到历史记录
    /// </summary>
    /// <param name="videoPath">视频路径</param>
    private void AddToHistory(string videoPath)
    {
        // Nothing is recorded when the history manager is missing or the path is empty.
        if (BfHistoryManager.Instance != null && !string.IsNullOrEmpty(videoPath))
        {
            // 使用公共方法提取并解码文件名
            string fileName = BfHistoryManager.ExtractAndDecodeFileName(videoPath);

            if (string.IsNullOrEmpty(fileName))
            {
                // A placeholder name is used when no file name can be taken from the path.
                fileName = "未知视频文件";
            }

            BfHistoryManager.Instance.AddVideoToHistory(videoPath, fileName);
        }
    }
    
    /// <summary>
    /// 格式化文件大小显示
    /// </summary>
    private string FormatFileSize(long bytes)
    {
        // Example: 1536 bytes gives "1.5 KB" and 104857600 gives "100.0 MB". Each step divides by
        // 1024, and one decimal place is shown.
        if (bytes < 1024)
            return $"{bytes} B";
        else if (bytes < 1024 * 1024)
            return $"{(bytes / 1024.0f):F1} KB";
        else if (bytes < 1024 * 1024 * 1024)
            return $"{(bytes / (1024.0f * 1024.0f)):F1} MB";
        else
            return $"{(bytes / (1024.0f * 1024.0f * 1024.0f)):F1} GB";
    }

    /// <summary>
    /// 显示错误信息
    /// </summary>
    /// <param name="errorMessage">错误消息</param>
    public void ShowErrorMessage(string errorMessage)
    {
        // Lets other components write to the same status line.
        if (statusText != null)
        {
            statusText.text = errorMessage;
        }
    }

    // Windows文件对话框API
    [DllImport("comdlg32.dll", SetLastError = true, CharSet = CharSet.Auto)]
    private static extern bool GetOpenFileName([In, Out] OpenFileName ofn);

    /// <summary>
    /// As a class with sequential layout, it is marshalled by reference, so the dialog can write
    /// back into file. Its field order must match the Windows OPENFILENAME structure.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
    private class OpenFileName
    {
        public int structSize = 0;
        public IntPtr dlgOwner = IntPtr.Zero;
        public IntPtr instance = IntPtr.Zero;
        public string filter = null;
        public string customFilter = null;
        public int maxCustFilter = 0;
        public int filterIndex = 0;
        public string file = null;
        public int maxFile = 0;
        public string fileTitle = null;
        public int maxFileTitle = 0;
        public string initialDir = null;
        public string title = null;
        /// <summary>
        /// Has the same value that OpenWindowsFileDialog assigns explicitly.
        /// </summary>
        public int flags = 0x00081008;
        public short fileOffset = 0;
        public short fileExtension = 0;
        public string defExt = null;
        public IntPtr custData = IntPtr.Zero;
        public IntPtr hook = IntPtr.Zero;
        public string templateName = null;
        public IntPtr reservedPtr = IntPtr.Zero;
        public int reservedInt = 0;
        public int flagsEx = 0;
    }

    /// <summary>
    /// 加载历史记录列表UI
    /// </summary>
    private void LoadHistoryList()
    {
        if (historyContainer == null)
        {
            return;
        }

        // 清除现有的历史记录项
        foreach (Transform child in historyContainer)
        {
            // Destroy is deferred to the end of the frame, so looping over the children while they
            // are destroyed is fine, and the new items are added alongside the old ones until
            // then.
            Destroy(child.gameObject);
        }

        // 从历史记录管理器获取视频历史记录
        if (BfHistoryManager.Instance != null)
        {
            // Items are created in the order the manager returns them.
            var videoHistories = BfHistoryManager.Instance.GetVideoHistories();

            // 创建历史记录项
            foreach (var history in videoHistories)
            {
                CreateHistoryItem(history);
            }
        }
    }

    /// <summary>
    /// 创建历史记录项UI
    /// </summary>
    /// <param name="history">视频历史记录</param>
    private void CreateHistoryItem(BfHistoryManager.VideoHistory history)
    {
        if (historyItemPrefab == null)
        {
            return;
        }

        if (historyContainer == null)
        {
            return;
        }

        if (history == null)
        {
            return;
        }

        // 实例化历史记录项
        GameObject historyItem = Instantiate(historyItemPrefab, historyContainer);

        // 获取或添加BfHistoryItem组件
        BfHistoryItem historyComponent = historyItem.GetComponent<BfHistoryItem>();
        // Lets a plain prefab work as a history item.
        if (historyComponent == null)
        {
            // 如果预制体没有这个组件，添加它
            historyComponent = historyItem.AddComponent<BfHistoryItem>();
        }

        // 初始化历史记录项
        historyComponent.Initialize(history);
    }

    /// <summary>
    /// 播放历史记录视频（由BfHistoryItem调用）
    /// </summary>
    /// <param name="videoPath">视频路径</param>
    public void PlayHistoryVideo(string videoPath)
    {
        if (statusText != null)
        {
            // BfHistoryItem's summary says it calls this method; the selected row's colour is
            // reset before loading.
            statusText.text = "正在加载历史视频...";
        }

        // 先重置所有历史记录项颜色
        ResetAllHistoryItemColors();

        // 处理选择的视频
        ProcessSelectedVideo(videoPath);
    }

    /// <summary>
    /// 手动刷新历史记录列表（用于调试和用户操作）
    /// </summary>
    public void RefreshHistoryList()
    {
        LoadHistoryList();
    }

    /// <summary>
    /// 历史记录项点击事件
    /// </summary>
    /// <param name="videoPath">视频路径</param>
    private void OnHistoryItemClick(string videoPath)
    {
        if (statusText != null)
        {
            statusText.text = "正在加载历史视频...";
        }

        // 先重置所有历史记录项颜色
        ResetAllHistoryItemColors();

        // 处理选择的视频
        ProcessSelectedVideo(videoPath);
    }

    /// <summary>
    /// 重置所有历史记录项颜色
    /// </summary>
    private void ResetAllHistoryItemColors()
    {
        if (historyContainer == null)
        {
            return;
        }

        // 遍历所有历史记录项，重置颜色
        for (int i = 0; i < historyContainer.childCount; i++)
        {
            // Children without a BfHistoryItem component are skipped.
            BfHistoryItem historyItem = historyContainer.GetChild(i).GetComponent<BfHistoryItem>();
            if (historyItem != null)
            {
                historyItem.ResetToNormalColor();
            }
        }
    }

    /// <summary>
    /// 面板激活时重新加载历史记录
    /// </summary>
    private void OnEnable()
    {
        // 使用协程延迟加载，确保HistoryManager完全初始化
        StartCoroutine(RefreshHistoryAfterDelay());
    }

    /// <summary>
    /// 延迟刷新历史记录，确保HistoryManager初始化完成
    /// </summary>
    private IEnumerator RefreshHistoryAfterDelay()
    {
        // 等待一段时间，确保HistoryManager完全初始化
        yield return new WaitForSeconds(0.5f);

        // 检查HistoryManager是否已初始化
        if (BfHistoryManager.Instance == null)
        {
            // OnEnable runs this half-second delay so that BfHistoryManager can finish starting;
            // one more half second is allowed if it is still missing. After that, LoadHistoryList
            // only clears the list when there is no manager.
            yield return new WaitForSeconds(0.5f);
        }

        // 重新加载历史记录
        LoadHistoryList();
    }
    
    /// <summary>
    /// Unity生命周期 - 销毁时清理
    /// </summary>
    void OnDestroy()
    {
        // 移除按钮事件监听器
        if (openVideoButton != null)
        {
            // RemoveAllListeners drops the listeners added in code; listeners assigned in the
            // inspector are not affected.
            openVideoButton.onClick.RemoveAllListeners();
        }
        
        if (useDefaultVideoButton != null)
        {
            useDefaultVideoButton.onClick.RemoveAllListeners();
        }
        
        if (onlineVideoButton != null)
        {
            onlineVideoButton.onClick.RemoveAllListeners();
        }
        
        if (backToModeSelectButton != null)
        {
            backToModeSelectButton.onClick.RemoveAllListeners();
        }
    }
}
