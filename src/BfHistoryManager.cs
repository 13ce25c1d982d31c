/*
 * Keeps a most-recent-first list of up to 20 played videos in one surviving MonoBehaviour and
 * stores it as a single JSON string in PlayerPrefs. Awake loads the stored list once, for the kept
 * instance only. AddVideoToHistory, RemoveHistory and ClearAllHistory change the in-memory list
 * and write it back at once. Pause, focus loss and destruction write it again. Display names come
 * from the static helpers, which take the last path or URI segment and URL-decode it when it
 * contains a percent sign.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 历史记录管理器 - 自动保存和管理视频播放历史
/// </summary>
public class BfHistoryManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake and null before then, so callers that run earlier get
    /// null.
    /// </summary>
    public static BfHistoryManager Instance { get; private set; }

    private List<VideoHistory> videoHistories = new List<VideoHistory>();
    /// <summary>
    /// When a 21st entry is added, the oldest one is dropped from the tail of the list.
    /// </summary>
    private const int MAX_HISTORY_COUNT = 20; // 最大保存20条历史记录
    /// <summary>
    /// PlayerPrefs key under which the whole list is stored as one JSON string.
    /// </summary>
    private const string HISTORY_KEY = "BfVideoHistory";

    /// <summary>
    /// 初始化单例
    /// </summary>
    private void Awake()
    {
        // The first instance survives scene loads and loads the saved history. Any later copy
        // destroys its whole GameObject, so other components on that object go with it.
        if (Instance == null)
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
            LoadHistoryFromPlayerPrefs();
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 添加视频到历史记录（自动保存）
    /// </summary>
    /// <param name="videoPath">视频路径（可以是原始URI或编码后的文件名）</param>
    /// <param name="videoName">视频名称（可选，如果不提供则从路径解析）</param>
    public void AddVideoToHistory(string videoPath, string videoName = null)
    {
        if (string.IsNullOrEmpty(videoPath))
        {
            Debug.LogWarning("视频路径为空，无法添加到历史记录");
            return;
        }

        // 如果没有提供名称，则从路径解析并解码
        if (string.IsNullOrEmpty(videoName))
        {
            // For example, "/sdcard/Movies/a%20b.mp4" becomes "a b.mp4".
            videoName = ExtractAndDecodeFileName(videoPath);
        }
        else
        {
            // 如果提供了名称，也尝试解码（防止传入编码后的名称）
            videoName = DecodeChineseName(videoName);
        }

        // 移除重复的记录
        for (int i = videoHistories.Count - 1; i >= 0; i--)
        {
            // Paths match by exact string equality, so a content URI and a file path for the same
            // file stay separate entries. Every add first removes an earlier match, so this method
            // never leaves two entries with one path, and stopping at the first hit is enough.
            if (videoHistories[i].videoPath == videoPath)
            {
                videoHistories.RemoveAt(i);
                break;
            }
        }

        // 添加新记录到最前面
        VideoHistory newHistory = new VideoHistory(videoPath, videoName);
        // Re-adding a known path moves it to the front with a fresh playTime.
        videoHistories.Insert(0, newHistory);

        // 限制历史记录数量
        while (videoHistories.Count > MAX_HISTORY_COUNT)
        {
            // Trims from the end, where the oldest entries sit.
            videoHistories.RemoveAt(videoHistories.Count - 1);
        }

        // 保存到本地
        SaveHistoryToPlayerPrefs();
    }

    /// <summary>
    /// 获取视频历史记录列表
    /// </summary>
    public List<VideoHistory> GetVideoHistories()
    {
        // Returns a new list, so callers can reorder or shrink it without touching the stored one.
        // The VideoHistory objects themselves are shared.
        return new List<VideoHistory>(videoHistories);
    }

    /// <summary>
    /// 清空所有历史记录
    /// </summary>
    public void ClearAllHistory()
    {
        videoHistories.Clear();
        SaveHistoryToPlayerPrefs();
    }

    /// <summary>
    /// 删除单个历史记录
    /// </summary>
    public void RemoveHistory(string videoPath)
    {
        // Only the first match is removed and saved. An unknown path changes nothing and writes
        // nothing.
        for (int i = videoHistories.Count - 1; i >= 0; i--)
        {
            if (videoHistories[i].videoPath == videoPath)
            {
                videoHistories.RemoveAt(i);
                SaveHistoryToPlayerPrefs();
                break;
            }
        }
    }

    /// <summary>
    /// 从PlayerPrefs加载历史记录
    /// </summary>
    private void LoadHistoryFromPlayerPrefs()
    {
        try
        {
            // A missing key yields an empty string, which leaves the empty list from the field
            // initializer.
            string historyJson = PlayerPrefs.GetString(HISTORY_KEY, "");
            if (!string.IsNullOrEmpty(historyJson))
            {
                // 使用JsonUtility来正确反序列化
                HistoryData historyData = JsonUtility.FromJson<HistoryData>(historyJson);
                // JsonUtility cannot handle a top-level list, hence the HistoryData wrapper
                // holding an array. The list is replaced only when both the wrapper and its array
                // came back.
                if (historyData != null && historyData.histories != null)
                {
                    videoHistories = new List<VideoHistory>(historyData.histories);
                }
            }
        }
        catch (Exception e)
        {
            Debug.LogError("加载历史记录失败: " + e.Message);
            // A stored value that fails to parse resets the list to empty. The bad string stays in
            // PlayerPrefs until the next save overwrites it.
            videoHistories = new List<VideoHistory>();
        }
    }

    /// <summary>
    /// 保存历史记录到PlayerPrefs
    /// </summary>
    private void SaveHistoryToPlayerPrefs()
    {
        try
        {
            HistoryData historyData = new HistoryData
            {
                histories = videoHistories.ToArray()
            };
            
            string historyJson = JsonUtility.ToJson(historyData);
            PlayerPrefs.SetString(HISTORY_KEY, historyJson);
            // Flushes to disk now rather than waiting for a normal quit.
            PlayerPrefs.Save();
        }
        catch (Exception e)
        {
            // Failures are only logged, and the in-memory list stays as it was.
            Debug.LogError("保存历史记录失败: " + e.Message);
        }
    }

    /// <summary>
    /// 应用暂停时保存历史记录
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            SaveHistoryToPlayerPrefs();
        }
    }

    /// <summary>
    /// 应用当失去焦点时保存历史记录
    /// </summary>
    private void OnApplicationFocus(bool hasFocus)
    {
        if (!hasFocus)
        {
            SaveHistoryToPlayerPrefs();
        }
    }

    /// <summary>
    /// 应用当退出时保存历史记录
    /// </summary>
    private void OnDestroy()
    {
        // Only the kept instance saves: a duplicate destroyed in Awake holds an empty list.
        if (Instance == this)
        {
            SaveHistoryToPlayerPrefs();
        }
    }

    /// <summary>
    /// 解码中文文件名
    /// </summary>
    /// <param name="encodedName">编码后的文件名</param>
    /// <returns>解码后的中文文件名</returns>
    private static string DecodeChineseName(string encodedName)
    {
        // Null or empty input is returned unchanged.
        if (string.IsNullOrEmpty(encodedName))
        {
            return encodedName;
        }

        try
        {
            // 检查是否包含URL编码的字符
            if (encodedName.Contains("%"))
            {
                // URL解码
                string decodedName = Uri.UnescapeDataString(encodedName);
                return decodedName;
            }
            else
            {
                return encodedName;
            }
        }
        catch (Exception e)
        {
            Debug.LogWarning("解码文件名失败: " + encodedName + ", 错误: " + e.Message);
            // On a decoding failure the raw name is kept as the display name.
            return encodedName;
        }
    }

    /// <summary>
    /// 从Content URI或文件路径提取并解码文件名
    /// </summary>
    /// <param name="filePath">文件路径或Content URI</param>
    /// <returns>解码后的文件名</returns>
    public static string ExtractAndDecodeFileName(string filePath)
    {
        if (string.IsNullOrEmpty(filePath))
        {
            // Empty input gets this label instead of a name.
            return "未知文件";
        }

        try
        {
            string fileName;
            
            // Content URIs get the URI-specific naming, and other strings are split on path
            // separators.
            if (filePath.StartsWith("content://"))
            {
                // Android 10+ Content URI格式
                fileName = GetFileNameFromContentUri(filePath);
            }
            else
            {
                // 传统文件路径
                fileName = filePath;
                
                // 从路径中提取文件名
                if (fileName.Contains("\\"))
                {
                    // Both separators are cut in turn. For example, "dir\sub/x.mp4" becomes
                    // "sub/x.mp4" after the backslash and then "x.mp4" after the slash.
                    fileName = fileName.Substring(fileName.LastIndexOf("\\") + 1);
                }
                if (fileName.Contains("/"))
                {
                    fileName = fileName.Substring(fileName.LastIndexOf("/") + 1);
                }
            }

            // 解码中文文件名
            string decodedFileName = DecodeChineseName(fileName);
            
            return decodedFileName;
        }
        catch (Exception e)
        {
            Debug.LogWarning("提取文件名失败: " + filePath + ", 错误: " + e.Message);
            // Used as the display name when anything above throws.
            return "文件名解析失败";
        }
    }

    /// <summary>
    /// 从Content URI获取文件名
    /// </summary>
    /// <param name="contentUri">Android Content URI</param>
    /// <returns>从URI提取的文件名</returns>
    private static string GetFileNameFromContentUri(string contentUri)
    {
        try
        {
            // 从URI路径直接提取
            return ExtractNameFromUri(contentUri);
        }
        catch (Exception e)
        {
            Debug.LogError("获取文件名失败: " + e.Message);
            return ExtractNameFromUri(contentUri);
        }
    }

    /// <summary>
    /// 从URI中提取文件名
    /// </summary>
    /// <param name="uri">URI字符串</param>
    /// <returns>提取的文件名</returns>
    private static string ExtractNameFromUri(string uri)
    {
        try
        {
            // Takes the text after the last slash. Media-style IDs get a readable prefix, e.g.
            // ".../video:1234" becomes "视频文件_1234".
            if (uri.Contains("/"))
            {
                var lastSlashIndex = uri.LastIndexOf("/");
                var uriPortion = uri.Substring(lastSlashIndex + 1);
                
                // 判断是否是媒体URI格式
                if (uriPortion.StartsWith("video:"))
                {
                    return "视频文件_" + uriPortion.Replace("video:", "");
                }
                else if (uriPortion.StartsWith("audio:"))
                {
                    return "音频文件_" + uriPortion.Replace("audio:", "");
                }
                else if (uriPortion.StartsWith("image:"))
                {
                    return "图片文件_" + uriPortion.Replace("image:", "");
                }
                else
                {
                    return uriPortion;
                }
            }
            else
            {
                // A URI with no slash gets a generic label.
                return "媒体文件";
            }
        }
        catch
        {
            return "未知文件";
        }
    }

    /// <summary>
    /// 视频历史记录可序列化类
    /// </summary>
    [System.Serializable]
    public class VideoHistory
    {
        public string videoPath;
        public string videoName;
        public string playTime;
        
        public VideoHistory(string path, string name)
        {
            videoPath = path;
            videoName = name;
            // Local time at creation, to the minute, stored as a string so JsonUtility can persist
            // it.
            playTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm");
        }
    }

    /// <summary>
    /// 历史记录数据包装类
    /// </summary>
    [System.Serializable]
    private class HistoryData
    {
        /// <summary>
        /// Array form of the list, as JsonUtility needs for serialization.
        /// </summary>
        public VideoHistory[] histories;
    }
}
