/*
 * Settings asset that exposes an iOS app id and a privacy-policy setting read-only. Default loads
 * it from Resources by DEFAULT_NAME on each access.
 */
using UnityEngine;

/// <summary>
/// 用于保存游戏配置信息的类
/// </summary>
public class teltavanGameSettings : ScriptableObject
{
    public const string DEFAULT_NAME = "teltavanGameSettings";
    /// <summary>
    /// These two constants equal the names of the serialized fields below, so renaming a field
    /// means updating its constant too.
    /// </summary>
    public const string IOS_APP_ID = "_iosAppId";
    public const string PRIVATE_POLICY_SETTING = "_privatePolicySetting";

    [SerializeField]
    private string _iosAppId;

    [SerializeField]
    private PrivatePolicySetting _privatePolicySetting;

    public PrivatePolicySetting PrivatePolicySetting
    {
        get { return _privatePolicySetting; }
    }

    public string IosAppId
    {
        get { return _iosAppId; }
    }

    /// <summary>
    /// 外部获取到的资源文件
    /// </summary>
    public static teltavanGameSettings Default
    {
        get
        {
            // 尝试从资源文件夹中获取默认的游戏配置文件
            return Resources.Load<teltavanGameSettings>(DEFAULT_NAME);
        }
    }
}
