/*
 * Moves a gun horizontally under the crosshair, or under the pointer when no crosshair exists, and
 * fires on a new tap or left click while a game is running. Each shot plays the manager's gunshot
 * sound, the fire animation and a short-lived muzzle flash. It then tests the input point against
 * 2D colliders and calls OnHit on the first disc there that is not already hit. Every frame the
 * position eases toward a target whose y and z come from basePosition and whose x is clamped to
 * ±maxMoveRange.
 */
using UnityEngine;
using DG.Tweening;

public class DfpGunController : MonoBehaviour
{
    [Header("移动设置")]
    public float followSpeed = 10f;
    public float maxMoveRange = 6f;
    public Vector3 basePosition = new Vector3(0f, -4f, 0f);
    
    [Header("射击设置")]
    public GameObject muzzleFlashPrefab;
    public Transform muzzlePoint;
    public float muzzleFlashDuration = 0.1f;
    
    [Header("动画设置")]
    public Animator gunAnimator;
    public string fireAnimationName = "Fire";
    
    private DfpCrosshairController crosshair;
    private Camera mainCamera;
    /// <summary>
    /// Rebuilt every frame from basePosition, so only its x differs from the base.
    /// </summary>
    private Vector3 targetPosition;
    
    private void Start()
    {
        // 获取引用
        crosshair = FindObjectOfType<DfpCrosshairController>();
        mainCamera = Camera.main;
        if (mainCamera == null)
            mainCamera = FindObjectOfType<Camera>();
            
        // 获取动画控制器
        if (gunAnimator == null)
            gunAnimator = GetComponent<Animator>();
            
        // 设置初始位置
        transform.position = basePosition;
        // Starting at the base avoids a lerp from wherever the object was placed in the scene.
        targetPosition = basePosition;
        
        // 确保muzzlePoint存在
        if (muzzlePoint == null)
        {
            // When no muzzle is assigned, a child half a unit above the gun's origin is created so
            // the flash has a spawn point and a parent.
            GameObject tempMuzzle = new GameObject("MuzzlePoint");
            tempMuzzle.transform.SetParent(transform);
            tempMuzzle.transform.localPosition = new Vector3(0, 0.5f, 0);
            muzzlePoint = tempMuzzle.transform;
        }
    }
    
    private void Update()
    {
        // 跟随十字准心
        FollowCrosshair();
        
        // 检查射击输入
        CheckShootInput();
    }
    
    /// <summary>
    /// Vector3.Lerp covers followSpeed × deltaTime of the remaining distance each frame: at 10 and
    /// 60 fps that is about 17%, and a product above 1 is clamped, so the gun snaps straight to the
    /// target.
    /// </summary>
    private void FollowCrosshair()
    {
        if (crosshair != null)
        {
            // 获取十字准心位置
            Vector3 crosshairPos = crosshair.transform.position;
            
            // 计算目标位置（只在x轴上跟随）
            targetPosition = basePosition;
            // With maxMoveRange 6, a crosshair at x = 8 puts the gun's target at x = 6.
            targetPosition.x = Mathf.Clamp(crosshairPos.x, -maxMoveRange, maxMoveRange);
        }
        else
        {
            // 如果没有十字准心，直接跟随鼠标
            FollowMouse();
        }
        
        // 平滑移动到目标位置
        transform.position = Vector3.Lerp(transform.position, targetPosition, followSpeed * Time.deltaTime);
    }
    
    private void FollowMouse()
    {
        if (mainCamera == null)
            return;
            
        // 获取输入位置
        Vector3 inputPosition = Vector3.zero;
        bool hasInput = false;
        
        // 检查触摸输入
        if (Input.touchCount > 0)
        {
            // The first touch takes precedence over the mouse; with neither present, the previous
            // target is kept.
            inputPosition = Input.GetTouch(0).position;
            hasInput = true;
        }
        // 检查鼠标输入
        else if (Application.isEditor || Input.mousePresent)
        {
            inputPosition = Input.mousePosition;
            hasInput = true;
        }
        
        if (!hasInput)
            return;
            
        // 转换为屏幕坐标
        inputPosition.z = Mathf.Abs(mainCamera.transform.position.z);
        
        // 转换为世界坐标
        Vector3 worldPosition = mainCamera.ScreenToWorldPoint(inputPosition);
        
        // 计算目标位置（只在x轴上跟随）
        targetPosition = basePosition;
        // The depth set above is the camera's distance along z, so for a camera on the z axis
        // facing the scene, this x is where the pointer meets the z = 0 plane.
        targetPosition.x = Mathf.Clamp(worldPosition.x, -maxMoveRange, maxMoveRange);
    }
    
    private void CheckShootInput()
    {
        bool shootPressed = false;
        
        // 检查触摸输入
        if (Input.touchCount > 0)
        {
            // Only the first touch counts, and only in the frame it begins, so holding or dragging
            // does not repeat fire; while any touch is down, the mouse is ignored.
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                shootPressed = true;
            }
        }
        // 检查鼠标输入
        else if (Application.isEditor || Input.mousePresent)
        {
            if (Input.GetMouseButtonDown(0))
            {
                shootPressed = true;
            }
        }
        
        // 如果按下射击按钮且游戏正在进行
        if (shootPressed && DfpGameManager.Instance != null && DfpGameManager.Instance.isGamePlaying)
        {
            // Input outside a running game is ignored, so taps on the menus do not fire.
            Shoot();
        }
    }
    
    /// <summary>
    /// Public, so a shot can also be fired without input; the sound, animation and flash play
    /// whether or not a disc is hit.
    /// </summary>
    public void Shoot()
    {
        
        // 播放射击音效
        if (DfpGameManager.Instance != null)
        {
            DfpGameManager.Instance.PlayGunShotSound();
        }
        
        // 播放射击动画
        PlayFireAnimation();
        
        // 显示枪口火焰
        ShowMuzzleFlash();
        
        // 执行射线检测
        PerformRaycast();
    }
    
    private void PlayFireAnimation()
    {
        if (gunAnimator != null && !string.IsNullOrEmpty(fireAnimationName))
        {
            gunAnimator.Play(fireAnimationName);
        }
    }
    
    private void ShowMuzzleFlash()
    {
        if (muzzleFlashPrefab != null && muzzlePoint != null)
        {
            GameObject muzzleFlash = Instantiate(muzzleFlashPrefab, muzzlePoint.position, muzzlePoint.rotation);
            // Parenting to the muzzle keeps the flash with the gun while it moves, and the delayed
            // Destroy removes it after muzzleFlashDuration seconds.
            muzzleFlash.transform.SetParent(muzzlePoint);
            
            // 自动销毁枪口火焰
            Destroy(muzzleFlash, muzzleFlashDuration);
        }
    }
    
    private void PerformRaycast()
    {
        if (mainCamera == null)
        {
            return;
        }
            
        // 获取输入位置
        Vector3 inputPosition = Vector3.zero;
        bool hasInput = false;
        
        // 检查触摸输入
        if (Input.touchCount > 0)
        {
            inputPosition = Input.GetTouch(0).position;
            hasInput = true;
        }
        // 检查鼠标输入
        else if (Application.isEditor || Input.mousePresent)
        {
            inputPosition = Input.mousePosition;
            hasInput = true;
        }
        
        if (!hasInput)
        {
            return;
        }
            
        // 使用Physics2D.OverlapPointAll进行点检测
        Vector2 worldPoint = mainCamera.ScreenToWorldPoint(inputPosition);
        // The screen point becomes a world point, cut down to x and y, and every 2D collider
        // containing that point is returned.
        Collider2D[] hitColliders = Physics2D.OverlapPointAll(worldPoint);
        
        // 找到第一个未被击中的飞盘
        DfpDiscController closestDisc = null;
        // The pick is the first not-yet-hit disc in the returned array, not the nearest one.
        // Colliders without a DfpDiscController are skipped, so a tap on an already hit disc can
        // still reach a disc behind it.
        foreach (Collider2D collider in hitColliders)
        {
            DfpDiscController disc = collider.GetComponent<DfpDiscController>();
            if (disc != null && !disc.IsHit())
            {
                closestDisc = disc;
                break;
            }
        }
        
        // 如果找到了飞盘，调用其OnHit方法
        if (closestDisc != null)
        {
            closestDisc.OnHit();
        }
    }
    
    /// <summary>
    /// y and z take effect at once and persist; x is overwritten by the next frame's follow step.
    /// </summary>
    public void SetBasePosition(Vector3 position)
    {
        // 设置基础位置
        basePosition = position;
        
        // 立即更新目标位置
        targetPosition = basePosition;
    }
    
    /// <summary>
    /// Negative ranges become 0, which pins the gun at x = 0.
    /// </summary>
    public void SetMoveRange(float range)
    {
        // 设置移动范围
        maxMoveRange = Mathf.Max(0f, range);
    }
    
    /// <summary>
    /// Held at 0.1 or more so the gun always keeps following.
    /// </summary>
    public void SetFollowSpeed(float speed)
    {
        // 设置跟随速度
        followSpeed = Mathf.Max(0.1f, speed);
    }
}
