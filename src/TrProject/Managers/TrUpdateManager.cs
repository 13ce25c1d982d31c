/*
 * Singleton MonoBehaviour that asks the update server whether a newer build exists and reports
 * every outcome through static events. CheckForUpdates posts the current version in a coroutine
 * and parses the JSON reply. The result passes through ProcessUpdateResponse and
 * ValidateVersionInfo before OnUpdateAvailable is raised, and failures raise OnUpdateError. The
 * stored update info is shared state that StartDownload, SkipCurrentVersion and
 * OpenWebDownloadPage read later, so a check must run first. A separate coroutine streams a file
 * to disk with periodic progress events, and CancelDownload and OnDestroy tear that request down.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.Networking;
using TrProject.Data;
using TrProject.Config;
using File = System.IO.File;
using Directory = System.IO.Directory;
using Path = System.IO.Path;
using Application = UnityEngine.Application;

namespace TrProject.Managers
{
    /// <summary>
    /// 更新管理器
    /// </summary>
    public class TrUpdateManager : MonoBehaviour
    {
        /// <summary>
        /// The single live instance, set in Awake; null until the first manager wakes.
        /// </summary>
        private static TrUpdateManager instance;
        
        // 当前更新信息
        private UpdateInfo currentUpdateInfo;
        /// <summary>
        /// Created once in InitializeManager and then mutated for every progress event, so
        /// listeners receive the same object each time.
        /// </summary>
        private DownloadProgress downloadProgress;
        private UnityWebRequest downloadRequest;
        private bool isDownloading = false;
        /// <summary>
        /// Target path of the current download; CancelDownload uses it to remove the file.
        /// </summary>
        private string downloadedFilePath;
        
        // 事件
        public static event Action<UpdateInfo> OnUpdateAvailable;
        /// <summary>
        /// These events are static like OnUpdateAvailable, so subscribers must remove their
        /// handlers themselves; the UI controller does this in OnDestroy.
        /// </summary>
        public static event Action<DownloadProgress> OnDownloadProgress;
        public static event Action<bool, string> OnDownloadComplete;
        public static event Action<string> OnUpdateError;
        
        public static TrUpdateManager Instance => instance;
        
        /// <summary>
        /// Keeps the first instance across scene loads and destroys any later duplicate's
        /// GameObject, so InitializeManager runs only for the first one.
        /// </summary>
        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
                DontDestroyOnLoad(gameObject);
                InitializeManager();
            }
            else if (instance != this)
            {
                Destroy(gameObject);
            }
        }
        
        private void InitializeManager()
        {
            downloadProgress = new DownloadProgress();
        }
        
        // 检查更新
        public void CheckForUpdates(bool forceCheck = false)
        {
            // Unless forced, TrVersionConfig decides whether enough time has passed since the last
            // check; the UI's manual check passes true to bypass this.
            if (!forceCheck && !TrVersionConfig.ShouldCheckUpdate())
            {
                UnityEngine.Debug.Log("[TrUpdateManager] 跳过更新检查，距离上次检查时间太短");
                return;
            }
            
            // Runs asynchronously; results arrive through the events, not through a return value.
            StartCoroutine(CheckUpdateCoroutine());
        }
        
        private IEnumerator CheckUpdateCoroutine()
        {
            string currentVersion = TrVersionConfig.GetCurrentVersion();
            
            WWWForm form = new WWWForm();
            form.AddField("current_version", currentVersion);
            
            string url = TrVersionConfig.GetCheckUpdateUrl();
            
            // The last-check time is recorded after this block whether the request succeeded,
            // failed or threw while parsing, so a failed check still restarts the throttle
            // interval.
            using (UnityWebRequest request = UnityWebRequest.Post(url, form))
            {
                // Timeout in seconds for the whole request.
                request.timeout = 60; // 60秒后超时，适合网络环境较差的情况
                
                // Suspends the coroutine until the request finishes, fails or times out.
                yield return request.SendWebRequest();
                
                if (request.result == UnityWebRequest.Result.Success)
                {
                    try
                    {
                        // A body that is not valid JSON throws here, and the catch below reports
                        // it as a parse failure.
                        UpdateCheckResponse response = JsonUtility.FromJson<UpdateCheckResponse>(request.downloadHandler.text);
                        
                        if (response != null && response.success)
                        {
                            ProcessUpdateResponse(response.data);
                        }
                        else
                        {
                            // A null response and a success flag of false both end here; the
                            // server's message is used when present.
                            string errorMsg = response?.message ?? "服务器返回失败状态";
                            OnUpdateError?.Invoke(errorMsg);
                        }
                    }
                    catch (Exception e)
                    {
                        OnUpdateError?.Invoke("解析更新信息失败: " + e.Message);
                    }
                }
                else
                {
                    OnUpdateError?.Invoke("网络请求失败: " + request.error);
                }
            }
            
            // 更新最后检查时间
            TrVersionConfig.SetLastCheckTime();
        }
        
        private void ProcessUpdateResponse(UpdateInfo updateInfo)
        {
            if (updateInfo == null)
            {
                UnityEngine.Debug.Log("[TrUpdateManager] 没有更新信息");
                return;
            }
            
            // Stored before the hasUpdate and validation checks, so even a no-update or invalid
            // reply replaces the info that later actions read.
            currentUpdateInfo = updateInfo;
            
            // 检查是否真的有更新
            if (!updateInfo.hasUpdate)
            {
                UnityEngine.Debug.Log("[TrUpdateManager] 当前已是最新版本");
                return;
            }
            
            // 验证版本信息的一致性
            if (!ValidateVersionInfo(updateInfo))
            {
                UnityEngine.Debug.LogWarning("[TrUpdateManager] 版本信息验证失败");
                OnUpdateError?.Invoke("版本信息不正确");
                return;
            }
            
            UnityEngine.Debug.Log("[TrUpdateManager] 发现新版本: " + updateInfo.latestVersion);
            
            // 检查是否跳过了这个版本
            string skipVersion = TrVersionConfig.GetSkipVersion();
            // A skipped version is suppressed only for optional updates; a forced update is
            // announced even if the user skipped it.
            if (!updateInfo.isForceUpdate && !string.IsNullOrEmpty(skipVersion) && skipVersion == updateInfo.latestVersion)
            {
                UnityEngine.Debug.Log("[TrUpdateManager] 跳过用户已忽略的版本: " + skipVersion);
                return;
            }
            
            // Only a reply that has an update, passes validation and is not skipped reaches the
            // listeners.
            OnUpdateAvailable?.Invoke(updateInfo);
        }
        
        // 验证版本信息的一致性
        private bool ValidateVersionInfo(UpdateInfo updateInfo)
        {
            // Both the version string and the download URL must be non-empty.
            if (string.IsNullOrEmpty(updateInfo.latestVersion))
            {
                UnityEngine.Debug.LogError("[TrUpdateManager] 缺少最新版本号");
                return false;
            }
            
            if (string.IsNullOrEmpty(updateInfo.downloadUrl))
            {
                UnityEngine.Debug.LogError("[TrUpdateManager] 缺少下载链接");
                return false;
            }
            
            // 验证版本号格式
            try
            {
                // System.Version needs at least major.minor, so strings like "2" or "1.2-beta"
                // throw here and make the info invalid.
                new Version(updateInfo.latestVersion);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[TrUpdateManager] 版本号格式错误: " + updateInfo.latestVersion + ", " + ex.Message);
                return false;
            }
            
            // 验证版本比较一致性
            string currentVersion = TrVersionConfig.GetCurrentVersion();
            // Disagreement between the server's hasUpdate and this local comparison is only
            // logged; it never rejects the info.
            bool isNewer = TrVersionConfig.IsNewerVersion(currentVersion, updateInfo.latestVersion);
            
            if (updateInfo.hasUpdate && !isNewer)
            {
                UnityEngine.Debug.LogWarning("[TrUpdateManager] 版本比较不一致 - 服务器说有更新，但客户端检查显示无更新。当前: " + currentVersion + ", 最新: " + updateInfo.latestVersion);
                // 仍然允许更新，但记录警告
            }
            else if (!updateInfo.hasUpdate && isNewer)
            {
                UnityEngine.Debug.LogWarning("[TrUpdateManager] 版本比较不一致 - 服务器说无更新，但客户端检查显示有更新。当前: " + currentVersion + ", 最新: " + updateInfo.latestVersion);
                // 使用服务器的判断结果
            }
            
            // Reaching this point means the version and download URL are present and the version
            // string parses.
            return true;
        }
        
        // 开始下载 (Windows平台不支持内置下载APK)
        public void StartDownload()
        {
            // Requires a prior check that stored update info; otherwise only an error event is
            // raised.
            if (currentUpdateInfo == null)
            {
                OnUpdateError?.Invoke("没有可用的更新信息");
                return;
            }
            
            // Does not start any download; callers get a warning log and an error event.
            UnityEngine.Debug.LogWarning("[TrUpdateManager] Windows平台不支持自动下载,请引导用户到官网下载");
            OnUpdateError?.Invoke("请访问官网下载最新版本");
        }
        
        /// <summary>
        /// Streams the build named in the stored update info to a path from TrVersionConfig. It
        /// reports progress every 0.2 seconds and ends with OnDownloadComplete, carrying either the
        /// file path or an error message.
        /// </summary>
        private IEnumerator DownloadApkCoroutine()
        {
            // Windows平台不支持内置下载,此方法保留供参考
            isDownloading = true;
            // Requires currentUpdateInfo to be set; it is read here without a null check.
            downloadedFilePath = TrVersionConfig.GetApkSavePath(currentUpdateInfo.latestVersion);
            string downloadUrl = TrVersionConfig.GetDownloadUrlFromUpdateInfo(currentUpdateInfo);
            
            // 删除已存在的文件
            if (File.Exists(downloadedFilePath))
            {
                try
                {
                    // Any old file is removed first so DownloadHandlerFile writes a fresh copy; a
                    // failed delete is ignored.
                    File.Delete(downloadedFilePath);
                }
                catch (Exception)
                {
                    // 忽略删除错误
                }
            }
            
            // 确保下载目录存在
            string downloadDir = Path.GetDirectoryName(downloadedFilePath);
            if (!Directory.Exists(downloadDir))
            {
                // CreateDirectory also creates any missing parent folders.
                Directory.CreateDirectory(downloadDir);
            }
            
            downloadRequest = new UnityWebRequest(downloadUrl, "GET");
            // Writes the response body straight to disk instead of buffering it in memory.
            downloadRequest.downloadHandler = new DownloadHandlerFile(downloadedFilePath);
            downloadRequest.timeout = 600; // 10分钟超时
            
            UnityWebRequestAsyncOperation operation = downloadRequest.SendWebRequest();
            
            // 监听下载进度
            while (!operation.isDone)
            {
                UpdateDownloadProgress();
                // Progress is sampled five times a second while the request runs; the extra update
                // after the loop reports the final byte count.
                yield return new WaitForSeconds(0.2f);
            }
            
            // 最终进度更新
            UpdateDownloadProgress();
            
            // Success needs both a successful request and an existing file; isDownloading is
            // cleared on every outcome before the completion event fires.
            if (downloadRequest.result == UnityWebRequest.Result.Success)
            {
                // 验证下载的文件是否存在
                if (File.Exists(downloadedFilePath))
                {
                    isDownloading = false;
                    OnDownloadComplete?.Invoke(true, downloadedFilePath);
                }
                else
                {
                    isDownloading = false;
                    OnDownloadComplete?.Invoke(false, "下载完成但文件不存在");
                }
            }
            else
            {
                string errorDetail = "下载失败: " + downloadRequest.error;
                isDownloading = false;
                OnDownloadComplete?.Invoke(false, errorDetail);
            }
            
            // 清理请求对象
            downloadRequest?.Dispose();
            // Cleared so that UpdateDownloadProgress, CancelDownload and OnDestroy all treat the
            // download as finished.
            downloadRequest = null;
        }
        
        private void UpdateDownloadProgress()
        {
            // With no active request no progress event is raised.
            if (downloadRequest == null) return;
            
            downloadProgress.downloadedBytes = (long)downloadRequest.downloadedBytes;
            
            // 使用更新信息中的文件大小
            if (currentUpdateInfo.fileSize > 0)
            {
                // The total prefers the exact byte count, then the megabyte figure: 12.5 MB
                // becomes 13,107,200 bytes.
                downloadProgress.totalBytes = currentUpdateInfo.fileSize;
            }
            else if (currentUpdateInfo.fileSizeMb > 0)
            {
                downloadProgress.totalBytes = (long)(currentUpdateInfo.fileSizeMb * 1024 * 1024);
            }
            else
            {
                // With no size from the server, falls back to the length of the handler's data, or
                // 0 when that is null.
                downloadProgress.totalBytes = downloadRequest.downloadHandler.data?.Length ?? 0;
            }
            
            // 计算进度
            if (downloadProgress.totalBytes > 0)
            {
                // Progress keeps its previous value while the total is 0; with 5,242,880 of
                // 10,485,760 bytes it becomes 0.5.
                downloadProgress.progress = (float)downloadProgress.downloadedBytes / downloadProgress.totalBytes;
            }
            
            // 计算速度
            downloadProgress.speed = downloadRequest.downloadedBytes / (Time.realtimeSinceStartup + 0.1f);
            // The status text follows isDownloading, which the download coroutine sets before its
            // loop and clears at the end.
            downloadProgress.status = isDownloading ? "下载中..." : "准备中...";
            
            OnDownloadProgress?.Invoke(downloadProgress);
        }
        
        // 取消下载
        public void CancelDownload()
        {
            // Only an unfinished request is aborted and disposed here; a finished one is left for
            // the coroutine's own cleanup.
            if (downloadRequest != null && !downloadRequest.isDone)
            {
                downloadRequest.Abort();
                downloadRequest.Dispose();
                downloadRequest = null;
            }
            
            isDownloading = false;
            
            // 删除部分下载的文件
            if (!string.IsNullOrEmpty(downloadedFilePath) && File.Exists(downloadedFilePath))
            {
                // Deletes whatever file sits at the saved path, which after a completed download
                // is the finished file as well.
                try
                {
                    File.Delete(downloadedFilePath);
                }
                catch (Exception ex)
                {
                    UnityEngine.Debug.LogError("[TrUpdateManager] 清理下载文件失败: " + ex.Message);
                }
            }
            
            UnityEngine.Debug.Log("[TrUpdateManager] 下载已取消");
        }
        
        // 安装APK (Windows平台不支持APK安装)
        public void InstallApk(string apkPath)
        {
            // Rejects a missing path first; for an existing file it still only reports that
            // installation is unsupported.
            if (string.IsNullOrEmpty(apkPath) || !File.Exists(apkPath))
            {
                OnUpdateError?.Invoke("APK文件不存在");
                return;
            }
            
            try
            {
                UnityEngine.Debug.LogWarning("[TrUpdateManager] APK安装仅在Android平台支持");
                OnUpdateError?.Invoke("APK安装仅在Android平台支持");
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[TrUpdateManager] 安装APK失败: " + ex.Message);
                OnUpdateError?.Invoke("安装失败: " + ex.Message);
            }
        }
        
        // 跳过当前版本
        public void SkipCurrentVersion()
        {
            // With no update info this does nothing; otherwise the stored skip version makes
            // ProcessUpdateResponse ignore that version on later optional checks.
            if (currentUpdateInfo != null)
            {
                TrVersionConfig.SetSkipVersion(currentUpdateInfo.latestVersion);
                UnityEngine.Debug.Log("[TrUpdateManager] 已跳过版本: " + currentUpdateInfo.latestVersion);
            }
        }
        
        // 打开官网下载页面
        public void OpenWebDownloadPage()
        {
            try
            {
                // Prefers the page URL from the server reply, and falls back to the configured
                // default when there is no info or the URL is empty.
                string webUrl = currentUpdateInfo?.webUrl;
                if (string.IsNullOrEmpty(webUrl))
                {
                    webUrl = TrVersionConfig.GetWebDownloadUrl();
                }
                
                UnityEngine.Debug.Log("[TrUpdateManager] 打开官网下载页面: " + webUrl);
                Application.OpenURL(webUrl);
            }
            catch (Exception ex)
            {
                UnityEngine.Debug.LogError("[TrUpdateManager] 打开下载页面失败: " + ex.Message);
                OnUpdateError?.Invoke("无法打开下载页面");
            }
        }
        
        // 获取下载状态
        public DownloadProgress GetDownloadProgress()
        {
            // Returns the shared progress object, which later progress updates keep mutating in
            // place.
            return downloadProgress;
        }
        
        // 获取当前更新信息
        public UpdateInfo GetCurrentUpdateInfo()
        {
            return currentUpdateInfo;
        }
        
        // 是否正在下载
        public bool IsDownloading()
        {
            return isDownloading;
        }
        
        /// <summary>
        /// Disposes any in-flight request when the manager is destroyed, and clears the field so
        /// nothing reuses it.
        /// </summary>
        private void OnDestroy()
        {
            // 清理资源
            if (downloadRequest != null)
            {
                downloadRequest.Dispose();
                downloadRequest = null;
            }
        }
    }
}
