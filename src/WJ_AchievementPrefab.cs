/*
 * Displays one achievement line and removes itself after displayTime seconds.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 成就提示：显示一行文字，displayTime 秒（游戏时间）后自行销毁；
/// 游戏结束时时间暂停，由 WJ_GameManager 的5秒安全清理兜底。
/// </summary>
public class WJ_AchievementPrefab : MonoBehaviour
{
    public Text achievementText;
    public float displayTime = 2f;

    private void Start()
    {
        // The countdown begins in Start, so text set right after Instantiate is shown for the full
        // time.
        Destroy(gameObject, displayTime);
    }

    public void SetAchievementText(string text)
    {
        if (achievementText == null)
        {
            achievementText = GetComponentInChildren<Text>();
        }
        if (achievementText != null)
        {
            achievementText.text = text;
        }
    }
}
