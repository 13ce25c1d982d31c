/*
 * Controls one card in a flip-to-match game. A click first passes a debounce check, then gates on
 * the card's own state and on the manager's canFlip flag, then starts a flip to the front and
 * reports the card to FcGameManager. The flip is a coroutine that narrows the card's RectTransform
 * along X to zero, swaps which child image is active at the midpoint, then widens it back.
 * isFlipping, isTouchEnabled, isFlipped and isMatched are shared by the click path, the public
 * setters and the coroutine. Touch is off while a flip runs and comes back at the end only if the
 * card is not matched.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/*
 * ==================== 翻牌配对游戏卡片脚本 ====================
 *
 * 【功能】卡片点击效果控制
 *
 * 【卡片动画】
 * - 点击卡片时播放从背面到正面的翻转动画
 * - 配对不一致时播放从正面到背面的翻转动画
 * - 配对成功的卡片被标记为 isMatched 后永久显示正面，不再参与翻转
 * -------------------------------------------------------------------
 */

public class FcCard : MonoBehaviour, IPointerClickHandler, UnityEngine.EventSystems.IEventSystemHandler
{
    [Header("卡片设置")]
    [SerializeField]
    private UnityEngine.UI.Image frontImage; // 卡片正面图片

    [SerializeField]
    private UnityEngine.UI.Image backImage; // 卡片背面图片

    [SerializeField]
    private float flipDuration = 0.3f; // 翻转动画时长

    [Header("卡片状态")]
    public bool isFlipped = false; // 当前是否正面朝上
    public bool isMatched = false; // 是否已匹配成功
    public int cardId; // 卡片ID，用于匹配

    private FcGameManager gameManager; // 游戏管理器引用
    /// <summary>
    /// Cleared for the length of every flip and permanently by SetMatched; only FlipAnimation sets
    /// it back to true.
    /// </summary>
    private bool isTouchEnabled = true; // 是否可点击
    private bool isFlipping = false; // 是否正在翻转
    /// <summary>
    /// Kept so that a new FlipCard call or OnDestroy can stop a running flip.
    /// </summary>
    private Coroutine flipCoroutine; // 翻转协程引用
    private RectTransform rectTransform; // 组件自身的RectTransform

    // 点击防抖 - 防止快速连续点击
    private float lastClickTime = 0f;
    /// <summary>
    /// Minimum seconds between accepted clicks. lastClickTime is refreshed before the state gates
    /// run, so even a rejected click restarts the window.
    /// </summary>
    private const float CLICK_COOLDOWN = 0.1f;

    #region Unity生命周期方法

    private void Awake()
    {
        // Cached here because FlipAnimation writes this transform's scale on every frame of a
        // flip.
        rectTransform = GetComponent<UnityEngine.RectTransform>();
        InitializeComponents();
    }

    private void Start()
    {
        // 获取游戏管理器引用
        if (gameManager == null)
        {
            // Searched only when no manager was assigned; while it stays null, OnCardClick ignores
            // every click.
            gameManager = FindObjectOfType<FcGameManager>();
        }
    }

    private void OnDestroy()
    {
        // 清理协程
        if (flipCoroutine != null)
        {
            StopCoroutine(flipCoroutine);
            flipCoroutine = null;
        }
        gameManager = null;
        frontImage = null;
        backImage = null;
        rectTransform = null;
    }

    #endregion

    #region 初始化方法

    // 初始化组件
    private void InitializeComponents()
    {
        // 如果组件未在Inspector中设置，尝试自动查找
        if (frontImage == null)
        {
            // Looks for direct children named Front and Back, and only when the Inspector fields
            // are empty.
            Transform frontTransform = transform.Find("Front");
            if (frontTransform != null)
            {
                frontImage = frontTransform.GetComponent<Image>();
            }
        }

        if (backImage == null)
        {
            Transform backTransform = transform.Find("Back");
            if (backTransform != null)
            {
                backImage = backTransform.GetComponent<Image>();
            }
        }

        // 确保图片不影响射线投射（不会阻挡点击）
        if (frontImage != null)
        {
            frontImage.preserveAspect = true;
            // Children don't take raycasts, so the pointer hits this object's own Image and
            // OnPointerClick fires on the card.
            frontImage.raycastTarget = false;
        }
        if (backImage != null)
        {
            backImage.preserveAspect = true;
            backImage.raycastTarget = false;
        }

        // 确保自身有Image组件接收点击（父对象的Image不受子对象影响）
        Image selfImage = GetComponent<Image>();
        if (selfImage == null)
        {
            // Gives the card a raycast target even when it has no Image. The clear colour keeps
            // that image invisible.
            selfImage = gameObject.AddComponent<Image>();
            selfImage.color = Color.clear; // 透明
        }
        selfImage.raycastTarget = true; // 确保父对象可以接收射线
    }

    #endregion

    #region 事件处理方法

    // 处理卡片点击事件
    public void OnPointerClick(PointerEventData eventData)
    {
        OnCardClick();
    }

    // 卡片点击逻辑
    private void OnCardClick()
    {
        // 防抖检查
        if (Time.time - lastClickTime < CLICK_COOLDOWN)
        {
            return;
        }

        lastClickTime = Time.time;

        // A card that is disabled, mid-flip, already face up or matched ignores clicks, so it is
        // never reported twice.
        if (!isTouchEnabled || isFlipping || isFlipped || isMatched)
        {
            return;
        }

        // 检查游戏管理器状态
        if (gameManager == null || !gameManager.canFlip)
        {
            return;
        }

        // 执行翻转动画并通知游戏管理器
        FlipCard(true);
        // FlipCard(true) runs first, so when the manager is called the card is either mid-flip
        // with touch off or already face up.
        gameManager.OnCardClicked(this);
    }

    #endregion

    #region 公共方法

    // 设置卡片图片和ID
    public void SetCard(Sprite sprite, int id)
    {
        // A missing sprite or front image leaves both the sprite and cardId unchanged.
        if (frontImage == null || sprite == null)
        {
            return;
        }

        frontImage.sprite = sprite;
        cardId = id;
    }

    // 设置触摸是否可用
    public void SetTouchEnabled(bool enabled)
    {
        isTouchEnabled = enabled;
    }

    // 翻转卡片
    public void FlipCard(bool toFront)
    {
        // 防止重复翻转
        if (isFlipping || isFlipped == toFront || frontImage == null || backImage == null)
        {
            // A request made during a flip is dropped, not queued. A request for the side already
            // showing is dropped too, and flips never happen while either image is missing.
            return;
        }

        // 停止之前的翻转协程
        if (flipCoroutine != null)
        {
            StopCoroutine(flipCoroutine);
            flipCoroutine = null;
        }

        // 如果GameObject非激活，直接设置状态
        if (!gameObject.activeInHierarchy)
        {
            // Coroutines can't run on an inactive object, so the final side is applied at once
            // with no animation.
            ShowFront(toFront);
            return;
        }

        flipCoroutine = StartCoroutine(FlipAnimation(toFront));
    }

    // 直接显示指定面
    public void ShowFront(bool front)
    {
        if (frontImage == null || backImage == null)
        {
            return;
        }

        // Swaps sides instantly. Scale, isFlipping and touch are left as they were.
        isFlipped = front;
        frontImage.gameObject.SetActive(front);
        backImage.gameObject.SetActive(!front);
    }

    // 设置卡片为已匹配状态
    public void SetMatched()
    {
        // Clearing touch here, together with the check at the end of FlipAnimation, keeps a
        // matched card unclickable even if it was still flipping.
        isMatched = true;
        isTouchEnabled = false;
    }

    #endregion

    #region 私有方法和协程

    // 翻转动画协程
    private System.Collections.IEnumerator FlipAnimation(bool toFront)
    {
        isFlipping = true;
        isTouchEnabled = false;

        float elapsedTime = 0f;
        // The card always ends at unit scale, whatever scale it had before the flip.
        Vector3 originalScale = Vector3.one;

        // 开始翻转动画前，先显示旧面
        frontImage.gameObject.SetActive(!toFront);
        // The side being left is shown during the first half; the target side appears only after
        // the midpoint.
        backImage.gameObject.SetActive(toFront);

        // 翻转动画过程
        while (elapsedTime < flipDuration)
        {
            // Example with flipDuration 0.3: at elapsed 0.075, progress is 0.25 and scaleX is 0.5.
            // At 0.225, progress is 0.75 and scaleX is again 0.5, now with the new side showing.
            float progress = elapsedTime / flipDuration;

            // X轴缩放从1变到0再变回1（翻转效果）
            if (progress < 0.5f)
            {
                // 前半段：从全尺寸缩小到0
                float scaleX = Mathf.Lerp(1f, 0f, progress * 2f);
                rectTransform.localScale = new Vector3(scaleX, 1f, 1f);
            }
            else
            {
                // 在接近中点时切换面
                if (frontImage.gameObject.activeSelf != toFront) // 在0.5附近切换面
                {
                    // Runs on the first frame past the midpoint; the activeSelf check makes the
                    // swap happen only once.
                    frontImage.gameObject.SetActive(toFront);
                    backImage.gameObject.SetActive(!toFront);
                }

                // 后半段：从0放大到全尺寸
                float scaleX = Mathf.Lerp(0f, 1f, (progress - 0.5f) * 2f);
                rectTransform.localScale = new Vector3(scaleX, 1f, 1f);
            }

            // Time advances after the frame's scale is set, so the first frame draws progress 0 at
            // full width.
            elapsedTime += Time.deltaTime;
            yield return null;
        }

        // 确保动画结束时恢复正常尺寸
        rectTransform.localScale = originalScale;

        // 设置最终显示的面
        frontImage.gameObject.SetActive(toFront);
        backImage.gameObject.SetActive(!toFront);
        // isFlipped changes only when the animation ends, which is why OnCardClick also checks
        // isFlipping.
        isFlipped = toFront;

        isFlipping = false;
        flipCoroutine = null;

        if (!isMatched)
        {
            // Matched cards stay untouchable after their last flip.
            isTouchEnabled = true;
        }
    }

    #endregion
}
