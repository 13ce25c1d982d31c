/*
 * Stores one username and password pair as JSON under a single PlayerPrefs key. Each save replaces
 * the previous pair and is written to disk at once.
 */
using System;
using UnityEngine;

/// <summary>
/// 本机保存的登录信息（账号、密码），下次启动时自动填入
/// </summary>
public static class TrUserPrefs
{
    private const string LOGIN_INFO_KEY = "SavedLoginInfo";

    [Serializable]
    public class LoginInfo
    {
        public string username;
        public string password;
    }

    /// <summary>
    /// 没有保存过时返回 null
    /// </summary>
    public static LoginInfo GetLoginInfo()
    {
        string json = PlayerPrefs.GetString(LOGIN_INFO_KEY, "");
        return string.IsNullOrEmpty(json) ? null : JsonUtility.FromJson<LoginInfo>(json);
    }

    public static void SaveLoginInfo(string username, string password)
    {
        // LoginInfo is built here only to carry the two values through JsonUtility.
        PlayerPrefs.SetString(LOGIN_INFO_KEY, JsonUtility.ToJson(new LoginInfo { username = username, password = password }));
        PlayerPrefs.Save();
    }
}
