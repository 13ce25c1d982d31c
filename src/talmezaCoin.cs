/*
 * Coin pickup: on the first 2D trigger contact with an object tagged Player it adds coinValue to
 * the score, plays its sound, tells the spawner and destroys itself. The isCollected flag stops
 * repeat contacts from counting twice and tells OnDestroy whether the spawner was already told.
 */
using UnityEngine;

public class talmezaCoin : MonoBehaviour
{
    [Header("金币设置")]
    public int coinValue = 10;     // 收集金币获得的分数
    
    public AudioClip coinSound;
    [Range(0f, 1f)]
    public float coinVolume = 0.6f;
    
    private bool isCollected = false;
    private talmezaCoinSpawner coinSpawner;

    void Start()
    {
        // 引用金币生成器
        if (talmezaGameManager.Instance != null)
        {
            // Taken from the game manager in Start; with no manager the spawner is never notified.
            coinSpawner = talmezaGameManager.Instance.CoinSpawner;
        }
    }

    void OnTriggerEnter2D(Collider2D collision)
    {
        // 只有角色碰到才触发
        if (!isCollected && collision.CompareTag("Player"))
        {
            CollectCoin();
        }
    }

    void CollectCoin()
    {
        if (isCollected)
            return;
            
        isCollected = true;
        
        // 增加分数
        if (talmezaGameManager.Instance?.ScoreManager != null)
        {
            talmezaGameManager.Instance.ScoreManager.AddScore(coinValue);
        }
        
        // 播放收集音效
        PlayCoinSound();
        
        // 通知生成器
        if (coinSpawner != null)
        {
            coinSpawner.OnCoinDestroyed();
        }
        
        // 销毁金币
        Destroy(gameObject);
    }

    // 直接播放金币音效
    void PlayCoinSound()
    {
        if (coinSound != null)
        {
            // 使用AudioSource.PlayClipAtPoint直接播放
            AudioSource.PlayClipAtPoint(coinSound, transform.position, coinVolume);
        }
        else if (talmezaGameManager.Instance?.AudioManager != null)
        {
            // 备用方案：使用音效管理器
            talmezaGameManager.Instance.AudioManager.PlayCoinSound(transform.position);
        }
    }
    
    void OnDestroy()
    {
        // 确保金币被销毁时通知生成器
        if (!isCollected && coinSpawner != null)
        {
            coinSpawner.OnCoinDestroyed();
        }
    }
}
