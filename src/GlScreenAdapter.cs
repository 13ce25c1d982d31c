/*
 * Computes screen-dependent sizes and shares them through a singleton: a scale factor, road width
 * and car half-width for movement bounds, spawn and despawn heights, and an orthographic camera
 * size. Awake claims the instance and calculates the values, Start writes the camera size, and
 * RefreshAdaptation repeats both steps. The player controller reads some of these values in its
 * own Awake, so it sees them only if this Awake has already run.
 */
using UnityEngine;

/// <summary>
/// 屏幕适配管理器
/// 统一管理游戏的屏幕适配参数，确保在不同屏幕比例下游戏元素尺寸正确
/// </summary>
public class GlScreenAdapter : MonoBehaviour
{
    // 单例实例
    public static GlScreenAdapter Instance { get; private set; }
    
    [Header("基础适配参数")]
    [SerializeField]
    private Camera gameCamera;                 // 游戏相机
    [SerializeField]
    private float baseScreenWidth = 1920f;     // 基准屏幕宽度
    [SerializeField]
    private float baseScreenHeight = 1080f;    // 基准屏幕高度
    [SerializeField]
    private float baseCameraSize = 5f;         // 基准相机尺寸
    
    [Header("世界空间适配参数")]
    [SerializeField]
    private float baseRoadWidth = 10f;         // 基础道路宽度
    [SerializeField]
    private float baseCarWidth = 0.5f;         // 基础车辆半宽度
    [SerializeField]
    private float baseSpawnY = 10f;            // 基础生成位置Y坐标
    [SerializeField]
    private float baseDespawnY = -10f;         // 基础销毁位置Y坐标
    
    // 适配后的参数
    public float AdaptedRoadWidth { get; private set; }
    public float AdaptedCarHalfWidth { get; private set; }
    public float AdaptedSpawnY { get; private set; }
    public float AdaptedDespawnY { get; private set; }
    public float AdaptedCameraSize { get; private set; }
    
    // 适配系数
    public float ScreenRatio { get; private set; }
    public bool IsWideScreen { get; private set; }
    /// <summary>
    /// Equals screen height over base height on screens wider than the base ratio, and width over
    /// base width otherwise. For example, 2560×1080 gives 1.0.
    /// </summary>
    public float ScaleFactor { get; private set; }
    
    /// <summary>
    /// 初始化
    /// </summary>
    private void Awake()
    {
        // The first instance wins. Any later one destroys its whole GameObject, including any
        // other components on it.
        if (Instance == null)
        {
            Instance = this;
            InitializeScreenAdapter();
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        // 确保适配在Start时应用
        ApplyScreenAdaptation();
    }
    
    /// <summary>
    /// 初始化屏幕适配器
    /// </summary>
    private void InitializeScreenAdapter()
    {
        // 如果未指定相机，使用主相机
        if (gameCamera == null)
        {
            // With no camera found, the values are still calculated but never applied to a camera.
            gameCamera = Camera.main;
            if (gameCamera == null)
            {
                Debug.LogWarning("未找到游戏相机，屏幕适配可能不会正常工作");
            }
        }
        
        // 计算适配参数
        CalculateAdaptationParameters();
    }
    
    /// <summary>
    /// 计算适配参数
    /// </summary>
    private void CalculateAdaptationParameters()
    {
        // 获取当前屏幕比例
        ScreenRatio = (float)Screen.width / Screen.height;
        
        // 计算基准屏幕比例
        float baseRatio = baseScreenWidth / baseScreenHeight;
        
        // 判断是宽屏还是窄屏
        IsWideScreen = ScreenRatio > baseRatio;
        
        // 根据屏幕方向计算缩放因子
        if (IsWideScreen)
        {
            // 宽屏时，以高度为基准进行缩放
            ScaleFactor = Screen.height / baseScreenHeight;
        }
        else
        {
            // 窄屏时，以宽度为基准进行缩放
            ScaleFactor = Screen.width / baseScreenWidth;
        }
        
        // 计算适配后的世界空间坐标
        AdaptedRoadWidth = baseRoadWidth;
        // Only narrow screens with a ratio below 0.8 shrink the road and car; all others keep the
        // base sizes.
        AdaptedCarHalfWidth = baseCarWidth;
        
        // 在窄屏情况下，可能需要调整道路宽度
        if (!IsWideScreen && ScreenRatio < 0.8f) // 窄屏情况
        {
            // Example: a 1080×1920 portrait screen has ratio 0.5625 against a base of about 1.778,
            // so it counts as narrow. ScaleFactor is 1080/1920 = 0.5625, the road width becomes 10
            // × 0.316 ≈ 3.16 and the car half-width becomes about 0.16.
            AdaptedRoadWidth = baseRoadWidth * (ScreenRatio / baseRatio);
            AdaptedCarHalfWidth = baseCarWidth * (ScreenRatio / baseRatio);
        }
        
        // Y轴坐标保持不变
        AdaptedSpawnY = baseSpawnY;
        // For the same portrait screen the camera size works out to 5 × 3.16 ≈ 15.8, which the cap
        // below reduces to 1.5 × 5 = 7.5. A wide screen keeps size 5.
        AdaptedDespawnY = baseDespawnY;
        
        // 计算相机尺寸
        if (IsWideScreen)
        {
            // 宽屏：保持原始大小
            AdaptedCameraSize = baseCameraSize;
        }
        else
        {
            // 窄屏：根据宽度调整相机大小
            AdaptedCameraSize = baseCameraSize * (baseRatio / ScreenRatio);
        }
        
        // 确保相机大小不会太大
        AdaptedCameraSize = Mathf.Min(AdaptedCameraSize, baseCameraSize * 1.5f);
        
        // 输出调试信息
        Debug.Log($"屏幕适配信息 - 分辨率: {Screen.width}x{Screen.height}, 比例: {ScreenRatio:F2}, " +
                 $"缩放因子: {ScaleFactor:F2}, 适配道路宽度: {AdaptedRoadWidth:F2}, 适配相机尺寸: {AdaptedCameraSize:F2}");
    }
    
    /// <summary>
    /// 应用屏幕适配
    /// </summary>
    private void ApplyScreenAdaptation()
    {
        // 应用相机适配
        ApplyCameraAdaptation();
    }
    
    /// <summary>
    /// 应用相机适配
    /// </summary>
    private void ApplyCameraAdaptation()
    {
        if (gameCamera != null)
        {
            // Applied in Start and again on each refresh. The camera is also forced to
            // orthographic and to position (0, 0, -10), overriding any placement in the scene.
            gameCamera.orthographicSize = AdaptedCameraSize;
            
            // 确保相机正确设置
            gameCamera.orthographic = true;
            gameCamera.transform.position = new Vector3(0, 0, -10);
        }
    }
    
    /// <summary>
    /// 获取适配后的道路车道位置
    /// </summary>
    /// <param name="laneCount">车道数量</param>
    /// <returns>车道位置数组</returns>
    public float[] GetAdaptedLanePositions(int laneCount = 6)
    {
        float[] lanePositions = new float[laneCount];
        float laneWidth = AdaptedRoadWidth / laneCount;
        
        for (int i = 0; i < laneCount; i++)
        {
            // Each entry is a lane centre. For 6 lanes on width 10, laneWidth ≈ 1.667 and the
            // centres are -4.17, -2.5, -0.83, 0.83, 2.5 and 4.17. A laneCount of 0 returns an
            // empty array.
            lanePositions[i] = (-AdaptedRoadWidth / 2) + (laneWidth / 2) + (i * laneWidth);
        }
        
        return lanePositions;
    }
    
    /// <summary>
    /// 获取适配后的玩家移动边界
    /// </summary>
    /// <returns>左边界和右边界的元组</returns>
    public (float left, float right) GetMovementBoundaries()
    {
        // Keeps the car's centre one half-width inside each road edge. For the portrait example
        // that is about -1.42 to 1.42.
        float leftBoundary = -AdaptedRoadWidth / 2 + AdaptedCarHalfWidth;
        float rightBoundary = AdaptedRoadWidth / 2 - AdaptedCarHalfWidth;
        
        return (leftBoundary, rightBoundary);
    }
    
    /// <summary>
    /// 刷新适配参数
    /// </summary>
    public void RefreshAdaptation()
    {
        // Recalculating updates what GetMovementBoundaries returns at once. Values another
        // component copied in its Awake, such as the player's step distance, keep their old
        // numbers.
        CalculateAdaptationParameters();
        ApplyScreenAdaptation();
        
        // 输出参数已更新
        NotifyAdaptationChanged();
    }
    
    /// <summary>
    /// 通知适配参数已更改
    /// </summary>
    private void NotifyAdaptationChanged()
    {
        // 输出日志
        Debug.Log("屏幕适配参数已更新");
    }
    
}
