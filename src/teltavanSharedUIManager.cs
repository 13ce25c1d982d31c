/*
 * Exposes the persistent singleton's two serialized panels, loading and pop-up, through static
 * accessors.
 */
using UnityEngine;

public class teltavanSharedUIManager : teltavanSingleton<teltavanSharedUIManager>
{
    [SerializeField] private teltavanLoadingPanel _loadingPanel;
    [SerializeField] private teltavanPopUpPanel _popUpPanel;
    
    public static teltavanPopUpPanel PopUpPanel => Instance._popUpPanel;
    /// <summary>
    /// Uses a null-conditional, so this returns null instead of throwing when no instance exists
    /// yet.
    /// </summary>
    public static teltavanLoadingPanel LoadingPanel => Instance?._loadingPanel;
}
