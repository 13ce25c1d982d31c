/*
 * A floating coin that rises, spins and pulses each frame until it is collected or drifts more
 * than one unit above the top of the main camera view. On the first Player trigger contact it adds
 * its value through NsGameManager and plays the coin sound. It then disables its collider and
 * animates upward while shrinking and fading, and finally destroys itself. The game manager is
 * asked to drop its reference both in the removal helper and in OnDestroy, so that happens however
 * the coin is destroyed.
 */
using UnityEngine;

public class NsCoin : MonoBehaviour
{
    [Header("金币设置")]
    public int value = 1; // 金币价值
    public float rotationSpeed = 100f; // 旋转速度
    public Color coinColor = Color.yellow; // 金币颜色
    public float moveSpeed = 2f; // 金币上升速度
    
    [Header("特效设置")]
    public float collectAnimDuration = 0.2f; // 收集动画持续时间
    public float pulseFrequency = 1f; // 脉动频率
    public float pulseAmount = 0.08f; // 脉动幅度（减小以避免与收集动画冲突）
    private readonly float screenCheckInterval = 0.5f; // 屏幕边界检查间隔
    
    private SpriteRenderer spriteRenderer;
    private Collider2D coinCollider;
    private Camera mainCamera;
    private Vector3 originalScale;
    /// <summary>
    /// Set on the first pickup. It stops the per-frame motion so the collect animation alone drives
    /// the transform, and it blocks a second collection.
    /// </summary>
    private bool isCollected = false;
    private float screenCheckTimer = 0f;

    private void Start()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        coinCollider = GetComponent<Collider2D>();
        mainCamera = Camera.main;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = coinColor;
        }
        
        // 保存原始缩放比例，用于脉动效果
        originalScale = transform.localScale;
        
        // 如果相机为空，再次尝试获取
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
        }
    }

    private void Update()
    {
        if (isCollected) return;
        
        // 旋转动效
        transform.Rotate(0, rotationSpeed * Time.deltaTime, 0);
        
        // 上升动效
        transform.Translate(Vector3.up * moveSpeed * Time.deltaTime);
        
        // 脉动动效
        float pulse = 1 + Mathf.Sin(Time.time * pulseFrequency) * pulseAmount;
        transform.localScale = originalScale * pulse;
        
        // 定期检查是否出屏幕，避免每帧都进行计算
        screenCheckTimer += Time.deltaTime;
        // With a 0.5s interval the viewport conversion runs about twice a second, so a coin can
        // sit past the limit for up to that long before it is removed.
        if (screenCheckTimer >= screenCheckInterval)
        {
            CheckScreenBoundary();
            screenCheckTimer = 0f;
        }
    }
    
    /// <summary>
    /// 检查金币是否出屏幕
    /// </summary>
    private void CheckScreenBoundary()
    {
        if (mainCamera == null)
        {
            return;
        }
        
        // 检查是否超过屏幕上边界
        float screenTop = mainCamera.ViewportToWorldPoint(new Vector3(0, 1, 0)).y;
        if (transform.position.y > screenTop + 1f) // 额外给1单位的缓冲
        {
            DestroyImmediate();
        }
    }

    private void OnTriggerEnter2D(Collider2D collision)
    {
        // The flag is set right away, so a second trigger contact arriving before the coin is gone
        // does not add coins again.
        if (collision.CompareTag("Player") && !isCollected)
        {
            isCollected = true;
            
            // 增加金币
            if (NsGameManager.Instance != null)
            {
                NsGameManager.Instance.AddCoins(value);
            }
            
            // 播放金币收集音效
            if (NsAudioManager.Instance != null)
            {
                NsAudioManager.Instance.PlaySound(NsAudioManager.SoundType.CoinCollect);
            }
            
            // 播放收集动画
            StartCoroutine(CollectAnimation());
        }
    }
    
    private System.Collections.IEnumerator CollectAnimation()
    {
        // 禁用碰撞器
        if (coinCollider != null)
        {
            coinCollider.enabled = false;
        }
        
        float elapsed = 0f;
        Vector3 startPos = transform.position;
        Vector3 endPos = startPos + Vector3.up * 1.2f;
        // The shrink starts from the current pulsed scale, not the original one.
        Vector3 startScale = transform.localScale;
        Vector3 endScale = Vector3.zero;
        
        // 保存原始颜色
        Color originalColor = spriteRenderer != null ? spriteRenderer.color : Color.white;
        
        while (elapsed < collectAnimDuration)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / collectAnimDuration;
            
            // 位置动画
            transform.position = Vector3.Lerp(startPos, endPos, t);
            
            // 缩放动画
            transform.localScale = Vector3.Lerp(startScale, endScale, t);
            
            // 透明度动画
            if (spriteRenderer != null)
            {
                Color color = originalColor;
                color.a = 1f - t;
                spriteRenderer.color = color;
            }
            
            yield return null;
        }
        
        // 确保立即销毁引用，防止日志错误
        DestroyImmediate();
    }
    
    /// <summary>
    /// This parameterless private method is separate from Unity's static Object.DestroyImmediate;
    /// it uses Destroy, which takes effect at the end of the frame.
    /// </summary>
    private void DestroyImmediate()
    {
        // 在销毁前立即通知NsGameManager移除引用
        if (NsGameManager.Instance != null)
        {
            NsGameManager.Instance.RemoveCoinReference(gameObject);
        }
        
        // When the object is destroyed, OnDestroy runs and calls RemoveCoinReference again, so a
        // coin removed this way reports itself twice.
        Destroy(gameObject);
    }
    
    private void OnDestroy()
    {
        // 额外安全措施：确保在对象被销毁时移除引用
        if (NsGameManager.Instance != null)
        {
            // This covers a coin destroyed by any other means, such as a scene unload.
            NsGameManager.Instance.RemoveCoinReference(gameObject);
        }
    }
}
