/*
 * Scales and repositions the board's transform to fit the screen's aspect ratio. Start locates the
 * camera and board, records the board's starting scale and position, and adapts once. Update
 * re-adapts whenever the width-to-height ratio drifts more than 0.01 from the last adapted value.
 * Each adaptation starts from the recorded originals, so repeated calls do not compound.
 */
using UnityEngine;

public class ScreenAdapter : MonoBehaviour
{
    public Vector3 originalBoardScale = Vector3.one;
    public Vector3 originalBoardPosition = Vector3.zero;
    
    [Header("适配设置")]
    public Transform gameBoard;
    public Camera mainCamera;
    
    [Header("适配参数")]
    public float targetAspectRatio = 16f / 9f; // 目标宽高比
    public float minScale = 0.5f; // 最小缩放
    public float maxScale = 1.5f; // 最大缩放
    
    private float currentAspectRatio;
    private Vector3 adjustedScale;
    private Vector3 adjustedPosition;

    void Start()
    {
        // 获取主摄像机
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                mainCamera = FindObjectOfType<Camera>();
            }
        }
        
        // 获取游戏面板
        if (gameBoard == null)
        {
            // 尝试通过Board组件查找
            Board board = FindObjectOfType<Board>();
            if (board != null)
            {
                gameBoard = board.transform;
            }
        }
        
        // 保存原始设置
        if (gameBoard != null)
        {
            // These captured values are the base every later adaptation multiplies and the target
            // of ResetToOriginal; if no board is found, they keep their Inspector values.
            originalBoardScale = gameBoard.localScale;
            originalBoardPosition = gameBoard.position;
        }
        
        // 初始适配
        AdaptToScreen();
    }

    /// <summary>
    /// 执行屏幕适配
    /// </summary>
    public void AdaptToScreen()
    {
        if (gameBoard == null || mainCamera == null)
        {
            Debug.LogWarning("ScreenAdapter: gameBoard或mainCamera为空，无法执行适配");
            return;
        }
        
        // 计算当前屏幕宽高比
        currentAspectRatio = (float)Screen.width / Screen.height;
        
        // 计算缩放比例 - 让游戏面板宽度始终保持在合理范围内
        float scaleRatio = currentAspectRatio / targetAspectRatio;
        
        // 根据宽高比调整缩放
        if (currentAspectRatio < targetAspectRatio)
        {
            // 屏幕较窄（如竖屏或小尺寸手机）- 缩小游戏面板确保完整显示
            float scaleFactor = Mathf.Clamp(scaleRatio, minScale, 1f);
            // Example: a 1080x1920 portrait screen has ratio 0.5625, and 0.5625 / 1.778 gives 0.32
            // against the default target, which clamps up to minScale 0.5.
            adjustedScale = originalBoardScale * scaleFactor;
        }
        else
        {
            // 屏幕较宽 - 保持或适度放大，确保游戏面板不会太大
            float scaleFactor = Mathf.Clamp(scaleRatio, 1f, maxScale);
            // On wider screens the factor is clamped to [1, maxScale] and then capped at 1.2. A
            // 21:9 screen (2.33) gives 1.31, so the scale becomes 1.2 times the original.
            adjustedScale = originalBoardScale * Mathf.Min(scaleFactor, 1.2f); // 限制最大放大1.2倍
        }
        
        // 应用缩放
        gameBoard.localScale = adjustedScale;
        
        // 根据屏幕宽高比调整位置，确保游戏面板在屏幕中央偏左
        adjustedPosition = originalBoardPosition;
        
        // 如果屏幕特别宽，稍微向左偏移
        if (currentAspectRatio > targetAspectRatio * 1.3f)
        {
            // The shift applies above 1.3 times the target aspect, about 2.31 with the default
            // 16:9, so the 2.33 example also moves one unit left.
            adjustedPosition.x = originalBoardPosition.x - 1f;
        }
        
        gameBoard.position = adjustedPosition;
        
        Debug.Log($"屏幕适配完成 - 分辨率: {Screen.width}x{Screen.height}, 宽高比: {currentAspectRatio:F2}, 缩放: {adjustedScale}");
    }

    /// <summary>
    /// 监听屏幕尺寸变化
    /// </summary>
    void Update()
    {
         // 仅在屏幕尺寸真正变化时重新适配
         if (Mathf.Abs((float)Screen.width / Screen.height - currentAspectRatio) > 0.01f)
         {
             AdaptToScreen();
         }
    }
    
    /// <summary>
    /// 重置游戏面板到原始设置
    /// </summary>
    public void ResetToOriginal()
    {
        if (gameBoard != null)
        {
            gameBoard.localScale = originalBoardScale;
            gameBoard.position = originalBoardPosition;
        }
    }
    
    /// <summary>
    /// 在Inspector中手动触发适配
    /// </summary>
    void OnValidate()
    {
        // Inspector edits made during play take effect at once; outside play mode nothing is
        // changed.
        if (Application.isPlaying && gameBoard != null)
        {
            AdaptToScreen();
        }
    }
}
