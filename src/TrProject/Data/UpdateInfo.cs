/*
 * Serializable shapes for the update-check reply: UpdateCheckResponse carries a success flag, a
 * message and an UpdateInfo under data. DownloadProgress has no [Serializable] and holds download
 * state in memory.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 版本更新信息（服务器返回）
    /// </summary>
    [Serializable]
    public class UpdateInfo
    {
        public bool hasUpdate;
        public string latestVersion;
        public string downloadUrl;
        public string webUrl;
        public bool isForceUpdate;
        /// <summary>
        /// Both size fields are read independently from their own JSON keys; nothing here keeps
        /// them consistent.
        /// </summary>
        public long fileSize;
        public float fileSizeMb;
        public string updateContent;
    }

    /// <summary>
    /// 检查更新接口的响应
    /// </summary>
    [Serializable]
    public class UpdateCheckResponse
    {
        public bool success;
        public string message;
        public UpdateInfo data;
    }

    /// <summary>
    /// 下载进度
    /// </summary>
    public class DownloadProgress
    {
        public long downloadedBytes;
        public long totalBytes;
        public float progress;
        public float speed;
        public string status;
    }
}
