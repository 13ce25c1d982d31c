/*
 * Fires bullets from the fire point on a left click or tap outside UI, or on the fire button, and
 * spends one of the game manager's bullets per shot. Every sixth shot starts a coroutine that
 * spins the gun one full turn, and firing is refused during the spin. The game manager switches
 * the gun on and off through eldavioSetEnabled; switching on clears the shot count, cancels any
 * spin and restores the gun's rotation.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// 枪的控制器
/// 负责射击和换弹逻辑
/// </summary>
public class eldavio1GunController : MonoBehaviour
{
    [Header("子弹设置")]
    [SerializeField] private GameObject eldavioBulletPrefab;           // 子弹预制体
    /// <summary>
    /// Falls back to the gun's own transform in Awake when unset.
    /// </summary>
    [SerializeField] private Transform eldavioFirePoint;                // 发射点

    [Header("射击按钮")]
    [SerializeField] private Button eldavioFireButton;                // 射击按钮

    [Header("音频")]
    [SerializeField] private AudioSource eldavioSfxSource;              // 音效播放器
    [SerializeField] private AudioClip eldavioFireClip;                // 射击音效

    [Header("换弹设置")]
    [SerializeField] [Tooltip("旋转速度（度/秒）")]
    private float eldavioRotationSpeed = 180f;                          // 旋转速度

    // 私有变量
    private bool eldavioIsEnabled;                                      // 是否可以射击
    private bool eldavioIsReloading;                                  // 是否正在换弹
    /// <summary>
    /// Found once in Awake; if none exists, the gun fires with no bullet limit.
    /// </summary>
    private eldavio1GameManager eldavioGameManager;                       // 游戏管理器
    private int eldavioFireCount;                                     // 发射计数
    /// <summary>
    /// Shots between reload spins; the spin itself is always one full 360 degree turn, whatever
    /// this value is.
    /// </summary>
    private const int eldavioFiresPerRotation = 6;                    // 每圈发射次数

    /// <summary>
    /// 初始化枪的控制器
    /// </summary>
    private void Awake()
    {
        // 如果没有指定发射点，使用枪的变换
        if (eldavioFirePoint == null)
        {
            eldavioFirePoint = transform;
        }

        // 获取游戏管理器
        eldavioGameManager = FindObjectOfType<eldavio1GameManager>();

        // 绑定射击按钮事件
        if (eldavioFireButton != null)
        {
            eldavioFireButton.onClick.RemoveAllListeners();
            eldavioFireButton.onClick.AddListener(eldavioOnFireButtonClicked);
        }
    }

    /// <summary>
    /// 更新枪的状态
    /// </summary>
    private void Update()
    {
        // 检测鼠标点击（仅在非UI区域）
        if (eldavioIsEnabled && Input.GetMouseButtonDown(0))
        {
            // 检查是否点击在UI上
            if (!EventSystem.current.IsPointerOverGameObject() &&
                !(Input.touchCount > 0 && EventSystem.current.IsPointerOverGameObject(Input.GetTouch(0).fingerId)))
            {
                // Clicks over UI are skipped, so pressing the fire button does not also shoot
                // through this path and spend a second bullet.
                eldavioFire();
            }
        }
    }

    /// <summary>
    /// 射击按钮点击事件
    /// </summary>
    private void eldavioOnFireButtonClicked()
    {
        if (eldavioIsEnabled)
        {
            // eldavioFire checks the enable flag again, along with the reload state.
            eldavioFire();
        }
    }

    /// <summary>
    /// 发射子弹
    /// </summary>
    private void eldavioFire()
    {
        // 检查射击条件
        if (!eldavioIsEnabled || eldavioIsReloading || eldavioBulletPrefab == null || eldavioFirePoint == null)
        {
            return;
        }

        // 检查游戏管理器是否可以射击
        if (eldavioGameManager != null && !eldavioGameManager.eldavioCanFire())
        {
            // The manager refuses once the level is over or the magazine is empty.
            return;
        }

        // 通知游戏管理器子弹已发射
        if (eldavioGameManager != null)
        {
            // Reported before the bullet is spawned, so the manager's count drops even if the
            // bullet later misses.
            eldavioGameManager.eldavioOnBulletFired();
        }

        // 发射子弹
        Instantiate(eldavioBulletPrefab, eldavioFirePoint.position, eldavioFirePoint.rotation);

        // 增加发射计数
        eldavioFireCount++;

        // 播放音效
        if (eldavioSfxSource != null && eldavioFireClip != null)
        {
            eldavioSfxSource.PlayOneShot(eldavioFireClip);
        }

        // 检查是否需要换弹
        if (eldavioFireCount >= eldavioFiresPerRotation)
        {
            // For example, the sixth shot makes the count 6 and starts the spin; shots stay
            // blocked until the spin puts the count back to 0.
            StartCoroutine(eldavioReloadRotation());
        }
    }

    /// <summary>
    /// 换弹旋转协程
    /// </summary>
    /// <returns>协程</returns>
    private IEnumerator eldavioReloadRotation()
    {
        eldavioIsReloading = true;

        // 计算旋转角度（360度 = 6发 × 60度/发）
        float startRotation = transform.eulerAngles.z;
        // Lerping to start + 360 turns a full circle counterclockwise and ends at the starting
        // orientation.
        float targetRotation = startRotation + 360f;
        float elapsedTime = 0f;
        float rotationDuration = 360f / eldavioRotationSpeed;

        // 平滑旋转
        while (elapsedTime < rotationDuration)
        {
            elapsedTime += Time.deltaTime;
            // Progress can pass 1 on the last frame; Mathf.Lerp clamps it, and the line after the
            // loop snaps to the exact end angle.
            float progress = elapsedTime / rotationDuration;
            float currentRotation = Mathf.Lerp(startRotation, targetRotation, progress);
            transform.rotation = Quaternion.Euler(0f, 0f, currentRotation);
            yield return null;
        }

        // 确保最终角度准确
        transform.rotation = Quaternion.Euler(0f, 0f, targetRotation);

        // 重置发射计数
        eldavioFireCount = 0;
        // Shooting is allowed again from here.
        eldavioIsReloading = false;
    }

    /// <summary>
    /// 设置枪是否可以射击
    /// </summary>
    /// <param name="enabled">是否可以射击</param>
    public void eldavioSetEnabled(bool enabled)
    {
        eldavioIsEnabled = enabled;
        
        // 更新按钮交互状态
        if (eldavioFireButton != null)
        {
            // Keeps the UI button non-interactable while the gun is off.
            eldavioFireButton.interactable = enabled;
        }

        // 如果启用，重置状态
        if (enabled)
        {
            eldavioFireCount = 0;
            eldavioIsReloading = false;
            transform.rotation = Quaternion.identity;
            // Cancels a spin in progress, whose own end-of-spin resets are then skipped; that is
            // why the count, flag and rotation are reset just above.
            StopAllCoroutines();
        }
    }
}
