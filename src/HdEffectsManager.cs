/*
 * Plays merge, drop and button sounds, spawns a tinted particle burst at each merge and shakes the
 * main camera, as a scene singleton that other scripts reach through Instance. A merge call passes
 * a position and a fruit type. The type picks the particle start colour from a fixed table and a
 * clip from mergeSounds, and a coroutine removes the burst two seconds later. Camera shakes are
 * coroutines that share one rest position and a running count. Awake must run first, because it
 * caches the audio source, camera and wait object that the other methods read.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class HdEffectsManager : MonoBehaviour
{
    // 单例实例
    public static HdEffectsManager Instance { get; private set; }
    
    // 粒子效果预制体
    public GameObject mergeEffectPrefab;
    
    // 音效
    public AudioClip[] mergeSounds;
    public AudioClip dropSound;
    public AudioClip buttonClickSound;
    
    // 音频源
    private AudioSource audioSource;
    
    // 清理标记
    private bool isCleanedUp = false;

    // 缓存
    private Camera mainCamera;
    /// <summary>
    /// Particle start colours keyed by fruit type; a type without an entry falls back to white in
    /// GetColorForFruitType.
    /// </summary>
    private static readonly Dictionary<HdFruit.FruitType, Color> fruitColorMap = new Dictionary<HdFruit.FruitType, Color>
    {
        { HdFruit.FruitType.Grape, new Color(0.5f, 0, 0.5f) },
        { HdFruit.FruitType.Cherry, Color.red },
        { HdFruit.FruitType.Orange, new Color(1f, 0.5f, 0f) },
        { HdFruit.FruitType.Lemon, Color.yellow },
        { HdFruit.FruitType.Kiwi, new Color(0.5f, 0.8f, 0f) },
        { HdFruit.FruitType.Tomato, new Color(0.8f, 0.2f, 0.2f) },
        { HdFruit.FruitType.Peach, new Color(1f, 0.8f, 0.6f) },
        { HdFruit.FruitType.Pineapple, new Color(1f, 0.9f, 0f) },
        { HdFruit.FruitType.Coconut, new Color(0.8f, 0.8f, 0.8f) },
        { HdFruit.FruitType.HalfWatermelon, new Color(0.1f, 0.8f, 0.1f) },
        { HdFruit.FruitType.Watermelon, new Color(0, 0.6f, 0) }
    };

    // 缓存协程等待时间
    private WaitForSeconds effectDestroyWait;
    
    // 缓存摄像机震动相关的变量
    private Vector3 originalCameraPosition;
    private Vector3 shakeOffset;
    /// <summary>
    /// Count of shake coroutines still running; only the first one to start records the rest
    /// position.
    /// </summary>
    private int activeShakes = 0;

    void Awake()
    {
        // 单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second manager destroys itself and returns before caching anything. Its later
            // OnDestroy still runs CleanUp, but that leaves Instance alone because Instance is the
            // first manager.
            Destroy(gameObject);
            return;
        }
        
        InitializeAudioSource();
        CacheMainCamera();
        InitializeCachedObjects();
    }

    private void InitializeAudioSource()
    {
        // Reuses an AudioSource already on the object and otherwise adds one, so each Play method
        // has a source once Awake has run.
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
    }

    private void CacheMainCamera()
    {
        // The camera and its position are read once here; ShakeCamera does nothing if no main
        // camera existed at Awake.
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            originalCameraPosition = mainCamera.transform.position;
        }
    }

    private void InitializeCachedObjects()
    {
        // One two-second wait object is shared by every effect-removal coroutine instead of one
        // per effect.
        effectDestroyWait = new WaitForSeconds(2f);
        shakeOffset = Vector3.zero;
    }
    
    // 播放合成效果
    public void PlayMergeEffect(Vector3 position, HdFruit.FruitType fruitType)
    {
        if (mergeEffectPrefab != null) 
        {
            CreateMergeParticleEffect(position, fruitType);
        }
        
        PlayMergeSound(fruitType);
    }
    
    // 创建合成粒子效果
    private void CreateMergeParticleEffect(Vector3 position, HdFruit.FruitType fruitType)
    {
        // The effect is spawned unrotated at the merge point, and its colour is set only when the
        // prefab root carries a ParticleSystem.
        GameObject effect = Instantiate(mergeEffectPrefab, position, Quaternion.identity);
        ParticleSystem particleSystem = effect.GetComponent<ParticleSystem>();
        
        if (particleSystem != null)
        {
            // main is a struct handle onto the live particle system, so assigning through this
            // local still changes the system.
            var main = particleSystem.main;
            main.startColor = GetColorForFruitType(fruitType);
        }
        
        StartCoroutine(DestroyEffectAfterDelay(effect));
    }

    // 延迟销毁特效
    private IEnumerator DestroyEffectAfterDelay(GameObject effect)
    {
        yield return effectDestroyWait;
        // Another script may have destroyed the effect during the wait, and the check skips it
        // then.
        if (effect != null)
        {
            Destroy(effect);
        }
    }
    
    // 获取水果类型对应的颜色
    private Color GetColorForFruitType(HdFruit.FruitType fruitType)
    {
        return fruitColorMap.TryGetValue(fruitType, out Color color) ? color : Color.white;
    }
    
    // 播放合成音效
    public void PlayMergeSound(HdFruit.FruitType fruitType)
    {
        if (audioSource == null || mergeSounds == null || mergeSounds.Length == 0)
            return;
        
        // Fruit types past the last clip reuse the last clip. With five clips, Coconut (value 8)
        // gives min(8, 4) = 4.
        int soundIndex = Mathf.Min((int)fruitType, mergeSounds.Length - 1);
        if (soundIndex >= 0 && mergeSounds[soundIndex] != null)
        {
            audioSource.PlayOneShot(mergeSounds[soundIndex]);
        }
    }
    
    // 播放掉落音效
    public void PlayDropSound()
    {
        if (audioSource != null && dropSound != null)
        {
            audioSource.PlayOneShot(dropSound);
        }
    }
    
    // 播放按钮点击音效
    public void PlayButtonClickSound()
    {
        if (audioSource != null && buttonClickSound != null)
        {
            audioSource.PlayOneShot(buttonClickSound);
        }
    }
    
    // 震动屏幕效果（用于强调合成动作）
    public void ShakeCamera(float duration = 0.2f, float magnitude = 0.1f)
    {
        // The shake is skipped when no camera was cached in Awake or after CleanUp cleared it.
        if (mainCamera != null)
        {
            StartCoroutine(ShakeCameraCoroutine(duration, magnitude));
        }
    }
    
    // 摄像机震动协程
    private IEnumerator ShakeCameraCoroutine(float duration, float magnitude)
    {
        // The rest position is taken only when no other shake is running, so overlapping
        // shakes all return to the same rest position.
        if (activeShakes == 0)
        {
            originalCameraPosition = mainCamera.transform.position;
        }
        activeShakes++;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            // Each frame picks a fresh offset of up to magnitude on x and y around the shared rest
            // position; z stays zero so the camera keeps its depth.
            shakeOffset.x = UnityEngine.Random.Range(-1f, 1f) * magnitude;
            shakeOffset.y = UnityEngine.Random.Range(-1f, 1f) * magnitude;
            shakeOffset.z = 0f;
            
            mainCamera.transform.position = originalCameraPosition + shakeOffset;
            
            // Duration counts scaled frame time. A 0.1 s shake at 60 fps lasts about six frames,
            // and a duration of zero or less skips the loop and only restores the position.
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // Restores the shared rest position.
        activeShakes--;
        mainCamera.transform.position = originalCameraPosition;
    }

    // 清理方法
    private void OnDestroy()
    {
        CleanUp();
    }

    private void OnApplicationQuit()
    {
        CleanUp();
    }

    public void CleanUp()
    {
        // OnDestroy and OnApplicationQuit can both call this, and the flag makes the second call
        // do nothing.
        if (isCleanedUp) return;
        isCleanedUp = true;

        // Stops pending effect removals and any shake still running.
        StopAllCoroutines();
        
        // Only the registered instance clears Instance, so a destroyed duplicate leaves the
        // singleton in place.
        if (Instance == this)
        {
            Instance = null;
        }

        effectDestroyWait = null;
        mainCamera = null;
    }
} 
