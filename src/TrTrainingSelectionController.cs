/*
 * Wires each training button to open the panel at the same index and keeps at most one of those
 * panels active. SetActivePanel is the single place that records currentPanelIndex and toggles
 * panels; ShowTrainingSelection passes -1 to close them all. Daily-time masks are refreshed by
 * handing off to a TrPanelMaskController found in the scene.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 训练选择面板：七个训练项目按钮，点击打开对应的训练面板
/// trainingPanels 的顺序与 TrMainUIController.trainingPanels 一致
/// </summary>
public class TrTrainingSelectionController : MonoBehaviour
{
    [SerializeField] private GameObject[] trainingPanels;
    [SerializeField] private Button[] trainingButtons;

    private int currentPanelIndex = -1;

    private void Start()
    {
        if (trainingButtons == null)
        {
            return;
        }
        for (int i = 0; i < trainingButtons.Length; i++)
        {
            // The loop counter is copied so each listener keeps its own index. Capturing i
            // directly would give every listener the final value trainingButtons.Length, not the
            // index of its own button.
            int index = i;
            if (trainingButtons[i] != null)
            {
                trainingButtons[i].onClick.AddListener(() => OnTrainingButtonClick(index));
            }
        }
    }

    /// <summary>
    /// 显示训练选择面板，关闭已打开的训练面板
    /// </summary>
    public void ShowTrainingSelection()
    {
        gameObject.SetActive(true);
        SetActivePanel(-1);
    }

    /// <summary>
    /// 打开第 panelIndex 个训练面板
    /// </summary>
    public void OnTrainingButtonClick(int panelIndex)
    {
        if (trainingPanels == null || panelIndex < 0 || panelIndex >= trainingPanels.Length)
        {
            return;
        }
        SetActivePanel(panelIndex);
    }

    /// <summary>
    /// 当前打开的训练面板名称；没有打开时为 null
    /// </summary>
    public string GetCurrentActivePanelName()
    {
        // activeSelf is checked because a panel may have been hidden elsewhere after it was
        // opened.
        if (currentPanelIndex >= 0 && trainingPanels[currentPanelIndex] != null && trainingPanels[currentPanelIndex].activeSelf)
        {
            return trainingPanels[currentPanelIndex].name;
        }
        return null;
    }

    /// <summary>
    /// 刷新各训练面板的每日时间状态（遮罩）
    /// </summary>
    public void RefreshDailyTrainingUI()
    {
        TrPanelMaskController maskController = FindObjectOfType<TrPanelMaskController>();
        if (maskController != null)
        {
            maskController.CheckAllPanelsStatus();
        }
    }

    private void SetActivePanel(int index)
    {
        currentPanelIndex = index;
        if (trainingPanels == null)
        {
            return;
        }
        for (int i = 0; i < trainingPanels.Length; i++)
        {
            if (trainingPanels[i] != null)
            {
                // With index -1 no i matches, so every panel is turned off.
                trainingPanels[i].SetActive(i == index);
            }
        }
    }
}
