/*
 * Holds one board cell's coordinates, occupancy, dot colour and links to up to four neighbours,
 * and shows occupancy by easing its sprite towards the line colour or a grey default. SetOccupied
 * records the state and sets the target colour, and Update then blends towards it each frame until
 * it is close enough to snap.
 */
using UnityEngine;

public class LiGridNode : MonoBehaviour
{
    [Header("节点属性")]
    public int row;
    public int column;
    public bool isOccupied = false;
    public bool isDotNode = false;  // 是否为一字点（端点）
    public Color dotColor;          // 一字点的颜色

    [Header("视觉效果")]
    public bool enableColorTransition = true; // 启用颜色过渡
    public float colorTransitionSpeed = 5f;   // 颜色过渡速度
    
    [Header("引用")]
    public SpriteRenderer spriteRenderer;

    // 节点的邻居（4个方向）
    [HideInInspector]
    public LiGridNode[] neighbors = new LiGridNode[4]; // 0:上, 1:右, 2:下, 3:左

    // 方向索引
    public const int UP = 0;
    public const int RIGHT = 1;
    public const int DOWN = 2;
    public const int LEFT = 3;

    // 默认颜色
    private Color defaultColor = new Color(0.2f, 0.2f, 0.2f, 0.5f);
    
    // 颜色过渡目标
    private Color currentTargetColor;
    /// <summary>
    /// Set by SetOccupied and cleared by Update on arrival or by ResetNode; while it is false
    /// Update changes nothing.
    /// </summary>
    private bool isTransitioning = false;

    private void Start()
    {
        // 设置默认颜色
        if (spriteRenderer != null)
        {
            spriteRenderer.color = defaultColor;
            currentTargetColor = defaultColor;
        }
    }

    private void Update()
    {
        // 平滑颜色过渡
        if (enableColorTransition && isTransitioning && spriteRenderer != null)
        {
            Color currentColor = spriteRenderer.color;
            // Each frame closes a fraction Time.deltaTime * colorTransitionSpeed of the remaining
            // gap: at 60 fps and speed 5 that is about 0.083, roughly 8% per frame, shrinking
            // geometrically. The snap test below uses the colour read before this frame's blend.
            spriteRenderer.color = Color.Lerp(currentColor, currentTargetColor, Time.deltaTime * colorTransitionSpeed);
            
            // 当颜色接近目标时，直接设置为目标颜色
            if (GetColorDistance(currentColor, currentTargetColor) < 0.01f)
            {
                spriteRenderer.color = currentTargetColor;
                isTransitioning = false;
            }
        }
    }

    // 获取颜色距离
    private float GetColorDistance(Color color1, Color color2)
    {
        float r = color1.r - color2.r;
        float g = color1.g - color2.g;
        float b = color1.b - color2.b;
        float a = color1.a - color2.a;
        // Euclidean distance over all four RGBA channels, ranging from 0 to 2.
        return Mathf.Sqrt(r * r + g * g + b * b + a * a);
    }

    // 设置节点为已占用状态
    public void SetOccupied(bool occupied, Color? lineColor = null)
    {
        // Occupancy is recorded even when there is no sprite renderer.
        isOccupied = occupied;
        if (spriteRenderer != null)
        {
            Color targetColor;
            if (occupied && lineColor.HasValue)
            {
                // Alpha is fixed at 0.85 whatever the line colour's alpha; occupied without a
                // colour falls back to the default grey.
                targetColor = new Color(lineColor.Value.r, lineColor.Value.g, lineColor.Value.b, 0.85f);
            }
            else
            {
                targetColor = defaultColor;
            }
            
            // 启用颜色过渡时，通过Update方法平滑过渡
            if (enableColorTransition)
            {
                currentTargetColor = targetColor;
                isTransitioning = true;
            }
            else
            {
                // 不启用颜色过渡时，直接设置颜色
                spriteRenderer.color = targetColor;
                currentTargetColor = targetColor;
            }
        }
    }

    // 获取节点的世界坐标
    public Vector3 GetPosition()
    {
        return transform.position;
    }

    // 设置邻居节点
    public void SetNeighbor(int direction, LiGridNode node)
    {
        // Out-of-range directions are ignored rather than throwing.
        if (direction >= 0 && direction < 4)
        {
            neighbors[direction] = node;
        }
    }

    // 重置节点状态
    public void ResetNode()
    {
        isOccupied = false;
        // Resets only the flags and colour: dotColor, row, column and neighbours keep their
        // values, and the colour changes at once with no transition.
        isDotNode = false;
        if (spriteRenderer != null)
        {
            spriteRenderer.color = defaultColor;
            currentTargetColor = defaultColor;
            isTransitioning = false;
        }
    }

    // 调试信息
    public override string ToString()
    {
        return $"Node({row},{column})";
    }
    
    // 对象销毁时清除引用
    private void OnDestroy()
    {
        // 清除邻居引用
        for (int i = 0; i < 4; i++)
        {
            neighbors[i] = null;
        }
    }
}
