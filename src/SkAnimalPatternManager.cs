/*
 * Swaps the main textures of two shared materials, redMaterial and blueMaterial, between texture
 * pairs held in animalPatterns. Start calls Initialize. Initialize fills in missing materials or
 * patterns by searching loaded objects and Resources, tunes texture size and compression to system
 * memory, optionally downsizes each pattern's textures, and applies the pattern at
 * currentPatternIndex. NextPattern, PreviousPattern and SetPattern move that index and reapply it,
 * but only once isInitialized is set, which happens only when Initialize reaches its end.
 * Downsizing replaces the references stored inside each AnimalPattern, so later applies and the
 * memory report see the smaller textures.
 */
using UnityEngine;
using System;

/// <summary>
/// SkAnimalPatternManager - 动物图案管理器
/// 
/// 动物图案管理系统！
/// 用于管理斑马、豹子、长颈鹿等不同动物图案的切换
/// 支持多种图案类型，可随时动态切换
/// </summary>
public class SkAnimalPatternManager : MonoBehaviour
{
    /// <summary>
    /// Each entry pairs one texture for redMaterial with one for blueMaterial. The array order is
    /// the order that NextPattern and PreviousPattern cycle through.
    /// </summary>
    [Header("动物图案配置")]
    public AnimalPattern[] animalPatterns;       // 动物图案数组
    
    /// <summary>
    /// Every renderer that shares these material objects shows whatever texture ApplyCurrentPattern
    /// assigns to them.
    /// </summary>
    [Header("材质引用")]
    public Material redMaterial;                 // 红色材质
    public Material blueMaterial;                // 蓝色材质
    
    /// <summary>
    /// Initialize reads this when it first applies a pattern. A value outside the array makes
    /// ApplyCurrentPattern log an error and leave both materials unchanged.
    /// </summary>
    [Header("当前状态")]
    public int currentPatternIndex = 0;          // 当前图案索引
    
    /// <summary>
    /// InitializeTextureOptimization overwrites these three fields based on system memory, so the
    /// Inspector values never reach CompressTexture during Initialize.
    /// </summary>
    [Header("移动设备优化")]
    public bool enableTextureCompression = true; // 是否启用纹理压缩
    public int maxTextureSize = 512;            // 最大纹理尺寸（移动设备优化）
    public bool preloadTextures = false;        // 预加载纹理（根据设备状态调整）
    
    /// <summary>
    /// Gates NextPattern, PreviousPattern and SetPattern. It stays false if Initialize returns
    /// early on any configuration error.
    /// </summary>
    private bool isInitialized = false;          // 是否已初始化
    /// <summary>
    /// Holds one flag per pattern and is allocated in InitializeTextureOptimization.
    /// CompressAllTextures skips indices already marked, and SetTextureOptimization clears all of
    /// them.
    /// </summary>
    private bool[] texturesCompressed;          // 纹理是否已压缩

    private void Start()
    {
        // 初始化
        Initialize();
    }

    /// <summary>
    /// 初始化动物图案管理器
    /// </summary>
    public void Initialize()
    {
        // 1. 配置检查和自动修复
        if (animalPatterns == null || animalPatterns.Length == 0 || 
            redMaterial == null || blueMaterial == null)
        {
            // Auto configuration runs when any one of the four pieces is missing. The checks that
            // follow verify that the search actually supplied both materials and the array.
            Debug.LogWarning("检测到配置缺失，尝试自动配置...");
            // TryAutoConfiguration returns true if it set at least one field. That can still leave
            // a material or the pattern array missing, which is why steps 2 and 3 repeat the
            // checks.
            if (!TryAutoConfiguration())
            {
                Debug.LogError("自动配置失败！请手动在Inspector中配置或使用SkAutoConfigHelper。");
                return;
            }
        }
        
        // 2. 检查动物图案数组
        if (animalPatterns == null || animalPatterns.Length == 0)
        {
            Debug.LogError("动物图案数组为空！请在Inspector中配置动物图案。");
            return;
        }

        // 3. 检查材质
        if (redMaterial == null || blueMaterial == null)
        {
            Debug.LogError("材质引用为空！请在Inspector中拖拽RedMat和BlueMat。");
            return;
        }
        
        // 4. 纹理优化初始化
        InitializeTextureOptimization();
        
        // 5. 应用当前图案
        ApplyCurrentPattern();

        // This is set even if ApplyCurrentPattern logged an error and returned without changing
        // the materials.
        isInitialized = true;
        Debug.Log("动物图案管理器初始化完成");
    }
    
    /// <summary>
    /// 尝试自动配置
    /// </summary>
    private bool TryAutoConfiguration()
    {
        // Becomes true if any single field was filled, not only when all of them were.
        bool configured = false;
        
        // 自动查找材质
        if (redMaterial == null || blueMaterial == null)
        {
            // FindObjectsOfTypeAll also returns assets already loaded into memory, not only scene
            // objects. A material is picked up only if it is loaded under the exact name RedMat or
            // BlueMat.
            Material[] materials = Resources.FindObjectsOfTypeAll<Material>();
            foreach (Material mat in materials)
            {
                // The null checks keep the first match of each name, so later objects with the
                // same name are ignored.
                if (mat.name == "RedMat" && redMaterial == null)
                {
                    redMaterial = mat;
                    configured = true;
                    Debug.Log("自动找到RedMat材质");
                }
                else if (mat.name == "BlueMat" && blueMaterial == null)
                {
                    blueMaterial = mat;
                    configured = true;
                    Debug.Log("自动找到BlueMat材质");
                }
            }
        }
        
        // 自动创建图案配置（如果数组为空）
        if (animalPatterns == null || animalPatterns.Length == 0)
        {
            // 检查是否有纹理文件
            Texture2D redTexture = Resources.Load<Texture2D>("hong1");
            // Resources.Load returns null when no Texture2D exists at that path inside a Resources
            // folder.
            Texture2D blueTexture = Resources.Load<Texture2D>("lan1");
            
            // Falls back to textures already in memory when either load failed. A texture that
            // Load did find is kept, because of the null checks below.
            if (redTexture == null || blueTexture == null)
            {
                // 尝试在已加载的纹理中查找
                Texture2D[] textures = Resources.FindObjectsOfTypeAll<Texture2D>();
                foreach (Texture2D tex in textures)
                {
                    if (tex.name == "hong1" && redTexture == null)
                        redTexture = tex;
                    else if (tex.name == "lan1" && blueTexture == null)
                        blueTexture = tex;
                }
            }
            
            // Both textures are required. If only one is found, the array stays empty and
            // configured reflects only the material search.
            if (redTexture != null && blueTexture != null)
            {
                // 创建默认图案配置
                animalPatterns = new AnimalPattern[1];
                // Creates exactly one pattern, so NextPattern and PreviousPattern both stay on
                // index 0.
                animalPatterns[0] = new AnimalPattern
                {
                    patternName = "默认图案",
                    redTexture = redTexture,
                    blueTexture = blueTexture
                };
                configured = true;
                Debug.Log("自动配置默认图案成功");
            }
        }
        
        return configured;
    }
    
    /// <summary>
    /// 初始化纹理优化
    /// </summary>
    private void InitializeTextureOptimization()
    {
        // 初始化纹理压缩状态数组
        texturesCompressed = new bool[animalPatterns.Length];
        
        // 根据设备性能调整设置
        if (SystemInfo.systemMemorySize < 4096)
        {
            // 低内存设备
            maxTextureSize = 512;
            // systemMemorySize is reported in megabytes. For example, a device reporting 2048 MB
            // gets maxTextureSize 512 with compression on.
            enableTextureCompression = true;
            preloadTextures = false;
        }
        else
        {
            // 高端设备
            maxTextureSize = 1024;
            // At 4096 MB or more compression is switched off, so CompressAllTextures is not called
            // and textures keep their original size.
            enableTextureCompression = false;
            preloadTextures = true;
        }
        
        // 预压缩所有纹理（根据设置）
        if (enableTextureCompression)
        {
            // Runs before ApplyCurrentPattern in Initialize, so the first pattern applied already
            // uses the resized textures.
            CompressAllTextures();
        }
    }
    
    /// <summary>
    /// 压缩所有纹理
    /// </summary>
    private void CompressAllTextures()
    {
        // texturesCompressed must already have the same length as animalPatterns.
        // InitializeTextureOptimization allocates it just before calling here.
        for (int i = 0; i < animalPatterns.Length; i++)
        {
            if (!texturesCompressed[i])
            {
                CompressPatternTextures(i);
                texturesCompressed[i] = true;
            }
        }
    }
    
    /// <summary>
    /// 压缩指定图案的纹理
    /// </summary>
    /// <param name="patternIndex">图案索引</param>
    private void CompressPatternTextures(int patternIndex)
    {
        // Indices outside the array are ignored without logging.
        if (patternIndex < 0 || patternIndex >= animalPatterns.Length) return;
        
        AnimalPattern pattern = animalPatterns[patternIndex];
        
        // 压缩红色纹理
        if (pattern.redTexture != null)
        {
            // AnimalPattern is a class, so this assignment replaces the texture reference stored
            // in the manager's own array.
            pattern.redTexture = CompressTexture(pattern.redTexture);
        }
        
        // 压缩蓝色纹理
        if (pattern.blueTexture != null)
        {
            pattern.blueTexture = CompressTexture(pattern.blueTexture);
        }
        
        // The flag is set even when CompressTexture returned both textures unchanged.
        pattern.isCompressed = true;
    }
    
    /// <summary>
    /// 压缩纹理
    /// </summary>
    /// <param name="originalTexture">原始纹理</param>
    /// <returns>压缩后的纹理</returns>
    private Texture2D CompressTexture(Texture2D originalTexture)
    {
        // Returns the same object when compression is off, which leaves the pattern pointing at
        // its original texture.
        if (originalTexture == null || !enableTextureCompression) 
            return originalTexture;
        
        // 计算新的尺寸
        int newWidth = Mathf.Min(originalTexture.width, maxTextureSize);
        // Each side is capped separately, without keeping the aspect ratio. For example, a
        // 2048x1024 texture with maxTextureSize 512 becomes 512x512.
        int newHeight = Mathf.Min(originalTexture.height, maxTextureSize);
        
        // 如果尺寸没有改变，直接返回
        if (newWidth == originalTexture.width && newHeight == originalTexture.height)
            return originalTexture;
        
        // 创建压缩后的纹理
        RenderTexture rt = RenderTexture.GetTemporary(newWidth, newHeight, 0, RenderTextureFormat.ARGB32);
        // Blit draws the source scaled onto the smaller render texture on the GPU.
        Graphics.Blit(originalTexture, rt);
        
        // ReadPixels copies from whichever render texture is active, so rt must be made active
        // before reading.
        RenderTexture.active = rt;
        Texture2D compressedTexture = new Texture2D(newWidth, newHeight, TextureFormat.RGBA32, false);
        compressedTexture.ReadPixels(new Rect(0, 0, newWidth, newHeight), 0, 0);
        // Apply uploads the pixels just read into the new texture so that it can be rendered.
        compressedTexture.Apply();
        
        // Clearing the active target before releasing rt returns the temporary texture to Unity's
        // pool. The new Texture2D keeps its own copy of the pixels.
        RenderTexture.active = null;
        RenderTexture.ReleaseTemporary(rt);
        
        // 设置纹理参数（优化动物图案显示）
        compressedTexture.filterMode = FilterMode.Bilinear;
        // Clamp stops edge pixels from wrapping to the opposite side when UVs reach 0 or 1.
        compressedTexture.wrapMode = TextureWrapMode.Clamp;
        
        return compressedTexture;
    }

    /// <summary>
    /// 切换到下一个图案
    /// </summary>
    public void NextPattern()
    {
        if (!isInitialized)
        {
            return;
        }
        
        // The modulo wraps forward. With 3 patterns, index 2 moves to 0.
        currentPatternIndex = (currentPatternIndex + 1) % animalPatterns.Length;
        ApplyCurrentPattern();
    }

    /// <summary>
    /// 切换到上一个图案
    /// </summary>
    public void PreviousPattern()
    {
        if (!isInitialized)
        {
            return;
        }
        
        // Adding the length before the modulo keeps the result non-negative. With 3 patterns,
        // index 0 becomes (0 - 1 + 3) % 3 = 2.
        currentPatternIndex = (currentPatternIndex - 1 + animalPatterns.Length) % animalPatterns.Length;
        ApplyCurrentPattern();
    }

    /// <summary>
    /// 应用当前图案
    /// </summary>
    private void ApplyCurrentPattern()
    {
        // currentPatternIndex is a public field and can be set from outside, so this check keeps
        // the array access from throwing.
        if (currentPatternIndex < 0 || currentPatternIndex >= animalPatterns.Length)
        {
            Debug.LogError($"图案索引越界：{currentPatternIndex}");
            return;
        }

        AnimalPattern pattern = animalPatterns[currentPatternIndex];

        // 检查纹理是否为空
        if (pattern.redTexture == null || pattern.blueTexture == null)
        {
            // If either texture is missing, neither material is changed, so this method does not
            // leave the two materials on different patterns.
            Debug.LogError($"图案'{pattern.patternName}'的纹理为空！");
            return;
        }

        // 更新红色材质的纹理
        if (redMaterial != null)
        {
            redMaterial.mainTexture = pattern.redTexture;
            Debug.Log($"红色材质纹理已设置：{pattern.redTexture.name}");
        }

        // 更新蓝色材质的纹理
        if (blueMaterial != null)
        {
            blueMaterial.mainTexture = pattern.blueTexture;
            Debug.Log($"蓝色材质纹理已设置：{pattern.blueTexture.name}");
        }

        Debug.Log($"图案'{pattern.patternName}'已应用");
    }

    /// <summary>
    /// 获取当前图案名称
    /// </summary>
    /// <returns>当前图案名称</returns>
    public string GetCurrentPatternName()
    {
        // An out-of-range index returns the fixed fallback name instead of throwing.
        if (currentPatternIndex >= 0 && currentPatternIndex < animalPatterns.Length)
        {
            return animalPatterns[currentPatternIndex].patternName;
        }
        return "未知图案";
    }

    /// <summary>
    /// 获取图案总数
    /// </summary>
    /// <returns>图案总数</returns>
    public int GetPatternCount()
    {
        // Returns 0 when the array was never assigned.
        return animalPatterns?.Length ?? 0;
    }

    /// <summary>
    /// 设置指定图案
    /// </summary>
    /// <param name="index">图案索引</param>
    public void SetPattern(int index)
    {
        if (!isInitialized)
        {
            return;
        }
        
        // Valid indices run from 0 to Length - 1. Any other index only logs a warning and keeps
        // the current pattern.
        if (index >= 0 && index < animalPatterns.Length)
        {
            currentPatternIndex = index;
            ApplyCurrentPattern();
        }
        else
        {
            Debug.LogWarning($"无效的图案索引：{index}");
        }
    }

    /// <summary>
    /// 获取当前图案索引
    /// </summary>
    /// <returns>当前图案索引</returns>
    public int GetCurrentPatternIndex()
    {
        return currentPatternIndex;
    }
    
    /// <summary>
    /// 设置纹理优化参数
    /// </summary>
    /// <param name="enableCompression">是否启用压缩</param>
    /// <param name="maxSize">最大尺寸</param>
    public void SetTextureOptimization(bool enableCompression, int maxSize)
    {
        enableTextureCompression = enableCompression;
        // Keeps the size within 128 to 1024. Passing 2048 stores 1024, and passing 64 stores 128.
        maxTextureSize = Mathf.Clamp(maxSize, 128, 1024);
        
        // 重置压缩状态
        if (texturesCompressed != null)
        {
            // Clearing the flags lets CompressAllTextures process every pattern again the next
            // time it runs. The textures already stored in the array stay as they are.
            for (int i = 0; i < texturesCompressed.Length; i++)
            {
                texturesCompressed[i] = false;
            }
        }
        
        if (isInitialized)
        {
            // Reapplies the current pattern's textures to both materials.
            ApplyCurrentPattern();
        }
    }
    
    /// <summary>
    /// 清理纹理内存
    /// </summary>
    public void ReleaseUnusedTextures()
    {
        // Triggers a managed garbage collection and does nothing else; no texture is destroyed or
        // unloaded here.
        GC.Collect();
        Debug.Log("纹理内存清理完成（安全模式）");
    }
    
    /// <summary>
    /// 获取纹理内存使用信息
    /// </summary>
    /// <returns>内存使用信息</returns>
    public string GetTextureMemoryInfo()
    {
        if (animalPatterns == null) return "无图案数据";
        
        long totalMemory = 0;
        int compressedCount = 0;
        
        for (int i = 0; i < animalPatterns.Length; i++)
        {
            AnimalPattern pattern = animalPatterns[i];
            
            if (pattern.redTexture != null)
            {
                // Each size is estimated from the texture's dimensions by CalculateTextureMemory.
                totalMemory += CalculateTextureMemory(pattern.redTexture);
            }
            
            if (pattern.blueTexture != null)
            {
                totalMemory += CalculateTextureMemory(pattern.blueTexture);
            }
            
            // The flag array is null until InitializeTextureOptimization runs, and it keeps its
            // old length if animalPatterns is replaced later.
            if (texturesCompressed != null && i < texturesCompressed.Length && texturesCompressed[i])
            {
                compressedCount++;
            }
        }
        
        // For example, one pattern with two 512x512 textures totals 2,097,152 bytes, which is
        // shown as 2.00MB.
        float memoryMB = totalMemory / (1024.0f * 1024.0f);
        return $"纹理内存: {memoryMB:F2}MB, 已压缩: {compressedCount}/{animalPatterns.Length}";
    }
    
    /// <summary>
    /// 计算纹理内存大小
    /// </summary>
    /// <param name="texture">纹理</param>
    /// <returns>内存大小（字节）</returns>
    private long CalculateTextureMemory(Texture2D texture)
    {
        if (texture == null) return 0;
        // Counts 4 bytes per pixel and no mipmap levels, whatever the texture's actual format.
        return texture.width * texture.height * 4; // RGBA32
    }

    /// <summary>
    /// 销毁时清理内存
    /// </summary>
    private void OnDestroy()
    {
        // 清理纹理内存
        ReleaseUnusedTextures();
        
        Debug.Log("SkAnimalPatternManager已清理");
    }

    /// <summary>
    /// 动物图案结构类
    /// </summary>
    [Serializable]
    public class AnimalPattern
    {
        /// <summary>
        /// Used in log messages and returned by GetCurrentPatternName.
        /// </summary>
        public string patternName;           // 图案名称（如：斑马图案、豹子图案等）
        public Texture2D redTexture;         // 红色材质的纹理
        public Texture2D blueTexture;        // 蓝色材质的纹理
        /// <summary>
        /// Kept out of Unity serialization, so it is not saved with the object and starts false
        /// after loading.
        /// </summary>
        [NonSerialized]
        public bool isCompressed = false;    // 纹理是否已压缩
    }
}
