/*
 * Turns clicks and taps into piece selections on the chess board, and maps the Escape key to
 * quitting or restarting. Awake resolves the board manager and camera and makes touches arrive as
 * mouse events, so a single left-button path serves both. Each enabled frame, a press is projected
 * to a board cell through the camera and the board manager. That cell is selected if it is valid
 * and inside its touch range; otherwise a nearby valid cell closest on screen is chosen. Public
 * setters let other code pause input, swap the board manager and clamp the touch settings.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 输入管理器 - 处理玩家输入（触摸和键盘）
/// </summary>
public class XqInputManager : MonoBehaviour
{
    /// <summary>
    /// Filled by FindObjectOfType in Awake when left empty, and replaceable through
    /// SetBoardManager; while it is null, mouse and touch handling return early.
    /// </summary>
    [SerializeField] private XqBoardManager boardManager;
    [SerializeField] private Camera mainCamera;
    
    [Header("触摸设置")]
    [SerializeField] private float touchSensitivity = 1f; // 触摸灵敏度
    [SerializeField] private float minTouchDuration = 0.05f; // 最小触摸时长（秒）
    [SerializeField] private float maxTouchDistance = 100f; // 最大有效触摸距离
    /// <summary>
    /// Passed straight to IsScreenPositionInTouchRange as the allowance around a cell;
    /// SetTouchAreaExpansion keeps it within 0 to 1.
    /// </summary>
    [SerializeField] private float touchAreaExpansion = 0.2f; // 触摸区域扩展系数 (0-1)

    /// <summary>
    /// When false, Update skips mouse, touch and Escape handling together, so even the back key
    /// stops working.
    /// </summary>
    private bool inputEnabled = true;
    
    // 触摸数据
    private float touchStartTime;
    private Vector2 touchStartPosition;
    private bool isValidTouch = false;
    
    // 内部变量
    private Transform cameraTransform; // 摄像机变换缓存
    /// <summary>
    /// Set only at the end of Awake; Update checks it so no input is handled before the references
    /// above are resolved.
    /// </summary>
    private bool componentsInitialized = false; // 组件初始化状态

    /// <summary>
    /// 初始化引用
    /// </summary>
    private void Awake()
    {
        // 查找棋盘管理器
        if (boardManager == null)
        {
            boardManager = FindObjectOfType<XqBoardManager>();
        }
        
        // 获取摄像机
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
        
        // 缓存摄像机变换，避免每次都通过Camera.main访问
        if (mainCamera != null)
        {
            // Stays null if no camera was assigned and Camera.main found none.
            cameraTransform = mainCamera.transform;
        }

        // 启用Unity的触摸模拟鼠标事件功能，点击统一由鼠标事件处理
        Input.simulateMouseWithTouches = true;
        
        // 标记组件已初始化，防止在未初始化状态下访问组件
        componentsInitialized = true;
    }

    /// <summary>
    /// 更新输入状态
    /// </summary>
    private void Update()
    {
        // Order matters only loosely: a click and an Escape in the same frame are both handled,
        // the click first.
        if (!inputEnabled || !componentsInitialized) return;

        // 处理鼠标输入（方便测试）
        HandleMouseInput();
        
        // 处理触摸输入
        HandleTouchInput();

        // 处理返回键
        HandleBackKey();
    }

    /// <summary>
    /// 处理鼠标输入
    /// </summary>
    private void HandleMouseInput()
    {
        // 防止组件为空
        if (boardManager == null || mainCamera == null) return;
        
        // 鼠标左键按下
        if (Input.GetMouseButtonDown(0))
        {
            // Input.mousePosition is a Vector3; the implicit conversion to Vector2 drops z.
            ProcessTouchClick(Input.mousePosition);
        }
    }

    /// <summary>
    /// 处理触摸输入 - 点击已由鼠标事件统一处理
    /// </summary>
    private void HandleTouchInput()
    {
        // 防止组件为空
        if (boardManager == null || mainCamera == null) return;
    }
    
    /// <summary>
    /// 统一处理点击事件（用于鼠标和触屏）
    /// </summary>
    private void ProcessTouchClick(Vector2 screenPosition)
    {
        // Any exception from the board manager calls is logged and swallowed, so that click is
        // lost but later frames still process input.
        try
        {
            // 先计算触摸位置对应的棋盘坐标
            Vector2Int boardPos = ScreenToBoardPosition(screenPosition);
            
            // 检查坐标是否在棋盘范围内
            if (boardManager.IsValidPosition(boardPos))
            {
                // 检查点击是否在该棋盘格范围内的触摸区域
                if (boardManager.IsScreenPositionInTouchRange(screenPosition, boardPos, touchAreaExpansion))
                {
                    // Direct hit: the cell under the pointer is valid and the pointer lies inside
                    // its expanded touch area.
                    boardManager.SelectPiece(boardPos);
                    return;
                }
            }
            
            // 查找最近的有效位置
            Vector2Int bestPos = FindBestTouchPosition(screenPosition);
            // When the first cell was valid but outside its touch range, FindBestTouchPosition
            // returns that same cell, so it is still selected here; a neighbour is searched only
            // when the cell itself is off the board.
            if (boardManager.IsValidPosition(bestPos))
            {
                boardManager.SelectPiece(bestPos);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogError("处理触摸点击时发生错误: " + e.Message);
        }
    }
    
    /// <summary>
    /// 屏幕坐标转棋盘坐标
    /// </summary>
    private Vector2Int ScreenToBoardPosition(Vector2 screenPosition)
    {
        // The z of 10 places the point 10 units in front of the camera before conversion; z is
        // then zeroed so the board lookup works on the 2D plane.
        Vector3 worldPos = mainCamera.ScreenToWorldPoint(new Vector3(screenPosition.x, screenPosition.y, 10));
        
        // 调整到2D平面
        worldPos.z = 0;
        
        // 转换为棋盘坐标
        return boardManager.GetBoardPosition(worldPos);
    }
    
    /// <summary>
    /// 查找最适合的触摸位置
    /// </summary>
    private Vector2Int FindBestTouchPosition(Vector2 screenPosition)
    {
        // 先获取可能的坐标
        Vector2Int basePos = ScreenToBoardPosition(screenPosition);
        
        // 如果基础坐标有效，直接返回
        if (boardManager.IsValidPosition(basePos))
        {
            return basePos;
        }
        
        // 找到最近的有效坐标
        float minDistance = float.MaxValue;
        // Starting from the invalid base cell means that, with no valid neighbour, the caller's
        // IsValidPosition check rejects the result and nothing is selected.
        Vector2Int bestPos = basePos;
        bool foundValidPos = false;
        
        // 收集可能的位置
        List<Vector2Int> possiblePositions = new List<Vector2Int>();
        
        // 收集周围一圈的位置
        for (int radius = 1; radius <= 2; radius++)
        {
            // The radius-2 square already contains the radius-1 ring, so those 8 cells are added
            // twice (up to 32 entries); the duplicates cannot change the winner. For a base cell
            // of (-1,4), only candidates with x of 0 or 1 pass.
            for (int dx = -radius; dx <= radius; dx++)
            {
                for (int dy = -radius; dy <= radius; dy++)
                {
                    if (dx != 0 || dy != 0)
                    {
                        Vector2Int testPos = new Vector2Int(basePos.x + dx, basePos.y + dy);
                        if (boardManager.IsValidPosition(testPos))
                        {
                            possiblePositions.Add(testPos);
                        }
                    }
                }
            }
        }
        
        // 计算每个位置到触摸点的距离，选择最近的
        foreach (var pos in possiblePositions)
        {
            // 计算屏幕位置
            Vector2 worldPosition = boardManager.GetScreenPosition(pos);
            
            // 计算距离
            float distance = Vector2.Distance(screenPosition, worldPosition);
            
            // 如果这个位置更近，更新最佳位置
            if (distance < minDistance)
            {
                // Strict less-than keeps the first of equally distant candidates, which is the one
                // enumerated earliest (radius 1 before 2, lower dx, then lower dy).
                minDistance = distance;
                bestPos = pos;
                foundValidPos = true;
            }
        }
        
        // The distance is measured against GetScreenPosition in the same space as the input screen
        // position.
        return foundValidPos ? bestPos : basePos;
    }

    /// <summary>
    /// 处理返回键
    /// </summary>
    private void HandleBackKey()
    {
        // Unity reports the Android back button as KeyCode.Escape, so this handles both.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 获取游戏管理器
            XqGameManager gameManager = XqGameManager.Instance;
            if (gameManager != null)
            {
                // 根据游戏状态执行不同操作
                switch (gameManager.CurrentState)
                {
                    case XqGameManager.GameState.Start:
                        // 在开始界面按返回键 - 退出游戏
                        QuitApplication();
                        break;

                    case XqGameManager.GameState.Playing:
                        // 在游戏中按返回键 - 返回主菜单
                        gameManager.RestartGame();
                        break;

                    case XqGameManager.GameState.RedWin:
                    case XqGameManager.GameState.BlackWin:
                    case XqGameManager.GameState.Draw:
                        // 在游戏结束界面按返回键 - 返回主菜单
                        gameManager.RestartGame();
                        break;

                    default:
                        QuitApplication();
                        break;
                }
            }
            else
            {
                // 如果没有游戏管理器，直接退出应用
                QuitApplication();
            }
        }
    }

    /// <summary>
    /// 退出应用
    /// </summary>
    private void QuitApplication()
    {
        // Application.Quit is ignored in the Unity editor.
        Application.Quit();
    }

    /// <summary>
    /// 设置输入是否启用
    /// </summary>
    public void SetInputEnabled(bool enabled)
    {
        inputEnabled = enabled;
    }

    /// <summary>
    /// 设置当前棋盘管理器（用于多人游戏）
    /// </summary>
    public void SetBoardManager(XqBoardManager manager)
    {
        // Passing null makes mouse and touch handling return early until a manager is set again.
        boardManager = manager;
    }
    
    /// <summary>
    /// 设置触摸灵敏度
    /// </summary>
    public void SetTouchSensitivity(float sensitivity)
    {
        // Clamped to 0.1 to 2.0; for example, 5 becomes 2.
        touchSensitivity = Mathf.Clamp(sensitivity, 0.1f, 2.0f);
    }
    
    /// <summary>
    /// 设置触摸区域扩展系数
    /// </summary>
    public void SetTouchAreaExpansion(float expansion)
    {
        // Clamped to 0 to 1; for example, -0.3 becomes 0.
        touchAreaExpansion = Mathf.Clamp(expansion, 0f, 1f);
    }
    
    /// <summary>
    /// 获取触摸设置描述
    /// </summary>
    public string GetTouchInfo()
    {
        // Reports stored values only; touchAreaExpansion is not included.
        return $"触摸设置 - 灵敏度: {touchSensitivity}, 最小时长: {minTouchDuration}s, 最大距离: {maxTouchDistance}px";
    }
}
