/*
 * Builds one clickable pair of Gabor rows for a comparison task. A left row and a right row of six
 * identical Gabor images are drawn from one texture, and the right row is raised by a vertical
 * offset that can be jittered afterwards with Gaussian noise. Initialize must run first because it
 * sets the size, offset, display scale and click handler that the later calls rely on. A click
 * reports the pair's index to the training level, which answers through SetHighlight and
 * ResetHighlight. Those two methods drive a feedback border and the button tint, and a coroutine
 * animates the border.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 单个Gabor对的控制脚本
/// 包含6行左列和6行右列的Gabor斑，点击左上和右上成功
/// </summary>
public class velvavexGaborPair : MonoBehaviour
{
    [Header("组件引用")]
    public Transform leftColumn;
    public Transform rightColumn;
    public Button clickButton;
    
    [Header("Gabor斑参数")]
    private float gaborDiameterMM;
    private float offsetMM;
    private int pairIndex;
    
    // Gabor斑对象（6个）
    [Header("Gabor斑对象")]
    private List<GameObject> leftGabors = new List<GameObject>();
    private List<GameObject> rightGabors = new List<GameObject>();
    
    [Header("自适应显示参数")]
    private const float MAX_CONTAINER_WIDTH = 800f; // 容器最大宽度
    private const float MIN_GABOR_SIZE_PX = 20f;   // Gabor最小像素尺寸
    private const float MAX_GABOR_SIZE_PX = 100f;  // Gabor最大像素尺寸
    private float currentDisplayScale = 1f;
    
    [Header("视觉反馈")]
    private Image feedbackBorder;
    
    /// <summary>
    /// 初始化Gabor对
    /// </summary>
    public void Initialize(int index, float diameterMM, float offset)
    {
        // Initialize can run again for every new question, so it clears the old images and
        // rebuilds the whole pair from the new values.
        pairIndex = index;
        gaborDiameterMM = diameterMM;
        offsetMM = offset;
        
        // 清除旧的Gabor斑
        ClearGabors();
        
        // 生成Gabor斑
        GenerateGaborPair();
        
        // 创建反馈边框
        CreateFeedbackBorder();
        
        // 设置按钮点击事件
        if (clickButton != null)
        {
            // Removing the listeners first keeps repeated Initialize calls from stacking copies of
            // OnPairClicked, which would report a single click several times.
            clickButton.onClick.RemoveAllListeners();
            clickButton.onClick.AddListener(OnPairClicked);
        }
    }
    
    /// <summary>
    /// 清除所有Gabor斑
    /// </summary>
    private void ClearGabors()
    {
        // Destroy is deferred to the end of the frame, so the lists are cleared at once and the
        // old objects vanish a frame later.
        foreach (var gabor in leftGabors)
        {
            if (gabor != null)
                Destroy(gabor);
        }
        foreach (var gabor in rightGabors)
        {
            if (gabor != null)
                Destroy(gabor);
        }
        leftGabors.Clear();
        rightGabors.Clear();
    }
    
    /// <summary>
    /// 生成Gabor对
    /// </summary>
    private void GenerateGaborPair()
    {
        // 生成Gabor纹理
        Texture2D gaborTexture = velvavexGaborGenerator.GenerateGaborTexture(gaborDiameterMM);
        // Layout works in pixels from here on, with spacing at 0.3 of the diameter. A row spans
        // 7.5 diameters, so it only overflows 800 px once the diameter passes about 106.7 px.
        float gaborSizeInPixels = velvavexGaborGenerator.MMToPixel(gaborDiameterMM);
        
        // Gabor斑之间的间距（固定间距为Gabor直径的30%）
        float gabordistance = gaborSizeInPixels * 0.3f;
        
        // 计算本行所需的总宽度（6个Gabor + 5个间距）
        float totalNeededWidth = 6 * gaborSizeInPixels + 5 * gabordistance;
        
        // 自适应缩放：如果总宽度超过容器最大宽度，则按比例缩放
        float scaleFactor = 1f;
        // Only one branch applies, and the width check wins. At 150 px the row is 1125 px, so
        // scale is 800/1125 ≈ 0.711 and the display size is about 107 px. At 15 px the row is
        // 112.5 px, so scale is 20/15 and the display size is 20 px. At 104 px the row is 780 px,
        // so scale is 100/104 and the display size is 100 px.
        if (totalNeededWidth > MAX_CONTAINER_WIDTH)
        {
            scaleFactor = MAX_CONTAINER_WIDTH / totalNeededWidth;
        }
        else if (gaborSizeInPixels < MIN_GABOR_SIZE_PX)
        {
            scaleFactor = MIN_GABOR_SIZE_PX / gaborSizeInPixels;
        }
        else if (gaborSizeInPixels > MAX_GABOR_SIZE_PX)
        {
            scaleFactor = MAX_GABOR_SIZE_PX / gaborSizeInPixels;
        }
        
        // 应用缩放
        float displaySize = gaborSizeInPixels * scaleFactor;
        float displaySpacing = gabordistance * scaleFactor;
        float displayOffset = velvavexGaborGenerator.MMToPixel(offsetMM) * scaleFactor;
        
        // 创建左列6个Gabor
        for (int i = 0; i < 6; i++)
        {
            GameObject gaborObj = CreateGaborObject(gaborTexture, displaySize);
            gaborObj.transform.SetParent(leftColumn, false);
            
            RectTransform rt = gaborObj.GetComponent<RectTransform>();
            
            // 计算本行所有Gabor的起始位置（从左边开始，确保中心对齐）
            float startX = -(totalNeededWidth * scaleFactor) / 2f + displaySize / 2f;
            float posX = startX + i * (displaySize + displaySpacing);
            rt.anchoredPosition = new Vector2(posX, 0f);
            
            leftGabors.Add(gaborObj);
        }
        
        // 创建右列6个Gabor
        for (int i = 0; i < 6; i++)
        {
            GameObject gaborObj = CreateGaborObject(gaborTexture, displaySize);
            gaborObj.transform.SetParent(rightColumn, false);
            
            RectTransform rt = gaborObj.GetComponent<RectTransform>();
            
            // 计算本行所有Gabor的起始位置（从左边开始，确保中心对齐）
            float startX = -(totalNeededWidth * scaleFactor) / 2f + displaySize / 2f;
            float posX = startX + i * (displaySize + displaySpacing);
            // Only the right row takes the offset, so at zero offset the two rows lie level with
            // each other.
            rt.anchoredPosition = new Vector2(posX, displayOffset); // Y方向偏移（水平偏移）
            rightGabors.Add(gaborObj);
        }
        
        // 保存当前显示缩放
        currentDisplayScale = scaleFactor;
    }
    
    /// <summary>
    /// 创建单个Gabor对象
    /// </summary>
    private GameObject CreateGaborObject(Texture2D texture, float sizePx)
    {
        GameObject gaborObj = new GameObject("Gabor");
        
        // Adding an Image also gives the object a RectTransform, which the GetComponent call below
        // depends on.
        Image img = gaborObj.AddComponent<Image>();
        
        // 将纹理转换为Sprite
        Sprite gaborSprite = Sprite.Create(texture, 
            new Rect(0, 0, texture.width, texture.height), 
            new Vector2(0.5f, 0.5f), 
            MAX_GABOR_SIZE_PX);
        
        img.sprite = gaborSprite;
        
        // 设置大小
        RectTransform rt = gaborObj.GetComponent<RectTransform>();
        // sizeDelta sets the shown size in pixels, whatever pixels-per-unit the sprite was built
        // with.
        rt.sizeDelta = new Vector2(sizePx, sizePx);
        
        return gaborObj;
    }
    
    /// <summary>
    /// 应用随机噪声
    /// </summary>
    public void ApplyRandomNoise(float noiseStdDevMM)
    {
        // 只给右列添加噪声（左列是基准）
        for (int i = 0; i < rightGabors.Count; i++)
        {
            // The noise is added to the current y position, so it stacks on the offset set by
            // Initialize, and repeated calls keep adding more.
            RectTransform rt = rightGabors[i].GetComponent<RectTransform>();
            
            // 生成高斯随机噪声
            float noiseMM = RandomGaussian(0f, noiseStdDevMM);
            // Each image gets its own independent draw. The noise goes through the same
            // mm-to-pixel conversion and display scale as the layout.
            float noisePx = velvavexGaborGenerator.MMToPixel(noiseMM) * currentDisplayScale;
            
            // 应用噪声（垂直方向）
            Vector2 originalPos = rt.anchoredPosition;
            rt.anchoredPosition = new Vector2(originalPos.x, originalPos.y + noisePx);
        }
    }
    
    /// <summary>
    /// 生成高斯随机数
    /// </summary>
    private float RandomGaussian(float mean, float stdDev)
    {
        // Box-Muller变换
        float u1 = Random.Range(0.0001f, 1f);
        // A lower bound of 0.0001 keeps Log(u1) finite. The largest magnitude is about sqrt(-2·ln
        // 0.0001) ≈ 4.29 standard deviations. Only the sine branch of the Box-Muller pair is used.
        float u2 = Random.Range(0.0001f, 1f);
        float normalValue = Mathf.Sqrt(-2f * Mathf.Log(u1)) * Mathf.Sin(2f * Mathf.PI * u2);
        return mean + stdDev * normalValue;
    }
    
    /// <summary>
    /// Gabor对被点击
    /// </summary>
    private void OnPairClicked()
    {
        // 获取训练关卡实例
        velvavexTrainingLevel training = FindObjectOfType<velvavexTrainingLevel>();
        if (training != null)
        {
            // The pair only reports its index. Scoring and feedback are left to the training
            // level, and nothing happens if no training level exists.
            training.OnPairSelected(pairIndex);
        }
    }
    
    /// <summary>
    /// 创建反馈边框
    /// </summary>
    private void CreateFeedbackBorder()
    {
        if (feedbackBorder != null)
        {
            // Initialize rebuilds the border each time, so the previous one is destroyed first.
            Destroy(feedbackBorder.gameObject);
        }
        
        GameObject borderObj = new GameObject("FeedbackBorder");
        borderObj.transform.SetParent(transform, false);
        
        feedbackBorder = borderObj.AddComponent<Image>();
        // With raycasts off, the overlay does not block clicks to the button beneath it.
        feedbackBorder.raycastTarget = false;
        
        RectTransform rt = borderObj.GetComponent<RectTransform>();
        rt.anchorMin = Vector2.zero;
        // Full-stretch anchors with a zero sizeDelta make the border fill the parent rect exactly.
        rt.anchorMax = Vector2.one;
        rt.sizeDelta = Vector2.zero;
        rt.anchoredPosition = Vector2.zero;
        
        // 默认隐藏
        feedbackBorder.enabled = false;
    }
    
    /// <summary>
    /// 设置高亮反馈
    /// </summary>
    public void SetHighlight(bool isCorrect)
    {
        if (feedbackBorder != null)
        {
            // 设置边框颜色
            Color borderColor = isCorrect ? new Color(0.2f, 1f, 0.2f, 0.8f) : new Color(1f, 0.2f, 0.2f, 0.8f);
            feedbackBorder.color = borderColor;
            feedbackBorder.enabled = true;
            
            // 启动闪烁动画
            StopAllCoroutines();
            // Stopping running coroutines first lets a second highlight restart the flash. The
            // coroutine then overwrites the 0.8 alpha set just above.
            StartCoroutine(FlashBorder(isCorrect));
        }
        
        // 同时按钮背景也变色
        if (clickButton != null)
        {
            ColorBlock colors = clickButton.colors;
            colors.normalColor = isCorrect ? new Color(0.5f, 1f, 0.5f, 0.3f) : new Color(1f, 0.5f, 0.5f, 0.3f);
            clickButton.colors = colors;
        }
    }
    
    /// <summary>
    /// 边框闪烁动画协程
    /// </summary>
    private System.Collections.IEnumerator FlashBorder(bool isCorrect)
    {
        Color targetColor = isCorrect ? new Color(0.2f, 1f, 0.2f, 1f) : new Color(1f, 0.2f, 0.2f, 1f);
        
        // 闪烁3次
        for (int i = 0; i < 3; i++)
        {
            // 淡入
            float t = 0f;
            // Each phase runs for about 0.2 s of frame time. Lerp clamps t past 1, so overshoot is
            // harmless. Three in-and-out cycles take about 1.2 s.
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                float alpha = Mathf.Lerp(0.3f, 1f, t / 0.2f);
                feedbackBorder.color = new Color(targetColor.r, targetColor.g, targetColor.b, alpha);
                yield return null;
            }
            
            // 淡出
            t = 0f;
            while (t < 0.2f)
            {
                t += Time.deltaTime;
                float alpha = Mathf.Lerp(1f, 0.3f, t / 0.2f);
                feedbackBorder.color = new Color(targetColor.r, targetColor.g, targetColor.b, alpha);
                yield return null;
            }
        }
        
        // 最终保持半透明
        feedbackBorder.color = new Color(targetColor.r, targetColor.g, targetColor.b, 0.5f);
    }
    
    /// <summary>
    /// 重置高亮
    /// </summary>
    public void ResetHighlight()
    {
        // Stopping the flash first keeps the coroutine from changing the border colour after it
        // has been hidden.
        StopAllCoroutines();
        
        if (feedbackBorder != null)
        {
            feedbackBorder.enabled = false;
        }
        
        if (clickButton != null)
        {
            ColorBlock colors = clickButton.colors;
            // The button returns to an almost fully transparent white, which removes the correct
            // or wrong tint.
            colors.normalColor = new Color(1, 1, 1, 0.01f);
            clickButton.colors = colors;
        }
    }
    
    /// <summary>
    /// 销毁时清理
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();
        // The Gabor images are cleared here as well, so the objects this pair created are
        // destroyed along with it.
        ClearGabors();
    }
}
