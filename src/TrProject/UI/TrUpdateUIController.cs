/*
 * Drives the update dialog from TrUpdateManager's static events. It subscribes in Awake,
 * unsubscribes in OnDestroy, and turns update, progress, completion and error events into panel
 * and text changes. An announced update opens the panel with version, notes and size, and shows
 * the website button instead of progress. Closing an optional update records it as skipped through
 * the manager, so later checks do not announce it again.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using TrProject.Data;
using TrProject.Managers;

namespace TrProject.UI
{
    /// <summary>
    /// 更新UI控制器
    /// </summary>
    public class TrUpdateUIController : MonoBehaviour
    {
        [Header("更新面板")]
        [SerializeField] private GameObject updatePanel;
        
        [Header("更新信息")]
        [SerializeField] private Text versionText;
        [SerializeField] private Text updateContentText;
        [SerializeField] private Text fileSizeText;
        
        [Header("下载进度")]
        [SerializeField] private GameObject progressGroup;
        [SerializeField] private Slider progressSlider;
        [SerializeField] private Text progressText;
        [SerializeField] private Text speedText;
        
        [Header("Windows平台按钮(可选)")]
        [SerializeField] private GameObject downloadButton; // 保留供Windows引导用户到官网
        
        [Header("关闭按钮")]
        [SerializeField] private Button closeButton;
        
        /// <summary>
        /// Last info received from OnUpdateAvailable; ShowUpdatePanel needs it set, and
        /// CloseUpdatePanel uses it to decide whether to skip.
        /// </summary>
        private UpdateInfo currentUpdateInfo;
        
        // 事件
        public System.Action OnUpdateCompleted;
        
        private void Awake()
        {
            // Paired with UnbindEvents in OnDestroy; without that, the static events would keep
            // calling this destroyed component.
            BindEvents();
        }
        
        private void Start()
        {
            InitializeUI();
        }

        private void InitializeUI()
        {
            // 默认隐藏面板
            if (updatePanel != null)
            {
                // The panel is hidden here at Start, so it begins closed whatever its state in the
                // scene.
                updatePanel.SetActive(false);
            }
            
            if (progressGroup != null)
            {
                progressGroup.SetActive(false);
            }
            
            // 绑定关闭按钮
            if (closeButton != null)
            {
                // This listener is added in Start and removed again in OnDestroy.
                closeButton.onClick.AddListener(CloseUpdatePanel);
            }
        }
        
        private void OnDestroy()
        {
            UnbindEvents();
            if (closeButton != null)
            {
                closeButton.onClick.RemoveListener(CloseUpdatePanel);
            }
        }
        
        private void BindEvents()
        {
            TrUpdateManager.OnUpdateAvailable += OnUpdateAvailable;
            TrUpdateManager.OnDownloadProgress += OnDownloadProgress;
            TrUpdateManager.OnDownloadComplete += OnDownloadComplete;
            TrUpdateManager.OnUpdateError += OnUpdateError;
        }
        
        private void UnbindEvents()
        {
            TrUpdateManager.OnUpdateAvailable -= OnUpdateAvailable;
            TrUpdateManager.OnDownloadProgress -= OnDownloadProgress;
            TrUpdateManager.OnDownloadComplete -= OnDownloadComplete;
            TrUpdateManager.OnUpdateError -= OnUpdateError;
        }
        
        private void OnUpdateAvailable(UpdateInfo updateInfo)
        {
            // Stored before ShowUpdatePanel because that method reads this field rather than
            // taking the info as an argument.
            currentUpdateInfo = updateInfo;
            Debug.Log($"[TrUpdateUIController] 发现新版本 {updateInfo.latestVersion}");
            
            ShowUpdatePanel();
            
            // Windows平台不支持内置下载,仅显示官网下载
            Debug.Log("[TrUpdateUIController] Windows平台 - 引导用户到官网下载");
            // The progress UI stays hidden and its text becomes a prompt, since this handler
            // offers the website download instead.
            if (progressGroup != null)
            {
                progressGroup.SetActive(false);
            }
            
            if (progressText != null)
            {
                progressText.text = "请点击下载按钮访问官网下载最新版本";
            }
            
            if (speedText != null)
            {
                speedText.text = "";
            }
            
            // Windows可显示官网下载按钮
            if (downloadButton != null)
            {
                downloadButton.SetActive(true);
            }
        }
        
        private void OnDownloadProgress(DownloadProgress progress)
        {
            // 显示下载进度组
            if (progressGroup != null && !progressGroup.activeSelf)
            {
                // The first progress event reveals the progress group; later ones leave it active.
                progressGroup.SetActive(true);
            }
            
            // 更新进度条
            if (progressSlider != null)
            {
                progressSlider.value = progress.progress;
            }
            
            // 更新进度文本
            if (progressText != null)
            {
                // Progress is a 0–1 fraction, so 0.4567 shows as 45.7%.
                progressText.text = $"{progress.progress * 100:F1}%";
            }
            
            // 更新速度文本
            if (speedText != null)
            {
                speedText.text = $"速度：{FormatSpeed(progress.speed)}";
            }
        }
        
        /// <summary>
        /// On success, result is the file path, which is handed to InstallApk; on failure it is the
        /// error text shown in speedText.
        /// </summary>
        private void OnDownloadComplete(bool success, string result)
        {
            if (success)
            {
                Debug.Log("[TrUpdateUIController] 下载完成，自动安装APK");
                
                if (progressText != null)
                {
                    progressText.text = "正在安装...";
                }
                
                if (speedText != null)
                {
                    speedText.text = "准备安装APK";
                }
                
                // 自动触发安装
                var updateManager = TrUpdateManager.Instance;
                // InstallApk reports through OnUpdateError, which this controller only logs.
                updateManager?.InstallApk(result);
                
                // 延迟关闭对话框
                StartCoroutine(DelayedCallback(() => {
                    // Runs two seconds after success on this component's coroutine, so destroying
                    // or deactivating its GameObject first means the callback never fires.
                    OnUpdateCompleted?.Invoke();
                }, 2f));
            }
            else
            {
                Debug.LogError($"[TrUpdateUIController] 下载失败: {result}");
                
                if (progressText != null)
                {
                    progressText.text = "下载失败";
                }
                
                if (speedText != null)
                {
                    speedText.text = result;
                }
            }
        }
        
        private void OnUpdateError(string error)
        {
            // "no_update" is treated as informational and every other message is logged as a
            // warning; neither case changes the UI.
            if (error == "no_update")
            {
                Debug.Log("[TrUpdateUIController] 无更新可用");
            }
            else
            {
                Debug.LogWarning($"[TrUpdateUIController] 更新检查错误: {error}");
            }
        }
        
        private IEnumerator DelayedCallback(System.Action action, float delay)
        {
            // WaitForSeconds uses scaled time, so a time scale of 0 postpones the callback.
            yield return new WaitForSeconds(delay);
            action?.Invoke();
        }
        
        // 显示更新面板
        private void ShowUpdatePanel()
        {
            // Without a panel or stored info nothing is shown, and the text fields keep their
            // previous values.
            if (updatePanel == null || currentUpdateInfo == null)
            {
                return;
            }
            
            updatePanel.SetActive(true);
            
            // 更新版本信息
            if (versionText != null)
            {
                versionText.text = $"发现新版本：{currentUpdateInfo.latestVersion}";
            }
            
            if (updateContentText != null)
            {
                updateContentText.text = currentUpdateInfo.updateContent;
            }
            
            if (fileSizeText != null)
            {
                // Formats the byte count from fileSize only; fileSizeMb is not consulted here.
                string sizeStr = FormatFileSize(currentUpdateInfo.fileSize);
                fileSizeText.text = $"大小：{sizeStr}";
            }
        }
        
        // 格式化文件大小
        private string FormatFileSize(long bytes)
        {
            // Thresholds step by 1024: 1,536 bytes gives 1.5 KB and 5,242,880 gives 5.0 MB.
            if (bytes < 1024)
            {
                return $"{bytes} B";
            }
            else if (bytes < 1024 * 1024)
            {
                return $"{bytes / 1024.0:F1} KB";
            }
            else if (bytes < 1024 * 1024 * 1024)
            {
                return $"{bytes / (1024.0 * 1024.0):F1} MB";
            }
            else
            {
                return $"{bytes / (1024.0 * 1024.0 * 1024.0):F1} GB";
            }
        }
        
        // 格式化下载速度
        private string FormatSpeed(float bytesPerSecond)
        {
            // Same 1024 steps, capped at MB/s; 2,560 B/s shows as 2.5 KB/s.
            if (bytesPerSecond < 1024)
            {
                return $"{bytesPerSecond:F1} B/s";
            }
            else if (bytesPerSecond < 1024 * 1024)
            {
                return $"{bytesPerSecond / 1024.0:F1} KB/s";
            }
            else
            {
                return $"{bytesPerSecond / (1024.0 * 1024.0):F1} MB/s";
            }
        }
        
        // 公开方法：检查更新
        public void CheckForUpdates()
        {
            Debug.Log("[TrUpdateUIController] 手动检查更新");
            var updateManager = TrUpdateManager.Instance;
            // Passes forceCheck true, so the manager's time-since-last-check throttle is bypassed;
            // nothing happens if no manager exists.
            updateManager?.CheckForUpdates(true);
        }
        
        // 公开方法：打开官网下载页面
        public void OpenDownloadPage()
        {
            Debug.Log("[TrUpdateUIController] 打开官网下载页面");
            // Falls back to a fixed site address when no manager exists, so the page still opens
            // without the update manager.
            if (TrUpdateManager.Instance != null)
            {
                TrUpdateManager.Instance.OpenWebDownloadPage();
            }
            else
            {
                Application.OpenURL("https://www.eyetrainer-app.example/#download");
            }
        }
        
        // 公开方法：关闭更新面板
        public void CloseUpdatePanel()
        {
            Debug.Log("[TrUpdateUIController] 关闭更新面板");
            
            if (updatePanel != null)
            {
                updatePanel.SetActive(false);
            }
            
            // 如果不是强制更新，记录跳过状态
            if (currentUpdateInfo != null && !currentUpdateInfo.isForceUpdate)
            {
                // Closing an optional update counts as skipping it; for a forced update the panel
                // just hides and nothing is recorded.
                var updateManager = TrUpdateManager.Instance;
                updateManager?.SkipCurrentVersion();
                Debug.Log($"[TrUpdateUIController] 用户跳过版本: {currentUpdateInfo.latestVersion}");
            }
        }
    }
}
