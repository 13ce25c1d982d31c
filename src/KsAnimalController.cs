/*
 * Gives one animal its type and sprite and, once started, bobs it up and down around the local
 * position it had when Start ran. Awake caches the transform and applies the Inspector sprite.
 * Start records the rest position and enables the motion. Update then throttles calls that apply a
 * sine offset on Y. SetIdleAnimationEnabled and ResetPosition move the animal back to that rest
 * position, but only after Start has run.
 */
using UnityEngine;

/// <summary>
/// 动物控制器类
/// 控制跷跷板上的动物对象
/// </summary>
public class KsAnimalController : MonoBehaviour
{
    [Header("动物设置")]
    [SerializeField] private SpriteRenderer spriteRenderer;
    [SerializeField] private Sprite animalSprite;
    [SerializeField] private int animalType;


    // 添加简单的动画效果
    [Header("动画设置")]
    [SerializeField] private bool useIdleAnimation = true;
    [SerializeField] private float idleAnimationSpeed = 0.5f;
    [SerializeField] private float idleAnimationAmount = 0.08f;
    
    // 性能优化
    private Transform cachedTransform;
    /// <summary>
    /// Read in Start, which runs after same-frame parenting such as the game manager's SetParent,
    /// so it is measured relative to the platform the animal sits on.
    /// </summary>
    private Vector3 initialPosition;
    private float animationTime;
    private bool isInitialized;
    private float lastUpdateTime;
    private const float UPDATE_INTERVAL = 0.016f; // 约60fps的更新间隔

    private void Awake()
    {
        cachedTransform = transform;
        InitializeSpriteRenderer();
    }
    
    private void InitializeSpriteRenderer()
    {
        // 确保SpriteRenderer组件存在
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
            if (spriteRenderer == null)
            {
                Debug.LogError("未找到SpriteRenderer组件，请确保添加了该组件或在Inspector中设置了引用");
                return;
            }
        }
        
        // 初始化精灵
        if (spriteRenderer != null && animalSprite != null)
        {
            spriteRenderer.sprite = animalSprite;
        }
    }
    
    private void Start()
    {
        initialPosition = cachedTransform.localPosition;
        isInitialized = true;
        lastUpdateTime = Time.time;
    }

    private void OnDestroy()
    {
        isInitialized = false;
    }

    private void Update()
    {
        if (!isInitialized || !useIdleAnimation) return;

        // 降低更新频率，减少CPU占用
        float currentTime = Time.time;
        // Frames closer than 0.016 s to the last processed one are skipped. Only the processed
        // frame's deltaTime is added to the phase, so skipped frames don't advance the bob.
        if (currentTime - lastUpdateTime < UPDATE_INTERVAL) return;
        
        lastUpdateTime = currentTime;
        UpdateIdleAnimation();
    }
    
    private void UpdateIdleAnimation()
    {
        animationTime += Time.deltaTime * idleAnimationSpeed;
        
        // With speed 0.5 and amount 0.08, the offset swings between -0.08 and +0.08, one full
        // cycle per about 12.6 s of accumulated deltaTime (2π / 0.5).
        float yOffset = Mathf.Sin(animationTime) * idleAnimationAmount;
        cachedTransform.localPosition = new Vector3(initialPosition.x, initialPosition.y + yOffset, initialPosition.z);
    }

    // 获取动物类型
    public int GetAnimalType()
    {
        return animalType;
    }

    // 设置动物类型和精灵
    public void SetAnimalType(int type, Sprite sprite)
    {
        // The type is stored even when the sprite is rejected below.
        animalType = type;
        
        // 安全设置精灵，确保SpriteRenderer存在
        if (spriteRenderer != null && sprite != null)
        {
            spriteRenderer.sprite = sprite;
            animalSprite = sprite;
        }
        else if (sprite == null)
        {
            Debug.LogWarning("试图设置空精灵");
        }
        else if (spriteRenderer == null)
        {
            Debug.LogError("SpriteRenderer组件为空，无法设置精灵");
        }
    }

    // 设置待机动画是否启用
    public void SetIdleAnimationEnabled(bool enabled)
    {
        useIdleAnimation = enabled;
        
        // Disabling snaps back to rest but keeps animationTime, so re-enabling resumes at the same
        // phase; ResetPosition also zeroes it.
        if (!enabled && isInitialized)
        {
            cachedTransform.localPosition = initialPosition;
        }
    }
    
    // 重置位置（用于游戏结束时）
    public void ResetPosition()
    {
        if (isInitialized)
        {
            cachedTransform.localPosition = initialPosition;
            animationTime = 0f;
        }
    }
}
