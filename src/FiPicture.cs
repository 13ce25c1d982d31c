/*
 * Drives one clickable picture spawned by the game manager. Initialize sets its sprite, whether it
 * is a target, and the callback for a correct click. Start wires the button and turns off its
 * transition and navigation. A click locks out further clicks: a target plays its sound, grows and
 * fades out through a DOTween sequence, then invokes the callback and destroys itself, while a
 * non-target plays a short shrink-and-restore pulse that releases the lock when it ends.
 * originalScale and originalColor are cached on first use and shared by every reset and animation.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// 【Find Images】图片组件
/// 1. 缓存原始缩放与颜色
/// 2. 移动端触摸反馈（禁用按钮过渡与导航）
/// 3. 防重复点击处理
/// 4. 正确/错误点击动画与音效
/// </summary>
public class FiPicture : MonoBehaviour
{
    //====================== 组件引用 ======================
    [Header("组件引用")]
    public Image imageComponent;
    public Button buttonComponent;
    public AudioSource audioSource; // 音效源

    //====================== 动画配置 ======================
    [Header("动画设置")]
    public float scaleDuration = 0.2f;
    public float fadeOutDuration = 0.3f;
    /// <summary>
    /// A correct click grows the picture to this multiple of its cached scale, for example 1 to
    /// 1.15.
    /// </summary>
    public float scaleMultiplier = 1.15f;

    //====================== 移动端触摸优化 ======================
    [Header("移动端触摸优化")]
    public float touchScaleFeedback = 0.95f;
    public float touchFeedbackDuration = 0.1f;

    //====================== 音效配置 ======================
    [Header("音效设置")]
    public AudioClip correctSound; // 正确图片点击音效
    public AudioClip wrongSound;   // 错误图片点击音效

    //====================== 状态参数 ======================
    public bool isTarget;
    /// <summary>
    /// Set by Initialize and cleared in CleanupResources, so a destroyed picture keeps no reference
    /// to the manager.
    /// </summary>
    private Action onCorrectClick;
    /// <summary>
    /// Only one sequence is kept at a time; each animation kills the previous one before building
    /// its own.
    /// </summary>
    private Sequence animationSequence;
    private bool isProcessingClick = false;
    /// <summary>
    /// Vector3.zero marks the scale as not yet cached.
    /// </summary>
    private Vector3 originalScale; // 原始缩放缓存
    /// <summary>
    /// Zero alpha marks the color as not yet cached, so an image that starts fully transparent is
    /// read again on each check.
    /// </summary>
    private Color originalColor;   // 原始颜色缓存
    
    // 初始化标记
    private bool isInitialized = false;

    //====================== 生命周期管理 ======================
    private void Start()
    {
        // 首次启动时缓存原始状态
        if (originalScale == Vector3.zero)
        {
            // A picture that is instantiated and then initialized in the same frame runs Start
            // afterwards, so these caches are usually filled already.
            originalScale = transform.localScale;
        }
        if (imageComponent != null && originalColor.a == 0f)
        {
            originalColor = imageComponent.color;
        }

        if (buttonComponent != null)
        {
            // Clicks are handled only once Start has run and registered this listener.
            buttonComponent.onClick.AddListener(OnClick);
            AddTouchFeedback(); // 移动端触摸反馈增强
        }
        
        // 首次启动时确保初始状态正确
        if (!isInitialized)
        {
            // Runs only when Initialize has not already marked the picture initialized.
            ResetToOriginalState();
            isInitialized = true;
        }
    }

    /// <summary>
    /// 组件销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        CleanupResources();
    }
    
    /// <summary>
    /// 清理所有资源
    /// </summary>
    private void CleanupResources()
    {
        // 移除事件监听
        if (buttonComponent != null)
        {
            buttonComponent.onClick.RemoveListener(OnClick);
        }
        
        // 停止所有动画
        KillAnimation();
        
        // 清理回调引用
        onCorrectClick = null;
    }
    
    /// <summary>
    /// 安全地停止动画
    /// </summary>
    private void KillAnimation()
    {
        if (animationSequence != null)
        {
            // Kill(false) does not complete the sequence, so its OnComplete callback never runs
            // when it is killed here.
            if (animationSequence.IsActive() && animationSequence.IsPlaying())
            {
                animationSequence.Kill(false);
            }
            animationSequence = null;
        }
    }
    
    /// <summary>
    /// 重置到原始状态
    /// </summary>
    private void ResetToOriginalState()
    {
        // 恢复颜色
        if (imageComponent != null)
        {
            imageComponent.color = originalColor;
        }
        // 强制还原缩放
        transform.localScale = originalScale;
    }

    //====================== 移动端触摸交互优化 ======================
    /// <summary>
    /// 为移动端添加触摸反馈（防误触）
    /// </summary>
    private void AddTouchFeedback()
    {
        if (buttonComponent == null) return;

        // 移动端优化：禁用按钮过渡效果（避免点击干扰）
        buttonComponent.transition = Selectable.Transition.None;
        // 移动端优化：避免按钮导航干扰
        Navigation nav = buttonComponent.navigation;
        nav.mode = Navigation.Mode.None;
        buttonComponent.navigation = nav;
    }

    //====================== 核心方法 ======================
    /// <summary>
    /// 初始化图片 - 适配移动端批量生成
    /// </summary>
    /// <param name="sprite">图片Sprite</param>
    /// <param name="isTargetPicture">是否为目标图片</param>
    /// <param name="callback">正确点击回调</param>
    public void Initialize(Sprite sprite, bool isTargetPicture, Action callback)
    {
        // 缓存原始状态（避免重复修改）
        if (originalScale == Vector3.zero)
        {
            originalScale = transform.localScale;
        }
        if (imageComponent != null && originalColor.a == 0f)
        {
            originalColor = imageComponent.color;
        }

        // 重置UI状态
        if (imageComponent != null)
        {
            imageComponent.sprite = sprite;
            // Falls back to white when no visible color has been cached.
            imageComponent.color = originalColor.a > 0 ? originalColor : Color.white;
        }

        // 赋值状态
        isTarget = isTargetPicture;
        onCorrectClick = callback;
        // Releases any click lock left from earlier use of this instance.
        isProcessingClick = false;
        // 强制还原缩放（关键：移动端生成时避免残留缩放）
        transform.localScale = originalScale != Vector3.zero ? originalScale : Vector3.one;
        
        // 标记为已初始化
        isInitialized = true;
    }

    /// <summary>
    /// 点击逻辑 - 移动端优化版
    /// </summary>
    private void OnClick()
    {
        // 防误触&重复点击核心判断
        if (isProcessingClick || !isInitialized) return;
        // The lock is set before anything else so repeated taps during an animation are ignored; a
        // target is never unlocked, because it is destroyed instead.
        isProcessingClick = true;

        if (isTarget)
        {
            // 播放正确点击音效
            PlaySound(correctSound);
            // 正确逻辑：遮挡动画后回调
            PlayCorrectAnimation();
        }
        else
        {
            // 播放错误点击音效
            PlaySound(wrongSound);
            // 错误逻辑：温和反馈 + 快速解锁
            PlayWrongClickFeedback();
        }
    }

    /// <summary>
    /// 错误点击反馈 - 快速缩小还原
    /// </summary>
    private void PlayWrongClickFeedback()
    {
        // 先停止可能存在的动画
        KillAnimation();

        // 轻微缩放反馈（移动端快速提示，不干扰操作）
        animationSequence = DOTween.Sequence();
        // Shrink and restore are appended, so they play one after the other.
        animationSequence.Append(transform.DOScale(
            originalScale * touchScaleFeedback, 
            touchFeedbackDuration * 0.5f
        ));
        animationSequence.Append(transform.DOScale(
            originalScale, 
            touchFeedbackDuration * 0.5f
        ));

        // 动画结束后解锁点击
        animationSequence.OnComplete(() =>
        {
            // For a wrong click the lock is released here; if the pulse is killed early,
            // SetInteractable or ResetPicture clear the lock themselves.
            isProcessingClick = false;
            // 移动端优化：快速允许下次点击
            animationSequence = null;
        });
    }

    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="clip">音效剪辑</param>
    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            // 仅当切换音效时才重新设置，减少开销
            if (audioSource.clip != clip)
            {
                // The clip is assigned only when it changes.
                audioSource.clip = clip;
            }
            
            // 停止当前播放（如果有）
            if (audioSource.isPlaying)
            {
                // Stopping first makes rapid clicks restart the sound from the beginning.
                audioSource.Stop();
            }
            
            audioSource.Play();
        }
    }

    /// <summary>
    /// 播放正确遮挡动画
    /// </summary>
    private void PlayCorrectAnimation()
    {
        // 禁用按钮交互（移动端优化）
        if (buttonComponent != null)
        {
            // Turning off the button stops further clicks on a picture that is about to disappear.
            buttonComponent.interactable = false;
        }

        // 先停止可能存在的动画
        KillAnimation();

        // 放大
        animationSequence = DOTween.Sequence();
        // Join runs the fade alongside the growth, so the sequence lasts the longer of
        // scaleDuration and fadeOutDuration, 0.3 s with the defaults.
        animationSequence.Append(transform.DOScale(
            originalScale * scaleMultiplier, 
            scaleDuration
        ));
        // 图片渐隐
        if (imageComponent != null)
        {
            animationSequence.Join(imageComponent.DOFade(0f, fadeOutDuration));
        }

        // The callback runs before the destroy, so the manager updates its count while this
        // picture still exists.
        animationSequence.OnComplete(() =>
        {
            // 执行回调
            onCorrectClick?.Invoke();
            // 销毁图片
            DestroyPicture();
        });
    }

    /// <summary>
    /// 销毁图片 - 资源回收
    /// </summary>
    private void DestroyPicture()
    {
        // 先清理资源
        CleanupResources();

        // 再销毁游戏对象
        if (gameObject != null)
        {
            // CleanupResources has already run, so the listener and the animation are released
            // before the object goes.
            Destroy(gameObject);
        }
    }
    
    //====================== 公开方法 ======================
    /// <summary>
    /// 外部调用：重置图片状态（用于游戏重启等场景）
    /// </summary>
    public void ResetPicture()
    {
        // Does nothing until the picture has been initialized.
        if (!isInitialized) return;
        
        isProcessingClick = false;
        KillAnimation();
        ResetToOriginalState();
        
        if (buttonComponent != null)
        {
            // Brings back the interactivity that a correct click turned off.
            buttonComponent.interactable = true;
        }
    }
    
    /// <summary>
    /// 外部调用：检查图片是否可点击
    /// </summary>
    /// <returns>是否可点击</returns>
    public bool IsClickable()
    {
        // A picture without a button counts as clickable whenever it is initialized and not
        // locked.
        return isInitialized && !isProcessingClick && 
               (buttonComponent == null || buttonComponent.interactable);
    }
    
    /// <summary>
    /// 外部调用：暂停/恢复图片交互
    /// </summary>
    /// <param name="interactable">是否可交互</param>
    public void SetInteractable(bool interactable)
    {
        if (buttonComponent != null)
        {
            buttonComponent.interactable = interactable;
        }
        
        if (!interactable)
        {
            // A killed pulse never reaches its OnComplete, so the lock is cleared directly below.
            KillAnimation();
            isProcessingClick = false;
        }
    }
}
