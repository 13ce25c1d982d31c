/*
 * Scrolls two background objects left at scrollSpeed while TrGameManager's state is Playing, or
 * whenever no manager exists. When the leftmost one's right edge passes the camera's left edge, it
 * moves to one width right of the other, producing an endless loop. Only the master instance sets
 * widths, positions and movement, and it moves both objects itself. Layout uses orthographicSize
 * and aspect, and assumes centred pivots and equal-sized backgrounds.
 */
using UnityEngine;

namespace GuitusaiPao
{
    /// <summary>
    /// 背景滚动控制器
    /// 实现横向无限滚动的背景循环效果
    /// 通过两个背景交替显示实现视觉上的连续滚动
    /// </summary>
    public class TrBackgroundScroller : MonoBehaviour
    {
        /// <summary>
        /// This value is used only if the sprite width cannot be read. The master's Start
        /// overwrites it from the sprite, and later layout or SetBackgroundWidth can change it
        /// again.
        /// </summary>
        [SerializeField] private float backgroundWidth = 18f; // 单个背景的宽度(根据可视区域设置)
        [Header("背景设置")]
        public float scrollSpeed = 2f; // 背景滚动速度(每秒移动的单位数)
        public GameObject otherBackground; // 另一个背景图片(用于循环显示)
        
        [Header("控制设置")]
        [Tooltip("是否为主控背景（只有一个背景应该勾选此项，负责管理两个背景的循环）")]
        public bool isMasterBackground = true; // 是否为主控背景(只有一个背景应该是主控背景)
        
        private Transform thisTransform; // 当前背景的Transform组件
        private Transform otherTransform; // 另一个背景的Transform组件
        /// <summary>
        /// Recomputed every frame, so the field only keeps the last frame's step.
        /// </summary>
        private Vector3 leftMovement; // 向左移动的向量(包含时间因素)

        /// <summary>
        /// 初始化背景滚动组件
        /// </summary>
        private void Start()
        {
            // 获取当前背景的Transform组件
            thisTransform = transform;
            
            // 获取另一个背景的Transform组件
            if (otherBackground != null)
            {
                otherTransform = otherBackground.transform;
            }
            
            // 如果是主控背景，初始化背景位置
            if (isMasterBackground)
            {
                // 自动计算背景宽度(如果使用Sprite Renderer)
                CalculateBackgroundWidth();
                InitializeBackgroundPositions();
            }
        }
        
        /// <summary>
        /// 自动计算背景宽度（适用于Sprite）
        /// </summary>
        private void CalculateBackgroundWidth()
        {
            // bounds.size is in world units and already includes the object's scale.
            SpriteRenderer spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer != null && spriteRenderer.sprite != null)
            {
                // 计算世界空间中的宽度
                backgroundWidth = spriteRenderer.bounds.size.x;
            }
            else
            {
                Debug.LogWarning($"[TrBackgroundScroller] 无法自动计算背景宽度，使用默认值: {backgroundWidth}");
            }
        }
        
        /// <summary>
        /// 初始化背景位置
        /// </summary>
        private void InitializeBackgroundPositions()
        {
            // With no other background or no main camera, the method returns and the positions
            // stay unchanged.
            if (otherTransform == null) return;
            
            // 获取摄像机
            Camera mainCamera = Camera.main;
            if (mainCamera == null) return;
            
            // 获取摄像机的中心X坐标
            float cameraX = mainCamera.transform.position.x;
            float backgroundY = thisTransform.position.y;
            float backgroundZ = thisTransform.position.z;
            
            // 计算摄像机可视范围的宽度
            float cameraWidth = mainCamera.orthographicSize * 2 * mainCamera.aspect;
            
            // 确保背景宽度足够大，能覆盖摄像机视野
            // 如果背景太小，放大两个背景的缩放
            if (backgroundWidth < cameraWidth)
            {
                // 计算需要的缩放比例
                float scaleFactor = (cameraWidth / backgroundWidth) * 1.1f; // 额外添加10%余量
                thisTransform.localScale *= scaleFactor;
                // The other background is scaled by the same factor, on the assumption that it
                // matches this one in size.
                otherTransform.localScale *= scaleFactor;
                
                // 更新背景宽度计算
                backgroundWidth = cameraWidth * 1.1f;
            }
            
            // 设置背景1的位置，使其居中于摄像机
            thisTransform.position = new Vector3(cameraX, backgroundY, backgroundZ);
            
            // 放置背景2在背景1的右侧
            float otherX = cameraX + backgroundWidth;
            otherTransform.position = new Vector3(otherX, backgroundY, backgroundZ);
        }

        /// <summary>
        /// 每帧更新背景位置，实现滚动效果
        /// </summary>
        private void Update()
        {
            // 只有主控背景负责移动逻辑
            if (!isMasterBackground) return;
            
            // 检查游戏状态，只在游戏进行中滚动
            if (TrGameManager.Instance != null && TrGameManager.Instance.currentState != TrGameManager.GameState.Playing)
                return;
            
            // 计算向左移动的向量(负X方向)
            leftMovement = Vector3.left * scrollSpeed * Time.deltaTime;
            
            // 移动当前背景
            thisTransform.Translate(leftMovement);
            
            // 移动另一个背景
            if (otherTransform != null)
            {
                otherTransform.Translate(leftMovement);
            }
            
            // 检查并重新定位背景，实现循环效果
            CheckAndResetPosition();
        }

        /// <summary>
        /// 检查背景是否移出屏幕，如果移出则重新定位到另一侧
        /// 实现无限滚动效果
        /// </summary>
        private void CheckAndResetPosition()
        {
            // 确保另一个背景存在
            if (otherTransform == null) return;
            
            // 计算摄像机视口的左边界
            Camera mainCamera = Camera.main;
            if (mainCamera == null)
            {
                return;
            }
            
            // The left edge is the camera's x minus half the visible width.
            float cameraLeftBoundary = mainCamera.transform.position.x - mainCamera.orthographicSize * mainCamera.aspect;
            
            // 计算两个背景的右边缘位置(考虑背景宽度)
            float thisRightEdge = thisTransform.position.x + (backgroundWidth * 0.5f);
            // Right edges assume each sprite's pivot is at its centre.
            float otherRightEdge = otherTransform.position.x + (backgroundWidth * 0.5f);
            
            // 找出最左侧的背景
            Transform leftmostBackground;
            float leftmostRightEdge; // 最左侧背景的右边缘位置
            float otherPositionX; // 另一个背景的位置
            
            // 根据位置判断哪个背景在左边
            if (thisTransform.position.x < otherTransform.position.x)
            {
                // thisTransform是左侧背景
                leftmostBackground = thisTransform;
                leftmostRightEdge = thisRightEdge;
                otherPositionX = otherTransform.position.x;
            }
            else
            {
                // otherTransform是左侧背景
                leftmostBackground = otherTransform;
                leftmostRightEdge = otherRightEdge;
                otherPositionX = thisTransform.position.x;
            }
            
            // 检查最左侧背景的右边缘是否已经完全移出摄像机左边界
            // 只有当背景右边缘移出摄像机左边界时才重置
            if (leftmostRightEdge < cameraLeftBoundary)
            {
                // 将该背景紧接着放到另一个背景的右侧
                // 新位置 = 另一个背景的位置 + 背景宽度
                float newPositionX = otherPositionX + backgroundWidth;
                Vector3 newPosition = new Vector3(newPositionX, leftmostBackground.position.y, leftmostBackground.position.z);
                leftmostBackground.position = newPosition;
            }
        }
        
        /// <summary>
        /// 重置背景位置，用于游戏重新开始或背景调整
        /// </summary>
        public void ResetBackgrounds()
        {
            // Re-centres both backgrounds on the camera but does not re-read the sprite width.
            InitializeBackgroundPositions();
        }
        
        /// <summary>
        /// 动态调整背景滚动速度
        /// </summary>
        /// <param name="newSpeed">新的滚动速度</param>
        public void SetScrollSpeed(float newSpeed)
        {
            // Takes effect on the next frame, because the step is recomputed in every Update.
            scrollSpeed = newSpeed;
        }
        
        /// <summary>
        /// 动态调整背景宽度
        /// </summary>
        /// <param name="width">新的背景宽度</param>
        public void SetBackgroundWidth(float width)
        {
            // Positions are laid out again at once; a width below the camera's visible width
            // scales both backgrounds up again.
            backgroundWidth = width;
            InitializeBackgroundPositions();
        }
    }
}
