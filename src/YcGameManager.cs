/*
 * Runs the game session as a scene singleton. StartGame spawns an initial batch of circles, then
 * two coroutines keep adding circle batches at a fixed interval and UFOs at random intervals, and
 * the background shaker is started. Each spawned object is parented under gameArea, placed in
 * anchored coordinates, forced visible, registered in a list and told to start expanding. The
 * lists are pruned of destroyed entries before spawn decisions and emptied by StopGame.
 * GetScreenSize caches the root canvas size, or the screen size when there is no canvas, and the
 * circle and shaker scripts also read it for scaling.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

public class YcGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake, and cleared by that object's OnDestroy or by ClearInstance.
    /// </summary>
    public static YcGameManager Instance { get; private set; }
    
    [Header("游戏设置")]
    [SerializeField] private float circleSpawnInterval = 0.5f;    // 圆圈生成间隔
    /// <summary>
    /// Circles within one batch are spawned 0.1 s apart.
    /// </summary>
    [SerializeField] private int circlesPerSpawn = 3;             // 每次生成的圆圈数量
    /// <summary>
    /// Spawned in one frame by StartGame, without the maxActiveObjects check.
    /// </summary>
    [SerializeField] private int initialCircleCount = 15;         // 游戏开始时的初始圆圈数量
    [SerializeField] private float ufoSpawnInterval = 5f;         // UFO生成间隔
    [SerializeField] private Transform gameArea;                  // 游戏区域（生成对象的父节点）
    
    [Header("预制体引用")]
    [SerializeField] private GameObject circlePrefab;             // 圆圈预制体
    [SerializeField] private GameObject blueUFOPrefab;            // 蓝色UFO预制体
    [SerializeField] private GameObject redUFOPrefab;             // 红色UFO预制体
    
    [Header("安卓性能优化")]
    [SerializeField] private int maxActiveObjects = 30;            // 最大活动对象数量（防止内存溢出）
    
    [Header("背景震动")]
    [SerializeField] private YcBackgroundShaker backgroundShaker;  // 背景震动组件
    
    private bool isGameRunning = false;
    private bool isLeftEyeSelected = false;
    private Coroutine circleSpawnCoroutine;
    private Coroutine ufoSpawnCoroutine;
    
    // 游戏对象引用
    private readonly List<YcCircleController> activeCircles = new List<YcCircleController>();
    private readonly List<YcUFOController> activeUFOs = new List<YcUFOController>();
    
    // 画布引用
    private Canvas rootCanvas;
    private RectTransform canvasRectTransform;

    // 性能优化：缓存屏幕尺寸
    private Vector2 cachedScreenSize;
    /// <summary>
    /// Set to true by the first CacheScreenSize and never cleared afterwards, so later size changes
    /// are picked up only when a canvas reference is lost.
    /// </summary>
    private bool screenSizeCached = false;
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // OnDestroy still runs on the duplicate. Its StopGame returns early because that
            // object is not running, and the Instance check leaves the first manager registered.
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        // 设置默认值
        if (gameArea == null)
        {
            gameArea = transform;
        }
        if (backgroundShaker == null)
        {
            backgroundShaker = FindObjectOfType<YcBackgroundShaker>();
        }
        
        // 自动检测画布引用
        InitializeScreenAdaptation();
    }
    
    
    /// <summary>
    /// 初始化屏幕适应功能
    /// </summary>
    private void InitializeScreenAdaptation()
    {
        // 重置缓存
        rootCanvas = null;
        canvasRectTransform = null;
        
        // 获取画布引用
        rootCanvas = GetComponentInParent<Canvas>();
        if (rootCanvas == null)
        {
            rootCanvas = FindObjectOfType<Canvas>();
        }
        
        if (rootCanvas != null)
        {
            canvasRectTransform = rootCanvas.GetComponent<RectTransform>();
        }
        
        // 缓存屏幕尺寸
        CacheScreenSize();
    }
    
    /// <summary>
    /// 缓存屏幕尺寸（性能优化）
    /// </summary>
    private void CacheScreenSize()
    {
        if (canvasRectTransform != null && rootCanvas != null)
        {
            // The canvas rect is in the canvas's own units, which a Canvas Scaler can make differ
            // from Screen pixels.
            cachedScreenSize = new Vector2(
                canvasRectTransform.rect.width,
                canvasRectTransform.rect.height
            );
        }
        else
        {
            cachedScreenSize = new Vector2(Screen.width, Screen.height);
        }
        screenSizeCached = true;
    }
    
    /// <summary>
    /// 获取屏幕尺寸（使用缓存优化）
    /// </summary>
    public Vector2 GetScreenSize()
    {
        // 如果缓存无效，重新初始化
        if (rootCanvas == null || canvasRectTransform == null)
        {
            InitializeScreenAdaptation();
        }
        
        // 如果缓存有效，直接返回缓存值（性能优化）
        if (screenSizeCached)
        {
            return cachedScreenSize;
        }
        
        // 如果缓存无效，重新计算并缓存
        CacheScreenSize();
        return cachedScreenSize;
    }
    
    
    public void SetEyeSelection(bool isLeftEye)
    {
        isLeftEyeSelected = isLeftEye;
    }
    
    public void StartGame()
    {
        if (isGameRunning)
        {
            return;
        }
        
        // Set before spawning, so StopGame can undo the whole start.
        isGameRunning = true;
        
        // 开始时先生成一批初始圆圈
        for (int i = 0; i < initialCircleCount; i++)
        {
            SpawnCircle();
        }
        
        // 启动圆圈生成协程
        circleSpawnCoroutine = StartCoroutine(SpawnCirclesCoroutine());
        
        // 启动UFO生成协程
        ufoSpawnCoroutine = StartCoroutine(SpawnUFOsCoroutine());
        
        // 开始背景震动
        if (backgroundShaker != null)
        {
            backgroundShaker.StartShaking();
        }
    }
    
    public void StopGame()
    {
        if (!isGameRunning)
        {
            return;
        }
        
        isGameRunning = false;
        
        // 停止协程
        if (circleSpawnCoroutine != null)
        {
            StopCoroutine(circleSpawnCoroutine);
            circleSpawnCoroutine = null;
        }
        
        if (ufoSpawnCoroutine != null)
        {
            StopCoroutine(ufoSpawnCoroutine);
            ufoSpawnCoroutine = null;
        }
        
        // 停止背景震动
        if (backgroundShaker != null)
        {
            backgroundShaker.StopShaking();
        }
        
        // 清理对象
        ClearAllGameObjects();
    }
    
    private IEnumerator SpawnCirclesCoroutine()
    {
        while (isGameRunning)
        {
            // 清理无效的对象，确保内存管理
            CleanupInactiveObjects();
            
            // 检查活动对象数量，避免内存溢出（安卓性能优化）
            if (activeCircles.Count + activeUFOs.Count < maxActiveObjects)
            {
                // 生成圆圈
                for (int i = 0; i < circlesPerSpawn; i++)
                {
                    SpawnCircle();
                    
                    // 避免同时生成太多圆圈
                    if (i < circlesPerSpawn - 1)
                    {
                        yield return new WaitForSeconds(0.1f);
                    }
                }
            }
            
            // 等待下一次生成
            yield return new WaitForSeconds(circleSpawnInterval);
        }
    }
    
    private IEnumerator SpawnUFOsCoroutine()
    {
        while (isGameRunning)
        {
            // 等待随机时间
            float waitTime = Random.Range(ufoSpawnInterval * 0.1f, ufoSpawnInterval);
            yield return new WaitForSeconds(waitTime);
            
            // 清理无效的对象
            CleanupInactiveObjects();
            
            // 生成UFO
            if (isGameRunning && activeUFOs.Count < 3) // 限制UFO数量
            {
                SpawnUFO();
            }
        }
    }
    
    private void SpawnCircle()
    {
        if (circlePrefab == null || gameArea == null)
        {
            return;
        }
        
        // 实例化圆圈
        GameObject circleObj = Instantiate(circlePrefab, gameArea);
        
        // 设置随机边缘位置
        RectTransform rectTransform = circleObj.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            // Places the circle on one canvas edge; its controller later moves it from there.
            rectTransform.anchoredPosition = GetRandomEdgePosition();
        }
        
        // 确保UI可见性和可交互性
        EnsureUIElementVisible(circleObj);
        
        // 获取控制器组件并开始扩散
        YcCircleController controller = circleObj.GetComponent<YcCircleController>();
        if (controller != null)
        {
            // Registered before StartExpansion, so a circle that later destroys itself leaves a
            // null entry to prune.
            activeCircles.Add(controller);
            controller.StartExpansion();
        }
    }
    
    private Vector2 GetRandomEdgePosition()
    {
        Vector2 screenSize = GetScreenSize();
        float screenWidthHalf = screenSize.x * 0.5f;
        float screenHeightHalf = screenSize.y * 0.5f;
        
        // 随机选择边缘位置
        int edgeIndex = Random.Range(0, 4);
        Vector2 position = Vector2.zero;
        
        switch (edgeIndex)
        {
            case 0: // 上边
                // Example for 1920x1080: the top edge gives y = 540 with x anywhere from -960 to
                // 960.
                position = new Vector2(Random.Range(-screenWidthHalf, screenWidthHalf), screenHeightHalf);
                break;
            case 1: // 右边
                position = new Vector2(screenWidthHalf, Random.Range(-screenHeightHalf, screenHeightHalf));
                break;
            case 2: // 下边
                position = new Vector2(Random.Range(-screenWidthHalf, screenWidthHalf), -screenHeightHalf);
                break;
            case 3: // 左边
                position = new Vector2(-screenWidthHalf, Random.Range(-screenHeightHalf, screenHeightHalf));
                break;
        }
        
        return position;
    }
    
    private void SpawnUFO()
    {
        // Both prefabs must be set even though only one is used per spawn.
        if (blueUFOPrefab == null || redUFOPrefab == null || gameArea == null)
        {
            return;
        }
        
        // 根据游戏类型选择UFO
        GameObject ufoPrefab = isLeftEyeSelected ? blueUFOPrefab : redUFOPrefab;
        
        // 实例化UFO
        GameObject ufoObj = Instantiate(ufoPrefab, gameArea);
        
        // 设置位置到屏幕中心
        RectTransform rectTransform = ufoObj.GetComponent<RectTransform>();
        if (rectTransform != null)
        {
            rectTransform.localPosition = Vector3.zero;
            rectTransform.anchoredPosition = Vector2.zero;
        }
        
        // 确保UI可见性和可交互性
        EnsureUIElementVisible(ufoObj);
        
        // 获取控制器组件并开始扩散
        YcUFOController controller = ufoObj.GetComponent<YcUFOController>();
        if (controller != null)
        {
            activeUFOs.Add(controller);
            controller.StartExpansion();
        }
    }
    
    /// <summary>
    /// 确保UI元素可见和可交互
    /// </summary>
    private void EnsureUIElementVisible(GameObject uiObject)
    {
        if (uiObject == null) return;
        
        // 确保RectTransform属性正确
        RectTransform rt = uiObject.GetComponent<RectTransform>();
        if (rt != null)
        {
            // 确保尺寸足够大（最小80像素）
            if (rt.sizeDelta.x < 80f || rt.sizeDelta.y < 80f)
            {
                rt.sizeDelta = new Vector2(150f, 150f);
            }
            
            // 确保定位正确
            rt.anchorMin = new Vector2(0.5f, 0.5f);
            rt.anchorMax = new Vector2(0.5f, 0.5f);
            rt.pivot = new Vector2(0.5f, 0.5f);
        }
        
        // 确保Image组件启用
        Image img = uiObject.GetComponent<Image>();
        if (img != null)
        {
            // 确保图片完全不透明
            Color currentColor = img.color;
            // Only alpha is changed; the RGB values are kept.
            currentColor.a = 1f;
            img.color = currentColor;
            img.enabled = true;
        }
        
        // 确保CanvasGroup正确设置
        CanvasGroup cg = uiObject.GetComponent<CanvasGroup>();
        if (cg != null)
        {
            cg.alpha = 1f;
            cg.interactable = true;
            cg.blocksRaycasts = true;
        }
        
        // 确保激活状态
        uiObject.SetActive(true);
    }
    
    private void CleanupInactiveObjects()
    {
        // 清理不活跃的圆圈
        for (int i = activeCircles.Count - 1; i >= 0; i--)
        {
            if (activeCircles[i] == null)
            {
                activeCircles.RemoveAt(i);
            }
        }
        
        // 清理不活跃的UFO
        for (int i = activeUFOs.Count - 1; i >= 0; i--)
        {
            if (activeUFOs[i] == null)
            {
                activeUFOs.RemoveAt(i);
            }
        }
    }
    
    private void ClearAllGameObjects()
    {
        // 停止所有圆圈的扩散
        foreach (YcCircleController circle in activeCircles)
        {
            if (circle != null)
            {
                // Destroy is deferred to the end of the frame, so the expansion is stopped first
                // to keep its coroutine from running or destroying the object again meanwhile.
                circle.StopExpansion();
                Destroy(circle.gameObject);
            }
        }
        // Cleared after the loop, because changing a List during foreach throws.
        activeCircles.Clear();
        
        // 停止所有UFO的扩散
        foreach (YcUFOController ufo in activeUFOs)
        {
            if (ufo != null)
            {
                ufo.StopExpansion();
                Destroy(ufo.gameObject);
            }
        }
        activeUFOs.Clear();
    }
    
    /// <summary>
    /// 设置背景震动器
    /// </summary>
    public void SetBackgroundShaker(YcBackgroundShaker shaker)
    {
        backgroundShaker = shaker;
    }
    
    /// <summary>
    /// 游戏是否正在运行
    /// </summary>
    public bool IsGameRunning()
    {
        return isGameRunning;
    }
    
    /// <summary>
    /// 是否为左眼游戏
    /// </summary>
    public bool IsLeftEyeSelected()
    {
        return isLeftEyeSelected;
    }
    
    /// <summary>
    /// 获取当前活动的对象数量
    /// </summary>
    public int GetActiveObjectCount()
    {
        return activeCircles.Count + activeUFOs.Count;
    }
    
    /// <summary>
    /// 清理游戏单例
    /// </summary>
    public static void ClearInstance()
    {
        // The manager object stays in the scene, but with Instance null the circles fall back to
        // the Screen size. That object's later OnDestroy skips the static reset because Instance
        // is no longer that object.
        if (Instance != null)
        {
            // 停止游戏但不销毁游戏对象（因为它可能是场景的一部分）
            Instance.StopGame();
            
            // 清除静态引用
            Instance = null;
        }
    }
    
    private void OnDestroy()
    {
        // Through StopGame, this also stops the shaker and destroys every registered circle and
        // UFO.
        StopGame();
        
        // 清除单例引用
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
