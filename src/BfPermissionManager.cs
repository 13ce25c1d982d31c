/*
 * Grants storage permission outright through a per-scene singleton. The request method stores the
 * callback and invokes it with true at once, and the status check always returns true. A coroutine
 * defined here polls that check every half second for up to 30 seconds and reports through the
 * same stored callback.
 */
using System;
using UnityEngine;

/// <summary>
/// 权限管理器 - 处理文件访问权限
/// </summary>
public class BfPermissionManager : MonoBehaviour
{
    public static BfPermissionManager Instance { get; private set; }
    
    /// <summary>
    /// Holds the latest callback. Each request replaces it, and the polling coroutine reports
    /// through it.
    /// </summary>
    public Action<bool> OnPermissionResult;
    
    private void Awake()
    {
        // This class does not call DontDestroyOnLoad, so the instance lasts only as long as its
        // scene.
        if (Instance == null)
        {
            Instance = this;
            return;
        }
        Destroy(gameObject);
    }
    
    /// <summary>
    /// 请求存储权限（主要入口）
    /// </summary>
    public void RequestStoragePermission(Action<bool> callback)
    {
        OnPermissionResult = callback;
        
        // 非Android平台默认授予
        UnityEngine.Debug.Log("非Android平台，跳过权限检查");
        // The callback runs synchronously, before RequestStoragePermission returns.
        OnPermissionResult?.Invoke(true);
    }
    
    /// <summary>
    /// 检查存储权限状态（不进行检查，直接返回true）
    /// </summary>
    public bool HasStoragePermission()
    {
        // 非Android平台始终返回true
        return true;
    }
    
    /// <summary>
    /// 检查权限结果（用于等待用户从设置返回）
    /// </summary>
    private System.Collections.IEnumerator CheckPermissionResult()
    {
        // 等待一段时间，检查权限状态
        float timeout = 30f; // 30秒超时
        float elapsedTime = 0f;
        
        while (elapsedTime < timeout)
        {
            // HasStoragePermission returns true, so the first pass reports success at once.
            if (HasStoragePermission())
            {
                UnityEngine.Debug.Log("用户授予了存储权限");
                OnPermissionResult?.Invoke(true);
                yield break;
            }
            
            elapsedTime += Time.deltaTime;
            yield return new WaitForSeconds(0.5f);
        }
        
        UnityEngine.Debug.LogWarning("权限请求超时或被拒绝");
        OnPermissionResult?.Invoke(false);
    }
    
    /// <summary>
    /// 显示权限说明提示
    /// </summary>
    public void ShowPermissionRationale(string message)
    {
        UnityEngine.Debug.Log("权限说明: " + message);
    }

    /// <summary>
    /// Lets other code reset the singleton without destroying the object.
    /// </summary>
    internal static void ClearInstance()
    {
        Instance = null;
    }

    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so a destroyed duplicate does not unset
        // the live one.
        if (Instance == this)
        {
            Instance = null;
        }
        UnityEngine.Debug.Log("BfPermissionManager已销毁");
    }
}
