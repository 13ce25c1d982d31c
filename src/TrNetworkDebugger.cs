/*
 * Diagnoses a login endpoint step by step. TestLoginAPI checks general connectivity, then server
 * reachability through a callback, and stops at the first failure. Only after both pass does
 * TestLoginRequest post the credentials, dump the status, headers and body, and hand the body to
 * AnalyzeResponse for HTML or JSON interpretation. TestCORSSupport separately sends an OPTIONS
 * preflight to the same URL and logs the Access-Control headers. The IEnumerator methods must be
 * iterated, for example by StartCoroutine, to do anything.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;
using TrProject.Config;
using TrProject.Data;

/// <summary>
/// 网络请求调试工具 - 专门用于调试登录接口超时问题
/// </summary>
public class TrNetworkDebugger : MonoBehaviour
{
    /// <summary>
    /// 详细的登录接口测试
    /// </summary>
    public static IEnumerator TestLoginAPI(string username, string password)
    {
        Debug.Log("[TrNetworkDebugger] === 开始详细的登录API测试 ===");
        
        // 1. 检查网络连接
        Debug.Log("[TrNetworkDebugger] 1. 测试基本网络连接...");
        bool networkOk = TrAPIConfig.CheckConnection();
        Debug.Log($"[TrNetworkDebugger]    网络可用: {networkOk}");
        
        if (!networkOk)
        {
            TrAPIConfig.LogError("网络不可用，停止测试");
            yield break;
        }
        
        // 2. 测试API服务器连接
        Debug.Log("[TrNetworkDebugger] 2. 测试API服务器可达性...");
        // Starts false so that, if the callback never reports success, the test ends below as
        // unreachable.
        bool apiReachable = false;
        
        yield return TrAPIConfig.TestNetworkConnection((success) => {
            apiReachable = success;
        });
        
        Debug.Log($"[TrNetworkDebugger]    API服务器可达: {apiReachable}");
        
        if (!apiReachable)
        {
            TrAPIConfig.LogError("API服务器不可达，停止测试");
            yield break;
        }
        
        // 3. 测试具体的登录请求
        Debug.Log("[TrNetworkDebugger] 3. 测试登录接口响应...");
        // Yielding the nested enumerator lets the request finish before the completion message is
        // logged.
        yield return TestLoginRequest(username, password);
        
        Debug.Log("[TrNetworkDebugger] === 登录API测试完成 ===");
    }
    
    /// <summary>
    /// 测试具体的登录请求
    /// </summary>
    private static IEnumerator TestLoginRequest(string username, string password)
    {
        string loginUrl = TrAPIConfig.GetApiUrl("login.php");
        Debug.Log($"[TrNetworkDebugger] 登录URL: {loginUrl}");
        
        // 创建表单数据
        WWWForm form = new WWWForm();
        form.AddField("username", username);
        form.AddField("password", password);
        
        // The using block disposes the request once the response has been logged and analysed.
        using (UnityWebRequest www = UnityWebRequest.Post(loginUrl, form))
        {
            // 设置请求头
            www.SetRequestHeader("Content-Type", "application/x-www-form-urlencoded; charset=UTF-8");
            www.SetRequestHeader("User-Agent", "Unity Game Client");
            
            // 设置超时时间
            www.timeout = 30;
            
            Debug.Log($"[TrNetworkDebugger] 发送POST请求...");
            
            // Duration is measured with Time.time, the scaled game clock sampled once per frame,
            // so it is only accurate to a frame and does not advance while the time scale is zero.
            float startTime = Time.time;
            yield return www.SendWebRequest();
            float duration = Time.time - startTime;
            
            Debug.Log($"[TrNetworkDebugger] 请求耗时: {duration:F2}秒");
            
            // 详细输出请求结果
            Debug.Log($"[TrNetworkDebugger] === 响应详情 ===");
            Debug.Log($"[TrNetworkDebugger] 请求结果: {www.result}");
            Debug.Log($"[TrNetworkDebugger] HTTP状态码: {www.responseCode}");
            // A null or empty error string is shown as a placeholder word rather than left blank.
            Debug.Log($"[TrNetworkDebugger] 错误信息: {(string.IsNullOrEmpty(www.error) ? "无" : www.error)}");
            
            // 输出响应头
            var responseHeaders = www.GetResponseHeaders();
            // Headers can be null when no response was received, so both null and empty are
            // reported as none.
            if (responseHeaders != null && responseHeaders.Count > 0)
            {
                Debug.Log("[TrNetworkDebugger] 响应头:");
                foreach (var header in responseHeaders)
                {
                    Debug.Log($"[TrNetworkDebugger]   {header.Key}: {header.Value}");
                }
            }
            else
            {
                Debug.Log("[TrNetworkDebugger] 响应头: 无");
            }
            
            // 输出响应内容
            string responseText = www.downloadHandler.text;
            // The null-conditional length prints 0 when the download handler yields no text.
            Debug.Log($"[TrNetworkDebugger] 响应内容长度: {responseText?.Length ?? 0}");
            Debug.Log($"[TrNetworkDebugger] 响应内容: {responseText}");
            
            // 分析响应
            AnalyzeResponse(responseText, www.responseCode);
        }
    }
    
    /// <summary>
    /// 分析响应内容
    /// </summary>
    private static void AnalyzeResponse(string response, long statusCode)
    {
        Debug.Log("[TrNetworkDebugger] === 响应分析 ===");
        
        if (string.IsNullOrEmpty(response))
        {
            TrAPIConfig.LogError("响应内容为空");
            return;
        }
        
        // 检查是否是HTML响应
        if (response.TrimStart().StartsWith("<"))
        {
            // Any body whose first non-whitespace character is '<' is treated as HTML. Only the
            // first 100 characters are logged, clamped with Mathf.Min so shorter bodies don't make
            // Substring throw.
            TrAPIConfig.LogError("服务器返回HTML页面，可能是错误页面或接口不存在");
            Debug.Log($"[TrNetworkDebugger] HTML内容前100字符: {response.Substring(0, Mathf.Min(100, response.Length))}...");
            return;
        }
        
        // 尝试解析JSON
        try
        {
            // JsonUtility throws on malformed JSON, and the catch below logs that with the raw
            // body; fields missing from otherwise valid JSON keep their default values.
            var result = JsonUtility.FromJson<LoginResponse>(response);
            if (result != null)
            {
                Debug.Log($"[TrNetworkDebugger] JSON解析成功:");
                Debug.Log($"[TrNetworkDebugger]   success: {result.success}");
                Debug.Log($"[TrNetworkDebugger]   message: {result.message}");
                Debug.Log($"[TrNetworkDebugger]   data: {(result.data != null ? "有数据" : "无数据")}");
                
                // A parsed body with success false is reported as a failed login, together with
                // the server's message.
                if (!result.success)
                {
                    TrAPIConfig.LogError($"登录失败，服务器消息: {result.message}");
                }
            }
            else
            {
                TrAPIConfig.LogError("JSON解析结果为null");
            }
        }
        catch (Exception e)
        {
            TrAPIConfig.LogError($"JSON解析失败: {e.Message}");
            Debug.Log($"[TrNetworkDebugger] 原始响应: {response}");
        }
    }
    
    /// <summary>
    /// 测试CORS跨域支持
    /// </summary>
    public static IEnumerator TestCORSSupport()
    {
        string loginUrl = TrAPIConfig.GetApiUrl("login.php");
        Debug.Log($"[TrNetworkDebugger] 测试CORS支持: {loginUrl}");
        
        // 发送OPTIONS预检请求
        using (UnityWebRequest www = new UnityWebRequest(loginUrl, "OPTIONS"))
        {
            // These headers imitate a browser preflight that asks whether a POST carrying a
            // Content-Type header is allowed.
            www.SetRequestHeader("Access-Control-Request-Method", "POST");
            www.SetRequestHeader("Access-Control-Request-Headers", "Content-Type");
            
            // This request has no download handler attached, so only the status and headers are
            // inspected.
            yield return www.SendWebRequest();
            
            Debug.Log($"[TrNetworkDebugger] OPTIONS请求结果: {www.result}");
            Debug.Log($"[TrNetworkDebugger] OPTIONS响应码: {www.responseCode}");
            
            var headers = www.GetResponseHeaders();
            if (headers != null)
            {
                foreach (var header in headers)
                {
                    // StartsWith here is case-sensitive, so only header names spelled with the
                    // capitalised Access-Control prefix are logged.
                    if (header.Key.StartsWith("Access-Control"))
                    {
                        Debug.Log($"[TrNetworkDebugger] CORS头: {header.Key}: {header.Value}");
                    }
                }
            }
        }
    }
}
