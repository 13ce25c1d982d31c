/*
 * Builds each round's grid of FtfFlag instances. GenerateFlags clears the old grid, validates the
 * counts, picks a target sprite and a distractor sprite, shows the target through FtfUIManager,
 * and draws distinct random target positions. It then places totalCount prefab copies row by row
 * from the top-left of the container. Sprites come from the inspector list or, when that list is
 * empty at Start, from everything under Resources/Flags. A pair is either two random distinct
 * sprites or, with probability similarFlagProbability, an index pair from similarFlagGroups.
 * GenerateFlags uses the manager references, sprites and groups that Start fills in.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class FtfFlagGenerator : MonoBehaviour
{
	[Header("国旗设置")]
	public GameObject flagPrefab;
	public Transform flagsContainer;
	
	[Header("布局配置")]
	public int columns = 10;
	public int rows = 5;
	/// <summary>
	/// Distance in UI units between neighbouring flag centres before scaling.
	/// </summary>
	public float flagSpacing = 140f;
	public Vector2 flagSize = new Vector2(120f, 72f);
	
	[Header("难度设置")]
	public bool useSimilarFlags = true;
	[Range(0f, 1f)]
	public float similarFlagProbability = 0.3f;
	
	[Header("屏幕适配")]
	public bool autoAdjustForMobile = true;
	[Range(0.6f, 1.2f)]
	public float mobileScaleFactor = 0.95f;
	/// <summary>
	/// Subtracted on each side of the container in the fit check.
	/// </summary>
	public float safeAreaPadding = 40f;
	
	[Header("国旗图片")]
	public List<Sprite> flagSprites = new List<Sprite>();
	
	// 相似旗帜组合（国旗图片索引）
	private List<int[]> similarFlagGroups = new List<int[]>();
	
	private FtfGameManager gameManager;
	private FtfUIManager uiManager;
	private List<FtfFlag> spawnedFlags = new List<FtfFlag>();
	/// <summary>
	/// The distractor sprite, used for every non-target position of the current round.
	/// </summary>
	private Sprite commonFlagSprite;
	private Sprite targetFlagSprite;
	/// <summary>
	/// Either 1 or the clamped mobileScaleFactor; see CalculateMobileScreenParams.
	/// </summary>
	private float currentScaleFactor = 1f;

	// 初始化
	private void Start()
	{
		// 获取管理器引用
		gameManager = FindObjectOfType<FtfGameManager>();
		uiManager = FindObjectOfType<FtfUIManager>();
		
		// 加载国旗资源
		if (flagSprites.Count == 0)
		{
			LoadFlagSprites();
		}

		// 初始化相像旗帜组
		InitializeSimilarFlagGroups();
		
		// 计算屏幕适配参数
		CalculateMobileScreenParams();
	}
	
	// 计算移动端屏幕适配参数
	private void CalculateMobileScreenParams()
	{
		if (!autoAdjustForMobile)
		{
			currentScaleFactor = 1f;
			return;
		}
		
		// 固定使用适中的适配参数
		currentScaleFactor = mobileScaleFactor;
		// The inspector allows 0.6 to 1.2, but this narrows the factor to 0.8 to 1.1, so 0.6
		// becomes 0.8; the default 0.95 is unchanged.
		currentScaleFactor = Mathf.Clamp(currentScaleFactor, 0.8f, 1.1f);
	}
	
    /// <summary>
    /// 初始化相像旗帜组
    /// 定义难度较高的相似国旗组合，增加游戏挑战性
    /// </summary>
	private void InitializeSimilarFlagGroups()
	{
		similarFlagGroups.Clear();
		// Positions in flagSprites; ChooseFlagPair clamps them to the list's range.
		similarFlagGroups.Add(new int[] { 2, 3 });
		similarFlagGroups.Add(new int[] { 4, 7 });
		similarFlagGroups.Add(new int[] { 5, 11 });
	}
	
    /// <summary>
    /// 加载国旗资源
    /// 使用Unity Resources系统动态加载国旗图片
    /// </summary>
	private void LoadFlagSprites()
	{
        // 从Resources/Flags文件夹加载所有国旗图片资源
        Sprite[] loadedSprites = Resources.LoadAll<Sprite>("Flags");
        if (loadedSprites != null && loadedSprites.Length > 0)
		{
            // The group indices refer to positions in this loaded order.
            flagSprites.AddRange(loadedSprites);
		}
	}

    /// <summary>
    /// 生成国旗网格
    /// </summary>
    /// <param name="totalCount">国旗总数</param>
    /// <param name="targetCount">正确选择的国旗数量</param>
    public void GenerateFlags(int totalCount, int targetCount)
	{
        // 清除之前生成的国旗
        ClearFlags();

		// 验证生成参数的有效性
		if (!ValidateGenerationParameters(totalCount, targetCount))
			return;

		// 选择本轮游戏的国旗配对（目标国旗和干扰国旗）
		ChooseFlagPair();
		
		// 设置UI显示的目标国旗图片
        if (uiManager != null)
		{
            uiManager.SetTargetFlagImage(targetFlagSprite);
		}

		// 随机确定哪些位置的国旗是正确的
		List<int> correctIndices = new List<int>(targetCount);
		// Draws random positions and skips repeats until targetCount distinct ones are held.
		// Validation guarantees targetCount <= totalCount, so enough distinct positions exist.
		while (correctIndices.Count < targetCount)
		{
			int index = Random.Range(0, totalCount);
			if (!correctIndices.Contains(index))
			{
				correctIndices.Add(index);
			}
		}

		// 设置容器
		SetupFlagsContainer();

		// 计算布局参数
		var layout = CalculateLayout();

        // 计算国旗网格的总尺寸
        float totalWidth = columns * layout.spacing;
        // With spacing 140*0.95=133 and 10 columns, totalWidth is 1330 and startX is
        // -665+66.5=-598.5. Column 9 then lands at +598.5, so the grid is centred.
        float totalHeight = rows * layout.spacing;
        
        // 计算网格起始位置（使网格在容器内居中）
        float startX = -totalWidth / 2f + layout.spacing / 2f;
        float startY = totalHeight / 2f - layout.spacing / 2f;
        
        // 预留空间并批量实例化
        spawnedFlags.Capacity = totalCount;
        
        for (int i = 0; i < totalCount; i++)
        {
			// 判断当前位置是否应该放置目标国旗
			bool isCorrectFlag = correctIndices.Contains(i);
            
            // 设置国旗图片（正确/错误）
            Sprite flagSprite = isCorrectFlag ? targetFlagSprite : commonFlagSprite;
            
            // 计算当前国旗在网格中的位置
            int row = i / columns;
            int col = i % columns;
            
            // Cell centres step right by spacing per column and down by spacing per row from the
            // top-left cell.
            float x = startX + col * layout.spacing;
            float y = startY - row * layout.spacing;

            // 实例化国旗对象
            GameObject flag = Instantiate(flagPrefab, flagsContainer);
            // Names carry the grid position index.
            flag.name = "Flag_" + i;

            // 设置国旗位置和大小
            RectTransform flagRect = flag.GetComponent<RectTransform>();
            if (flagRect != null)
            {
                flagRect.anchoredPosition = new Vector2(x, y);
                // Size comes from the layout, not from the prefab, so every round's size follows
                // the current container.
                flagRect.sizeDelta = layout.flagSize;
            }

            // 激活国旗对象
            flag.SetActive(true);

            // 获取国旗组件并设置属性
            FtfFlag flagComponent = flag.GetComponent<FtfFlag>();
            // A prefab without FtfFlag is still placed but is not tracked in spawnedFlags; the
            // child sweep in ClearFlags still removes it.
            if (flagComponent != null)
            {
                // 设置国旗图片和标记
                flagComponent.SetFlag(flagSprite, isCorrectFlag);
                
                // 确保国旗引用游戏管理器
                flagComponent.gameManager = gameManager;
                
                // 将国旗添加到生成的国旗列表中
                spawnedFlags.Add(flagComponent);
                
                // 确保图片组件可见
                Image flagImage = flag.GetComponent<Image>();
                if (flagImage != null)
                {
                    // Forces full white and the sprite here, in addition to what SetFlag does.
                    flagImage.color = Color.white;
                    flagImage.sprite = flagSprite; // 直接设置Sprite
                }
            }
        }
    }

	// 统一布局计算方法
	private LayoutConfig CalculateLayout()
	{
		// Recomputed on every layout so inspector changes take effect.
		CalculateMobileScreenParams();
		var config = new LayoutConfig 
		{
			scaleFactor = currentScaleFactor
		};
		
		// 获取容器尺寸
		var containerRect = flagsContainer as RectTransform;
		bool needsAdjustment = false;
		
		// 计算需要的空间
		if (containerRect != null && containerRect.rect.width > 0 && containerRect.rect.height > 0)
		{
			// Example: a 1000x600 container with padding 40 leaves 920x520, while 10x5 at 140
			// needs 1400x700. scaleX is 0.657 and scaleY is 0.743, so the smaller, 0.657, gives
			// spacing 92 and size about 79x47. This branch ignores currentScaleFactor.
			float requiredWidth = columns * flagSpacing;
			float requiredHeight = rows * flagSpacing;
			float availableWidth = containerRect.rect.width - safeAreaPadding * 2;
			float availableHeight = containerRect.rect.height - safeAreaPadding * 2;

			// 检查是否超出可用空间
			if (requiredWidth > availableWidth || requiredHeight > availableHeight)
			{
				needsAdjustment = true;
				// 使用较宽松的适配以保持游戏性
				float scaleX = availableWidth / requiredWidth;
				float scaleY = availableHeight / requiredHeight;
				float adaptiveScale = Mathf.Min(scaleX, scaleY);

				config.spacing = flagSpacing * adaptiveScale;
				config.flagSize = flagSize * adaptiveScale;
			}
		}

		// 如果不需要调整空间，只应用轻微的缩放因子
		if (!needsAdjustment)
		{
			config.spacing = flagSpacing * currentScaleFactor;
			config.flagSize = flagSize * currentScaleFactor;
		}

		// 确保国旗尺寸在合理范围内
		config.flagSize.x = Mathf.Clamp(config.flagSize.x, 60, 200);
		config.flagSize.y = Mathf.Clamp(config.flagSize.y, 36, 120);

		return config;
	}

	// 布局配置结构体
	[System.Serializable]
	public struct LayoutConfig
	{
		public float spacing;
		public Vector2 flagSize;
		public float scaleFactor;
	}

	/// <summary>
	/// 验证游戏参数的有效性
	/// 确保所有必需的组件和资源都已正确设置
	/// </summary>
	/// <param name="totalCount">国旗总数</param>
	/// <param name="targetCount">正确选择的国旗数量</param>
	/// <returns>参数是否有效</returns>
	private bool ValidateGenerationParameters(int totalCount, int targetCount)
	{
		// 确保预制体和容器已正确设置
		if (flagPrefab == null || flagsContainer == null)
			return false;
		
		// 确保根容器处于激活状态（防止因父对象未激活导致内容不可见）
		flagsContainer.gameObject.SetActive(true);
		
		// 确保国旗图片资源至少有2个（用于生成正确和错误选项）
		if (flagSprites.Count < 2)
			return false;

        // 确保正确选择的国旗数量不超过总数
        if (targetCount > totalCount)
            return false;

		return true;
	}

	/// <summary>
	/// 设置国旗网格容器的布局参数
	/// 配置网格容器的位置和大小
	/// </summary>
    private void SetupFlagsContainer()
    {
        // 获取国旗网格容器的RectTransform组件
        RectTransform containerRect = flagsContainer as RectTransform;
        // Stretches the container over 5–95% of the parent's width and 15–85% of its height with
        // zero offsets. It runs before CalculateLayout, which reads this rect.
        if (containerRect != null)
        {
            // 设置容器的锚点和偏移量
            containerRect.anchorMin = new Vector2(0.05f, 0.15f);    // 左下角锚点
            containerRect.anchorMax = new Vector2(0.95f, 0.85f);    // 右上角锚点
            containerRect.offsetMin = Vector2.zero;                // 左下角偏移
            containerRect.offsetMax = Vector2.zero;                // 右上角偏移
            // Applied after zeroing the offsets, this shifts the stretched box up 40 units without
            // changing its size.
            containerRect.anchoredPosition = new Vector2(0f, 40f); // 向上偏移40像素
        }
    }

    /// <summary>
    /// 选择要使用的国旗对（目标国旗和干扰国旗）
    /// 根据游戏难度设置，可以选择相似国旗或完全不同的国旗组合
    /// </summary>
	private void ChooseFlagPair()
	{
        // 根据难度设置选择国旗组合
        if (useSimilarFlags && similarFlagGroups.Count > 0 && UnityEngine.Random.value < similarFlagProbability)
		{
            // 随机选择一个相似国旗组
            int groupIndex = UnityEngine.Random.Range(0, similarFlagGroups.Count);
            int[] group = similarFlagGroups[groupIndex];
            
            // 确保组内有足够的旗帜（至少2个）
            if (group.Length >= 2)
            {
                // Clamping keeps indices inside a short list. With 3 sprites, {4,7} clamps to 2
                // and 2, and that case is sent to random selection below.
                int flag1Index = Mathf.Clamp(group[0], 0, flagSprites.Count - 1);
                int flag2Index = Mathf.Clamp(group[1], 0, flagSprites.Count - 1);

                // 索引被限制到同一张图片时改用随机选择
                if (flag1Index == flag2Index)
                {
                    ChooseRandomFlags();
                    return;
                }
                
                // 随机交换目标旗帜和干扰旗帜的顺序
                bool swapFlags = UnityEngine.Random.value > 0.5f;
                commonFlagSprite = swapFlags ? flagSprites[flag2Index] : flagSprites[flag1Index];
                targetFlagSprite = swapFlags ? flagSprites[flag1Index] : flagSprites[flag2Index];
            }
            else
            {
                // 如果组内旗帜不足，使用随机选择
                ChooseRandomFlags();
            }
        }
        else
        {
            // 选择完全不同的两个国旗
            ChooseRandomFlags();
        }
    }
    
    /// <summary>
    /// 随机选择两个不同的国旗
    /// </summary>
    private void ChooseRandomFlags()
    {
        // 选择第一个国旗索引
        int randomIndex1 = UnityEngine.Random.Range(0, flagSprites.Count);
        
        // 选择第二个国旗索引（确保不与第一个相同）
        int randomIndex2;
        // Terminates because validation requires at least two sprites.
        do
        {
            randomIndex2 = UnityEngine.Random.Range(0, flagSprites.Count);
        } while (randomIndex2 == randomIndex1);

        // 随机交换目标旗帜和干扰旗帜的顺序
        bool swapFlags = UnityEngine.Random.value > 0.5f;
        commonFlagSprite = swapFlags ? flagSprites[randomIndex2] : flagSprites[randomIndex1];
        targetFlagSprite = swapFlags ? flagSprites[randomIndex1] : flagSprites[randomIndex2];
    }

    /// <summary>
    /// 清除所有已生成的国旗对象
    /// 用于准备新一轮游戏或重置游戏状态
    /// </summary>
    public void ClearFlags()
    {
        // 销毁国旗列表中的所有对象（从后往前删除）
        for (int i = spawnedFlags.Count - 1; i >= 0; i--)
        {
            // Unity's null check also skips flags that were already destroyed elsewhere.
            if (spawnedFlags[i] != null && spawnedFlags[i].gameObject != null)
            {
                Destroy(spawnedFlags[i].gameObject);
            }
        }
        spawnedFlags.Clear();

        // 清理国旗容器中的所有子对象（兜底）
        if (flagsContainer != null)
        {
			// 从后往前清理，避免遍历时索引错乱
			for (int i = flagsContainer.childCount - 1; i >= 0; i--)
			{
				// Destroy takes effect at the end of the frame, so the old children still exist
				// while new flags are instantiated in the same call.
				Destroy(flagsContainer.GetChild(i).gameObject);
			}
        }
	}
	
	private void OnDestroy()
	{
		ClearFlags();

		// 清理引用
		commonFlagSprite = null;
		targetFlagSprite = null;
		spawnedFlags = null;
        similarFlagGroups.Clear();
	}
}
