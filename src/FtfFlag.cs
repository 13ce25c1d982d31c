/*
 * Represents one clickable flag tile in a UI grid. Pointer down and up scale the tile through a
 * coroutine, and a click tells FtfGameManager whether it was the target. SetFlag assigns the
 * sprite and the target mark and clears the clicked state. gameManager is assigned by the spawner,
 * or Start falls back to the singleton and then a scene search. A target click hides the object
 * and locks further input; a wrong click flashes red and leaves the tile clickable.
 * animationCoroutine holds the one running animation, and every new animation stops the previous
 * one first.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

public class FtfFlag : MonoBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler
{
	[Header("组件引用")]
	public Image flagImage;
	
	[Header("触摸反馈")]
	public bool enableTouchFeedback = true;
	/// <summary>
	/// Multiplier applied to originalScale while pressed; 0.95 on a scale of 1 gives 0.95.
	/// </summary>
	public float touchScaleFactor = 0.95f;
	/// <summary>
	/// Seconds each scale transition lasts.
	/// </summary>
	public float feedbackDuration = 0.1f;
	
	[HideInInspector]
	public FtfGameManager gameManager;
	
	private bool isTargetFlag;
	private bool hasBeenClicked;
	private Coroutine animationCoroutine;
	/// <summary>
	/// Captured in Awake, so presses and StopAllAnimations return to the scale the object had then,
	/// not to 1.
	/// </summary>
	private Vector3 originalScale;
	private bool isPressed = false;
	/// <summary>
	/// If a flash is stopped midway, isFlashing stays true, so the next flash reuses flashBaseColor
	/// instead of treating a half-red colour as the base.
	/// </summary>
	private bool isFlashing = false;
	private Color flashBaseColor;

	// 初始化
	private void Awake()
	{
		// 获取必需的组件
		if (flagImage == null)
		{
			flagImage = GetComponent<Image>();
			
			// 如果仍然没有找到Image组件，禁用脚本避免错误
			if (flagImage == null)
			{
				// With the script disabled, OnPointerDown and OnPointerClick return early, so
				// isPressed is never set and OnPointerUp returns too.
				enabled = false;
				return;
			}
		}
		
		// 保存原始缩放
		originalScale = transform.localScale;
		
		// 确保图片组件支持触摸检测
		if (flagImage != null)
		{
			flagImage.raycastTarget = true;
		}
	}

	// 启动时初始化
	private void Start()
	{
		// 确保游戏管理器引用存在
		if (gameManager == null)
		{
			gameManager = FtfGameManager.Instance;
			
			// 如果单例模式仍不可用，尝试直接查找
			if (gameManager == null)
			{
				gameManager = FindObjectOfType<FtfGameManager>();
			}
		}
	}

	// 设置国旗属性
	public void SetFlag(Sprite sprite, bool isTarget)
	{
		if (flagImage != null)
		{
			flagImage.sprite = sprite;
		}
		
		isTargetFlag = isTarget;
		hasBeenClicked = false;
	}

	// 指针按下事件
	public void OnPointerDown(PointerEventData eventData)
	{
		// No press feedback once the target has been found or while disabled.
		if (hasBeenClicked || !enabled) return;
		
		isPressed = true;
		
		if (enableTouchFeedback)
		{
			// 播放按下动画
			if (animationCoroutine != null)
			{
				StopCoroutine(animationCoroutine);
			}
			animationCoroutine = StartCoroutine(ScaleAnimation(touchScaleFactor));
		}
	}

	// 指针抬起事件
	public void OnPointerUp(PointerEventData eventData)
	{
		// Ignores a release without an accepted press, such as one rejected above.
		if (!isPressed) return;
		
		isPressed = false;
		
		if (enableTouchFeedback)
		{
			// 恢复正常大小
			if (animationCoroutine != null)
			{
				StopCoroutine(animationCoroutine);
			}
			animationCoroutine = StartCoroutine(ScaleAnimation(1.0f));
		}
	}

	// 被点击时的处理
	public void OnPointerClick(PointerEventData eventData)
	{
		// 已点击过或禁用状态下不响应
		if (hasBeenClicked || !enabled) return;

		// 检查游戏状态
		if (gameManager == null || !gameManager.IsGameActive)
			return;

		// 正确的国旗
		if (isTargetFlag)
		{
			// Locks out further presses and clicks until SetFlag clears it.
			hasBeenClicked = true;
			
			// 通知游戏管理器
			gameManager.OnFlagClicked(true);
			
			// 隐藏国旗
			gameObject.SetActive(false);
		}
		// 错误的国旗
		else
		{
			// 停止正在进行的动画
			if (animationCoroutine != null)
			{
				StopCoroutine(animationCoroutine);
			}
			
			// 闪烁动画
			animationCoroutine = StartCoroutine(WrongFlagAnimation());
			
			// 通知游戏管理器
			gameManager.OnFlagClicked(false);
		}
	}
	
	// 缩放动画协程
	private System.Collections.IEnumerator ScaleAnimation(float targetScale)
	{
		// 检查transform是否有效
		if (transform == null) yield break;
		
		// Starting from the current scale lets a release during the press animation ease back from
		// wherever it stopped.
		Vector3 startScale = transform.localScale;
		Vector3 endScale = originalScale * targetScale;
		
		float elapsed = 0f;
		
		while (elapsed < feedbackDuration)
		{
			elapsed += Time.deltaTime;
			// On the last frame t can exceed 1; Lerp clamps it, and the assignment after the loop
			// snaps to the exact end scale.
			float t = elapsed / feedbackDuration;
			transform.localScale = Vector3.Lerp(startScale, endScale, t);
			yield return null;
		}
		
		transform.localScale = endScale;
		animationCoroutine = null;
	}

	// 错误国旗闪烁动画协程
	private System.Collections.IEnumerator WrongFlagAnimation()
	{
		if (flagImage == null) yield break;
		
		if (!isFlashing)
		{
			flashBaseColor = flagImage.color;
			isFlashing = true;
		}
		Color originalColor = flashBaseColor;
		Color redColor = new Color(1f, 0.4f, 0.4f, originalColor.a); // 红色错误指示
		float flashDuration = 0.15f; // 缩短闪烁时间
		float elapsed = 0f;
		
		while (elapsed < flashDuration)
		{
			elapsed += Time.deltaTime;
			// PingPong over elapsed*8 reaches full red at 0.125 s, and by 0.15 s it is back at 0.8
			// before the colour is restored.
			float t = Mathf.PingPong(elapsed * 8f, 1f); // 加快闪烁频率
			flagImage.color = Color.Lerp(originalColor, redColor, t);
			yield return null;
		}
		
		flagImage.color = originalColor;
		isFlashing = false;
		animationCoroutine = null;
	}
	
	/// <summary>
	/// 停止所有动画并重置状态
	/// </summary>
	public void StopAllAnimations()
	{
		// 停止所有协程
		if (animationCoroutine != null)
		{
			StopCoroutine(animationCoroutine);
			animationCoroutine = null;
		}
		
		// 重置变换
		if (transform != null)
		{
			transform.localScale = originalScale;
		}
		
		// 重置颜色
		if (flagImage != null)
		{
			// Resets to white, not to flashBaseColor.
			flagImage.color = Color.white;
		}
		
		isFlashing = false;
		isPressed = false;
	}
	
	private void OnDestroy()
	{
		StopAllCoroutines();
		gameManager = null;
		animationCoroutine = null;
	}
}
