/*
 * Shows a tip panel as soon as the scene starts and hides it after displayDuration seconds, either
 * by fading a CanvasGroup's alpha to 0 or by deactivating the panel at once. InitializeTipPanel
 * must run first: it disables the component when no panel is set, and it adds the CanvasGroup that
 * the fade paths test for. HideTip and ShowTipManually rerun the same cycle on demand, sharing
 * tipShown and the coroutines with the automatic path.
 */
using UnityEngine;
using System.Collections;

public class GameTipManager : MonoBehaviour
{
    [Header("提示面板设置")]
    public GameObject tipPanel;
    public float displayDuration = 1.5f;

    [Header("可选设置")]
    public bool fadeOut = true;
    public float fadeOutDuration = 0.5f;

    private CanvasGroup canvasGroup;
    /// <summary>
    /// Guards ShowTip so that a tip starts only one auto-hide; ShowTipManually clears it to allow
    /// another.
    /// </summary>
    private bool tipShown = false;

    void Start()
    {
        InitializeTipPanel();
        ShowTip();
    }

    void InitializeTipPanel()
    {
        if (tipPanel == null)
        {
            Debug.LogWarning("GameTipManager: 提示面板未设置，请在Inspector中拖入面板对象");
            this.enabled = false;
            return;
        }

        // 如果需要淡出效果，确保有CanvasGroup
        if (fadeOut)
        {
            canvasGroup = tipPanel.GetComponent<CanvasGroup>();
            if (canvasGroup == null)
            {
                canvasGroup = tipPanel.AddComponent<CanvasGroup>();
            }
            canvasGroup.alpha = 1f;
        }

        // 确保初始状态是显示的
        tipPanel.SetActive(true);
    }

    void ShowTip()
    {
        if (tipShown || tipPanel == null)
            return;

        tipShown = true;
        tipPanel.SetActive(true);

        // 启动自动关闭协程
        StartCoroutine(HideTipAfterDelay());
    }

    IEnumerator HideTipAfterDelay()
    {
        // This is scaled time, so with Time.timeScale at 0 the wait never ends and the panel stays
        // up.
        yield return new WaitForSeconds(displayDuration);

        if (fadeOut && canvasGroup != null)
        {
            // 执行淡出效果
            yield return StartCoroutine(FadeOutPanel());
        }
        else
        {
            // 直接关闭
            tipPanel.SetActive(false);
        }
    }

    IEnumerator FadeOutPanel()
    {
        float startAlpha = canvasGroup.alpha;
        float elapsedTime = 0f;

        // Example: from alpha 1 with a 0.5 s fade and 0.1 s frames, alpha goes 0.8, 0.6, 0.4, 0.2,
        // 0. A fadeOutDuration of 0 or less skips the loop and sets alpha to 0 at once.
        while (elapsedTime < fadeOutDuration)
        {
            elapsedTime += Time.deltaTime;
            float alpha = Mathf.Lerp(startAlpha, 0f, elapsedTime / fadeOutDuration);
            canvasGroup.alpha = alpha;
            yield return null;
        }

        canvasGroup.alpha = 0f;
        tipPanel.SetActive(false);
    }

    // 公共方法：手动关闭面板
    public void HideTip()
    {
        if (tipShown && tipPanel != null)
        {
            StopAllCoroutines(); // 停止自动关闭协程
            
            // StopAllCoroutines also halts a fade that is already running, and the new fade starts
            // from the current alpha rather than from 1.
            if (fadeOut && canvasGroup != null)
            {
                StartCoroutine(FadeOutPanel());
            }
            else
            {
                tipPanel.SetActive(false);
            }
        }
    }

    // 公共方法：手动显示面板
    public void ShowTipManually()
    {
        if (tipPanel != null)
        {
            tipShown = false;
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
            }
            ShowTip();
        }
    }
    
    void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理组件引用
        tipPanel = null;
        canvasGroup = null;
    }
}
