/*
 * Drives the login screen. Start makes sure a CanvasGroup exists, wires the agreement toggle and
 * all buttons, and refills saved credentials. A login click checks the account, then the password,
 * then the agreement, and then locks the button and calls the network manager. The callback
 * unlocks the button. On success it checks the user data, the system clock and the account expiry
 * against Beijing time, then saves the credentials and hands control to the game manager. Errors
 * share one label that hides itself after errorShowTime. The info panels are shown one at a time,
 * and the agreement state is kept in PlayerPrefs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// 登录界面UI控制器
/// </summary>
public class TrLoginUIController : MonoBehaviour
{
    [Header("Login Panel")]
    [SerializeField] private InputField accountInput;
    [SerializeField] private InputField passwordInput;
    [SerializeField] private Button loginButton;
    [SerializeField] private Button serviceButton;
    [SerializeField] private Toggle agreementToggle;
    [SerializeField] private Button exitButton;

    [Header("Service Panel")]
    [SerializeField] private GameObject servicePanel;
    [SerializeField] private Button serviceCloseButton;

    [Header("Agreement Panel")]
    [SerializeField] private GameObject agreementPanel;
    [SerializeField] private Button agreementCloseButton;

    [Header("Privacy Panel")]
    [SerializeField] private GameObject privacyPanel;
    [SerializeField] private Button privacyCloseButton;

    [Header("Message")]
    [SerializeField] private Text messageText;

    [Header("Agreement")]
    [SerializeField] private Button agreementButton;
    [SerializeField] private Button privacyButton;

    [Header("Error Panel")]
    [SerializeField] private Text errorText;

    /// <summary>
    /// PlayerPrefs key holding 1 if the toggle was last on and 0 otherwise. InitializeUI reads it
    /// and OnAgreementToggleChanged writes it.
    /// </summary>
    private const string AGREEMENT_KEY = "HasAgreedToTerms";
    private GameObject loginWorld;

    /// <summary>
    /// Handle of the pending hide timer, so a new error can restart the delay.
    /// </summary>
    private Coroutine errorCoroutine;
    [Header("Settings")]
    [SerializeField] private float errorShowTime = 0.5f;

    /// <summary>
    /// Set just before the network request and cleared in OnLoginCallback, so clicks while a
    /// request is pending are ignored.
    /// </summary>
    private bool isLoggingIn = false;

    private void Start()
    {
        var transform = this.transform;

        // 确保有 CanvasGroup 组件
        if (GetComponent<CanvasGroup>() == null)
        {
            gameObject.AddComponent<CanvasGroup>();
        }

        InitializeUI();
        LoadSavedLoginInfo();

        // 初始化时隐藏错误面板
        if (errorText != null)
        {
            errorText.gameObject.SetActive(false);
        }
    }

    private void InitializeUI()
    {
        if (agreementToggle != null)
        {
            // RemoveAllListeners clears only listeners added from code, so running this again adds
            // no duplicates. Listeners set in the Inspector stay.
            agreementToggle.onValueChanged.RemoveAllListeners();
            agreementToggle.interactable = true;

            // 区分背景图和选中图
            Image checkmarkImage = null;
            Image backgroundImage = null;

            // 需要手动遍历子节点来区分
            foreach (Transform child in agreementToggle.transform)
            {
                if (child.name.Contains("Background"))
                {
                    backgroundImage = child.GetComponent<Image>();
                    // 获取选中标记
                    Transform checkmark = child.Find("Checkmark");
                    if (checkmark != null)
                    {
                        checkmarkImage = checkmark.GetComponent<Image>();
                    }
                }
            }

            // 只让背景响应点击
            if (backgroundImage != null)
            {
                agreementToggle.targetGraphic = backgroundImage;
                backgroundImage.raycastTarget = true;
            }

            // 确保选中标记不响应点击但能显示选中状态
            if (checkmarkImage != null)
            {
                agreementToggle.graphic = checkmarkImage;
                checkmarkImage.raycastTarget = false;
            }

            // 禁用其他所有Image的raycastTarget
            Image[] allImages = agreementToggle.GetComponentsInChildren<Image>();
            foreach (var img in allImages)
            {
                if (img != backgroundImage && img != checkmarkImage)
                {
                    img.raycastTarget = false;
                }
            }

            // Two listeners run: the first saves the state, and the second shows or hides the
            // checkmark object to match.
            agreementToggle.onValueChanged.AddListener(OnAgreementToggleChanged);
            agreementToggle.onValueChanged.AddListener((isOn) => {
                // 直接只控制选中图片
            
                if (checkmarkImage != null)
                {
                    checkmarkImage.gameObject.SetActive(isOn);
                }
            });

            // 初始化时恢复保存的同意状态
            bool savedState = PlayerPrefs.GetInt(AGREEMENT_KEY, 0) == 1;
            // The isOn setter fires onValueChanged only when the value changes. The explicit
            // SetActive below therefore covers the case where the saved state equals the current
            // one and no event fires.
            agreementToggle.isOn = savedState;

            if (checkmarkImage != null)
            {
                checkmarkImage.gameObject.SetActive(savedState);
            }
        }

        if (loginButton != null)
        {
            loginButton.onClick.RemoveAllListeners();
            loginButton.onClick.AddListener(OnLoginClick);
        }

        if (serviceButton != null)
        {
            serviceButton.onClick.RemoveAllListeners();
            serviceButton.onClick.AddListener(() => ShowPanel(servicePanel));
        }

        if (serviceCloseButton != null)
        {
            serviceCloseButton.onClick.RemoveAllListeners();
            serviceCloseButton.onClick.AddListener(() => HidePanel(servicePanel));
        }

        if (agreementButton != null)
        {
            agreementButton.onClick.RemoveAllListeners();
            agreementButton.onClick.AddListener(() => ShowPanel(agreementPanel));
        }

        if (agreementCloseButton != null)
        {
            agreementCloseButton.onClick.RemoveAllListeners();
            agreementCloseButton.onClick.AddListener(() => HidePanel(agreementPanel));
        }

        if (privacyButton != null)
        {
            privacyButton.onClick.RemoveAllListeners();
            privacyButton.onClick.AddListener(() => ShowPanel(privacyPanel));
        }

        if (privacyCloseButton != null)
        {
            privacyCloseButton.onClick.RemoveAllListeners();
            privacyCloseButton.onClick.AddListener(() => HidePanel(privacyPanel));
        }

        if (exitButton != null)
        {
            exitButton.onClick.RemoveAllListeners();
            exitButton.onClick.AddListener(OnExitClick);
        }

        if (errorText != null)
        {
            errorText.gameObject.SetActive(false);
        }
    }



    private void HideAllPanels()
    {
        servicePanel?.SetActive(false);
        agreementPanel?.SetActive(false);
        privacyPanel?.SetActive(false);
    }



    private void LoadSavedLoginInfo()
    {
        // A null result means nothing is saved, and the fields keep their current text.
        var savedInfo = TrUserPrefs.GetLoginInfo();
        if (savedInfo != null)
        {
            accountInput.text = savedInfo.username;
            passwordInput.text = savedInfo.password;
        }
    }

    private void OnLoginClick()
    {
        // 防止重复调用
        if (isLoggingIn) return;

       

        // Without a toggle, login stops before any field is checked.
        if (agreementToggle == null)
        {
            Debug.LogError("Agreement Toggle is null!");
            return;
        }

        var isAgreed = agreementToggle.isOn;

        // Only the first failing check's message is shown. For example, an empty account with the
        // box unticked reports just the missing account.
        if (string.IsNullOrEmpty(accountInput.text))
        {
            ShowError("请输入账号");
            return;
        }

        if (string.IsNullOrEmpty(passwordInput.text))
        {
            ShowError("请输入密码");
            return;
        }

        if (!isAgreed)
        {
            ShowError("请先阅读并同意用户协议和隐私政策");
            return;
        }

        // 设置登录状态
        isLoggingIn = true;
        // The lock is lifted at the top of OnLoginCallback, whatever the outcome.
        loginButton.interactable = false;

        TrNetworkManager.Instance.Login(accountInput.text, passwordInput.text, OnLoginCallback);
    }

    private void OnLoginCallback(bool success, string message)
    {
        // 重置登录状态
        isLoggingIn = false;
        loginButton.interactable = true;

        if (success)
        {
            try
            {
                // A missing user manager is reported the same way as missing user data.
                var userData = TrUserManager.Instance?.CurrentUser;
                if (userData == null)
                {
                    ShowError("获取用户数据失败");
                    return;
                }

                // 验证时间 - 先检查系统时间是否异常
                if (!TrUserManager.Instance.IsCurrentTimeValid())
                {
                    ShowError("检测到系统时间异常，请校准系统时间后重试");
                    return;
                }

                var expireTime = userData.GetExpireTime();
                var currentTime = TrProject.Utils.TrTimeUtil.GetBeijingTime();

                // Strict comparison: an account whose expiry equals the current time is still
                // accepted.
                if (expireTime < currentTime)
                {
                    ShowError("账号已过期，请联系客服续费");
                    return;
                }

                // 保存登录信息
                TrUserPrefs.SaveLoginInfo(accountInput.text, passwordInput.text);

                // 登录成功后的处理
                if (TrGameManager.Instance != null)
                {
                    TrGameManager.Instance.OnLoginSuccess();
                }
            }
            catch (Exception)
            {
                // Any exception on the success path becomes this generic message, and the
                // exception's details are not shown.
                ShowError("登录失败，请稍后重试");
            }
        }
        else
        {
            // The network manager's message is shown exactly as it is given.
            ShowError(message);
        }
    }

    private void ShowError(string message)
    {
        if (errorText != null)
        {
            // 停止之前的协程
            if (errorCoroutine != null)
            {
                // Stops the previous timer from hiding the new message early. For example, with
                // 0.5 seconds, errors at 0 and 0.3 would otherwise leave the second visible for
                // only 0.2 seconds.
                StopCoroutine(errorCoroutine);
            }

            errorText.text = message;
            errorText.gameObject.SetActive(true);

            // 启动新的协程来隐藏错误信息
            errorCoroutine = StartCoroutine(HideErrorAfterDelay());
        }
    }

    private IEnumerator HideErrorAfterDelay()
    {
        yield return new WaitForSeconds(errorShowTime);

        if (errorText != null)
        {
            errorText.gameObject.SetActive(false);
        }

        // Cleared so the next ShowError does not try to stop a coroutine that has already
        // finished.
        errorCoroutine = null;
    }

    private void ShowPanel(GameObject panel)
    {
        if (panel != null)
        {
            // Closing every panel first means at most one of the service, agreement and privacy
            // panels is open.
            HideAllPanels(); // 先关闭所有面板
            panel.SetActive(true);
        }
    }

    private void HidePanel(GameObject panel)
    {
        if (panel != null)
        {
            panel.SetActive(false);
        }
    }

    private void ShowMessage(string text)
    {
        if (messageText != null)
        {
            messageText.text = text;
            messageText.gameObject.SetActive(true);
            // Cancelling the pending hide restarts the 2-second countdown for each new message.
            CancelInvoke("HideMessage");
            Invoke("HideMessage", 2f);
        }
    }

    private void HideMessage()
    {
        if (messageText != null)
        {
            messageText.gameObject.SetActive(false);
        }
    }

    private void OnExitClick()
    {
        // Application.Quit has no effect when running in the Unity Editor.
        Application.Quit();
    }

    private void OnAgreementToggleChanged(bool isOn)
    {


        if (isOn)
        {
            PlayerPrefs.SetInt(AGREEMENT_KEY, 1);
            PlayerPrefs.Save();
        }
        else
        {
            PlayerPrefs.SetInt(AGREEMENT_KEY, 0);
            PlayerPrefs.Save();
        }
    }

    [Obsolete("离线登录逻辑已移至TrGameManager统一处理")]
    private void TryOfflineLogin()
    {
        Debug.Log("[TrLoginUIController] TryOfflineLogin已废弃，由TrGameManager处理");
    }

    /// <summary>
    /// Builds the hierarchy path from the root down. For example, Btn under Panel under Canvas
    /// gives Canvas/Panel/Btn.
    /// </summary>
    private string GetObjectPath(Transform transform)
    {
        string path = transform.name;
        Transform current = transform.parent;
        while (current != null)
        {
            path = current.name + "/" + path;
            current = current.parent;
        }
        return path;
    }

    [Obsolete("登录成功逻辑已移至TrGameManager统一处理")]
    private void OnLoginSuccess()
    {
        Debug.Log("[TrLoginUIController] OnLoginSuccess已废弃，由TrGameManager处理");
    }
}
