/*
 * Generic MonoBehaviour base that gives each derived type T a single static instance. Instance
 * first looks for an existing object in the loaded scenes. If it finds none and auto-creation is
 * still enabled, it builds a new GameObject named after T. Awake claims the empty slot, optionally
 * marks the object DontDestroyOnLoad and calls OnInit, while any later copy destroys its
 * GameObject. OnDestroy clears the slot, so the next access searches again.
 */
using UnityEngine;

/// <summary>
/// Singletons of dsp type
/// </summary>
public class dspSingleton<T> : MonoBehaviour where T : dspSingleton<T>
{
    /// <summary>
    /// Static fields are separate for each closed generic type, so every T has its own instance and
    /// auto-creation flag.
    /// </summary>
    private static T _instance;

    private static bool _autoCreateInstance = true;
    
    /// <summary>
    /// 禁用或启用自动创建实例的功能
    /// </summary>
    protected static void SetAutoCreation(bool enabled)
    {
        _autoCreateInstance = enabled;
    }
    
    /// <summary>
    /// 指定该单例是否在场景切换时持久化
    /// 派生类可以重写此属性来控制持久化行为
    /// </summary>
    protected virtual bool PersistAcrossScenes => true;

    /// <summary>
    /// 获取 Singleton 的实例
    /// </summary>
    public static T Instance
    {
        get
        {
            // Unity's overloaded equality treats a destroyed object as null, so a stale reference
            // also triggers a fresh lookup.
            if (_instance == null)
            {
                _instance = FindObjectOfType<T>();
                
                // 如果自动创建实例未被禁用，则创建新实例
                if (_instance == null && _autoCreateInstance)
                {
                    var go = new GameObject(typeof(T).Name);
                    // AddComponent runs Awake immediately, which already stores the instance and
                    // calls OnInit before this assignment completes.
                    _instance = go.AddComponent<T>();

                    // 创建后立即标记为跨场景持久化（如果配置了的话）
                    if (_instance.PersistAcrossScenes)
                    {
                        DontDestroyOnLoad(go);
                    }
                }
            }

            return _instance;
        }
        private set => _instance = value;
    }

    /// <summary>
    /// 工作于需确保唯一单例实例的脚本
    /// </summary>
    protected virtual void Awake()
    {
        // 首次初始化：设置为单例实例
        if (_instance == null || _instance == this)
        {
            _instance = (T)this;
            
            // 检查是否需要跨场景持久化
            if (PersistAcrossScenes)
            {
                DontDestroyOnLoad(gameObject);
            }
            
            OnInit();
        }
        // 单例已存在且不是当前对象：自动清理重复对象
        else if (_instance != this)
        {
            // Destroys the whole duplicate GameObject, including any other components attached to
            // it.
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// 当场景销毁时清理单例引用
    /// </summary>
    protected virtual void OnDestroy()
    {
        if (_instance == this)
        {
            _instance = null;
        }
    }

    /// <summary>
    /// 在单例初始化后调用。相当于扩展的 Awake 方法
    /// </summary>
    protected virtual void OnInit()
    {

    }
}
