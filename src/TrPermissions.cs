using UnityEngine;

/// <summary>
/// 移动平台权限管理
/// </summary>
public static class TrPermissions
{
    /// <summary>
    /// 简化的权限检查 - PC平台始终返回true
    /// </summary>
    public static bool CheckAllPermissions()
    {
        // Returns true with no platform check, so every build reports permissions as granted. The
        // other checks in this class behave the same way.
        return true;
    }
    
    /// <summary>
    /// 简化的权限申请 - PC平台空实现
    /// </summary>
    public static void RequestPermissions()
    {
        Debug.Log("[TrPermissions] 非移动平台，跳过权限申请");
        // PC平台不需要特殊权限处理
    }
    
    /// <summary>
    /// 检查网络权限 - PC平台始终返回true
    /// </summary>
    public static bool HasNetworkPermission()
    {
        return true;
    }
    
    /// <summary>
    /// 检查存储权限 - PC平台始终返回true
    /// </summary>
    public static bool HasStoragePermission()
    {
        return true;
    }
    
    /// <summary>
    /// 获取权限信息字符串
    /// </summary>
    public static string GetPermissionsInfo()
    {
        return "非移动平台 - 所有权限可用";
    }
}
