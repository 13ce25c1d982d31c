/*
 * Runs the disc rounds: each round shows a whole-second countdown with a sound per tick, spawns
 * one disc, then waits until TriggerNextRound is called or spawning stops. StartSpawning starts
 * the loop once, and StopSpawning stops the loop and the countdown and hides the countdown
 * display. Each disc gets a random side, height and scale, is sent toward the opposite side at a
 * speed scaled by a stored multiplier, and gets a trajectory picked by the game manager's
 * difficulty level. The prefab colour follows the manager's isLeftEye flag.
 */
using UnityEngine;
using System.Collections;

public class DfpDiscSpawner : MonoBehaviour
{
    private static readonly WaitForSeconds waitHalfSecond = new WaitForSeconds(0.5f);
    private static readonly WaitForSeconds waitOneSecond = new WaitForSeconds(1f);
    private static readonly WaitUntil waitForNextRound = new WaitUntil(() => false);
    
    [Header("生成位置设置")]
    public Vector2 leftSpawnPosition = new Vector2(-8f, 0f);
    public Vector2 rightSpawnPosition = new Vector2(8f, 0f);
    public float spawnHeightRange = 3f;
    
    [Header("生成设置")]
    public float spawnInterval = 1.5f;
    public float countdownTime = 3f;
    
    [Header("飞盘大小设置")]
    public float minScale = 0.7f;
    public float maxScale = 1.3f;
    
    // 飞盘预制体
    [Header("飞盘预制体")]
    public GameObject blueDiscPrefab;
    public GameObject redDiscPrefab;
    
    private bool isSpawning = false;
    /// <summary>
    /// Set by TriggerNextRound and cleared after each wait; a call made during the countdown is
    /// kept, so the following wait ends at once.
    /// </summary>
    private bool canStartNextRound = false;
    private Coroutine spawnCoroutine;
    private Coroutine countdownCoroutine;
    /// <summary>
    /// Fetched once in Start; every use is null-checked, so without it the countdown still runs but
    /// shows nothing.
    /// </summary>
    private DfpUIManager uiManager;
    
    private void Start()
    {
        // 获取UI管理器引用
        if (DfpGameManager.Instance != null)
        {
            uiManager = DfpGameManager.Instance.GetUIManager();
        }
    }
    
    public void StartSpawning()
    {
        // The guard keeps a second call from starting a parallel loop.
        if (isSpawning) return;
        
        isSpawning = true;
        spawnCoroutine = StartCoroutine(SpawnRoutine());
    }
    
    public void StopSpawning()
    {
        isSpawning = false;
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }
        // The countdown runs as a coroutine of its own, so it is stopped too.
        if (countdownCoroutine != null)
        {
            StopCoroutine(countdownCoroutine);
            countdownCoroutine = null;
        }
        
        // 隐藏倒计时UI
        if (uiManager != null)
        {
            uiManager.HideCountdown();
        }
    }
    
    private IEnumerator SpawnRoutine()
    {
        while (isSpawning)
        {
            // 显示倒计时
            countdownCoroutine = StartCoroutine(CountdownRoutine());
            // Yielding the Coroutine handle waits until the countdown has finished.
            yield return countdownCoroutine;
            
            if (isSpawning)
            {
                // 生成飞盘
                SpawnDisc();
                
                yield return new WaitUntil(() => !isSpawning || canStartNextRound);
                // Clearing the flag makes the next round wait for a fresh TriggerNextRound call.
                canStartNextRound = false;
            }
        }
    }
    
    private IEnumerator CountdownRoutine()
    {
        // Rounds to whole seconds: 3 shows 3, 2, 1 over three seconds, and a value under 0.5 shows
        // nothing.
        for (int countdown = Mathf.RoundToInt(countdownTime); countdown > 0; countdown--)
        {
            if (uiManager != null)
            {
                uiManager.ShowCountdown(countdown);
            }
            
            if (DfpGameManager.Instance != null)
            {
                DfpGameManager.Instance.PlayCountdownSound();
            }
            
            yield return waitOneSecond;
        }
        
        if (uiManager != null)
        {
            uiManager.HideCountdown();
        }
    }
    
    private void SpawnDisc()
    {
        GameObject discPrefab = GetDiscPrefab();
        
        if (discPrefab == null)
        {
            Debug.LogWarning("没有找到合适的飞盘预制体！");
            return;
        }
        
        // Values above 0.5 pick the left point, so each side is chosen about half the time.
        Vector2 spawnPos = UnityEngine.Random.Range(0f, 1f) > 0.5f ? leftSpawnPosition : rightSpawnPosition;
        
        // With the default range of 3, the right point (8, 0) becomes a y anywhere in [-3, 3].
        spawnPos.y += UnityEngine.Random.Range(-spawnHeightRange, spawnHeightRange);
        
        GameObject disc = Instantiate(discPrefab, spawnPos, Quaternion.identity);
        
        float randomScale = UnityEngine.Random.Range(minScale, maxScale);
        disc.transform.localScale = Vector3.one * randomScale;
        
        DfpDiscController discController = disc.GetComponent<DfpDiscController>();
        if (discController != null)
        {
            // Direction follows the sign of x, so a disc from (-8, y) flies right and one from (8,
            // y) flies left.
            Vector2 moveDirection = spawnPos.x < 0 ? Vector2.right : Vector2.left;
            // These setters run before the new disc's Start, so they store values that Start
            // applies. With no stored multiplier the default of 1 keeps the prefab speed; a
            // multiplier of 1.5 turns 5 into 7.5.
            discController.SetMoveDirection(moveDirection);
            // 难度越高飞得越快（倍数由游戏管理器按难度写入）
            discController.SetMoveSpeed(discController.moveSpeed * PlayerPrefs.GetFloat("DiscSpeedMultiplier", 1f));

            // 根据难度设置轨迹
            SetDiscTrajectory(discController);
        }
        
    }

    public void TriggerNextRound()
    {
        canStartNextRound = true;
    }
    
    private GameObject GetDiscPrefab()
    {
        if (DfpGameManager.Instance == null)
        {
            return blueDiscPrefab;
        }

        bool isLeftEye = DfpGameManager.Instance.isLeftEye;

        // isLeftEye false selects the red prefab; true, or no manager at all, selects blue.
        if (!isLeftEye)
        {
            return redDiscPrefab;
        }
        
        return blueDiscPrefab;
    }
    
    // 根据难度设置飞盘轨迹
    private void SetDiscTrajectory(DfpDiscController discController)
    {
        if (DfpGameManager.Instance == null) return;
        
        // Levels up to 2 get Linear only, 3 to 5 pick Linear or Parabolic evenly, and higher
        // levels pick among all three evenly.
        int difficultyLevel = DfpGameManager.Instance.GetCurrentDifficultyLevel();
        
        // 根据难度等级选择轨迹类型
        if (difficultyLevel <= 2)
        {
            // 简单难度：只有直线运动
            discController.SetTrajectoryType(TrajectoryType.Linear);
        }
        else if (difficultyLevel <= 5)
        {
            // 中等难度：直线和抛物线
            TrajectoryType[] trajectories = { 
                TrajectoryType.Linear, 
                TrajectoryType.Parabolic
            };
            
            // Random.Range with int arguments excludes the upper bound, so the index is 0 or 1
            // here.
            TrajectoryType chosenTrajectory = trajectories[UnityEngine.Random.Range(0, trajectories.Length)];
            
            if (chosenTrajectory == TrajectoryType.Parabolic)
            {
                // Gravity scale is 0.5–1.5 here and 0.8–2.0 at the hardest levels, so arcs bend
                // more as difficulty rises.
                float gravity = UnityEngine.Random.Range(0.5f, 1.5f);
                discController.SetTrajectoryParameters(TrajectoryType.Parabolic, gravity);
            }
            else
            {
                discController.SetTrajectoryType(TrajectoryType.Linear);
            }
        }
        else
        {
            // 困难难度：所有轨迹类型
            TrajectoryType[] trajectories = { 
                TrajectoryType.Linear, 
                TrajectoryType.Parabolic, 
                TrajectoryType.Curve
            };
            
            TrajectoryType chosenTrajectory = trajectories[UnityEngine.Random.Range(0, trajectories.Length)];
            
            // 根据选择的轨迹类型设置参数
            switch (chosenTrajectory)
            {
                case TrajectoryType.Linear:
                    discController.SetTrajectoryType(TrajectoryType.Linear);
                    break;
                case TrajectoryType.Parabolic:
                    float gravity = UnityEngine.Random.Range(0.8f, 2.0f);
                    discController.SetTrajectoryParameters(TrajectoryType.Parabolic, gravity);
                    break;
                case TrajectoryType.Curve:
                    float amplitude = UnityEngine.Random.Range(1f, 3f);
                    float frequency = UnityEngine.Random.Range(0.5f, 2f);
                    // Curve gets a gravity of 0 so the wave is not combined with a fall.
                    discController.SetTrajectoryParameters(TrajectoryType.Curve, 0f, amplitude, frequency);
                    break;
            }
        }
    }
    
    // 公共方法，供外部控制
    public void SetSpawnInterval(float interval)
    {
        spawnInterval = Mathf.Max(1f, interval);
    }
    
    public void SetCountdownTime(float time)
    {
        // Clamped to at least 1 so the countdown shows at least one tick.
        countdownTime = Mathf.Max(1f, time);
    }
    
    public void SetSpawnHeightRange(float range)
    {
        // Negative ranges clamp to 0, which spawns every disc at the spawn point's own height.
        spawnHeightRange = Mathf.Max(0f, range);
    }
    
    public void SetLeftSpawnPosition(Vector2 position)
    {
        leftSpawnPosition = position;
    }
    
    public void SetRightSpawnPosition(Vector2 position)
    {
        rightSpawnPosition = position;
    }
    
    public void SpawnDiscImmediately()
    {
        // Spawns outside the round loop, with no countdown and without touching canStartNextRound.
        SpawnDisc();
    }
    
    public bool IsSpawning()
    {
        return isSpawning;
    }
    
    // 调试用 - 在Scene视图中显示生成区域
    private void OnDrawGizmos()
    {
        // 显示左侧生成区域
        Gizmos.color = Color.blue;
        // Each point gets a sphere and a vertical line spanning its height range; the yellow lines
        // join the tops and bottoms to outline the band where discs can start.
        Gizmos.DrawWireSphere(leftSpawnPosition, 0.5f);
        Gizmos.DrawLine(leftSpawnPosition + Vector2.up * spawnHeightRange, 
                       leftSpawnPosition + Vector2.down * spawnHeightRange);
        
        // 显示右侧生成区域
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(rightSpawnPosition, 0.5f);
        Gizmos.DrawLine(rightSpawnPosition + Vector2.up * spawnHeightRange, 
                       rightSpawnPosition + Vector2.down * spawnHeightRange);
        
        // 在两侧之间显示连接线
        Gizmos.color = Color.yellow;
        Vector3 leftTop = new Vector3(leftSpawnPosition.x, leftSpawnPosition.y + spawnHeightRange, 0);
        Vector3 leftBottom = new Vector3(leftSpawnPosition.x, leftSpawnPosition.y - spawnHeightRange, 0);
        Vector3 rightTop = new Vector3(rightSpawnPosition.x, rightSpawnPosition.y + spawnHeightRange, 0);
        Vector3 rightBottom = new Vector3(rightSpawnPosition.x, rightSpawnPosition.y - spawnHeightRange, 0);
        
        Gizmos.DrawLine(leftTop, rightTop);
        Gizmos.DrawLine(leftBottom, rightBottom);
    }
}
