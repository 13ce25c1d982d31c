/*
 * Drives one clickable star made of a red and a blue image, whose horizontal offset from each
 * other encodes its distance rank. The manager calls Initialize to set the rank, position and
 * offset, then listens to OnStarSelected, which the button raises on each click. MarkAsSolved
 * shows the check-mark image, and PlayErrorFlash pulses the alpha of both images. _flashRoutine
 * holds the running flash, so a new flash or a reset stops the old one first.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 单颗星星的运行时行为脚本。
/// 通过程序化设置红蓝星层级来模拟光谱红移现象。
/// </summary>
public class xxsjStar : MonoBehaviour
{
    [Header("UI 组件")]
    [SerializeField] private Button clickButton;
    [SerializeField] private Image redStarImage;
    [SerializeField] private Image blueStarImage;
    [SerializeField] private Image correctSymbolImage;

    [Header("反馈设置")]
    [SerializeField] private float errorFlashDuration = 0.25f;

    private RectTransform _rectTransform;
    private Coroutine _flashRoutine;

    public event Action<xxsjStar> OnStarSelected;

    public int DistanceRank { get; private set; }

    private void Awake()
    {
        // Initialize positions the star through this cached RectTransform, so Awake must have run
        // before it.
        _rectTransform = GetComponent<RectTransform>();
        if (clickButton != null)
        {
            clickButton.onClick.AddListener(HandleClick);
        }
    }

    private void OnDestroy()
    {
        if (clickButton != null)
        {
            clickButton.onClick.RemoveListener(HandleClick);
        }
    }

    /// <summary>
    /// 初始化星星展示的层级与位置。
    /// </summary>
    /// <param name="distanceRank">在当前关卡中的距离排名，0 表示最近。</param>
    /// <param name="normalizedRank">归一化后的距离排名，用于红蓝星的相对偏移。</param>
    /// <param name="anchoredPosition">星星在面板中的位置。</param>
    /// <param name="blueOffset">蓝星在红星基础上的偏移。</param>
    public void Initialize(int distanceRank, float normalizedRank, Vector2 anchoredPosition, Vector2 blueOffset)
    {
        DistanceRank = distanceRank;
        _rectTransform.anchoredPosition = anchoredPosition;

        UpdateDepthVisual(blueOffset);
        ResetVisualState();

        if (correctSymbolImage != null)
        {
            correctSymbolImage.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 仅用于视觉反馈，逻辑上星星会被保留在场景中。
    /// </summary>
    /// <param name="solvedIndex">当前关卡中的解题顺序索引。</param>
    public void MarkAsSolved(int solvedIndex)
    {
        if (_flashRoutine != null)
        {
            StopCoroutine(_flashRoutine);
        }

        if (correctSymbolImage != null)
        {
            correctSymbolImage.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// 将星星恢复到默认视觉状态。
    /// </summary>
    public void ResetVisualState()
    {
        if (_flashRoutine != null)
        {
            StopCoroutine(_flashRoutine);
            _flashRoutine = null;
        }

        if (correctSymbolImage != null)
        {
            correctSymbolImage.gameObject.SetActive(false);
        }

        SetImageAlpha(redStarImage, 1f);
        SetImageAlpha(blueStarImage, 1f);
    }

    /// <summary>
    /// 触发错误点击的闪烁反馈。
    /// </summary>
    public void PlayErrorFlash()
    {
        if (_flashRoutine != null)
        {
            StopCoroutine(_flashRoutine);
        }

        _flashRoutine = StartCoroutine(FlashRoutine());
    }

    private void HandleClick()
    {
        OnStarSelected?.Invoke(this);
    }

    private void UpdateDepthVisual(Vector2 blueOffset)
    {
        if (redStarImage == null || blueStarImage == null)
        {
            return;
        }

        // Red sits at the star's center and blue is placed relative to it, so only the offset
        // carries the rank. If either image is missing, neither is moved.
        redStarImage.rectTransform.anchoredPosition = Vector2.zero;
        blueStarImage.rectTransform.anchoredPosition = blueOffset;
    }

    private IEnumerator FlashRoutine()
    {
        float timer = 0f;

        while (timer < errorFlashDuration)
        {
            // PingPong on Time.time*8 swings t from 0 to 1 and back every 0.25 s, so alpha pulses
            // between 0.3 and 1. The default 0.25 s duration covers about one full pulse, and the
            // starting phase depends on the global clock.
            float t = Mathf.PingPong(Time.time * 8f, 1f);
            float alpha = Mathf.Lerp(0.3f, 1f, t);

            SetImageAlpha(redStarImage, alpha);
            SetImageAlpha(blueStarImage, alpha);

            // The timer grows by frame time, so a flash lasts at least errorFlashDuration, rounded
            // up to whole frames.
            timer += Time.deltaTime;
            yield return null;
        }

        // Ending by restoring alpha 1 undoes a final frame that left it dimmed.
        SetImageAlpha(redStarImage, 1f);
        SetImageAlpha(blueStarImage, 1f);
        // Clearing the handle records that no flash is running, so later stop calls skip it.
        _flashRoutine = null;
    }

    private static void SetImageAlpha(Graphic graphic, float alpha)
    {
        if (graphic == null)
        {
            return;
        }

        // Color is a struct returned by value, so it is copied, changed and assigned back for the
        // change to take effect.
        Color color = graphic.color;
        color.a = alpha;
        graphic.color = color;
    }
}
