/*
 * Gives a road module three lane spawn points and hands them to a WJ_ObstacleManager on the same
 * object, adding that component if it is absent. Awake makes sure the points and the manager
 * exist. Each activation through OnEnable initialises obstacles once, and OnDisable or
 * ClearObstacles clears them and resets the flag so the next activation initialises again.
 */
using UnityEngine;

public class WJ_RoadModule : MonoBehaviour
{
    [Header("障碍物生成点")]
    public Transform leftLanePoint;
    public Transform middleLanePoint;
    public Transform rightLanePoint;
    
    private WJ_ObstacleManager obstacleManager;
    /// <summary>
    /// Guards InitializeObstacles so obstacleManager.Initialize runs at most once per activation.
    /// </summary>
    private bool isInitialized = false;
    
    void Awake()
    {
        // 获取或添加WJ_ObstacleManager组件
        obstacleManager = GetComponent<WJ_ObstacleManager>();
        if (obstacleManager == null)
        {
            obstacleManager = gameObject.AddComponent<WJ_ObstacleManager>();
        }
        
        // 确保生成点设置正确
        if (!HasSpawnPoints())
        {
            // Only null lane points are replaced; any assigned in the Inspector are kept.
            CreateDefaultSpawnPoints();
            Debug.LogWarning("道路模块缺少障碍物生成点，已创建默认生成点");
        }
        
        // 将生成点传递给ObstacleManager
        if (leftLanePoint != null && middleLanePoint != null && rightLanePoint != null)
        {
            obstacleManager.spawnPoints = new Transform[] { leftLanePoint, middleLanePoint, rightLanePoint };
        }
        else
        {
            Debug.LogError("道路模块缺少障碍物生成点，请检查Inspector设置");
        }
    }
    
    // 如果没有设置生成点，创建默认的生成点
    void CreateDefaultSpawnPoints()
    {
        // 左侧车道生成点
        if (leftLanePoint == null)
        {
            GameObject left = new GameObject("LeftLanePoint");
            left.transform.SetParent(transform);
            // Default lanes sit 4 units apart at local x −4, 0 and 4, one unit above the module's
            // origin.
            left.transform.localPosition = new Vector3(-4f, 1f, 0f);
            leftLanePoint = left.transform;
        }
        
        // 中间车道生成点
        if (middleLanePoint == null)
        {
            GameObject middle = new GameObject("MiddleLanePoint");
            middle.transform.SetParent(transform);
            middle.transform.localPosition = new Vector3(0f, 1f, 0f);
            middleLanePoint = middle.transform;
        }
        
        // 右侧车道生成点
        if (rightLanePoint == null)
        {
            GameObject right = new GameObject("RightLanePoint");
            right.transform.SetParent(transform);
            right.transform.localPosition = new Vector3(4f, 1f, 0f);
            rightLanePoint = right.transform;
        }
    }
    
    void OnEnable()
    {
        // 当模块从对象池被激活时，确保障碍物生成点被正确设置
        if (!HasSpawnPoints())
        {
            CreateDefaultSpawnPoints();
            if (obstacleManager != null)
            {
                obstacleManager.spawnPoints = new Transform[] { leftLanePoint, middleLanePoint, rightLanePoint };
            }
        }
        // On the first activation Awake has already run, so obstacleManager and its spawn points
        // exist before this call.
        InitializeObstacles();
    }
    
    void OnDisable()
    {
        // 当模块被回收到对象池时，清理所有障碍物
        if (obstacleManager != null)
        {
            obstacleManager.ClearAllObstacles();
        }
        // Resetting the flag lets the next OnEnable call Initialize again for a recycled module.
        isInitialized = false;
    }
    
    // 初始化障碍物系统
    public void InitializeObstacles()
    {
        if (isInitialized)
        {
            return;
        }
        
        if (obstacleManager == null)
        {
            obstacleManager = GetComponent<WJ_ObstacleManager>();
            if (obstacleManager == null)
            {
                obstacleManager = gameObject.AddComponent<WJ_ObstacleManager>();
            }
        }
        
        // 获取生成点
        if (obstacleManager.spawnPoints == null || obstacleManager.spawnPoints.Length == 0)
        {
            // An empty array on the manager is refilled from this module's points. Without all
            // three points the module stays uninitialised.
            if (HasSpawnPoints())
            {
                obstacleManager.spawnPoints = new Transform[] { leftLanePoint, middleLanePoint, rightLanePoint };
            }
            else
            {
                Debug.LogError("无法初始化障碍物：缺少生成点");
                return;
            }
        }
        
        // 初始化ObstacleManager
        if (obstacleManager != null)
        {
            obstacleManager.Initialize(transform);
            isInitialized = true;
        }
    }
    
    // 清理当前模块上的障碍物
    public void ClearObstacles()
    {
        if (obstacleManager != null)
        {
            obstacleManager.ClearAllObstacles();
        }
        isInitialized = false;
    }
    
    // 检查是否拥有有效的生成点
    public bool HasSpawnPoints()
    {
        // All three lanes are required; a single missing point counts as having none.
        return leftLanePoint != null && middleLanePoint != null && rightLanePoint != null;
    }
    
    // 设置模块位置
    public void SetPosition(Vector3 position)
    {
        transform.position = position;
    }
}
