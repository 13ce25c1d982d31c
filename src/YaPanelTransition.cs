/*
 * Fades UI panels in and out by animating CanvasGroup alpha over transitionDuration seconds in
 * coroutines. A fade-in activates its panel first; a fade-out deactivates its panel once it
 * reaches 0. One fade-in and one fade-out can run at a time, and starting another of the same kind
 * stops the previous one, even on a different panel. The two transition methods swap between the
 * game and rest panels, starting the incoming one from fully transparent.
 */
using UnityEngine;
using System.Collections;

public class YaPanelTransition : MonoBehaviour
{
    [Header("过渡设置")]
    public float transitionDuration = 0.5f;
    
    [Header("面板引用")]
    public CanvasGroup gamePanel;
    public CanvasGroup restPanel;
    
    /// <summary>
    /// A fade-out stopped here never runs its completion callback, so its panel stays active at
    /// whatever alpha it had reached.
    /// </summary>
    private Coroutine fadeInCoroutine;
    private Coroutine fadeOutCoroutine;
    
    public void FadeInPanel(CanvasGroup panel)
    {
        if (panel == null) return;
        
        panel.gameObject.SetActive(true);
        
        if (fadeInCoroutine != null)
            StopCoroutine(fadeInCoroutine);
            
        // The fade starts from the current alpha, so a panel already at 1 appears at once with no
        // visible fade.
        fadeInCoroutine = StartCoroutine(FadeCanvasGroup(panel, panel.alpha, 1f, transitionDuration));
    }
    
    public void FadeOutPanel(CanvasGroup panel)
    {
        if (panel == null) return;
        
        if (fadeOutCoroutine != null)
            StopCoroutine(fadeOutCoroutine);
            
        fadeOutCoroutine = StartCoroutine(FadeCanvasGroup(panel, panel.alpha, 0f, transitionDuration, 
            () => panel.gameObject.SetActive(false)));
    }
    
    public void TransitionToRestPanel()
    {
        // 确保休息面板已激活并显示
        if (restPanel != null)
        {
            // 先将休息面板设为完全透明，准备渐入
            restPanel.alpha = 0f;
            restPanel.gameObject.SetActive(true);
        }
        
        // 淡出游戏面板
        if (gamePanel != null)
        {
            FadeOutPanel(gamePanel);
        }
        
        // 淡入休息面板
        if (restPanel != null)
        {
            FadeInPanel(restPanel);
        }
    }
    
    public void TransitionToGamePanel()
    {
        Debug.Log("切换到游戏面板");
        
        // 确保游戏面板已激活并显示
        if (gamePanel != null)
        {
            // 先将游戏面板设为完全透明，准备渐入
            gamePanel.alpha = 0f;
            gamePanel.gameObject.SetActive(true);
        }
        
        // 淡出休息面板
        if (restPanel != null)
        {
            FadeOutPanel(restPanel);
        }
        
        // 淡入游戏面板
        if (gamePanel != null)
        {
            FadeInPanel(gamePanel);
        }
    }
    
    private IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float startAlpha, float endAlpha, float duration, System.Action onComplete = null)
    {
        if (canvasGroup == null) yield break;
        
        float elapsedTime = 0f;
        
        // Alpha moves linearly with elapsed/duration; 0.5 s at 60 fps takes about 30 frames. A
        // duration of 0 or less skips the loop and sets endAlpha at once, so a fade-out's callback
        // runs during the call that started it.
        while (elapsedTime < duration)
        {
            // 检查Canvas Group是否仍然有效
            if (canvasGroup != null)
            {
                canvasGroup.alpha = Mathf.Lerp(startAlpha, endAlpha, elapsedTime / duration);
            }
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 确保Canvas Group仍然有效再设置最终透明度
        if (canvasGroup != null)
        {
            // The loop exits before elapsed reaches duration, so this assignment is what lands
            // alpha exactly on endAlpha.
            canvasGroup.alpha = endAlpha;
        }
        
        if (onComplete != null)
            onComplete();
    }
}
