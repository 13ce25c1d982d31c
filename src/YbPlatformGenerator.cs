/*
 * Builds and maintains a row of platforms along the x axis, placing each new one one or two steps
 * past the last and sometimes putting a coin on it. ResetPlatforms seeds a start platform at x =
 * -6 plus six more. After that, GetPlatformAtSteps and EnsurePlatformsAhead grow the row on
 * demand, and EnsurePlatformsAhead also drops platforms far behind the player. Two parallel lists
 * hold each platform's Transform and the step count that led to it, so an index names the same
 * platform in both. Objects come from and go back to YbObjectPool when it exists; otherwise they
 * are instantiated and destroyed. Most list access runs under one lock object, and because C#
 * locks are reentrant, the nested locking between the public methods and GenerateNextPlatform does
 * not block.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class YbPlatformGenerator : MonoBehaviour
{
    [SerializeField] private GameObject platformPrefab;
    [SerializeField] private GameObject coinPrefab;
    /// <summary>
    /// Every generated platform sits at this y; x grows with each platform and z stays 0.
    /// </summary>
    [SerializeField] private float platformY = -1f;
    /// <summary>
    /// Only the x scale of a platform is configurable; Awake fixes y and z at 0.2.
    /// </summary>
    [SerializeField] private float platformSizeX = 0.2f;
    /// <summary>
    /// World-space width of one step. A platform two steps away is placed 2 * stepDistance further
    /// along x, which is 4 units with the default.
    /// </summary>
    [SerializeField] private float stepDistance = 2f;
    /// <summary>
    /// Compared against Random.value, which lies in [0, 1], so 0.3 gives roughly a 30% chance of a
    /// coin on each generated platform.
    /// </summary>
    [SerializeField] private float coinSpawnChance = 0.3f;
    
    /// <summary>
    /// Singleton set in Awake. Later copies destroy their own GameObject, and OnDestroy clears the
    /// field only when this instance holds it.
    /// </summary>
    public static YbPlatformGenerator Instance { get; private set; }

    /// <summary>
    /// Ordered left to right by x, with index 0 the oldest platform still kept.
    /// GenerateNextPlatform reads the last entry, so the list must not be empty when it runs.
    /// </summary>
    private List<Transform> platforms = new List<Transform>(20);
    /// <summary>
    /// Recent step sizes, capped at three entries, used only to stop a third identical step in a
    /// row.
    /// </summary>
    private Queue<int> lastGeneratedDistances = new Queue<int>();
    /// <summary>
    /// Guards platforms, platformStepDistances and lastGeneratedDistances.
    /// </summary>
    private readonly object syncLock = new object();

    private Vector3 cachedPlatformScale;
    private Vector3 cachedCoinOffset;

    /// <summary>
    /// Parallel to platforms: entry i is how many steps separated platform i from the one before
    /// it, and 0 for the start platform. Both lists must be added to and removed from together.
    /// </summary>
    private List<int> platformStepDistances = new List<int>(20);
    
    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // The rest of Awake still runs on the duplicate, because Unity's Destroy takes effect
            // at the end of the frame.
            Destroy(gameObject);
        }
        
        // Init cached values to reduce GC
        cachedPlatformScale = new Vector3(platformSizeX, 0.2f, 0.2f);
        // Coins are placed one unit above the platform's position.
        cachedCoinOffset = new Vector3(0, 1f, 0);
    }

    private void OnDestroy()
    {
        if (Instance == this)
        {
            Instance = null;
        }
        CleanupResources();
    }

    /// <summary>
    /// Releases every tracked platform and its coin children, then empties all three lists.
    /// ResetPlatforms performs the same release before it rebuilds.
    /// </summary>
    public void CleanupResources()
    {
        StopAllCoroutines();
        
        lock (syncLock)
        {
            // With a pool, coins tagged "jinbi" go back before their parent platform, since
            // CreateCoinOnPlatform parented them to it.
            if (YbObjectPool.Instance != null)
            {
                foreach (Transform platform in platforms)
                {
                    if (platform != null)
                    {
                        // Return all coins on this platform first
                        for (int i = 0; i < platform.childCount; i++)
                        {
                            Transform child = platform.GetChild(i);
                            if (child != null && child.CompareTag("jinbi"))
                            {
                                YbObjectPool.Instance.ReturnObject(child.gameObject);
                            }
                        }
                        // Return platform
                        YbObjectPool.Instance.ReturnObject(platform.gameObject);
                    }
                }
            }
            else
            {
                // Without a pool, destroying a platform also destroys its child coins, so they
                // need no separate pass.
                foreach (Transform platform in platforms)
                {
                    if (platform != null)
                    {
                        Destroy(platform.gameObject);
                    }
                }
            }
            
            platforms.Clear();
            lastGeneratedDistances.Clear();
            platformStepDistances.Clear();
        }
    }

    /// <summary>
    /// Rebuilds the row from scratch. It releases everything as CleanupResources does, then places
    /// the start platform at x = -6 and generates six more, for seven platforms.
    /// </summary>
    public void ResetPlatforms()
    {
        StopAllCoroutines();
        
        lock (syncLock)
        {
            // Clear existing platforms
            if (YbObjectPool.Instance != null)
            {
                foreach (Transform platform in platforms)
                {
                    if (platform != null)
                    {
                        // Return all coins on this platform first
                        for (int i = 0; i < platform.childCount; i++)
                        {
                            Transform child = platform.GetChild(i);
                            if (child != null && child.CompareTag("jinbi"))
                            {
                                YbObjectPool.Instance.ReturnObject(child.gameObject);
                            }
                        }
                        // Return platform
                        YbObjectPool.Instance.ReturnObject(platform.gameObject);
                    }
                }
            }
            else
            {
                foreach (Transform platform in platforms)
                {
                    if (platform != null)
                    {
                        Destroy(platform.gameObject);
                    }
                }
            }
            
            platforms.Clear();
            lastGeneratedDistances.Clear();
            platformStepDistances.Clear(); // Clear step distances
        }
        
        // Create initial ground platform directly
        GameObject startPlatform = CreatePlatform(new Vector3(-6f, platformY, 0));
        // The start platform goes in first because GenerateNextPlatform positions each new
        // platform relative to the last one in the list.
        platforms.Add(startPlatform.transform);
        platformStepDistances.Add(0); // Initial platform has step distance 0
        
        // Create initial platforms
        for (int i = 0; i < 6; i++)
        {
            GenerateNextPlatform();
        }
    }

    /// <summary>
    /// Takes a platform from the pool or instantiates one, then sets the scale on both paths so
    /// every platform has the same size.
    /// </summary>
    private GameObject CreatePlatform(Vector3 position)
    {
        GameObject platform;
        
        if (YbObjectPool.Instance != null)
        {
            platform = YbObjectPool.Instance.GetObject(platformPrefab, position, Quaternion.identity);
        }
        else
        {
            platform = Instantiate(platformPrefab, position, Quaternion.identity);
        }
        
        platform.transform.localScale = cachedPlatformScale;
        return platform;
    }

    // Get platform at specific step index
    public Transform GetPlatformAtSteps(int platformIndex)
    {
        // Generates platforms until the index exists. Example: asking for index 9 with 7 platforms
        // generates three, taking Count to 10. A negative index skips the loop and fails the range
        // check, so it returns null.
        lock (syncLock)
        {
            // Generate more platforms if needed
            while (platforms.Count <= platformIndex)
            {
                GenerateNextPlatform();
            }
            
            if (platformIndex >= 0 && platformIndex < platforms.Count)
            {
                return platforms[platformIndex];
            }
            
            return null;
        }
    }

    // Generate next platform
    private void GenerateNextPlatform()
    {
        // Needs at least one platform in the list, because the new x is the last platform's x plus
        // the step size times stepDistance.
        lock (syncLock)
        {
            // Randomly generate step size (1 or 2)
            int stepsToAdd = Random.Range(0, 2) + 1;
            
            // Apply balancing logic to avoid RRRLLL pattern
            if (lastGeneratedDistances.Count >= 2)
            {
                // Example: the queue holds [2, 1, 1] and the draw is 1. The last two entries match
                // each other and the draw, so the step becomes 2, giving 1, 1, 2 instead of three
                // 1s.
                var lastTwoDistances = lastGeneratedDistances.ToArray();
                if (lastTwoDistances.Length >= 2 && 
                    lastTwoDistances[lastTwoDistances.Length - 2] == lastTwoDistances[lastTwoDistances.Length - 1] && 
                    lastTwoDistances[lastTwoDistances.Length - 1] == stepsToAdd)
                {
                    stepsToAdd = stepsToAdd == 1 ? 2 : 1; // Force opposite value
                }
                
                // Keep only last 3 distances for memory efficiency
                if (lastGeneratedDistances.Count >= 3)
                {
                    // Dequeuing before the enqueue below keeps the queue at three entries at most.
                    lastGeneratedDistances.Dequeue();
                }
            }
            
            lastGeneratedDistances.Enqueue(stepsToAdd);
            
            // Calculate position of new platform
            Vector3 lastPlatformPos = platforms[platforms.Count - 1].position;
            // Example with stepDistance 2: a last platform at x = -2 and a step of 2 put the new
            // one at x = 2.
            Vector3 newPlatformPos = new Vector3(
                lastPlatformPos.x + (stepsToAdd * stepDistance), 
                platformY, 
                0
            );
            
            // First platform should always have distance 1
            if (platforms.Count == 1)
            {
                stepsToAdd = 1;
                // With only the start platform present, the step is forced to 1 and x is measured
                // from -6, the start x used in ResetPlatforms. That gives x = -4 with the default
                // stepDistance.
                newPlatformPos = new Vector3(-6f + (stepsToAdd * stepDistance), platformY, 0);
            }
            
            // Ensure GameObject is created within lock to prevent race conditions
            GameObject newPlatform = CreatePlatform(newPlatformPos);
            platforms.Add(newPlatform.transform);
            // Recorded alongside the Transform so indices in both lists keep matching.
            platformStepDistances.Add(stepsToAdd);
            
            // Random chance to spawn coin
            if (Random.value < coinSpawnChance)
            {
                CreateCoinOnPlatform(newPlatform, newPlatformPos);
            }
        }
    }

    // Create coin on platform
    private void CreateCoinOnPlatform(GameObject platform, Vector3 platformPos)
    {
        Vector3 coinPos = platformPos + cachedCoinOffset;
        
        if (YbObjectPool.Instance != null)
        {
            GameObject coin = YbObjectPool.Instance.GetObject(coinPrefab, coinPos, Quaternion.identity);
            // Parenting the coin makes it move with the platform and lets the cleanup code find it
            // among the platform's children.
            coin.transform.SetParent(platform.transform);
        }
        else
        {
            Instantiate(coinPrefab, coinPos, Quaternion.identity, platform.transform);
        }
    }

    // Ensure minimum platforms ahead of player
    public void EnsurePlatformsAhead(Vector3 playerPosition, int minPlatformsAhead = 5)
    {
        // Returns without generating anything when the row has not been seeded, since
        // GenerateNextPlatform needs a last platform to extend from.
        if (platforms == null || platforms.Count == 0) return;
        
        lock (syncLock)
        {
            int requiredMinimum = minPlatformsAhead;
            int closestPlatformIndex = FindClosestPlatformIndex(playerPosition);
            // The closest platform and everything after it count as ahead. Example: with 10
            // platforms, closest index 7 and a minimum of 5, 5 - (10 - 7) = 2 new platforms. A
            // zero or negative result generates none.
            int platformsNeeded = requiredMinimum - (platforms.Count - closestPlatformIndex);
            
            // Generate needed platforms
            for (int i = 0; i < platformsNeeded; i++)
            {
                GenerateNextPlatform();
            }
            
            // Cleanup distant platforms
            CleanupDistantPlatforms(playerPosition, closestPlatformIndex);
        }
    }
    
    /// <summary>
    /// Picks the platform whose x is nearest the player's x, ignoring y. Ties keep the earlier
    /// index because the comparison is strict, and if every entry is null the result is 0.
    /// </summary>
    private int FindClosestPlatformIndex(Vector3 playerPosition)
    {
        int closestIndex = 0;
        float closestDistance = float.MaxValue;
        
        for (int i = 0; i < platforms.Count; i++)
        {
            if (platforms[i] == null) continue;
            
            float distance = Mathf.Abs(platforms[i].position.x - playerPosition.x);
            if (distance < closestDistance)
            {
                closestDistance = distance;
                closestIndex = i;
            }
        }
        
        return closestIndex;
    }
    
    private void CleanupDistantPlatforms(Vector3 playerPosition, int closestPlatformIndex)
    {
        List<int> platformsToRemove = new List<int>();
        
        // Only indices up to closestPlatformIndex - 2 are considered, so the closest platform and
        // the one just behind it are always kept. Example: with closest index 5, indices 0 to 3
        // are checked, and those more than 15 units left of the player are removed.
        for (int i = 0; i < closestPlatformIndex - 1; i++)
        {
            if (i < platforms.Count && platforms[i] != null && 
                platforms[i].position.x < playerPosition.x - 15f)
            {
                platformsToRemove.Add(i);
            }
        }
        
        // Remove distant platforms from end to avoid index issues
        for (int i = platformsToRemove.Count - 1; i >= 0; i--)
        {
            // Removing from the highest index to the lowest leaves the smaller indices still to be
            // processed unchanged. Each removal shifts later platforms down, so an index returned
            // earlier from GetPlatformAtSteps or GetPlatformStepDistance now names a different
            // platform.
            int platformIndex = platformsToRemove[i];
            
            if (platformIndex < platforms.Count)
            {
                Transform platform = platforms[platformIndex];
                
                // Return all coins first if using pool
                for (int j = 0; j < platform.childCount; j++)
                {
                    Transform child = platform.GetChild(j);
                    if (child != null && child.CompareTag("jinbi") && YbObjectPool.Instance != null)
                    {
                        YbObjectPool.Instance.ReturnObject(child.gameObject);
                    }
                }
                
                if (YbObjectPool.Instance != null)
                {
                    YbObjectPool.Instance.ReturnObject(platform.gameObject);
                }
                else
                {
                    Destroy(platform.gameObject);
                }
                
                platforms.RemoveAt(platformIndex);
                // Removing the same index from both lists keeps them parallel.
                platformStepDistances.RemoveAt(platformIndex);
            }
        }
    }

    // Getter for debugging
    public int GetPlatformCount()
    {
        lock (syncLock)
        {
            return platforms.Count;
        }
    }

    /// <summary>
    /// YbPlayer.Jump reads this to turn a step count into a horizontal distance.
    /// </summary>
    public float GetStepDistance()
    {
        return stepDistance;
    }

    // Get step distance for specific platform
    public int GetPlatformStepDistance(int platformIndex)
    {
        // Out-of-range indices return 0, the same value stored for the start platform.
        lock (syncLock)
        {
            if (platformIndex >= 0 && platformIndex < platformStepDistances.Count)
            {
                return platformStepDistances[platformIndex];
            }
            return 0;
        }
    }
}
