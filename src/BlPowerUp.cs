/*
 * Moves a collectible straight down every frame until it touches the player or drops below y -5,
 * and destroys it in either case. On a player touch, it asks the bullet manager to switch on the
 * effect chosen by type for effectDuration seconds, then plays the collect sound.
 */
using UnityEngine;

/// <summary>
/// 能量块 - 收集后给玩家的子弹增加效果
/// </summary>
public class BlPowerUp : MonoBehaviour
{
    // 能量块类型
    public enum PowerUpType
    {
        DoubleBullet,    // 双发子弹
        SpeedBullet,     // 加速子弹
        LaserBullet      // 激光子弹
    }
    
    [Header("能量块设置")]
    public PowerUpType type; // 能量块类型
    public float fallSpeed = 3f; // 下落速度
    public float effectDuration = 20f; // 效果持续时间
    
    private SpriteRenderer spriteRenderer; // 精灵渲染器
    private Transform cachedTransform; // 缓存transform组件
    
    private void Awake()
    {
        cachedTransform = transform;
        spriteRenderer = GetComponent<SpriteRenderer>();
        EnsureCollider();
        // The tag is overwritten in Awake, so whatever tag the prefab had is replaced.
        tag = "jinbi"; // 设置能量块标签
    }
    
    private void EnsureCollider()
    {
        // A one-unit trigger box is added only when no 2D collider exists; an existing collider
        // keeps its own trigger setting.
        if (GetComponent<Collider2D>() == null)
        {
            // 如果没有碰撞体，则添加
            BoxCollider2D collider = gameObject.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = Vector2.one;
        }
    }
    
    private void Update()
    {
        // 向下移动 - 使用缓存的transform减少GetComponent调用
        cachedTransform.position += Vector3.down * fallSpeed * Time.deltaTime;
        
        // 检查是否超出屏幕
        CheckIfOutOfScreen();
    }
    
    // 设置类型
    public void SetType(PowerUpType newType)
    {
        // type is read only when the item is collected, so setting it at any time before contact
        // decides the effect.
        type = newType;
    }
    
    // 检查是否超出屏幕
    private void CheckIfOutOfScreen()
    {
        // Uses a fixed world height; the camera is not consulted.
        if (cachedTransform.position.y < -5f)
        {
            // 超出屏幕底部，销毁
            Destroy(gameObject);
        }
    }
    
    // 碰撞检测
    private void OnTriggerEnter2D(Collider2D other)
    {
        // 只处理玩家碰撞
        if (other.CompareTag("Player"))
        {
            // 应用效果
            ApplyEffect();
            
            // 播放收集声音
            if (BlAudioManager.Instance != null)
            {
                BlAudioManager.Instance.PlayCollectSound();
            }
            
            // 销毁能量块
            Destroy(gameObject);
        }
    }
    
    // 应用能量块效果
    private void ApplyEffect()
    {
        // With no bullet manager, the effect is skipped, but the caller still plays the sound and
        // destroys the item.
        if (BlBulletManager.Instance == null)
        {
            return;
        }
        
        switch (type)
        {
            case PowerUpType.DoubleBullet:
                // 应用双发子弹
                BlBulletManager.Instance.EnableDoubleBullet(effectDuration);
                break;
                
            case PowerUpType.SpeedBullet:
                // 应用加速子弹
                BlBulletManager.Instance.EnableSpeedBullet(effectDuration);
                break;
                
            case PowerUpType.LaserBullet:
                // 应用激光子弹
                BlBulletManager.Instance.EnableLaserBullet(effectDuration);
                break;
        }
    }
}
