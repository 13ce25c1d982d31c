/*
 * Keeps one persistent object across scene loads that tears down game objects when the tracked
 * scene unloads. Awake makes the first instance the singleton and subscribes to the scene events;
 * later copies destroy themselves. OnSceneLoaded records the newest scene name. OnSceneUnloaded
 * calls CleanupScene only when the unloaded scene matches that name. CleanupScene resets the game
 * and audio managers, destroys pieces and the board, UI, AI and input objects, then unloads unused
 * assets and runs garbage collection.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// 场景清理器，用于在场景卸载和重新加载时清理所有单例和资源
/// </summary>
public class XqSceneCleaner : MonoBehaviour
{
    // 单例实例
    public static XqSceneCleaner Instance { get; private set; }
    
    // 标记是否已完成初始化
    private bool initialized = false;
    
    // 当前场景名称
    private string currentSceneName;
    
    private void Awake()
    {
        // 确保只有一个实例
        if (Instance == null)
        {
            Instance = this;
            // Surviving loads is what lets this object still be alive to receive the unload event
            // of the scene it started in.
            DontDestroyOnLoad(gameObject);
            
            // 注册场景加载事件
            SceneManager.sceneLoaded += OnSceneLoaded;
            SceneManager.sceneUnloaded += OnSceneUnloaded;
            
            // 记录初始场景
            if (SceneManager.GetActiveScene().isLoaded)
            {
                currentSceneName = SceneManager.GetActiveScene().name;
            }
            
            initialized = true;
        }
        else
        {
            // A duplicate never subscribes to the scene events, so it cannot trigger a second
            // cleanup.
            Destroy(gameObject);
        }
    }
    
    private void OnDestroy()
    {
        // 移除事件监听
        if (Instance == this)
        {
            SceneManager.sceneLoaded -= OnSceneLoaded;
            SceneManager.sceneUnloaded -= OnSceneUnloaded;
            // Clearing the static reference lets a later instance become the singleton.
            Instance = null;
        }
    }
    
    /// <summary>
    /// 场景加载完成时的回调
    /// </summary>
    private void OnSceneLoaded(Scene scene, LoadSceneMode mode)
    {
        // 记录当前场景
        currentSceneName = scene.name;
    }
    
    /// <summary>
    /// 场景卸载时的回调
    /// </summary>
    private void OnSceneUnloaded(Scene scene)
    {
        // 清理当前场景的所有资源
        if (scene.name == currentSceneName)
        {
            // Unloading some other scene, such as one loaded additively earlier, does nothing
            // because only the last recorded name matches.
            CleanupScene();
        }
    }
    
    /// <summary>
    /// 清理当前场景中的所有单例和资源
    /// </summary>
    public void CleanupScene()
    {
        // 清理所有单例组件
        CleanupSingletons();
        
        // 强制垃圾回收
        Resources.UnloadUnusedAssets();
        // Destroy calls made just before this are deferred until the end of the frame, so those
        // objects may still be alive when this collection runs.
        GC.Collect();
    }
    
    /// <summary>
    /// 清理所有单例组件
    /// </summary>
    private void CleanupSingletons()
    {
        // 清理游戏管理器
        if (XqGameManager.Instance != null)
        {
            // 确保游戏状态被重置
            XqGameManager.Instance.CleanUp();
        }
        
        // 清理音频管理器
        if (XqAudioManager.Instance != null)
        {
            XqAudioManager.Instance.CleanUp();
        }
        
        // 销毁所有棋子
        XqPiece[] pieces = FindObjectsOfType<XqPiece>();
        foreach (var piece in pieces)
        {
            Destroy(piece.gameObject);
        }
        
        // 销毁棋盘管理器
        XqBoardManager boardManager = FindObjectOfType<XqBoardManager>();
        if (boardManager != null)
        {
            Destroy(boardManager.gameObject);
        }
        
        // 销毁UI管理器
        XqUIManager uiManager = FindObjectOfType<XqUIManager>();
        if (uiManager != null)
        {
            Destroy(uiManager.gameObject);
        }
        
        // 销毁AI玩家
        XqAIPlayer aiPlayer = FindObjectOfType<XqAIPlayer>();
        if (aiPlayer != null)
        {
            Destroy(aiPlayer.gameObject);
        }
        
        // 销毁输入管理器
        XqInputManager inputManager = FindObjectOfType<XqInputManager>();
        if (inputManager != null)
        {
            Destroy(inputManager.gameObject);
        }
    }
} 
