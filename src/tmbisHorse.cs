/*
 * Drives one clickable horse made of a red image and a blue image; the blue image's offset from
 * the red one varies with the horse's rank. Initialize places the horse and re-enables clicking. A
 * button click raises OnHorseClicked with the horse itself, unless SetClickable(false) has locked
 * it.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

public class tmbisHorse : MonoBehaviour
{
    public event Action<tmbisHorse> OnHorseClicked;

    [Header("UI 组件")]
    [SerializeField] private Button clickButton;
    [SerializeField] private Image redHorseImage;
    [SerializeField] private Image blueHorseImage;

    [Header("材质设置")]
    [SerializeField] private Material multiplyMaterial;

    private RectTransform _rectTransform;
    private bool _isClickable = true;

    /// <summary>
    /// Rank from the manager's shuffle; rank 0 is the horse a click must hit.
    /// </summary>
    public int DistanceRank { get; private set; }

    private void Awake()
    {
        // Cached here because Initialize, called right after instantiation, writes its
        // anchoredPosition.
        _rectTransform = GetComponent<RectTransform>();

        if (clickButton != null)
        {
            clickButton.onClick.AddListener(HandleClick);
        }

        ApplyMultiplyMaterial();
    }

    private void OnDestroy()
    {
        if (clickButton != null)
        {
            clickButton.onClick.RemoveListener(HandleClick);
        }
    }

    public void Initialize(int distanceRank, Vector2 position, Vector2 blueOffset)
    {
        DistanceRank = distanceRank;
        _rectTransform.anchoredPosition = position;

        UpdateDepthVisual(blueOffset);
        _isClickable = true;
        
        if (clickButton != null)
        {
            clickButton.interactable = true;
        }
    }

    private void UpdateDepthVisual(Vector2 blueOffset)
    {
        if (redHorseImage == null || blueHorseImage == null)
        {
            return;
        }

        // The red image is pinned at the horse origin, so the blue offset alone sets the visible
        // gap between them.
        redHorseImage.rectTransform.anchoredPosition = Vector2.zero;
        blueHorseImage.rectTransform.anchoredPosition = blueOffset;
    }

    private void ApplyMultiplyMaterial()
    {
        if (multiplyMaterial != null && blueHorseImage != null)
        {
            blueHorseImage.material = multiplyMaterial;
        }
    }

    public void SetClickable(bool clickable)
    {
        _isClickable = clickable;
        
        if (clickButton != null)
        {
            clickButton.interactable = clickable;
        }
    }

    private void HandleClick()
    {
        // SetClickable keeps this flag and the button's interactable state in step; the flag is
        // checked here as well.
        if (!_isClickable)
        {
            return;
        }

        OnHorseClicked?.Invoke(this);
    }
}
