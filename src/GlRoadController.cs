/*
 * Scrolls two copies of a road prefab downward while the game manager reports Playing, which gives
 * an endless road. The two segments are stacked roadLength apart. When one falls below -roadLength
 * it is moved to sit roadLength above the other, so the pair keeps covering the view. Scroll speed
 * can be changed at run time through SetScrollSpeed.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 道路生成控制器脚本 - 性能优化版
/// 实现无限循环的道路滚动效果
/// 专门针对移动设备（手机/平板）优化
/// 优化点：
/// 1. 缓存游戏管理器引用
/// 2. 使用固定数量道路段
/// 3. 预计算常用值
/// </summary>
public class GlRoadController : MonoBehaviour
{
    [SerializeField]
    private float scrollSpeed = 5f;             // 道路滚动速度 - 可在Inspector窗口调整
    /// <summary>
    /// Must match the prefab's height in world units. It is both the spacing between segments and,
    /// negated, the y below which a segment is recycled.
    /// </summary>
    [SerializeField]
    private float roadLength = 20f;             // 每段道路长度 - 确保与预制体实际长度一致

    [Header("移动设备优化")]
    [SerializeField]
    private bool enableMobileOptimizations = true; // 移动设备优化开关
    
    [SerializeField]
    private GameObject roadPrefab;              // 道路预制体引用

    // 私有变量
    private List<GameObject> roadSegments;      // 存储道路段的列表
    /// <summary>
    /// Cached once in Start, so a manager created later is not picked up and the road does not
    /// scroll.
    /// </summary>
    private GlGameManager gameManager;          // 游戏管理器引用（缓存优化）
    
    // 性能优化相关
    private Vector3 downwardMovement;           // 预计算的移动向量
    /// <summary>
    /// Set once in Awake from roadLength, so changing roadLength afterward does not move this
    /// threshold.
    /// </summary>
    private float repositionThreshold;          // 预计算的重新定位阈值

    /// <summary>
    /// 初始化组件
    /// </summary>
    private void Awake()
    {
        // 预计算一些常用值
        InitializeOptimizations();
    }

    /// <summary>
    /// 初始化性能优化参数
    /// </summary>
    private void InitializeOptimizations()
    {
        // 预分配列表大小
        roadSegments = new List<GameObject>(2);
        
        // 预计算重新定位阈值
        repositionThreshold = -roadLength;
        
        // 预计算移动向量
        downwardMovement = Vector3.down;
    }

    /// <summary>
    /// 游戏开始时初始化
    /// </summary>
    private void Start()
    {
        // 缓存游戏管理器引用（性能优化）
        gameManager = GlGameManager.Instance;
        
        // 初始化道路系统
        InitializeRoad();
    }

    /// <summary>
    /// 每帧更新道路的滚动
    /// </summary>
    private void Update()
    {
        // Scrolling runs only in the Playing state; in any other state the segments stay where
        // they are.
        if (gameManager != null && gameManager.CurrentState == GlGameManager.GameState.Playing)
        {
            ScrollRoad();
        }
    }

    /// <summary>
    /// 初始化道路系统
    /// </summary>
    private void InitializeRoad()
    {
        if (roadPrefab == null)
        {
            // Without a prefab the segment list stays empty, so ScrollRoad has nothing to move.
            Debug.LogError("道路预制体未设置！请在Inspector中设置roadPrefab");
            return;
        }

        // 清除现有的道路段
        ClearRoadSegments();

        // 创建初始的两段道路
        GameObject firstRoad = Instantiate(roadPrefab, transform);
        roadSegments.Add(firstRoad);

        // Example: with roadLength 20 and the first segment at y 0, the second segment is placed
        // at y 20.
        GameObject secondRoad = Instantiate(roadPrefab, transform);
        
        // 根据实际道路长度确定位置（向上排列）
        Vector3 firstRoadPos = firstRoad.transform.position;
        secondRoad.transform.position = new Vector3(
            firstRoadPos.x, 
            firstRoadPos.y + roadLength, // 道路在上方
            firstRoadPos.z
        );
        
        roadSegments.Add(secondRoad);
    }

    /// <summary>
    /// 处理道路的滚动效果
    /// </summary>
    private void ScrollRoad()
    {
        // 计算移动距离
        float movement = scrollSpeed * Time.deltaTime;

        // 双段交替机制
        for (int i = 0; i < roadSegments.Count; i++)
        {
            GameObject road = roadSegments[i];
            // Entries destroyed elsewhere are skipped rather than moved.
            if (road == null) continue;

            // 缓存Transform组件引用
            Transform roadTransform = road.transform;
            
            // 向下移动道路
            Vector3 position = roadTransform.position;
            position.y -= movement;
            roadTransform.position = position;

            // 使用固定阈值重新定位道路
            if (position.y < repositionThreshold)
            {
                // Example: at speed 5 and 60 fps each segment drops about 0.083 per frame. The
                // segment that passes y -20 is lifted to roadLength above the other one.
                RepositionRoad(road);
            }
        }
    }

    /// <summary>
    /// 将道路段重新定位到其他道路段中最高点的上方
    /// </summary>
    /// <param name="road">要重新定位的道路段</param>
    private void RepositionRoad(GameObject road)
    {
        // 查找其他道路段中的最高位置
        float currentHighestY = float.MinValue;
        Vector3 currentHighestPos = Vector3.zero;
        
        for (int i = 0; i < roadSegments.Count; i++)
        {
            GameObject r = roadSegments[i];
            if (r != null && r != road)
            {
                Vector3 pos = r.transform.position;
                // Tracks the highest of the other segments, so the recycled segment always goes on
                // top of the stack.
                if (pos.y > currentHighestY)
                {
                    currentHighestY = pos.y;
                    currentHighestPos = pos;
                }
            }
        }
        
        // 如果找到另一个道路段，则将当前道路放在其上方
        if (currentHighestY != float.MinValue)
        {
            // x and z are copied from that segment so the stack stays lined up.
            Vector3 newPosition = new Vector3(
                currentHighestPos.x,
                currentHighestY + roadLength, // 放在另一个段的上方
                currentHighestPos.z
            );
            road.transform.position = newPosition;
        }
        // 如果没有其他道路段，则不执行操作
    }

    /// <summary>
    /// 清除所有道路段
    /// </summary>
    private void ClearRoadSegments()
    {
        if (roadSegments != null)
        {
            // 销毁所有道路段
            for (int i = 0; i < roadSegments.Count; i++)
            {
                GameObject road = roadSegments[i];
                if (road != null)
                {
                    // Destroy takes effect at the end of the frame, while Clear empties the list
                    // at once.
                    Destroy(road);
                }
            }
            roadSegments.Clear();
        }
    }

    /// <summary>
    /// 销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        ClearRoadSegments();
    }

    /// <summary>
    /// 移动设备优化处理
    /// </summary>
    private void OnDisable()
    {
        // 禁用时回收内存
        if (enableMobileOptimizations)
        {
            // Runs on every disable while the option is on, not only when the game ends.
            System.GC.Collect(); // 强制垃圾回收
        }
    }

    /// <summary>
    /// 设置新的滚动速度
    /// </summary>
    /// <param name="newSpeed">新的滚动速度</param>
    public void SetScrollSpeed(float newSpeed)
    {
        // Negative speeds become 0, which stops the road rather than reversing it.
        scrollSpeed = Mathf.Max(0f, newSpeed);
    }

    /// <summary>
    /// 获取当前滚动速度
    /// </summary>
    /// <returns>当前滚动速度</returns>
    public float GetScrollSpeed()
    {
        return scrollSpeed;
    }
}
