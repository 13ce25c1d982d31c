/*
 * Moves the player sprite along the platform row and displays its depth. SetDepth slides the blue
 * image by depth times maxBlueOffset. Jump starts a coroutine that animates a horizontal move with
 * a small arc, snaps to the end point and then calls the caller's callback. isMoving blocks a
 * second jump until the coroutine finishes.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;

/// <summary>
/// 玩家鲸鱼控制器
/// </summary>
public class typtPlayerController : MonoBehaviour
{
 [Header("移动设置")]
 [SerializeField] private float jumpDuration = 0.5f;
 [SerializeField] private AnimationCurve jumpCurve = AnimationCurve.EaseInOut(0, 0, 1, 1);

 [Header("图片组件")]
 [SerializeField] private Image redWhaleImage;
 [SerializeField] private Image blueWhaleImage;
 
 [Header("材质设置")]
 [SerializeField] private Material multiplyMaterial;
 
 [Header("深度设置")]
 [SerializeField] private float maxBlueOffset = 200f;
 
 /// <summary>
 /// 当前深度值（0-1之间，0表示完全错位，1表示完全重叠）
 /// </summary>
 private float currentDepth = 0.5f;
 
 /// <summary>
 /// 玩家位置
 /// </summary>
 private RectTransform rectTransform;
 private Vector2 startPosition;
 private bool isMoving = false;
 
 /// <summary>
 /// 跳跃完成回调
 /// </summary>
 private Action onJumpComplete;
 
 private void Awake()
 {
     // 获取RectTransform组件
     rectTransform = GetComponent<RectTransform>();
     
     // 如果没有设置图片组件，尝试自动查找
     if (redWhaleImage == null || blueWhaleImage == null)
     {
         Image[] images = GetComponentsInChildren<Image>();
         foreach (var image in images)
         {
             if (image.name.Contains("红") || image.name.Contains("Red"))
             {
                 redWhaleImage = image;
             }
             else if (image.name.Contains("蓝") || image.name.Contains("Blue"))
             {
                 blueWhaleImage = image;
             }
         }
     }
 }
 
 private void Start()
 {
     if (rectTransform != null)
     {
         // Start runs after the spawning code has placed the player, so this records the spawn
         // spot that ResetToStartPosition returns to.
         startPosition = rectTransform.anchoredPosition;
     }
     
     // 应用正片叠底混合模式
     ApplyMultiplyMaterial();
 }
 
 /// <summary>
 /// 应用正片叠底材质
 /// </summary>
 private void ApplyMultiplyMaterial()
 {
     if (multiplyMaterial != null && blueWhaleImage != null)
     {
         blueWhaleImage.material = multiplyMaterial;
     }
 }
 
 /// <summary>
 /// 重置到初始位置
 /// </summary>
 public void ResetToStartPosition()
 {
     if (rectTransform != null)
     {
         rectTransform.anchoredPosition = startPosition;
     }
     isMoving = false;
 }
 
 /// <summary>
 /// 设置玩家深度
 /// </summary>
 /// <param name="overlapRatio">重叠比例（0-1）</param>
 public void SetDepth(float overlapRatio)
 {
     currentDepth = Mathf.Clamp01(overlapRatio);
     UpdateBlueImagePosition();
 }

 /// <summary>
 /// 获取玩家深度
 /// </summary>
 public float GetDepth()
 {
     return currentDepth;
 }
 
 /// <summary>
 /// 更新蓝色图片位置
 /// </summary>
 private void UpdateBlueImagePosition()
 {
     if (blueWhaleImage == null)
     {
         return;
     }

     RectTransform blueRect = blueWhaleImage.rectTransform;
     if (blueRect == null)
     {
         return;
     }

     // Example: depth 0.5 with the default 200 gives x = 100, the same shift a platform of equal
     // depth shows with its own default.
     float offset = currentDepth * maxBlueOffset;
     Vector2 bluePosition = blueRect.anchoredPosition;
     bluePosition.x = offset;
     blueRect.anchoredPosition = bluePosition;
 }
 
 /// <summary>
 /// 跳跃到指定位置
 /// </summary>
 public void Jump(float distance, Action onComplete = null)
 {
     if (isMoving)
     {
         return;
     }
     
     // 确保玩家对象是激活的（实例化时可能未激活）
     if (!gameObject.activeSelf)
     {
         gameObject.SetActive(true);
     }
     
     isMoving = true;
     // Stored in a field because the coroutine calls it at the end; it is cleared after use so a
     // later jump without a callback does not repeat it.
     onJumpComplete = onComplete;
     
     StartCoroutine(JumpCoroutine(distance));
 }
 
 /// <summary>
 /// 跳跃协程
 /// </summary>
 private IEnumerator JumpCoroutine(float distance)
 {
     // Without a RectTransform the jump completes at once, so the caller's callback still fires.
     if (rectTransform == null)
     {
         isMoving = false;
         onJumpComplete?.Invoke();
         yield break;
     }

     Vector2 startPos = rectTransform.anchoredPosition;
     Vector2 endPos = startPos + new Vector2(distance, 0f);

     // 跳跃动画
     float elapsed = 0f;
     // A jumpDuration of 0 or less skips the animation and goes straight to the final snap.
     while (elapsed < jumpDuration)
     {
         elapsed += Time.deltaTime;
         float t = elapsed / jumpDuration;
         
         // 使用动画曲线
         float curveValue = jumpCurve.Evaluate(t);
         
         // 计算当前位置（只在X方向移动，Y方向保持不变）
         Vector2 currentPos = Vector2.Lerp(startPos, endPos, curveValue);
         
         // 添加一点垂直偏移，模拟跳跃效果
         float jumpHeight = Mathf.Sin(t * Mathf.PI) * 30f;
         // The arc is sin(t·π)·30, which is 0 at start and end and peaks at 30 units at t = 0.5,
         // added to the starting height.
         currentPos.y = startPos.y + jumpHeight;
         
         rectTransform.anchoredPosition = currentPos;
         
         yield return null;
     }
     
     // Final snap, needed because t can pass 1 on the last frame: it puts the player exactly
     // distance units to the right at its starting height, which lines the landing up with
     // platform positions.
     rectTransform.anchoredPosition = endPos;
     
     isMoving = false;
     
     // 调用跳跃完成回调
     onJumpComplete?.Invoke();
     onJumpComplete = null;
 }
 
 /// <summary>
 /// 获取玩家位置
 /// </summary>
 public Vector2 GetPosition()
 {
     if (rectTransform != null)
     {
         return rectTransform.anchoredPosition;
     }
     return Vector2.zero;
 }
 
 /// <summary>
 /// 是否正在移动
 /// </summary>
 public bool IsMoving()
 {
     return isMoving;
 }
}
