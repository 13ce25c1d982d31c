/*
 * Fits the UI and the board to the current screen shape. Awake finds missing references and
 * records the board's starting position and scale. Start adapts once when autoAdaptOnStart is set,
 * and Update adapts again whenever the window size changes. Every adaptation works from the
 * recorded originals, so repeated calls do not compound the scaling. It sets the canvas scaler's
 * match mode, rescales and nudges the board, and then reassigns each piece's board position.
 */
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 屏幕适配组件，动态调整UI以适应不同屏幕比例
/// </summary>
public class XqScreenAdapter : MonoBehaviour
{
    [Header("设计分辨率")]
    [SerializeField]
    private Vector2 designResolution = new Vector2(1920, 1080);
    
    [Header("Canvas适配")]
    [SerializeField]
    private CanvasScaler canvasScaler;
    
    [Header("适配设置")]
    [SerializeField]
    private bool autoAdaptOnStart = true;
    
    /// <summary>
    /// Base multiplier applied to the original board scale before the aspect-ratio adjustments in
    /// AdaptBoard.
    /// </summary>
    [SerializeField]
    private float boardScaleFactor = 0.8f; // 棋盘缩放因子
    
    [Header("棋盘引用")]
    [SerializeField]
    private Transform boardTransform;
    
    [SerializeField]
    private XqBoardManager boardManager;
    
    // 当前屏幕比例
    private float currentAspectRatio;
    
    // 当前屏幕分辨率
    private Vector2 currentScreenSize;
    
    // 原始棋盘位置
    private Vector3 originalBoardPosition;
    
    // 原始棋盘缩放
    private Vector3 originalBoardScale;
    
    // 常用屏幕比例
    private readonly float[] commonAspectRatios = new float[]
    {
        16f/9f,    // 1.78
        2f/1f,     // 2.00
        19.5f/9f,  // 2.17
        20f/9f,    // 2.22
        21f/9f     // 2.33
    };
    
    private void Awake()
    {
        // 自动获取组件引用
        if (canvasScaler == null)
        {
            canvasScaler = FindObjectOfType<CanvasScaler>();
        }
        
        // 获取棋盘引用
        if (boardTransform == null)
        {
            // The board manager is only looked up when no board transform was assigned, so an
            // inspector-assigned transform without a manager leaves piece repositioning switched
            // off.
            boardManager = FindObjectOfType<XqBoardManager>();
            if (boardManager != null)
            {
                boardTransform = boardManager.transform;
            }
        }
        
        // 缓存原始棋盘变换
        if (boardTransform != null)
        {
            originalBoardPosition = boardTransform.position;
            // These originals are the base for every later adaptation; without them, each resize
            // would shrink or grow the board again.
            originalBoardScale = boardTransform.localScale;
        }
        
        // 更新屏幕信息
        UpdateScreenInfo();
    }
    
    private void Start()
    {
        // 如果设置了自动适配，则在开始时应用适配
        if (autoAdaptOnStart)
        {
            AdaptToScreen();
        }
    }
    
    /// <summary>
    /// 更新屏幕信息
    /// </summary>
    private void UpdateScreenInfo()
    {
        // Seeds the size that Update compares against, so the first frame does not trigger a
        // second adaptation.
        currentScreenSize = new Vector2(Screen.width, Screen.height);
        currentAspectRatio = currentScreenSize.x / currentScreenSize.y;
    }
    
    /// <summary>
    /// 适配屏幕
    /// </summary>
    public void AdaptToScreen()
    {
        UpdateScreenInfo();
        
        // 配置Canvas缩放
        ConfigureCanvasScaler();
        
        // 适配棋盘
        AdaptBoard();
        
        Debug.Log($"屏幕适配完成: {currentScreenSize.x}x{currentScreenSize.y}, 宽高比: {currentAspectRatio:F2}");
    }
    
    /// <summary>
    /// 配置Canvas缩放器
    /// </summary>
    private void ConfigureCanvasScaler()
    {
        if (canvasScaler == null)
            return;
            
        canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        canvasScaler.referenceResolution = designResolution;
        
        // With the default 1920x1080 this ratio is about 1.78, the threshold between matching
        // height and matching width.
        float designRatio = designResolution.x / designResolution.y;
        
        // 根据屏幕比例配置匹配方式
        if (currentAspectRatio > designRatio)
        {
            // 屏幕更宽，匹配高度
            canvasScaler.matchWidthOrHeight = 1f;
        }
        else
        {
            // 屏幕更高，匹配宽度
            canvasScaler.matchWidthOrHeight = 0f;
        }
        
        // 特殊适配 - 宽屏手机
        if (currentAspectRatio > 2.2f)
        {
            // 超宽屏，特殊处理以避免UI过度拉伸
            canvasScaler.matchWidthOrHeight = 0.8f;
        }
        else if (currentAspectRatio < 1.6f)
        {
            // 近似4:3或16:10，特殊处理
            canvasScaler.matchWidthOrHeight = 0.2f;
        }
    }
    
    /// <summary>
    /// 适配棋盘
    /// </summary>
    private void AdaptBoard()
    {
        if (boardTransform == null)
            return;
            
        // 根据屏幕比例调整棋盘缩放
        float aspectRatioDiff = currentAspectRatio / (designResolution.x / designResolution.y);
        // Screens narrower than the design ratio give a value below 1; wider ones are capped at 1.
        float scaleRatio = Mathf.Min(aspectRatioDiff, 1f);
        
        // 应用设定的缩放因子
        float finalScaleFactor = boardScaleFactor;
        
        // 根据屏幕方向进一步调整
        if (currentAspectRatio > 2f)
        {
            // 宽屏手机，使棋盘稍小
            finalScaleFactor *= 0.9f;
        }
        else if (currentAspectRatio < 1.8f)
        {
            // 接近正方形屏幕，适当放大棋盘
            finalScaleFactor *= 1.1f;
        }
        
        // 应用缩放
        boardTransform.localScale = originalBoardScale * finalScaleFactor;
        
        // 调整位置
        Vector3 newPosition = originalBoardPosition;
        
        // Only the y coordinate is scaled, and it always starts from the original position, so
        // repeated adaptation on a wide screen does not keep moving the board.
        if (currentAspectRatio > 2.1f)
        {
            // 超宽屏，稍微调整棋盘纵向位置以优化可视区域
            newPosition.y = originalBoardPosition.y * 0.95f;
        }
        
        boardTransform.position = newPosition;
        
        // 更新所有棋子位置
        UpdateAllPiecePositions();
    }
    
    /// <summary>
    /// 更新所有棋子位置
    /// </summary>
    private void UpdateAllPiecePositions()
    {
        if (boardManager == null)
            return;
            
        // 触发棋盘重新布局
        for (int x = 0; x < 9; x++)
        {
            for (int y = 0; y < 10; y++)
            {
                XqPiece piece = boardManager.GetPieceAt(new Vector2Int(x, y));
                if (piece != null)
                {
                    // 通过棋子类重新设置位置
                    // 这会触发棋子类内部的屏幕位置计算
                    Vector2Int pos = piece.BoardPosition;
                    // Reassigning the current value runs the BoardPosition setter again, so any
                    // placement work it does is repeated against the rescaled board.
                    piece.BoardPosition = pos;
                }
            }
        }
    }
    
    /// <summary>
    /// 每帧检查屏幕尺寸变化
    /// </summary>
    private void Update()
    {
        // 检测屏幕尺寸变化
        Vector2 newScreenSize = new Vector2(Screen.width, Screen.height);
        
        // A threshold of one pixel ignores float noise, and any real width or height change
        // triggers a full re-adaptation.
        if (Vector2.Distance(currentScreenSize, newScreenSize) > 1f)
        {
            // 屏幕尺寸改变，重新适配
            AdaptToScreen();
        }
    }
    
    /// <summary>
    /// 获取适配信息
    /// </summary>
    /// <returns>适配信息字符串</returns>
    public string GetAdaptationInfo()
    {
        return $"屏幕: {currentScreenSize.x}x{currentScreenSize.y}, 宽高比: {currentAspectRatio:F2}, " +
               $"设计分辨率: {designResolution.x}x{designResolution.y}";
    }
    
    /// <summary>
    /// 强制重新适配
    /// </summary>
    public void ForceReAdapt()
    {
        // Same as AdaptToScreen, which rereads the screen size itself, so this also works while no
        // resize is pending.
        AdaptToScreen();
    }
} 
