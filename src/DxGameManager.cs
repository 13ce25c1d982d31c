/*
 * Runs a pair-matching board. Each round deals 36 tiles in a 6 by 6 grid under animalParent, as 18
 * pairs of sprite types in shuffled order. The single static Instance receives tile clicks through
 * OnAnimalClicked and tracks one selected tile: two clicks on tiles of the same type destroy both,
 * and an empty board moves the game to Victory. SetGameState is the hub that everything passes
 * through. Menu shows the start panel, Playing rebuilds the board, and Victory runs a coroutine
 * that waits 1.5 seconds, raises currentLevel and starts play again. UI and sound calls go through
 * DxUIManager and DxAudioManager, and each call is skipped when that instance is null.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

public class DxGameManager : MonoBehaviour
{
    [Header("游戏配置")]
    public int currentLevel = 1;

    public float animalSize = 140f;

    private float baseAnimalSize; // animalSize as set: each level scales from it, not from the last level's size

    public float paddingX = 30f;

    public float paddingY = 30f;

    public Transform animalParent;

    public GameObject animalPrefab;

    [Header("动物图片资源")]
    public Sprite[] animalSprites;

    [Header("生成区域配置 - 移动设备优化")]
    public RectTransform gameArea;

    // 固定网格尺寸 - 减少布局计算
    private const int GRID_COLUMNS = 6;

    private const int GRID_ROWS = 6;

    private const int TOTAL_ANIMALS = 36; // GRID_COLUMNS * GRID_ROWS

    public enum GameState
    {
        Menu,

        Playing,

        Victory
    }

    /// <summary>
    /// Starts in Menu. HandleAndroidBackButton branches on this value, and OnAnimalClicked ignores
    /// every click unless it is Playing.
    /// </summary>
    private GameState currentState = GameState.Menu;

    // 预分配列表容量，避免频繁的内存分配
    private readonly List<DxAnimal> currentAnimals = new List<DxAnimal>(TOTAL_ANIMALS);

    private DxAnimal selectedAnimal = null;

    /// <summary>
    /// Counts the tiles still on the board. It is set to 36 when a board is dealt and lowered by 2
    /// for each match, and reaching 0 triggers victory.
    /// </summary>
    private int remainingAnimals = 0;

    // 移动端优化：添加返回键框架控制
    private bool canUseBackButton = true;

    // 单例实现
    public static DxGameManager Instance {
        get; private set;
    }

    /// <summary>
    /// A second manager destroys its own GameObject and returns before the mobile settings and the
    /// baseAnimalSize capture, so only the first instance runs them.
    /// </summary>
    private void Awake()
    {
        if (Instance == null) {
            Instance = this;
        }
        else {
            Destroy(gameObject);
            return;
        }

        // 移动端优化：设置目标帧率
        OptimizeForMobile();
        baseAnimalSize = animalSize;
    }

    private void Start()
    {
        SetGameState(GameState.Menu);
    }

    private void Update()
    {
        // 移动端优化：处理Android返回键
        HandleAndroidBackButton();
    }

    private void OptimizeForMobile()
    {
        // 设置目标帧率为60帧
        Application.targetFrameRate = 60;

        // 保持屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;

        // 设置质量级别为中等以平衡性能
        QualitySettings.SetQualityLevel(2, true); // Medium quality
    }

    /// <summary>
    /// Unity reports the Android back button as KeyCode.Escape. From play or victory it returns to
    /// the menu, and from the menu it quits the application.
    /// </summary>
    private void HandleAndroidBackButton()
    {
        // 移动端优化：处理Android返回键
        if (Application.platform == RuntimePlatform.Android && canUseBackButton) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                switch (currentState) {
                    case GameState.Playing:
                        BackToMenu();
                        break;
                    case GameState.Victory:
                        if (DxUIManager.Instance != null)
                            DxUIManager.Instance.HideVictoryPanel();
                        BackToMenu();
                        break;
                    case GameState.Menu:
                        Application.Quit();
                        break;
                }
            }
        }
    }

    /// <summary>
    /// Stores the new state before running its side effects, so StartGame and the victory coroutine
    /// already see it. Entering Playing again deals a new board each time.
    /// </summary>
    public void SetGameState(GameState newState)
    {
        currentState = newState;

        switch (currentState) {
            case GameState.Menu:
                if (DxUIManager.Instance != null) {
                    DxUIManager.Instance.ShowStartPanel();
                }

                // 移动端优化：菜单状态允许返回键
                canUseBackButton = true;
                break;

            case GameState.Playing:
                StartGame();

                // 移动端优化：游戏中允许返回键
                canUseBackButton = true;
                break;

            case GameState.Victory:
                // StartCoroutine runs ShowVictoryAndNextLevel up to its first yield before
                // returning, so the assignment below is applied after the coroutine's own setting
                // of canUseBackButton.
                StartCoroutine(ShowVictoryAndNextLevel());

                // 移动端优化：胜利状态允许返回键
                canUseBackButton = true;
                break;
        }
    }

    /// <summary>
    /// Restart and next level both come through here, so the previous board is torn down before a
    /// new one is dealt. The level label shows currentLevel at the moment of the call.
    /// </summary>
    public void StartGame()
    {
        ClearAnimals();

        if (DxUIManager.Instance != null) {
            DxUIManager.Instance.ShowGamePanel();
            DxUIManager.Instance.UpdateLevelText(currentLevel);
        }

        GenerateAnimals();
        selectedAnimal = null;

        // 移动端优化：触发垃圾回收以避免频繁回收
        System.GC.Collect();
    }

    /// <summary>
    /// Builds the type list as 18 pairs, shuffles it, then places tile i at row i / 6 and column i
    /// % 6. Types cycle through the sprites. With 10 sprites, pairs 0 to 9 use types 0 to 9 and
    /// pairs 10 to 17 reuse types 0 to 7, so every type appears an even number of times.
    /// </summary>
    private void GenerateAnimals()
    {
        // 预计算总数量
        int totalPairs = TOTAL_ANIMALS / 2;

        // 预先创建类型数组，减少List操作
        List<int> typeList = new List<int>(TOTAL_ANIMALS);
        for (int i = 0; i < totalPairs; i++) {
            int spriteIndex = i % animalSprites.Length;
            typeList.Add(spriteIndex);
            typeList.Add(spriteIndex);
        }

        // 优化的洗牌算法
        ShuffleList(typeList);

        // 移动端优化：使用更高效的布局计算方法
        CalculateMobileLayout(out float startX,
                              out float startY,
                              out float adjustedAnimalSize,
                              out float adjustedPaddingX,
                              out float adjustedPaddingY);

        // 生成动物 - 移动端优化：批量实例化
        for (int i = 0; i < TOTAL_ANIMALS; i++) {
            // Example: i = 14 gives row 2, column 2. Rows go downward because the row offset is
            // subtracted from startY.
            int row = i / GRID_COLUMNS;

            int col = i % GRID_COLUMNS;

            // 计算位置
            Vector3 pos = new Vector3(
                startX + col * (adjustedAnimalSize + adjustedPaddingX),
                startY - row * (adjustedAnimalSize + adjustedPaddingY),
                0);

            // 实例化动物
            GameObject animalObj = Instantiate(animalPrefab, animalParent);

            // When the prefab has no DxAnimal, the tile is left uninitialised and a null entry is
            // added to the list. ClearAnimals skips null entries.
            DxAnimal animal = animalObj.GetComponent<DxAnimal>();

            if (animal != null) {
                animal.Initialize(typeList[i], animalSprites[typeList[i]]);
            }

            // 设置位置
            RectTransform rect = animalObj.GetComponent<RectTransform>();
            if (rect != null) {
                rect.anchoredPosition = pos;
            }

            currentAnimals.Add(animal);
        }

        remainingAnimals = TOTAL_ANIMALS;
    }

    // 移动端优化：预计算布局参数
    private void CalculateMobileLayout(out float startX,
                                       out float startY,
                                       out float adjustedAnimalSize,
                                       out float adjustedPaddingX,
                                       out float adjustedPaddingY)
    {
        // Scales tile size and gaps by the smaller of width/1920 and height/1080, so the grid
        // keeps its proportions, and centres the grid on the anchored origin. Example: a 1920 by
        // 1080 area gives scale 1, size 140, gap 30 and total width 6*140 + 5*30 = 990. That makes
        // startX = -495 + 70 = -425, and the last column sits at +425.
        Rect areaRect = gameArea.rect;

        // 获取屏幕实际尺寸
        float screenWidth = areaRect.width;
        float screenHeight = areaRect.height;

        // 计算实际适配比例
        float baseWidth = 1920f; // 参考宽度
        float baseHeight = 1080f; // 参考高度

        // 计算基于实际屏幕尺寸的缩放因子
        float widthScale = screenWidth / baseWidth;
        float heightScale = screenHeight / baseHeight;

        // 使用最小缩放因子确保UI完整显示
        float scaleFactor = Mathf.Min(widthScale, heightScale);

        // 重新计算动物大小和间距
        adjustedAnimalSize = baseAnimalSize * scaleFactor;
        adjustedPaddingX = paddingX * scaleFactor;
        adjustedPaddingY = paddingY * scaleFactor;

        // 计算最小尺寸以适应小屏幕
        float minAnimalSize = 120f; // 最小动物尺寸
        // Below 120, the size is raised to 120 and the gaps are scaled by the same ratio. Example:
        // a 1600 by 900 area gives scale 0.833, size 116.7 and gap 25. The ratio 1.029 then makes
        // the size 120 and the gap about 25.7.
        if (adjustedAnimalSize < minAnimalSize) {
            float sizeRatio = minAnimalSize / adjustedAnimalSize;
            adjustedAnimalSize = minAnimalSize;
            adjustedPaddingX = adjustedPaddingX * sizeRatio;
            adjustedPaddingY = adjustedPaddingY * sizeRatio;
        }

        // 计算整个网格的总尺寸
        float totalWidth = GRID_COLUMNS * adjustedAnimalSize + (GRID_COLUMNS - 1) * adjustedPaddingX;
        float totalHeight = GRID_ROWS * adjustedAnimalSize + (GRID_ROWS - 1) * adjustedPaddingY;

        // 网格从左边向右生成
        startX = -totalWidth * 0.5f + adjustedAnimalSize * 0.5f;

        // 网格从上边向下生成
        startY = totalHeight * 0.5f - adjustedAnimalSize * 0.5f;

        // 更新animalSize以供后续使用
        animalSize = adjustedAnimalSize;
    }

    /// <summary>
    /// Walks from the end of the list, swapping each position with a random index from 0 to i
    /// inclusive. The int overload of Random.Range excludes its maximum, hence i + 1.
    /// </summary>
    private void ShuffleList<T>(List<T> list)
    {
        // Fisher-Yates洗牌算法，优化随机数生成
        for (int i = list.Count - 1; i > 0; i--) {
            int randomIndex = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }

    /// <summary>
    /// Clicking the selected tile deselects it, and a first click selects a tile. A second click on
    /// a different tile either removes the pair, when animalType matches, or moves the selection to
    /// the new tile.
    /// </summary>
    public void OnAnimalClicked(DxAnimal clickedAnimal)
    {
        if (clickedAnimal == null || currentState != GameState.Playing) {
            return;
        }

        // 如果点击的是已选中的animal，取消选择
        if (selectedAnimal == clickedAnimal) {
            selectedAnimal.SetSelected(false);
            selectedAnimal = null;
            return;
        }

        // 如果之前没有选中的animal，直接选中当前的
        if (selectedAnimal == null) {
            selectedAnimal = clickedAnimal;
            selectedAnimal.SetSelected(true);
            return;
        }

        // 如果已经有选中的animal，检查类型是否相同
        if (selectedAnimal.animalType == clickedAnimal.animalType) {
            OnMatchSuccess(selectedAnimal, clickedAnimal);
        }
        else {
            OnMatchFailed(selectedAnimal, clickedAnimal);
        }
    }

    /// <summary>
    /// Both tiles leave the list before being destroyed. Reaching zero calls SetGameState(Victory)
    /// from inside the click handler.
    /// </summary>
    private void OnMatchSuccess(DxAnimal animal1, DxAnimal animal2)
    {
        // 播放匹配成功音效
        if (DxAudioManager.Instance != null) {
            DxAudioManager.Instance.PlaySuccessSound();
        }

        // 从列表中移除
        currentAnimals.Remove(animal1);

        currentAnimals.Remove(animal2);

        // 销毁游戏对象
        Destroy(animal1.gameObject);

        Destroy(animal2.gameObject);

        remainingAnimals -= 2;

        selectedAnimal = null;

        // 检查胜利条件
        if (remainingAnimals <= 0) {
            SetGameState(GameState.Victory);
        }
    }

    /// <summary>
    /// No tile is removed on a mismatch. Only the highlight moves, so the second tile can then be
    /// tried against another.
    /// </summary>
    private void OnMatchFailed(DxAnimal animal1, DxAnimal animal2)
    {
        // 播放匹配失败音效
        if (DxAudioManager.Instance != null) {
            DxAudioManager.Instance.PlayErrorSound();
        }

        // 失败时取消第一个选中状态
        animal1.SetSelected(false);

        // 当前点击的成为新的选中对象
        selectedAnimal = animal2;

        selectedAnimal.SetSelected(true);
    }

    /// <summary>
    /// BackToMenu cancels this sequence with StopAllCoroutines, which keeps a pending level
    /// increment and new board from firing after the player has left.
    /// </summary>
    private IEnumerator ShowVictoryAndNextLevel()
    {
        // 移动端优化：在胜利状态下暂停返回键处理，直到胜利界面显示完成
        canUseBackButton = false;

        // 播放胜利音效
        if (DxAudioManager.Instance != null) {
            DxAudioManager.Instance.PlayVictorySound();
        }

        // 显示胜利界面
        if (DxUIManager.Instance != null) {
            DxUIManager.Instance.ShowVictoryPanel();
        }

        // 等待一段时间
        yield return new WaitForSeconds(1.5f);

        // 隐藏胜利界面
        if (DxUIManager.Instance != null) {
            DxUIManager.Instance.HideVictoryPanel();
        }

        // 进入下一关
        currentLevel++;
        // Re-entering Playing deals a fresh board through StartGame at the raised level.
        SetGameState(GameState.Playing);
    }

    /// <summary>
    /// Destroyed tiles compare equal to null under Unity's == overload, so the check skips entries
    /// that are already gone.
    /// </summary>
    private void ClearAnimals()
    {
        // 移动端优化：批量销毁操作
        foreach (DxAnimal animal in currentAnimals) {
            if (animal != null) {
                Destroy(animal.gameObject);
            }
        }

        // 清空引用列表
        currentAnimals.Clear();
        selectedAnimal = null;
    }

    /// <summary>
    /// Deals a newly shuffled board at the same currentLevel. The previous layout is not kept.
    /// </summary>
    public void RestartLevel()
    {
        SetGameState(GameState.Playing);
    }

    public void BackToMenu()
    {
        // Coroutines are stopped first so that a running victory sequence is cancelled before the
        // level is reset to 1.
        StopAllCoroutines();

        ClearAnimals();

        currentLevel = 1;

        SetGameState(GameState.Menu);
    }

    /// <summary>
    /// Clears the static Instance only when it points at this object, so destroying a duplicate
    /// leaves the live manager registered.
    /// </summary>
    private void OnDestroy()
    {
        if (Instance == this) {
            Instance = null;
        }

        // 清理内存
        currentAnimals.Clear();
        selectedAnimal = null;
    }
}
