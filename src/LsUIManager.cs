/*
 * Keeps the HUD in step with game state. It rebuilds heart and bomb icons from counts, writes the
 * score and status text, and plays fade and blink effects on the last icon. Awake sets up the
 * singleton, keeps the screen awake, makes sure an EventSystem exists and fits every active Canvas
 * to a 1920x1080 reference matched on height. Start draws 3 lives, 5 bombs and score 0 and finds
 * the player by tag if none was assigned. Update then keeps the bomb icons pinned above that
 * player on screen.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class LsUIManager : MonoBehaviour
{
    [Header("生命值UI")]
    public Transform livesContainer;
    public GameObject heartPrefab;
    
    [Header("深水炸弹UI")]
    public Transform bombsContainer;
    public GameObject bombIconPrefab;
    public Transform playerTransform; // 玩家的transform
    
    [Header("分数UI")]
    public Text scoreText;
    
    [Header("游戏状态UI")]
    public Text gameStatusText;
    
    // 单例模式
    public static LsUIManager Instance;
    
    // 当前UI状态
    private int currentLives = 3;
    /// <summary>
    /// These are the starting counts drawn by InitializeUI; ResetUI restores the same 3 and 5 as
    /// literal values.
    /// </summary>
    private int currentBombs = 5;
    
    // 预生成的图标列表
    private List<GameObject> heartIcons;
    private List<GameObject> bombIcons;
    
    [Header("屏幕适配")]
    public CanvasScaler canvasScaler;
    public Canvas mainCanvas;
    
    void Awake()
    {
        // 实现单例
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            // Destroy takes effect at the end of the frame, so a duplicate still runs the rest of
            // Awake, including the canvas setup.
            Destroy(gameObject);
        }
        
        // 初始化列表
        heartIcons = new List<GameObject>();
        bombIcons = new List<GameObject>();
        
        // 设置屏幕常亮
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
        
        // 确保场景中有EventSystem
        EnsureEventSystem();
        
        // 配置Canvas缩放器以实现屏幕适配
        ConfigureCanvas();
    }
    
    /// <summary>
    /// 配置Canvas缩放器以实现16:9比例屏幕适配
    /// </summary>
    void ConfigureCanvas()
    {
        // 查找场景中的所有Canvas
        Canvas[] canvases = FindObjectsOfType<Canvas>();
        
        // FindObjectsOfType returns only active Canvases, so Canvases enabled later keep their own
        // scaler settings.
        if (canvases.Length == 0)
        {
            Debug.LogWarning("猎杀潜航 - 场景中没有找到Canvas，请检查场景设置");
            return;
        }
        
        Debug.Log(string.Format("猎杀潜航 - 找到 {0} 个Canvas进行适配", canvases.Length));
        
        // 遍历所有Canvas
        foreach (Canvas canvas in canvases)
        {
            // 获取或添加Canvas Scaler组件
            var canvasScaler = canvas.GetComponent<UnityEngine.UI.CanvasScaler>();
            if (canvasScaler == null)
            {
                canvasScaler = canvas.gameObject.AddComponent<UnityEngine.UI.CanvasScaler>();
                Debug.Log("猎杀潜航 - 为Canvas '" + canvas.name + "' 添加了缺失的CanvasScaler组件");
            }
            
            // 配置Canvas Scaler
            // 使用Scale With Screen Size模式
            canvasScaler.uiScaleMode = UnityEngine.UI.CanvasScaler.ScaleMode.ScaleWithScreenSize;
            
            // 设置16:9参考分辨率
            canvasScaler.referenceResolution = new Vector2(1920f, 1080f);
            
            // 使用宽高匹配模式
            canvasScaler.screenMatchMode = UnityEngine.UI.CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            
            // 匹配度设为1，按高度匹配
            canvasScaler.matchWidthOrHeight = 1f;
            
            // Height matching scales the UI by screen height / 1080: 0.667 at 1280x720 and 1.0 at
            // 2560x1080, where the extra width just widens the layout.
            Debug.Log("猎杀潜航 - Canvas '" + canvas.name + "' 已配置为16:9比例 (1920x1080)，使用高度匹配模式");
        }
        
        // 如果没有指定mainCanvas，使用第一个Canvas
        if (mainCanvas == null && canvases.Length > 0)
        {
            mainCanvas = canvases[0];
            // The canvasScaler field is filled only here, when no mainCanvas was assigned; the
            // loop above used a local variable with the same name.
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
        }
    }
    
    // 确保场景中有EventSystem组件
    void EnsureEventSystem()
    {
        // Without an EventSystem, UI Buttons such as the restart button get no clicks. The created
        // one reads input through StandaloneInputModule.
        if (FindObjectOfType<UnityEngine.EventSystems.EventSystem>() == null)
        {
            GameObject eventSystemObj = new GameObject("EventSystem");
            eventSystemObj.AddComponent<UnityEngine.EventSystems.EventSystem>();
            eventSystemObj.AddComponent<UnityEngine.EventSystems.StandaloneInputModule>();
        }
    }
    
    void Start()
    {
        // 初始化UI显示
        InitializeUI();
        
        // 查找玩家对象
        if (playerTransform == null)
        {
            GameObject player = GameObject.FindGameObjectWithTag("Player");
            if (player != null)
            {
                playerTransform = player.transform;
            }
        }
    }
    
    void Update()
    {
        // 更新深水炸弹图标位置
        UpdateBombsContainerPosition();
    }
    
    // 初始化UI显示
    void InitializeUI()
    {
        // 初始化生命值显示
        UpdateLivesDisplay(currentLives);
        
        // 初始化炸弹显示
        UpdateBombDisplay(currentBombs);
        
        // 初始化分数显示
        UpdateScoreDisplay(0);
    }
    
    // 更新生命值显示
    public void UpdateLivesDisplay(int lives)
    {
        // Icons are rebuilt from scratch on every call. A count of 0 or below leaves none, and a
        // missing prefab or container leaves the list empty while currentLives still updates.
        currentLives = lives;
        
        // 清空现有图标
        ClearHeartIcons();
        
        // 创建新的图标
        for (int i = 0; i < lives; i++)
        {
            CreateHeartIcon();
        }
    }
    
    // 更新深水炸弹显示
    public void UpdateBombDisplay(int bombs)
    {
        currentBombs = bombs;
        
        // 清空现有图标
        ClearBombIcons();
        
        // 创建新的图标
        for (int i = 0; i < bombs; i++)
        {
            CreateBombIcon();
        }
    }
    
    // 更新分数显示
    public void UpdateScoreDisplay(int score)
    {
        if (scoreText != null)
        {
            scoreText.text = score.ToString();
        }
    }
    
    // 创建心形图标
    void CreateHeartIcon()
    {
        if (heartPrefab == null || livesContainer == null)
        {
            return;
        }
        
        GameObject heartIcon = Instantiate(heartPrefab, livesContainer);
        heartIcons.Add(heartIcon);
    }
    
    // 创建炸弹图标
    void CreateBombIcon()
    {
        if (bombIconPrefab == null || bombsContainer == null)
        {
            return;
        }
        
        GameObject bombIcon = Instantiate(bombIconPrefab, bombsContainer);
        bombIcons.Add(bombIcon);
    }
    
    // 清空心形图标
    void ClearHeartIcons()
    {
        foreach (var icon in heartIcons)
        {
            // Unity's null check treats icons already destroyed, for example by FadeOutIcon, as
            // null, so they are skipped before the list is cleared.
            if (icon != null)
            {
                Destroy(icon);
            }
        }
        heartIcons.Clear();
    }
    
    // 清空炸弹图标
    void ClearBombIcons()
    {
        foreach (var icon in bombIcons)
        {
            if (icon != null)
            {
                Destroy(icon);
            }
        }
        bombIcons.Clear();
    }
    
    // 显示游戏状态信息
    public void ShowGameStatus(string message)
    {
        if (gameStatusText != null)
        {
            gameStatusText.text = message;
            gameStatusText.gameObject.SetActive(true);
        }
    }
    
    // 隐藏游戏状态信息
    public void HideGameStatus()
    {
        if (gameStatusText != null)
        {
            gameStatusText.gameObject.SetActive(false);
        }
    }
    
    // 播放生命值消失动画
    public void PlayLifeLostAnimation()
    {
        // The faded heart stays in heartIcons after it is destroyed; the next UpdateLivesDisplay
        // clears the list and skips it as null.
        if (heartIcons.Count > 0)
        {
            GameObject lastHeart = heartIcons[heartIcons.Count - 1];
            if (lastHeart != null)
            {
                // 简单的淡出动画
                StartCoroutine(FadeOutIcon(lastHeart));
            }
        }
    }
    
    // 图标淡出动画
    System.Collections.IEnumerator FadeOutIcon(GameObject icon)
    {
        Image iconImage = icon.GetComponent<Image>();
        if (iconImage == null)
        {
            // An icon without an Image is left in place and not destroyed.
            yield break;
        }
        
        Color originalColor = iconImage.color;
        float fadeTime = 0.5f;
        float elapsedTime = 0f;
        
        while (elapsedTime < fadeTime)
        {
            // Alpha is computed before the time step, so the first frame shows 1. With 0.1 s
            // frames it runs 1, 0.8, 0.6, 0.4, 0.2, and then the icon is destroyed. The original
            // alpha is ignored and the RGB values are kept.
            float alpha = Mathf.Lerp(1f, 0f, elapsedTime / fadeTime);
            iconImage.color = new Color(originalColor.r, originalColor.g, originalColor.b, alpha);
            elapsedTime += Time.deltaTime;
            yield return null;
        }
        
        Destroy(icon);
    }
    
    // 播放深水炸弹恢复动画
    public void PlayBombRestoreAnimation()
    {
        if (bombIcons.Count > 0)
        {
            GameObject lastBomb = bombIcons[bombIcons.Count - 1];
            if (lastBomb != null)
            {
                // 简单的闪烁动画
                StartCoroutine(BlinkIcon(lastBomb));
            }
        }
    }
    
    // 图标闪烁动画
    System.Collections.IEnumerator BlinkIcon(GameObject icon)
    {
        Image iconImage = icon.GetComponent<Image>();
        if (iconImage == null)
        {
            yield break;
        }
        
        Color originalColor = iconImage.color;
        
        // 闪烁3次
        for (int i = 0; i < 3; i++)
        {
            // Three yellow flashes of 0.1 s each take 0.6 s of scaled time in all and end on the
            // original colour.
            iconImage.color = Color.yellow;
            yield return new WaitForSeconds(0.1f);
            iconImage.color = originalColor;
            yield return new WaitForSeconds(0.1f);
        }
    }
    
    // 重置所有UI元素
    public void ResetUI()
    {
        // These match the field defaults, so a reset looks like a fresh start; it also hides the
        // status text, which InitializeUI does not.
        UpdateLivesDisplay(3);
        UpdateBombDisplay(5);
        UpdateScoreDisplay(0);
        HideGameStatus();
    }
    
    // 更新深水炸弹图标位置，使其始终处于玩家头顶
    void UpdateBombsContainerPosition()
    {
        // The target is 1 world unit above the player and is followed every frame, even while
        // Time.timeScale is 0, since Update still runs. WorldToScreenPoint gives pixels from the
        // bottom-left corner. Assigning them to position fits a Screen Space - Overlay canvas,
        // where world units equal pixels.
        if (playerTransform != null && bombsContainer != null && Camera.main != null)
        {
            // 计算玩家头顶的世界位置
            Vector3 worldPosition = playerTransform.position + new Vector3(0, 1.0f, 0);
            
            // 将世界位置转换为屏幕位置
            Vector3 screenPosition = Camera.main.WorldToScreenPoint(worldPosition);
            
            // 限制炸弹图标在屏幕内
            float borderPadding = 20f; // 边缘填充
            float minX = borderPadding;
            float maxX = Screen.width - borderPadding;
            float minY = borderPadding;
            float maxY = Screen.height - borderPadding;
            
            // Example: on a 1920x1080 screen, a point at x = -50 clamps to 20 and y = 1100 clamps
            // to 1060, keeping the icons 20 px inside every edge.
            screenPosition.x = Mathf.Clamp(screenPosition.x, minX, maxX);
            screenPosition.y = Mathf.Clamp(screenPosition.y, minY, maxY);
            
            // 设置炸弹图标位置
            bombsContainer.position = screenPosition;
        }
    }
}
