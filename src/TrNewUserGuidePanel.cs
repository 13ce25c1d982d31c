/*
 * Shows a guide panel to users whose experience is below a threshold, and lets them close it or
 * save its image through a storage helper. Start binds the two buttons and hides the panel unless
 * ShowGuide has already run. ShowGuide forces the panel and its ancestors visible and checks again
 * one frame later. HideGuide clears the shouldShowPanel flag, which both the start-up hide and the
 * delayed check read. Saving copies the sprite's pixels into a new texture and hands it on, with
 * the save button disabled while this runs.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

/// <summary>
/// 新用户指引面板组件
/// 根据用户经验值判断是否显示面板，支持关闭和保存图片功能
/// 挂载在指引面板上，责任主体是面板本身
/// </summary>
public class TrNewUserGuidePanel : MonoBehaviour
{
    [Header("面板组件")]
    [SerializeField] private GameObject guidePanel;
    [SerializeField] private Image guideImage;
    [SerializeField] private Button closeButton;
    [SerializeField] private Button saveButton;
    
    [Header("设置")]
    [Tooltip("经验值阈值，低于此值显示引导面板")]
    [SerializeField] private int experienceThreshold = 50;
    
    // 标记是否应该显示面板（用于防止面板被意外隐藏）
    private bool shouldShowPanel = false;
    
    private void Start()
    {
        InitializePanel();
    }
    
    /// <summary>
    /// 初始化面板
    /// </summary>
    private void InitializePanel()
    {
        // 默认隐藏面板
        if (guidePanel != null && !shouldShowPanel)
        {
            // Skipped when ShowGuide has already set the flag, so a guide shown before Start is
            // not turned off again here.
            guidePanel.SetActive(false);
        }
        
        // 绑定关闭按钮事件
        if (closeButton != null)
        {
            // Clearing first keeps each handler bound once even if initialization runs again;
            // listeners set up in the Inspector are persistent and this call leaves them in place.
            closeButton.onClick.RemoveAllListeners();
            closeButton.onClick.AddListener(OnCloseButtonClick);
        }
        
        // 绑定保存按钮事件
        if (saveButton != null)
        {
            saveButton.onClick.RemoveAllListeners();
            saveButton.onClick.AddListener(OnSaveButtonClick);
        }
    }
    
    /// <summary>
    /// 判断是否应该显示引导面板
    /// </summary>
    public bool ShouldShowGuide()
    {
        // With no user manager or no current user the guide is never shown. Example with the
        // default threshold 50: experience 49 returns true, 50 or more returns false.
        var currentUser = TrUserManager.Instance?.CurrentUser;
        if (currentUser == null)
        {
            return false;
        }
        
        // 经验值小于阈值时显示
        return currentUser.Experience < experienceThreshold;
    }
    
    /// <summary>
    /// 显示引导面板
    /// </summary>
    public void ShowGuide()
    {
        // Without a panel reference nothing changes, including the flag.
        if (guidePanel == null) 
        {
            return;
        }
        
        // 标记应该显示面板
        shouldShowPanel = true;
        
        // 如果面板未激活，则激活面板
        if (!guidePanel.activeSelf)
        {
            guidePanel.SetActive(true);
        }
        
        // 确保所有父对象都是激活的
        Transform parent = guidePanel.transform.parent;
        // Walks from the direct parent up to the root, because an inactive ancestor hides the
        // panel even when its own activeSelf is true.
        while (parent != null)
        {
            if (!parent.gameObject.activeSelf)
            {
                parent.gameObject.SetActive(true);
            }
            parent = parent.parent;
        }
        
        // 检查并确保所有父对象的CanvasGroup可见
        Transform current = guidePanel.transform;
        // Starts at the panel itself, so a CanvasGroup on the panel or on any ancestor is set to
        // full opacity and made to accept input.
        while (current != null)
        {
            CanvasGroup canvasGroup = current.GetComponent<CanvasGroup>();
            if (canvasGroup != null)
            {
                canvasGroup.alpha = 1f;
                canvasGroup.interactable = true;
                canvasGroup.blocksRaycasts = true;
            }
            current = current.parent;
        }
        
        // 确保Canvas是激活的
        Canvas parentCanvas = guidePanel.GetComponentInParent<Canvas>();
        if (parentCanvas != null)
        {
            parentCanvas.gameObject.SetActive(true);
            // 确保Canvas的sortingOrder足够高
            if (parentCanvas.sortingOrder < 100)
            {
                // Raises a low order but never lowers one: 20 becomes 100, while 150 stays 150.
                parentCanvas.sortingOrder = 100;
            }
        }
        
        // 确保RectTransform是可见的
        RectTransform rectTransform = guidePanel.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // 确保scale不为0
            if (rectTransform.localScale.x == 0 || rectTransform.localScale.y == 0)
            {
                // Only x and y are checked; a zero in either collapses the panel, so the whole
                // scale is reset to one.
                rectTransform.localScale = Vector3.one;
            }
        }
        
        // 检查Image组件是否可见
        Image image = guidePanel.GetComponent<Image>();
        if (image != null)
        {
            if (image.color.a < 1f)
            {
                // Only alpha is raised; the image's RGB tint is kept.
                Color imageColor = image.color;
                imageColor.a = 1f;
                image.color = imageColor;
            }
        }
        
        // 强制Canvas更新
        Canvas.ForceUpdateCanvases();
        
        // 启动协程确保面板在下一帧仍然是激活的
        StartCoroutine(EnsurePanelActiveAfterFrame());
    }
    
    /// <summary>
    /// 在下一帧确保面板仍然是激活的（防止被其他脚本禁用）
    /// </summary>
    private IEnumerator EnsurePanelActiveAfterFrame()
    {
        // Gives other scripts one frame to act. If they deactivated the panel while the flag is
        // still set, it is turned back on. HideGuide clears the flag, so a deliberate hide during
        // that frame is respected.
        yield return null; // 等待一帧
        
        if (shouldShowPanel && guidePanel != null)
        {
            if (!guidePanel.activeSelf)
            {
                guidePanel.SetActive(true);
                // 强制Canvas更新
                Canvas.ForceUpdateCanvases();
            }
        }
    }
    
    /// <summary>
    /// 隐藏引导面板
    /// </summary>
    public void HideGuide()
    {
        if (guidePanel != null)
        {
            guidePanel.SetActive(false);
            shouldShowPanel = false; // 清除标记
        }
    }
    
    /// <summary>
    /// 关闭按钮点击事件
    /// </summary>
    private void OnCloseButtonClick()
    {
        HideGuide();
    }
    
    /// <summary>
    /// 保存按钮点击事件
    /// </summary>
    private void OnSaveButtonClick()
    {
        // Needs both the Image and its sprite; otherwise the click does nothing and the button
        // stays enabled.
        if (guideImage == null || guideImage.sprite == null)
        {
            return;
        }
        
        StartCoroutine(SaveImageToGallery());
    }
    
    /// <summary>
    /// 保存图片到相册
    /// </summary>
    private IEnumerator SaveImageToGallery()
    {
        // 禁用保存按钮，防止重复点击
        if (saveButton != null)
        {
            // The coroutine has no yield return, so all of this work finishes inside the call. The
            // finally block re-enables the button on every path, including the early exit when
            // conversion returns null.
            saveButton.interactable = false;
        }
        
        try
        {
            // 将Sprite转换为Texture2D
            Texture2D texture = SpriteToTexture2D(guideImage.sprite);
            if (texture == null)
            {
                yield break;
            }
            
            // 使用 TrAndroidStorage 保存图片到相册
            bool success = TrAndroidStorage.SaveImageToGallery(texture, "新用户引导图");
            
            // A false result and an exception from the helper both lead to the error message.
            if (success)
            {
                ShowSaveSuccessMessage();
            }
            else
            {
                ShowSaveErrorMessage();
            }
        }
        catch (System.Exception)
        {
            ShowSaveErrorMessage();
        }
        finally
        {
            // 重新启用保存按钮
            if (saveButton != null)
            {
                saveButton.interactable = true;
            }
        }
        
        yield break;
    }
    
    /// <summary>
    /// 将Sprite转换为Texture2D
    /// </summary>
    private Texture2D SpriteToTexture2D(Sprite sprite)
    {
        if (sprite == null)
        {
            return null;
        }
        
        // Any exception, for example from reading a texture that is not marked readable, ends in
        // null and the save stops.
        try
        {
            // Copies only the sprite's rectangle, which matters for sprites packed in an atlas.
            // Float coordinates are truncated, so a width of 120.6 copies 120 columns.
            Texture2D croppedTexture = new Texture2D((int)sprite.textureRect.width, (int)sprite.textureRect.height);
            Color[] pixels = sprite.texture.GetPixels(
                (int)sprite.textureRect.x,
                (int)sprite.textureRect.y,
                (int)sprite.textureRect.width,
                (int)sprite.textureRect.height
            );
            croppedTexture.SetPixels(pixels);
            croppedTexture.Apply();
            return croppedTexture;
        }
        catch (System.Exception)
        {
            return null;
        }
    }
    
    /// <summary>
    /// 显示保存成功消息
    /// </summary>
    private void ShowSaveSuccessMessage()
    {
    }
    
    /// <summary>
    /// 显示保存失败消息
    /// </summary>
    private void ShowSaveErrorMessage()
    {
    }
    
    private void OnDestroy()
    {
        // 清理按钮事件
        if (closeButton != null)
        {
            // Removes the handlers bound in InitializePanel so the buttons keep no references to
            // this destroyed component.
            closeButton.onClick.RemoveAllListeners();
        }
        
        if (saveButton != null)
        {
            saveButton.onClick.RemoveAllListeners();
        }
    }
    
    /// <summary>
    /// 检查面板配置是否完整
    /// </summary>
    public bool IsConfigured()
    {
        // Only the panel reference is checked; the code above treats the buttons and the image as
        // optional.
        return guidePanel != null;
    }
}
