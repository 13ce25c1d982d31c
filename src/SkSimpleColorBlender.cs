/*
 * Renders two GameObjects, each on its own named layer, through two extra orthographic cameras
 * into separate render textures, then blits them through a blend material into a third texture
 * shown on a UI RawImage. Initialize, called from Start, runs its steps in a fixed order: device
 * tuning picks resolution and redraw rate, the layers are assigned, the textures are created, the
 * cameras are pointed at those textures, and the material is bound to them. Update then keeps the
 * layer cameras on the main camera's pose and redraws the result, throttled to updateInterval in
 * performance mode. SetTextureResolution rebuilds the textures and rebinds them, and OnDestroy
 * tears down the cameras, textures and material.
 */
using UnityEngine;
using UnityEngine.UI;

public class SkSimpleColorBlender : MonoBehaviour
{
    [Header("图案引用")]
    public GameObject redAnimal; // 红色小动物
    public GameObject blueAnimal; // 蓝色小动物
    
    [Header("图层设置")]
    public LayerMask redLayer = 8; // RedLayer
    public LayerMask blueLayer = 9; // BlueLayer
    
    [Header("摄像机配置")]
    public Camera redCamera; // 红色图层摄像机
    public Camera blueCamera; // 蓝色图层摄像机
    /// <summary>
    /// Reference pose for the layer cameras; SetupCameras fills it from Camera.main or any found
    /// camera when left empty.
    /// </summary>
    public Camera mainCamera; // 主摄像机
    
    [Header("渲染质量设置")]
    public int textureResolution = 1024; // 增加到1024，提高清晰度
    /// <summary>
    /// Read only as the divisor for updateInterval while performance mode is on.
    /// </summary>
    public int updateFrequency = 60; // 提高更新频率到60FPS
    /// <summary>
    /// Sets the texture sample count, whether the textures get a depth buffer, and whether the
    /// layer cameras allow MSAA.
    /// </summary>
    public bool enableAntiAliasing = true; // 启用反锯齿
    /// <summary>
    /// Picks Point over Bilinear filtering for all three textures; every branch of
    /// OptimizeForMobileDevice sets it true before the textures are made.
    /// </summary>
    public bool usePointFiltering = true; // 使用点过滤保持清晰度
    
    [Header("渲染纹理")]
    public RenderTexture redTexture;
    public RenderTexture blueTexture;
    public RenderTexture resultTexture;

    [Header("混合显示")]
    public RawImage blendResultImage;
    /// <summary>
    /// If left empty, SetupBlendMaterial builds one from a shader it looks up by name.
    /// </summary>
    public Material blendMaterial;

    // 移动设备优化设置
    public bool enablePerformanceMode;

    // 性能优化相关
    private float updateTimer = 0f;
    /// <summary>
    /// Seconds between redraws in performance mode, and 0 means every frame. For example,
    /// updateFrequency 45 gives about 0.0222 s.
    /// </summary>
    private float updateInterval;
    /// <summary>
    /// Set to true by screen-size changes and by ForceUpdate.
    /// </summary>
    private bool needsTextureUpdate = true;
    private int cachedScreenWidth;
    private int cachedScreenHeight;
    /// <summary>
    /// Keeps Update idle until Initialize has finished, and decides whether SetTextureResolution
    /// rebuilds the textures at once.
    /// </summary>
    private bool isInitialized = false;
    
    void Start()
    {
        Initialize();
    }

    /// <summary>
    /// 初始化混合器
    /// </summary>
    public void Initialize()
    {
        // Order matters here. Device tuning must come before CreateRenderTextures, which reads
        // textureResolution, enableAntiAliasing and usePointFiltering. The textures must exist
        // before SetupCameras and SetupBlendMaterial hand them to the cameras and the material.
        OptimizeForMobileDevice();
        SetupLayers();
        CreateRenderTextures();
        SetupCameras();
        SetupBlendMaterial();
        
        // 将混合结果显示到UI RawImage
        if (blendResultImage != null)
        {
            // resultTexture is filled by the blit in Update, so the image shows the blended output
            // rather than either layer texture.
            blendResultImage.texture = resultTexture;
            
            // 重置RawImage设置，确保最佳显示
            blendResultImage.color = Color.white;
            // With raycastTarget off, the image does not catch UI pointer events.
            blendResultImage.raycastTarget = false;
            
            // 重置材质，让RawImage显示纹理而不受材质影响
            blendResultImage.material = null;
            
            // 设置UV坐标确保完整显示
            blendResultImage.uvRect = new Rect(0, 0, 1, 1);
            
            // 确保RawImage组件启用
            blendResultImage.gameObject.SetActive(true);
            // Both the GameObject and the component are switched on, because either one being off
            // hides the image.
            blendResultImage.enabled = true;
            
            Debug.Log($"混合结果已赋给UI RawImage，纹理分辨率：{textureResolution}x{textureResolution}");
        }
        else
        {
            Debug.LogError("blendResultImage为空，请在Inspector中拖拽BlendResultImage引用！");
        }
        // The screen size is cached here so that CheckScreenSizeChange reacts only to later
        // changes.
        cachedScreenWidth = Screen.width;
        cachedScreenHeight = Screen.height;
        // Set last, so Update does nothing until every step above has run.
        isInitialized = true;
    }

    /// <summary>
    /// 移动设备优化设置
    /// </summary>
    private void OptimizeForMobileDevice()
    {
        // 保持高清设置，不降低质量
        if (enablePerformanceMode)
        {
            // 根据设备内存动态调整
            if (SystemInfo.systemMemorySize < 2048) // 低端设备
            {
                // Memory tiers use SystemInfo.systemMemorySize in MB. Below 2048 gives 512 px at
                // 30 per second, below 4096 gives 768 px at 45, and anything else gives 1024 px at
                // 60. These values replace whatever the Inspector set.
                textureResolution = 512;
                updateFrequency = 30;
                enableAntiAliasing = false;
                usePointFiltering = true; // 即使是低端设备也保持点过滤
                Debug.Log("低端设备：使用基础清晰度设置");
            }
            else if (SystemInfo.systemMemorySize < 4096) // 中端设备
            {
                textureResolution = 768;
                updateFrequency = 45;
                enableAntiAliasing = false;
                usePointFiltering = true; // 中端设备保持点过滤
                Debug.Log("中端设备：使用中等清晰度设置");
            }
            else // 高端设备
            {
                textureResolution = 1024;
                updateFrequency = 60;
                enableAntiAliasing = true;
                usePointFiltering = true; // 高端设备保持点过滤
                Debug.Log("高端设备：使用高清晰度设置");
            }
            
            // For example, 30 gives an interval of about 0.0333 s, so Update redraws at most about
            // 30 times per second whatever the frame rate.
            updateInterval = 1f / updateFrequency;
        }
        else
        {
            // 即使不启用性能模式，也保持高清设置
            updateInterval = 0f; // 实时更新
            // Outside performance mode, resolution, frequency and anti-aliasing keep their
            // Inspector values, and only the filtering is forced to point.
            usePointFiltering = true; // 所有设备都使用点过滤
        }
    }

    /// <summary>
    /// 设置图层
    /// </summary>
    private void SetupLayers()
    {
        // 按名称查找图层
        int redLayerIndex = LayerMask.NameToLayer("RedLayer");
        // NameToLayer returns -1 for a missing name. In that case the animal keeps its current
        // layer and only an error is logged.
        int blueLayerIndex = LayerMask.NameToLayer("BlueLayer");
        
        if (redAnimal != null)
        {
            if (redLayerIndex != -1)
            {
                // Only the root object's layer changes; child objects keep their own layers and
                // are culled by those layers.
                redAnimal.layer = redLayerIndex;
            }
            else
            {
                Debug.LogError("找不到RedLayer！请确保在Project Settings -> Tags and Layers中创建了RedLayer");
            }
        }

        if (blueAnimal != null)
        {
            if (blueLayerIndex != -1)
            {
                blueAnimal.layer = blueLayerIndex;
            }
            else
            {
                Debug.LogError("找不到BlueLayer！请确保在Project Settings -> Tags and Layers中创建了BlueLayer");
            }
        }
    }

    /// <summary>
    /// 创建高清渲染纹理
    /// </summary>
    private void CreateRenderTextures()
    {
        // 使用ARGB32格式，保持颜色精度
        RenderTextureFormat format = RenderTextureFormat.ARGB32;
        
        // 启用抗锯齿时使用深度缓冲
        int depth = enableAntiAliasing ? 16 : 0;
        // With anti-aliasing on, the textures get a 16-bit depth buffer and 2 samples; with it
        // off, they get no depth buffer and 1 sample, which means no multisampling.
        int antiAliasing = enableAntiAliasing ? 2 : 1; // 2x抗锯齿
        
        // 使用点过滤保持清晰度
        FilterMode filterMode = usePointFiltering ? FilterMode.Point : FilterMode.Bilinear;
        
        // 创建红色图层纹理
        if (redTexture == null)
        {
            // Each new texture is square at textureResolution, e.g. 768x768 on a mid-tier device.
            // Clamp wrapping keeps sampling at an edge from pulling in pixels from the opposite
            // side.
            redTexture = new RenderTexture(textureResolution, textureResolution, depth, format);
            redTexture.name = $"RedTexture_HighQuality_{textureResolution}";
            redTexture.filterMode = filterMode; // 使用点过滤保持清晰度
            redTexture.wrapMode = TextureWrapMode.Clamp;
            redTexture.antiAliasing = antiAliasing;
            // Create allocates the GPU resource now instead of on first use.
            redTexture.Create();
            
            Debug.Log($"创建红色纹理：{textureResolution}x{textureResolution}，过滤模式：{filterMode}");
        }

        // 创建蓝色图层纹理
        if (blueTexture == null)
        {
            blueTexture = new RenderTexture(textureResolution, textureResolution, depth, format);
            blueTexture.name = $"BlueTexture_HighQuality_{textureResolution}";
            blueTexture.filterMode = filterMode; // 使用点过滤保持清晰度
            blueTexture.wrapMode = TextureWrapMode.Clamp;
            blueTexture.antiAliasing = antiAliasing;
            blueTexture.Create();
            
            Debug.Log($"创建蓝色纹理：{textureResolution}x{textureResolution}，过滤模式：{filterMode}");
        }

        // 创建混合结果纹理
        if (resultTexture == null)
        {
            // The result uses the same size and format as the two inputs, so the blit maps them
            // pixel for pixel.
            resultTexture = new RenderTexture(textureResolution, textureResolution, depth, format);
            resultTexture.name = $"ResultTexture_HighQuality_{textureResolution}";
            resultTexture.filterMode = filterMode; // 使用点过滤保持清晰度
            resultTexture.wrapMode = TextureWrapMode.Clamp;
            resultTexture.antiAliasing = antiAliasing;
            resultTexture.Create();
            
            Debug.Log($"创建混合结果纹理：{textureResolution}x{textureResolution}，过滤模式：{filterMode}");
        }
    }

    /// <summary>
    /// 设置摄像机
    /// </summary>
    private void SetupCameras()
    {
        // 如果没有指定主摄像机，自动查找
        if (mainCamera == null)
        {
            // Camera.main needs a camera tagged MainCamera; otherwise the first Camera that
            // FindObjectOfType returns is taken.
            mainCamera = Camera.main;
            if (mainCamera == null)
            {
                mainCamera = FindObjectOfType<Camera>();
            }
        }

        // 创建红色图层摄像机
        if (redCamera == null)
        {
            // Whichever camera ends up in redCamera or blueCamera, created here or assigned, has
            // its GameObject destroyed in OnDestroy.
            GameObject redCamObj = new GameObject("RedCamera_Mobile");
            redCamera = redCamObj.AddComponent<Camera>();
        }
        
        // 按名称查找图层
        int redLayerIndex = LayerMask.NameToLayer("RedLayer");
        int blueLayerIndex = LayerMask.NameToLayer("BlueLayer");
        
        if (redLayerIndex != -1)
        {
            // The culling mask has a single bit set, so the camera draws only that layer. For
            // example, layer 10 gives 1 << 10 = 1024.
            redCamera.cullingMask = 1 << redLayerIndex;
        }
        else
        {
            // 如果仍然找不到，使用Layer 8作为回退
            redCamera.cullingMask = 1 << 8;
            // With the name missing, the camera still renders layer 8, which is mask 256.
            Debug.LogError("找不到RedLayer，使用Layer 8作为回退");
        }
        
        // The camera draws into redTexture instead of the screen. Clearing to Color.clear each
        // frame leaves alpha 0 wherever nothing on the layer is drawn.
        redCamera.targetTexture = redTexture;
        redCamera.clearFlags = CameraClearFlags.SolidColor;
        redCamera.backgroundColor = Color.clear; // 透明背景
        redCamera.orthographic = true;
        // Size 5 makes the view 10 world units tall, and on a square target it is also 10 units
        // wide.
        redCamera.orthographicSize = 5f;
        redCamera.nearClipPlane = 0.1f;
        redCamera.farClipPlane = 100f;
        redCamera.enabled = true;
        // A lower depth renders earlier, so the red camera (-2) renders before the blue one (-1).
        redCamera.depth = -2; // 更高的优先级
        redCamera.allowHDR = false;
        // MSAA is allowed only when the textures were created with 2 samples.
        redCamera.allowMSAA = enableAntiAliasing;
        
        // 同步摄像机位置
        if (mainCamera != null)
        {
            // The pose is copied once here, and SyncCameraPositions repeats it every redraw so
            // that both layer views follow the main camera.
            redCamera.transform.position = mainCamera.transform.position;
            redCamera.transform.rotation = mainCamera.transform.rotation;
        }

        // 创建蓝色图层摄像机
        if (blueCamera == null)
        {
            GameObject blueCamObj = new GameObject("BlueCamera_Mobile");
            blueCamera = blueCamObj.AddComponent<Camera>();
        }
        
        // 按名称查找到的图层
        if (blueLayerIndex != -1)
        {
            blueCamera.cullingMask = 1 << blueLayerIndex;
        }
        else
        {
            // 如果仍然找不到，使用Layer 9作为回退
            blueCamera.cullingMask = 1 << 9;
            Debug.LogError("找不到BlueLayer，使用Layer 9作为回退");
        }
        
        blueCamera.targetTexture = blueTexture;
        blueCamera.clearFlags = CameraClearFlags.SolidColor;
        blueCamera.backgroundColor = Color.clear; // 透明背景
        blueCamera.orthographic = true;
        blueCamera.orthographicSize = 5f;
        blueCamera.nearClipPlane = 0.1f;
        blueCamera.farClipPlane = 100f;
        blueCamera.enabled = true;
        blueCamera.depth = -1;
        blueCamera.allowHDR = false;
        blueCamera.allowMSAA = enableAntiAliasing;
        
        // 同步摄像机位置
        if (mainCamera != null)
        {
            blueCamera.transform.position = mainCamera.transform.position;
            blueCamera.transform.rotation = mainCamera.transform.rotation;
        }

        // 设置主摄像机不渲染红蓝图层
        if (mainCamera != null)
        {
            // Both layer bits are removed from the main camera's existing mask, so the animals do
            // not appear in its direct view. For example, a mask of everything (-1) with layers 8
            // and 9 becomes -1 & ~256 & ~512, which clears only those two bits.
            int currentMask = mainCamera.cullingMask;
            if (redLayerIndex != -1 && blueLayerIndex != -1)
            {
                int redLayerMask = 1 << redLayerIndex;
                int blueLayerMask = 1 << blueLayerIndex;
                mainCamera.cullingMask = currentMask & ~redLayerMask & ~blueLayerMask;
            }
            else
            {
                // If either name is missing, the main camera's mask is left as it was.
                Debug.LogError($"Layer配置错误：RedLayer={redLayerIndex}, BlueLayer={blueLayerIndex}");
            }
        }
        else
        {
            Debug.LogError("找不到主摄像机！请确保场景中有Main Camera");
        }
        
        Debug.Log("摄像机配置完成（移动设备优化）");
    }

    /// <summary>
    /// 设置混合材质
    /// </summary>
    private void SetupBlendMaterial()
    {
        // Lookup order is the named custom shader, then Standard, then Unity's internal error
        // shader. A material supplied in the Inspector skips all three.
        if (blendMaterial == null)
        {
            // 首先尝试使用自定义着色器
            Shader customShader = Shader.Find("Custom/SkOverlapBlendShader");
            if (customShader != null)
            {
                blendMaterial = new Material(customShader);
                blendMaterial.name = "BlendMaterial_Custom";
                Debug.Log("✓ 成功找到自定义着色器：Custom/SkOverlapBlendShader");
            }
            else
            {
                // 自定义着色器不可用，使用简单着色器作为回退
                Debug.LogWarning("⚠ 找不到Custom/SkOverlapBlendShader，使用回退着色器");
                
                // 尝试使用Unity内置的简单着色器
                Shader fallbackShader = Shader.Find("Standard");
                if (fallbackShader != null)
                {
                    blendMaterial = new Material(fallbackShader);
                    blendMaterial.name = "BlendMaterial_Standard";
                    Debug.Log("✓ 使用回退着色器：Standard");
                }
                else
                {
                    // 最后的回退：创建一个简单的材质
                    blendMaterial = new Material(Shader.Find("Hidden/InternalErrorShader"));
                    blendMaterial.name = "BlendMaterial_Error";
                    Debug.LogError("❌ 所有着色器查找失败，使用错误着色器");
                }
            }
        }

        // 设置纹理引用
        if (blendMaterial != null)
        {
            // 如果使用自定义着色器，设置双纹理
            if (blendMaterial.shader.name.Contains("SkOverlapBlendShader"))
            {
                // The custom shader is recognised by a substring of its name and receives both
                // inputs as _RedTex and _BlueTex. Any other shader receives only the red texture
                // as _MainTex.
                blendMaterial.SetTexture("_RedTex", redTexture);
                blendMaterial.SetTexture("_BlueTex", blueTexture);
                Debug.Log("✓ 自定义着色器纹理设置完成");
            }
            else
            {
                // 如果使用简单着色器，只设置第一个纹理用于显示
                blendMaterial.SetTexture("_MainTex", redTexture);
                Debug.Log("✓ 回退着色器纹理设置完成（显示红色纹理）");
            }
        }
        
        Debug.Log($"混合材质设置完成（移动设备优化），使用着色器：{blendMaterial.shader.name}");
    }

    /// <summary>
    /// 同步摄像机位置
    /// </summary>
    private void SyncCameraPositions()
    {
        // Only position and rotation are copied; the orthographic size and clip planes set in
        // SetupCameras stay as they are.
        if (mainCamera != null)
        {
            if (redCamera != null)
            {
                redCamera.transform.position = mainCamera.transform.position;
                redCamera.transform.rotation = mainCamera.transform.rotation;
            }
            if (blueCamera != null)
            {
                blueCamera.transform.position = mainCamera.transform.position;
                blueCamera.transform.rotation = mainCamera.transform.rotation;
            }
        }
    }

    /// <summary>
    /// 清理渲染纹理，确保使用透明背景
    /// </summary>
    private void ClearRenderTexture(RenderTexture renderTexture)
    {
        if (renderTexture == null) return;
        
        // The previously active render target is saved and restored, so rendering that follows is
        // not left drawing into renderTexture.
        RenderTexture currentRenderTexture = RenderTexture.active;
        RenderTexture.active = renderTexture;
        
        // 清理为透明背景
        GL.Clear(true, true, Color.clear);
        
        RenderTexture.active = currentRenderTexture;
    }

    void Update()
    {
        if (!isInitialized) return;

        // 根据性能设置控制更新频率
        if (enablePerformanceMode)
        {
            // The timer is reset to 0 rather than reduced by the interval, so leftover time is
            // dropped. At 60 FPS with a 1/45 s interval, the first frame (0.0167 s) is skipped and
            // the second (0.0333 s) redraws, giving about 30 redraws per second.
            updateTimer += Time.deltaTime;
            if (updateTimer < updateInterval)
                return;
            updateTimer = 0f;
        }

        // 同步摄像机位置（移动端优化）
        SyncCameraPositions();

        // 检查屏幕尺寸变化
        CheckScreenSizeChange();

        // 执行混合渲染 - 确保透明背景
        if (redTexture != null && blueTexture != null && resultTexture != null && blendMaterial != null)
        {
            // 首先清理目标纹理为透明背景
            ClearRenderTexture(resultTexture);
            
            // 检查当前着色器类型
            if (blendMaterial.shader.name.Contains("SkOverlapBlendShader"))
            {
                // 使用自定义着色器进行高级混合
                blendMaterial.SetTexture("_RedTex", redTexture);
                // The textures are rebound on every redraw, so the material always sees the
                // current objects, including after SetTextureResolution replaces them.
                blendMaterial.SetTexture("_BlueTex", blueTexture);
                // Blit passes redTexture as _MainTex and draws the material over all of
                // resultTexture; the material also reads the two textures bound above.
                Graphics.Blit(redTexture, resultTexture, blendMaterial);
            }
            else
            {
                // 使用简单回退着色器
                // 由于缺少自定义着色器，只显示红色纹理
                Graphics.Blit(redTexture, resultTexture);
                // Without the custom shader, the result is a plain copy of the red layer, and this
                // message is logged on every redraw.
                Debug.Log("使用回退着色器：简单复制红色纹理");
            }

            // 确保UI显示正确的纹理
            if (blendResultImage != null && blendResultImage.texture != resultTexture)
            {
                // Reassigns the texture if something else replaced it, or after
                // SetTextureResolution created a new resultTexture.
                blendResultImage.texture = resultTexture;
            }
        }
    }

    /// <summary>
    /// 检查屏幕尺寸变化
    /// </summary>
    private void CheckScreenSizeChange()
    {
        // This only records the new size and sets needsTextureUpdate.
        if (Screen.width != cachedScreenWidth || Screen.height != cachedScreenHeight)
        {
            cachedScreenWidth = Screen.width;
            cachedScreenHeight = Screen.height;
            needsTextureUpdate = true;
        }
    }

    /// <summary>
    /// 获取当前重叠度
    /// </summary>
    public float GetCurrentOverlap()
    {
        // Returns 0 when either animal is missing, which IsOverlapping reads as no overlap.
        if (redAnimal == null || blueAnimal == null) return 0f;
        
        // Estimates overlap from the distance between the two pivots, not from pixels. Distance 0
        // gives 1, distance 2 gives 1 - 2/5 = 0.6, and distance 5 or more clamps to 0.
        float distance = Vector3.Distance(redAnimal.transform.position, blueAnimal.transform.position);
        return Mathf.Clamp01(1f - (distance / 5f));
    }

    /// <summary>
    /// 检查是否发生重叠
    /// </summary>
    public bool IsOverlapping()
    {
        // With a threshold of 0.1, the animals count as overlapping while their pivots are less
        // than 4.5 units apart (1 - 4.5/5 = 0.1).
        return GetCurrentOverlap() > 0.1f;
    }

    /// <summary>
    /// 检查初始化状态
    /// </summary>
    public bool IsInitialized()
    {
        return isInitialized;
    }

    /// <summary>
    /// 获取纹理分辨率
    /// </summary>
    public int GetTextureResolution()
    {
        return textureResolution;
    }

    /// <summary>
    /// 获取性能模式状态
    /// </summary>
    public bool IsPerformanceModeEnabled()
    {
        return enablePerformanceMode;
    }

    /// <summary>
    /// 获取更新频率
    /// </summary>
    public int GetUpdateFrequency()
    {
        return updateFrequency;
    }

    /// <summary>
    /// 获取混合材质
    /// </summary>
    public Material GetBlendMaterial()
    {
        return blendMaterial;
    }

    /// <summary>
    /// 获取摄像机
    /// </summary>
    public Camera GetRedCamera()
    {
        return redCamera;
    }

    public Camera GetBlueCamera()
    {
        return blueCamera;
    }

    /// <summary>
    /// 获取动物对象
    /// </summary>
    public GameObject GetRedAnimal()
    {
        return redAnimal;
    }

    public GameObject GetBlueAnimal()
    {
        return blueAnimal;
    }

    /// <summary>
    /// 获取渲染纹理状态
    /// </summary>
    public string GetRenderTextureStatus()
    {
        // Builds three lines, one per texture, each showing width x height or NULL.
        string status = "";
        status += "红色纹理: " + (redTexture != null ? $"{redTexture.width}x{redTexture.height}" : "NULL") + "\n";
        status += "蓝色纹理: " + (blueTexture != null ? $"{blueTexture.width}x{blueTexture.height}" : "NULL") + "\n";
        status += "结果纹理: " + (resultTexture != null ? $"{resultTexture.width}x{resultTexture.height}" : "NULL");
        return status;
    }

    /// <summary>
    /// 获取着色器可用性状态（用于调试）
    /// </summary>
    public string GetShaderStatus()
    {
        if (blendMaterial == null)
            return "材质: NULL";
        
        string status = "";
        status += "材质名称: " + blendMaterial.name + "\n";
        status += "着色器: " + blendMaterial.shader.name + "\n";
        status += "着色器类型: " + blendMaterial.shader.GetType().Name;
        
        if (blendMaterial.shader != null)
        {
            status += "\n着色器支持: " + (blendMaterial.shader.isSupported ? "是" : "否");
            
            // The checks run in order, so a name matching a fallback pattern is reported as
            // fallback. A name matching neither pattern, such as the internal error shader, adds
            // no status line.
            if (blendMaterial.shader.name.Contains("Fallback") || 
                blendMaterial.shader.name.Contains("Standard") ||
                blendMaterial.shader.name.Contains("Unlit/Texture"))
            {
                status += "\n状态: 使用回退着色器（功能受限）";
            }
            else if (blendMaterial.shader.name.Contains("SkOverlapBlendShader"))
            {
                status += "\n状态: 使用自定义着色器（完整功能）";
            }
        }
        
        return status;
    }

    /// <summary>
    /// 检查着色器可用性（用于调试）
    /// </summary>
    public string CheckShaderAvailability()
    {
        // Looks the shaders up again by name, so the report does not depend on which material is
        // in use.
        string result = "=== 着色器可用性检查 ===\n";
        
        // 检查自定义着色器
        Shader customShader = Shader.Find("Custom/SkOverlapBlendShader");
        result += "自定义着色器: " + (customShader != null ? "✓ 可用" : "❌ 不可用") + "\n";
        
        // 检查标准着色器
        Shader standardShader = Shader.Find("Standard");
        result += "Standard着色器: " + (standardShader != null ? "✓ 可用" : "❌ 不可用") + "\n";
        
        if (customShader == null)
        {
            result += "\n解决方案建议:\n";
            result += "1. 确保 SkColorMixShader.shader 文件存在于 Shaders 文件夹中\n";
            result += "2. 在Unity中重新导入着色器文件（右键 > Reimport）\n";
            result += "3. 检查着色器文件是否有编译错误\n";
            if (standardShader != null)
            {
                result += "4. 当前使用回退方案，功能受限但可以显示基本内容\n";
            }
            else
            {
                result += "4. ❌ 警告：连Standard着色器也不可用，请检查Unity安装\n";
            }
        }
        else
        {
            result += "\n✓ 着色器系统正常，可以使用完整功能\n";
        }
        
        return result;
    }

    /// <summary>
    /// 强制刷新所有渲染
    /// </summary>
    public void ForceUpdate()
    {
        needsTextureUpdate = true;
    }

    /// <summary>
    /// 设置性能模式
    /// </summary>
    public void SetPerformanceMode(bool enabled)
    {
        // Only recomputes updateInterval from the current updateFrequency; unlike Initialize, it
        // applies no memory tiers, so the resolution stays the same. For example, 60 gives about
        // 0.0167 s.
        enablePerformanceMode = enabled;
        if (enabled)
        {
            updateInterval = 1f / updateFrequency;
        }
        else
        {
            updateInterval = 0f;
        }
    }

    /// <summary>
    /// 设置纹理分辨率
    /// </summary>
    public void SetTextureResolution(int resolution)
    {
        // Clamped to 256–1024, so 2048 becomes 1024 and 100 becomes 256. Before initialization the
        // value is only stored, and Initialize may still overwrite it in performance mode.
        textureResolution = Mathf.Clamp(resolution, 256, 1024);
        if (isInitialized)
        {
            // The old textures must be destroyed first, because CreateRenderTextures only fills
            // null slots. The cameras and the material are then pointed at the new objects, and
            // Update rebinds the RawImage.
            DestroyRenderTextures();
            CreateRenderTextures();
            if (redCamera != null)
                redCamera.targetTexture = redTexture;
            if (blueCamera != null)
                blueCamera.targetTexture = blueTexture;
            SetupBlendMaterial();
        }
    }

    /// <summary>
    /// 销毁渲染纹理
    /// </summary>
    private void DestroyRenderTextures()
    {
        if (redTexture != null)
        {
            // Release frees the GPU memory, DestroyImmediate removes the object at once, and
            // nulling the field lets CreateRenderTextures build a new one.
            redTexture.Release();
            DestroyImmediate(redTexture);
            redTexture = null;
        }

        if (blueTexture != null)
        {
            blueTexture.Release();
            DestroyImmediate(blueTexture);
            blueTexture = null;
        }

        if (resultTexture != null)
        {
            resultTexture.Release();
            DestroyImmediate(resultTexture);
            resultTexture = null;
        }
    }

    void OnDestroy()
    {
        // 清理摄像机目标纹理引用
        if (redCamera != null)
        {
            // The target is detached only if it still points at this component's texture, before
            // that texture is destroyed below.
            if (redCamera.targetTexture == redTexture)
                redCamera.targetTexture = null;
            // Destroy is deferred to the end of the frame, so the camera object still exists while
            // DestroyRenderTextures runs.
            Destroy(redCamera.gameObject);
        }
        
        if (blueCamera != null)
        {
            if (blueCamera.targetTexture == blueTexture)
                blueCamera.targetTexture = null;
            Destroy(blueCamera.gameObject);
        }
        
        // 销毁所有渲染纹理
        DestroyRenderTextures();

        // 清理材质
        if (blendMaterial != null)
        {
            // Destroyed whether it was created by SetupBlendMaterial or assigned in the Inspector.
            Destroy(blendMaterial);
        }

        Debug.Log("SkSimpleColorBlender资源已全部清理（移动设备优化）。");
    }
}
