/*
 * Drives the counting round as a state machine and keeps a single shared instance that other
 * components read, such as currentLevel. ChangeGameState records the new state, runs its handler
 * and then notifies the UI manager. The handlers start coroutines that move play forward: Prepare
 * spawns a starting group and counts down, Playing runs the entering and leaving steps from the
 * level manager, and Selecting builds four shuffled answers. CheckAnswer then leads to Victory or
 * GameOver, and Victory raises the level and starts Prepare again after victoryDisplayTime. All
 * four manager references must be set.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Y_GameManager : MonoBehaviour
{
    // 游戏状态枚举
    public enum GameState
    {
        Start,      // 开始页面
        Prepare,    // 准备阶段
        Playing,    // 游戏进行引用的(生成移动)
        Selecting,  // 数字选择
        Victory,    // 胜利
        GameOver    // 游戏结束
    }

    // 单例模式
    public static Y_GameManager Instance { get; private set; }

    [Header("游戏设置")]
    public float countdownTime = 5f;      // 准备阶段倒计时(秒)
    public float victoryDisplayTime = 1.5f; // 胜利显示时间(秒)

    [Header("游戏状态")]
    public int currentLevel = 1;          // 当前关卡

    // 当前游戏状态
    public GameState CurrentState { get; private set; }

    // 答案相关
    private int correctAnswer;
    /// <summary>
    /// Holds the correct count plus three distinct nearby wrong values, rebuilt by
    /// GenerateAnswerOptions.
    /// </summary>
    private List<int> answerOptions = new List<int>(4);

    // 管理器引用
    public Y_UIManager uiManager;
    public Y_CharacterController characterController;
    public Y_LevelManager levelManager;
    public Y_AudioManager audioManager;

    private void Awake()
    {
        // 单例实现
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // A second instance destroys its whole GameObject and returns before subscribing, so
            // only the kept instance listens for scene unloads.
            Destroy(gameObject);
            return;
        }
        
        // 添加场景切换事件监听
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += OnSceneUnloaded;
        
        // 设置应用保持常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    // 场景卸载时停止所有协程和音乐
    private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene scene)
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 通知音频管理器停止所有音乐和音效
        if (audioManager != null)
        {
            audioManager.StopAllAudio();
        }
        
        // 重置游戏数据
        ResetGameData();
        
        // 解除事件注册
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 如果是单例，将实例设置为null
        if (Instance == this)
        {
            // With the handler removed and Instance cleared, a manager in a newly loaded scene can
            // take over in its own Awake.
            Instance = null;
        }
    }
    
    private void OnDestroy()
    {
        // 解除事件注册以避免内存泄漏
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 如果是单例，将实例设置为null
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 恢复应用保持常亮设置
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }

    private void Start()
    {
        // 确保管理器引用已经设置
        if (uiManager == null || characterController == null || levelManager == null || audioManager == null)
        {
            // With a missing reference the state is never set and the screen orientation is left
            // unchanged.
            Debug.LogError("游戏管理器缺少必要的组件引用！");
            return;
        }

        // 初始化游戏状态为开始页面
        ChangeGameState(GameState.Start);

        // 设置平板横屏方向
        Screen.orientation = ScreenOrientation.LandscapeLeft;
    }
    
    private void Update()
    {
        // 处理Android返回按键事件
        HandleAndroidBackButton();
    }
    
    /// <summary>
    /// 处理Android设备的返回按键事件
    /// </summary>
    private void HandleAndroidBackButton()
    {
        // 在Android设备上，返回按键通常映射到Escape键
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 根据当前游戏状态处理返回按键
            switch (CurrentState)
            {
                // In the start state Escape loads the scene named MainScene; in every other state
                // it returns to Start.
                case GameState.Start:
                    // 如果在开始页面，返回主页面
                    ReturnToMainMenu();
                    break;
                    
                case GameState.Prepare:
                case GameState.Playing:
                case GameState.Selecting:
                    // 如果在游戏中，返回开始页面
                    ChangeGameState(GameState.Start);
                    break;
                    
                case GameState.Victory:
                case GameState.GameOver:
                    // 如果胜利或失败，返回开始页面
                    ChangeGameState(GameState.Start);
                    break;
            }
        }
    }
    
    /// <summary>
    /// 返回主菜单
    /// </summary>
    private void ReturnToMainMenu()
    {
        // 加载主场景
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
    }

    /// <summary>
    /// 更改游戏状态
    /// </summary>
    /// <param name="newState">新的游戏状态</param>
    public void ChangeGameState(GameState newState)
    {
        // The handler runs before the UI is notified. A coroutine started there runs up to its
        // first yield at once, so for Prepare the first countdown update reaches the UI before
        // OnGameStateChanged does.
        CurrentState = newState;

        // 根据状态执行相应逻辑
        switch (CurrentState)
        {
            case GameState.Start:
                // HandleStartState stops only coroutines started on this object; MoveCharacterTo
                // coroutines on the character controller keep running until they finish.
                HandleStartState();
                break;
            case GameState.Prepare:
                HandlePrepareState();
                break;
            case GameState.Playing:
                HandlePlayingState();
                break;
            case GameState.Selecting:
                // The answer is read after every move in the round has already changed the count.
                HandleSelectingState();
                break;
            case GameState.Victory:
                // The level rises before the next Prepare, so the next round's step counts and
                // walking speed use the new level. After victoryDisplayTime, StartGame re-enters
                // Prepare, which resets the characters but keeps that level.
                HandleVictoryState();
                break;
            case GameState.GameOver:
                HandleGameOverState();
                break;
        }

        // 通知UI更新
        uiManager.OnGameStateChanged(CurrentState);
    }

    /// <summary>
    /// 处理开始页面状态
    /// </summary>
    private void HandleStartState()
    {
        // 停止正在进行的游戏流程
        StopAllCoroutines();
    }

    /// <summary>
    /// 处理准备阶段状态
    /// </summary>
    private void HandlePrepareState()
    {
        // Clears all characters and the count, then places a start group of 1 to 5, since the int
        // Random.Range excludes 6.
        ResetGameData();

        // 随机生成初始人数 (1-5)
        int initialCount = Random.Range(1, 6);

        // 生成角色
        characterController.SpawnInitialCharacters(initialCount);

        // 开始倒计时
        StartCoroutine(PrepareCountdown());
    }

    /// <summary>
    /// 处理游戏进行中状态
    /// </summary>
    private void HandlePlayingState()
    {
        // 获取当前关卡的移动规则
        int moveIn, moveOut;
        levelManager.GetCurrentLevelMoves(currentLevel, out moveIn, out moveOut);

        // 开始角色移动序列
        StartCoroutine(ExecuteCharacterMovements(moveIn, moveOut));
    }

    /// <summary>
    /// 处理选择阶段状态
    /// </summary>
    private void HandleSelectingState()
    {
        // 记录正确答案
        correctAnswer = characterController.GetPeopleCount();

        // 生成答案选项
        GenerateAnswerOptions();

        // 显示答案选项
        uiManager.ShowAnswerOptions(answerOptions);
    }

    /// <summary>
    /// 处理胜利状态
    /// </summary>
    private void HandleVictoryState()
    {
        // 增加关卡
        currentLevel++;

        // 启动自动延时开始下一关
        StartCoroutine(AutoStartNextLevel());
    }
    
    /// <summary>
    /// 胜利后延时自动开始下一关
    /// </summary>
    private IEnumerator AutoStartNextLevel()
    {
        // 等待胜利显示时间
        yield return new WaitForSeconds(victoryDisplayTime);
        
        // 自动开始下一关
        StartGame();
    }

    /// <summary>
    /// 处理游戏失败状态
    /// </summary>
    private void HandleGameOverState()
    {
        // 播放错误音效
        audioManager.PlayIncorrectSound();
    }

    /// <summary>
    /// 准备阶段倒计时协程
    /// </summary>
    private IEnumerator PrepareCountdown()
    {
        // With countdownTime 5, lastSecond starts at 5, and the sound plays as the ceiling drops
        // to 4, 3, 2 and 1, four times in all. A frame long enough to skip a whole second still
        // plays only once.
        float remainingTime = countdownTime;
        int lastSecond = Mathf.CeilToInt(remainingTime);

        while (remainingTime > 0)
        {
            // 更新倒计时显示
            uiManager.UpdateCountdown(remainingTime);
            
            // 检查是否需要播放倒计时音效
            int currentSecond = Mathf.CeilToInt(remainingTime);
            if (currentSecond < lastSecond)
            {
                audioManager.PlayCountdownSound();
                lastSecond = currentSecond;
            }
            
            yield return null;
            // Time is subtracted after the yield, so the first frame shows the full countdownTime.
            remainingTime -= Time.deltaTime;
        }

        // 倒计时结束，展示屋子
        characterController.ShowHouse();

        // 切换到游戏进行中状态
        ChangeGameState(GameState.Playing);
    }

    /// <summary>
    /// 执行角色移动序列
    /// </summary>
    /// <param name="moveInCount">移入总人数</param>
    /// <param name="moveOutCount">移出总人数</param>
    private IEnumerator ExecuteCharacterMovements(int moveInCount, int moveOutCount)
    {
        // 执行移入步骤，每次只移入1-3人
        for (int i = 0; i < moveInCount; i++)
        {
            // 随机移入1-3人
            int stepCount = Random.Range(1, 4);
            // Each entering step brings 1 to 3 people, so moveInCount is a number of steps, not
            // people. The wait below uses the duration this call just computed, so the next group
            // starts only after this one arrives.
            characterController.MoveCharactersIn(stepCount);
            
            // 播放移动音效
            audioManager.PlayMoveSound();
            
            // 等待角色移动到房子
            yield return new WaitForSeconds(characterController.GetMoveDuration());
        }

        // 执行移出步骤（逐个移出）
        for (int i = 0; i < moveOutCount; i++)
        {
            // 确定剩余可移出的人数
            int remainingCount = characterController.GetPeopleCount();
            // Capping at the current count keeps peopleCount from going negative, and once nobody
            // is left the remaining steps are skipped. Yielding on the nested coroutine waits for
            // the whole staggered group, including the last walk; because it runs on this object,
            // StopAllCoroutines here stops it too.
            int maxMoveCount = Mathf.Min(3, remainingCount);
            
            if (maxMoveCount <= 0)
            {
                break;
            }
            
            // 确保至少有1人移出
            int moveCount = Random.Range(1, maxMoveCount + 1);
            
            // 调用移出方法，现在它支持自动交错并等待所有角色移出
            yield return StartCoroutine(characterController.MoveCharactersOut(moveCount));
            
            // 播放移动音效
            audioManager.PlayMoveSound();
        }

        // 切换到选择阶段
        ChangeGameState(GameState.Selecting);
    }

    /// <summary>
    /// 生成答案选项
    /// </summary>
    private void GenerateAnswerOptions()
    {
        answerOptions.Clear();

        // 正确答案始终是当前角色数
        answerOptions.Add(correctAnswer);

        // 生成3个随机选项
        while (answerOptions.Count < 4)
        {
            // Offsets run from -2 to 2, and 0 becomes 1, so +1 is twice as likely as each other
            // offset.
            int offset = Random.Range(-2, 3);
            if (offset == 0) offset = 1; // 确保不会生成与正确答案相同的选项

            int option = correctAnswer + offset;
            // A negative candidate becomes correctAnswer + 3. For an answer of 0, the only
            // reachable values are 1, 2 and 3, exactly the three needed, so the loop always ends;
            // for 1 they are 0, 2, 3 and 4.
            if (option < 0) option = correctAnswer + 3; // 避免负数导致选项不足
            if (option >= 0 && !answerOptions.Contains(option))
            {
                answerOptions.Add(option);
            }
        }

        // 随机排序答案选项
        for (int i = 0; i < answerOptions.Count; i++)
        {
            int temp = answerOptions[i];
            // Forward Fisher-Yates: each slot swaps with a random index from itself to the end, so
            // the correct answer can land in any of the four slots.
            int randomIndex = Random.Range(i, answerOptions.Count);
            answerOptions[i] = answerOptions[randomIndex];
            answerOptions[randomIndex] = temp;
        }
    }

    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        // Keeps currentLevel as it is, unlike RestartGame, which sets it back to 1 before entering
        // Prepare.
        ChangeGameState(GameState.Prepare);
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // 重置关卡
        currentLevel = 1;

        // 重置游戏到准备状态
        ChangeGameState(GameState.Prepare);
    }

    /// <summary>
    /// 检查答案
    /// </summary>
    /// <param name="selectedAnswer">选择的答案</param>
    public void CheckAnswer(int selectedAnswer)
    {
        // 刷新当前人数（确保使用最新人数）
        correctAnswer = characterController.GetPeopleCount();

        // correctAnswer was just re-read from the controller instead of relying on the value
        // stored when Selecting began.
        if (selectedAnswer == correctAnswer)
        {
            // 胜利
            ChangeGameState(GameState.Victory);
        }
        else
        {
            // 失败
            ChangeGameState(GameState.GameOver);
        }
    }

    /// <summary>
    /// 重置游戏数据
    /// </summary>
    private void ResetGameData()
    {
        // 重置人数计数
        correctAnswer = 0;

        // 清空答案选项
        answerOptions.Clear();

        // 通知角色控制器清除所有角色
        characterController.ResetCount();
    }

    /// <summary>
    /// 获取当前正确答案
    /// </summary>
    /// <returns>当前正确答案</returns>
    public int GetCorrectAnswer()
    {
        return correctAnswer;
    }
} 
