/*
 * Floats a score label upward, fades it out and then destroys its GameObject. Awake caches the
 * RectTransform and a legacy Text, or a TextMeshProUGUI only when there is no Text, along with its
 * starting colour. Update raises the label by moveSpeed units per second and lowers its alpha over
 * fadeDuration, so the defaults lift it 50 × 1.5 = 75 units before removal.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class qpdScoreAnimation : MonoBehaviour
{
    [Header("动画设置")]
    public float moveSpeed = 50f; // 上移速度
    public float fadeDuration = 1.5f; // 淡出持续时间
    private RectTransform rectTransform;
    private Text textComponent;
    private TextMeshProUGUI tmpComponent;
    private float elapsedTime = 0f;
    private Color originalColor;
    
    void Awake()
    {
        rectTransform = GetComponent<RectTransform>();
        textComponent = GetComponent<Text>();
        
        if (textComponent != null)
        {
            originalColor = textComponent.color;
        }
        else
        {
            tmpComponent = GetComponent<TextMeshProUGUI>();
            if (tmpComponent != null)
            {
                originalColor = tmpComponent.color;
            }
        }
    }
    
    void Update()
    {
        // 使用RectTransform控制anchoredPosition
        Vector2 currentPos = rectTransform.anchoredPosition;
        currentPos.y += moveSpeed * Time.deltaTime;
        rectTransform.anchoredPosition = currentPos;
        
        // 淡出效果
        elapsedTime += Time.deltaTime;
        // Lerp clamps the fraction, so alpha stays at 0 once elapsedTime passes fadeDuration, and
        // it starts at full opacity whatever the original alpha was.
        float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeDuration);
        
        Color newColor = originalColor;
        newColor.a = alpha;
        
        // With neither text component present, the label only moves.
        if (textComponent != null)
        {
            textComponent.color = newColor;
        }
        else if (tmpComponent != null)
        {
            tmpComponent.color = newColor;
        }
        
        // 动画结束后销毁
        if (elapsedTime >= fadeDuration)
        {
            Destroy(gameObject);
        }
    }
}
