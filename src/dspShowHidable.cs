/*
 * Shows a panel by activating it, then either sets its CanvasGroup fully opaque or fades it in,
 * and calls onShown when it is fully visible. Hiding deactivates the panel and stops any fade.
 * OnShow lets subclasses refresh their content on each show.
 */
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// 可显示/隐藏的面板基类（dsp 与 teltavan 模板的面板共用）
/// 显示时可以用 CanvasGroup 淡入，淡入完成后执行回调
/// </summary>
public class dspShowHidable : MonoBehaviour
{
    /// <summary>
    /// 淡入速度：每秒完成的次数（1 即 1 秒淡入）
    /// </summary>
    public float Speed { get; set; } = 5f;

    /// <summary>
    /// 是否正在显示
    /// </summary>
    public bool Showing => gameObject.activeSelf;

    public void Show()
    {
        Show(false, null);
    }

    public void Show(bool animate, Action onShown)
    {
        gameObject.SetActive(true);
        OnShow();
        // Stops an earlier fade, so two fades never compete over alpha or run two callbacks.
        StopAllCoroutines();
        if (animate && Speed > 0f)
        {
            StartCoroutine(FadeIn(onShown));
        }
        else
        {
            Group.alpha = 1f;
            onShown?.Invoke();
        }
    }

    public void Hide()
    {
        StopAllCoroutines();
        gameObject.SetActive(false);
    }

    /// <summary>
    /// 每次显示时调用，派生类在这里刷新内容
    /// </summary>
    protected virtual void OnShow() { }

    private CanvasGroup Group
    {
        get
        {
            var group = GetComponent<CanvasGroup>();
            // Adds a CanvasGroup the first time one is needed on a panel that has none.
            return group != null ? group : gameObject.AddComponent<CanvasGroup>();
        }
    }

    private IEnumerator FadeIn(Action onShown)
    {
        // 按不受时间缩放影响的时间淡入
        for (float t = 0f; t < 1f; t += Time.unscaledDeltaTime * Speed)
        {
            Group.alpha = t;
            yield return null;
        }
        Group.alpha = 1f;
        onShown?.Invoke();
    }
}
