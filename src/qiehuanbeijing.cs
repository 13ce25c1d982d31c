/*
 * Switches between a selection panel and three difficulty background pages, remembering the chosen
 * page in PlayerPrefs so later loads reopen it. Start wires the buttons and shows either the panel
 * or the saved page. Every view activates exactly one of the four objects, and ResetSelection
 * deletes the saved key and returns to the panel.
 */
using UnityEngine;
using UnityEngine.UI;   //注意这里
//引入命名空间
 
public class qiehuanbeijing: MonoBehaviour
{
    /// <summary>
    /// PlayerPrefs key holding the choice string written by SelectPage; a missing or empty value
    /// means no choice is stored.
    /// </summary>
    private const string LAST_SELECTION_KEY = "LastSelection";

    [Header("背景图片")]
    public GameObject image02;
    public GameObject image06;
    public GameObject image08;
    public GameObject xuanze;

    [Header("难度选择按钮")]
    public Button jiandanButton;
    public Button zhongdengButton;
    public Button kunnanButton;
    public Button tuichuButton;

    /// <summary>
    /// Starts false and is read only in Start, so on a fresh instance the view shown depends on the
    /// stored key.
    /// </summary>
    private bool hasChosen = false; // 使用新变量避免与PlayerPrefs冲突

    void Start()
    {
        // 为按钮添加点击事件监听器
        jiandanButton.onClick.AddListener(() => SelectPage("jiandan"));
        zhongdengButton.onClick.AddListener(() => SelectPage("zhongdeng"));
        kunnanButton.onClick.AddListener(() => SelectPage("kunnan"));
        tuichuButton.onClick.AddListener(ResetSelection);

        // 只在第一次打开界面时显示面板1
        if (!hasChosen && string.IsNullOrEmpty(PlayerPrefs.GetString(LAST_SELECTION_KEY, "")))
        {
            // Empty text stored under the key is treated the same as no key at all.
            ResetState();
        }
        else
        {
            // 显示玩家上次选择的难度页面
            ShowPreviousSelection();
        }
    }

    void ResetState()
    {
        xuanze.SetActive(true);
        image02.SetActive(false);
        image06.SetActive(false);
        image08.SetActive(false);
    }

    /// <summary>
    /// 玩家选择难度
    /// </summary>
    /// <param name="choice">选择的难度类型</param>
    void SelectPage(string choice)
    {
        // 保存玩家的页面选择到PlayerPrefs
        PlayerPrefs.SetString(LAST_SELECTION_KEY, choice);
        hasChosen = true;

        // 显示玩家选择的难度页面
        switch (choice)
        {
            case "jiandan":
                ShowJiandan();
                break;
            case "zhongdeng":
                ShowZhongdeng();
                break;
            case "kunnan":
                ShowKunnan();
                break;
        }
    }

    /// <summary>
    /// 显示玩家上次选择的难度页面
    /// </summary>
    void ShowPreviousSelection()
    {
        // Both the default value and the fallback branch show the jiandan page, so an unrecognised
        // stored string still opens a page rather than the panel.
        string lastChoice = PlayerPrefs.GetString(LAST_SELECTION_KEY, "jiandan");
        switch (lastChoice)
        {
            case "jiandan":
                ShowJiandan();
                break;
            case "zhongdeng":
                ShowZhongdeng();
                break;
            case "kunnan":
                ShowKunnan();
                break;
            default:
                ShowJiandan(); // 不存在选择时显示简单页面
                break;
        }
    }

    void ShowJiandan()
    {
        xuanze.SetActive(false);
        image02.SetActive(true);
        image06.SetActive(false);
        image08.SetActive(false);
    }

    void ShowZhongdeng()
    {
        xuanze.SetActive(false);
        image02.SetActive(false);
        image06.SetActive(true);
        image08.SetActive(false);
    }

    void ShowKunnan()
    {
        xuanze.SetActive(false);
        image02.SetActive(false);
        image06.SetActive(false);
        image08.SetActive(true);
    }

    /// <summary>
    /// 重置选择状态，允许重新选择难度
    /// </summary>
    public void ResetSelection()
    {
        // Deleting the key makes the next Start show the selection panel again.
        PlayerPrefs.DeleteKey(LAST_SELECTION_KEY); // 清除难度记忆
        hasChosen = false;
        ResetState(); // 重置到初始状态，允许重新选择
    }
}
