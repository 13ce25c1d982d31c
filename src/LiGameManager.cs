/*
 * Runs a colour-matching line puzzle on a Unity board. Each level places coloured dots on grid
 * nodes, and a single touch or mouse drag becomes a path through the grid manager. The path is
 * kept as a line only when it ends on another dot of the same colour, stays clear of dots of other
 * colours and crosses no connected line. A per-colour dictionary records which colours are joined;
 * once every entry is true, the next level loads after a delay, wrapping from maxLevel back to 1,
 * while a countdown in Update ends the game at zero. Drawing state is set when a touch begins and
 * cleared through CancelCurrentLine or ResetDrawingState, which keeps the grid's current path and
 * the line list in step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理器 - 负责游戏主流程控制
/// 处理游戏状态、关卡加载、触摸输入和游戏逻辑
/// </summary>
public class LiGameManager : MonoBehaviour
{
    #region 单例实现
    /// <summary>
    /// Assigned in Awake to the first instance; any later instance destroys its own GameObject.
    /// CleanupResources sets it back to null when the owning instance tears down.
    /// </summary>
    public static LiGameManager Instance { get; private set; }
    #endregion
    
    #region Inspector字段
    // 游戏状态
    [Header("游戏状态")]
    public bool isGameActive;
    /// <summary>
    /// Set by LevelComplete and cleared again by LoadNextLevel, ClearLevel and RestartFromLevel.
    /// </summary>
    public bool isLevelComplete;
    /// <summary>
    /// True from the moment a touch on an unconnected dot creates a line until that line is
    /// cancelled or connected.
    /// </summary>
    public bool isDrawingLine;
    
    // 引用
    [Header("引用")]
    public LiUIManager uiManager;
    public LiLevelData levelData;
    public LiGridManager gridManager; // 使用网格管理器
    public GameObject dotPrefab;
    public GameObject linePrefab;
    public GameObject gridNodePrefab;
    public Transform gameBoard;
    
    // 游戏设置
    [Header("游戏设置")]
    public int currentLevel = 1;
    /// <summary>
    /// LoadNextLevel wraps to level 1 once currentLevel reaches this value. With 11, finishing
    /// level 11 loads level 1.
    /// </summary>
    public int maxLevel = 11;
    /// <summary>
    /// The countdown in seconds. LoadLevel, LoadNextLevel and RestartFromLevel each reset it to
    /// this value.
    /// </summary>
    public float gameDuration = 180f;
    /// <summary>
    /// GameOver(false) writes the level that was being played here, and RestartGame resumes from
    /// it; StartGame forces it back to 1.
    /// </summary>
    private int lastFailedLevel = 1; // 记录上次失败的关卡
    
    // 屏幕适配设置
    [Header("屏幕适配设置")]
    public bool enableGameBoardScaling = true;           // 启用游戏板缩放
    /// <summary>
    /// The screen width and height are divided by these components, so neither may be zero.
    /// </summary>
    public Vector2 referenceResolution = new Vector2(1920, 1080); // 参考分辨率
    
    // 触摸设置
    [Header("触摸设置")]
    public float touchDetectionRadius = 1.5f;             // 增大触摸检测半径
    /// <summary>
    /// HandleTouchMoved ignores movement shorter than half this value in board-local units. The
    /// default of 0.1 means a move must exceed 0.05.
    /// </summary>
    public float minDragDistance = 0.1f;                  // 减小最小拖拽距离
    #endregion
    
    #region 私有字段
    // 游戏状态
    private bool isTouching;
    private float touchStartTime;
    private float remainingTime;
    /// <summary>
    /// Stays zero until ApplyGameBoardScaling completes once. While it is zero,
    /// CheckScreenSizeChange never rescales, which is what happens if gameBoard was null or scaling
    /// was disabled at Start.
    /// </summary>
    private Vector2 lastScreenSize;
    /// <summary>
    /// Held in gameBoard-local space, as returned by ScreenToLocalPosition, and compared against
    /// later pointer positions to apply the drag threshold.
    /// </summary>
    private Vector3 lastTouchPosition;
    
    // 管理列表
    private List<LiDot> activeDots = new List<LiDot>();
    /// <summary>
    /// Holds the line being drawn as well as connected ones. A new line is added as soon as drawing
    /// starts, so that cancelling can remove it again.
    /// </summary>
    private List<LiLine> activeLines = new List<LiLine>();
    
    // 游戏数据
    private Dictionary<Color, bool> colorConnected = new Dictionary<Color, bool>();
    
    // 当前绘制信息
    private LiDot selectedDot;
    /// <summary>
    /// The line under construction. The grid manager's current path is mirrored into it each time
    /// the path grows.
    /// </summary>
    private LiLine currentLine;
    /// <summary>
    /// A duplicate instance still subscribes below before its deferred destruction; its OnDestroy
    /// removes the subscription again.
    /// </summary>
    private void Awake()
    {
        // 单例实现
        if (Instance == null)
        {
            Instance = this;
        }
        else if (Instance != this)
        {
            Destroy(gameObject);
        }
        
        // The handler runs CleanupResources for every unloaded scene; OnDestroy removes this
        // subscription.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }

    /// <summary>
    /// The node the pointer last resolved to. ExtendPath is called only when the pointer reaches a
    /// different node than this one.
    /// </summary>
    private LiGridNode currentHoverNode;
    /// <summary>
    /// The start node, or the last node ExtendPath accepted. It is cleared with the rest of the
    /// drawing state.
    /// </summary>
    private LiGridNode lastPathNode;
    
    // UI更新优化
    private float lastUIUpdateTime;
    /// <summary>
    /// Limits the time text to about ten refreshes per second. Reaching zero forces an immediate
    /// refresh regardless of this interval.
    /// </summary>
    private const float UI_UPDATE_INTERVAL = 0.1f; // 每0.1秒更新一次UI
    #endregion
    
    #region Unity生命周期
    /// <summary>
    /// The grid is built before level data exists, because CreateLevelFromData snaps dots to grid
    /// nodes. Play itself only starts later, through StartGame or RestartFromLevel.
    /// </summary>
    void Start()
    {
        // 确保触摸检测半径足够大
        if (touchDetectionRadius < 1.5f)
        {
            // Raises any smaller inspector value, so the dot pick radius is never below 1.5
            // board-local units.
            touchDetectionRadius = 1.5f;
        }
        
        // 初始化网格管理器
        if (gridManager != null)
        {
            gridManager.InitializeGrid();
        }
        
        if (levelData != null)
        {
            levelData.CreateDefaultLevels();
        }
        
        // 初始化屏幕适配
        ApplyGameBoardScaling();
        
        // 显示开始界面
        uiManager.ShowStartPanel();
    }
    
    /// <summary>
    /// 应用游戏板缩放以适应不同屏幕尺寸
    /// </summary>
    void ApplyGameBoardScaling()
    {
        // Returning early leaves lastScreenSize at its old value, so no later rescale is
        // triggered.
        if (!enableGameBoardScaling || gameBoard == null) return;
        
        float screenWidth = Screen.width;
        float screenHeight = Screen.height;
        
        // 计算缩放比例 - 优化x和y方向的缩放系数
        float scaleX = screenWidth / referenceResolution.x;
        // Taking the smaller ratio keeps the whole board on screen. On a 1280x720 screen both
        // ratios are 0.667. On a 1080x2400 portrait screen they are 0.5625 and 2.22, so 0.5625 is
        // used and the board fits the width.
        float scaleY = screenHeight / referenceResolution.y;
        
        // 使用最小缩放比例确保游戏板完全显示在屏幕内
        float scale = Mathf.Min(scaleX, scaleY);
        
        // 应用缩放
        gameBoard.localScale = Vector3.one * scale;
        // Stored so that CheckScreenSizeChange can tell when the window or orientation changes.
        lastScreenSize = new Vector2(screenWidth, screenHeight);
        

    }
    
    /// <summary>
    /// 检查屏幕尺寸变化并重新应用缩放
    /// </summary>
    void CheckScreenSizeChange()
    {
        if (!enableGameBoardScaling) return;
        
        Vector2 currentScreenSize = new Vector2(Screen.width, Screen.height);
        // The zero check skips devices where scaling never ran; otherwise the board rescales on
        // the first frame after any size change.
        if (lastScreenSize != Vector2.zero && currentScreenSize != lastScreenSize)
        {
            ApplyGameBoardScaling();
        }
    }
    
    /// <summary>
    /// 将LevelData中的位置数据转换为网格坐标
    /// </summary>
    Vector3 ConvertLevelDataToGridPosition(Vector2 levelDataPosition)
    {
        // The result is the level coordinate multiplied by nodeSpacing, with z set to 0. For
        // example, (2, -1) with a spacing of 1.2 gives (2.4, -1.2, 0), which CreateLevelFromData
        // then snaps to the closest node.
        if (gridManager == null) return Vector3.zero;
        
        // 直接使用网格间距作为缩放因子，不再使用100像素系数
        float gridScale = gridManager.nodeSpacing;
        
        // 获取实际屏幕尺寸与参考尺寸的比例（如果启用了缩放）
        // 注意：由于我们直接在worldPosition中计算缩放，这里不再需要额外的缩放处理
        
        // 计算网格偏移量以确保点被正确居中
        float gridOffsetX = -(gridManager.columns - 1) * gridManager.nodeSpacing / 2;
        float gridOffsetY = -(gridManager.rows - 1) * gridManager.nodeSpacing / 2;
        
        // 计算世界坐标，适配不同屏幕分辨率
        float worldX = levelDataPosition.x * gridScale;
        float worldY = levelDataPosition.y * gridScale;
        Vector3 worldPosition = new Vector3(worldX, worldY, 0);
        
        return worldPosition;
    }
    
    /// <summary>
    /// The screen size check and the back key run even while the game is inactive. The countdown
    /// and input handling run only while it is active.
    /// </summary>
    void Update()
    {
        // 每帧检查屏幕尺寸变化
        CheckScreenSizeChange();
        
        // 处理Android返回键（作为键盘ESC键）
        if (Application.platform == RuntimePlatform.Android)
        {
            // Android返回键在Unity中表现为KeyCode.Escape
            if (Input.GetKeyDown(KeyCode.Escape))
            {
                // On other platforms Escape is not handled here.
                HandleAndroidBackButton();
            }
        }
        
        // Also stops input after GameOver or the back key, while the board's objects remain in
        // place.
        if (!isGameActive)
            return;
        
        // 倒计时逻辑
        if (remainingTime > 0)
        {
            // Uses scaled deltaTime, so the countdown follows Time.timeScale.
            remainingTime -= Time.deltaTime;
            
            // 优化：限制UI更新频率
            if (Time.time - lastUIUpdateTime >= UI_UPDATE_INTERVAL)
            {
                uiManager.UpdateTimeText(remainingTime);
                lastUIUpdateTime = Time.time;
            }
            
            // At zero the time is clamped and shown, and the game ends as a loss. The return skips
            // input for that frame.
            if (remainingTime <= 0)
            {
                remainingTime = 0;
                uiManager.UpdateTimeText(remainingTime);
                GameOver(false); // 超时，游戏结束
                return;
            }
        }
        
        // 只在游戏活跃时处理触摸输入
        HandleTouchInput();
    }

    // 处理Android返回键
    void HandleAndroidBackButton()
    {
        // 检查是否在游戏结束界面
        if (uiManager.gameOverPanel.activeInHierarchy)
        {


            // The panels are checked in this order and the first active one decides. The game-over
            // and start panels both quit the application.
            Application.Quit();
        }
        // 检查是否在游戏进行中
        else if (uiManager.gamePanel.activeInHierarchy)
        {

            // Only stops the timer and input. Dots and lines stay until the next RestartFromLevel
            // clears them.
            isGameActive = false;
            uiManager.ShowStartPanel();
        }
        // 检查是否在开始界面
        else if (uiManager.startPanel.activeInHierarchy)
        {

            Application.Quit();
        }
    }
    

    // 获取当前触摸点的世界坐标
    Vector3 GetCurrentTouchWorldPosition()
    {
        // Reads only the first touch, projects it through the main camera and flattens z to 0.
        // Without any touch it returns the origin.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            Vector3 worldPosition = Camera.main.ScreenToWorldPoint(touch.position);
            worldPosition.z = 0; // 确保z坐标为0
            return worldPosition;
        }
        return Vector3.zero; // 没有触摸时返回默认值
    }
    

    
    /// <summary>
    /// 处理触摸输入
    /// </summary>
    void HandleTouchInput()
    {
        // 处理触摸输入
        if (Input.touchCount > 0)
        {
            // Only the first finger is followed. The Stationary phase is ignored, so a finger held
            // still changes nothing.
            Touch touch = Input.GetTouch(0);
            
            // 转换触摸坐标到相对于gameBoard的局部坐标
            Vector3 localTouchPosition = ScreenToLocalPosition(touch.position);
            
            // Every phase receives the board-local position, which matches the space of the dots'
            // localPosition values.
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    HandleTouchBegan(localTouchPosition);
                    break;
                case TouchPhase.Moved:
                    HandleTouchMoved(localTouchPosition);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    HandleTouchEnded(localTouchPosition);
                    break;
            }
        }
        // 处理鼠标输入（编辑器测试用）
        else if (Input.mousePresent)
        {
            // 转换鼠标坐标到相对于gameBoard的局部坐标
            Vector3 localMousePosition = ScreenToLocalPosition(Input.mousePosition);
            
            // 尝试使用GetMouseButton系列函数
            if (Input.GetMouseButtonDown(0))
            {
                // The mouse path runs only when no touch is present. A held button drives
                // HandleTouchMoved only after a press that set isTouching.
                HandleTouchBegan(localMousePosition);
            }
            else if (Input.GetMouseButton(0) && isTouching)
            {
                HandleTouchMoved(localMousePosition);
            }
            else if (Input.GetMouseButtonUp(0))
            {
                HandleTouchEnded(localMousePosition);
            }
        }
    }
    
    /// <summary>
    /// 将屏幕坐标转换为相对于gameBoard的局部坐标
    /// </summary>
    Vector3 ScreenToLocalPosition(Vector3 screenPosition)
    {
        // 获取gameBoard的RectTransform
        RectTransform boardRectTransform = gameBoard.GetComponent<RectTransform>();
        
        // A board with a RectTransform is mapped through its canvas. The canvas camera is passed
        // only in Screen Space Camera mode; otherwise null is passed, as Overlay mode requires.
        if (boardRectTransform != null)
        {
            // 获取所属Canvas
            Canvas canvas = gameBoard.GetComponentInParent<Canvas>();
            Camera cam = (canvas != null && canvas.renderMode == RenderMode.ScreenSpaceCamera) ? canvas.worldCamera : null;
            
            // 转换屏幕坐标到UI局部坐标
            Vector2 localPoint;
            // Returns false when the screen point cannot be projected onto the rectangle's plane,
            // and the code then falls through to the camera route.
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                boardRectTransform, 
                screenPosition, 
                cam, 
                out localPoint))
            {
                return new Vector3(localPoint.x, localPoint.y, 0);
            }
        }
        
        // 回退方案：将屏幕坐标转换为世界坐标，然后转换为gameBoard的局部坐标
        screenPosition.z = 10;
        // The fixed z of 10 gives ScreenToWorldPoint a distance in front of the main camera. The
        // world point is then brought into the board's local space.
        Vector3 worldPosition = Camera.main.ScreenToWorldPoint(screenPosition);
        return gameBoard.InverseTransformPoint(worldPosition);
    }
    



    // 触摸开始
    void HandleTouchBegan(Vector3 localPosition)
    {
        // Set even when no dot is hit, so that the matching end event clears it.
        isTouching = true;
        lastTouchPosition = localPosition;
        
        // 检测是否按在圆点上
        LiDot dot = GetDotAtPosition(localPosition);
        // The nearest dot within touchDetectionRadius, or none, in which case the press draws
        // nothing.
        if (dot != null)
        {
            // 如果已连接，断开已有连线
            if (dot.isConnected)
            {
                // Touching a connected dot removes its line, and that press starts no new line.
                DisconnectLine(dot);
                return;
            }
            
            // 检查连线预制体
            if (linePrefab == null)
            {
                Debug.LogError("[错误] linePrefab未设置!");
                return;
            }
            
            // 开始绘制新线条
            selectedDot = dot;
            // The line object is created without a parent, and it is added to activeLines before
            // the start node is looked up.
            GameObject lineObj = Instantiate(linePrefab);
            currentLine = lineObj.GetComponent<LiLine>();
            
            // 验证实例化
            if (currentLine == null)
            {
                Debug.LogError("[错误] linePrefab缺少LiLine组件!");
                Destroy(lineObj);
                selectedDot = null;
                return;
            }
            
            // 初始化连线 - 使用起点圆的实际颜色和大小
            Color lineColor = selectedDot.dotColor; // 使用圆点自身的颜色
            // The line width follows the dot's local x scale, so scaled dot prefabs give thicker
            // lines.
            float lineWidth = selectedDot.transform.localScale.x; // 使用相同的宽度

            currentLine.Initialize(lineColor, lineWidth);
            currentLine.SetStartDot(selectedDot);
            isDrawingLine = true;
            // Registering here lets CancelCurrentLine remove the line no matter which check later
            // rejects it.
            activeLines.Add(currentLine);
            
            // 获取最近的网格节点并开始新路径
            LiGridNode startNode = gridManager.GetClosestNode(selectedDot.GetPosition());
            // The dot's position, not the touch point, picks the start node, so the path always
            // begins on the dot's node.
            if (startNode != null)
            {
                // 开始新路径
                gridManager.StartNewPath(startNode, selectedDot.dotColor);

                // Both trackers start on the first node, so the first move must reach another node
                // before the path grows.
                lastPathNode = startNode;
                currentHoverNode = startNode;
                
                // 设置当前路径
                List<LiGridNode> pathNodes = gridManager.GetCurrentPathNodes();
                if (pathNodes != null && pathNodes.Count > 0)
                {
                    // The line is given the one-node path at once, so it becomes visible as soon
                    // as drawing starts.
                    currentLine.SetPathNodes(pathNodes);
                }
            }
            else
            {
                Debug.LogError("[错误] 找不到起始网格节点!");
                // Cancelling clears the grid path, destroys the new line and resets the selection.
                CancelCurrentLine();
            }
        }
    }

    // 触摸移动
    void HandleTouchMoved(Vector3 localPosition)
    {
        // Moves are ignored unless a line is being drawn from a selected dot.
        if (!isTouching || !isDrawingLine || currentLine == null || selectedDot == null) 
            return;
            
        // 检查拖拽距离 - 使用更小的阈值提高灵敏度
        if (Vector3.Distance(localPosition, lastTouchPosition) < minDragDistance * 0.5f)
        {
            return;
        }
        
        // Updated only after the threshold is passed, so small moves add up until the distance
        // from the last accepted point exceeds the threshold.
        lastTouchPosition = localPosition;
        

        
        // 转换为世界坐标
        Vector3 worldPosition = gameBoard.TransformPoint(localPosition);
        
        // 获取最近的网格节点
        LiGridNode currentNode = gridManager.GetClosestNode(worldPosition);
        
        // The board-local point was turned back into world space above for the node lookup. When
        // the grid returns no node, the move is dropped.
        if (currentNode == null) 
        {

            return;
        }
        

        
        // The hover node is updated even when ExtendPath rejects it. A rejected node is therefore
        // tried again only after the pointer has visited another node.
        if (currentNode != currentHoverNode)
        {
            currentHoverNode = currentNode;
            // A rejected extension leaves both the path and the drawn line unchanged.
            if (gridManager.ExtendPath(currentNode))
            {
                lastPathNode = currentNode;
                // 更新当前线条
                List<LiGridNode> pathNodes = gridManager.GetCurrentPathNodes();
                if (pathNodes != null && pathNodes.Count > 0)
                {
                    currentLine.SetPathNodes(pathNodes);
                }
            }
        }

    }
    
    
    // 触摸结束
    void HandleTouchEnded(Vector3 localPosition)
    {
        if (!isTouching) return;
        isTouching = false;
        
        // Releasing after a press that did not start a line only clears isTouching.
        if (!isDrawingLine || currentLine == null || selectedDot == null) return;
        
        // 获取结束位置最近的圆点
        LiDot endDot = GetDotAtPosition(localPosition);
        
        // 未连接到任何点
        if (endDot == null)
        {
            // A release away from every dot discards the line. The release point is matched to a
            // dot by distance, within touchDetectionRadius.
            CancelCurrentLine();
            return;
        }
        
        // 连接到同一个点
        if (endDot == selectedDot)
        {
            // Releasing back on the starting dot discards the line.
            CancelCurrentLine();
            return;
        }
        
        // 连接到不同颜色的点
        if (endDot.dotColor != selectedDot.dotColor)
        {
            // Releasing on a dot of another colour discards the line.
            CancelCurrentLine();
            return;
        }
        
        // 获取当前路径节点
        List<LiGridNode> pathNodes = gridManager.GetCurrentPathNodes();
        // A path needs the start node and at least one more node.
        if (pathNodes.Count < 2)
        {
            CancelCurrentLine();
            return;
        }
        
        // 检查路径是否有效（不经过其他点位）
        if (!IsPathValid(pathNodes, selectedDot.dotColor, selectedDot, endDot))
        {
            // A path that passes over or near a dot of another colour is discarded.
            CancelCurrentLine();
            return;
        }
        
        // 成功连接到同色点
        currentLine.SetPathNodes(pathNodes);
        // The path and end dot are set here, and ConnectDots then repeats the checks and may still
        // cancel the line.
        currentLine.SetEndDot(endDot);
        // ConnectDots either keeps the line or cancels it, and it resets the drawing state in
        // every case.
        ConnectDots(endDot);
    }
    

    /// <summary>
    /// 验证路径是否有效（不经过其他颜色的点位）
    /// </summary>
    /// <param name="path">要验证的路径</param>
    /// <param name="dotColor">当前颜色</param>
    /// <param name="startDot">起始点</param>
    /// <param name="endDot">结束点（可为空）</param>
    /// <returns>路径是否有效</returns>
    bool IsPathValid(List<LiGridNode> path, Color dotColor, LiDot startDot, LiDot endDot = null)
    {
        
        // A null or empty path is always invalid.
        if (path == null || path.Count == 0) return false;
        
        // 阻止路径穿过不同颜色的点位
        foreach (LiDot dot in activeDots)
        {
            // The two end dots are excluded, and dots of the same colour are never tested, so a
            // path may run over a third dot of its own colour.
            if (dot == startDot || dot == endDot) continue;
            
            // 只对不同颜色的点位进行碰撞检测
            if (dot.dotColor != dotColor)
            {
                // 检查路径是否直接经过这个点位
                foreach (LiGridNode node in path)
                {
                    // 当路径节点正好是点位所在节点时认为碰撞
                    if (node == dot.gridNode)
                    {
                        // A shared grid node rejects the path outright.
                        return false; // 路径直接经过不同颜色的点
                    }
                    
                    // 增加一个小的距离阈值，允许路径非常靠近但不碰点
                    float minimumSafeDistance = 0.3f; // 最小安全距离
                    // Compares each node's position with each other-coloured dot's position. A
                    // node 0.2 from such a dot is rejected; one 0.3 away passes. The cost is the
                    // number of dots times the number of path nodes.
                    float distanceToDot = Vector3.Distance(node.GetPosition(), dot.GetPosition());
                    if (distanceToDot < minimumSafeDistance)
                    {
                        return false; // 路径太靠近不同颜色的点
                    }
                }
            }
        }
        
        return true; // 所有检查通过
    }

    /// <summary>
    /// 取消当前绘制
    /// </summary>
    void CancelCurrentLine()
    {
        // 清除GridManager中的当前路径记录
        gridManager.ClearCurrentPath();
        
        // The grid path is cleared even when there is no line object, for example when line setup
        // failed.
        if (currentLine != null)
        {
            // Disconnect runs before Destroy, while the component can still detach from its dots,
            // and the line is then removed from the list.
            currentLine.Disconnect();
            Destroy(currentLine.gameObject);
            activeLines.Remove(currentLine);
        }
        // Leaves isTouching alone, so an ongoing press still reaches HandleTouchEnded.
        ResetDrawingState();
    }
    


    /// <summary>
    /// 重置绘制状态
    /// </summary>
    void ResetDrawingState()
    {
        selectedDot = null;
        currentLine = null;
        isDrawingLine = false;
        currentHoverNode = null;
        lastPathNode = null;
    }
    
    /// <summary>
    /// 根据位置获取圆点
    /// </summary>
    LiDot GetDotAtPosition(Vector3 localPosition)
    {
        // Returns the closest dot strictly inside the radius. With dots at 1.0 and 0.6 and a
        // radius of 1.5, the dot at 0.6 wins; on a tie the earlier dot in the list is kept. This
        // compares with localPosition, so it relies on dots being children of gameBoard, and
        // Vector2.Distance ignores z.
        LiDot result = null;
        float minDistance = touchDetectionRadius; // 使用配置的触摸检测半径
        
        // 优化：直接使用列表索引访问
        for (int i = 0; i < activeDots.Count; i++)
        {
            LiDot dot = activeDots[i];
            float distance = Vector2.Distance(localPosition, dot.transform.localPosition);
            if (distance < minDistance)
            {
                minDistance = distance;
                result = dot;
            }
        }
        
        return result;
    }
    

    
    /// <summary>
    /// 断开连线
    /// </summary>
    void DisconnectLine(LiDot dot)
    {
        // 查找包含指定点的线条
        LiLine lineToRemove = null;
        
        // Only the first line that contains the dot is removed.
        foreach (LiLine line in activeLines)
        {
            if (line.ContainsDot(dot))
            {
                lineToRemove = line;
                break;
            }
        }
        
        // If no line holds the dot, nothing changes.
        if (lineToRemove != null)
        {
            // The colour is read before the line is disconnected and destroyed.
            Color lineColor = lineToRemove.lineColor;
            lineToRemove.Disconnect();
            activeLines.Remove(lineToRemove);
            Destroy(lineToRemove.gameObject);
            
            // 检查同色是否还有其他已连接的线条
            bool hasConnections = false;
            foreach (LiLine line in activeLines)
            {
                // Only other lines of this colour that still report a connection keep the colour
                // marked as joined.
                if (line.lineColor == lineColor && line.IsConnected())
                {
                    hasConnections = true;
                    break;
                }
            }
            
            if (!hasConnections)
            {
                // Clearing the flag means CheckLevelComplete needs this colour to be connected
                // again.
                colorConnected[lineColor] = false;
            }
        }
    }
    

    /// <summary>
    /// 连接两个点（增加路径有效性检查）
    /// </summary>
    void ConnectDots(LiDot targetDot)
    {
        // 验证条件
        bool isColorValid = selectedDot.dotColor == targetDot.dotColor;
        
        // Repeats the colour check from HandleTouchEnded, so the method stays correct if another
        // caller uses it.
        if (isColorValid)
        {
            // 获取当前路径
            List<LiGridNode> path = gridManager.GetCurrentPathNodes();
            
            // 检查路径是否有效
            if (!IsPathValid(path, selectedDot.dotColor, selectedDot, targetDot))
            {

                // Cancelling also resets the drawing state, so the method returns without reaching
                // its final reset.
                CancelCurrentLine();
                return;
            }
            
            // 在完成绘制前设置目标点，确保FinalizeCurrentPath能获取到完整路径
            currentLine.SetEndDot(targetDot);
            // Per the existing note, the end dot is set first so that finalising sees the complete
            // path. Rejections after this point still go through CancelCurrentLine.
            gridManager.FinalizeCurrentPath();
            
            // 检查这条线是否与其他已连接的线条相交
            bool intersectsWithOtherLines = false;
            // Only connected lines are compared. The line being drawn is in activeLines and is
            // skipped by the reference check.
            foreach (LiLine otherLine in activeLines)
            {
                // 不与自身比较，只与其他已连接的线条比较
                if (otherLine != currentLine && otherLine.IsConnected() && currentLine.IntersectsWith(otherLine))
                {
                    // One crossing is enough to reject the line.
                    intersectsWithOtherLines = true;
                    break;
                }
            }
            
            if (intersectsWithOtherLines)
            {

                // 取消当前绘制，撤销已占用的路径
                CancelCurrentLine();
                return;
            }
            
            // 再次验证路径（FinalizeCurrentPath可能会修改路径）
            List<LiGridNode> finalPath = gridManager.GetCurrentPathNodes();
            // The path is read again after finalising and is checked once more before it is
            // committed.
            if (!IsPathValid(finalPath, selectedDot.dotColor, selectedDot, targetDot))
            {

                CancelCurrentLine();
                return;
            }
            
            // 设置路径和线条节点
            currentLine.SetEndDot(targetDot);
            // The line keeps its place in activeLines and now counts as connected for later
            // crossing and disconnect checks.
            currentLine.SetPathNodes(finalPath);

            // 标记颜色连接状态
            colorConnected[selectedDot.dotColor] = true;
            
            // 播放连接成功音效
            uiManager.PlayConnectSound();
            
            // 检查是否所有颜色都已连接
            CheckLevelComplete();
        }
        else
        {
            // 如果不满足任何条件，取消绘制
            CancelCurrentLine();
        }
        
        // Runs after a success or after the else branch. CheckLevelComplete may already have
        // scheduled the next level, so the selection is cleared before that level loads.
        ResetDrawingState();
    }
    #endregion
    
    #region 游戏流程控制
    // 开始游戏
    public void StartGame()
    {
        // 重置失败关卡记录为第一关
        lastFailedLevel = 1;
        
        // 从上次失败的关卡开始（初始是第一关）
        RestartFromLevel(lastFailedLevel);
    }
    

    // 加载关卡
    public void LoadLevel(int level)
    {
        // 清理当前关卡
        ClearLevel();
        
        // 重置游戏状态
        colorConnected.Clear();
        
        // 重置倒计时
        remainingTime = gameDuration;
        // ClearLevel above has already emptied the board, the lists and the colour flags.
        uiManager.UpdateTimeText(remainingTime);
        
        // 加载新关卡
        if (levelData != null)
        {
            // A missing level falls back to level 1, but currentLevel is not changed, so the level
            // text still shows the requested number.
            LiLevelData.LevelInfo levelInfo = levelData.GetLevel(level);
            if (levelInfo != null)
            {
                CreateLevelFromData(levelInfo);
                return;
            }
            else
            {
                // 如果指定关卡不存在，尝试加载第一个关卡
                levelInfo = levelData.GetLevel(1);
                // If neither level exists, or levelData is unset, the board stays empty while the
                // timer runs.
                if (levelInfo != null)
                {
                    CreateLevelFromData(levelInfo);
                    return;
                }
            }
        }
    }
    
    /// <summary>
    /// 根据关卡数据创建游戏元素
    /// </summary>
    void CreateLevelFromData(LiLevelData.LevelInfo levelInfo)
    {
        // Dots are placed in the order of the level data, each on the grid node closest to its
        // scaled position.
        Dictionary<int, LiDot> dotMap = new Dictionary<int, LiDot>();
        
        // 创建圆点
        foreach (LiLevelData.DotData dotData in levelInfo.dots)
        {
            // 将LevelData中的位置数据转换为网格坐标
            Vector3 gridPosition = ConvertLevelDataToGridPosition(dotData.position);
            
            // 找到最近的网格节点
            LiGridNode closestNode = gridManager.GetClosestNode(gridPosition);
            // A dot whose position maps to no node is skipped.
            if (closestNode != null)
            {
                // Parenting to gameBoard puts dot localPosition in the same space as touches; the
                // world position is then snapped onto the node.
                GameObject dotObj = Instantiate(dotPrefab, gameBoard);
                Vector3 dotPosition = closestNode.transform.position;
                
                // 确保圆点位于网格节点中心
                dotObj.transform.position = dotPosition;
                
                LiDot dot = dotObj.GetComponent<LiDot>();
                
                // A prefab without LiDot leaves an object on the board that is not tracked in
                // activeDots.
                if (dot != null)
                {
                    dot.id = dotData.id;
                    dot.dotColor = dotData.color;

                    dotMap[dotData.id] = dot;
                    activeDots.Add(dot);
                    
                    // 添加默认颜色状态值
                    if (!colorConnected.ContainsKey(dotData.color))
                    {
                        // Adds one false entry per distinct colour. Dictionary lookup uses Color
                        // equality, so colours that differ in any component are kept apart.
                        colorConnected[dotData.color] = false;
                    }
                    
                    // 标记这个网格节点为点节点
                    closestNode.isDotNode = true;
                    // Flags the node as holding a dot and records the dot's colour on it.
                    closestNode.dotColor = dotData.color;
                    
                    // 维持圆点和网格节点的双向引用，确保路径寻路能正确识别
                    // 这样当划线经过不同颜色的圆点时，系统能够正确地阻止划线
                    dot.gridNode = closestNode;
                }
            }
        }
    }
    

    
    /// <summary>
    /// 清理关卡
    /// </summary>
    void ClearLevel()
    {
        // 关卡切换时清理所有声音片段
        if (uiManager != null)
        {
            // Sounds are stopped first, before any objects are destroyed.
            uiManager.StopAllSounds();
        }
        
        // 清理线条
        for (int i = activeLines.Count - 1; i >= 0; i--)
        {
            // The loop runs backwards and uses a Unity null check, which skips lines whose objects
            // are already destroyed.
            if (activeLines[i] != null)
            {
                activeLines[i].Disconnect();
                Destroy(activeLines[i].gameObject);
            }
        }
        activeLines.Clear();
        
        // 清理圆点
        for (int i = activeDots.Count - 1; i >= 0; i--)
        {
            if (activeDots[i] != null)
            {
                // 释放对应的网格节点
                if (activeDots[i].gridNode != null)
                {
                    // The dot's node is freed both in its data flags and in its visual state.
                    activeDots[i].gridNode.isOccupied = false;
                    activeDots[i].gridNode.isDotNode = false;
                    
                    // 如果节点有可视化效果，清除它
                    activeDots[i].gridNode.SetOccupied(false);
                }
                
                Destroy(activeDots[i].gameObject);
            }
        }
        activeDots.Clear();
        
        // 重置状态
        selectedDot = null;
        currentLine = null;
        isDrawingLine = false;
        isLevelComplete = false;
        currentHoverNode = null;
        lastPathNode = null;
        
        // 确保释放所有网格路径
        if (gridManager != null)
        {
            // Frees every grid path, including finalised ones, so the next level starts on an
            // empty grid.
            gridManager.ClearAllPaths();
        }
        
        // 重置颜色连接状态
        colorConnected.Clear();
        
        // 强制垃圾回收以释放内存
        System.GC.Collect();
    }
    

    // 检查关卡是否完成
    public void CheckLevelComplete()
    {
        // With an empty dictionary, for example when no dots loaded, the level counts as complete.
        // In this code it is checked only after a line connects.
        bool allConnected = true;
        
        // 遍历所有颜色的连接状态
        foreach (KeyValuePair<Color, bool> pair in colorConnected)
        {
            // A single unjoined colour keeps the level going.
            if (!pair.Value) // 只要有一个颜色未连接
            {
                allConnected = false;
                break;
            }
        }
        
        if (allConnected)
        {
            LevelComplete();
        }
    }
    
    // 通关处理
    void LevelComplete()
    {
        // The next level is loaded by a named Invoke after 1.5 seconds. The timer keeps running
        // meanwhile, and if it expires, GameOver cancels the pending load.
        isLevelComplete = true;
        
        // 显示关卡完成图片（音效由LiUIManager自动处理）
        if (uiManager != null)
        {
            uiManager.ShowLevelCompleteImage();
            // 延迟加载下一关
            Invoke("LoadNextLevel", 1.5f); // 延迟1.5秒加载下一关
        }
        else
        {
            // Without a UI manager the next level loads at once.
            LoadNextLevel();
        }
    }
    
    // 加载下一关
    void LoadNextLevel()
    {
        // The flag is cleared before the next level is loaded.
        isLevelComplete = false;
        
        // 隐藏关卡完成图片
        if (uiManager != null)
        {
            uiManager.HideLevelCompleteImage();
        }
        
        // 根据当前关卡等级进行跳转
        if (currentLevel >= maxLevel)
        {
            // 如果是最后一个关卡，跳回第一个
            currentLevel = 1;
        }
        else
        {
            // 否则增加关卡等级到下一个
            currentLevel++;
        }
        
        // 更新关卡显示
        uiManager.UpdateLevelText(currentLevel);
        
        // 重置倒计时为从头开始
        remainingTime = gameDuration;
        // LoadLevel below clears the board and resets the countdown again.
        uiManager.UpdateTimeText(remainingTime);
        
        // 加载新关卡
        LoadLevel(currentLevel);
    }
    #endregion
    
    #region 游戏结束
    // 游戏结束
    public void GameOver(bool isWin)
    {
        // Update then stops the countdown and input.
        isGameActive = false;
        
        // 立即停止所有声音片段，确保不会有音效泄漏到游戏结束界面
        if (uiManager != null)
        {
            // Sounds are stopped before any end screen appears.
            uiManager.StopAllSounds();
        }
        
        // 取消任何可能的完成延迟
        CancelInvoke("LoadNextLevel");
        
        // 根据输赢状态显示不同的处理
        if (!isWin)
        {
            // 失败时记录当前失败的关卡
            lastFailedLevel = currentLevel;
            
            // 失败时隐藏关卡完成图片，直接显示游戏结束界面
            if (uiManager != null)
            {
                // A loss hides the completion image, then shows the game-over panel at once.
                uiManager.HideLevelCompleteImage();
            }
            uiManager.ShowGameOverPanel(isWin);
        }
        else
        {
            // 成功时显示关卡完成图片，延迟后显示游戏结束界面
            if (uiManager != null)
            {
                uiManager.ShowLevelCompleteImage();
                // A win shows the panel 1.5 seconds later through a coroutine, which
                // StopAllCoroutines in CleanupResources can end early.
                StartCoroutine(ShowGameOverPanelDelayed(1.5f, isWin));
            }
        }
    }
    
    // 延迟显示游戏结束界面
    System.Collections.IEnumerator ShowGameOverPanelDelayed(float delay, bool isWin)
    {
        // Uses scaled time, so the delay stretches with Time.timeScale.
        yield return new WaitForSeconds(delay);
        uiManager.ShowGameOverPanel(isWin);
    }
    
    // 继续游戏
    public void RestartGame()
    {
        // 从上次失败的关卡继续
        RestartFromLevel(lastFailedLevel);
    }
    
    // 从指定关卡重新开始
    public void RestartFromLevel(int level)
    {
        // 停止之前的游戏状态
        isGameActive = false;
        // The flags are reset before clearing, and the game is marked active again before the
        // level loads.
        isLevelComplete = false;
        isDrawingLine = false;
        
        // 设置当前关卡为指定关卡
        currentLevel = level;
        
        // 重置倒计时
        remainingTime = gameDuration;
        
        // 完全清理之前的游戏状态
        ClearLevel();
        
        // 确保清理所有网格路径
        if (gridManager != null)
        {
            // LoadLevel runs ClearLevel once more before it builds the level.
            gridManager.ClearAllPaths();
        }
        
        // 启动游戏
        isGameActive = true;
        
        // 加载指定关卡
        LoadLevel(currentLevel);
        
        // 显示游戏界面
        uiManager.ShowGamePanel();
        
        // 更新UI显示
        uiManager.UpdateLevelText(currentLevel);
        // Shows the full duration, since the countdown only starts on the next Update.
        uiManager.UpdateTimeText(remainingTime);
    }
    #endregion

    #region 资源管理
    // Unity生命周期 - 组件销毁时调用
    void OnDestroy()
    {
        // The event is unsubscribed before cleanup runs.
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        CleanupResources();
    }
    
    // 当游戏停止时清理资源
    void OnDisable()
    {
        // Only sounds are stopped on disable; the level and the singleton are kept.
        if (uiManager != null)
        {
            uiManager.StopAllSounds();
        }
    }
    
    // 资源清理方法
    void CleanupResources()
    {
        // 清理声音资源
        if (uiManager != null)
        {
            // Sounds are stopped here and again inside ClearLevel.
            uiManager.StopAllSounds();
        }
        
        // 清理游戏关卡数据
        ClearLevel();
        
        // 清理单例引用
        if (Instance == this)
        {
            // Cleared only when this object is the registered instance.
            Instance = null;
        }
        
        // 清理协程和延迟调用
        CancelInvoke();
        // Cancels the pending next-level load and any delayed game-over panel.
        StopAllCoroutines();
    }
    
    // 场景卸载时清理资源
    void OnSceneUnloaded(Scene scene)
    {
        // Runs for any unloaded scene, not only this object's. The object itself survives, but its
        // level is cleared and Instance is reset.
        CleanupResources();
    }
    #endregion
}
