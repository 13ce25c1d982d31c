using UnityEngine;

/// <summary>
/// 共享 UI 管理器：管理可以在所有场景中共享的 UI 面板（如弹窗、加载界面等）
/// </summary>
public class dspSharedUIManager : dspSingleton<dspSharedUIManager>
{
    [SerializeField]
    private dspLoadingPanel _loadingPanel;
    
    [SerializeField]
    private dspPopUpPanel _popUpPanel;

    [SerializeField]
    private dspPausePanel _pausePanel;
    
    // 禁用自动创建实例
    static dspSharedUIManager()
    {
        // Auto-creation is off, so the panel accessors below return null when the scene has no
        // manager, and callers must check for null.
        SetAutoCreation(false);
    }
    
    /// <summary>
    /// 共享 UI 管理器不跨场景持久化
    /// </summary>
    protected override bool PersistAcrossScenes => false;

    /// <summary>
    /// 获取加载面板
    /// </summary>
    public static dspLoadingPanel LoadingPanel
    {
        get
        {
            return Instance?._loadingPanel;
        }
    }
    
    /// <summary>
    /// 获取提示弹窗面板
    /// </summary>
    public static dspPopUpPanel PopUpPanel
    {
        get
        {
            return Instance?._popUpPanel;
        }
    }
    
    /// <summary>
    /// 获取暂停界面
    /// </summary>
    public static dspPausePanel PausePanel
    {
        get
        {
            return Instance?._pausePanel;
        }
    }
}
