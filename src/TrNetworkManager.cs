/*
 * Sends login and training-record requests as coroutines on a lazily created singleton that
 * survives scene loads, and reports results through callbacks. Login posts a form, parses the JSON
 * reply, and on success stores the user and session cookie in TrUserManager and clears the record
 * cache. Record requests send that cookie back and keep the parsed list for sixty seconds of real
 * time. The plain getter serves the cache within that window, the force-refresh variant always
 * asks the server, and RefreshTrainingRecordsCache empties the cache so the next plain call asks
 * the server too.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using TrProject.Config;
using TrProject.Data;
using TrProject.Network;

/// <summary>
/// 网络管理器：登录与训练记录的获取（带缓存）
/// </summary>
public class TrNetworkManager : MonoBehaviour
{
    private static TrNetworkManager instance;

    /// <summary>
    /// Creates a GameObject with this component when none exists, so callers never get null;
    /// OnDestroy clears the field so the next access builds a new one.
    /// </summary>
    public static TrNetworkManager Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject obj = new GameObject("TrNetworkManager");
                instance = obj.AddComponent<TrNetworkManager>();
                DontDestroyOnLoad(obj);
            }
            return instance;
        }
    }

    private const int REQUEST_TIMEOUT = 30;
    /// <summary>
    /// 训练记录缓存的有效时间（秒）
    /// </summary>
    private const float RECORDS_CACHE_SECONDS = 60f;

    private List<TrainingRecord> cachedRecords;
    private float cachedAt;

    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    /// <summary>
    /// 登录：成功时设置当前用户与会话 Cookie，回调（是否成功，消息）
    /// </summary>
    public void Login(string username, string password, Action<bool, string> callback)
    {
        StartCoroutine(LoginCoroutine(username, password, callback));
    }

    private IEnumerator LoginCoroutine(string username, string password, Action<bool, string> callback)
    {
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);

        using (UnityWebRequest www = UnityWebRequest.Post(TrAPIConfig.GetApiUrl("login.php"), form))
        {
            // Timeout in seconds.
            www.timeout = REQUEST_TIMEOUT;
            yield return www.SendWebRequest();

            // Any result other than Success is reported as a network failure before the body is
            // read.
            if (www.result != UnityWebRequest.Result.Success)
            {
                callback?.Invoke(false, "网络连接失败，请检查网络");
                yield break;
            }

            LoginResponse response = null;
            // Malformed JSON is swallowed and leaves response null, which the next check reports
            // as an unexpected server reply.
            try
            {
                response = JsonUtility.FromJson<LoginResponse>(www.downloadHandler.text);
            }
            catch (Exception)
            {
            }

            if (response == null)
            {
                callback?.Invoke(false, "服务器响应异常");
                yield break;
            }
            if (!response.success || response.data == null)
            {
                // Falls back to a generic failure text when the server sends no message.
                callback?.Invoke(false, string.IsNullOrEmpty(response.message) ? "登录失败" : response.message);
                yield break;
            }

            // Emptying the cache stops one user's records from being served to the next user who
            // logs in within the cache window.
            cachedRecords = null;
            TrUserManager.Instance.SetUser(response.data, SessionCookie(www.GetResponseHeader("Set-Cookie")));
            callback?.Invoke(true, response.message);
        }
    }

    /// <summary>
    /// Set-Cookie 头中的 name=value 部分，用作之后请求的 Cookie
    /// </summary>
    private static string SessionCookie(string setCookie)
    {
        // A missing header gives an empty cookie.
        if (string.IsNullOrEmpty(setCookie))
        {
            return "";
        }
        // Keeps only the first name=value pair before the attributes; for example, "sid=abc;
        // path=/; HttpOnly" becomes "sid=abc".
        int end = setCookie.IndexOf(';');
        return end >= 0 ? setCookie.Substring(0, end) : setCookie;
    }

    /// <summary>
    /// 获取用户训练记录；缓存有效时直接返回缓存
    /// </summary>
    public void GetUserTrainingRecords(Action<List<TrainingRecord>, bool> callback)
    {
        // realtimeSinceStartup ignores timeScale, so the cache expires even while the game is
        // paused. For example, records cached at 100 s are served from cache at 159 s and fetched
        // again at 160 s.
        if (cachedRecords != null && Time.realtimeSinceStartup - cachedAt < RECORDS_CACHE_SECONDS)
        {
            // Callers get a copy, so changing the list they receive leaves the cache unchanged.
            callback?.Invoke(new List<TrainingRecord>(cachedRecords), true);
            return;
        }
        StartCoroutine(FetchTrainingRecords(callback));
    }

    /// <summary>
    /// 绕过缓存，从服务器重新获取训练记录
    /// </summary>
    public void GetUserTrainingRecordsForceRefresh(Action<List<TrainingRecord>, bool> callback)
    {
        StartCoroutine(FetchTrainingRecords(callback));
    }

    /// <summary>
    /// 使缓存失效，下次获取时重新请求服务器
    /// </summary>
    public void RefreshTrainingRecordsCache()
    {
        cachedRecords = null;
    }

    private IEnumerator FetchTrainingRecords(Action<List<TrainingRecord>, bool> callback)
    {
        UserData user = TrUserManager.Instance.CurrentUser;
        if (user == null)
        {
            // With no user no request is sent; the callback gets an empty list and false.
            callback?.Invoke(new List<TrainingRecord>(), false);
            yield break;
        }

        WWWForm form = new WWWForm();
        form.AddField("user_id", user.id);

        using (UnityWebRequest www = UnityWebRequest.Post(TrAPIConfig.GetApiUrl("get_training_records.php"), form))
        {
            string cookies = TrUserManager.Instance.GetSessionCookies();
            if (!string.IsNullOrEmpty(cookies))
            {
                www.SetRequestHeader("Cookie", cookies);
            }
            www.timeout = REQUEST_TIMEOUT;
            yield return www.SendWebRequest();

            ApiResponse<TrainingRecordList> response = null;
            if (www.result == UnityWebRequest.Result.Success)
            {
                try
                {
                    response = JsonUtility.FromJson<ApiResponse<TrainingRecordList>>(www.downloadHandler.text);
                }
                catch (Exception)
                {
                }
            }

            // Any failure leaves the existing cache and its timestamp unchanged.
            if (response == null || !response.success || response.data == null)
            {
                callback?.Invoke(new List<TrainingRecord>(), false);
                yield break;
            }

            // A successful reply with no records caches an empty list, so callers still get true.
            cachedRecords = response.data.records ?? new List<TrainingRecord>();
            cachedAt = Time.realtimeSinceStartup;
            callback?.Invoke(new List<TrainingRecord>(cachedRecords), true);
        }
    }
}
