/*
 * Wraps PlayerPrefs int access and calls Save after every write, so values persist at once.
 */
using UnityEngine;

/// <summary>
/// 本地存储（PlayerPrefs 的简单封装）
/// </summary>
public static class teltavanPrefManager
{
    public static int GetInt(string key, int defaultValue = 0)
    {
        return PlayerPrefs.GetInt(key, defaultValue);
    }

    public static void SetInt(string key, int value)
    {
        PlayerPrefs.SetInt(key, value);
        PlayerPrefs.Save();
    }
}
