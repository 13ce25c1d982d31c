/*
 * Shows a title and message without a fade and keeps a callback that the OK button runs once,
 * after the panel is hidden.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 提示弹窗：标题、内容和一个确定按钮
/// </summary>
public class dspPopUpPanel : dspShowHidable
{
    [SerializeField] private Text _titleText;
    [SerializeField] private Text _messageText;

    // 点确定后执行的回调
    private Action _onClose;

    /// <summary>
    /// 显示一条提示，点确定后关闭并执行回调
    /// </summary>
    public void ShowAsInfo(string title, string message, Action onClose)
    {
        _titleText.text = title;
        _messageText.text = message;
        _onClose = onClose;
        Show(true, null);
    }

    /// <summary>
    /// 确定按钮
    /// </summary>
    public void OnClickOk()
    {
        Hide();
        var onClose = _onClose;
        // Clearing first means a callback that calls ShowAsInfo again keeps its new callback, and
        // a repeated click runs nothing.
        _onClose = null;
        onClose?.Invoke();
    }
}
