/*
 * Fills one row of the training record list from three preformatted strings; a Text slot left
 * unassigned is skipped rather than causing an error.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 训练记录列表中的一行：日期、项目、时长
/// </summary>
public class TrTrainingRecordItem : MonoBehaviour
{
    [SerializeField] private Text dateText;
    [SerializeField] private Text projectText;
    [SerializeField] private Text durationText;

    public void SetData(string date, string projectNames, string duration)
    {
        if (dateText != null) dateText.text = date;
        if (projectText != null) projectText.text = projectNames;
        if (durationText != null) durationText.text = duration;
    }
}
