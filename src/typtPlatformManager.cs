/*
 * Builds a horizontal row of platform prefabs, one spacing apart, and gives each a depth. A chain
 * of platforms reachable by one- or two-step jumps matches a target depth, while the others are
 * pushed away from it. The class keeps the only list of created platforms, which GetAllPlatforms
 * copies out and ClearAllPlatforms destroys; each generation clears the old row first.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 平台管理器
/// </summary>
public class typtPlatformManager : MonoBehaviour
{
 [Header("平台生成设置")]
 [SerializeField] private GameObject platformPrefab;
 [SerializeField] private Transform platformParent;
 
 [Header("平台位置设置（仅在没有平台面板时使用）")]
 [SerializeField] private float platformYPosition = -200f;
 [SerializeField] private float startXPosition = -800f;
 
 [Header("深度设置")]
 [SerializeField] private float maxBlueOffset = 200f;

 /// <summary>
 /// 当前平台列表
 /// </summary>
 private List<typtPlatform> allPlatforms = new List<typtPlatform>();
 private Transform currentParent;
 
 /// <summary>
 /// 设置平台父对象（由GameManager调用）
 /// </summary>
 public void SetPlatformParent(RectTransform parent)
 {
     currentParent = parent != null ? parent : transform;
 }
 
 /// <summary>
 /// 计算平台位置
 /// </summary>
 private Vector2 CalculatePlatformPosition(Transform parent, int index, float oneStepDistance)
 {
     // 如果提供了平台面板作为父对象，使用平台面板的大小
     RectTransform parentRect = parent as RectTransform;
     if (parentRect != null)
     {
         Rect parentRectBounds = parentRect.rect;
         float panelWidth = parentRectBounds.width;
         float panelHeight = parentRectBounds.height;
         
         // 计算平台位置（相对于平台面板的中心）
         float basePlatformDistance = 300f; // 左边距
         
         // Coordinates are relative to the panel centre: with a 1920 by 1080 panel and a spacing
         // of 300, platform 0 sits at (-660, 180), platform 1 at (-360, 180), and so on.
         float platformX = -panelWidth / 2f + basePlatformDistance + index * oneStepDistance;
         float platformY = panelHeight / 6f;
         
         return new Vector2(platformX, platformY);
     }
     else
     {
         // 否则使用平台管理器的设置（保持向后兼容）
         return new Vector2(startXPosition + index * oneStepDistance, platformYPosition);
     }
 }
 
 /// <summary>
 /// 生成初始平台和后续平台
 /// </summary>
 public void GeneratePlatforms(int count, float minOverlap, float maxOverlap, float oneStepDistance, float targetDepth = -1f, int requiredMatches = 1)
 {
     ClearAllPlatforms();
     
     if (platformPrefab == null)
     {
         Debug.LogError("平台预制体未设置！");
         return;
     }
     
     // 获取父对象（优先使用currentParent，然后使用platformParent）
     Transform parent = currentParent != null ? currentParent : (platformParent != null ? platformParent : transform);
     
     // 从初始平台开始，每次随机前进1-2个位置，得到需要匹配的平台索引
     List<int> matchIndices = new List<int>();
     // Index of the last platform and end of the matching chain; it is at least 1, so platform 0
     // is never chosen as a match.
     int maxMatches = Mathf.Max(1, count - 1); // 最后一个平台的索引（不能是第一个平台）
     int currentIndex = 0;
     while (currentIndex < maxMatches)
     {
         // The int overload of Random.Range excludes its upper bound, so each step is 1 or 2.
         // Example with count 5, where maxMatches is 4: steps 2, 2 give matches {2, 4}, and steps
         // 1, 2, 1 give {1, 3, 4}. The last index is always reached because steps are capped at
         // it.
         int matchIndex = currentIndex + Random.Range(1, 3);
         if (matchIndex > maxMatches)
         {
             matchIndex = maxMatches;
         }
         if (!matchIndices.Contains(matchIndex))
         {
             matchIndices.Add(matchIndex);
         }
         currentIndex = matchIndex;
     }
     HashSet<int> matchSet = new HashSet<int>(matchIndices);
     
     for (int i = 0; i < count; i++)
     {
         GameObject platformObj = Instantiate(platformPrefab, parent);
         typtPlatform platform = platformObj.GetComponent<typtPlatform>();
         
         if (platform == null)
         {
             Debug.LogError("平台预制体缺少 typtPlatform 组件！");
             if (Application.isPlaying)
             {
                 Destroy(platformObj);
             }
             else
             {
                 DestroyImmediate(platformObj);
             }
             // A faulty instance is destroyed and skipped, so fewer than count platforms exist and
             // the row has a gap at that index.
             continue;
         }
         
         // 设置平台位置（在父对象中的位置）
         Vector2 platformPosition = CalculatePlatformPosition(parent, i, oneStepDistance);
         RectTransform platformRect = platformObj.GetComponent<RectTransform>();
         if (platformRect != null)
         {
             platformRect.anchoredPosition = platformPosition;
         }
         
         // 决定平台深度值
         float depth;
         if (i == 0)
         {
             // 初始平台使用中间值，但后续会被GameManager覆盖
             depth = (minOverlap + maxOverlap) * 0.5f;
         }
         else if (targetDepth >= 0f && matchSet.Contains(i))
         {
             // 需要匹配目标深度的平台，小幅度偏差（±0.01）
             float offset = Random.Range(-0.01f, 0.01f);
             // Stays within 0.01 of the target, inside the game manager's 0.02 landing tolerance.
             depth = Mathf.Clamp01(targetDepth + offset);
         }
         else if (targetDepth >= 0f)
         {
             // 其他平台，尽量与目标深度有明显差异（至少0.18，最多尝试20次）
             float newDepth = Random.Range(minOverlap, maxOverlap);
             int attempts = 0;
             // Redraws until the depth is at least 0.18 from the target, giving up after 20
             // redraws; the last draw is kept either way, so a non-matching platform can still
             // come out close to the target.
             while (Mathf.Abs(newDepth - targetDepth) < 0.18f && attempts < 20)
             {
                 newDepth = Random.Range(minOverlap, maxOverlap);
                 attempts++;
             }
             depth = newDepth;
         }
         else
         {
             // 没有指定目标深度，随机生成
             depth = Random.Range(minOverlap, maxOverlap);
         }
         
         // 设置平台深度
         platform.SetDepth(depth, maxBlueOffset);
         // Repeats the position through SetPosition so that the platform's cached position matches
         // its anchored one.
         platform.SetPosition(platformPosition);
         
         // 添加到平台列表
         allPlatforms.Add(platform);
     }
 }
 
 /// <summary>
 /// 设置初始平台深度
 /// </summary>
 public void SetInitialPlatformDepth(float depth)
 {
     if (allPlatforms.Count > 0)
     {
         allPlatforms[0].SetDepth(depth, maxBlueOffset);
     }
 }
 
 /// <summary>
 /// 获取所有平台
 /// </summary>
 public List<typtPlatform> GetAllPlatforms()
 {
     return new List<typtPlatform>(allPlatforms);
 }
 
 /// <summary>
 /// 获取初始平台
 /// </summary>
 public typtPlatform GetInitialPlatform()
 {
     if (allPlatforms.Count > 0)
     {
         return allPlatforms[0];
     }
     return null;
 }
 
 /// <summary>
 /// 清理所有平台
 /// </summary>
 public void ClearAllPlatforms()
 {
     foreach (var platform in allPlatforms)
     {
         // Entries already destroyed elsewhere compare equal to null under Unity's object equality
         // and are skipped.
         if (platform != null && platform.gameObject != null)
         {
             if (Application.isPlaying)
             {
                 Destroy(platform.gameObject);
             }
             else
             {
                 DestroyImmediate(platform.gameObject);
             }
         }
     }
     allPlatforms.Clear();
 }
 
 private void OnDestroy()
 {
     ClearAllPlatforms();
 }
}
