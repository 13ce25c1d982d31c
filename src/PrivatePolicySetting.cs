using System;

/// <summary>
/// 隐私政策设置（商店发布用）
/// </summary>
[Serializable]
public class PrivatePolicySetting
{
    // 隐私政策页面地址
    public string url;
}
