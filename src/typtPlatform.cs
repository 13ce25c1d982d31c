/*
 * Holds one platform's depth and position. A depth from 0 to 1 is shown by sliding a blue image
 * sideways against a red one; the platform manager sets depth and position, and the game manager
 * reads them back to judge a landing.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 平台组件
/// </summary>
public class typtPlatform : MonoBehaviour
{
 [Header("图片组件")]
 [SerializeField] private Image redPlatformImage;
 [SerializeField] private Image bluePlatformImage;
 
 [Header("材质设置")]
 [SerializeField] private Material multiplyMaterial;

 /// <summary>
 /// 平台深度（0-1之间，0表示完全错位，1表示完全重叠）
 /// </summary>
 private float currentDepth = 0.5f;
 
 /// <summary>
 /// 平台位置
 /// </summary>
 private RectTransform rectTransform;
 private Vector2 position;
 
 private void Awake()
 {
     // 获取RectTransform组件
     rectTransform = GetComponent<RectTransform>();
     
     // 如果没有设置图片组件，尝试自动查找
     if (redPlatformImage == null || bluePlatformImage == null)
     {
         // When either image is unassigned, child images are picked by name; a later matching
         // child overwrites an earlier one, including a field that was already assigned.
         Image[] images = GetComponentsInChildren<Image>();
         foreach (var image in images)
         {
             if (image.name.Contains("红") || image.name.Contains("Red"))
             {
                 redPlatformImage = image;
             }
             else if (image.name.Contains("蓝") || image.name.Contains("Blue"))
             {
                 bluePlatformImage = image;
             }
         }
     }
     
     // 应用正片叠底混合模式
     ApplyMultiplyMaterial();
 }
 
 /// <summary>
 /// 应用正片叠底材质
 /// </summary>
 private void ApplyMultiplyMaterial()
 {
     if (multiplyMaterial != null && bluePlatformImage != null)
     {
         bluePlatformImage.material = multiplyMaterial;
     }
 }
 
 /// <summary>
 /// 设置平台深度
 /// </summary>
 /// <param name="overlapRatio">重叠比例（0-1）</param>
 /// <param name="maxBlueOffset">蓝色平台最大偏移量</param>
 public void SetDepth(float overlapRatio, float maxBlueOffset)
 {
     // Clamped so that out-of-range ratios still give an offset between 0 and maxBlueOffset.
     currentDepth = Mathf.Clamp01(overlapRatio);
     UpdateBlueImagePosition(maxBlueOffset);
 }

 /// <summary>
 /// 获取平台深度
 /// </summary>
 public float GetDepth()
 {
     return currentDepth;
 }
 
 /// <summary>
 /// 更新蓝色图片位置
 /// </summary>
 private void UpdateBlueImagePosition(float maxBlueOffset)
 {
     if (bluePlatformImage == null)
     {
         return;
     }

     RectTransform blueRect = bluePlatformImage.rectTransform;
     if (blueRect == null)
     {
         return;
     }

     // Example: depth 0.5 with a maximum offset of 200 moves the blue image to x = 100 and keeps
     // its y.
     float offset = currentDepth * maxBlueOffset;
     Vector2 bluePosition = blueRect.anchoredPosition;
     bluePosition.x = offset;
     blueRect.anchoredPosition = bluePosition;
 }
 
 /// <summary>
 /// 设置平台位置
 /// </summary>
 public void SetPosition(Vector2 newPosition)
 {
     position = newPosition;
     
     if (rectTransform != null)
     {
         rectTransform.anchoredPosition = newPosition;
     }
 }

 /// <summary>
 /// 获取平台位置
 /// </summary>
 public Vector2 GetPosition()
 {
     // Reads the live anchored position when a RectTransform exists; the cached value is only a
     // fallback.
     if (rectTransform != null)
     {
         return rectTransform.anchoredPosition;
     }
     return position;
 }
}
