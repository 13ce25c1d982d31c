/*
 * Runs a whack-a-mole round as a scene singleton. StartGame resets the score, lays out fifteen
 * holes in rows of 3, 5 and 7, and starts a coroutine that keeps up to maxActiveMoles moles alive
 * at random intervals, each mole removing itself from activeMoles through its OnDisappear
 * callback. OnMoleHit only stores the mole and position; Update scores the hit on a later frame,
 * adds 100 or 200 points, shows a pooled rising TextMesh and plays a sound. EndGame (also reached
 * with Escape during play), scene unload and destruction each stop coroutines and destroy moles;
 * the last two also destroy holes and popups.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using UnityEngine.SceneManagement;

/// <summary>
/// 游戏管理器
/// 负责游戏状态管理、地鼠生成、计分等核心功能
/// </summary>
public class MoGameManager : MonoBehaviour
{
    // 单例实例
    public static MoGameManager Instance { get; private set; }
    
    // 游戏状态枚举
    public enum GameState
    {
        Start,      // 开始界面
        Playing,    // 游戏中
        GameOver    // 游戏结束
    }
    
    // 当前游戏状态
    public GameState CurrentState { get; private set; }
    
    [SerializeField]
    private GameObject moleHolePrefab;    // 地鼠洞预制体
    [SerializeField]
    private GameObject molePrefab;        // 地鼠预制体
    [SerializeField]
    private GameObject specialMolePrefab;  // 特殊地鼠预制体
    
    private int currentScore = 0;         // 当前分数
    
    [SerializeField]
    private AudioClip hitSound;           // 击中音效
    
    /// <summary>
    /// Added in Awake to the manager's own GameObject; PlayOneShot lets hit sounds from quick
    /// successive hits overlap.
    /// </summary>
    private AudioSource audioSource;      // 音频源
    
    /// <summary>
    /// Hole transforms built by SpawnMoleHoles; SpawnMole compares mole positions against them to
    /// find a free hole.
    /// </summary>
    private List<Transform> moleHoles = new List<Transform>();  // 地鼠洞列表
    
    [SerializeField]
    private int holeCount = 15;           // 地鼠洞总数
    
    [SerializeField]
    private float minSpawnInterval = 0.5f; // 最小生成间隔
    
    [SerializeField]
    private float maxSpawnInterval = 2f;   // 最大生成间隔
    
    /// <summary>
    /// Compared against Random.value, so 0.3 makes about three spawns in ten special, worth 200
    /// points with a yellow popup.
    /// </summary>
    [SerializeField]
    private float specialMoleChance = 0.3f; // 特殊地鼠出现概率
    
    private List<MoMole> activeMoles = new List<MoMole>(); // 当前活跃的地鼠列表
    
    /// <summary>
    /// Checked once per spawn tick; when the cap is reached that tick spawns nothing but still
    /// waits a full interval.
    /// </summary>
    [SerializeField]
    private int maxActiveMoles = 3;        // 最大同时出现的地鼠数
    

    /// <summary>
    /// Set by OnMoleHit and consumed in Update; only one pending hit is held, so a second OnMoleHit
    /// before the next Update replaces the first.
    /// </summary>
    private bool moleShouldHit = false;     // 是否应该击中地鼠
    private MoMole moleToHit = null;        // 要击中的地鼠
    private Vector3 hitPosition = Vector3.zero; // 击中位置
    
    // 浮动分数对象池
    private Queue<GameObject> floatingScorePool = new Queue<GameObject>();
    /// <summary>
    /// Popups currently animating, oldest first; CreateFloatingScore takes index 0 when it has to
    /// reuse one.
    /// </summary>
    private List<GameObject> activeFloatingTexts = new List<GameObject>();
    [SerializeField]
    private int maxFloatingTexts = 10;     // 最大浮动分数数量

    // 安卓返回键处理
    private bool canProcessBackKey = true;
    private float backKeyDelay = 0.5f;
    

    /// <summary>
    /// 初始化游戏管理器
    /// </summary>
    private void Awake()
    {
        // The first instance claims the singleton; a later one destroys its own GameObject and
        // returns before adding an AudioSource or subscribing to sceneUnloaded.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        audioSource = gameObject.AddComponent<AudioSource>();
        
        // 设置场景卸载回调
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    /// <summary>
    /// 游戏开始时的初始化
    /// </summary>
    private void Start()
    {
        CurrentState = GameState.Start;
        // 确保UI显示开始界面
        if (MoUIManager.Instance != null)
        {
            MoUIManager.Instance.ShowStartPanel();
        }
        
        // 初始化浮动分数池
        InitializeFloatingScorePool();
    }
    
    /// <summary>
    /// 初始化浮动分数对象池
    /// </summary>
    private void InitializeFloatingScorePool()
    {
        // Prebuilds maxFloatingTexts inactive popups (10 by default) so hits reuse them rather
        // than creating objects.
        for (int i = 0; i < maxFloatingTexts; i++)
        {
            GameObject scoreObj = CreateFloatingScoreObject();
            scoreObj.SetActive(false);
            floatingScorePool.Enqueue(scoreObj);
        }
    }
    
    /// <summary>
    /// 创建浮动分数对象
    /// </summary>
    /// <returns>创建的浮动分数对象</returns>
    private GameObject CreateFloatingScoreObject()
    {
        GameObject scoreObj = new GameObject("FloatingScore");
        // Popups are children of the manager, so they are destroyed together with it.
        scoreObj.transform.SetParent(transform);
        
        TextMesh textMesh = scoreObj.AddComponent<TextMesh>();
        textMesh.fontSize = 48;
        textMesh.alignment = TextAlignment.Center;
        textMesh.anchor = TextAnchor.MiddleCenter;
        textMesh.characterSize = 0.2f;
        
        // 设置渲染顺序，确保分数显示在其他物体上方
        MeshRenderer renderer = scoreObj.GetComponent<MeshRenderer>();
        if (renderer != null)
        {
            renderer.sortingOrder = 50;
        }
        
        return scoreObj;
    }
    
    /// <summary>
    /// 处理场景卸载事件
    /// </summary>
    /// <param name="scene">卸载的场景</param>
    private void OnSceneUnloaded(Scene scene)
    {
        // 清理所有对象
        CleanupAllObjects();
        
        // 清理单例引用
        Instance = null;
        
        // 移除事件监听
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }
    
    /// <summary>
    /// 清理所有游戏对象
    /// </summary>
    private void CleanupAllObjects()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 清理地鼠
        foreach (MoMole mole in activeMoles)
        {
            if (mole != null)
            {
                Destroy(mole.gameObject);
            }
        }
        activeMoles.Clear();
        
        // 清理地鼠洞
        foreach (Transform hole in moleHoles)
        {
            if (hole != null)
            {
                Destroy(hole.gameObject);
            }
        }
        moleHoles.Clear();
        
        // 清理分数对象池
        while (floatingScorePool.Count > 0)
        {
            // Pooled popups are destroyed here and animating ones below, so popups in either list
            // are released.
            GameObject scoreObj = floatingScorePool.Dequeue();
            if (scoreObj != null)
            {
                Destroy(scoreObj);
            }
        }
        
        // 清理活跃的分数对象
        foreach (GameObject scoreObj in activeFloatingTexts)
        {
            if (scoreObj != null)
            {
                Destroy(scoreObj);
            }
        }
        activeFloatingTexts.Clear();
    }
    
    /// <summary>
    /// 组件销毁时的清理工作
    /// </summary>
    private void OnDestroy()
    {
        // Only the registered instance clears Instance, so destroying a duplicate leaves the live
        // singleton in place.
        if (Instance == this)
        {
            Instance = null;
        }
        
        // 移除场景事件监听
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 清理资源
        CleanupAllObjects();
    }
    
    /// <summary>
    /// 开始游戏
    /// </summary>
    public void StartGame()
    {
        CurrentState = GameState.Playing;
        currentScore = 0;
        UpdateUI();
        
        // 显示游戏面板
        if (MoUIManager.Instance != null)
        {
            MoUIManager.Instance.ShowGamePanel();
        }
        // Holes are rebuilt every round; SpawnMoleHoles destroys the previous set first.
        SpawnMoleHoles();
        // The spawn loop runs only while CurrentState is Playing, which is set at the top of this
        // method.
        StartCoroutine(SpawnMolesRoutine());
    }
    
    /// <summary>
    /// 更新UI显示
    /// </summary>
    private void UpdateUI()
    {
        if (MoUIManager.Instance != null)
        {
            MoUIManager.Instance.UpdateScoreText(currentScore);
        }
    }
    
    /// <summary>
    /// 结束游戏
    /// </summary>
    public void EndGame()
    {
        CurrentState = GameState.GameOver;
        // Stopping coroutines first halts spawning and popup animations, so the recycling below
        // returns each popup to the pool without its animation enqueuing it a second time. Holes
        // are left in place; only moles are destroyed.
        StopAllCoroutines();
        
        // 清理当前活跃的地鼠
        foreach (MoMole mole in activeMoles)
        {
            if (mole != null)
            {
                Destroy(mole.gameObject);
            }
        }
        activeMoles.Clear();
        
        // 回收所有活跃的分数对象
        RecycleAllActiveFloatingTexts();
        
        // 显示开始面板
        if (MoUIManager.Instance != null)
        {
            MoUIManager.Instance.ShowStartPanel();
        }
    }
    
    /// <summary>
    /// 回收所有活跃的浮动分数对象
    /// </summary>
    private void RecycleAllActiveFloatingTexts()
    {
        foreach (GameObject scoreObj in activeFloatingTexts)
        {
            if (scoreObj != null)
            {
                scoreObj.SetActive(false);
                // Recycled popups keep whatever alpha their animation had reached;
                // CreateFloatingScore sets the color again when one is reused.
                floatingScorePool.Enqueue(scoreObj);
            }
        }
        activeFloatingTexts.Clear();
    }
    
    /// <summary>
    /// 生成地鼠洞
    /// </summary>
    private void SpawnMoleHoles()
    {
        // 清理现有地鼠洞
        foreach (Transform hole in moleHoles)
        {
            if (hole != null)
            {
                Destroy(hole.gameObject);
            }
        }
        moleHoles.Clear();
        
        // 3-5-7布局
        int[] rows = { 3, 5, 7 };
        int totalRows = rows.Length;
        
        // 布局参数
        float holeSpacingX = 1.5f;    // 地鼠洞之间的横向间距
        float holeSpacingY = 1.5f;    // 地鼠洞之间的纵向间距
        // With 3 rows and spacing 1.5, startY = 1.5 - 0.5 = 1.0, so the rows sit at y = 1.0, -0.5
        // and -2.0.
        float startY = (totalRows - 1) * holeSpacingY / 2f - 0.5f; // 从屏幕上方开始生成，留出顶部空间
        
        for (int row = 0; row < totalRows; row++)
        {
            int holesPerRow = rows[row];
            // Centres each row on x = 0: the 7-hole row starts at -(6 × 1.5) / 2 = -4.5 and ends
            // at 4.5, and the 3-hole row spans -1.5 to 1.5.
            float rowStartX = -(holesPerRow - 1) * holeSpacingX / 2f;
            
            for (int col = 0; col < holesPerRow; col++)
            {
                Vector3 position = new Vector3(
                    rowStartX + col * holeSpacingX,
                    startY - row * holeSpacingY,
                    0
                );
                
                GameObject hole = Instantiate(moleHolePrefab, position, Quaternion.identity);
                hole.transform.SetParent(transform);
                hole.name = $"MoleHole_Row{row}_Col{col}";
                moleHoles.Add(hole.transform);
            }
        }
    }
    
    /// <summary>
    /// 生成地鼠的协程
    /// </summary>
    private IEnumerator SpawnMolesRoutine()
    {
        while (CurrentState == GameState.Playing)
        {
            // 未达到上限时生成地鼠
            if (activeMoles.Count < maxActiveMoles)
            {
                SpawnMole();
            }
            
            // 等待下一次生成
            float waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
            // Float Random.Range picks a wait between 0.5 and 2 seconds by default, and the state
            // is checked again only after the wait.
            yield return new WaitForSeconds(waitTime);
        }
    }
    
    /// <summary>
    /// 生成一只地鼠
    /// </summary>
    private void SpawnMole()
    {
        // Before StartGame has built holes, or without a mole prefab, nothing spawns.
        if (molePrefab == null || moleHoles.Count == 0) return;
        
        // 找到一个没有地鼠的地鼠洞
        List<Transform> availableHoles = new List<Transform>();
        // A hole is free when no tracked mole is near its spawn point; every hole is checked
        // against every active mole on each spawn.
        foreach (Transform hole in moleHoles)
        {
            bool hasMole = false;
            foreach (MoMole mole in activeMoles)
            {
                // A hole counts as occupied when a mole sits within 0.1 of its spawn point, 0.5
                // above the hole (see below).
                if (mole != null && Vector3.Distance(
                    new Vector3(mole.transform.position.x, mole.transform.position.y, mole.transform.position.z), 
                    hole.position + new Vector3(0, 0.5f, 0)) < 0.1f)
                {
                    hasMole = true;
                    break;
                }
            }
            
            if (!hasMole)
            {
                availableHoles.Add(hole);
            }
        }
        
        if (availableHoles.Count > 0)
        {
            // 随机选择一个地鼠洞
            Transform randomHole = availableHoles[Random.Range(0, availableHoles.Count)];
            
            // 决定生成哪种地鼠
            bool isSpecial = Random.value < specialMoleChance;
            GameObject molePrefabToUse = isSpecial ? specialMolePrefab : molePrefab;
            
            // 确保使用正确的预制体
            if (molePrefabToUse == null)
            {
                molePrefabToUse = molePrefab; // 如果特殊地鼠预制体未设置，使用普通地鼠预制体
            }
            
            if (molePrefabToUse == null) return; // 如果还是null，退出
            
            // 生成地鼠
            Vector3 spawnPosition = randomHole.position + new Vector3(0, 0.5f, 0);
            GameObject moleObj = Instantiate(molePrefabToUse, spawnPosition, Quaternion.identity);
            moleObj.transform.SetParent(transform);
            
            MoMole mole = moleObj.GetComponent<MoMole>();
            if (mole != null)
            {
                mole.IsSpecial = isSpecial;
                // 地鼠消失后从列表中移除
                mole.OnDisappear = () => {
                    // The lambda captures this mole, so the callback removes exactly the instance
                    // it was attached to.
                    activeMoles.Remove(mole);
                };
                
                // Only moles with a MoMole component are tracked, so only they count toward
                // maxActiveMoles and the hole occupancy check.
                activeMoles.Add(mole);
            }
        }
    }
    
    /// <summary>
    /// 处理地鼠被击中的逻辑
    /// </summary>
    /// <param name="mole">被击中的地鼠</param>
    /// <param name="position">击中位置</param>
    public void OnMoleHit(MoMole mole, Vector3 position)
    {
        // 由于HitMole可能在物理回调中被调用，我们需要延后处理
        // 这里我们设置一个标志，在下一个Update中处理实际的得分逻辑
        moleShouldHit = true;
        moleToHit = mole;
        hitPosition = position;
    }
    
    /// <summary>
    /// 实际处理地鼠被击中的逻辑
    /// </summary>
    /// <param name="mole">被击中的地鼠</param>
    /// <param name="position">击中位置</param>
    private void ProcessMoleHit(MoMole mole, Vector3 position)
    {
        if (mole == null) return;
        
        // 确定得分
        int score = mole.IsSpecial ? 200 : 100;
        
        // Regular moles add 100 and special ones 200; for example two regular hits and one special
        // total 400.
        currentScore += score;
        UpdateUI();
        
        // 创建浮动分数效果
        CreateFloatingScore(position, score);
        
        // 播放音效
        PlayHitSound();
    }
    
    /// <summary>
    /// 创建浮动分数效果
    /// </summary>
    /// <param name="position">生成位置</param>
    /// <param name="score">分数值</param>
    private void CreateFloatingScore(Vector3 position, int score)
    {
        GameObject scorePopup = null;

        // A popup comes from the pool first, then from a new object while fewer than
        // maxFloatingTexts are animating; otherwise the oldest animating popup is taken over.
        if (floatingScorePool.Count > 0)
        {
            scorePopup = floatingScorePool.Dequeue();
        }
        else if (activeFloatingTexts.Count < maxFloatingTexts)
        {
            scorePopup = CreateFloatingScoreObject();
        }
        else
        {
            scorePopup = activeFloatingTexts[0];
            activeFloatingTexts.RemoveAt(0);
            StopCoroutine("AnimateFloatingText");
        }

        if (scorePopup != null)
        {
            scorePopup.transform.position = position;
            Vector3 pos = scorePopup.transform.position;
            pos.z = -2f;  // 增加Z轴层级，确保在地鼠之上
            scorePopup.transform.position = pos;

            TextMesh textMesh = scorePopup.GetComponent<TextMesh>();
            if (textMesh != null)
            {
                textMesh.text = "+" + score.ToString();
                // Only special hits score above 100, so yellow marks a 200-point popup.
                textMesh.color = score > 100 ? Color.yellow : Color.white;
            }

            scorePopup.SetActive(true);
            activeFloatingTexts.Add(scorePopup);
            StartCoroutine(AnimateFloatingText(scorePopup));
        }
    }

    /// <summary>
    /// 动画化浮动分数文本
    /// </summary>
    private IEnumerator AnimateFloatingText(GameObject textObj)
    {
        // Over one second the text rises 1.5 units and fades: at elapsed 0.5, t = 0.5, it is 0.75
        // units up with alpha 0.5.
        float duration = 1.0f;
        float elapsed = 0f;
        Vector3 startPos = textObj.transform.position;
        Vector3 endPos = startPos + Vector3.up * 1.5f;

        TextMesh textMesh = textObj.GetComponent<TextMesh>();
        Color originalColor = textMesh.color;

        // The loop also ends as soon as the popup is deactivated; the popup is still removed from
        // the active list and enqueued after that.
        while (elapsed < duration && textObj != null && textObj.activeInHierarchy)
        {
            elapsed += Time.deltaTime;
            float t = elapsed / duration;

            if (textObj != null)
            {
                textObj.transform.position = Vector3.Lerp(startPos, endPos, t);
            }

            if (textMesh != null)
            {
                Color newColor = originalColor;
                newColor.a = 1.0f - t;
                textMesh.color = newColor;
            }

            yield return null;
        }

        if (textObj != null)
        {
            activeFloatingTexts.Remove(textObj);
            textObj.SetActive(false);

            if (textMesh != null)
            {
                // Restoring the original color brings alpha back to full before the popup returns
                // to the pool.
                textMesh.color = originalColor;
            }

            floatingScorePool.Enqueue(textObj);
        }
    }

    private void PlayHitSound()
    {
        if (audioSource != null && hitSound != null)
        {
            audioSource.PlayOneShot(hitSound);
        }
    }

    private void HandleAndroidBackKey()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && canProcessBackKey)
        {
            // Debounces Escape: after one handled press, further presses are ignored for
            // backKeyDelay seconds.
            canProcessBackKey = false;

            switch (CurrentState)
            {
                case GameState.Playing:
                    // 游戏中按返回键：立即结束游戏回到开始界面
                    EndGame();
                    break;

                case GameState.Start:
                    // 开始界面情况下：减少误触，这里不做退出操作
                    break;

                case GameState.GameOver:
                    break;
            }

            // Started after the switch, so it survives the StopAllCoroutines inside EndGame and
            // re-arms the flag.
            StartCoroutine(ResetBackKeyDelay());
        }
    }

    private IEnumerator ResetBackKeyDelay()
    {
        yield return new WaitForSeconds(backKeyDelay);
        canProcessBackKey = true;
    }

    private void Update()
    {
        // 处理安卓返回键
        HandleAndroidBackKey();
        
        // 处理地鼠击中逻辑
        if (moleShouldHit && moleToHit != null)
        {
            // Hits stored by OnMoleHit are scored here, at most one per frame, and the pending hit
            // is cleared only after scoring.
            ProcessMoleHit(moleToHit, hitPosition);
            moleShouldHit = false;
            moleToHit = null;
        }
    }
}
