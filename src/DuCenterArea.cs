/*
 * Shows one of four fruit pictures in the central target area and remembers that fruit's index, so
 * falling fruits can compare theirs with it when they touch this area. The picture comes from
 * DuGameManager.GetFruitSprite. The Image reference is looked up in Awake, and looked up again on
 * enable if that first lookup failed.
 */
using UnityEngine;
using UnityEngine.UI;

public class DuCenterArea : MonoBehaviour
{
    /// <summary>
    /// Stays -1 until the first valid SetFruit call, and DuFruitController compares against it on
    /// contact, so until then no falling fruit counts as a match.
    /// </summary>
    [HideInInspector]
    public int currentFruitIndex = -1;
    private Image centerImage;
    private bool isInitialized = false;
    /// <summary>
    /// Non-null once a picture has been applied; SetFruit uses it to skip work when the same fruit
    /// is set again.
    /// </summary>
    private Sprite cachedSprite; // 缓存当前设置的精灵

    private void Awake()
    {
        // 在Awake中初始化基本组件引用
        InitializeComponents();
    }

    private void InitializeComponents()
    {
        // 获取Image组件
        centerImage = GetComponent<Image>();
        if (centerImage == null)
        {
            Debug.LogError("中间区域缺少Image组件");
            return;
        }
        
        isInitialized = true;
    }

    private void OnEnable()
    {
        // 确保组件已初始化
        if (!isInitialized)
        {
            InitializeComponents();
        }
        
        // 不在OnEnable中重置currentFruitIndex
        // 这样可以保持中间区域的状态，避免影响匹配效果
    }

    /// <summary>
    /// Accepts 0 to 3, the range the spawner and GetFruitSprite also use. The index is stored
    /// before the Image and manager are checked, so matching follows the new index even if the
    /// picture can't be shown: SetFruit(2) with no manager keeps the old picture but makes 2 the
    /// matching fruit.
    /// </summary>
    public void SetFruit(int fruitIndex)
    {
        // 验证水果索引的有效性
        if (fruitIndex < 0 || fruitIndex >= 4)
        {
            Debug.LogError($"水果索引超出范围：{fruitIndex}");
            return;
        }
            
        // 优化：如果当前水果索引相同且已有精灵，直接返回
        if (currentFruitIndex == fruitIndex && cachedSprite != null)
        {
            return;
        }
        
        // 更新当前水果索引
        currentFruitIndex = fruitIndex;
        
        // 优化：检查必要组件是否可用
        if (centerImage != null && DuGameManager.Instance != null)
        {
            // 获取水果图片
            Sprite fruitSprite = DuGameManager.Instance.GetFruitSprite(fruitIndex);
            
            // 设置图片并更新缓存
            if (fruitSprite != null)
            {
                // 优化：只在精灵发生变化时更新
                if (cachedSprite != fruitSprite)
                {
                    centerImage.sprite = fruitSprite;
                    cachedSprite = fruitSprite;
                }
            }
            else
            {
                Debug.LogWarning($"无法获取水果图片，索引：{fruitIndex}");
            }
        }
        else
        {
            if (centerImage == null)
            {
                Debug.LogWarning("中间区域图像组件为空");
            }
            if (DuGameManager.Instance == null)
            {
                Debug.LogWarning("游戏管理器不可用，无法设置水果图片");
            }
        }
    }
    
    private void OnDestroy()
    {
        // 清理引用，避免内存泄漏
        centerImage = null;
        cachedSprite = null;
        currentFruitIndex = -1;
        isInitialized = false;
    }
} 
