/*
 * Switches MainScene between the login panel and the main UI. In Start it reads and clears the
 * return flag in PlayerPrefs, and if the player is returning with no user in memory it restores
 * the user saved offline. It shows the main UI only for a logged-in user whose expiry time is not
 * earlier than the Beijing time from TrTimeUtil; otherwise it shows login. When a login succeeds,
 * OnLoginSuccess saves the user, sets up panel settings, growth data and the upload of pending
 * training records, and then raises OnUserDataInitialized.
 */
using System;
using UnityEngine;
using TrProject.Data;
using TrProject.Managers;
using TrProject.Utils;

/// <summary>
/// MainScene 的游戏管理器：在登录界面与主界面之间切换，登录后初始化各系统
/// 从游戏返回时（TrReturnButton 写入 IsReturningFlag、LoginState）直接恢复已登录用户，不再重新登录
/// </summary>
public class TrGameManager : MonoBehaviour
{
    public enum GameState
    {
        Login,
        Main
    }

    public static TrGameManager Instance { get; private set; }

    /// <summary>
    /// 登录成功、用户数据就绪时触发
    /// </summary>
    public static event Action OnUserDataInitialized;

    [SerializeField] private GameObject loginPanel;
    [SerializeField] private GameObject mainScene;

    /// <summary>
    /// 主界面根对象
    /// </summary>
    public GameObject MainScene => mainScene;

    public GameState CurrentState { get; private set; } = GameState.Login;

    private void Awake()
    {
        // There is no duplicate check, so each new Awake overwrites Instance.
        Instance = this;
        TrErrorHandler.Initialize();
        TrScreenAdapter.InitializeScreenSettings();
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }

    private void Start()
    {
        // Both keys must match: the flag must equal 1 and the login state must be the string
        // LoggedIn.
        bool returning = PlayerPrefs.GetInt("IsReturningFlag", 0) == 1 && PlayerPrefs.GetString("LoginState", "") == "LoggedIn";
        // The flag is deleted and saved at once, so a later start of this scene does not treat the
        // user as returning.
        PlayerPrefs.DeleteKey("IsReturningFlag");
        PlayerPrefs.Save();

        // 从游戏返回且会话已不在内存中时，恢复离线保存的用户
        if (returning && TrUserManager.Instance.CurrentUser == null)
        {
            UserData savedUser = TrOfflineManager.Instance.LoadOfflineUserData();
            if (savedUser != null)
            {
                // TrNetworkManager passes the session cookie in this second argument; here it is
                // empty, so only the user data is restored.
                TrUserManager.Instance.SetUser(savedUser, "");
            }
        }

        // 已登录且未过期的用户直接进入主界面；到期检查与登录时相同
        UserData user = TrUserManager.Instance.CurrentUser;
        // The short-circuit && runs the expiry check only after IsUserLoggedIn returns true.
        if (TrUserManager.Instance.IsUserLoggedIn() && user.GetExpireTime() >= TrTimeUtil.GetBeijingTime())
        {
            ShowMain();
            // 面板的每日时间以服务器为准
            if (TrPanelTrainingManager.Instance != null)
            {
                TrPanelTrainingManager.Instance.RefreshPanelSettingsFromServer();
            }
        }
        else
        {
            ShowLogin();
        }

        if (TrUpdateManager.Instance != null)
        {
            TrUpdateManager.Instance.CheckForUpdates();
        }
    }

    /// <summary>
    /// 登录成功：进入主界面，初始化面板设置与成长数据，上传待同步的训练记录，通知用户数据就绪
    /// </summary>
    public void OnLoginSuccess()
    {
        UserData user = TrUserManager.Instance.CurrentUser;
        ShowMain();
        TrUserManager.Instance.SaveUserInfo();

        if (TrPanelTrainingManager.Instance != null)
        {
            // Passes null when there is no current user.
            TrPanelTrainingManager.Instance.InitializePanelSettings(user?.panel_settings);
        }
        if (TrGrowthManager.Instance != null)
        {
            TrGrowthManager.Instance.OnUserLogin();
        }
        if (TrTrainingManager.Instance != null)
        {
            TrTrainingManager.Instance.SyncPendingRecords();
        }

        OnUserDataInitialized?.Invoke();
    }

    private void ShowLogin()
    {
        CurrentState = GameState.Login;
        if (mainScene != null) mainScene.SetActive(false);
        if (loginPanel != null) loginPanel.SetActive(true);
    }

    private void ShowMain()
    {
        CurrentState = GameState.Main;
        if (loginPanel != null) loginPanel.SetActive(false);
        if (mainScene != null) mainScene.SetActive(true);
    }
}
