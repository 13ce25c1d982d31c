/*
 * Opens a URL for the user and reports the outcome in an optional status text. LoadUrl rejects
 * empty input and remembers the URL. On non-Windows platforms it opens the URL straight away; on
 * Windows it goes through StartWebView2Process, which first looks up the Unity window handle.
 * Every path that accepts a URL ends in Application.OpenURL, which hands it to the system's
 * default browser.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// WebView2 封装组件
/// 当前以外部浏览器打开网页作为临时方案
/// </summary>
public class BfWebView2Wrapper : MonoBehaviour
{
    [Header("UI组件")]
    [SerializeField] private RawImage webViewDisplay;    // 网页显示区域
    [SerializeField] private Text statusText;            // 状态文本

    [Header("WebView配置")]
    [SerializeField] private int webViewWidth = 1920;
    [SerializeField] private int webViewHeight = 1080;

    // Win32 窗口标志
    private const uint SWP_NOZORDER = 0x0004;
    private const uint SWP_SHOWWINDOW = 0x0040;

    // 内部状态
    private IntPtr webViewHandle = IntPtr.Zero;
    private IntPtr parentWindow = IntPtr.Zero;
    /// <summary>
    /// Last non-empty URL given to LoadUrl. Refresh replays it and does nothing while it is still
    /// empty.
    /// </summary>
    private string currentUrl = "";

    // ==================== Win32 API ====================

    [DllImport("user32.dll", EntryPoint = "FindWindow", SetLastError = true)]
    private static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

    [DllImport("user32.dll", EntryPoint = "GetActiveWindow")]
    private static extern IntPtr GetActiveWindow();

    [DllImport("user32.dll", EntryPoint = "SetWindowPos", SetLastError = true)]
    private static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

    // ==================== 核心方法 ====================

    /// <summary>
    /// 加载指定URL
    /// </summary>
    /// <param name="url">要加载的URL</param>
    public void LoadUrl(string url)
    {
        if (string.IsNullOrEmpty(url))
        {
            if (statusText != null)
            {
                statusText.text = "URL为空";
            }
            return;
        }

        // Stored before the platform check, so Refresh can replay the URL whichever branch handles
        // it.
        currentUrl = url;

        if (!IsWebView2Available())
        {
            Debug.LogWarning("[BfWebView2Wrapper] WebView2运行时不可用，使用外部浏览器");
            if (statusText != null)
            {
                statusText.text = "WebView2不可用，已在外部浏览器中打开";
            }
            Application.OpenURL(url);
            return;
        }

        StartWebView2Process(url);
    }

    /// <summary>
    /// 判断当前平台是否可用 WebView2（仅 Windows）
    /// </summary>
    private bool IsWebView2Available()
    {
        // Only the Windows player and the Windows editor count here. Every other runtime,
        // including editors on other systems, takes the external-browser branch in LoadUrl.
        return Application.platform == RuntimePlatform.WindowsPlayer || Application.platform == RuntimePlatform.WindowsEditor;
    }

    /// <summary>
    /// 获取Unity窗口句柄并打开网页
    /// </summary>
    private void StartWebView2Process(string url)
    {
        // GetActiveWindow returns zero when the calling thread owns no active window. The lookup
        // then falls back to a top-level window whose title equals Application.productName.
        parentWindow = GetActiveWindow();
        if (parentWindow == IntPtr.Zero)
        {
            parentWindow = FindWindow(null, Application.productName);
        }

        if (parentWindow == IntPtr.Zero)
        {
            Debug.LogError("[BfWebView2Wrapper] 无法获取Unity窗口句柄");
            // Neither lookup found a window, yet the URL is still opened. This path differs from
            // the success path only in its log level and in leaving the status text untouched.
            Application.OpenURL(url);
            return;
        }

        Debug.LogWarning("[BfWebView2Wrapper] WebView2 COM接口封装需要额外实现");
        Debug.LogWarning("[BfWebView2Wrapper] 当前使用外部浏览器作为临时方案");

        if (statusText != null)
        {
            statusText.text = "已在外部浏览器中打开网页";
        }
        Application.OpenURL(url);
    }

    /// <summary>
    /// 刷新当前页面
    /// </summary>
    public void Refresh()
    {
        if (!string.IsNullOrEmpty(currentUrl))
        {
            LoadUrl(currentUrl);
        }
    }

    private void OnDestroy()
    {
        // 清理句柄引用
        if (webViewHandle != IntPtr.Zero)
        {
            webViewHandle = IntPtr.Zero;
        }
    }
}
