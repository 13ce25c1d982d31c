/*
 * Runs rounds of a compare-the-groups game: two different animal prefabs are placed in different
 * counts on the seesaw's two platforms, the seesaw tilts toward the larger group, and the player
 * picks the animal with more. StartNewRound clears the old animals and levels the seesaw. A
 * coroutine then waits, draws types and counts, updates the icons, spawns, waits again and tilts
 * before accepting input. CheckPlayerChoice judges a single pick, plays a sound, shows feedback
 * and schedules the next round by Invoke after 2 s, with isGameActive gating input throughout.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理类
/// 实现跷跷板对象识别游戏的核心逻辑
/// </summary>
public class KsGameManager : MonoBehaviour
{
    // 单例模式
    public static KsGameManager Instance { get; private set; }

    [Header("引用组件")]
    [SerializeField] private KsUIManager uiManager;
    [SerializeField] private KsSeeSawController seeSawController;

    [Header("动物预制体")]
    [SerializeField] private GameObject[] animalPrefabs;

    [Header("动物生成位置")]
    [SerializeField] private Transform leftSpawnPoint;
    [SerializeField] private Transform rightSpawnPoint;
    [Header("游戏配置")]
    [SerializeField] private int maxAnimalsPerSide = 4;
    [SerializeField] private float animalsSpacing = 0.8f;

    [Header("音效")]
    [SerializeField] private AudioClip successSound;
    [SerializeField] private AudioClip failSound;
    private AudioSource audioSource;

    // 游戏状态
    private bool isGameActive = false;
    private int leftAnimalIndex;
    private int rightAnimalIndex;
    private int leftAnimalCount;
    private int rightAnimalCount;
    /// <summary>
    /// Holds every instance created by CreateAnimal this round; ClearAnimals destroys them and
    /// empties the list, so nothing carries over between rounds.
    /// </summary>
    private List<GameObject> spawnedAnimals = new List<GameObject>();
    
    // 对象池
    private const int INITIAL_POOL_SIZE = 10;
    
    // 缓存的等待对象
    private WaitForSeconds shortDelay;
    /// <summary>
    /// Created once in Awake and yielded by every round's coroutine, instead of allocating new
    /// waits each round.
    /// </summary>
    private WaitForSeconds mediumDelay;

    private void Awake()
    {
        // 单例初始化
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second manager destroys itself and returns before caching waits or touching audio,
            // leaving the first Instance in charge.
            Destroy(gameObject);
            return;
        }

        // 缓存等待对象
        shortDelay = new WaitForSeconds(0.3f);
        mediumDelay = new WaitForSeconds(0.5f);

        // 获取音频源
        InitializeAudioSource();
    }

    private void InitializeAudioSource()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        audioSource.playOnAwake = false;
        audioSource.volume = 0.7f; // 适中的音量
    }

    private void Start()
    {
        // 初始化游戏
        if (uiManager != null)
        {
            uiManager.ShowStartPanel(true);
            uiManager.ShowGamePanel(false);
        }
        else
        {
            Debug.LogError("未设置UIManager引用，请检查Inspector中的引用设置");
        }
    }

    private void OnDestroy()
    {
        // 清理单例
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 停止所有协程和调用
        CancelInvoke();
        // Stopping invokes and coroutines before ClearAnimals keeps a pending StartNewRound or
        // round coroutine from spawning again after the cleanup.
        StopAllCoroutines();
        
        // 清理对象
        ClearAnimals();
    }

    // 开始游戏
    public void StartGame()
    {
        isGameActive = true;
        uiManager.ShowStartPanel(false);
        uiManager.ShowGamePanel(true);
        StartNewRound();
    }

    // 开始新一轮游戏
    public void StartNewRound()
    {
        // 取消之前可能的StartNewRound调用
        CancelInvoke("StartNewRound");
        
        // 重置状态：新一轮的动物和图标就位前不接受选择
        isGameActive = false;
        
        // 清除之前的动物
        ClearAnimals();
        
        // 重置跷跷板
        if (seeSawController != null)
        {
            // ResetSeeSaw levels the beam at once and marks its child cache stale, so the next
            // tilt rebuilds the cache from the platforms' current children.
            seeSawController.ResetSeeSaw();
            // 等待重置完成后生成新动物
            StartCoroutine(StartNewRoundWithDelay());
        }
        else
        {
            // Without a seesaw no round starts and isGameActive stays false, so choices are
            // ignored.
            Debug.LogError("未设置SeeSawController引用，请检查Inspector中的引用设置");
        }
    }
    
    // 延迟开始新一轮
    private IEnumerator StartNewRoundWithDelay()
    {
        // 等待跷跷板重置完成
        yield return mediumDelay;
        
        // 生成随机动物类型和数量
        GenerateRandomAnimalTypes();
        // Types must be drawn before the icons are updated, and counts before spawning, because
        // both read these index and count fields.
        GenerateRandomAnimalCounts();
        
        // 更新动物图标 - 正确的顺序：左侧索引, 右侧索引
        uiManager.UpdateAnimalIcons(leftAnimalIndex, rightAnimalIndex);
        
        // 生成动物
        SpawnAnimals();
        
        // 短暂延迟后设置跷跷板倾斜
        yield return shortDelay;
        // Tilting only after spawning matters: TiltAnimation builds its child cache on this call,
        // so animals spawned later would not be kept aligned with their platform.
        SetSeeSawTilt();
        // The icons have switched by now, so a choice is judged against this round.
        isGameActive = true;
    }

    // 生成随机动物类型
    private void GenerateRandomAnimalTypes()
    {
        if (animalPrefabs == null || animalPrefabs.Length < 2)
        {
            Debug.LogError("动物预制体数组为空或数量不足，请检查Inspector中的设置");
            // With fewer than two prefabs the indices keep their previous values, and
            // ValidateAnimalPrefab later rejects any that are out of range.
            return;
        }
        
        leftAnimalIndex = Random.Range(0, animalPrefabs.Length);
        
        // 确保两边动物类型不同
        do
        {
            // Random.Range with ints excludes the upper bound, so indices run from 0 to Length -
            // 1; redrawing until they differ puts two distinct animals on the sides.
            rightAnimalIndex = Random.Range(0, animalPrefabs.Length);
        } while (rightAnimalIndex == leftAnimalIndex);
    }

    // 生成随机动物数量
    private void GenerateRandomAnimalCounts()
    {
        // Counts run from 1 to maxAnimalsPerSide inclusive. With the default 4, a left draw of 3
        // keeps redrawing the right until it lands on 1, 2 or 4, so one side is always heavier.
        leftAnimalCount = Random.Range(1, maxAnimalsPerSide + 1);
        
        // 确保两边动物数量不同
        do
        {
            rightAnimalCount = Random.Range(1, maxAnimalsPerSide + 1);
        } while (rightAnimalCount == leftAnimalCount);
    }

    // 生成动物
    private void SpawnAnimals()
    {
        // 验证组件
        if (!ValidateSpawnComponents())
        {
            return;
        }
        
        Transform leftParent = seeSawController.GetLeftPlatform();
        Transform rightParent = seeSawController.GetRightPlatform();
        
        // 生成左侧动物
        SpawnAnimalsOptimized(leftAnimalIndex, leftAnimalCount, leftParent, leftSpawnPoint.position, -1);
        
        // 生成右侧动物
        SpawnAnimalsOptimized(rightAnimalIndex, rightAnimalCount, rightParent, rightSpawnPoint.position, 1);
    }
    
    // 验证生成动物所需的组件
    private bool ValidateSpawnComponents()
    {
        if (seeSawController == null)
        {
            Debug.LogError("跷跷板控制器未设置，无法生成动物");
            return false;
        }
        
        Transform leftParent = seeSawController.GetLeftPlatform();
        Transform rightParent = seeSawController.GetRightPlatform();
        
        if (leftParent == null || rightParent == null)
        {
            Debug.LogError("跷跷板平台未设置，无法生成动物");
            return false;
        }
        
        if (leftSpawnPoint == null || rightSpawnPoint == null)
        {
            Debug.LogError("生成点未设置，无法生成动物");
            return false;
        }
        
        return true;
    }
    
    // 优化的动物生成方法 - 一次性生成所有动物
    private void SpawnAnimalsOptimized(int animalIndex, int count, Transform parent, Vector3 basePosition, int direction)
    {
        if (!ValidateAnimalPrefab(animalIndex) || parent == null)
        {
            return;
        }
        
        // Rows sit 0.5 above the spawn point and a further 0.8 above that, so the second row is
        // 1.3 above it.
        Vector3 firstRowPosition = basePosition + new Vector3(0, 0.5f, 0);
        Vector3 secondRowPosition = firstRowPosition + new Vector3(0, 0.8f, 0);
        
        // 计算在不同行排列的动物数量
        int firstRowCount = Mathf.Min(Mathf.Min(3, count), count); // 第一行最多3个
        // The first row holds up to three animals and the rest go to the second. With count 4 on
        // the left (direction -1) and the default spacing 0.8, the first row gets x offsets 0,
        // -0.8 and -1.6, and the single second-row animal gets -0.4.
        int secondRowCount = count - firstRowCount; // 剩余的放在第二行
        
        // 生成第一行动物
        SpawnAnimalRow(animalIndex, firstRowCount, parent, firstRowPosition, direction, 0);
        
        // 如果需要，生成第二行动物
        if (secondRowCount > 0)
        {
            SpawnAnimalRow(animalIndex, secondRowCount, parent, secondRowPosition, direction, 1);
        }
    }
    
    // 生成一行动物
    private void SpawnAnimalRow(int animalIndex, int count, Transform parent, Vector3 basePosition, int direction, int rowIndex)
    {
        for (int i = 0; i < count; i++)
        {
            // Animal i sits i spacings from the row start, toward negative x for the left side
            // (-1) and positive x for the right (+1). Second-row animals shift a further half
            // spacing so they fall between first-row ones.
            float xOffset = direction * animalsSpacing * i;
            // 为第二行添加额外的偏移量，使其在第一行之间
            if (rowIndex > 0)
            {
                xOffset += direction * animalsSpacing * 0.5f;
            }
            
            Vector3 position = basePosition + new Vector3(xOffset, 0, 0);
            CreateAnimal(animalIndex, position, parent);
        }
    }
    
    // 创建单个动物
    private void CreateAnimal(int animalIndex, Vector3 position, Transform parent)
    {
        GameObject animal = Instantiate(animalPrefabs[animalIndex], position, Quaternion.identity);
        
        if (animal == null)
        {
            Debug.LogError("动物实例化失败");
            return;
        }
        
        // 设置动物为平台的子对象
        SetupAnimalTransform(animal, parent);
        
        // 添加到动物列表
        spawnedAnimals.Add(animal);
    }
    
    // 设置动物的变换参数
    private void SetupAnimalTransform(GameObject animal, Transform parent)
    {
        // 保存原始尺寸
        Vector3 originalScale = animal.transform.localScale;
        
        // 设置父对象
        animal.transform.SetParent(parent, true);
        // 恢复原始尺寸，忽略父对象的缩放
        Vector3 parentLossyScale = parent.lossyScale;
        
        // 只在父对象缩放不为0时处理
        if (parentLossyScale.x != 0 && parentLossyScale.y != 0 && parentLossyScale.z != 0)
        {
            // Dividing the prefab's own scale by the parent's lossy scale keeps its world size.
            // For example, a prefab of scale 1 under a platform of lossy scale 2 gets local scale
            // 0.5. Passing true to SetParent likewise keeps the world position set by Instantiate.
            Vector3 newLocalScale = new Vector3(
                originalScale.x / parentLossyScale.x,
                originalScale.y / parentLossyScale.y,
                originalScale.z / parentLossyScale.z
            );
            animal.transform.localScale = newLocalScale;
        }
        
        // 重置旋转
        animal.transform.localRotation = Quaternion.identity;
    }
    
    // 验证动物预制体索引
    private bool ValidateAnimalPrefab(int animalIndex)
    {
        if (animalPrefabs == null || animalIndex < 0 || animalIndex >= animalPrefabs.Length)
        {
            Debug.LogError("动物预制体索引无效：" + animalIndex);
            return false;
        }
        return true;
    }

    // 设置跷跷板倾斜
    private void SetSeeSawTilt()
    {
        if (seeSawController == null)
        {
            Debug.LogError("跷跷板控制器未设置，无法设置倾斜");
            return;
        }
        
        // 根据动物数量设置跷跷板倾斜方向
        if (leftAnimalCount > rightAnimalCount)
        {
            seeSawController.TiltSeeSaw(1); // 左侧下沉（左侧动物更多）
        }
        else if (rightAnimalCount > leftAnimalCount)
        {
            seeSawController.TiltSeeSaw(-1); // 右侧下沉（右侧动物更多）
        }
        else
        {
            seeSawController.TiltSeeSaw(0); // 不倾斜（数量相同）
        }
    }

    // 清除所有动物
    private void ClearAnimals()
    {
        // Walks backward and skips entries already destroyed elsewhere, which Unity's overloaded
        // null comparison reports as null.
        for (int i = spawnedAnimals.Count - 1; i >= 0; i--)
        {
            if (spawnedAnimals[i] != null)
            {
                Destroy(spawnedAnimals[i]);
            }
        }
        
        spawnedAnimals.Clear();
    }

    // 玩家做出选择
    public void CheckPlayerChoice(int chosenAnimalIndex)
    {
        // This is cleared once a choice is judged, so taps during the 2 s feedback and the next
        // round's set-up are ignored until its animals and icons are in place.
        if (!isGameActive) return;

        // 判断哪边动物更多
        bool isLeftMore = leftAnimalCount > rightAnimalCount;
        // Since the two indices always differ, any index other than the left one counts as
        // choosing the right side.
        bool choseLeft = chosenAnimalIndex == leftAnimalIndex;
        // Correct means picking the heavier side: with left 3 and right 1, a left pick gives true
        // and a right pick gives false.
        bool playerChoseCorrect = (isLeftMore && choseLeft) || (!isLeftMore && !choseLeft);

        // 游戏结束，不再响应其他操作
        isGameActive = false;

        // 显示结果
        if (playerChoseCorrect)
        {
            // Both outcomes schedule StartNewRound after 2 s, and StartNewRound begins by
            // cancelling pending calls of itself, so only one next round starts.
            HandleCorrectAnswer();
        }
        else
        {
            HandleIncorrectAnswer();
        }
    }

    // 处理正确选择
    private void HandleCorrectAnswer()
    {
        // 播放成功音效
        PlaySuccessSound();
        
        // 显示对勾图片
        if (uiManager != null)
        {
            uiManager.ShowSuccessImage();
        }
        
        // 等待2秒后开始新一轮
        Invoke("StartNewRound", 2f);
    }
    
    // 处理错误选择
    private void HandleIncorrectAnswer()
    {
        // 播放失败音效
        PlayFailSound();
        
        // 显示红叉图片
        if (uiManager != null)
        {
            uiManager.ShowFailImage();
        }
        
        // 等待2秒后开始新一轮
        Invoke("StartNewRound", 2f);
    }
    
    // 播放成功音效
    private void PlaySuccessSound()
    {
        if (successSound != null && audioSource != null)
        {
            // Reassigning the clip and calling Play restarts the single shared source, so a new
            // sound cuts off one still playing.
            audioSource.clip = successSound;
            audioSource.Play();
        }
    }
    
    // 播放失败音效
    private void PlayFailSound()
    {
        if (failSound != null && audioSource != null)
        {
            audioSource.clip = failSound;
            audioSource.Play();
        }
    }
    
    // 退出场景时清理资源
    public void ExitScene()
    {
        // 停止所有协程和调用
        CancelInvoke();
        // The scene manager's cleanup also calls this, so it may run when no round is in progress;
        // ClearAnimals on an empty list does nothing.
        StopAllCoroutines();
        
        // 清理动物对象
        ClearAnimals();
        
        // 重置跷跷板
        if (seeSawController != null)
        {
            seeSawController.ResetSeeSaw();
        }
    }

    // 返回主菜单
    public void ReturnToMainMenu()
    {
        // Cleanup runs here first so that it also happens on the direct LoadScene path below,
        // where the scene manager is not involved.
        ExitScene();
        
        // 通过场景管理器返回主菜单
        if (KsSceneManager.Instance != null)
        {
            KsSceneManager.Instance.ReturnToMainMenu();
        }
        else
        {
            Debug.LogWarning("场景管理器实例不存在，无法返回主菜单");
            // 直接返回主菜单场景
            SceneManager.LoadScene("MainMenu");
        }
    }
}
