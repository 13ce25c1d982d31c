/*
 * Shows two groups of video buttons, each paired by index with a URL from the inspector, and opens
 * the chosen URL in the system browser. A click goes OnVideoButtonClick → StartOnlinePlayback,
 * which hides the selection content, asks BfGameManager to show the web view panel, then calls
 * LoadUrl. LoadUrl remembers the URL for RefreshPage. The back button restores the selection
 * content and returns to the start panel. Instance points at the component that ran Awake most
 * recently, and OnDestroy clears it only if it still points at this one.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Web视频播放面板 - 视频按钮列表版（一层/二层）
/// </summary>
public class BfWebViewPanel : MonoBehaviour
{
  public static BfWebViewPanel Instance { get; private set; }

  [Header("UI组件")]
  [SerializeField] private Button backButton;          // 返回按钮
  [SerializeField] private Button refreshButton;       // 刷新按钮
  [SerializeField] private Text statusText;            // 状态文本
  /// <summary>
  /// When left empty, Awake falls back to this panel's own GameObject, so hiding the selection
  /// content then hides the whole panel.
  /// </summary>
  [SerializeField] private GameObject selectionContentRoot; // 选择页所有内容根节点（用于显式控制显隐）

  [Header("视频按钮配置 - 一层（儿歌/启蒙）")]
  [SerializeField] private Button[] levelOneVideoButtons; // 一层视频按钮数组
  [SerializeField] private string[] levelOneVideoUrls;    // 一层网页URL数组（与按钮一一对应）

  [Header("视频按钮配置 - 二层（电影/长视频）")]
  [SerializeField] private Button[] levelTwoVideoButtons; // 二层视频按钮数组
  [SerializeField] private string[] levelTwoVideoUrls;    // 二层网页URL数组（与按钮一一对应）

  [Header("WebView2 预留配置（如需嵌入）")]
  [SerializeField] private int webViewWidth = 1920;
  [SerializeField] private int webViewHeight = 1080;

  // 内部状态
  private string currentUrl = "";
  /// <summary>
  /// Set by InitializeWebView on the first LoadUrl call and never cleared, so that initialisation
  /// runs once per component.
  /// </summary>
  private bool isWebViewInitialized = false;

  // ==================== 生命周期 ====================

  private void Awake()
  {
    Instance = this;

    // 尝试自动推断选择页根节点（面板2本身）
    if (selectionContentRoot == null)
    {
      selectionContentRoot = gameObject;
    }

    InitializeUI();
  }

  void Start()
  {
    BindEvents();
  }

  private void InitializeUI()
  {
    // 初始化状态文本
    if (statusText != null)
    {
      statusText.text = "请选择要播放的视频";
    }
  }

  private void BindEvents()
  {
    // 绑定返回按钮
    if (backButton != null)
    {
      // BindEvents runs from both OnEnable and Start, and Unity calls OnEnable before Start on
      // first activation. Clearing first keeps exactly one listener per button.
      backButton.onClick.RemoveAllListeners();
      backButton.onClick.AddListener(OnBackButtonClick);
    }

    // 绑定刷新按钮
    if (refreshButton != null)
    {
      refreshButton.onClick.RemoveAllListeners();
      refreshButton.onClick.AddListener(RefreshPage);
    }

    // 绑定视频按钮事件
    BindVideoButtonEvents();
  }

  /// <summary>
  /// 绑定视频按钮点击事件
  /// </summary>
  private void BindVideoButtonEvents()
  {
    // 绑定一层按钮事件
    BindVideoButtonGroup(levelOneVideoButtons, levelOneVideoUrls, "一层");

    // 绑定二层按钮事件
    BindVideoButtonGroup(levelTwoVideoButtons, levelTwoVideoUrls, "二层");
  }

  /// <summary>
  /// 绑定按钮组点击事件
  /// </summary>
  private int BindVideoButtonGroup(Button[] buttons, string[] urls, string groupName)
  {
    if (buttons == null || urls == null || buttons.Length == 0 || urls.Length == 0)
    {
      return 0;
    }

    // Buttons and URLs are paired by index up to the shorter array. With 5 buttons and 3 URLs,
    // only buttons 0–2 are considered. A null button or an empty URL at an index is skipped and
    // not counted in the returned total.
    int boundButtonCount = Mathf.Min(buttons.Length, urls.Length);
    int boundCount = 0;

    for (int i = 0; i < boundButtonCount; i++)
    {
      Button button = buttons[i];
      string url = urls[i];

      if (button == null || string.IsNullOrEmpty(url))
      {
        continue;
      }

      button.onClick.RemoveAllListeners();
      string capturedUrl = url;
      // Each lambda captures the URL of its own loop iteration, so every button opens its own
      // address rather than the last one in the array.
      button.onClick.AddListener(() => OnVideoButtonClick(capturedUrl));
      boundCount++;
    }

    return boundCount;
  }

  /// <summary>
  /// 视频按钮点击处理
  /// </summary>
  private void OnVideoButtonClick(string url)
  {
    if (string.IsNullOrEmpty(url))
    {
      if (statusText != null)
      {
        statusText.text = "URL为空";
      }
      return;
    }

    StartOnlinePlayback(url);
  }

  /// <summary>
  /// 在线播放入口：PlayerPanel优先
  /// </summary>
  private void StartOnlinePlayback(string url)
  {
    if (selectionContentRoot != null)
    {
      selectionContentRoot.SetActive(false);
    }

    if (BfGameManager.Instance != null)
    {
      BfGameManager.Instance.ShowWebViewPanel();
    }

    LoadUrl(url);
  }

  /// <summary>
  /// 初始化 WebView（占位，暂不嵌入引擎）
  /// </summary>
  private void InitializeWebView()
  {
    isWebViewInitialized = true;
    if (statusText != null)
    {
      statusText.text = "WebView占位初始化完成";
    }
  }

  /// <summary>
  /// 加载指定URL（MVP：系统浏览器+按钮触发）
  /// </summary>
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

    currentUrl = url;

    if (!isWebViewInitialized)
    {
      // On the first call only, InitializeWebView writes its own status text, which the lines
      // below overwrite within the same call.
      InitializeWebView();
    }

    // MVP阶段：使用系统浏览器打开网页（按钮触发）
    Application.OpenURL(url);

    if (statusText != null)
    {
      statusText.text = "已在系统浏览器中打开网页";
    }
  }

  /// <summary>
  /// 刷新当前页面
  /// </summary>
  public void RefreshPage()
  {
    // LoadUrl sets currentUrl only for a non-empty URL, so this branch means no video has been
    // chosen since the component was created.
    if (string.IsNullOrEmpty(currentUrl))
    {
      if (statusText != null)
      {
        statusText.text = "请先选择要播放的视频";
      }
      return;
    }

    LoadUrl(currentUrl);
  }

  /// <summary>
  /// 返回按钮点击
  /// </summary>
  public void OnBackButtonClick()
  {
    // 显式恢复选择页内容
    if (selectionContentRoot != null)
    {
      selectionContentRoot.SetActive(true);
    }

    // 返回启动面板
    if (BfGameManager.Instance != null)
    {
      BfGameManager.Instance.ShowStartPanel();
    }
  }

  /// <summary>
  /// Runs on every activation, so returning to the panel shows the selection content and the prompt
  /// again. currentUrl is kept for RefreshPage.
  /// </summary>
  private void OnEnable()
  {
    if (selectionContentRoot != null)
    {
      selectionContentRoot.SetActive(true);
    }

    BindEvents();

    // 重新打开时只更新状态，不重置WebView
    if (statusText != null)
    {
      statusText.text = "请选择要播放的视频";
    }
  }

  private void OnDestroy()
  {
    // 清理静态实例引用
    if (Instance == this)
    {
      Instance = null;
    }

    // 清理按钮事件监听
    if (backButton != null)
    {
      backButton.onClick.RemoveAllListeners();
    }
    if (refreshButton != null)
    {
      refreshButton.onClick.RemoveAllListeners();
    }

    // 清理视频按钮事件监听
    CleanupButtonListeners(levelOneVideoButtons);
    CleanupButtonListeners(levelTwoVideoButtons);
  }

  private void CleanupButtonListeners(Button[] buttons)
  {
    if (buttons == null)
    {
      return;
    }

    foreach (Button button in buttons)
    {
      if (button != null)
      {
        button.onClick.RemoveAllListeners();
      }
    }
  }
}
