/*
 * Tears down the bwxx game's runtime state when its scene is left, reloaded or the app quits. The
 * kept instance listens to Unity's sceneUnloaded event, and the navigation methods call
 * CleanupScene before loading or quitting. Cleanup stops coroutines and audio on the static
 * references held by bwxxGame, bwxxRocket, bwxxAudioManager and bwxxUI and nulls them. It then
 * stops coroutines on planets, camera controllers and spawners, destroys tagged objects and
 * particle systems, unloads unused assets and forces a garbage collection. Losing focus or pausing
 * the app clears the game's active flag.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class bwxxSceneManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance to wake and cleared only by that same instance's OnDestroy.
    /// </summary>
    public static bwxxSceneManager Instance { get; private set; }
    
    [Header("场景设置")]
    [SerializeField] private string mainSceneName = "MainScene";
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A later copy destroys its whole GameObject and returns before subscribing, so only
            // the kept instance reacts to sceneUnloaded.
            Destroy(gameObject);
            return;
        }
        
        // 监听场景卸载事件
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    // 当场景被卸载时的回调
    private void OnSceneUnloaded(Scene scene)
    {
        // 检查是否是bwxx场景
        if (scene.name.Contains("baoweixingxing") || scene.name.Contains("bwxx"))
        {
            // Either substring matches, so a scene named for example "bwxxLevel2" also triggers
            // cleanup.
            CleanupScene();
        }
    }
    
    // 返回主场景
    public void ReturnToMainScene()
    {
        // Cleanup runs before LoadScene, so the static references are already null when the next
        // scene's objects start. If OnSceneUnloaded later calls CleanupScene again, the null
        // checks make the repeated clears do nothing.
        CleanupScene();
        SceneManager.LoadScene(mainSceneName);
    }
    
    // 重新加载当前场景
    public void ReloadCurrentScene()
    {
        CleanupScene();
        // The scene is reloaded by the active scene's name, so the fresh copy builds new instances
        // after the old references were dropped.
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    
    // 退出游戏
    public void QuitGame()
    {
        CleanupScene();
        // Cleanup still runs first, although Application.Quit has no effect in the Editor.
        Application.Quit();
    }
    
    // 清理场景资源
    public void CleanupScene()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理bwxxGame
        if (bwxxGame.g != null)
        {
            // Coroutines are stopped before the static reference is dropped. Once g is null,
            // OnApplicationPause and OnApplicationFocus skip pausing.
            bwxxGame.g.StopAllCoroutines();
            bwxxGame.g = null;
        }
        
        // 清理bwxxRocket
        if (bwxxRocket.r != null)
        {
            bwxxRocket.r.StopAllCoroutines();
            // ResetButtonStates must run while r is still set, before the null assignment below.
            bwxxRocket.r.ResetButtonStates();
            bwxxRocket.r = null;
        }
        
        // 清理bwxxAudioManager
        if (bwxxAudioManager.am != null)
        {
            // The audio source is checked on its own because the manager can be set while
            // audioSource is unassigned.
            if (bwxxAudioManager.am.audioSource != null)
            {
                bwxxAudioManager.am.audioSource.Stop();
            }
            bwxxAudioManager.am = null;
        }
        
        // 清理bwxxUI
        if (bwxxUI.ui != null)
        {
            bwxxUI.ui.StopAllCoroutines();
            bwxxUI.ui = null;
        }
        
        // 清理其他bwxx组件
        CleanupOtherComponents();
        
        // 清理场景中的对象
        ClearSceneObjects();
        
        // 清理资源
        Resources.UnloadUnusedAssets();
        // UnloadUnusedAssets only starts an asynchronous unload, and the forced collection runs at
        // once without waiting for it.
        System.GC.Collect();
    }
    
    // 清理其他bwxx组件
    private void CleanupOtherComponents()
    {
        // 清理可能存在的其他bwxx组件
        bwxxPlanet[] planets = FindObjectsOfType<bwxxPlanet>();
        // FindObjectsOfType returns only active instances. The null check skips entries that have
        // already been destroyed.
        foreach (bwxxPlanet planet in planets)
        {
            if (planet != null)
            {
                planet.StopAllCoroutines();
            }
        }
        
        bwxxCameraController[] cameraControllers = FindObjectsOfType<bwxxCameraController>();
        foreach (bwxxCameraController cameraController in cameraControllers)
        {
            if (cameraController != null)
            {
                cameraController.StopAllCoroutines();
            }
        }
        
        bwxxEnemySpawner[] enemySpawners = FindObjectsOfType<bwxxEnemySpawner>();
        foreach (bwxxEnemySpawner spawner in enemySpawners)
        {
            if (spawner != null)
            {
                spawner.StopAllCoroutines();
            }
        }
        
        bwxxPickupSpawner[] pickupSpawners = FindObjectsOfType<bwxxPickupSpawner>();
        foreach (bwxxPickupSpawner spawner in pickupSpawners)
        {
            if (spawner != null)
            {
                spawner.StopAllCoroutines();
            }
        }
    }
    
    // 清理场景中的对象
    private void ClearSceneObjects()
    {
        // 清理敌人
        GameObject[] enemies = GameObject.FindGameObjectsWithTag("Enemy");
        // FindGameObjectsWithTag throws for a tag that is not defined, so Enemy, Bullet, Pickup
        // and Shield must all exist in the project's tag list.
        foreach (GameObject enemy in enemies)
        {
            if (enemy != null)
            {
                // Destroy takes effect at the end of the frame, so these objects can still be
                // found until then.
                Destroy(enemy);
            }
        }
        
        // 清理子弹
        GameObject[] bullets = GameObject.FindGameObjectsWithTag("Bullet");
        foreach (GameObject bullet in bullets)
        {
            if (bullet != null)
            {
                Destroy(bullet);
            }
        }
        
        // 清理拾取物
        GameObject[] pickups = GameObject.FindGameObjectsWithTag("Pickup");
        foreach (GameObject pickup in pickups)
        {
            if (pickup != null)
            {
                Destroy(pickup);
            }
        }
        
        // 清理护盾
        GameObject[] shields = GameObject.FindGameObjectsWithTag("Shield");
        foreach (GameObject shield in shields)
        {
            if (shield != null)
            {
                Destroy(shield);
            }
        }
        
        // 清理所有粒子系统
        ParticleSystem[] particleSystems = FindObjectsOfType<ParticleSystem>();
        foreach (ParticleSystem particleSystem in particleSystems)
        {
            if (particleSystem != null)
            {
                // Passing true stops and clears child systems too, and then the whole GameObject
                // is destroyed along with any other components on it.
                particleSystem.Stop(true);
                particleSystem.Clear(true);
                Destroy(particleSystem.gameObject);
            }
        }
    }
    
    // 当应用暂停时暂停游戏
    private void OnApplicationPause(bool pauseStatus)
    {
        // Only a running game is paused: gameActive goes false and the rocket can't move. The
        // resume case (false) is ignored here.
        if (pauseStatus && bwxxGame.g != null && bwxxGame.g.gameActive)
        {
            // 暂停游戏
            bwxxGame.g.gameActive = false;
            if (bwxxRocket.r != null)
            {
                bwxxRocket.r.canMove = false;
            }
        }
    }
    
    // 当应用失去焦点时暂停游戏
    private void OnApplicationFocus(bool hasFocus)
    {
        // Does the same pause on focus loss. If both callbacks fire together, the gameActive check
        // turns the second into a no-op.
        if (!hasFocus && bwxxGame.g != null && bwxxGame.g.gameActive)
        {
            // 失去焦点时暂停
            bwxxGame.g.gameActive = false;
            if (bwxxRocket.r != null)
            {
                bwxxRocket.r.canMove = false;
            }
        }
    }
    
    // 销毁时
    private void OnDestroy()
    {
        // 取消监听
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 清除实例引用
        if (Instance == this)
        {
            // Only the owning instance clears Instance, so a destroyed duplicate leaves the live
            // reference intact.
            Instance = null;
        }
    }
}
