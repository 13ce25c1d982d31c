/*
 * Runs one round: it scatters numbered buttons over a rectangular play area and expects them to be
 * tapped in ascending order. StartNewLevel sizes the buttons from screen resolution and level and
 * computes placement bounds. After a short delay it clears old buttons and spawns the count the
 * game manager gives, in the mode's colour. Only the button matching currentNumber flashes; a
 * correct tap removes it and moves on. After the last one, a completion panel shows before the
 * game manager advances, which calls StartNewLevel again. ClearAllResources also runs on destroy.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

/// <summary>
/// 关卡管理器类，负责管理游戏关卡的逻辑和资源
/// </summary>
public class shxqLevelManager : MonoBehaviour
{
    [Header("预制体引用")]
    [SerializeField] private GameObject blueNumberPrefab;
    [SerializeField] private GameObject redNumberPrefab;
    
    [Header("UI引用")]
    [SerializeField] private RectTransform gameArea;
    [SerializeField] private Text levelText;
    [SerializeField] private GameObject levelCompleteUI;
    
    [Header("音频设置")]
    [SerializeField] private AudioSource backgroundMusic;
    [SerializeField] private AudioSource clickSound;
    
    /// <summary>
    /// Holds only the buttons still on screen; each correct tap removes its entry.
    /// </summary>
    private List<shxqNumberPrefab> numberPrefabs = new List<shxqNumberPrefab>();
    /// <summary>
    /// The next number that must be tapped, reset to 1 each round.
    /// </summary>
    private int currentNumber = 1;
    /// <summary>
    /// Anchored-position limits inside gameArea, set by CalculateGameAreaBounds.
    /// </summary>
    private float minX, maxX, minY, maxY;
    private int totalNumbers;
    private Vector2 prefabSize = new Vector2(120f, 120f);
    
    private readonly Vector2 referenceResolution = new Vector2(1920f, 1080f);
    private readonly Vector2 minPrefabSize = new Vector2(80f, 80f);
    private readonly Vector2 maxPrefabSize = new Vector2(150f, 150f);
    
    /// <summary>
    /// Together with currentScreenSize, this lets AdaptToCurrentScreen skip recomputing while the
    /// screen size is unchanged. ClearAllResources resets it.
    /// </summary>
    private bool isScreenAdapted = false;
    private Vector2 currentScreenSize;
    
    /// <summary>
    /// 关卡开始时初始化
    /// </summary>
    private void Start()
    {
        // The created manager's Awake runs during AddComponent, so shxqGameManager.Instance
        // exists. GenerateNumbers and the next-level step use it without null checks.
        if (FindObjectOfType<shxqGameManager>() == null)
        {
            GameObject gameManagerObj = new GameObject("shxqGameManager");
            gameManagerObj.AddComponent<shxqGameManager>();
        }
        
        InitializeAudio();
        AdaptToCurrentScreen();
        
        if (levelCompleteUI != null)
        {
            levelCompleteUI.SetActive(false);
        }
    }
    
    /// <summary>
    /// 关卡被销毁时清理资源
    /// </summary>
    private void OnDestroy()
    {
        ClearAllResources();
    }
    
    /// <summary>
    /// 适配当前屏幕分辨率
    /// </summary>
    private void AdaptToCurrentScreen()
    {
        Vector2 screenSize = new Vector2(Screen.width, Screen.height);
        // Recomputes size and bounds only on the first call, or when the screen size differs from
        // the one last adapted to.
        if (isScreenAdapted && currentScreenSize == screenSize)
        {
            return;
        }
        
        currentScreenSize = screenSize;
        isScreenAdapted = true;
        
        // Size must come first, because CalculateGameAreaBounds derives its margins from
        // prefabSize.
        AdaptPrefabSizeToResolution();
        CalculateGameAreaBounds();
    }
    
    /// <summary>
    /// 初始化音频组件
    /// </summary>
    private void InitializeAudio()
    {
        if (backgroundMusic == null)
        {
            // Fallback sources are created without clips. Play below and PlayClickSound both
            // require a clip, so these stay silent until one is assigned.
            backgroundMusic = gameObject.AddComponent<AudioSource>();
            backgroundMusic.loop = true;
            backgroundMusic.playOnAwake = true;
            backgroundMusic.volume = 0.2f;
        }
        
        if (clickSound == null)
        {
            clickSound = gameObject.AddComponent<AudioSource>();
            clickSound.loop = false;
            clickSound.playOnAwake = false;
            clickSound.volume = 0.4f;
        }
        
        if (!backgroundMusic.isPlaying && backgroundMusic.clip != null)
        {
            backgroundMusic.Play();
        }
    }

    /// <summary>
    /// 开始新关卡
    /// </summary>
    public void StartNewLevel()
    {
        AdaptToCurrentScreen();
        UpdateLevelText();
        // The delay runs as a coroutine on this component, so ClearAllResources or deactivating
        // the GameObject before it ends cancels the spawn.
        StartCoroutine(GenerateNumbersWithDelay(0.3f));
    }
    
    /// <summary>
    /// 计算游戏区域的边界
    /// </summary>
    private void CalculateGameAreaBounds()
    {
        if (gameArea == null)
        {
            Debug.LogError("游戏区域RectTransform未设置！");
            return;
        }
        
        Vector2 areaSize = gameArea.rect.size;
        
        // Example: a 1000x600 area with 120-unit buttons gives a 72-unit margin, so x lies in
        // -428..428 and y in -228..228.
        float margin = prefabSize.x * 0.6f;
        float marginY = prefabSize.y * 0.6f;
        
        minX = -areaSize.x * 0.5f + margin;
        maxX = areaSize.x * 0.5f - margin;
        minY = -areaSize.y * 0.5f + marginY;
        maxY = areaSize.y * 0.5f - marginY;
    }
    
    /// <summary>
    /// 根据屏幕分辨率调整数字预制体的大小
    /// </summary>
    private void AdaptPrefabSizeToResolution()
    {
        Vector2 screenResolution = new Vector2(Screen.width, Screen.height);
        
        float scaleFactorX = screenResolution.x / referenceResolution.x;
        float scaleFactorY = screenResolution.y / referenceResolution.y;
        // Example: 1280x720 gives 0.667 on both axes; at level 1 the size is 80. A 3840x2160
        // screen clamps to 1.2, giving 144. The final clamp keeps each side within 80..150.
        float resolutionScaleFactor = Mathf.Clamp(Mathf.Min(scaleFactorX, scaleFactorY), 0.6f, 1.2f);
        
        float levelScaleFactor = CalculateLevelScaleFactor();
        float scaleFactor = resolutionScaleFactor * levelScaleFactor;
        
        prefabSize = new Vector2(120f * scaleFactor, 120f * scaleFactor);
        prefabSize.x = Mathf.Clamp(prefabSize.x, minPrefabSize.x, maxPrefabSize.x);
        prefabSize.y = Mathf.Clamp(prefabSize.y, minPrefabSize.y, maxPrefabSize.y);
    }
    
    /// <summary>
    /// 基于关卡编号计算数字大小的缩放因子
    /// </summary>
    private float CalculateLevelScaleFactor()
    {
        if (shxqGameManager.Instance == null)
        {
            return 1f;
        }
        
        int currentLevel = shxqGameManager.Instance.CurrentLevel;
        // Each level shrinks the size by 2.5 percent, bottoming out at 0.8 from level 9 on; level
        // 5 gives 0.9.
        float levelScaleFactor = 1f - ((currentLevel - 1) * 0.025f);
        return Mathf.Clamp(levelScaleFactor, 0.8f, 1f);
    }
    
    /// <summary>
    /// 更新关卡文本显示
    /// </summary>
    private void UpdateLevelText()
    {
        if (levelText != null && shxqGameManager.Instance != null)
        {
            levelText.text = "关卡: " + shxqGameManager.Instance.CurrentLevel;
        }
    }
    
    /// <summary>
    /// 延迟生成数字的协程
    /// </summary>
    private System.Collections.IEnumerator GenerateNumbersWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        GenerateNumbers();
    }

    /// <summary>
    /// 生成数字
    /// </summary>
    private void GenerateNumbers()
    {
        // Removes any earlier round's buttons before the count and currentNumber are reset.
        ClearNumbers();
        
        totalNumbers = shxqGameManager.Instance.GetCurrentLevelNumberCount();
        currentNumber = 1;
        
        // Mode 0 uses the blue prefab; any other value uses the red one.
        GameObject prefabToUse = shxqGameManager.Instance.GameMode == 0 ? blueNumberPrefab : redNumberPrefab;
        List<Vector2> positions = GenerateNonOverlappingPositions(totalNumbers);
        
        // 预分配列表容量
        if (numberPrefabs.Capacity < totalNumbers)
        {
            numberPrefabs.Capacity = totalNumbers;
        }
        
        for (int i = 0; i < totalNumbers; i++)
        {
            GameObject numberObj = Instantiate(prefabToUse, gameArea);
            RectTransform rectTransform = numberObj.GetComponent<RectTransform>();
            
            if (rectTransform != null)
            {
                rectTransform.sizeDelta = prefabSize;
                rectTransform.anchoredPosition = positions[i];
            }
            
            shxqNumberPrefab numberPrefab = numberObj.GetComponent<shxqNumberPrefab>();
            if (numberPrefab == null)
            {
                numberPrefab = numberObj.AddComponent<shxqNumberPrefab>();
            }
            
            numberPrefab.Initialize(i + 1);
            // Assignment, not +=, replaces any handler the button already had.
            numberPrefab.OnClicked = OnNumberClicked;
            numberPrefabs.Add(numberPrefab);
        }
        
        StartFlashingCurrentNumber();
    }
    
    /// <summary>
    /// 生成不重叠的数字位置
    /// </summary>
    private List<Vector2> GenerateNonOverlappingPositions(int count)
    {
        List<Vector2> positions = new List<Vector2>(count);
        // Centres closer than 1.1 button widths are rejected, so buttons keep a gap of at least a
        // tenth of their width.
        float minDistance = prefabSize.x * 1.1f;
        
        for (int i = 0; i < count; i++)
        {
            Vector2 position;
            bool validPosition = false;
            int attempts = 50;
            int attemptCount = 0;
            
            while (!validPosition && attemptCount < attempts)
            {
                position = new Vector2(
                    Random.Range(minX, maxX),
                    Random.Range(minY, maxY)
                );
                
                validPosition = true;
                for (int j = 0; j < positions.Count; j++)
                {
                    if (Vector2.Distance(position, positions[j]) < minDistance)
                    {
                        validPosition = false;
                        break;
                    }
                }
                
                if (validPosition)
                {
                    positions.Add(position);
                    break;
                }
                
                attemptCount++;
            }
            
            // Reached only when all 50 tries failed. The position is then random with no spacing
            // check, so crowded high levels may overlap, but the list always gets count entries.
            if (attemptCount >= attempts)
            {
                positions.Add(new Vector2(
                    Random.Range(minX, maxX),
                    Random.Range(minY, maxY)
                ));
            }
        }
        
        return positions;
    }
    
    /// <summary>
    /// 清除所有数字
    /// </summary>
    private void ClearNumbers()
    {
        for (int i = 0; i < numberPrefabs.Count; i++)
        {
            if (numberPrefabs[i] != null)
            {
                // Destroy takes effect at the end of the frame, so the objects still exist briefly
                // after the list is cleared.
                Destroy(numberPrefabs[i].gameObject);
            }
        }
        numberPrefabs.Clear();
    }
    
    /// <summary>
    /// 清除所有资源
    /// </summary>
    public void ClearAllResources()
    {
        StopAllCoroutines();
        ClearNumbers();
        
        if (backgroundMusic != null)
        {
            backgroundMusic.Stop();
        }
        
        if (clickSound != null)
        {
            clickSound.Stop();
        }
        
        // Makes the next StartNewLevel recompute size and bounds.
        isScreenAdapted = false;
    }
    
    /// <summary>
    /// 开始闪烁当前数字
    /// </summary>
    private void StartFlashingCurrentNumber()
    {
        for (int i = 0; i < numberPrefabs.Count; i++)
        {
            // Flashes the first button holding currentNumber; if none remains, nothing flashes.
            if (numberPrefabs[i].Number == currentNumber)
            {
                numberPrefabs[i].StartFlashing();
                break;
            }
        }
    }
    
    /// <summary>
    /// 处理数字被点击
    /// </summary>
    private void OnNumberClicked(shxqNumberPrefab clickedPrefab)
    {
        // Taps on any other number are ignored, with no sound or other effect.
        if (clickedPrefab.Number == currentNumber)
        {
            clickedPrefab.StopFlashing();
            PlayClickSound();
            
            numberPrefabs.Remove(clickedPrefab);
            Destroy(clickedPrefab.gameObject);
            currentNumber++;
            
            // Example: with 15 numbers, tapping 15 makes currentNumber 16 and ends the round.
            if (currentNumber > totalNumbers)
            {
                ShowLevelCompleteUI();
            }
            else
            {
                StartFlashingCurrentNumber();
            }
        }
    }
    
    /// <summary>
    /// 播放点击音效
    /// </summary>
    private void PlayClickSound()
    {
        if (clickSound != null && clickSound.clip != null)
        {
            clickSound.Play();
        }
    }
    
    /// <summary>
    /// 显示过关UI
    /// </summary>
    private void ShowLevelCompleteUI()
    {
        if (levelCompleteUI != null)
        {
            levelCompleteUI.SetActive(true);
            // With a panel it stays up 1.2 s; without one, the next level starts after 0.8 s.
            StartCoroutine(StartNextLevelWithDelay(1.2f));
        }
        else
        {
            StartCoroutine(StartNextLevelWithDelay(0.8f));
        }
    }
    
    /// <summary>
    /// 延迟开始下一关的协程
    /// </summary>
    private System.Collections.IEnumerator StartNextLevelWithDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (levelCompleteUI != null)
        {
            levelCompleteUI.SetActive(false);
        }
        
        // NextLevel raises and saves the level, then calls StartNewLevel on a level manager it
        // finds, which starts the next round.
        shxqGameManager.Instance.NextLevel();
    }
}
