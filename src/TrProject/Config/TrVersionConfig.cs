/*
 * Decides when to ask the server for updates and how to compare versions. The last check time is
 * kept in PlayerPrefs as UTC ticks, and a version string the user chose to skip is stored beside
 * it. URLs are built through TrAPIConfig.GetApiUrl, and the current version comes from
 * Application.version.
 */
using System;
using System.IO;
using UnityEngine;
using TrProject.Data;

namespace TrProject.Config
{
    /// <summary>
    /// 版本与更新检查配置：当前版本、检查间隔、跳过的版本、下载地址
    /// </summary>
    public static class TrVersionConfig
    {
        private const string LAST_CHECK_KEY = "UpdateLastCheckTime";
        private const string SKIP_VERSION_KEY = "UpdateSkipVersion";
        private const double CHECK_INTERVAL_HOURS = 24;

        /// <summary>
        /// 距上次检查超过间隔时才需要检查
        /// </summary>
        public static bool ShouldCheckUpdate()
        {
            string last = PlayerPrefs.GetString(LAST_CHECK_KEY, "");
            // A missing or unparsable value means no check has been recorded, so a check is due.
            if (!long.TryParse(last, out long ticks))
            {
                return true;
            }
            // Example: a check 23 hours ago gives false; 24 hours or more gives true.
            return (DateTime.UtcNow - new DateTime(ticks, DateTimeKind.Utc)).TotalHours >= CHECK_INTERVAL_HOURS;
        }

        public static void SetLastCheckTime()
        {
            PlayerPrefs.SetString(LAST_CHECK_KEY, DateTime.UtcNow.Ticks.ToString());
            PlayerPrefs.Save();
        }

        public static string GetCurrentVersion()
        {
            return Application.version;
        }

        public static string GetCheckUpdateUrl()
        {
            return TrAPIConfig.GetApiUrl("check_update.php");
        }

        public static string GetSkipVersion()
        {
            return PlayerPrefs.GetString(SKIP_VERSION_KEY, "");
        }

        public static void SetSkipVersion(string version)
        {
            PlayerPrefs.SetString(SKIP_VERSION_KEY, version);
            PlayerPrefs.Save();
        }

        /// <summary>
        /// latest 是否比 current 新；无法解析的版本号视为不更新
        /// </summary>
        public static bool IsNewerVersion(string current, string latest)
        {
            // Version compares each numeric component in turn, so 1.10 is newer than 1.2; a string
            // such as v1.2 fails to parse and gives false.
            if (!Version.TryParse(current, out Version cur) || !Version.TryParse(latest, out Version lat))
            {
                return false;
            }
            return lat > cur;
        }

        public static string GetApkSavePath(string version)
        {
            // The version is part of the file name, so each version downloads to its own file
            // under persistentDataPath.
            return Path.Combine(Application.persistentDataPath, $"update_{version}.apk");
        }

        public static string GetDownloadUrlFromUpdateInfo(UpdateInfo info)
        {
            return info?.downloadUrl;
        }

        /// <summary>
        /// 官网下载页：服务器站点根地址
        /// </summary>
        public static string GetWebDownloadUrl()
        {
            return TrAPIConfig.GetApiUrl("");
        }
    }
}
