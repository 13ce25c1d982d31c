/*
 * Shows a set of sprites one after another on a UI Image and spins the Image about its z-axis
 * while each sprite is up. Sprites come from the inspector array; if that is empty, they come from
 * a Resources folder, and failing that, generated solid-colour squares are used.
 * StartIndependentRotation resets to the first sprite and starts a carousel coroutine. Every
 * displayDuration seconds that coroutine shows the current sprite, starts a fresh rotation
 * coroutine, waits and then advances the index with wrap-around. Both coroutines loop on the
 * shared isPlaying flag, and StopImageRotation clears that flag and stops both coroutines.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 光栅面板类 - 负责光栅图片的轮播显示和旋转动画
/// </summary>
public class BfRasterPanel : MonoBehaviour
{
    /// <summary>
    /// Its sprite is swapped and its transform rotated; when it is null, initialization logs an
    /// error and both showing and rotating return without effect.
    /// </summary>
    [Header("UI组件引用")]
    [SerializeField] private Image displayImage;         // 显示图片的Image组件

    /// <summary>
    /// When rasterImages is left empty in the inspector, it is replaced at runtime by
    /// LoadDefaultImages.
    /// </summary>
    [Header("图片资源配置")]
    [SerializeField] private Sprite[] rasterImages;     // 图片数组
    [Header("动画设置")]
    [SerializeField] private float displayDuration = 6f; // 每张图片显示时长（主旋转周期）
    [SerializeField] private bool autoStart = true;      // 是否自动开始播放
    [SerializeField] private bool loopPlay = true;       // 是否循环播放

    [Header("旋转设置")]
    [SerializeField] private bool enableRotation = true; // 是否启用旋转
    /// <summary>
    /// The angle grows by rotationSpeed times the elapsed seconds, so 60 degrees per second over
    /// the default 6 seconds gives exactly one full turn per sprite.
    /// </summary>
    [SerializeField] private float rotationSpeed = 60f;  // 旋转速度（度/秒）6秒完成360度

    // 状态变量
    private int currentImageIndex = 0;                   // 当前显示图片索引
    /// <summary>
    /// Acts as the loop condition for both coroutines; StartIndependentRotation sets it to true and
    /// only StopImageRotation sets it back to false.
    /// </summary>
    private bool isPlaying = false;                      // 是否正在播放
    /// <summary>
    /// The coroutine handles are kept so that a restart can stop the old ones first; otherwise two
    /// carousel loops or two rotations would write to the same transform.
    /// </summary>
    private Coroutine playCoroutine;                     // 播放协程引用
    private Coroutine rotationCoroutine;                 // 旋转协程引用

    /// <summary>
    /// Unity生命周期 - 初始化
    /// </summary>
    void Start()
    {
        Debug.Log("=== BfRasterPanel Start 被调用 ===");

        // 初始化UI
        InitializeRasterPanel();

        // 自动开始独立旋转模式
        if (autoStart)
        {
            // On first activation, Unity calls OnEnable before Start, so with autoStart on,
            // playback is started twice; this second call goes through the isPlaying restart
            // branch.
            StartIndependentRotation();
        }
    }

    /// <summary>
    /// Unity生命周期 - 启用时
    /// </summary>
    void OnEnable()
    {
        Debug.Log("=== BfRasterPanel OnEnable 被调用 ===");

        // 当面板被重新激活时，重新启动独立旋转
        if (autoStart || isPlaying)
        {
            // Coroutines stop when the GameObject is deactivated, so reactivating the panel has to
            // start playback again from the first sprite.
            StartIndependentRotation();
        }
    }

    /// <summary>
    /// 初始化光栅面板
    /// </summary>
    private void InitializeRasterPanel()
    {
        if (displayImage == null)
        {
            Debug.LogError("BfRasterPanel: displayImage 组件未设置！");
            return;
        }

        // 如果没有设置图片数组，尝试创建测试图片
        if (rasterImages == null || rasterImages.Length == 0)
        {
            Debug.LogWarning("BfRasterPanel: 未设置光栅图片资源");
            // This fallback only runs when the inspector array is null or empty; a filled array is
            // kept as it is.
            LoadDefaultImages();
        }

        Debug.Log($"BfRasterPanel 初始化完成，图片数量: {rasterImages?.Length ?? 0}");
    }

    /// <summary>
    /// 加载默认图片资源
    /// </summary>
    private void LoadDefaultImages()
    {
        var spriteList = new List<Sprite>();

        // 尝试从Resources文件夹加载图片
        var resourceImages = Resources.LoadAll<Sprite>("RasterImages");
        // Resources.LoadAll returns every sprite under a Resources folder of that name, or an
        // empty array when there are none.
        if (resourceImages != null && resourceImages.Length > 0)
        {
            spriteList.AddRange(resourceImages);
            Debug.Log($"从Resources加载了 {resourceImages.Length} 张图片");
        }

        // 如果没有找到图片，创建测试图片
        if (spriteList.Count == 0)
        {
            // Eight generated colour squares are used only when the Resources lookup found
            // nothing.
            CreateTestImages(spriteList);
        }

        // Replaces the field, so from here on the loaded or generated sprites are what the
        // carousel cycles through.
        rasterImages = spriteList.ToArray();
    }

    /// <summary>
    /// 创建测试图片（彩色方块）
    /// </summary>
    private void CreateTestImages(List<Sprite> spriteList)
    {
        Color[] colors = {
            Color.red, Color.green, Color.blue, Color.yellow,
            Color.cyan, Color.magenta, Color.white, Color.gray
        };

        for (int i = 0; i < colors.Length; i++)
        {
            var texture = new Texture2D(256, 256);
            // 256 × 256 = 65536 pixels, each filled with the same colour so the whole square is
            // one solid colour.
            var pixels = new Color[256 * 256];

            for (int j = 0; j < pixels.Length; j++)
            {
                pixels[j] = colors[i];
            }

            texture.SetPixels(pixels);
            // Apply uploads the SetPixels data to the GPU; without it the sprite would not show
            // the new colour.
            texture.Apply();

            var sprite = Sprite.Create(texture, new Rect(0, 0, 256, 256), new Vector2(0.5f, 0.5f));
            // Color.ToString produces names such as TestColor_RGBA(1.000, 0.000, 0.000, 1.000).
            sprite.name = $"TestColor_{colors[i]}";
            spriteList.Add(sprite);
        }

        Debug.Log($"创建了 {colors.Length} 张测试彩色图片");
    }

    /// <summary>
    /// 启动独立旋转模式 - 图片完全独立于菜单运行
    /// </summary>
    public void StartIndependentRotation()
    {
        Debug.Log("=== 启动光栅面板独立旋转模式 ===");

        // 如果已经在播放，先停止
        if (isPlaying)
        {
            Debug.Log("光栅面板已经在运行中，重新启动...");
            // Clears isPlaying and stops both coroutines, so the restart below never leaves a
            // second loop running.
            StopImageRotation();
        }

        // 确保有图片资源
        if (rasterImages == null || rasterImages.Length == 0)
        {
            Debug.Log("正在初始化默认图片...");
            LoadDefaultImages();
        }

        // 如果还是没有图片，使用测试图片
        if (rasterImages == null || rasterImages.Length == 0)
        {
            Debug.LogError("无法加载任何图片资源，创建测试图片");
            CreateTestImages(new List<Sprite>());
        }

        // 设置状态
        isPlaying = true;
        // Every start, including a restart, begins from the first sprite.
        currentImageIndex = 0;

        // 立即显示第一张图片
        ShowCurrentImage();

        // 启动图片轮播协程（独立于菜单）
        if (playCoroutine != null)
        {
            StopCoroutine(playCoroutine);
        }
        // The coroutine belongs to this MonoBehaviour and dies with it or when its GameObject is
        // deactivated.
        playCoroutine = StartCoroutine(IndependentRotationCoroutine());

        Debug.Log($"✅ 独立旋转模式启动成功！图片数量: {rasterImages.Length}, 旋转功能: {(enableRotation ? "✅开启" : "❌关闭")}");
    }

    /// <summary>
    /// 启动图片轮播和旋转动画（兼容方法）
    /// </summary>
    public void StartImageRotation()
    {
        // Behaves exactly like StartIndependentRotation.
        StartIndependentRotation();
    }

    /// <summary>
    /// 停止图片播放
    /// </summary>
    public void StopImageRotation()
    {
        // Clearing the flag also ends any loop whose handle was not stopped explicitly.
        isPlaying = false;

        if (playCoroutine != null)
        {
            StopCoroutine(playCoroutine);
            playCoroutine = null;
        }

        if (rotationCoroutine != null)
        {
            StopCoroutine(rotationCoroutine);
            rotationCoroutine = null;
        }

        Debug.Log("停止光栅图片播放");
    }

    /// <summary>
    /// 独立旋转协程 - 图片完全独立于菜单运行
    /// </summary>
    private IEnumerator IndependentRotationCoroutine()
    {
        Debug.Log("🔄 独立旋转协程启动");

        // 持续播放图片，直到手动停止
        while (isPlaying)
        {
            // 显示当前图片
            ShowCurrentImage();

            // 开始持续旋转动画
            if (enableRotation)
            {
                // Timing example with 3 sprites and displayDuration 6: sprite 1 is shown at t=0,
                // sprite 2 at t=6, sprite 3 at t=12 and sprite 1 again at t=18. ShowCurrentImage
                // has just reset the rotation to identity before each new pass starts.
                Debug.Log($"🔄 开始图片旋转: 图片{currentImageIndex + 1}, 旋转速度: {rotationSpeed}度/秒");

                // 停止之前的旋转协程
                if (rotationCoroutine != null)
                {
                    // The rotation pass and the wait have the same length, so this stop normally
                    // hits a pass that is finishing; it keeps two passes from competing.
                    StopCoroutine(rotationCoroutine);
                }

                // 启动持续旋转协程
                rotationCoroutine = StartCoroutine(ContinuousRotateCoroutine());
            }

            // 等待显示时长
            yield return new WaitForSeconds(displayDuration);

            // 切换到下一张图片
            NextImage();

            // 如果回到了第一张图片
            if (currentImageIndex == 0)
            {
                // 总是循环播放，不管设置如何
                Debug.Log("🔄 图片循环播放重新开始");
            }
        }

        Debug.Log("独立旋转协程结束");
    }

    /// <summary>
    /// 兼容旧版本的图片播放协程
    /// </summary>
    private IEnumerator ImagePlayCoroutine()
    {
        // 重定向到新的独立旋转方法
        return IndependentRotationCoroutine();
    }

    /// <summary>
    /// 持续旋转协程 - 6秒完成360度，无缝衔接
    /// </summary>
    private IEnumerator ContinuousRotateCoroutine()
    {
        if (displayImage == null)
        {
            Debug.LogWarning("显示图片组件为空，无法执行旋转");
            yield break;
        }

        // 记录起始状态
        float elapsedTime = 0f;
        // Reads the current z angle, which is 0 right after ShowCurrentImage resets the rotation.
        float startRotation = displayImage.transform.eulerAngles.z;

        // 在显示时长内持续旋转
        while (elapsedTime < displayDuration && isPlaying)
        {
            // Adding up deltaTime makes the spin independent of frame rate; the last frame can
            // overshoot displayDuration slightly.
            elapsedTime += Time.deltaTime;

            // 计算当前旋转角度（基于速度累积）
            float currentRotation = rotationSpeed * elapsedTime;

            // 应用旋转
            float targetRotation = startRotation + currentRotation;
            // Euler(0, 0, angle) turns only about the z-axis, which is the screen plane for a UI
            // Image.
            displayImage.transform.rotation = Quaternion.Euler(0, 0, targetRotation);

            yield return null;
        }

        // 确保最终角度精确（完整360度）
        displayImage.transform.rotation = Quaternion.Euler(0, 0, startRotation + 360);
    }

    /// <summary>
    /// 兼容旧版本的旋转协程
    /// </summary>
    private IEnumerator RotateImageCoroutine()
    {
        return ContinuousRotateCoroutine();
    }

    /// <summary>
    /// 显示当前图片
    /// </summary>
    private void ShowCurrentImage()
    {
        if (displayImage == null || rasterImages == null || rasterImages.Length == 0)
        {
            return;
        }

        // 确保索引有效
        if (currentImageIndex < 0 || currentImageIndex >= rasterImages.Length)
        {
            // Protects against a stale index after rasterImages has been replaced by a shorter
            // array.
            currentImageIndex = 0;
        }

        // 设置图片
        displayImage.sprite = rasterImages[currentImageIndex];

        // 重置旋转角度
        displayImage.transform.rotation = Quaternion.identity;

        Debug.Log($"显示图片: 图片{currentImageIndex + 1}");
    }

    /// <summary>
    /// 切换到下一张图片
    /// </summary>
    private void NextImage()
    {
        if (rasterImages == null || rasterImages.Length == 0)
        {
            return;
        }

        // Wrap-around example with 8 sprites: index 7 becomes 8, which fails the bound and resets
        // to 0.
        currentImageIndex++;
        if (currentImageIndex >= rasterImages.Length)
        {
            currentImageIndex = 0; // 循环到第一张
        }
    }

    /// <summary>
    /// 设置图片显示时长
    /// </summary>
    public void SetDisplayDuration(float duration)
    {
        // A request of 0.5 gives 1. The new value applies from the next wait, because the
        // WaitForSeconds already running keeps its old length.
        displayDuration = Mathf.Max(1f, duration); // 最小1秒
        Debug.Log($"设置图片显示时长: {displayDuration}秒");
    }

    /// <summary>
    /// 检查是否正在播放
    /// </summary>
    public bool IsPlaying()
    {
        return isPlaying;
    }

    /// <summary>
    /// 获取当前显示图片信息
    /// </summary>
    public string GetCurrentImageInfo()
    {
        if (rasterImages == null || rasterImages.Length == 0)
        {
            return "无图片";
        }

        // Uses 1-based numbering, for example "图片2 (2/8)" for index 1 of 8 sprites.
        return $"图片{currentImageIndex + 1} ({currentImageIndex + 1}/{rasterImages.Length})";
    }

    /// <summary>
    /// Unity生命周期 - 销毁时
    /// </summary>
    void OnDestroy()
    {
        // Stops both coroutines and clears the flag before the component goes away.
        StopImageRotation();
    }
}
