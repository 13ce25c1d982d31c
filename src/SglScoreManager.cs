/*
 * Forwards score values to SglUIManager, finding one in the scene at Start if none is assigned.
 * Every call does nothing while no UI manager is set. It keeps no score of its own, so ResetScore
 * only displays zero.
 */
using UnityEngine;

/// <summary>
/// 分数管理器
/// 把游戏管理器算出的分数交给UI显示，并弹出本次得分
/// </summary>
public class SglScoreManager : MonoBehaviour
{
    [Header("管理器引用")]
    public SglUIManager uiManager;

    private void Start()
    {
        if (uiManager == null)
            uiManager = FindObjectOfType<SglUIManager>();
    }

    /// <summary>
    /// 分数归零
    /// </summary>
    public void ResetScore()
    {
        UpdateScore(0);
    }

    /// <summary>
    /// 显示当前总分
    /// </summary>
    public void UpdateScore(int score)
    {
        if (uiManager != null)
        {
            uiManager.UpdateScoreDisplay(score);
        }
    }

    /// <summary>
    /// 弹出本次得分提示
    /// </summary>
    public void ShowScorePopup(int score, Vector3 position)
    {
        if (uiManager != null)
        {
            uiManager.ShowScorePopup(score, position);
        }
    }
}
