/*
 * Holds the server root address and a connection flag whose changes are broadcast through an
 * event. The root is read once from a text resource and trimmed. GetApiUrl joins that root with
 * relative paths. CheckConnection probes the server port synchronously, while the
 * TestNetworkConnection coroutine sends a GET to the root and stores the outcome in IsConnected,
 * which fires OnNetworkStatusChanged only when the value flips.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Networking;

namespace TrProject.Config
{
    /// <summary>
    /// 服务器接口配置：接口地址、网络状态
    /// 服务器基础地址来自 Resources/TrApiConfig 设置文件
    /// </summary>
    public static class TrAPIConfig
    {
        private const string SETTINGS_RESOURCE = "TrApiConfig";

        private static string baseUrl;
        private static bool isConnected = true;

        /// <summary>
        /// 网络状态变化事件（参数：是否连接）
        /// </summary>
        public static event Action<bool> OnNetworkStatusChanged;

        /// <summary>
        /// 服务器基础地址，以 / 结尾；首次读取时从设置文件加载
        /// </summary>
        public static string BaseUrl
        {
            get
            {
                // null means not yet loaded; a missing resource stores an empty string, so the
                // resource is not looked up again.
                if (baseUrl == null)
                {
                    TextAsset settings = Resources.Load<TextAsset>(SETTINGS_RESOURCE);
                    baseUrl = settings != null ? settings.text.Trim() : "";
                }
                return baseUrl;
            }
            set { baseUrl = value; }
        }

        /// <summary>
        /// 当前网络状态；状态改变时通知订阅者
        /// </summary>
        public static bool IsConnected
        {
            get { return isConnected; }
            set
            {
                // Setting the same value again returns early, so subscribers hear only real
                // transitions.
                if (isConnected == value) return;
                isConnected = value;
                OnNetworkStatusChanged?.Invoke(value);
            }
        }

        /// <summary>
        /// 获取接口完整地址
        /// </summary>
        public static string GetApiUrl(string relPath)
        {
            // Exactly one slash ends up between root and path: a root ending in api with relPath
            // /x.php gives api/x.php.
            string root = BaseUrl.EndsWith("/") ? BaseUrl : BaseUrl + "/";
            return root + relPath.TrimStart('/');
        }

        /// <summary>
        /// 检查网络是否可用：设备联网且服务器端口可以连通（最多等待 2 秒）
        /// </summary>
        public static bool CheckConnection()
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                return false;
            }
            try
            {
                // An empty or relative BaseUrl makes this Uri constructor throw, which the catch
                // turns into false. The call blocks the caller for up to 2000 ms while the connect
                // task runs.
                Uri server = new Uri(BaseUrl);
                using (var client = new System.Net.Sockets.TcpClient())
                {
                    return client.ConnectAsync(server.Host, server.Port).Wait(2000) && client.Connected;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// 测试服务器是否可达，结果通过回调返回并更新 IsConnected
        /// </summary>
        public static IEnumerator TestNetworkConnection(Action<bool> callback)
        {
            using (UnityWebRequest request = UnityWebRequest.Get(GetApiUrl("")))
            {
                request.timeout = 5;
                yield return request.SendWebRequest();
                // Any HTTP answer means the server is reachable; only a transport failure counts as offline.
                bool reachable = request.result != UnityWebRequest.Result.ConnectionError;
                IsConnected = reachable;
                callback?.Invoke(reachable);
            }
        }

        /// <summary>
        /// 记录网络相关错误
        /// </summary>
        public static void LogError(string message)
        {
            Debug.LogError($"[TrAPIConfig] {message}");
        }
    }
}
