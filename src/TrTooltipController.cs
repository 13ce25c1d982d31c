/*
 * Keeps one shared tooltip that shows text next to the mouse while staying on screen. Components
 * are filled in during Awake, and the tooltip starts hidden. Show and Hide set both the
 * CanvasGroup alpha and the GameObject's active state, so Update only follows the mouse while the
 * tooltip is shown.
 */
using UnityEngine;
using UnityEngine.UI;

public class TrTooltipController : MonoBehaviour
{
    private static TrTooltipController instance;
    
    [Header("UI组件")]
    [SerializeField] private Text tooltipText;
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private RectTransform rectTransform;
    
    [Header("显示设置")]
    [SerializeField] private Vector2 offset = new Vector2(10f, 10f);  // 鼠标偏移量
    
    public static TrTooltipController Instance
    {
        get { return instance; }
    }
    
    private void Awake()
    {
        // The first instance to wake becomes Instance, and any later one destroys its whole
        // GameObject. Instance stays null until some Awake has run.
        if (instance == null)
        {
            instance = this;
            InitializeComponents();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        Hide();  // 初始时隐藏提示框
    }
    
    private void InitializeComponents()
    {
        if (tooltipText == null)
        {
            tooltipText = GetComponentInChildren<Text>();
        }
        
        if (canvasGroup == null)
        {
            canvasGroup = GetComponent<CanvasGroup>();
        }
        
        if (rectTransform == null)
        {
            rectTransform = GetComponent<RectTransform>();
        }
        
        if (tooltipText == null || canvasGroup == null || rectTransform == null)
        {
            Debug.LogError("提示框组件未配置完整");
            // Disabling the component stops Update.
            enabled = false;
        }
    }
    
    private void Update()
    {
        if (canvasGroup.alpha > 0)
        {
            // 更新提示框位置到鼠标位置（UI坐标系：左下角为原点)
            Vector2 pos = (Vector2)Input.mousePosition + offset;
            // Clamped so the box fits on screen. On a 1920-pixel screen with a 300-pixel box, a
            // mouse x of 1800 plus the offset of 10 gives 1810, which is clamped to 1620.
            pos.x = Mathf.Clamp(pos.x, 0, Screen.width - rectTransform.rect.width);
            pos.y = Mathf.Clamp(pos.y, 0, Screen.height - rectTransform.rect.height);
            rectTransform.position = pos;
        }
    }
    
    /// <summary>
    /// 显示提示文本
    /// </summary>
    /// <param name="text">要显示的文本</param>
    public void Show(string text)
    {
        // Empty text leaves the tooltip as it was.
        if (string.IsNullOrEmpty(text))
            return;
        
        tooltipText.text = text;
        canvasGroup.alpha = 1;
        gameObject.SetActive(true);
    }
    
    /// <summary>
    /// 隐藏提示框
    /// </summary>
    public void Hide()
    {
        canvasGroup.alpha = 0;
        gameObject.SetActive(false);
    }
}
