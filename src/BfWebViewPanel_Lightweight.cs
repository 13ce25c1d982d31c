/*
 * Presents a video picker whose buttons each map to a URL. Picking one hides the picker, asks
 * BfGameManager to show the web view panel and passes the URL to the system browser through
 * Application.OpenURL instead of rendering it inside the app. Buttons are paired with URLs by
 * index in two groups, and each bound lambda keeps its own copy of the URL. The last URL opened
 * stays in currentUrl so refresh can reopen it. The status text moves from a prompt to an opening
 * message, then to a hint one second later. Listeners are rebound on Start and on every OnEnable,
 * and OnDestroy strips them.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 轻量级WebView面板 - 不依赖Canvas Web Browser
/// 显示提示信息并在外部浏览器中打开选择的视频
/// </summary>
public class BfWebViewPanel_Lightweight : MonoBehaviour
{
    [Header("UI组件")]
    [SerializeField] private Button backButton;
    [SerializeField] private Button refreshButton;
    [SerializeField] private Text statusText;
    [SerializeField] private RawImage webViewDisplay;

    [Header("视频按钮配置 - 一层（儿歌/启蒙）")]
    [SerializeField] private Button[] levelOneVideoButtons;
    /// <summary>
    /// Entry i is the URL for levelOneVideoButtons[i]; entries beyond the shorter of the two arrays
    /// are ignored.
    /// </summary>
    [SerializeField] private string[] levelOneVideoUrls;

    [Header("视频按钮配置 - 二层（电影/长视频）")]
    [SerializeField] private Button[] levelTwoVideoButtons;
    [SerializeField] private string[] levelTwoVideoUrls;

    [Header("PlayerPanel联动")]
    [SerializeField] private GameObject selectionContentRoot;

    /// <summary>
    /// Set in Awake with no duplicate check, so the most recently awakened panel wins; OnDestroy
    /// clears it only if it still points here.
    /// </summary>
    public static BfWebViewPanel_Lightweight Instance { get; private set; }

    /// <summary>
    /// Stays empty until a video is opened; RefreshPage treats empty as "nothing chosen yet".
    /// </summary>
    private string currentUrl = "";

    private void Awake()
    {
        Instance = this;
        if (selectionContentRoot == null)
        {
            selectionContentRoot = gameObject;
        }
        InitializeUI();
    }

    private void Start()
    {
        // OnEnable runs before Start on first activation, so events are bound twice then;
        // RemoveAllListeners in each bind leaves one listener per button.
        BindEvents();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitializeUI()
    {
        if (statusText != null)
        {
            statusText.text = "请选择要播放的视频";
        }
    }

    /// <summary>
    /// 绑定事件
    /// </summary>
    private void BindEvents()
    {
        // Clearing before adding makes repeated calls idempotent, but it also drops any listeners
        // set up elsewhere, such as in the Inspector.
        if (backButton != null)
        {
            backButton.onClick.RemoveAllListeners();
            backButton.onClick.AddListener(OnBackButtonClick);
        }

        if (refreshButton != null)
        {
            refreshButton.onClick.RemoveAllListeners();
            refreshButton.onClick.AddListener(RefreshPage);
        }

        BindVideoButtonEvents();
    }

    private void BindVideoButtonEvents()
    {
        BindVideoButtonGroup(levelOneVideoButtons, levelOneVideoUrls, "一层");
        BindVideoButtonGroup(levelTwoVideoButtons, levelTwoVideoUrls, "二层");
    }

    private int BindVideoButtonGroup(Button[] buttons, string[] urls, string groupName)
    {
        if (buttons == null || urls == null || buttons.Length == 0 || urls.Length == 0)
        {
            return 0;
        }

        // Pairs are taken by index up to the shorter array: 5 buttons with 3 URLs binds at most 3,
        // and an empty URL at index 1 leaves 2 bound, which is the count returned.
        int count = Mathf.Min(buttons.Length, urls.Length);
        int boundCount = 0;
        for (int i = 0; i < count; i++)
        {
            Button button = buttons[i];
            string url = urls[i];
            if (button == null || string.IsNullOrEmpty(url))
                continue;

            button.onClick.RemoveAllListeners();
            // A per-iteration local gives each lambda its own URL string.
            string capturedUrl = url;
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

    private void StartOnlinePlayback(string url)
    {
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(false);
        }

        // With no manager, panel switching is skipped but the URL still opens.
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowWebViewPanel();
        }

        LoadUrl(url);
    }

    /// <summary>
    /// 加载URL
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

        // Stored before opening so RefreshPage can reopen the same address.
        currentUrl = url;
        if (statusText != null)
        {
            statusText.text = "正在浏览器中打开网页...";
        }

        // 在外部浏览器中打开URL
        Application.OpenURL(url);
        Debug.Log($"[BfWebViewPanel_Lightweight] 已在外部浏览器中打开: {url}");

        // 延迟1秒后更新状态
        StartCoroutine(UpdateStatusAfterDelay("网页已在浏览器中打开，请切换到浏览器窗口查看"));
    }

    /// <summary>
    /// 延迟更新状态
    /// </summary>
    private System.Collections.IEnumerator UpdateStatusAfterDelay(string message)
    {
        // Each LoadUrl starts its own coroutine, so rapid calls leave several pending, and each
        // one overwrites the status one second after it started.
        yield return new WaitForSeconds(1f);
        if (statusText != null)
        {
            statusText.text = message;
        }
    }

    /// <summary>
    /// 刷新页面
    /// </summary>
    public void RefreshPage()
    {
        // Reopens currentUrl through LoadUrl, which relaunches the external browser and restarts
        // the delayed status update.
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
    /// 返回按钮点击处理
    /// </summary>
    public void OnBackButtonClick()
    {
        // Restore the picker before handing control to BfGameManager.
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(true);
        }

        // 返回到开始面板，让GameManager管理面板切换
        if (BfGameManager.Instance != null)
        {
            BfGameManager.Instance.ShowStartPanel();
        }
    }

    private void OnEnable()
    {
        // Showing the panel again always resets it to the selection view and the prompt text,
        // whatever URL was opened last.
        if (selectionContentRoot != null)
        {
            selectionContentRoot.SetActive(true);
        }

        BindEvents();

        // 显示时重新初始化
        if (statusText != null)
        {
            statusText.text = "请选择要播放的视频";
        }
    }

    private void OnDestroy()
    {
        // Skips clearing when a newer panel has already claimed Instance.
        if (Instance == this)
        {
            Instance = null;
        }

        if (backButton != null)
            backButton.onClick.RemoveAllListeners();

        if (refreshButton != null)
            refreshButton.onClick.RemoveAllListeners();

        // Removes every listener on these buttons, including ones this script did not add.
        CleanupButtonListeners(levelOneVideoButtons);
        CleanupButtonListeners(levelTwoVideoButtons);
    }

    private void CleanupButtonListeners(Button[] buttons)
    {
        if (buttons == null)
            return;

        foreach (Button button in buttons)
        {
            if (button != null)
                button.onClick.RemoveAllListeners();
        }
    }
}
