/*
 * Holds the logged-in user and the session cookie string for the life of the app, through a
 * singleton created on first access that survives scene loads. SaveUserInfo hands the current user
 * to TrOfflineManager for storage. IsCurrentTimeValid keeps the latest UTC time seen in
 * PlayerPrefs to detect a clock moved backwards.
 */
using System;
using UnityEngine;
using TrProject.Data;

/// <summary>
/// 用户管理器：当前登录用户与会话（跨场景保留）
/// </summary>
public class TrUserManager : MonoBehaviour
{
    private static TrUserManager instance;

    /// <summary>
    /// 首次访问时创建，并在场景切换时保留
    /// </summary>
    public static TrUserManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject obj = new GameObject("TrUserManager");
                instance = obj.AddComponent<TrUserManager>();
                DontDestroyOnLoad(obj);
            }
            return instance;
        }
    }

    private const string LAST_SEEN_TIME_KEY = "LastSeenTimeTicks";
    /// <summary>
    /// 系统时间比记录过的最晚时间早出这么多，视为被调回
    /// </summary>
    private static readonly TimeSpan CLOCK_TOLERANCE = TimeSpan.FromMinutes(10);

    private string sessionCookies = "";

    public UserData CurrentUser { get; private set; }

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// 设置当前用户及其会话 Cookie（登录成功或恢复离线用户时调用）
    /// </summary>
    public void SetUser(UserData user, string cookies)
    {
        CurrentUser = user;
        sessionCookies = cookies ?? "";
    }

    public bool IsUserLoggedIn()
    {
        // A user object whose id is zero or negative does not count as logged in.
        return CurrentUser != null && CurrentUser.id > 0;
    }

    public string GetSessionCookies()
    {
        return sessionCookies;
    }

    /// <summary>
    /// 系统时间是否可信：不能早于本机记录过的最晚时间（防止把时钟调回以绕过到期）
    /// </summary>
    public bool IsCurrentTimeValid()
    {
        DateTime now = DateTime.UtcNow;
        // Example: with 12:00 stored, 11:55 is accepted and 11:49 is rejected. If nothing valid is
        // stored, lastTicks stays 0, so the check passes and the current time is recorded.
        if (long.TryParse(PlayerPrefs.GetString(LAST_SEEN_TIME_KEY, ""), out long lastTicks) && now.Ticks < lastTicks - CLOCK_TOLERANCE.Ticks)
        {
            return false;
        }
        // Only a later time updates the stored value, so times accepted within the tolerance never
        // lower it.
        if (now.Ticks > lastTicks)
        {
            PlayerPrefs.SetString(LAST_SEEN_TIME_KEY, now.Ticks.ToString());
            PlayerPrefs.Save();
        }
        return true;
    }

    /// <summary>
    /// 保存当前用户信息（经验、等级变化后调用）
    /// </summary>
    public void SaveUserInfo()
    {
        if (CurrentUser != null)
        {
            TrOfflineManager.Instance.SaveOfflineUserData(CurrentUser);
        }
    }
}
