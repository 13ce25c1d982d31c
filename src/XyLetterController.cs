/*
 * Drives one letter button: it holds a character, shows it as text or as a sprite, and on click
 * plays a scale pulse and passes the character to XyGameManager.Instance.OnLetterSelected. Pointer
 * events add separate press, release and hover scale feedback. Saved originals (the scale from
 * Awake and the text and background colours from Start or the Set methods) are what every reset,
 * re-enable and animation returns to, so appearance changes should go through SetColor,
 * SetBackgroundColor or SetLetterSprite. Right and wrong feedback run as coroutines, which
 * ResetState and Cleanup stop.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections;
using UnityEngine.EventSystems;

public class XyLetterController : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler
{
    [Header("UI组件")]
    public Button letterButton;
    public TextMeshProUGUI letterText;
    public Image buttonImage;
    
    [Header("视觉效果")]
    public Color normalColor = Color.white;
    public Color selectedColor = Color.yellow;
    public Color disabledColor = Color.gray;
    
    [Header("动画设置")]
    public float clickAnimationDuration = 0.2f;
    public float scaleAmount = 1.2f;
    
    [Header("移动端触摸优化")]
    [SerializeField] private bool enableTouchFeedback = true;
    [SerializeField] private float touchScale = 1.1f;
    [SerializeField] private float touchFeedbackDuration = 0.1f;
    
    /// <summary>
    /// Holds the default char until SetLetter is called; a click reports this value, not the
    /// displayed text.
    /// </summary>
    private char currentLetter;
    private bool isSelected = false;
    private bool isInteractable = true;
    /// <summary>
    /// Rest size for every scale animation and reset, captured in Awake.
    /// </summary>
    private Vector3 originalScale;
    private Color originalTextColor;
    private Color originalButtonColor;
    private bool isTouching = false;
    /// <summary>
    /// Only one press or release animation runs at a time, because each pointer handler stops the
    /// previous one through this handle.
    /// </summary>
    private Coroutine touchFeedbackCoroutine;
    private Coroutine wrongFeedbackCoroutine;
    /// <summary>
    /// Position and colour recorded by the running shake, so a new shake can put the button back
    /// before it records its own starting values.
    /// </summary>
    private Vector3 wrongFeedbackPos;
    private Color wrongFeedbackColor;
    
    void Awake()
    {
        // 确保组件初始化
        InitializeComponents();
        
        // 设置原始缩放
        originalScale = transform.localScale;
        
        // 确保缩放值有效
        if (originalScale == Vector3.zero)
        {
            // A zero scale would make every multiplied target zero and leave the button invisible,
            // so it is forced to one.
            originalScale = Vector3.one;
            transform.localScale = Vector3.one;
        }
    }
    
    private void Start()
    {
        // 在Start中再次保存颜色，确保组件已完全初始化
        if (letterText != null)
        {
            // Colours are read in Start, so values set in the inspector or through SetColor and
            // SetLetterSprite before Start become the originals.
            originalTextColor = letterText.color;
        }
        
        if (buttonImage != null)
        {
            // 确保背景图片颜色正确
            if (buttonImage.color.a == 0 || buttonImage.color == Color.black)
            {
                // A fully transparent or pure black background is treated as unset and turned
                // white before being saved.
                buttonImage.color = Color.white;
            }
            originalButtonColor = buttonImage.color;
        }
    }
    
    private void InitializeComponents()
    {
        // 自动获取组件引用
        if (letterButton == null)
            letterButton = GetComponent<Button>();
            
        if (letterText == null)
            letterText = GetComponentInChildren<TextMeshProUGUI>();
            
        if (buttonImage == null)
            buttonImage = GetComponent<Image>();
            
        // 绑定点击事件
        if (letterButton != null)
        {
            // The listener is bound in Awake whether the button reference came from the inspector
            // or from GetComponent; Cleanup removes it again.
            letterButton.onClick.AddListener(OnLetterClicked);
        }
    }
    
    // 设置字母
    public void SetLetter(char letter)
    {
        currentLetter = letter;
        
        if (letterText != null)
        {
            letterText.text = letter.ToString();
        }
    }
    
    // 设置字母图片
    public void SetLetterSprite(Sprite sprite)
    {
        if (buttonImage != null)
        {
            buttonImage.sprite = sprite;
            
            // 使用精灵时确保背景不会覆盖精灵
            if (sprite != null)
            {
                // 设置按钮背景为白色，这样精灵会正常显示
                buttonImage.color = Color.white;
                // Saving white as the original keeps ResetState, SetSelected(false) and
                // SetInteractable(true) from tinting the sprite. A null sprite only clears the
                // image and leaves the colours as they were.
                originalButtonColor = Color.white;
                
                // 使用精灵时隐藏文字
                if (letterText != null)
                {
                    // The saved colour is cleared too, so ResetState and SetInteractable(true)
                    // keep the text hidden behind the sprite.
                    letterText.color = Color.clear;
                    originalTextColor = Color.clear;
                }
            }
        }
    }
    
    // 设置字母颜色（蓝色模式或红色模式）
    public void SetColor(Color color)
    {
        if (letterText != null)
        {
            letterText.color = color;
        }
        
        // 更新原始颜色
        originalTextColor = color;
    }
    
    // 设置背景颜色
    public void SetBackgroundColor(Color color)
    {
        if (buttonImage != null)
        {
            buttonImage.color = color;
        }
        
        // As with SetColor, the colour is saved even without an Image, and it becomes the value
        // that deselecting, re-enabling and ResetState restore.
        originalButtonColor = color;
    }
    
    // 点击事件处理
    private void OnLetterClicked()
    {
        // A disabled letter produces no animation and no call to the game manager; the manager
        // also ignores letters outside active play.
        if (!isInteractable)
            return;
            
        // 播放点击动画
        StartCoroutine(ClickAnimation());
        
        // 通知游戏管理器
        if (XyGameManager.Instance != null)
        {
            // The raw character is passed on, and the manager's comparison ignores case.
            XyGameManager.Instance.OnLetterSelected(currentLetter);
        }
    }
    
    // 点击动画协程
    private IEnumerator ClickAnimation()
    {
        // 确保transform存在
        if (transform == null)
        {
            yield break;
        }
        
        // 确保原始缩放值有效
        Vector3 safeOriginalScale = originalScale == Vector3.zero ? Vector3.one : originalScale;
        // With the defaults, a duration of 0.2 gives two halves of 0.1 seconds: the button grows
        // to 1.2 times its rest size, then shrinks back. Vector3.Lerp clamps a progress above 1 on
        // the last frame.
        Vector3 targetScale = safeOriginalScale * scaleAmount;
        
        // 放大阶段
        float elapsed = 0;
        while (elapsed < clickAnimationDuration / 2)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / (clickAnimationDuration / 2);
            transform.localScale = Vector3.Lerp(safeOriginalScale, targetScale, progress);
            yield return null;
        }
        
        // 缩小阶段
        elapsed = 0;
        while (elapsed < clickAnimationDuration / 2)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / (clickAnimationDuration / 2);
            transform.localScale = Vector3.Lerp(targetScale, safeOriginalScale, progress);
            yield return null;
        }
        
        // 确保回到原始大小
        transform.localScale = safeOriginalScale;
    }
    
    // 设置选中状态
    public void SetSelected(bool selected)
    {
        isSelected = selected;
        
        // Selection only tints the background and leaves the text colour alone; deselecting
        // restores the saved background colour.
        if (selected)
        {
            if (buttonImage != null)
            {
                buttonImage.color = selectedColor;
            }
        }
        else
        {
            if (buttonImage != null)
            {
                buttonImage.color = originalButtonColor;
            }
        }
    }
    
    // 设置可交互状态
    public void SetInteractable(bool interactable)
    {
        isInteractable = interactable;
        
        if (letterButton != null)
        {
            letterButton.interactable = interactable;
        }
        
        // 更新视觉效果
        if (interactable)
        {
            if (letterText != null)
            {
                letterText.color = originalTextColor;
            }
            
            if (buttonImage != null)
            {
                buttonImage.color = originalButtonColor;
            }
        }
        else
        {
            // Disabling tints both text and background with disabledColor without touching the
            // saved originals, so re-enabling restores them exactly.
            if (letterText != null)
            {
                letterText.color = disabledColor;
            }
            
            if (buttonImage != null)
            {
                buttonImage.color = disabledColor;
            }
        }
    }
    
    // 重置字母按钮状态
    public void ResetState()
    {
        // Restores interactability, the saved colours and the rest scale, then stops every running
        // feedback coroutine.
        isSelected = false;
        isInteractable = true;
        
        if (letterButton != null)
        {
            letterButton.interactable = true;
        }
        
        if (letterText != null)
        {
            letterText.color = originalTextColor;
        }
        
        if (buttonImage != null)
        {
            buttonImage.color = originalButtonColor;
        }
        
        // 确保缩放正确
        if (transform != null)
        {
            Vector3 safeScale = originalScale == Vector3.zero ? Vector3.one : originalScale;
            transform.localScale = safeScale;
        }
        
        // 停止所有协程
        StopAllCoroutines();
    }
    
    // 高亮显示正确选择
    public void ShowCorrectFeedback()
    {
        StartCoroutine(CorrectFeedbackAnimation());
    }
    
    // 正确反馈动画
    private IEnumerator CorrectFeedbackAnimation()
    {
        Color correctColor = Color.green;
        // The text colour at the start is taken as the original. The flash runs twice, 0.15
        // seconds green and 0.15 seconds original each time, 0.6 seconds in all.
        Color originalColor = letterText != null ? letterText.color : Color.white;
        
        // 闪烁效果
        for (int i = 0; i < 2; i++)
        {
            if (letterText != null)
            {
                letterText.color = correctColor;
            }
            yield return new WaitForSeconds(0.15f);
            
            if (letterText != null)
            {
                letterText.color = originalColor;
            }
            yield return new WaitForSeconds(0.15f);
        }
    }
    
    // 显示错误反馈
    public void ShowWrongFeedback()
    {
        // A shake that is still running is stopped, and its saved position and colour are put back
        // first; without this, the new shake would record the shifted position and red text as its
        // starting values.
        if (wrongFeedbackCoroutine != null)
        {
            StopCoroutine(wrongFeedbackCoroutine);
            transform.localPosition = wrongFeedbackPos;
            if (letterText != null)
            {
                letterText.color = wrongFeedbackColor;
            }
        }
        wrongFeedbackCoroutine = StartCoroutine(WrongFeedbackAnimation());
    }
    
    // 错误反馈动画
    private IEnumerator WrongFeedbackAnimation()
    {
        Color wrongColor = Color.red;
        Color originalColor = letterText != null ? letterText.color : Color.white;
        Vector3 originalPos = transform.localPosition;
        wrongFeedbackPos = originalPos;
        wrongFeedbackColor = originalColor;
        
        // 摇晃效果
        float shakeAmount = 5f;
        // Five steps of 0.1 seconds each, 0.5 seconds in total. Each step moves the button up to 5
        // units left or right of its start position on x and keeps the text red.
        for (int i = 0; i < 5; i++)
        {
            transform.localPosition = originalPos + new Vector3(Random.Range(-shakeAmount, shakeAmount), 0, 0);
            
            if (letterText != null)
            {
                letterText.color = wrongColor;
            }
            
            yield return new WaitForSeconds(0.1f);
        }
        
        // 恢复位置
        transform.localPosition = originalPos;
        // Clearing the handle marks the shake as finished, so the next ShowWrongFeedback has
        // nothing to restore.
        wrongFeedbackCoroutine = null;
        
        // 恢复颜色
        if (letterText != null)
        {
            letterText.color = originalColor;
        }
    }
    
    // 获取当前字母
    public char GetLetter()
    {
        return currentLetter;
    }
    
    // 是否被选中
    public bool IsSelected()
    {
        return isSelected;
    }
    
    // 是否可交互
    public bool IsInteractable()
    {
        return isInteractable;
    }
    
    // 清理资源
    public void Cleanup()
    {
        // Called from OnDestroy: it stops every coroutine on this component, returns to the rest
        // scale and drops the click listeners.
        StopAllCoroutines();
        
        // 清理触摸反馈协程
        if (touchFeedbackCoroutine != null)
        {
            StopCoroutine(touchFeedbackCoroutine);
            touchFeedbackCoroutine = null;
        }
        
        // 重置触摸状态
        isTouching = false;
        
        // 恢复原始缩放，确保使用保存的正确值
        transform.localScale = originalScale;
        
        // 清理事件监听
        if (letterButton != null)
        {
            // RemoveAllListeners drops every listener added in code to this button, not only
            // OnLetterClicked.
            letterButton.onClick.RemoveAllListeners();
        }
    }
    
    void OnDestroy()
    {
        Cleanup();
    }
    
    #region 移动端触摸优化
    
    /// <summary>
    /// 触摸按下开始处理
    /// </summary>
    public void OnPointerDown(PointerEventData eventData)
    {
        // Press feedback needs touch feedback enabled and the letter interactable. The click sound
        // plays before the game manager judges the letter.
        if (!isInteractable || !enableTouchFeedback) return;
        
        isTouching = true;
        if (touchFeedbackCoroutine != null)
        {
            StopCoroutine(touchFeedbackCoroutine);
        }
        touchFeedbackCoroutine = StartCoroutine(TouchDownFeedback());
        
        // 播放触摸音效
        if (XyAudioManager.Instance != null)
        {
            XyAudioManager.Instance.PlayButtonClickSound();
        }
    }
    
    /// <summary>
    /// 触摸释放处理
    /// </summary>
    public void OnPointerUp(PointerEventData eventData)
    {
        // Release does not check enableTouchFeedback, so while the letter is interactable it
        // always animates from the current scale back to the rest size.
        if (!isInteractable) return;
        
        isTouching = false;
        if (touchFeedbackCoroutine != null)
        {
            StopCoroutine(touchFeedbackCoroutine);
        }
        touchFeedbackCoroutine = StartCoroutine(TouchUpFeedback());
    }
    
    /// <summary>
    /// 触摸进入处理（移动）
    /// </summary>
    public void OnPointerEnter(PointerEventData eventData)
    {
        if (!isInteractable || !enableTouchFeedback) return;
        
        // 轻微放大效果
        if (!isTouching)
        {
            // Hover enlarges to 1.05 times the rest size only while no press is held, so it does
            // not override the press scale.
            transform.localScale = originalScale * 1.05f;
        }
    }
    
    /// <summary>
    /// 触摸离开处理
    /// </summary>
    public void OnPointerExit(PointerEventData eventData)
    {
        if (!isInteractable) return;
        
        // 恢复原始大小
        if (!isTouching)
        {
            transform.localScale = originalScale;
        }
    }
    
    /// <summary>
    /// 触摸按下反馈动画
    /// </summary>
    private IEnumerator TouchDownFeedback()
    {
        // With the defaults, the press grows to 1.1 times the rest size over 0.1 seconds and ends
        // snapped to the target.
        Vector3 targetScale = originalScale * touchScale;
        float elapsed = 0;
        
        // 快速放大
        while (elapsed < touchFeedbackDuration)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / touchFeedbackDuration;
            transform.localScale = Vector3.Lerp(originalScale, targetScale, progress);
            yield return null;
        }
        
        transform.localScale = targetScale;
    }
    
    /// <summary>
    /// 触摸释放反馈动画
    /// </summary>
    private IEnumerator TouchUpFeedback()
    {
        // Starts from whatever scale is current, so a release during the press animation shrinks
        // smoothly from the partial size.
        Vector3 startScale = transform.localScale;
        float elapsed = 0;
        
        // 恢复原始大小
        while (elapsed < touchFeedbackDuration)
        {
            elapsed += Time.deltaTime;
            float progress = elapsed / touchFeedbackDuration;
            transform.localScale = Vector3.Lerp(startScale, originalScale, progress);
            yield return null;
        }
        
        transform.localScale = originalScale;
    }
    
    #endregion
}
