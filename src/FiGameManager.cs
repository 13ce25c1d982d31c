/*
 * Runs one find-the-picture round after another. StartGame works out the level's difficulty from
 * currentLevel and picks a target sprite. It then starts a coroutine that shows the task for two
 * seconds and spawns FiPicture instances at spaced random positions inside pictureArea, some of
 * which carry the target sprite. Each target picture reports back through OnCorrectPictureClick,
 * which counts remainingCount down; reaching zero calls GameOver(true), which raises the level
 * and, after victoryShowTime, starts the next round. Update runs the countdown only while
 * isPlaying is set. A timeout or Escape during play shows the fail panel, where the restart button
 * replays the same level.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// 【Find Images】游戏管理器
/// 1. 按关卡动态计算图片大小、数量与目标数量
/// 2. 使用全局最小间距随机摆放图片，减少重叠
/// 3. 安卓返回键处理与资源回收
/// </summary>
public class FiGameManager : MonoBehaviour
{
    //====================== UI元素绑定 ======================
    [Header("UI元素")]
    public Button startButton;
    public TextMeshProUGUI taskText;
    public Image targetImage;
    public Text timerText;
    public TextMeshProUGUI remainingText;
    public Image remainingImage;
    public GameObject pictureArea;
    public GameObject completeImage;
    public Text levelText;
    public Button restartButton;

    //====================== 面板切换 ======================
    [Header("游戏面板")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject failPanel;

    //====================== 音效配置 ======================
    [Header("音效设置")]
    public AudioSource audioSource;
    public AudioClip victorySound;
    public AudioClip failSound;
    public AudioClip nextLevelSound;

    //====================== 基础数值 ======================
    [Header("游戏设置")]
    public int targetCount = 3;
    /// <summary>
    /// Length of each round in seconds; StartGame copies it into currentTime every round, including
    /// retries.
    /// </summary>
    public float gameTime = 120f;
    public float victoryShowTime = 1f;
    /// <summary>
    /// Counts down from gameTime in UpdateTimer; a round ends as failed when it reaches zero.
    /// </summary>
    private float currentTime;
    private int remainingCount;
    /// <summary>
    /// True only between the end of the intro coroutine and GameOver or PauseGame, so the timer
    /// never runs during the two-second task display.
    /// </summary>
    private bool isPlaying;
    /// <summary>
    /// Starts at 1 and only increases on a win, so a failed round is retried at the same
    /// difficulty.
    /// </summary>
    private int currentLevel = 1;

    //====================== 安卓移动端优化配置 ======================
    [Header("安卓移动端适配")]
    public float mobileTouchAreaScale = 1.2f;
    public bool enableBackKeyExit = true;

    //====================== 关卡难度配置 ======================
    [Header("难度设置")]
    public float initialPictureSize = 168f;
    public float minPictureSize = 112f;
    public int initialTotalPictures = 12;
    public int maxTotalPictures = 20;
    public int initialTargetCount = 3;
    public int maxTargetCount = 6;
    /// <summary>
    /// Each level past the first shrinks pictures by this amount, adds two pictures and one target,
    /// within minPictureSize, maxTotalPictures and maxTargetCount; at level 4 with the defaults
    /// that gives size max(168-33,112)=135, pictures min(12+6,20)=18, targets min(3+3,6)=6.
    /// </summary>
    public float sizeShrinkRate = 11f;
    /// <summary>
    /// Smallest distance between picture centers that GetRandomPosition tries to keep; after 50
    /// failed tries a closer position is accepted anyway.
    /// </summary>
    public float minSpacing = 84f;

    //====================== 图片配置 ======================
    [Header("图片设置")]
    public FiPicture picturePrefab;
    public Sprite[] pictureSprites;
    private float currentPictureSize;
    private int currentTotalPictures;
    /// <summary>
    /// Index into pictureSprites chosen once per round and shared by the target image, the
    /// remaining image and every target picture.
    /// </summary>
    private int targetSpriteIndex;

    //====================== 内部缓存变量 ======================
    private List<FiPicture> spawnedPictures = new List<FiPicture>();
    /// <summary>
    /// Centers already placed this round; each new candidate position is checked against all of
    /// them.
    /// </summary>
    private List<Vector2> usedPositions = new List<Vector2>();
    /// <summary>
    /// Handle to the running intro coroutine, nulled when it finishes, so StartGame can stop an
    /// intro that is still pending.
    /// </summary>
    private Coroutine gameTaskCoroutine;
    private RectTransform pictureAreaRect;
    /// <summary>
    /// One cached two-second wait reused by every round's intro instead of allocating a new one
    /// each time.
    /// </summary>
    private WaitForSeconds taskWaitTime;
    /// <summary>
    /// Set at the end of Start; until then StartGame returns immediately.
    /// </summary>
    private bool isInitialized = false;
    // 移动端防误触控制
    private bool canUseBackKey = true;

    //====================== 核心初始化 ======================
    private void Start()
    {
        // The picture area rect and the wait object must exist before any round can start, so they
        // are cached first.
        InitializeCachedObjects();
        InitializeGameSettings();
        InitializeUI();
        AddButtonListeners();
        
        if (completeImage != null)
        {
            completeImage.SetActive(false);
        }

        ShowStartPanel();
        isInitialized = true;
    }

    /// <summary>
    /// 初始化缓存对象
    /// </summary>
    private void InitializeCachedObjects()
    {
        if (pictureArea != null)
        {
            pictureAreaRect = pictureArea.GetComponent<RectTransform>();
        }
        
        taskWaitTime = new WaitForSeconds(2f);
    }
    
    /// <summary>
    /// 初始化游戏设置
    /// </summary>
    private void InitializeGameSettings()
    {
        currentPictureSize = initialPictureSize;
        currentTotalPictures = initialTotalPictures;
        // Copies the level-1 values so the fields hold sensible numbers before the first
        // CalculateLevelDifficulty call.
        targetCount = initialTargetCount;
    }
    
    /// <summary>
    /// 添加按钮监听器
    /// </summary>
    private void AddButtonListeners()
    {
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.AddListener(RestartCurrentLevel);
        }
    }

    //====================== 移动端优化 ======================
    private void Update()
    {
        // The timer advances only during live play, but the back key is polled every frame
        // whatever the state.
        if (isPlaying)
        {
            UpdateTimer();
        }
        
        HandleAndroidBackKey();
    }
    
    /// <summary>
    /// 处理安卓返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        // canUseBackKey is cleared while a round is being set up and during the half-second delay
        // after a pause.
        if (!enableBackKeyExit || !canUseBackKey)
            return;

        // Unity's legacy input reports the Android back button as Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackKeyPressed();
        }
    }
    
    /// <summary>
    /// 处理返回键按下逻辑
    /// </summary>
    private void HandleBackKeyPressed()
    {
        // Escape during play ends the round as a failure, on the fail panel it returns to the
        // start panel, and in any other state it is ignored.
        if (isPlaying)
        {
            // 游戏中返回：中断游戏
            PauseGame();
        }
        else if (failPanel != null && failPanel.activeInHierarchy)
        {
            // 失败界面返回：回到开始界面
            ShowStartPanel();
        }
    }
    
    /// <summary>
    /// 暂停游戏（移动端防误触）
    /// </summary>
    private void PauseGame()
    {
        isPlaying = false;
        canUseBackKey = false; // 暂时禁用返回键，防止重复触发
        ShowFailPanel();
        
        // 延迟开启返回键，防止误触
        Invoke(nameof(EnableBackKey), 0.5f);
    }
    
    /// <summary>
    /// 启用返回键
    /// </summary>
    private void EnableBackKey()
    {
        // Scheduled by PauseGame through Invoke; CancelInvoke in CleanupResources drops it if it
        // is still pending.
        canUseBackKey = true;
    }

    //====================== 资源回收 ======================
    private void OnDestroy()
    {
        // Unity calls this when the object is destroyed, so coroutines, delayed calls, listeners
        // and spawned pictures do not outlive the manager.
        CleanupResources();
    }
    
    /// <summary>
    /// 清理所有资源
    /// </summary>
    public void CleanupResources()
    {
        // 停止游戏流程协程
        if (gameTaskCoroutine != null)
        {
            // Clears the stored handle as well as stopping the coroutine, so no stale reference is
            // left for StartGame to stop later.
            StopCoroutine(gameTaskCoroutine);
            gameTaskCoroutine = null;
        }
        
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消所有延迟调用
        CancelInvoke();
        
        // 移除按钮监听器
        RemoveButtonListeners();
        
        // 销毁所有生成的图片
        DestroyAllPictures();
    }
    
    /// <summary>
    /// 移除按钮监听器
    /// </summary>
    private void RemoveButtonListeners()
    {
        if (startButton != null)
        {
            // RemoveListener matches the same method group passed to AddListener, so this undoes
            // exactly the registration made in AddButtonListeners.
            startButton.onClick.RemoveListener(StartGame);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveListener(RestartCurrentLevel);
        }
    }
    
    /// <summary>
    /// 销毁所有图片
    /// </summary>
    private void DestroyAllPictures()
    {
        // 安全销毁所有生成的图片
        for (int i = spawnedPictures.Count - 1; i >= 0; i--)
        {
            // Unity's overloaded null check skips pictures that are already destroyed, such as
            // targets that remove themselves after their click animation.
            if (spawnedPictures[i] != null)
            {
                Destroy(spawnedPictures[i].gameObject);
            }
        }
        
        // Both lists are cleared together so that picture positions from one round never constrain
        // the next.
        spawnedPictures.Clear();
        usedPositions.Clear();
    }
    
    /// <summary>
    /// 播放音效
    /// </summary>
    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            // A single shared source is reused, so a new clip cuts off whatever was still playing.
            audioSource.clip = clip;
            audioSource.Play();
        }
    }

    //====================== 面板控制 ======================
    /// <summary>
    /// 显示开始面板
    /// </summary>
    private void ShowStartPanel()
    {
        // Each Show method turns on exactly one of the three panels and turns off the other two.
        if (startPanel != null) startPanel.SetActive(true);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (failPanel != null) failPanel.SetActive(false);
        isPlaying = false;
        canUseBackKey = true;
    }
    
    /// <summary>
    /// 显示游戏面板
    /// </summary>
    private void ShowGamePanel()
    {
        // This does not set isPlaying; the intro coroutine does that after the pictures exist.
        if (startPanel != null) startPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(true);
        if (failPanel != null) failPanel.SetActive(false);
        canUseBackKey = true;
    }
    
    /// <summary>
    /// 显示失败面板
    /// </summary>
    private void ShowFailPanel()
    {
        if (startPanel != null) startPanel.SetActive(false);
        if (gamePanel != null) gamePanel.SetActive(false);
        if (failPanel != null) failPanel.SetActive(true);
        
        // Playing the fail sound here means both the timeout and the back-key path produce it.
        PlaySound(failSound);
        canUseBackKey = true;
    }
    
    /// <summary>
    /// 计算关卡难度
    /// </summary>
    private void CalculateLevelDifficulty()
    {
        // 关卡越高图片越小，越难点中
        currentPictureSize = Mathf.Max(
            initialPictureSize - (currentLevel - 1) * sizeShrinkRate,
            minPictureSize
        );

        // 关卡越高图片越多
        currentTotalPictures = Mathf.Min(
            initialTotalPictures + (currentLevel - 1) * 2,
            maxTotalPictures
        );

        // 关卡越高目标越多
        targetCount = Mathf.Min(
            initialTargetCount + (currentLevel - 1),
            maxTargetCount
        );
    }

    //====================== 游戏核心流程 ======================
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // Ignores clicks that arrive before Start has finished setting things up.
        if (!isInitialized) return;

        // 保险清理协程
        if (gameTaskCoroutine != null)
        {
            // Without this, a pending intro from an earlier call could spawn a second set of
            // pictures for the new round.
            StopCoroutine(gameTaskCoroutine);
        }

        // 清空当前图片
        DestroyAllPictures();

        isPlaying = false;
        // Time is reset on every start, while currentLevel keeps whatever GameOver left in it.
        currentTime = gameTime;
        canUseBackKey = false; // 游戏开始时禁用返回键

        // 计算当前关卡难度
        CalculateLevelDifficulty();

        // 更新关卡显示
        if (levelText != null)
        {
            levelText.text = $"第 {currentLevel} 关";
            levelText.gameObject.SetActive(true);
        }

        // 初始化任务
        remainingCount = targetCount;
        // The integer Random.Range excludes its upper bound, so any valid index can be chosen;
        // pictureSprites must not be empty, because the index is read from it right below.
        targetSpriteIndex = Random.Range(0, pictureSprites.Length);

        // 显示目标图片
        if (targetImage != null)
        {
            targetImage.sprite = pictureSprites[targetSpriteIndex];
            targetImage.gameObject.SetActive(true);
        }

        // 显示剩余图片
        if (remainingImage != null)
        {
            // The remaining counter shows the same sprite as the target so the player sees what is
            // still to be found.
            remainingImage.sprite = pictureSprites[targetSpriteIndex];
        }

        // 设置任务文字
        if (taskText != null)
        {
            // The count shown is this round's targetCount as computed by CalculateLevelDifficulty.
            taskText.text = $"请找出{targetCount}个";
        }

        if (remainingText != null)
        {
            remainingText.text = $"还剩余{remainingCount}个";
        }

        // 显示游戏面板
        ShowGamePanel();
        
        // 启动游戏流程（等待后生成图片）
        gameTaskCoroutine = StartCoroutine(ShowTaskAndStartGame());
    }

    /// <summary>
    /// 显示任务并启动游戏
    /// </summary>
    private IEnumerator ShowTaskAndStartGame()
    {
        // 显示任务文字（需要激活父物体才能显示文字）
        if (taskText != null && taskText.transform.parent != null)
        {
            // The text's parent object is toggled, not the text itself, so whatever it groups
            // shows and hides along with it.
            taskText.transform.parent.gameObject.SetActive(true);
        }
        
        // 隐藏图片、倒计时和剩余数量
        if (pictureArea != null) pictureArea.SetActive(false);
        if (timerText != null) timerText.gameObject.SetActive(false);
        if (remainingText != null && remainingText.transform.parent != null)
        {
            remainingText.transform.parent.gameObject.SetActive(false);
        }

        // 等待2秒
        yield return taskWaitTime;

        // 隐藏任务文字
        if (taskText != null && taskText.transform.parent != null)
        {
            // After the wait, the task display gives way to the play UI.
            taskText.transform.parent.gameObject.SetActive(false);
        }
        
        // 显示图片、倒计时和剩余数量
        if (pictureArea != null) pictureArea.SetActive(true);
        if (timerText != null) timerText.gameObject.SetActive(true);
        if (remainingText != null && remainingText.transform.parent != null)
        {
            remainingText.transform.parent.gameObject.SetActive(true);
        }

        // 生成图片
        GeneratePictures();

        // The round becomes live only now, so the countdown starts after the intro and after the
        // pictures are generated.
        isPlaying = true;
        canUseBackKey = true; // 游戏开始后启用返回键
        // A null handle tells StartGame that no intro is pending.
        gameTaskCoroutine = null;
    }

    /// <summary>
    /// 更新计时器
    /// </summary>
    private void UpdateTimer()
    {
        // Frame time is subtracted each Update while playing.
        currentTime -= Time.deltaTime;
        if (currentTime <= 0)
        {
            // Clamped so the value never goes negative; GameOver sets isPlaying to false, so this
            // method is not called again until the next round.
            currentTime = 0;
            GameOver(false);
            return;
        }

        // For example, currentTime 65.4 gives minutes 1 and seconds 5, shown as "1:05" because
        // seconds are padded to two digits.
        int minutes = Mathf.FloorToInt(currentTime / 60);
        int seconds = Mathf.FloorToInt(currentTime % 60);
        if (timerText != null)
        {
            timerText.text = $"{minutes}:{seconds:00}";
        }
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    /// <param name="success">是否成功</param>
    private void GameOver(bool success = false)
    {
        // Both outcomes stop the timer and leave the pictures in place until the next StartGame
        // clears them.
        isPlaying = false;
        canUseBackKey = true;

        // On a win the level is raised at once, and HideCompleteImage later calls StartGame, which
        // reads the new level.
        if (success)
        {
            // 成功处理
            PlaySound(victorySound);
            
            // 显示完成图片
            if (completeImage != null)
            {
                completeImage.SetActive(true);
            }
            
            // 延迟后切换到下一关
            Invoke(nameof(HideCompleteImage), victoryShowTime);
            
            // 增加关卡
            currentLevel++;
        }
        else
        {
            // 失败处理
            ShowFailPanel();
        }
    }
    
    /// <summary>
    /// 隐藏完成图片
    /// </summary>
    private void HideCompleteImage()
    {
        // Runs through Invoke victoryShowTime seconds after a win; StartGame then removes the old
        // pictures and builds the next level.
        if (completeImage != null)
        {
            completeImage.SetActive(false);
        }
        
        // 播放下一关音效
        PlaySound(nextLevelSound);

        // 进入下一关
        StartGame();
    }

    //====================== 图片生成 ======================
    /// <summary>
    /// 生成图片
    /// </summary>
    private void GeneratePictures()
    {
        // 安全清空旧图片
        DestroyAllPictures();

        // Without the area rect there is no size to place pictures in, so nothing is spawned.
        if (pictureAreaRect == null)
        {
            Debug.LogError("图片区域RectTransform未找到！");
            return;
        }

        // 计算区域可用宽高
        float areaWidth = pictureAreaRect.rect.width - currentPictureSize;
        // Subtracting the picture size keeps the whole picture inside the area; for example, an
        // 800-wide area with 135-sized pictures gives 665, so x is drawn from ±332.5.
        float areaHeight = pictureAreaRect.rect.height - currentPictureSize;

        // 清空已用位置
        usedPositions.Clear();
        // Reserving the capacity up front avoids the list growing during the spawn loop.
        if (usedPositions.Capacity < currentTotalPictures)
        {
            usedPositions.Capacity = currentTotalPictures;
        }

        // 随机分配目标位置
        List<int> availableIndices = new List<int>(currentTotalPictures);
        // One index per picture slot; the targets are drawn from these slots.
        for (int i = 0; i < currentTotalPictures; i++)
        {
            availableIndices.Add(i);
        }

        List<int> targetPositionIndices = new List<int>(targetCount);
        for (int i = 0; i < targetCount; i++)
        {
            // If targetCount ever exceeded the number of pictures, the extra targets would simply
            // not be placed.
            if (availableIndices.Count > 0)
            {
                // Drawing without replacement keeps all target slots distinct, so exactly
                // min(targetCount, currentTotalPictures) targets appear.
                int randomIndex = Random.Range(0, availableIndices.Count);
                targetPositionIndices.Add(availableIndices[randomIndex]);
                availableIndices.RemoveAt(randomIndex);
            }
        }

        // 生成图片
        for (int i = 0; i < currentTotalPictures; i++)
        {
            Vector2 randomPos = GetRandomPosition(areaWidth, areaHeight);

            // Parenting to pictureArea makes anchoredPosition relative to that area.
            FiPicture newPic = Instantiate(picturePrefab, pictureArea.transform);
            spawnedPictures.Add(newPic);

            RectTransform picRect = newPic.GetComponent<RectTransform>();
            // The size is set on every spawn, which overrides the prefab's own size with the
            // level's size.
            picRect.sizeDelta = new Vector2(currentPictureSize, currentPictureSize);
            picRect.anchoredPosition = randomPos;

            // 禁用导航，避免误触发
            Button picButton = newPic.GetComponent<Button>();
            if (picButton != null)
            {
                // Navigation is a struct, so it has to be copied, changed and assigned back for
                // the change to take effect.
                Navigation nav = picButton.navigation;
                nav.mode = Navigation.Mode.None;
                picButton.navigation = nav;
            }

            // 初始化图片
            bool isTarget = targetPositionIndices.Contains(i);
            // Non-target slots get any sprite other than the target's, so only target slots show
            // the target sprite when there are at least two sprites.
            int spriteIndex = isTarget ? targetSpriteIndex : GetRandomNonTargetSprite();
            // The callback is passed to every picture, but FiPicture invokes it only after a click
            // on a target.
            newPic.Initialize(pictureSprites[spriteIndex], isTarget, OnCorrectPictureClick);
        }
    }

    /// <summary>
    /// 获取随机位置
    /// </summary>
    /// <param name="areaWidth">区域宽度</param>
    /// <param name="areaHeight">区域高度</param>
    /// <returns>随机位置</returns>
    private Vector2 GetRandomPosition(float areaWidth, float areaHeight)
    {
        Vector2 pos;
        bool isValid;
        // Caps the rejection sampling; if all 50 candidates are too close to others, the last
        // candidate is used anyway.
        int maxAttempts = 50;
        int attempts = 0;

        do
        {
            pos = new Vector2(
                Random.Range(-areaWidth / 2, areaWidth / 2),
                Random.Range(-areaHeight / 2, areaHeight / 2)
            );

            isValid = true;
            for (int i = 0; i < usedPositions.Count; i++)
            {
                // Checks against every earlier center, so each attempt costs one distance test per
                // picture already placed.
                if (Vector2.Distance(pos, usedPositions[i]) < minSpacing)
                {
                    isValid = false;
                    break;
                }
            }
            attempts++;
        } while (!isValid && attempts < maxAttempts);

        // The position is recorded even when it failed the spacing test, so later pictures still
        // keep away from it.
        usedPositions.Add(pos);
        return pos;
    }

    /// <summary>
    /// 获取随机非目标图片
    /// </summary>
    /// <returns>图片索引</returns>
    private int GetRandomNonTargetSprite()
    {
        // With one sprite this returns 0, the same index as the target, so every picture shows the
        // target sprite.
        if (pictureSprites.Length <= 1)
            return 0;
            
        int index;
        do
        {
            // Rejection loop: with two sprites each draw has a one-in-two chance of ending it.
            index = Random.Range(0, pictureSprites.Length);
        } while (index == targetSpriteIndex);

        return index;
    }

    //====================== 交互逻辑 ======================
    /// <summary>
    /// 正确图片点击回调
    /// </summary>
    private void OnCorrectPictureClick()
    {
        // Reached only from a target picture's completed animation, one call per target found.
        remainingCount--;
        if (remainingText != null)
        {
            remainingText.text = $"还剩余{remainingCount}个";
        }

        // 同步剩余图片
        if (remainingImage != null && targetImage != null)
        {
            // Assigns the target sprite again, so the remaining image keeps matching the target.
            remainingImage.sprite = targetImage.sprite;
        }

        // 完成所有任务
        if (remainingCount <= 0)
        {
            // remainingCount starts at targetCount, so the round is won on the last target found.
            GameOver(true);
        }
    }

    /// <summary>
    /// 重试当前关卡
    /// </summary>
    public void RestartCurrentLevel()
    {
        // 隐藏失败面板
        if (failPanel != null)
        {
            // StartGame's ShowGamePanel also hides the fail panel, so the level is rebuilt from
            // scratch with fresh positions and a new target sprite.
            failPanel.SetActive(false);
        }
        
        // 直接重新生成当前关卡
        StartGame();
    }

    /// <summary>
    /// 初始化UI
    /// </summary>
    private void InitializeUI()
    {
        // The task and remaining texts stay blank until StartGame fills them.
        if (taskText != null)
        {
            taskText.text = "";
        }

        if (timerText != null)
        {
            // A fixed placeholder; UpdateTimer overwrites it with the live m:ss value once a round
            // starts.
            timerText.text = "倒计时：2:00";
        }

        if (remainingText != null)
        {
            remainingText.text = "";
        }

        if (levelText != null)
        {
            levelText.text = $"第 {currentLevel} 关";
            // The level label stays hidden until the first StartGame shows it.
            levelText.gameObject.SetActive(false);
        }

        // 隐藏目标和剩余图片
        if (targetImage != null)
        {
            targetImage.gameObject.SetActive(false);
        }

        if (remainingImage != null && remainingImage.transform.parent != null)
        {
            remainingImage.transform.parent.gameObject.SetActive(false);
        }

        if (timerText != null)
        {
            timerText.gameObject.SetActive(false);
        }

        if (pictureArea != null)
        {
            pictureArea.SetActive(false);
        }

        // Puts the start panel up; Start calls ShowStartPanel again after this.
        ShowStartPanel();
    }
}
