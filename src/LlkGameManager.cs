/*
 * Runs timed pair-matching rounds. StartGame begins level 1, and StartLevel looks up that level's
 * card and type counts, resets the countdown and the pending pick, and deals shuffled pairs of
 * pooled card objects into the UI manager's container. Cards report clicks through OnCardSelected,
 * which holds the first pick until a different card arrives and then tells both cards to play a
 * match or fail animation. Update counts down while isGameActive is set and calls GameOver at
 * zero; clearing the board turns the flag off, and LevelComplete moves to the next level after two
 * timed pauses. Card objects move between cardPool and activeCards instead of being destroyed
 * between rounds.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;

public class LlkGameManager : MonoBehaviour
{
    /// <summary>
    /// Per-level settings: totalCardCount decides how many pairs are dealt, and animalTypeCount
    /// decides how many distinct sprites those pairs cycle through.
    /// </summary>
    [System.Serializable]
    private class LevelData
    {
        public int animalTypeCount;
        public int totalCardCount;
        public float timeLimit = 180f;
    }
    
    [Header("游戏配置")]
    [Tooltip("动物卡片预制体")]
    public GameObject animalCardPrefab;
    
    [Tooltip("动物图片列表")]
    public Sprite[] animalSprites;
    
    [Header("引用")]
    [Tooltip("UI管理器")]
    public LlkUIManager uiManager;
    
    [Header("音频")]
    [Tooltip("背景音乐")]
    public AudioClip backgroundMusic;
    [Tooltip("匹配成功音效")]
    public AudioClip matchSuccessSound;
    [Tooltip("匹配失败音效")]
    public AudioClip matchFailSound;
    [Tooltip("游戏胜利音效")]
    public AudioClip gameWinSound;
    [Tooltip("游戏失败音效")]
    public AudioClip gameLoseSound;
    
    private AudioSource musicSource;
    private AudioSource sfxSource;
    
    // 游戏状态
    private int currentLevel = 1;
    /// <summary>
    /// Seconds left in the round. StartLevel resets it from the level's timeLimit, and Update
    /// lowers it by frame time.
    /// </summary>
    private float remainingTime = 180f;
    private bool isGameActive = false;
    
    // 卡片管理
    private List<LlkAnimalCard> activeCards = new List<LlkAnimalCard>();
    /// <summary>
    /// Inactive card objects waiting for reuse. InitializeCardPool fills it at start, dealing takes
    /// from it, and ClearActiveCards puts dealt cards back.
    /// </summary>
    private Queue<GameObject> cardPool = new Queue<GameObject>();
    
    // 临时容器，用于优化列表操作
    private List<int> reusableCardTypes = new List<int>();
    
    // 缓存当前选中的卡片
    private LlkAnimalCard firstSelectedCard = null;
    /// <summary>
    /// Cards not yet matched. It starts at the number of cards actually tracked and drops by two
    /// for each successful match.
    /// </summary>
    private int remainingCards;
    
    // 缓存关卡数据
    private Dictionary<int, LevelData> levelDataCache = new Dictionary<int, LevelData>();
    
    // 预先创建的卡片数量
    private const int INITIAL_POOL_SIZE = 30;
    
    private void Start()
    {
        // 初始化音频
        SetupAudio();
        
        // 如果没有指定UI管理器，尝试获取
        if (uiManager == null)
        {
            uiManager = FindObjectOfType<LlkUIManager>();
        }
        
        // 初始化卡片对象池
        InitializeCardPool();
        
        // 预加载所有可能的关卡数据
        PreloadLevelData();
    }
    
    private void Update()
    {
        // 游戏进行中更新倒计时
        if (isGameActive)
        {
            // When this reaches zero or below, GameOver clears isGameActive, so the countdown
            // stops and GameOver runs only once.
            remainingTime -= Time.deltaTime;
            
            if (uiManager != null)
            {
                uiManager.UpdateTimer(remainingTime);
            }
            
            // 时间到，游戏结束
            if (remainingTime <= 0)
            {
                GameOver();
            }
        }
    }
    
    private void InitializeCardPool()
    {
        if (animalCardPrefab == null)
        {
            // With no prefab assigned, nothing is pre-created and the pool stays empty.
            return;
        }
        
        // 预创建卡片对象
        for (int i = 0; i < INITIAL_POOL_SIZE; i++)
        {
            GameObject card = Instantiate(animalCardPrefab);
            // Pooled cards wait inactive; InitCard activates them when they are dealt.
            card.SetActive(false);
            cardPool.Enqueue(card);
        }
    }
    
    private GameObject GetCardFromPool()
    {
        // The pool grows on demand. A board that needs more objects than are queued gets fresh
        // instances, and these join the pool when the board is cleared.
        if (cardPool.Count > 0)
        {
            return cardPool.Dequeue();
        }
        else
        {
            // 池已空，创建新卡片
            return Instantiate(animalCardPrefab);
        }
    }
    
    private void ReturnCardToPool(GameObject card)
    {
        if (card != null)
        {
            card.SetActive(false);
            // Detached from the card container before queuing; GenerateCards parents it again when
            // it is dealt.
            card.transform.SetParent(null);
            cardPool.Enqueue(card);
        }
    }
    
    private void PreloadLevelData()
    {
        // Caches levels 1 to 10; GetLevelData builds and caches any higher level the first time it
        // is requested.
        for (int i = 1; i <= 10; i++) // 假设最多10关
        {
            levelDataCache[i] = CreateLevelData(i);
        }
    }
    
    private void SetupAudio()
    {
        // 创建音乐源
        if (musicSource == null)
        {
            // Music and effects get separate child AudioSources, so the looping track and the
            // one-shot sounds keep their own volumes of 0.5 and 0.8.
            GameObject musicObj = new GameObject("LlkMusicSource");
            musicObj.transform.parent = transform;
            musicSource = musicObj.AddComponent<AudioSource>();
            musicSource.loop = true;
            musicSource.playOnAwake = false;
            musicSource.volume = 0.5f;
        }
        
        // 创建音效源
        if (sfxSource == null)
        {
            GameObject sfxObj = new GameObject("LlkSfxSource");
            sfxObj.transform.parent = transform;
            sfxSource = sfxObj.AddComponent<AudioSource>();
            sfxSource.loop = false;
            sfxSource.playOnAwake = false;
            sfxSource.volume = 0.8f;
        }
    }
    
    // 获取关卡数据
    private LevelData GetLevelData(int level)
    {
        // 如果在缓存中找到
        if (levelDataCache.ContainsKey(level))
        {
            return levelDataCache[level];
        }
        
        // 否则创建并缓存
        LevelData data = CreateLevelData(level);
        levelDataCache[level] = data;
        return data;
    }
    
    private LevelData CreateLevelData(int level)
    {
        LevelData data = new LevelData();
        
        // 根据关卡递进增加难度
        switch (level)
        {
            case 1:
                data.animalTypeCount = 3; // 简单：3种动物
                data.totalCardCount = 6;  // 6张卡片（3对）
                break;
                
            case 2:
                data.animalTypeCount = 4; // 简单：4种动物
                data.totalCardCount = 8;  // 8张卡片（4对）
                break;
                
            case 3:
                data.animalTypeCount = 5; // 简单：5种动物
                data.totalCardCount = 10; // 10张卡片（5对）
                break;
                
            case 4:
                data.animalTypeCount = 6; // 正常：6种动物
                data.totalCardCount = 12; // 12张卡片（6对）
                break;
                
            case 5:
                data.animalTypeCount = 6; // 挑战：6种动物
                // Seven pairs over six types, so type 0 is dealt twice and gets four cards.
                data.totalCardCount = 14; // 14张卡片（7对）
                break;
                
            default: // 更高难度
                data.animalTypeCount = 6;
                // From level 6 on, every level deals 30 cards, the pool's initial size. That is 15
                // pairs over 6 types, so types 0 to 2 get three pairs each and types 3 to 5 get
                // two.
                data.totalCardCount = INITIAL_POOL_SIZE;
                break;
        }
        
        // 每关卡的时间限制
        data.timeLimit = 180f; // 3分钟
        
        return data;
    }
    
    // 游戏开始相关方法
    public void StartGame()
    {
        // Always restarts from level 1; RetryCurrentLevel is the path that keeps the level
        // reached.
        currentLevel = 1;
        StartLevel(currentLevel);
        PlayBackgroundMusic();
    }
    
    private void StartLevel(int level)
    {
        // 获取关卡数据
        LevelData levelData = GetLevelData(level);
        
        // 重置游戏状态
        isGameActive = true;
        // The flag is already set when the timer is loaded, so Update starts counting down on the
        // next frame, while the cards are still being dealt in this call.
        remainingTime = levelData.timeLimit;
        
        // 清除之前的状态
        firstSelectedCard = null;
        
        // 更新UI
        if (uiManager != null)
        {
            uiManager.ShowGamePanel();
            uiManager.UpdateLevel(level);
            uiManager.UpdateTimer(remainingTime);
        }
        
        // 生成卡片
        GenerateCards(levelData);
    }
    
    public void RetryCurrentLevel()
    {
        StartLevel(currentLevel);
    }
    
    // 卡片生成与匹配
    private void GenerateCards(LevelData levelData)
    {
        // 清除现有卡片
        ClearActiveCards();
        
        // 确保有足够的动物图片
        if (animalSprites == null || animalSprites.Length < levelData.animalTypeCount)
        {
            // Logs and returns before dealing when there are fewer sprites than types, e.g. 5
            // sprites for a 6-type level. The previous board has already been cleared at this
            // point.
            Debug.LogError(string.Format("动物图片不足，需要至少 {0} 种，但只有 {1} 种", 
                levelData.animalTypeCount, 
                animalSprites?.Length ?? 0));
            return;
        }
        
        // 确保卡片总数是偶数
        int cardCount = levelData.totalCardCount;
        if (cardCount % 2 != 0)
        {
            // An odd total is rounded up, e.g. 7 becomes 8, so every card has a partner.
            cardCount++;
        }
        
        // 重用列表而不是创建新列表
        reusableCardTypes.Clear();
        int pairCount = cardCount / 2;
        int typeCount = Mathf.Min(levelData.animalTypeCount, animalSprites.Length);
        
        // 确保每种动物类型至少有一个配对
        for (int i = 0; i < pairCount; i++)
        {
            // Pairs cycle through type IDs with the modulo: level 1 gives 0,0,1,1,2,2 before
            // shuffling. Each ID is used directly as an index into animalSprites, and the length
            // check above keeps it in range.
            int typeId = i % typeCount;
            reusableCardTypes.Add(typeId);
            reusableCardTypes.Add(typeId);
        }
        
        // 随机打乱卡片
        ShuffleList(reusableCardTypes);
        
        // 生成卡片
        for (int i = 0; i < reusableCardTypes.Count; i++)
        {
            // 从对象池获取卡片
            GameObject cardObj = GetCardFromPool();
            
            // 设置父对象
            if (uiManager != null && uiManager.cardContainer != null)
            {
                // Passing false keeps the prefab's local layout values instead of preserving the
                // pooled object's world position.
                cardObj.transform.SetParent(uiManager.cardContainer, false);
            }
            
            // 获取卡片组件
            LlkAnimalCard card = cardObj.GetComponent<LlkAnimalCard>();
            // Only objects that carry the card component are tracked in activeCards and counted in
            // remainingCards.
            if (card != null)
            {
                int typeId = reusableCardTypes[i];
                card.InitCard(typeId, animalSprites[typeId]);
                activeCards.Add(card);
            }
        }
        
        // Counted from the tracked cards rather than from cardCount.
        remainingCards = activeCards.Count;
    }
    
    private void ClearActiveCards()
    {
        // 将活跃卡片返回到对象池
        for (int i = 0; i < activeCards.Count; i++)
        {
            if (activeCards[i] != null)
            {
                // Matched cards were deactivated by their animation but are still in activeCards,
                // so they are returned to the pool here as well.
                ReturnCardToPool(activeCards[i].gameObject);
            }
        }
        
        activeCards.Clear();
        
        // 清除UI管理器中的卡片
        if (uiManager != null)
        {
            uiManager.ClearCardContainer();
        }
    }
    

    
    private void ShuffleList<T>(List<T> list)
    {
        // Fisher-Yates 洗牌算法
        for (int i = list.Count - 1; i > 0; i--)
        {
            // Random.Range with int arguments excludes the upper bound, so i + 1 lets an element
            // stay where it is.
            int j = UnityEngine.Random.Range(0, i + 1);
            T temp = list[j];
            list[j] = list[i];
            list[i] = temp;
        }
    }
    
    // 卡片点击处理
    public void OnCardSelected(LlkAnimalCard card)
    {
        if (!isGameActive || card == null)
        {
            return;
        }
        
        // 第一次选择
        if (firstSelectedCard == null)
        {
            // The first pick is only held here; nothing is compared until a different second card
            // arrives.
            firstSelectedCard = card;
            card.SetSelected(true);
            return;
        }
        
        // 如果点击的是同一张卡，取消选择
        if (firstSelectedCard == card)
        {
            // Tapping the held card again cancels the pick without any sound or animation.
            firstSelectedCard.SetSelected(false);
            firstSelectedCard = null;
            return;
        }
        
        // 检查是否类型匹配
        if (firstSelectedCard.animalTypeId == card.animalTypeId)
        {
            // 匹配成功
            MatchSuccess(firstSelectedCard, card);
        }
        else
        {
            // 匹配失败
            MatchFail(firstSelectedCard, card);
        }
        
        // 重置选择状态
        firstSelectedCard = null;
    }
    
    // 匹配成功处理
    private void MatchSuccess(LlkAnimalCard card1, LlkAnimalCard card2)
    {
        // 播放匹配成功音效
        PlaySound(matchSuccessSound);
        
        // 标记卡片消失
        card1.MatchSuccess();
        card2.MatchSuccess();
        
        // Two are subtracted for each matched pair. At zero the round is stopped before the
        // one-second pause, so the timer cannot call GameOver during the transition.
        remainingCards -= 2;
        
        // 检查是否通关
        if (remainingCards <= 0)
        {
            // 当卡牌数量减为0时，直接进入下一关
            isGameActive = false;
            StartCoroutine(LevelComplete());
        }
    }
    
    // 匹配失败处理
    private void MatchFail(LlkAnimalCard card1, LlkAnimalCard card2)
    {
        // 播放匹配失败音效
        PlaySound(matchFailSound);
        
        // 播放失败动画
        card1.MatchFail();
        // The fail sound plays once for the pair, and each card flashes and deselects itself.
        // OnCardSelected clears firstSelectedCard after this returns.
        card2.MatchFail();
    }
    
    // 通关处理
    private IEnumerator LevelComplete()
    {
        // 等待一段时间让玩家看清最后一次匹配
        yield return new WaitForSeconds(1.0f);
        
        // 播放胜利音效
        PlaySound(gameWinSound);
        
        // 显示通关面板
        if (uiManager != null)
        {
            // Shown one second after the last match, once the 0.5-second card animations have
            // ended, and hidden 1.5 seconds later.
            uiManager.ShowLevelWinPanel();
        }
        
        // 短暂延迟后显示下一关
        yield return new WaitForSeconds(1.5f);
        
        // 隐藏通关面板
        if (uiManager != null)
        {
            uiManager.HideLevelWinPanel();
        }
        
        // 进入下一关
        currentLevel++;
        // StartLevel deals the next board and sets isGameActive again; every level from 6 upward
        // uses the same settings.
        StartLevel(currentLevel);
    }
    
    private void GameOver()
    {
        // Clearing the flag stops the countdown in Update and makes both OnCardSelected and card
        // touches ignore input. The cards stay on the board until the next StartLevel.
        isGameActive = false;
        
        // 播放失败音效
        PlaySound(gameLoseSound);
        
        if (uiManager != null)
        {
            uiManager.ShowGameOverPanel();
        }
    }
    
    // 声音控制方法
    private void PlayBackgroundMusic()
    {
        if (musicSource != null && backgroundMusic != null)
        {
            musicSource.clip = backgroundMusic;
            musicSource.Play();
        }
    }
    
    private void PlaySound(AudioClip clip)
    {
        if (sfxSource != null && clip != null)
        {
            // PlayOneShot lets successive effects overlap on the single effects source.
            sfxSource.PlayOneShot(clip);
        }
    }
    
    // 资源管理
    private void OnDestroy()
    {
        // 停止所有音频
        if (musicSource != null)
        {
            musicSource.Stop();
        }
        
        if (sfxSource != null)
        {
            sfxSource.Stop();
        }
        
        // 清理卡片引用
        ClearActiveCards();
        
        // 清理卡片对象池
        ClearCardPool();
        
        // 清理缓存
        levelDataCache.Clear();
        reusableCardTypes.Clear();
        firstSelectedCard = null;
        
        // 停止所有协程
        StopAllCoroutines();
        
        isGameActive = false;
    }
    
    private void ClearCardPool()
    {
        while (cardPool.Count > 0)
        {
            GameObject card = cardPool.Dequeue();
            if (card != null)
            {
                // OnDestroy calls ClearActiveCards first, which queues dealt cards back, so this
                // loop destroys them together with the idle ones.
                Destroy(card);
            }
        }
    }
    
    public bool IsGameActive()
    {
        return isGameActive;
    }
} 
