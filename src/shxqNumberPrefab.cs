/*
 * Represents one tappable number. Initialize stores its value and finds a Text to show it. A left
 * click passes this component to whatever callback was assigned to OnClicked. StartFlashing
 * toggles the text on and off every 0.4 s in a coroutine; StopFlashing ends it and leaves the text
 * visible. OnDestroy stops flashing and drops the callback.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

/// <summary>
/// 数字预制体类，负责显示单个数字并处理闪烁和点击交互
/// </summary>
public class shxqNumberPrefab : MonoBehaviour, IPointerClickHandler
{
    [SerializeField] private Text numberText;
    [SerializeField] private Image imageComponent;

    /// <summary>
    /// Handle to the running flash, so StopFlashing can end it.
    /// </summary>
    private Coroutine flashingCoroutine;
    private const float FLASH_INTERVAL = 0.4f;

    /// <summary>
    /// 数字预制体代表的数字
    /// </summary>
    public int Number { get; private set; }
    
    /// <summary>
    /// 是否正在闪烁
    /// </summary>
    public bool IsFlashing { get; private set; } = false;
    
    /// <summary>
    /// 数字被点击时的事件回调
    /// </summary>
    public Action<shxqNumberPrefab> OnClicked;

    private WaitForSeconds flashWaitTime;

    /// <summary>
    /// 初始化数字预制体的组件引用
    /// </summary>
    private void Awake()
    {
        if (imageComponent == null)
        {
            imageComponent = GetComponent<Image>();
        }
        
        // One cached wait object is reused for every flash step rather than allocating one per
        // yield.
        flashWaitTime = new WaitForSeconds(FLASH_INTERVAL);
    }

    /// <summary>
    /// 数字预制体被销毁时停止闪烁并清理事件
    /// </summary>
    private void OnDestroy()
    {
        StopFlashing();
        OnClicked = null;
    }

    /// <summary>
    /// 初始化数字预制体，设置要显示的数字并配置UI组件
    /// </summary>
    /// <param name="number">要显示的数字（1-40）</param>
    public void Initialize(int number)
    {
        Number = number;
        
        if (numberText == null)
        {
            // Lookup order: a direct child named NumberText, then any Text on this object or its
            // children, and otherwise a warning.
            Transform textTransform = transform.Find("NumberText");
            if (textTransform != null)
            {
                numberText = textTransform.GetComponent<Text>();
            }
            
            if (numberText == null)
            {
                numberText = GetComponentInChildren<Text>();
            }
            
            if (numberText == null)
            {
                Debug.LogWarning("未能在预制体中找到Text组件，数字将无法显示。请确保预制体包含Text组件或名为'NumberText'的子物体。");
            }
        }
        
        if (numberText != null)
        {
            numberText.text = number.ToString();
        }

        if (imageComponent != null)
        {
            // Must be on for the EventSystem to deliver OnPointerClick through this image.
            imageComponent.raycastTarget = true;
            var rt = imageComponent.rectTransform;
            if (rt != null)
            {
                Vector2 size = rt.sizeDelta;
                // Grows the image's own rect to at least 80 per side, but never shrinks it.
                size.x = Mathf.Max(size.x, 80f);
                size.y = Mathf.Max(size.y, 80f);
                rt.sizeDelta = size;
            }
        }
    }

    /// <summary>
    /// 处理预制体被点击的事件，调用OnClicked回调
    /// </summary>
    /// <param name="eventData">指针事件数据</param>
    public void OnPointerClick(PointerEventData eventData)
    {
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnClicked?.Invoke(this);
        }
    }

    /// <summary>
    /// 开始数字闪烁效果
    /// </summary>
    public void StartFlashing()
    {
        // A second call while flashing does nothing, so the blink phase is not restarted.
        if (IsFlashing) return;
        
        IsFlashing = true;
        if (flashingCoroutine != null)
        {
            StopCoroutine(flashingCoroutine);
        }
        flashingCoroutine = StartCoroutine(FlashingRoutine());
    }

    /// <summary>
    /// 停止数字闪烁效果
    /// </summary>
    public void StopFlashing()
    {
        IsFlashing = false;
        if (flashingCoroutine != null)
        {
            StopCoroutine(flashingCoroutine);
            flashingCoroutine = null;
        }
        
        if (numberText != null)
        {
            // Re-enabling keeps a stop during the hidden phase from leaving the number invisible.
            numberText.enabled = true;
        }
    }

    /// <summary>
    /// 数字闪烁协程，控制数字文本的显示和隐藏
    /// </summary>
    private System.Collections.IEnumerator FlashingRoutine()
    {
        // Also exits on its own within one interval once StopFlashing clears IsFlashing.
        while (IsFlashing)
        {
            if (numberText != null)
            {
                numberText.enabled = !numberText.enabled;
            }
            yield return flashWaitTime;
        }
    }
}
