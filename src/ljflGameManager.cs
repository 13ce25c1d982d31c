/*
 * Runs one round of a trash-sorting game. StartNewGame clears old items, resets the counters and
 * spawns a random number of trash items, each with a random category and a random sprite from that
 * category's array, placed at random spots inside the spawn area. Bins report each drop through
 * the two classification methods: a correct drop raises the count and removes the item from the
 * tracked list, and once the count reaches the number spawned the round ends and the success image
 * is shown. Clicking that image starts another round.
 */
using UnityEngine;
using System.Collections.Generic;

public class ljflGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first Awake and cleared in OnDestroy; a later duplicate destroys its own
    /// GameObject.
    /// </summary>
    public static ljflGameManager instance;

    [Header("垃圾配置")]
    public GameObject trashItemPrefab; // 垃圾Prefab
    public Transform trashSpawnArea; // 垃圾生成区域
    public int minTrashCount = 5; // 最少垃圾数量
    public int maxTrashCount = 10; // 最多垃圾数量
    /// <summary>
    /// Items spawned this round that have not yet been sorted correctly; ClearAllTrash destroys
    /// whatever is left.
    /// </summary>
    private List<ljflTrashItem> currentTrashItems = new List<ljflTrashItem>();
    
    [Header("垃圾图片资源")]
    public Sprite[] kitchenWasteSprites; // 厨余垃圾图片
    public Sprite[] recyclableSprites; // 可回收垃圾图片
    public Sprite[] harmfulSprites; // 有害垃圾图片
    public Sprite[] otherWasteSprites; // 其他垃圾图片
    
    [Header("成功图片")]
    public GameObject successImage;
    
    private int correctCount = 0;
    /// <summary>
    /// Number of items requested this round, which the completion check compares against
    /// correctCount.
    /// </summary>
    private int totalTrashCount = 0;
    /// <summary>
    /// True from StartNewGame until every item is sorted; the scene cleanup reads it to decide
    /// whether to restart a round after a pause.
    /// </summary>
    public bool isGameActive { get; private set; } = false;

    private void Awake()
    {
        if (instance == null)
        {
            instance = this;
            // 不需要DontDestroyOnLoad，因为这是场景内的管理器
        }
        else if (instance != this)
        {
            Destroy(gameObject);
        }
    }
    
    private void OnDestroy()
    {
        if (instance == this)
        {
            instance = null;
        }
    }

    public void StartNewGame()
    {
        // 清空并销毁当前场景中的所有垃圾
        ClearAllTrash();
        
        isGameActive = true;
        correctCount = 0;
        totalTrashCount = 0;
        
        if (successImage != null)
        {
            successImage.SetActive(false);
        }
        
        GenerateTrash();
    }

    private void GenerateTrash()
    {
        // Integer Random.Range excludes its upper bound, so the +1 makes maxTrashCount reachable:
        // with 5 and 10 the count is 5 to 10.
        int trashCount = Random.Range(minTrashCount, maxTrashCount + 1);
        totalTrashCount = trashCount;
        
        TrashType[] types = { TrashType.KitchenWaste, TrashType.Recyclable, TrashType.Harmful, TrashType.Other };
        
        for (int i = 0; i < trashCount; i++)
        {
            // 随机选择垃圾类型
            TrashType randomType = types[Random.Range(0, types.Length)];
            
            // 根据类型选择对应的图片
            Sprite sprite = GetRandomSpriteForType(randomType);
            
            // An item is spawned only when its category has a sprite and both the prefab and the
            // spawn area are assigned.
            if (sprite != null && trashItemPrefab != null && trashSpawnArea != null)
            {
                // Parented to the spawn area so that the random local position below is relative
                // to that area.
                GameObject trashObj = Instantiate(trashItemPrefab, trashSpawnArea);
                ljflTrashItem trashItem = trashObj.GetComponent<ljflTrashItem>();
                
                if (trashItem != null)
                {
                    trashItem.SetTrashType(randomType, sprite);
                    
                    // 随机放置在垃圾生成区域
                    RectTransform rectTransform = trashSpawnArea.GetComponent<RectTransform>();
                    if (rectTransform != null)
                    {
                        // Picks a point within half the area's width and height on each side, e.g.
                        // a 400-wide area gives x from -200 to 200 in local space.
                        float randomX = Random.Range(-rectTransform.rect.width / 2f, rectTransform.rect.width / 2f);
                        float randomY = Random.Range(-rectTransform.rect.height / 2f, rectTransform.rect.height / 2f);
                        trashObj.transform.localPosition = new Vector3(randomX, randomY, 0);
                    }
                    
                    currentTrashItems.Add(trashItem);
                }
            }
        }
    }

    /// <summary>
    /// Maps a category to its sprite array and picks one entry at random; returns null when the
    /// array is unassigned or empty, and GenerateTrash then skips that item.
    /// </summary>
    private Sprite GetRandomSpriteForType(TrashType type)
    {
        Sprite[] sprites = null;
        
        switch (type)
        {
            case TrashType.KitchenWaste:
                sprites = kitchenWasteSprites;
                break;
            case TrashType.Recyclable:
                sprites = recyclableSprites;
                break;
            case TrashType.Harmful:
                sprites = harmfulSprites;
                break;
            case TrashType.Other:
                sprites = otherWasteSprites;
                break;
        }
        
        if (sprites != null && sprites.Length > 0)
        {
            return sprites[Random.Range(0, sprites.Length)];
        }
        
        return null;
    }

    /// <summary>
    /// Called by a bin before it destroys the item, so the item can be dropped from the list while
    /// it is still valid.
    /// </summary>
    public void OnTrashCorrectlyClassified(ljflTrashItem trashItem)
    {
        correctCount++;
        
        if (ljflSoundManager.instance != null)
        {
            ljflSoundManager.instance.PlayCorrectSound();
        }
        
        if (currentTrashItems.Contains(trashItem))
        {
            currentTrashItems.Remove(trashItem);
        }
        
        // 检查是否所有垃圾都已分类
        CheckGameComplete();
    }

    public void OnTrashIncorrectlyClassified()
    {
        if (ljflSoundManager.instance != null)
        {
            ljflSoundManager.instance.PlayWrongSound();
        }
    }

    private void CheckGameComplete()
    {
        // The totalTrashCount > 0 check keeps a cleared round, where both counters are 0, from
        // counting as won.
        if (correctCount >= totalTrashCount && totalTrashCount > 0)
        {
            isGameActive = false;
            
            if (ljflSoundManager.instance != null)
            {
                ljflSoundManager.instance.PlaySuccessSound();
            }
            
            if (successImage != null)
            {
                successImage.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Used by the UI and by the scene cleanup. It resets the counters but leaves isGameActive
    /// unchanged.
    /// </summary>
    public void ClearAllTrash()
    {
        // 销毁所有已生成的垃圾物体
        foreach (var trashItem in currentTrashItems)
        {
            // Skips entries that are already destroyed, which Unity's overloaded null check
            // reports as null.
            if (trashItem != null && trashItem.gameObject != null)
            {
                Destroy(trashItem.gameObject);
            }
        }
        
        currentTrashItems.Clear();
        correctCount = 0;
        totalTrashCount = 0;
    }
    
    /// <summary>
    /// Hooked to the success image; StartNewGame hides the image again before it builds the new
    /// round.
    /// </summary>
    public void OnSuccessImageClicked()
    {
        if (successImage != null)
        {
            successImage.SetActive(false);
        }
        
        StartNewGame();
    }
}
