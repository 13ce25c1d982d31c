/*
 * Tears down the matching game's scene state when this component is destroyed or when CleanupScene
 * is called. CleanupScene stops the ZpGameManager and ZpAudioManager singletons, then resets, and
 * optionally hides, every active ZpEgg and ZpAnimal, and cleans each ZpUIManager and ZpTimer. With
 * aggressiveCleanup on, it also resets button touch effects and strips sprites and materials from
 * renderers in this scene; garbage collection follows when forceGarbageCollection is set. Pausing
 * or losing focus runs only a lighter asset unload, and the static ManualCleanup reaches the same
 * work from other scripts whether or not an instance is present.
 */
using UnityEngine;

/// <summary>
/// 场景清理管理器 - 专门负责找朋友游戏的场景资源清理
/// </summary>
public class ZpSceneCleanup : MonoBehaviour
{
    [Header("清理设置")]
    public bool enableDebugLog = true;

    [Header("移动端优化设置")]
    public bool aggressiveCleanup = true;
    /// <summary>
    /// Controls GC.Collect in CleanupScene and PerformMemoryCleanup; the static fallback collects
    /// regardless.
    /// </summary>
    public bool forceGarbageCollection = true;

    /// <summary>
    /// 场景销毁时的清理处理
    /// </summary>
    void OnDestroy()
    {
        // Leaving the scene destroys this object and so runs the full cleanup; ZpGameManager and
        // ZpTimer also clean themselves in their own OnDestroy.
        CleanupScene();
    }

    /// <summary>
    /// 应用暂停时的清理处理（移动端）
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        // Only the move into pause triggers cleanup; resuming does nothing here.
        if (pauseStatus && aggressiveCleanup)
        {
            PerformMemoryCleanup();
        }
    }

    /// <summary>
    /// 应用失去焦点时的清理处理（移动端）
    /// </summary>
    void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus runs the same cleanup as pausing, so an app that both pauses and loses
        // focus may run it twice.
        if (!hasFocus && aggressiveCleanup)
        {
            PerformMemoryCleanup();
        }
    }

    /// <summary>
    /// 清理当前场景的所有游戏资源
    /// </summary>
    public void CleanupScene()
    {
        if (enableDebugLog)
            Debug.Log("开始清理找朋友游戏场景...");

        // 清理所有单例管理器
        CleanupGameManager();
        // Both singletons are stopped before the eggs are reset, so a pending next-level coroutine
        // cannot lay the eggs out again afterwards.
        CleanupAudioManager();

        // 清理游戏物体
        CleanupEggs();
        CleanupAnimals();

        // 清理UI组件
        CleanupUIComponents();

        // 清理材质和纹理缓存（移动端优化）
        if (aggressiveCleanup)
        {
            // Clears sprite and material on every SpriteRenderer of this game's scene, and then
            // unloads assets nothing references any more.
            CleanupTexturesAndMaterials();
        }

        // 强制垃圾回收
        if (forceGarbageCollection)
        {
            PerformGarbageCollection();
        }

        if (enableDebugLog)
            Debug.Log("找朋友游戏场景清理完成！");
    }

    /// <summary>
    /// 清理游戏管理器
    /// </summary>
    private void CleanupGameManager()
    {
        // Instance is null when no manager registered or it already cleared itself, and then
        // nothing is done.
        if (ZpGameManager.Instance != null)
        {
            ZpGameManager.Instance.CleanupGameManager();
        }
    }

    /// <summary>
    /// 清理音频管理器
    /// </summary>
    private void CleanupAudioManager()
    {
        if (ZpAudioManager.Instance != null)
        {
            ZpAudioManager.Instance.CleanupAudioManager();
        }
    }

    /// <summary>
    /// 清理所有蛋对象
    /// </summary>
    private void CleanupEggs()
    {
        // FindObjectsOfType returns only active objects, so eggs hidden by an earlier aggressive
        // cleanup are neither found nor reset again.
        ZpEgg[] eggs = FindObjectsOfType<ZpEgg>();
        foreach (ZpEgg egg in eggs)
        {
            if (egg != null)
            {
                egg.ResetEgg();
                // 移动端优化：隐藏蛋对象
                if (aggressiveCleanup)
                {
                    egg.gameObject.SetActive(false);
                }
            }
        }

        if (enableDebugLog && eggs.Length > 0)
            Debug.Log($"清理了 {eggs.Length} 个蛋对象");
    }

    /// <summary>
    /// 清理所有动物对象
    /// </summary>
    private void CleanupAnimals()
    {
        // Same pattern as CleanupEggs, applied to ZpAnimal.
        ZpAnimal[] animals = FindObjectsOfType<ZpAnimal>();
        foreach (ZpAnimal animal in animals)
        {
            if (animal != null)
            {
                animal.ResetAnimal();
                // 移动端优化：隐藏动物对象
                if (aggressiveCleanup)
                {
                    animal.gameObject.SetActive(false);
                }
            }
        }

        if (enableDebugLog && animals.Length > 0)
            Debug.Log($"清理了 {animals.Length} 个动物对象");
    }

    /// <summary>
    /// 清理UI组件
    /// </summary>
    private void CleanupUIComponents()
    {
        // 清理UI管理器
        ZpUIManager[] uiManagers = FindObjectsOfType<ZpUIManager>();
        foreach (ZpUIManager uiManager in uiManagers)
        {
            if (uiManager != null)
            {
                uiManager.CleanupUIManager();
            }
        }

        // 清理计时器
        ZpTimer[] timers = FindObjectsOfType<ZpTimer>();
        foreach (ZpTimer timer in timers)
        {
            if (timer != null)
            {
                // Each ZpTimer stops its coroutine here; its own OnDestroy calls CleanupTimer
                // again later.
                timer.CleanupTimer();
            }
        }

        // 移动端优化：清理按钮触摸效果
        if (aggressiveCleanup)
        {
            CleanupButtonTouchEffects();
        }

        if (enableDebugLog)
            Debug.Log($"清理了 {uiManagers.Length} 个UI管理器和 {timers.Length} 个计时器");
    }

    /// <summary>
    /// 清理按钮触摸效果组件（移动端优化）
    /// </summary>
    private void CleanupButtonTouchEffects()
    {
        // Each effect's coroutines are stopped first, so none can change the scale again after it
        // is reset to Vector3.one.
        ZpButtonTouchEffect[] touchEffects = FindObjectsOfType<ZpButtonTouchEffect>();
        foreach (ZpButtonTouchEffect effect in touchEffects)
        {
            if (effect != null)
            {
                // 停止所有协程
                effect.StopAllCoroutines();
                // 重置缩放
                effect.transform.localScale = Vector3.one;
            }
        }

        if (enableDebugLog && touchEffects.Length > 0)
            Debug.Log($"清理了 {touchEffects.Length} 个触摸效果组件");
    }

    /// <summary>
    /// 清理材质和纹理（移动端内存优化）
    /// </summary>
    private void CleanupTexturesAndMaterials()
    {
        // 清理场景中的精灵渲染器材质引用
        SpriteRenderer[] spriteRenderers = FindObjectsOfType<SpriteRenderer>();
        foreach (SpriteRenderer renderer in spriteRenderers)
        {
            // The scene check leaves renderers in other loaded scenes untouched. The logged count
            // below still includes every renderer found.
            if (renderer != null && renderer.gameObject.scene == gameObject.scene)
            {
                // 清理材质引用
                renderer.sprite = null;
                // Nulling the sprite and material drops these references, so the unload below can
                // release assets that nothing else uses.
                renderer.material = null;
            }
        }

        // 卸载未使用的资源
        Resources.UnloadUnusedAssets();

        if (enableDebugLog)
            Debug.Log($"清理了 {spriteRenderers.Length} 个精灵渲染器的材质引用");
    }

    /// <summary>
    /// 执行内存清理（移动端优化）
    /// </summary>
    private void PerformMemoryCleanup()
    {
        if (enableDebugLog)
            Debug.Log("执行移动端内存清理...");

        // 卸载未使用的资源
        Resources.UnloadUnusedAssets();

        // 强制垃圾回收
        if (forceGarbageCollection)
        {
            PerformGarbageCollection();
        }
    }

    /// <summary>
    /// 执行垃圾回收
    /// </summary>
    private void PerformGarbageCollection()
    {
        // GC.Collect with no arguments is a blocking collection of all generations.
        System.GC.Collect();
        if (enableDebugLog)
            Debug.Log("垃圾回收完成");
    }

    /// <summary>
    /// 获取内存使用情况（调试用）
    /// </summary>
    private void LogMemoryUsage()
    {
        if (enableDebugLog)
        {
            // GetTotalMemory(false) reads the managed heap size without forcing a collection; for
            // example, 52,428,800 bytes gives 50.00 MB.
            long totalMemory = System.GC.GetTotalMemory(false);
            float memoryMB = totalMemory / (1024f * 1024f);
            Debug.Log($"当前内存使用量: {memoryMB:F2} MB");
        }
    }

    /// <summary>
    /// 手动触发场景清理（可以从其他脚本调用）
    /// </summary>
    public static void ManualCleanup()
    {
        // Uses the first active ZpSceneCleanup found. If none is active, it falls back to the
        // static path, which skips the egg, animal, UI and renderer steps.
        ZpSceneCleanup sceneCleanup = FindObjectOfType<ZpSceneCleanup>();
        if (sceneCleanup != null)
        {
            sceneCleanup.CleanupScene();
        }
        else
        {
            // 如果没有场景清理管理器，执行基础清理
            ManualCleanupWithoutManager();
        }
    }

    /// <summary>
    /// 在没有场景清理管理器的情况下执行清理
    /// </summary>
    private static void ManualCleanupWithoutManager()
    {
        Debug.Log("执行无管理器的场景清理...");

        // 清理单例管理器
        if (ZpGameManager.Instance != null)
        {
            ZpGameManager.Instance.CleanupGameManager();
        }

        if (ZpAudioManager.Instance != null)
        {
            ZpAudioManager.Instance.CleanupAudioManager();
        }

        // 强制垃圾回收
        Resources.UnloadUnusedAssets();
        // Unlike the instance path, this always unloads and collects, with no setting to turn it
        // off.
        System.GC.Collect();

        Debug.Log("无管理器的场景清理完成");
    }

    /// <summary>
    /// 应用暂停时的快速清理（移动端优化）
    /// </summary>
    public void QuickCleanupOnPause()
    {
        // Lighter than CleanupScene: no singleton teardown, no hiding of objects and no garbage
        // collection.
        if (enableDebugLog)
            Debug.Log("应用暂停，执行快速清理...");

        // 停止音频播放
        if (ZpAudioManager.Instance != null)
        {
            ZpAudioManager.Instance.StopAllEffects();
        }

        // 停止正在进行的动物动画
        ZpAnimal[] animals = FindObjectsOfType<ZpAnimal>();
        foreach (ZpAnimal animal in animals)
        {
            if (animal != null)
            {
                // 确保动画停止
                if (animal.IsAnimating())
                {
                    // Animals caught mid-animation are snapped to unit scale; animals at rest are
                    // left alone.
                    animal.SetScaleImmediate(Vector3.one);
                }
            }
        }

        // 轻量级内存清理
        Resources.UnloadUnusedAssets();

        if (enableDebugLog)
            Debug.Log("快速清理完成");
    }
}
