/*
 * Runs a timed round (gameTime, 60 seconds by default) of matching the central animal to one of
 * four eggs, as a scene-wide singleton. StartGame or RestartGame switches to Playing, starts the
 * sibling ZpTimer and calls GenerateLevel. GenerateLevel picks the answer animal and slot, lays
 * out pink and wrong eggs by level band, and shows the level number. Egg clicks arrive through
 * OnEggClicked: a right answer raises currentLevel and builds the next level after one second,
 * while a wrong one only plays feedback. ZpTimer calls OnTimeUp to end the round, and the Android
 * back key or QuitGame returns to the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ZpGameManager : MonoBehaviour
{

    [Header("动物和蛋的精灵图片")]
    public Sprite[] animalSprites;
    public Sprite[] eggSprites;

    // 游戏状态
    public enum GameState
    {
        Menu,
        Playing,
        GameOver
    }

    [Header("游戏设置")]
    public float gameTime = 60f; // 1分钟
    /// <summary>
    /// Exclusive upper bound for Random.Range, so the default gives animal indexes 0 to 5.
    /// </summary>
    public int totalAnimals = 6; // 总动物数量
    /// <summary>
    /// Exclusive upper bound for drawing wrong egg indexes and the modulus in the fallback of
    /// GetRandomWrongEggIndex; the default 7 gives indexes 0 to 6.
    /// </summary>
    public int totalEggs = 7; // 总蛋数量
    /// <summary>
    /// Egg index passed to SetEgg for every pink decoy; GetRandomWrongEggIndex steers away from it.
    /// </summary>
    public int pinkEggIndex = 6; // 粉色蛋的索引

    [Header("游戏对象引用")]
    public GameObject animalDisplay; // 中央动物显示
    /// <summary>
    /// Only the first four entries are used; slot indexes 0 to 3 line up with correctEggPosition
    /// and pinkEggPositions.
    /// </summary>
    public GameObject[] eggPositions; // 四个蛋位置

    private GameState currentState = GameState.Menu;
    private int currentLevel = 1;
    private float remainingTime;
    /// <summary>
    /// Serves both as the animal sprite index and, through SetEgg, as the egg index of the right
    /// answer.
    /// </summary>
    private int correctAnimalIndex;
    /// <summary>
    /// Slot 0 to 3 that holds the right egg; pink decoys are never placed there.
    /// </summary>
    private int correctEggPosition;
    private Queue<GameObject> eggPool = new Queue<GameObject>();
    /// <summary>
    /// Slots that get the pink egg in levels 11 to 20; CalculatePinkEggPositions rebuilds it every
    /// level and leaves it empty otherwise.
    /// </summary>
    private List<int> pinkEggPositions; // 存储粉色蛋的位置

    [Header("移动端设置")]
    public bool enableAndroidBackKey = true; // 是否启用安卓返回键处理
    /// <summary>
    /// Window in seconds, compared against Time.time in HandleBackKeyInMenu.
    /// </summary>
    public float androidBackKeyDelay = 2f; // 两次按下返回键的间隔时间
    private float lastBackKeyTime = 0f; // 上次按下返回键的时间
    private bool isBackKeyPressed = false; // 是否正在按下返回键

    // 组件引用
    private ZpUIManager uiManager;
    private ZpTimer timer;
    private ZpAudioManager audioManager;
    private ZpAnimal animalScript;

    // 单例模式
    public static ZpGameManager Instance { get; private set; }

    /// <summary>
    /// The first instance claims Instance and a later copy destroys its own GameObject.
    /// CleanupGameManager only clears Instance when it equals this, so the copy's OnDestroy leaves
    /// the existing singleton registered.
    /// </summary>
    void Awake()
    {
        // 单例初始化
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// References are cached before InitializeGame because it needs uiManager to show the start
    /// panel. Start runs after every Awake, so sibling components already exist by then.
    /// </summary>
    void Start()
    {
        CacheComponentReferences();
        InitializeGame();
    }

    /// <summary>
    /// Back-key polling runs every frame, whatever the state.
    /// </summary>
    void Update()
    {
        HandleAndroidBackKey();
    }

    /// <summary>
    /// 缓存组件引用以提高性能
    /// </summary>
    private void CacheComponentReferences()
    {
        // 缓存组件引用
        uiManager = GetComponent<ZpUIManager>();
        // ZpUIManager, ZpTimer and ZpAudioManager are looked up on this same GameObject. Any that
        // is missing stays null, and every call site checks for that.
        timer = GetComponent<ZpTimer>();
        audioManager = GetComponent<ZpAudioManager>();

        // 缓存当前动物脚本引用
        if (animalDisplay != null)
        {
            // animalScript stays null when animalDisplay is unassigned or has no ZpAnimal, which
            // sends SetCentralAnimal to its SpriteRenderer route.
            animalScript = animalDisplay.GetComponent<ZpAnimal>();
        }
    }

    /// <summary>
    /// 处理安卓返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        // Back-key handling only runs on Android builds with enableAndroidBackKey on; elsewhere
        // Escape is ignored here.
        if (!enableAndroidBackKey || Application.platform != RuntimePlatform.Android)
            return;

        // 检测Esc键（安卓返回键）
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Time.time is captured once here and only used by the menu branch.
            float currentTime = Time.time;

            // 根据当前游戏状态处理返回键
            switch (currentState)
            {
                case GameState.Menu:
                    HandleBackKeyInMenu(currentTime);
                    break;
                case GameState.Playing:
                    HandleBackKeyInGame();
                    break;
                case GameState.GameOver:
                    QuitGame();
                    break;
            }
        }
    }

    /// <summary>
    /// 在菜单状态下处理返回键
    /// </summary>
    private void HandleBackKeyInMenu(float currentTime)
    {
        // A press at least androidBackKeyDelay seconds after the recorded one stamps a new time
        // and logs the prompt; a press inside the window does nothing here. With the default 2 s
        // and lastBackKeyTime starting at 0, a press at 1.5 s logs nothing, and one at 3.0 s logs
        // and records 3.0.
        if (!(currentTime - lastBackKeyTime < androidBackKeyDelay))
        {
            // 第一次按下，记录时间并显示提示
            lastBackKeyTime = currentTime;

            // 显示确认退出提示
            if (uiManager != null)
            {
                // The prompt is only logged, and only when a UI manager exists; no panel is shown.
                Debug.Log("再按一次返回键退出游戏");
            }
        }
    }

    /// <summary>
    /// 在游戏进行中处理返回键
    /// </summary>
    private void HandleBackKeyInGame()
    {
        // 游戏中按返回键，暂停游戏并返回主菜单
        if (timer != null)
        {
            // QuitGame follows right away and stops the timer outright.
            timer.PauseTimer();
        }

        // 返回主菜单而不是直接退出
        QuitGame();
    }

    /// <summary>
    /// 初始化游戏
    /// </summary>
    private void InitializeGame()
    {
        // Puts the manager in Menu at level 1 without starting the timer; play begins only through
        // StartGame.
        currentState = GameState.Menu;
        currentLevel = 1;
        remainingTime = gameTime;

        // 确保pinkEggPositions已初始化
        if (pinkEggPositions == null)
        {
            // Created here so CalculatePinkEggPositions can clear it without a null check.
            pinkEggPositions = new List<int>();
        }

        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        Debug.Log($"[ZpGameManager] 开始游戏");

        // State must be Playing before GenerateLevel runs, since GenerateLevel returns at once
        // otherwise.
        currentState = GameState.Playing;
        currentLevel = 1;
        remainingTime = gameTime;

        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }

        if (timer != null)
        {
            timer.StartTimer(gameTime);
        }

        // 直接开始关卡，不随机化位置
        GenerateLevel();

        Debug.Log($"[ZpGameManager] 游戏开始完成，当前状态: {currentState}");
    }

    /// <summary>
    /// 生成关卡
    /// </summary>
    private void GenerateLevel()
    {
        // This guard also covers the delayed call from NextLevelDelay. If time ran out or the
        // player went to the menu during the one-second wait, no new level is built.
        if (currentState != GameState.Playing) return;

        // 根据关卡选择不同的动物
        correctAnimalIndex = Random.Range(0, totalAnimals);

        // 设置中央动物
        SetCentralAnimal();

        // 随机选择正确的蛋位置
        correctEggPosition = Random.Range(0, 4);

        // 计算粉色蛋的位置（关卡11-20）
        CalculatePinkEggPositions();

        // 根据关卡设置蛋
        SetEggsByLevel();

        // 更新UI
        if (uiManager != null)
        {
            // Receives currentLevel, which OnCorrectAnswer has already raised before the delayed
            // call.
            uiManager.UpdateLevelText(currentLevel);
        }
    }

    /// <summary>
    /// 设置中央动物
    /// </summary>
    private void SetCentralAnimal()
    {
        // 优先使用ZpAnimal脚本
        if (animalScript != null && animalSprites != null && animalSprites.Length > correctAnimalIndex)
        {
            // Preferred route: the sprite is handed to ZpAnimal.
            animalScript.SetAnimal(animalSprites[correctAnimalIndex]);
        }
        else if (animalDisplay != null)
        {
            // 备用方案：直接设置SpriteRenderer
            SpriteRenderer renderer = animalDisplay.GetComponent<SpriteRenderer>();
            // Same bounds check as the branch above, so an out-of-range index leaves the current
            // sprite untouched on either route.
            if (renderer != null && animalSprites != null && animalSprites.Length > correctAnimalIndex)
            {
                renderer.sprite = animalSprites[correctAnimalIndex];
            }
        }
    }

    /// <summary>
    /// 计算粉色蛋的位置
    /// </summary>
    private void CalculatePinkEggPositions()
    {
        // Cleared every level, so the list stays empty outside levels 11 to 20. This must run
        // after correctEggPosition is drawn, because that slot is excluded below.
        pinkEggPositions.Clear();

        // 如果是关卡11-20，随机排列2个粉色蛋的位置（不能在正确位置）
        if (currentLevel > 10 && currentLevel <= 20)
        {
            // Example: with correctEggPosition 2 the candidates are 0, 1 and 3. Two draws without
            // replacement might give 3 and 0, leaving slot 1 for a normal wrong egg.
            List<int> availablePositions = new List<int>();
            for (int i = 0; i < 4; i++)
            {
                if (i != correctEggPosition)
                {
                    availablePositions.Add(i);
                }
            }

            // 随机选择2个可用位置作为粉色蛋的位置
            for (int i = 0; i < 2 && availablePositions.Count > 0; i++)
            {
                int randomIndex = Random.Range(0, availablePositions.Count);
                pinkEggPositions.Add(availablePositions[randomIndex]);
                availablePositions.RemoveAt(randomIndex);
            }
        }
    }

    /// <summary>
    /// 根据关卡设置蛋
    /// </summary>
    private void SetEggsByLevel()
    {
        // 确保eggPositions数组不为null
        if (eggPositions == null) return;

        // 确保我们能获取到正确的四个位置
        for (int i = 0; i < 4 && i < eggPositions.Length; i++)
        {
            // Null slots, or slots without ZpEgg, are skipped and keep whatever they showed
            // before.
            if (eggPositions[i] != null)
            {
                // 获取蛋组件
                ZpEgg eggScript = eggPositions[i].GetComponent<ZpEgg>();
                if (eggScript != null)
                {
                    // 如果是正确位置，设置正确动物
                    if (i == correctEggPosition)
                    {
                        // The right egg uses correctAnimalIndex as its egg index, tying egg
                        // numbering to animal sprite numbering.
                        eggScript.SetEgg(correctAnimalIndex, true);
                    }
                    else
                    {
                        // 根据关卡类型设置错误蛋
                        int wrongEggIndex = GetWrongEggIndex(i);
                        eggScript.SetEgg(wrongEggIndex, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// 根据关卡类型获取错误蛋的索引
    /// </summary>
    private int GetWrongEggIndex(int position)
    {
        // 1-10题：错误位置都放粉色蛋
        if (currentLevel <= 10)
        {
            // Levels 1 to 10: all three wrong slots are pink, so the answer is the only non-pink
            // egg.
            return pinkEggIndex;
        }
        // 11-20题：2个蛋粉色，其余为正常错误蛋
        else if (currentLevel <= 20)
        {
            // 如果是粉色蛋位置，返回粉色蛋索引
            if (pinkEggPositions != null && pinkEggPositions.Contains(position))
            {
                return pinkEggIndex;
            }
            // 否则返回一个正常的错误蛋（不等于正确答案，也不等于粉色蛋）
            return GetRandomWrongEggIndex();
        }
        // 21及以上：随机生成错误蛋
        else
        {
            // From level 21 on, all three wrong slots get random eggs that are neither the answer
            // nor pink, and these can repeat each other.
            return GetRandomWrongEggIndex();
        }
    }

    /// <summary>
    /// 获取随机的错误蛋索引
    /// </summary>
    private int GetRandomWrongEggIndex()
    {
        // Rejection sampling: draw from 0 to totalEggs-1 and redraw while the draw hits the answer
        // or the pink egg. With the defaults, 5 of the 7 values are accepted.
        int eggIndex;
        int attempts = 0;

        do
        {
            eggIndex = Random.Range(0, totalEggs);
            attempts++;

            // 避免无限循环，最多尝试10次
            if (attempts >= 10)
            {
                // 如果实在找不到，就选择一个不等于正确答案的蛋
                eggIndex = (correctAnimalIndex + 1) % totalEggs;

                // 如果这个蛋不是粉色蛋，就返回它
                // 如果是粉色蛋，就选择下一个
                if (eggIndex == pinkEggIndex)
                {
                    // Example of the fallback: correctAnimalIndex 5, totalEggs 7 and pinkEggIndex
                    // 6 give (5+1)%7 = 6, which is pink, so it moves on to (6+1)%7 = 0.
                    eggIndex = (eggIndex + 1) % totalEggs;
                }

                // break leaves the loop without re-checking the while condition, so the fallback
                // value is returned as it is.
                break;
            }
        }
        // 确保生成的蛋既不是正确动物的蛋，也不是粉色蛋
        while (eggIndex == correctAnimalIndex || eggIndex == pinkEggIndex);

        return eggIndex;
    }

    /// <summary>
    /// 蛋被点击
    /// </summary>
    public void OnEggClicked(bool isCorrect)
    {
        Debug.Log($"[ZpGameManager] 收到蛋点击事件 - 正确: {isCorrect}, 当前状态: {currentState}");

        // Clicks outside Playing, such as after time up or from the menu, are logged and dropped.
        if (currentState != GameState.Playing)
        {
            Debug.LogWarning($"[ZpGameManager] 游戏状态不是Playing，忽略点击");
            return;
        }

        if (isCorrect)
        {
            Debug.Log("[ZpGameManager] 答对了！");
            OnCorrectAnswer();
        }
        else
        {
            Debug.Log("[ZpGameManager] 答错了！");
            OnWrongAnswer();
        }
    }

    /// <summary>
    /// 答对了
    /// </summary>
    private void OnCorrectAnswer()
    {
        // Raised before the delay, so the level number shown next, and the count later reported by
        // OnTimeUp, already include this answer.
        currentLevel++;

        // 播放正确音效
        if (audioManager != null)
        {
            audioManager.PlayCorrectSound();
        }

        // 直接切换动物图片（移除蛋的动画）
        if (eggPositions != null && correctEggPosition < eggPositions.Length && eggPositions[correctEggPosition] != null)
        {
            // Reveals the animal in the right egg at once; the egg layout stays until
            // NextLevelDelay regenerates it.
            ZpEgg eggScript = eggPositions[correctEggPosition].GetComponent<ZpEgg>();
            if (eggScript != null)
            {
                eggScript.ShowAnimal(); // 直接显示动物
            }
        }

        // 延时进入下一关
        StartCoroutine(NextLevelDelay());
    }

    /// <summary>
    /// 答错了
    /// </summary>
    private void OnWrongAnswer()
    {
        // 播放错误音效
        if (audioManager != null)
        {
            // A wrong answer costs only feedback: level and time are unchanged, and the player may
            // pick again.
            audioManager.PlayWrongSound();
        }

        // 显示错误提示
        if (uiManager != null)
        {
            uiManager.ShowErrorMessage();
        }

        Debug.Log("答错了！请重新选择。");
    }

    /// <summary>
    /// 延迟进入下一关
    /// </summary>
    private IEnumerator NextLevelDelay()
    {
        // The one-second pause keeps the revealed animal on screen; StopAllCoroutines in
        // CleanupGameManager cancels a pending wait.
        yield return new WaitForSeconds(1.0f);
        GenerateLevel();
    }

    /// <summary>
    /// 时间到
    /// </summary>
    public void OnTimeUp()
    {
        // Set before the panel is shown, so later egg clicks are ignored and the back key quits to
        // the menu.
        currentState = GameState.GameOver;

        if (uiManager != null)
        {
            // currentLevel starts at 1 and grows by one per right answer, so currentLevel - 1 is
            // the number solved; reaching level 6 reports 5.
            uiManager.ShowGameOverPanel(currentLevel - 1);
        }
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // Same reset as StartGame, but without the log and with the timer started before the game
        // panel is shown. GenerateLevel again comes last, after the state is Playing.
        currentLevel = 1;
        remainingTime = gameTime;
        currentState = GameState.Playing;

        if (timer != null)
        {
            timer.StartTimer(gameTime);
        }

        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
        }

        GenerateLevel();
    }

    /// <summary>
    /// 退出游戏
    /// </summary>
    public void QuitGame()
    {
        // Returning to Menu makes GenerateLevel and OnEggClicked ignore any pending or late calls.
        currentState = GameState.Menu;

        if (timer != null)
        {
            timer.StopTimer();
        }

        if (uiManager != null)
        {
            uiManager.ShowStartPanel();
        }
    }

    /// <summary>
    /// 清理游戏管理器资源
    /// </summary>
    public void CleanupGameManager()
    {
        // 停止所有协程
        if (timer != null)
        {
            timer.StopTimer();
        }

        // Also cancels a pending NextLevelDelay, so no level is generated after cleanup.
        StopAllCoroutines();

        // 清理对象池
        if (eggPool != null)
        {
            eggPool.Clear();
        }

        // 清理列表
        if (pinkEggPositions != null)
        {
            pinkEggPositions.Clear();
        }

        // 重置单例
        if (Instance == this)
        {
            // Clearing Instance lets a ZpGameManager in a reloaded scene claim the singleton in
            // its Awake.
            Instance = null;
        }

        Debug.Log("GameManager已清理完成");
    }

    void OnDestroy()
    {
        // Cleanup can run twice here when ZpSceneCleanup called it first; each of its steps only
        // stops, clears or nulls.
        CleanupGameManager();
    }

    /// <summary>
    /// 获取当前游戏状态
    /// </summary>
    public GameState CurrentState
    {
        // ZpTimer reads this to decide whether to resume when the app comes back to the
        // foreground.
        get { return currentState; }
    }

    /// <summary>
    /// 获取当前关卡
    /// </summary>
    public int CurrentLevel
    {
        get { return currentLevel; }
    }

    /// <summary>
    /// 获取剩余时间
    /// </summary>
    public float RemainingTime
    {
        // Reports the value set from gameTime at start; ZpTimer holds the live countdown.
        get { return remainingTime; }
    }
}
