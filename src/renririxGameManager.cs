/*
 * Runs the insect-catching round. StartGame resets score and level, shows the game panel and
 * places a wave of insects evenly on a circle. Each catch reported through CatchInsect adjusts the
 * score, refreshes the UI and destroys the object. Once no non-bomb object remains in the list,
 * the level advances and the next wave spawns half a second later. The last level adds one bomb
 * and repeats, and currentInsects is the shared record of what is on screen.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 游戏管理器单例 - 负责控制游戏流程、生成害虫、管理分数和难度
/// </summary>
public class renririxGameManager : MonoBehaviour
{
    [Header("游戏配置")]
    [Tooltip("难度等级配置(每级害虫数量)")]
    public int[] difficultyLevels = new int[] { 1, 2, 3, 4, 5, 6 };
    [Tooltip("害虫生成的圆形半径")]
    public float spawnRadius = 4f;
    [Tooltip("害虫预制体数组 - 可以配置多个不同的害虫，游戏会随机选择")]
    public GameObject[] insectPrefabs;
    [Tooltip("炸弹预制体")]
    public GameObject bombPrefab;
    
    [Header("游戏状态")]
    private int currentScore = 0;
    /// <summary>
    /// Index into difficultyLevels, which NextDifficulty keeps within the array's bounds.
    /// </summary>
    private int currentDifficultyIndex = 0;
    private List<GameObject> currentInsects = new List<GameObject>();
    private bool isGameRunning = false;
    
    // 单例实例
    public static renririxGameManager Instance { get; private set; }
    
    private void Awake()
    {
        // 实现单例模式
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        Debug.Log("🎮 GameManager.StartGame() 被调用");
        
        currentScore = 0;
        currentDifficultyIndex = 0;
        isGameRunning = true;
        
        if (renririxUIManager.Instance != null)
        {
            renririxUIManager.Instance.UpdateScore(currentScore);
            renririxUIManager.Instance.ShowGamePanel();
        }
        else
        {
            Debug.LogError("❌ renririxUIManager.Instance为空！请确保场景中有zhcUIManager对象");
        }
        
        SpawnInsects();
        Debug.Log("✅ 游戏启动完成");
    }
    
    /// <summary>
    /// 生成害虫
    /// </summary>
    private void SpawnInsects()
    {
        ClearInsects();
        
        int insectCount = difficultyLevels[currentDifficultyIndex];
        bool isLastLevel = (currentDifficultyIndex == difficultyLevels.Length - 1);
        
        // 计算总共需要生成的物体数量(含炸弹)
        int totalObjects = insectCount + (isLastLevel ? 1 : 0);
        // The spacing counts the bomb as an extra slot. On the last default level, 6 insects and a
        // bomb share 7 slots of about 51.4 degrees, with the bomb near 308.6 degrees. A single
        // first-level insect sits at angle 0.
        float angleStep = 360f / totalObjects;
        
        // 生成害虫 - 每只虫都从数组中随机选择一种
        for (int i = 0; i < insectCount; i++)
        {
            float currentAngle = i * angleStep;
            GameObject randomInsect = GetRandomInsectPrefab();
            // A null prefab leaves an empty slot on the circle rather than closing the gap.
            if (randomInsect != null)
            {
                SpawnObject(randomInsect, currentAngle, false);
            }
        }
        
        // 如果是第六关,生成炸弹
        if (isLastLevel)
        {
            float bombAngle = insectCount * angleStep;
            SpawnObject(bombPrefab, bombAngle, true);
        }
    }
    
    /// <summary>
    /// 从害虫预制体数组中随机选择一个
    /// </summary>
    private GameObject GetRandomInsectPrefab()
    {
        if (insectPrefabs == null || insectPrefabs.Length == 0)
        {
            Debug.LogWarning("害虫预制体数组为空！请在Inspector中配置害虫预制体。");
            return null;
        }
        
        // 随机选择一个害虫预制体
        int randomIndex = Random.Range(0, insectPrefabs.Length);
        return insectPrefabs[randomIndex];
    }
    
    /// <summary>
    /// 在指定角度生成物体
    /// </summary>
    private void SpawnObject(GameObject prefab, float angle, bool isBomb)
    {
        // 计算生成位置(极坐标转笛卡尔坐标)
        float radians = angle * Mathf.Deg2Rad;
        // Angle 0 is the positive X axis and angles run counterclockwise around the world origin,
        // so radius 4 at 90 degrees gives (0, 4, 0).
        Vector3 spawnPosition = new Vector3(
            Mathf.Cos(radians) * spawnRadius,
            Mathf.Sin(radians) * spawnRadius,
            0f
        );
        
        // 实例化物体
        GameObject obj = Instantiate(prefab, spawnPosition, Quaternion.identity);
        renririxInsect insect = obj.GetComponent<renririxInsect>();
        
        if (insect != null)
        {
            // The bomb flag passed here is read back through IsBomb when deciding whether a wave
            // is cleared.
            insect.Initialize(isBomb);
        }
        
        // The bomb is listed too, so the next wave clears it away with the rest.
        currentInsects.Add(obj);
    }
    
    /// <summary>
    /// 清除所有害虫
    /// </summary>
    private void ClearInsects()
    {
        foreach (GameObject obj in currentInsects)
        {
            if (obj != null)
            {
                // The null check skips objects already destroyed elsewhere, such as caught ones
                // that were never removed.
                Destroy(obj);
            }
        }
        currentInsects.Clear();
    }
    
    /// <summary>
    /// 抓到害虫
    /// </summary>
    public void CatchInsect(GameObject insectObj, bool isBomb)
    {
        // Catches reported before StartGame or after BackToMain change nothing.
        if (!isGameRunning)
        {
            return;
        }
        
        // 从列表中移除
        currentInsects.Remove(insectObj);
        
        // 计分
        if (isBomb)
        {
            // 炸弹:-1分
            currentScore = Mathf.Max(0, currentScore - 1);
            // 播放炸弹音效
            if (renririxAudioManager.Instance != null)
            {
                // The bomb penalty is floored at zero, so a bomb at 0 points leaves 0 and at 3
                // points leaves 2.
                renririxAudioManager.Instance.PlayBombSound();
            }
        }
        else
        {
            // 害虫:+1分
            currentScore++;
            // 播放抓到音效
            if (renririxAudioManager.Instance != null)
            {
                renririxAudioManager.Instance.PlayCatchSound();
            }
        }
        
        // 更新UI
        if (renririxUIManager.Instance != null)
        {
            renririxUIManager.Instance.UpdateScore(currentScore);
        }
        
        // 销毁物体
        Destroy(insectObj);
        
        // 检查是否所有害虫都抓完了(炸弹不算)
        if (!currentInsects.Exists(o => o != null && !o.GetComponent<renririxInsect>().IsBomb))
        {
            // The caught object leaves the list before this check, and bombs are ignored. Catching
            // the last insect therefore advances the level even while the bomb is still up, and
            // that leftover bomb is destroyed when the next wave spawns.
            NextDifficulty();
        }
    }
    
    /// <summary>
    /// 下一个难度
    /// </summary>
    private void NextDifficulty()
    {
        currentDifficultyIndex++;
        // Past the end, the index is pinned to the last level, so the final wave repeats with its
        // bomb.
        if (currentDifficultyIndex >= difficultyLevels.Length)
        {
            // 第六关反复刷新
            currentDifficultyIndex = difficultyLevels.Length - 1;
        }
        
        // 延迟生成下一波
        StartCoroutine(SpawnNextWaveDelay());
    }
    
    /// <summary>
    /// 延迟生成下一波害虫
    /// </summary>
    private System.Collections.IEnumerator SpawnNextWaveDelay()
    {
        // The wait uses scaled time, so a time scale of zero holds the next wave back.
        yield return new WaitForSeconds(0.5f);
        SpawnInsects();
    }
    
    /// <summary>
    /// 返回主界面
    /// </summary>
    public void BackToMain()
    {
        isGameRunning = false;
        // Stopping coroutines cancels a pending next wave so it cannot spawn after the return to
        // the menu.
        StopAllCoroutines();
        ClearInsects();
        
        if (renririxUIManager.Instance != null)
        {
            renririxUIManager.Instance.ShowStartPanel();
        }
    }
    
    /// <summary>
    /// 清理场景时重置游戏状态
    /// </summary>
    public void CleanupScene()
    {
        isGameRunning = false;
        StopAllCoroutines();
        ClearInsects();
    }
    
    private void OnDisable()
    {
        // Disabling or destroying the manager clears the wave the same way as BackToMain, but
        // leaves the UI untouched.
        CleanupScene();
    }
}
