using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

/// <summary>
/// 单个小动物的逻辑控制
/// 负责管理动物的视觉表现和交互行为
/// 使用UI Image组件显示动物图片
/// 实现缩放动画效果和缓动函数
/// 优化移动端适配和UI系统支持
/// </summary>
public class DxAnimal : MonoBehaviour, IPointerClickHandler
{
    /// <summary>
    /// Public so it can be set in the Inspector; Awake falls back to this object's Image.
    /// </summary>
    [Header("组件引用")]
    public Image animalImage;  // 动物图片的Image组件（公共访问）

    // 类型属性
    public int animalType { get; private set; }  // 动物类型

    // 状态管理
    private bool isSelected = false;  // 是否被选中

    // 动画常量
    private const float SELECTED_SCALE = 1.1f;  // 选中时的缩放比例
    private const float NORMAL_SCALE = 1.0f;   // 正常缩放比例
    private const float ANIMATION_DURATION = 0.1f;  // 动画持续时间

    // 性能优化 - 组件缓存
    private RectTransform rectTransform;  // 缓存RectTransform组件
    private Coroutine currentAnimation;  // 当前执行的动画协程

    /// <summary>
    /// Unity生命周期方法 - 在对象创建时调用一次
    /// </summary>
    void Awake()
    {
        // 获取必要组件
        if (animalImage == null)
            animalImage = GetComponent<Image>();

        rectTransform = GetComponent<RectTransform>();
    }

    /// <summary>
    /// Unity生命周期方法 - 在脚本启动时调用
    /// </summary>
    void Start()
    {
        // isSelected already starts false, so this returns without animating; the tile keeps its
        // current scale.
        SetSelected(false);
    }

    /// <summary>
    /// 根据动物类型初始化动物
    /// 设置对应的图片和视觉状态
    /// </summary>
    /// <param name="type">动物类型</param>
    /// <param name="sprite">对应的精灵图片</param>
    public void Initialize(int type, Sprite sprite)
    {
        // 设置动物类型
        animalType = type;
        
        // 设置图片
        if (animalImage != null && sprite != null)
        {
            animalImage.sprite = sprite;
            
            // 设置适合填满按钮的Image参数
            animalImage.preserveAspect = true;  // 保持宽高比
            animalImage.type = Image.Type.Simple;  // 简单类型
            animalImage.color = Color.white;  // 重置颜色
            
            // 设置RectTransform适合填满按钮
            SetupRectTransformForMobile();
        }
    }
    
    // 为移动端设置RectTransform
    private void SetupRectTransformForMobile()
    {
        // Size comes from the game manager when one exists, otherwise 140, applied equally to
        // width and height.
        if (rectTransform == null) return;
        
        // 获取动物尺寸设置
        float animalSize = DxGameManager.Instance != null ? DxGameManager.Instance.animalSize : 140f;
        
        // 设置锚点到父容器中心，确保相对于按钮中心定位
        rectTransform.anchorMin = Vector2.one * 0.5f;    // 锚点在父容器中心
        rectTransform.anchorMax = Vector2.one * 0.5f;    // 锚点在父容器中心
        rectTransform.pivot = Vector2.one * 0.5f;        // 轴心在中心
        
        // 设置动物大小 - 与按钮相同
        rectTransform.sizeDelta = new Vector2(animalSize, animalSize);
        
        // 重置旋转和缩放
        transform.localRotation = Quaternion.identity;
        // The scale reset skips SetSelected, so isSelected may stay true while the scale reads 1.
        transform.localScale = Vector3.one * 1f;  // 原始大小
    }

    /// <summary>
    /// 公共方法 - 由GameManager调用设置选中状态
    /// 带有缩放动画效果
    /// </summary>
    /// <param name="selected">是否选中</param>
    public void SetSelected(bool selected)
    {
        // 如果状态没有改变，直接返回
        if (isSelected == selected)
            return;
        
        isSelected = selected;
        
        // 停止当前动画
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
        }
        
        // 开始新的缩放动画
        float targetScale = selected ? SELECTED_SCALE : NORMAL_SCALE;
        // A new tween begins from the current scale, so reversing mid-animation does not jump.
        currentAnimation = StartCoroutine(AnimateScale(targetScale));
    }

    /// <summary>
    /// 缓动函数 - 平滑的动画效果
    /// </summary>
    /// <param name="targetScale">目标缩放值</param>
    /// <returns>协程迭代器</returns>
    private IEnumerator AnimateScale(float targetScale)
    {
        // 获取起始缩放状态
        Vector3 startScale = transform.localScale;
        Vector3 endScale = Vector3.one * targetScale;
        
        // 使用SmoothStep缓动函数实现平滑动画
        float elapsedTime = 0f;
        
        // t can go past 1 on the last frame; the smoothstep then overshoots slightly, which is why
        // endScale is assigned after the loop.
        while (elapsedTime < ANIMATION_DURATION)
        {
            elapsedTime += Time.deltaTime;
            float t = elapsedTime / ANIMATION_DURATION;
            
            // SmoothStep缓动函数 - 开始和结束都很平滑
            t = t * t * (3f - 2f * t);
            
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
            yield return null;
        }
        
        // 确保最终值精确
        transform.localScale = endScale;
        currentAnimation = null;
    }

    /// <summary>
    /// 鼠标点击事件处理 - UI系统专用
    /// 通过GameManager处理点击逻辑
    /// </summary>
    public void OnPointerClick(PointerEventData eventData)
    {
        // 检查左键点击
        if (eventData.button == PointerEventData.InputButton.Left)
        {
            OnAnimalClicked();
        }
    }

    /// <summary>
    /// 处理动物点击逻辑
    /// 通知GameManager处理点击事件
    /// </summary>
    private void OnAnimalClicked()
    {
        // 通知GameManager处理选中逻辑
        if (DxGameManager.Instance != null)
        {
            DxGameManager.Instance.OnAnimalClicked(this);
        }
    }

    /// <summary>
    /// 播放动物消失动画
    /// 用于正确点击后的消失效果
    /// </summary>
    /// <param name="onComplete">动画完成后的回调函数</param>
    public void PlayDestroyAnimation(System.Action onComplete = null)
    {
        // 停止当前动画
        if (currentAnimation != null)
        {
            // The stopped handle is overwritten straight away, so the scale tween cannot fight the
            // fade.
            StopCoroutine(currentAnimation);
        }

        // 开始消失动画
        currentAnimation = StartCoroutine(DestroyAnimationCoroutine(onComplete));
    }

    /// <summary>
    /// 动物消失动画协程
    /// 包含缩放和淡出效果
    /// </summary>
    /// <param name="onComplete">动画完成回调</param>
    /// <returns>协程迭代器</returns>
    private IEnumerator DestroyAnimationCoroutine(System.Action onComplete)
    {
        // 动画常量
        const float DESTROY_DURATION = 0.3f;  // 消失动画持续时间

        // 获取起始状态
        Vector3 originalScale = transform.localScale;
        // animalImage is dereferenced without a null check; this coroutine needs an Image.
        Color originalColor = animalImage.color;

        // 播放消失动画
        float elapsed = 0f;

        while (elapsed < DESTROY_DURATION)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / DESTROY_DURATION;

            // 缩放动画 - 从当前大小缩小到0
            transform.localScale = Vector3.Lerp(originalScale, Vector3.zero, t);

            // 淡出动画 - 从当前透明度渐变到透明
            Color newColor = originalColor;
            // Alpha always fades from 1, not the starting alpha, and t may exceed 1 on the last
            // frame.
            newColor.a = Mathf.Lerp(1f, 0f, t);
            animalImage.color = newColor;

            yield return null;
        }

        // 调用完成回调
        onComplete?.Invoke();
    }

    /// <summary>
    /// Unity生命周期方法 - 对象销毁时调用
    /// 清理资源和停止动画
    /// </summary>
    void OnDestroy()
    {
        // 停止正在执行的动画协程
        if (currentAnimation != null)
        {
            StopCoroutine(currentAnimation);
            currentAnimation = null;
        }
    }
}
