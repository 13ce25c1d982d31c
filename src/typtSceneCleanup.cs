/*
 * Tears the scene down once, on whichever comes first: disable, destroy, or unload of its own
 * scene. It stops the game manager's runtime, destroys platforms, stops audio, then unloads unused
 * assets and forces a garbage collection. hasCleaned makes later triggers do nothing until
 * CleanupScene resets it.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 跳越平台场景清理器
/// </summary>
public class typtSceneCleanup : MonoBehaviour
{
 [Header("清理设置")]
 [SerializeField] private bool enableDebugLog = true;

 [Header("管理器引用")]
 [SerializeField] private typtGameManager gameManager;
 [SerializeField] private typtAudioManager audioManager;
 [SerializeField] private typtPlatformManager platformManager;
 
 private bool hasCleaned;

 private void OnEnable()
 {
     // 监听场景卸载事件
     SceneManager.sceneUnloaded += OnSceneUnloaded;
 }

 private void OnDisable()
 {
     SceneManager.sceneUnloaded -= OnSceneUnloaded;
     PerformCleanup();
 }

 private void OnDestroy()
 {
     SceneManager.sceneUnloaded -= OnSceneUnloaded;
     PerformCleanup();
 }

 /// <summary>
 /// 场景卸载时的清理
 /// </summary>
 private void OnSceneUnloaded(Scene scene)
 {
     // sceneUnloaded fires for every scene, so only this object's own scene triggers cleanup.
     if (scene == gameObject.scene)
     {
         PerformCleanup();
     }
 }

 /// <summary>
 /// 执行清理操作
 /// </summary>
 private void PerformCleanup()
 {
     if (hasCleaned) return;

     if (enableDebugLog)
     {
         Debug.Log("开始清理跳越平台场景...");
     }

     // 清理游戏管理器
     if (gameManager != null)
     {
         gameManager.CleanupRuntime();
     }

     // 清理平台管理器
     if (platformManager != null)
     {
         platformManager.ClearAllPlatforms();
     }

     // 停止所有音频
     if (audioManager != null)
     {
         audioManager.StopAllAudio();
     }

     // 强制垃圾回收
     Resources.UnloadUnusedAssets();
     GC.Collect();

     hasCleaned = true;

     if (enableDebugLog)
     {
         Debug.Log("跳越平台场景清理完成！");
     }
 }

 /// <summary>
 /// 手动触发清理
 /// </summary>
 public void CleanupScene()
 {
     // Clearing the flag forces a full pass even after an automatic cleanup has already run.
     hasCleaned = false;
     PerformCleanup();
 }
}
