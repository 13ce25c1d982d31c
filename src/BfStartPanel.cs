/*
 * Drives the start panel. On Start it sets the title text and wires the two buttons. Each button
 * asks the shared BfGameManager instance to switch to another panel: the video selection panel or
 * the web view panel. Listeners are added once in Start and removed in OnDestroy.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 面板1：启动页面组件
/// 包含按钮：跳转到视频选择页 / 跳转到在线视频播放页
/// 挂载在面板1的GameObject上
/// </summary>
public class BfStartPanel : MonoBehaviour
{
    [Header("UI组件引用")]
    [SerializeField] private Button localVideoButton;    // 跳转到视频选择页的按钮
    [SerializeField] private Button onlineVideoButton;   // 跳转到在线视频播放页的按钮
    [SerializeField] private Text titleText;             // 标题文本

    void Start()
    {
        // 初始化按钮事件
        InitializeUI();
        // This runs once per component lifetime, so each button gets one listener. A button left
        // unassigned in the inspector is simply not bound.
        BindButtonEvents();
    }

    /// <summary>
    /// 初始化UI组件
    /// </summary>
    private void InitializeUI()
    {
        // 设置面板标题
        if (titleText != null)
        {
            titleText.text = "视频播放器";
        }
    }

    /// <summary>
    /// 绑定按钮点击事件
    /// </summary>
    private void BindButtonEvents()
    {
        // 本地视频播放按钮 → 跳转到面板2（视频选择界面）
        if (localVideoButton != null)
        {
            localVideoButton.onClick.AddListener(OnLocalVideoButtonClick);
        }

        // 在线视频播放按钮 → 跳转到面板3（WebView 界面）
        if (onlineVideoButton != null)
        {
            onlineVideoButton.onClick.AddListener(OnOnlineVideoButtonClick);
        }
    }

    /// <summary>
    /// 本地视频按钮点击处理
    /// </summary>
    private void OnLocalVideoButtonClick()
    {
        // 通过主控脚本切换到选择页面
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowSelectPanel();
        }
        else
        {
            // Without a manager instance the click does nothing beyond this error log, and the
            // current panel stays on screen.
            Debug.LogError("BfGameManager.Instance为空，无法切换面板");
        }
    }

    /// <summary>
    /// 在线视频按钮点击处理
    /// </summary>
    private void OnOnlineVideoButtonClick()
    {
        // 切换到WebView页面
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowWebViewPanel();
        }
        else
        {
            Debug.LogError("BfGameManager.Instance为空，无法切换面板");
        }
    }

    /// <summary>
    /// 组件销毁时清理资源
    /// </summary>
    void OnDestroy()
    {
        // 移除按钮事件监听
        if (localVideoButton != null)
        {
            // RemoveAllListeners drops every listener added through AddListener on this button,
            // including any another script added, but not persistent listeners set in the
            // inspector.
            localVideoButton.onClick.RemoveAllListeners();
        }
        if (onlineVideoButton != null)
        {
            onlineVideoButton.onClick.RemoveAllListeners();
        }
    }
}
