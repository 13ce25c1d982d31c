/*
 * Builds an endless runner track ahead of the player. While generation is on, each Update spawns a
 * section when the gap between the player's Z and the end of the last section drops below
 * generateDistance. It also removes the oldest section once the player is more than deleteDistance
 * past its end. Sections are laid end to end along Z starting at lastTrackEndZ and kept in a FIFO
 * queue with the oldest first, so removal only has to look at the head. Each section gets one
 * platform and several rows of target balls, one ball per lane, with colours taken from
 * JsGameManager or from fallback colours. Update does nothing until StartGeneration runs, and
 * ResetTrack destroys every section and returns the start to Z 0.
 */
using UnityEngine;
using System.Collections.Generic;

public class JsTrackGenerator : MonoBehaviour
{
    [Header("跑道设置")]
    public GameObject trackSectionPrefab;   // 跑道段预制体（组合道具）
    public int initialTrackCount = 5;       // 初始生成的跑道段数
    public float trackSectionLength = 50f;  // 跑道段长度
    /// <summary>
    /// Compared with the distance from the player to lastTrackEndZ; at most one section is added
    /// per frame.
    /// </summary>
    public float generateDistance = 100f;   // 生成新跑道的距离（增大）
    /// <summary>
    /// Measured from the end of the oldest section, not from its start.
    /// </summary>
    public float deleteDistance = 50f;      // 删除跑道的距离
    [Header("性能优化设置")]
    public int maxTrackSections = 10;       // 最大跑道数量限制
    
    [Header("目标小球设置")]
    public GameObject targetBallPrefab;     // 目标小球预制体
    public int minBallsPerSection = 3;      // 每段最少小球数
    /// <summary>
    /// Inclusive upper bound: GenerateTargetBalls passes this plus one to the integer Random.Range,
    /// whose maximum is exclusive.
    /// </summary>
    public int maxBallsPerSection = 5;      // 每段最多小球数
    public float ballHeight = 1f;           // 小球高度
    public float minBallSpacing = 12f;      // 小球间最小间距（增大避免密集）
    
    [Header("平台设置")]
    public GameObject platformPrefab;       // 平台预制体
    /// <summary>
    /// Also the centre of the 5-unit zone that ball rows are pushed out of.
    /// </summary>
    public float platformOffset = 25f;      // 平台Z轴偏移（距离段开始的距离）
    
    /// <summary>
    /// Z at which the next section starts. It grows by trackSectionLength per section and
    /// ResetTrack sets it back to 0.
    /// </summary>
    private float lastTrackEndZ;
    /// <summary>
    /// The oldest section sits at the head, because sections are enqueued in increasing Z.
    /// </summary>
    private Queue<GameObject> trackSections = new Queue<GameObject>();
    private bool isGenerating = false;
    private Transform playerTransform;
    private Color[] availableColors;
    /// <summary>
    /// The lane loop in GenerateTargetBalls reads three entries from here and three shuffled
    /// colours.
    /// </summary>
    private float[] lanePositions = { -3f, 0f, 3f }; // 三条轨道的X坐标
    
    // 对象池（优化：复用对象减少内存分配）
    private List<GameObject> ballPool = new List<GameObject>();
    private List<GameObject> platformPool = new List<GameObject>();

    void Awake()
    {
        // 初始化颜色数组
        InitializeColorArray();
    }

    void Start()
    {
        // 初始化玩家引用（优化：使用统一方法）
        RefreshPlayerReference();
    }

    // 初始化颜色数组（优化：统一颜色数组初始化）
    private void InitializeColorArray()
    {
        // The manager's three colours are used when it exists; otherwise three fixed colours keep
        // the array at the same length.
        if (JsGameManager.Instance != null)
        {
            availableColors = new Color[]
            {
                JsGameManager.Instance.greenColor,
                JsGameManager.Instance.blueColor,
                JsGameManager.Instance.purpleColor
            };
        }
        else
        {
            // 降级方案：使用默认颜色
            availableColors = new Color[]
            {
                Color.green,
                Color.blue,
                new Color(0.5f, 0f, 0.5f) // 紫色
            };
        }
    }

    // 刷新玩家引用（优化：统一玩家引用管理）
    private void RefreshPlayerReference()
    {
        if (JsGameManager.Instance != null && JsGameManager.Instance.playerController != null)
        {
            playerTransform = JsGameManager.Instance.playerController.transform;
        }
        else
        {
            // 降级方案：直接查找Player对象
            GameObject playerObj = GameObject.FindWithTag("Player");
            // Fallback lookup by the Player tag. If this also fails, playerTransform stays null
            // and Update keeps retrying.
            if (playerObj != null)
            {
                playerTransform = playerObj.transform;
            }
        }
    }

    void Update()
    {
        if (!isGenerating) return;
        
        // 优化：如果playerTransform为空，尝试重新获取
        if (playerTransform == null)
        {
            RefreshPlayerReference();
            // Generation starts only on the frame after the reference is found.
            return; // 跳过本帧
        }

        CheckAndGenerateTrack();  // 检查是否需要生成新跑道
        // At most one section is removed per frame.
        CheckAndDeleteTrack();    // 检查是否需要删除旧跑道
    }

    // 开始生成跑道和目标
    public void StartGeneration()
    {
        isGenerating = true;
        
        // 刷新玩家引用
        RefreshPlayerReference();
        
        // 重新初始化颜色数组（确保颜色正确）
        if (JsGameManager.Instance != null)
        {
            // Rebuilt whenever the manager exists, replacing any fallback colours chosen in Awake.
            InitializeColorArray();
        }
        
        // 生成初始跑道
        for (int i = 0; i < initialTrackCount; i++)
        {
            // Builds from the current lastTrackEndZ. After a reset with defaults, 5 sections of 50
            // carry the track end to Z 250.
            GenerateTrackSection();
        }
    }

    // 停止生成跑道和目标
    public void StopGeneration()
    {
        isGenerating = false;
    }

    // 重置跑道
    public void ResetTrack()
    {
        isGenerating = false;
        
        // 清除所有跑道
        while (trackSections.Count > 0)
        {
            // Destroying a section also removes its platform and balls, which are parented under
            // it.
            GameObject section = trackSections.Dequeue();
            if (section != null)
            {
                Destroy(section);
            }
        }
        
        // 清除所有池化对象（优化：减少历史包袱）
        ClearObjectPools();
        
        // The next StartGeneration builds again from Z 0.
        lastTrackEndZ = 0f;
    }

    // 清除对象池（优化：统一对象池管理）
    private void ClearObjectPools()
    {
        // 清除小球池
        foreach (GameObject ball in ballPool)
        {
            if (ball != null)
            {
                Destroy(ball);
            }
        }
        ballPool.Clear();
        
        // 清除平台池
        foreach (GameObject platform in platformPool)
        {
            if (platform != null)
            {
                Destroy(platform);
            }
        }
        platformPool.Clear();
    }

    // 检查并生成新跑道（优化：增大生成距离）
    private void CheckAndGenerateTrack()
    {
        if (playerTransform == null) return;

        // 计算玩家前方还有多少距离到最后一段跑道结束
        float distanceToTrackEnd = lastTrackEndZ - playerTransform.position.z;

        // 当距离小于阈值且跑道段数少于最大值时，生成新跑道
        if (distanceToTrackEnd < generateDistance && trackSections.Count < maxTrackSections)
        {
            // Example: lastTrackEndZ 250 with the player at Z 160 gives a gap of 90, below the
            // default 100, so one section is added and the end moves to 300.
            GenerateTrackSection();
        }
    }

    // 检查并删除旧跑道
    private void CheckAndDeleteTrack()
    {
        if (playerTransform == null || trackSections.Count == 0) return;

        GameObject firstSection = trackSections.Peek();
        
        if (firstSection == null)
        {
            // In Unity a destroyed section compares equal to null; it is dropped from the head and
            // the distance check waits for the next frame.
            trackSections.Dequeue(); // 移除空对象
            return;
        }

        // 计算第一段跑道的结束距离
        float firstSectionEndZ = firstSection.transform.position.z + trackSectionLength;

        // 当玩家位置超过第一段跑道的结束点一定距离时，删除它
        if (playerTransform.position.z - firstSectionEndZ > deleteDistance)
        {
            // Sections sit at their start Z, so start plus length gives the end. A section at 0
            // with length 50 is removed once the player passes Z 100 when deleteDistance is 50.
            GameObject oldSection = trackSections.Dequeue();
            Destroy(oldSection);
        }
    }

    // 生成一段跑道（组合道具）
    private void GenerateTrackSection()
    {
        if (trackSectionPrefab == null) return;

        Vector3 sectionPosition = new Vector3(0, 0, lastTrackEndZ);
        // Placed at X 0 and parented under this generator.
        GameObject newSection = Instantiate(trackSectionPrefab, sectionPosition, Quaternion.identity, transform);

        // The end advances before the platform and balls are placed; those use the captured
        // sectionPosition, not lastTrackEndZ.
        lastTrackEndZ += trackSectionLength;
        trackSections.Enqueue(newSection);

        // 生成平台
        GeneratePlatform(newSection, sectionPosition);
        
        // 生成目标小球
        GenerateTargetBalls(newSection, sectionPosition);
    }

    // 生成平台
    private void GeneratePlatform(GameObject trackSection, Vector3 sectionPosition)
    {
        if (platformPrefab == null) return;

        // 计算平台位置（每段只生成一个平台）
        Vector3 platformPos = sectionPosition + new Vector3(0, 0.5f, platformOffset);
        
        // Raised 0.5 on Y and offset along Z from the section start.
        GameObject newPlatformObj = Instantiate(platformPrefab, platformPos, Quaternion.identity, trackSection.transform);
        JsPlatform platformScript = newPlatformObj.GetComponent<JsPlatform>();
        
        if (platformScript != null)
        {
            // 平台初始颜色设为三种颜色之一，玩家进入时会随机切换
            int randomColorIndex = Random.Range(0, availableColors.Length);
            // The integer Random.Range excludes the length, so every index is valid.
            platformScript.SetColor(availableColors[randomColorIndex]);
        }
    }

    // 生成目标小球（三排同时生成不同颜色的小球）
    private void GenerateTargetBalls(GameObject trackSection, Vector3 sectionPosition)
    {
        if (targetBallPrefab == null) return;

        // 随机确定这段跑道有多少个小球
        int ballsInThisSection = Random.Range(minBallsPerSection, maxBallsPerSection + 1);

        // 计算每段跑道内小球的间距（优化：增大最小间距，避免密集）
        float availableLength = trackSectionLength - (minBallSpacing * 2); // 留出一些边距
        // With the defaults, 50 minus 24 leaves 26. For 3 balls, 26 / 3 is below 12, so spacing
        // falls back to the 12 minimum.
        float calculatedSpacing = Mathf.Max(minBallSpacing, availableLength / ballsInThisSection);

        // 计算起始位置的偏移
        float startOffsetZ = (trackSectionLength - (calculatedSpacing * (ballsInThisSection - 1))) / 2f;

        // Rows are centred in the section. Three balls at spacing 12 span 24, so the first row
        // sits at (50 - 24) / 2 = 13 and the rows fall at 13, 25 and 37.
        for (int i = 0; i < ballsInThisSection; i++)
        {
            // 计算小球在跑道段上的基础位置
            float baseBallZ = startOffsetZ + i * calculatedSpacing;

            // 确保小球不会太靠近平台
            if (Mathf.Abs(baseBallZ - platformOffset) < 5f)
            {
                // Example: the row at 25 is 0 from the platform and not below it, so it moves to
                // 30. The clamp keeps shifted rows at least 5 units inside the section ends.
                baseBallZ += (baseBallZ < platformOffset ? -5f : 5f);
                baseBallZ = Mathf.Clamp(baseBallZ, 5f, trackSectionLength - 5f);
            }

            // 获取下一个分组ID（同一排的小球共享）
            int groupId = JsGameManager.Instance.GetNextBallGroupId();
            
            // 生成基础位置
            float ballZ = sectionPosition.z + baseBallZ;
            
            // 优化：随机化颜色顺序，确保颜色分布均匀
            Color[] shuffledColors = new Color[availableColors.Length];
            // Copied so that the shuffle never reorders availableColors itself.
            System.Array.Copy(availableColors, shuffledColors, availableColors.Length);
            
            // Fisher-Yates 洗牌算法
            for (int j = shuffledColors.Length - 1; j > 0; j--)
            {
                // k ranges over 0 to j inclusive, which gives every colour order an equal chance.
                int k = Random.Range(0, j + 1);
                Color temp = shuffledColors[j];
                shuffledColors[j] = shuffledColors[k];
                shuffledColors[k] = temp;
            }
            
            // 为每个车道分配不同的颜色（确保三条轨道颜色不同）
            for (int lane = 0; lane < 3; lane++)
            {
                // Three shuffled colours across three lanes give each lane in a row a different
                // colour.
                Vector3 ballPosition = new Vector3(lanePositions[lane], ballHeight, ballZ);

                GameObject newBallObj = Instantiate(targetBallPrefab, ballPosition, Quaternion.identity, trackSection.transform);
                JsTargetBall ballScript = newBallObj.GetComponent<JsTargetBall>();

                if (ballScript != null)
                {
                    // 为每排小球分配不同的颜色（而非随机颜色）
                    ballScript.SetColor(shuffledColors[lane]);
                    // The id is fetched once per row, so all three balls in a row share it. This
                    // step requires JsGameManager.Instance to exist.
                    ballScript.ballGroupId = groupId;
                }
            }
        }
    }
}
