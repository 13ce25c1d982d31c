/*
 * Shows the tracker's max distance as a rounded integer and rewrites the text only when that
 * integer changes. The air hint shows while both wheels last reported being off the ground.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 游戏界面 - 显示行驶距离；两个车轮都离地时显示腾空提示
/// </summary>
public class phUIManager : MonoBehaviour
{
    public static phUIManager instance;

    [SerializeField] private Text distanceText;     // 距离
    [SerializeField] private GameObject airText;    // 腾空提示

    /// <summary>
    /// Starting at -1 makes the first Update always write the text, even when the distance rounds
    /// to 0.
    /// </summary>
    private int shownDistance = -1;
    private bool backInAir;
    private bool forwardInAir;

    private void Awake()
    {
        instance = this;
    }

    private void Update()
    {
        // 距离的整数变化时才刷新文字
        if (phScoreTracker.instance != null && Mathf.RoundToInt(phScoreTracker.instance.GetMaxDistance()) != shownDistance)
            ForceUpdateDistanceDisplay(phScoreTracker.instance.GetMaxDistance());
    }

    // 立即刷新距离（重新开始时清零用）
    public void ForceUpdateDistanceDisplay(float distance)
    {
        shownDistance = Mathf.RoundToInt(distance);
        if (distanceText != null)
            distanceText.text = $"距离: {shownDistance}";
    }

    // inAir：车轮离开可骑行的地面为true，落地为false
    public void SetWheelState(phWheel wheel, bool inAir)
    {
        // Any wheel that is not Back counts as Forward.
        if (wheel == phWheel.Back) backInAir = inAir;
        else forwardInAir = inAir;
        if (airText != null)
            airText.SetActive(backInAir && forwardInAir);
    }
}
