/*
 * Plays scale, fade, icon-swap and pulse animations on UI objects as coroutines run by one shared
 * instance. Other scripts reach it through Instance. Each public call first stops any coroutine
 * already running for the same button, GameObject or Image, then starts a new one and records it
 * in a per-target dictionary. Button and icon runs also store the target's resting scale and color
 * until a run finishes, so an interrupted run restarts from the true resting state. Pulses run
 * until a marker component on the target is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class KsUIAnimator : MonoBehaviour
{
    // 单例引用
    public static KsUIAnimator Instance { get; private set; }
    
    [Header("按钮动画设置")]
    [SerializeField] private float buttonClickScale = 0.9f;
    [SerializeField] private float buttonAnimDuration = 0.1f;
    
    [Header("淡入淡出设置")]
    [SerializeField] private float fadeInDuration = 0.25f;
    [SerializeField] private float fadeOutDuration = 0.25f;
    
    // 缓存常用的重复使用的动画实例
    private WaitForSeconds buttonAnimHalfDuration; // 缓存常用的WaitForSeconds实例
    /// <summary>
    /// Maps a duration in seconds to one reusable WaitForSeconds; GetCachedWaitTime adds entries on
    /// demand.
    /// </summary>
    private Dictionary<float, WaitForSeconds> cachedWaitTimes = new Dictionary<float, WaitForSeconds>();
    
    // 对象池 - 用于重复使用的脉冲效果组件
    private List<KsPulseEffect> pulseEffectPool = new List<KsPulseEffect>();
    
    // 正在运行的动画及其原始状态
    private Dictionary<Transform, Coroutine> buttonClickRoutines = new Dictionary<Transform, Coroutine>();
    /// <summary>
    /// Holds a button's resting scale only while its click animation is running; AnimateButtonClick
    /// removes the entry on completion.
    /// </summary>
    private Dictionary<Transform, Vector3> buttonOriginalScales = new Dictionary<Transform, Vector3>();
    /// <summary>
    /// Records the latest fade coroutine per GameObject so FadeIn and FadeOut can stop each other
    /// before starting.
    /// </summary>
    private Dictionary<GameObject, Coroutine> fadeRoutines = new Dictionary<GameObject, Coroutine>();
    /// <summary>
    /// Latest icon-swap coroutine per Image, used by SwitchIconWithAnimation to stop a swap that is
    /// still running.
    /// </summary>
    private Dictionary<Image, Coroutine> iconSwitchRoutines = new Dictionary<Image, Coroutine>();
    /// <summary>
    /// Together with iconOriginalScales, keeps the pre-animation color and scale of an Image while
    /// a swap is running.
    /// </summary>
    private Dictionary<Image, Color> iconOriginalColors = new Dictionary<Image, Color>();
    private Dictionary<Image, Vector3> iconOriginalScales = new Dictionary<Image, Vector3>();
    
    /// <summary>
    /// Keeps the first instance as the singleton; later ones remove themselves.
    /// </summary>
    private void Awake()
    {
        // 设置单例
        if (Instance == null)
        {
            Instance = this;
            InitializeCache();
        }
        else
        {
            // Destroy(this) removes only this component; its GameObject stays in the scene.
            Destroy(this);
        }
    }
    
    // 初始化常用动画对象的缓存
    private void InitializeCache()
    {
        // WaitForSeconds objects are built here because the serialized durations are loaded before
        // Awake runs.
        buttonAnimHalfDuration = new WaitForSeconds(buttonAnimDuration / 2);
        
        // 预缓存常用的时间间隔
        cachedWaitTimes[fadeInDuration] = new WaitForSeconds(fadeInDuration);
        // If fadeInDuration equals fadeOutDuration, this overwrites the same key, leaving one
        // entry.
        cachedWaitTimes[fadeOutDuration] = new WaitForSeconds(fadeOutDuration);
    }
    
    // 获取缓存的WaitForSeconds对象
    private WaitForSeconds GetCachedWaitTime(float duration)
    {
        // An unseen duration gets a new WaitForSeconds stored under that exact float key.
        if (!cachedWaitTimes.ContainsKey(duration))
        {
            cachedWaitTimes[duration] = new WaitForSeconds(duration);
        }
        return cachedWaitTimes[duration];
    }
    
    /// <summary>
    /// Clears the singleton only when this object is the one registered.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        cachedWaitTimes.Clear();
        pulseEffectPool.Clear();
    }
    
    /// <summary>
    /// 为按钮设置动画效果
    /// </summary>
    public void SetupButtonAnimation(Button button)
    {
        if (button == null) return;
        
        // Each call adds one more listener, so calling this twice for one button fires
        // PlayButtonClick twice per click.
        button.onClick.AddListener(() => PlayButtonClick(button.transform));
    }
    
    private void PlayButtonClick(Transform buttonTransform)
    {
        Coroutine running;
        // Restarting an unfinished press stops the old run first, so two coroutines never scale
        // the same transform.
        if (buttonClickRoutines.TryGetValue(buttonTransform, out running) && running != null)
        {
            StopCoroutine(running);
        }
        buttonClickRoutines[buttonTransform] = StartCoroutine(AnimateButtonClick(buttonTransform));
    }
    
    /// <summary>
    /// 按钮点击动画协程
    /// </summary>
    private IEnumerator AnimateButtonClick(Transform buttonTransform)
    {
        if (buttonTransform == null) yield break;
        
        Vector3 originalScale;
        // If a previous run was stopped mid-press, the stored scale is reused instead of the
        // current shrunken one, so repeated fast clicks do not shrink the button step by step.
        if (!buttonOriginalScales.TryGetValue(buttonTransform, out originalScale))
        {
            originalScale = buttonTransform.localScale;
            buttonOriginalScales[buttonTransform] = originalScale;
        }
        // The target is relative to the resting scale. A button at scale 1 with buttonClickScale
        // 0.9 shrinks to 0.9 and comes back.
        Vector3 targetScale = originalScale * buttonClickScale;
        
        // 按下动画
        float elapsedTime = 0;
        // Press and release each take half the duration; at the default 0.1 s that is 0.05 s each.
        float halfDuration = buttonAnimDuration * 0.5f; // 避免重复除法运算
        
        // t stays below 1 inside the loop, so the exact scale is assigned after the second loop; a
        // zero duration skips both loops.
        while (elapsedTime < halfDuration)
        {
            float t = elapsedTime / halfDuration;
            buttonTransform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 恢复动画
        elapsedTime = 0;
        while (elapsedTime < halfDuration)
        {
            float t = elapsedTime / halfDuration;
            buttonTransform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        buttonTransform.localScale = originalScale;
        // Dropping the entry makes the next click read the scale afresh, so a scale set elsewhere
        // between clicks is respected.
        buttonOriginalScales.Remove(buttonTransform);
    }
    
    /// <summary>
    /// 渐入效果
    /// </summary>
    public void FadeIn(GameObject target, float initialAlpha = 0f)
    {
        if (target == null) return;
        
        // The object is activated and its alpha is set before the fade starts, so it does not show
        // at full opacity for a frame.
        target.SetActive(true);
        CanvasGroup canvasGroup = GetOrAddCanvasGroup(target);
        canvasGroup.alpha = initialAlpha;
        
        // Stopping a running FadeOut here also skips its final SetActive(false), so the object
        // stays visible.
        StopRunningFade(target);
        fadeRoutines[target] = StartCoroutine(FadeCanvasGroup(canvasGroup, initialAlpha, 1f, fadeInDuration));
    }
    
    /// <summary>
    /// 渐出效果
    /// </summary>
    public void FadeOut(GameObject target)
    {
        if (target == null) return;
        
        CanvasGroup canvasGroup = GetOrAddCanvasGroup(target);
        StopRunningFade(target);
        // Fading from the current alpha means an interrupted fade-in reverses smoothly; from 0.6
        // it goes to 0 over the full 0.25 s.
        fadeRoutines[target] = StartCoroutine(FadeCanvasGroupAndDeactivate(canvasGroup, canvasGroup.alpha, 0f, fadeOutDuration, target));
    }
    
    private void StopRunningFade(GameObject target)
    {
        Coroutine running;
        // A missing entry or a null coroutine means there is nothing to stop.
        if (fadeRoutines.TryGetValue(target, out running) && running != null)
        {
            StopCoroutine(running);
        }
    }
    
    /// <summary>
    /// 获取或添加CanvasGroup组件
    /// </summary>
    private CanvasGroup GetOrAddCanvasGroup(GameObject target)
    {
        // Adding a CanvasGroup lets alpha apply to the object and all its children at once.
        CanvasGroup canvasGroup = target.GetComponent<CanvasGroup>();
        if (canvasGroup == null)
        {
            canvasGroup = target.AddComponent<CanvasGroup>();
        }
        return canvasGroup;
    }
    
    /// <summary>
    /// 画布组透明度动画
    /// </summary>
    private IEnumerator FadeCanvasGroup(CanvasGroup canvasGroup, float from, float to, float duration)
    {
        if (canvasGroup == null) yield break;
        
        float elapsedTime = 0;
        // Time.deltaTime drives progress, so the fade length does not depend on frame rate; the
        // loop is skipped when duration is 0 or less.
        while (elapsedTime < duration)
        {
            float t = elapsedTime / duration;
            canvasGroup.alpha = Mathf.Lerp(from, to, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // Sets the exact end value, which the interpolation never quite reaches.
        canvasGroup.alpha = to;
    }
    
    /// <summary>
    /// 画布组透明度动画并最后关闭GameObject
    /// </summary>
    private IEnumerator FadeCanvasGroupAndDeactivate(CanvasGroup canvasGroup, float from, float to, float duration, GameObject target)
    {
        // Yielding the nested enumerator waits for the whole fade before deactivating.
        yield return FadeCanvasGroup(canvasGroup, from, to, duration);
        if (target != null)
        {
            target.SetActive(false);
        }
    }
    
    /// <summary>
    /// 图标切换动画效果
    /// </summary>
    public void SwitchIconWithAnimation(Image image, Sprite newSprite)
    {
        // A null image or sprite leaves any running swap untouched.
        if (image == null || newSprite == null) return;
        Coroutine running;
        if (iconSwitchRoutines.TryGetValue(image, out running) && running != null)
        {
            StopCoroutine(running);
        }
        iconSwitchRoutines[image] = StartCoroutine(AnimateIconSwitch(image, newSprite));
    }
    
    /// <summary>
    /// 图标切换动画协程
    /// </summary>
    private IEnumerator AnimateIconSwitch(Image image, Sprite newSprite)
    {
        if (image == null || newSprite == null) yield break;
        
        Color originalColor;
        Vector3 originalScale;
        // Only a fresh swap captures color and scale; a swap that restarts mid-animation reuses
        // the stored values, so a half-faded alpha is not saved as the original.
        if (!iconOriginalColors.TryGetValue(image, out originalColor))
        {
            originalColor = image.color;
            originalScale = image.transform.localScale;
            iconOriginalColors[image] = originalColor;
            iconOriginalScales[image] = originalScale;
        }
        else
        {
            originalScale = iconOriginalScales[image];
        }
        // The icon shrinks to 80% while fading out and grows back while fading in.
        Vector3 targetScale = originalScale * 0.8f;
        
        // 淡出和缩小
        float elapsedTime = 0;
        // Each phase uses half of fadeInDuration; by default 0.125 s out and 0.125 s in, with the
        // sprite swapped at the midpoint.
        float halfDuration = fadeInDuration * 0.5f;
        
        while (elapsedTime < halfDuration)
        {
            float t = elapsedTime / halfDuration;
            Color newColor = originalColor;
            newColor.a = Mathf.Lerp(originalColor.a, 0, t);
            image.color = newColor;
            image.transform.localScale = Vector3.Lerp(originalScale, targetScale, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 换图
        image.sprite = newSprite;
        
        // 淡入和放大
        elapsedTime = 0;
        while (elapsedTime < halfDuration)
        {
            float t = elapsedTime / halfDuration;
            Color newColor = originalColor;
            newColor.a = Mathf.Lerp(0, originalColor.a, t);
            image.color = newColor;
            image.transform.localScale = Vector3.Lerp(targetScale, originalScale, t);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        // 确保恢复到原始状态
        image.color = originalColor;
        image.transform.localScale = originalScale;
        // Clearing both entries makes the next swap capture the image's state afresh.
        iconOriginalColors.Remove(image);
        iconOriginalScales.Remove(image);
    }
    
    /// <summary>
    /// 创建持续的脉冲效果
    /// </summary>
    public Coroutine StartPulseEffect(Transform target, float intensity = 0.1f, float speed = 1f)
    {
        // Returns null for a missing target; otherwise the running coroutine.
        if (target == null) return null;
        
        // 先停止可能存在的脉冲效果
        StopPulseEffect(target);
        
        return StartCoroutine(PulseEffect(target, intensity, speed));
    }
    
    /// <summary>
    /// 停止脉冲效果
    /// </summary>
    public void StopPulseEffect(Transform target)
    {
        if (target == null) return;
        
        // A pulse is identified by the marker component on the target.
        KsPulseEffect pulseComponent = target.GetComponent<KsPulseEffect>();
        if (pulseComponent != null)
        {
            ReturnPulseEffectToPool(pulseComponent);
            // Scale is reset to one whatever the target's scale was before the pulse.
            target.localScale = Vector3.one;
        }
    }
    
    /// <summary>
    /// 脉冲效果协程
    /// </summary>
    private IEnumerator PulseEffect(Transform target, float intensity, float speed)
    {
        if (target == null) yield break;
        
        // 从对象池获取脉冲组件，避免重复添加和移除
        KsPulseEffect pulseComponent = GetPulseEffectFromPool(target);
        // Captured after StartPulseEffect's stop call, so a restarted pulse oscillates around the
        // reset scale.
        Vector3 originalScale = target.localScale;
        float time = 0;
        
        // Unity's overloaded equality makes a destroyed component compare as null, which ends the
        // loop once StopPulseEffect removes the marker.
        while (pulseComponent != null && target != null)
        {
            // Scale oscillates between 1 - intensity and 1 + intensity with a period of 2 / speed
            // seconds; intensity 0.1 and speed 2 give 0.9 to 1.1 once per second.
            float scale = 1 + intensity * Mathf.Sin(time * speed * Mathf.PI);
            target.localScale = originalScale * scale;
            time += Time.deltaTime;
            yield return null;
        }
    }
    
    /// <summary>
    /// 从对象池获取脉冲效果组件
    /// </summary>
    private KsPulseEffect GetPulseEffectFromPool(Transform target)
    {
        KsPulseEffect pulseEffect = null;
        
        // Takes the last pooled entry, so removal is O(1).
        if (pulseEffectPool.Count > 0)
        {
            pulseEffect = pulseEffectPool[pulseEffectPool.Count - 1];
            pulseEffectPool.RemoveAt(pulseEffectPool.Count - 1);
        }
        
        // An empty pool, or an entry that compares null, leads to adding a new marker to the
        // target.
        if (pulseEffect == null)
        {
            pulseEffect = target.gameObject.AddComponent<KsPulseEffect>();
        }
        
        return pulseEffect;
    }
    
    /// <summary>
    /// 将脉冲效果组件返回到对象池
    /// </summary>
    private void ReturnPulseEffectToPool(KsPulseEffect pulseEffect)
    {
        if (pulseEffect != null)
        {
            pulseEffectPool.Add(pulseEffect);
            // DestroyImmediate removes the marker at once, so the pulse loop sees null on its next
            // check.
            DestroyImmediate(pulseEffect);
        }
    }
}

/// <summary>
/// 脉冲效果标记组件，仅用作标识
/// </summary>
public class KsPulseEffect : MonoBehaviour
{
}
