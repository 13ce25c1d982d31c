/*
 * Scrolls the renderer's main texture offset by ScrollX and ScrollY units per second each frame,
 * wrapping each axis back into roughly -1 to 1. It resets the offset to zero when the object is
 * destroyed.
 */
using UnityEngine;

public class background : MonoBehaviour
{
    [Header("滚动设置")]
    public float ScrollX = 0.5f;
    public float ScrollY = 0.5f;
    
    private Renderer backgroundRenderer;
    private Material backgroundMaterial;
    private Vector2 currentOffset;

    void Start()
    {
        backgroundRenderer = GetComponent<Renderer>();
        
        // 检查组件是否存在
        if (backgroundRenderer == null)
        {
            Debug.LogWarning("背景对象缺少Renderer组件");
            this.enabled = false;
            return;
        }
        
        // Renderer.material gives this renderer its own material instance, so the scrolling and
        // the reset in OnDestroy do not touch the shared asset.
        backgroundMaterial = backgroundRenderer.material;
        
        if (backgroundMaterial == null)
        {
            Debug.LogWarning("背景对象缺少材质");
            this.enabled = false;
            return;
        }
        
        // 记录材质的初始偏移量
        currentOffset = backgroundMaterial.mainTextureOffset;
    }

    void Update()
    {
        if (backgroundMaterial != null)
        {
            // Example: ScrollX 0.5 at 60 fps adds about 0.0083 per frame. Once x passes 1 after
            // about 2 s it drops by 1, which looks the same on a repeating texture.
            currentOffset.x = currentOffset.x + ScrollX * Time.deltaTime;
            currentOffset.y = currentOffset.y + ScrollY * Time.deltaTime;

            // 重置偏移量以避免浮点精度问题
            if (currentOffset.x > 1.0f)
                currentOffset.x -= 1.0f;
            if (currentOffset.x < -1.0f)
                currentOffset.x += 1.0f;
            if (currentOffset.y > 1.0f)
                currentOffset.y -= 1.0f;
            if (currentOffset.y < -1.0f)
                currentOffset.y += 1.0f;

            backgroundMaterial.mainTextureOffset = currentOffset;
        }
    }
    
    // 场景销毁时恢复材质状态
    void OnDestroy()
    {
        if (backgroundMaterial != null)
        {
            // 恢复材质的偏移为零
            backgroundMaterial.mainTextureOffset = Vector2.zero;
            backgroundMaterial = null;
        }
        backgroundRenderer = null;
    }
}
