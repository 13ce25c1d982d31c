/*
 * Keeps a spawned target pinned to a fixed spot on the turntable and handles its hit. The
 * turntable controller calls eldavioSetTurntable after spawning, and from then on Update
 * recomputes the world position each frame from the turntable's current transform. A hit plays a
 * sound through the first of three audio sources that works, spawns an effect, tells the game
 * manager and the turntable, then destroys the object. OnDisable covers removal without a hit, so
 * the turntable's list stays in step.
 */
using UnityEngine;

/// <summary>
/// 转盘物体脚本
/// 挂载在每个转盘物体上，负责跟随转盘旋转和被击中后的处理
/// </summary>
public class eldavio1Target : MonoBehaviour
{
    [Header("特效")]
    [SerializeField] private GameObject eldavioHitEffectPrefab;        // 被击中时的特效

    [Header("音频")]
    [SerializeField] private AudioSource eldavioSfxSource;               // 音效播放器
    [SerializeField] private AudioClip eldavioHitClip;                 // 被击中音效

    // 私有变量
    private eldavio1TurntableController eldavioTurntable;                   // 转盘控制器引用
    private Transform eldavioTurntableTransform;                       // 转盘变换组件
    private float eldavioRadius;                                       // 距离转盘中心的距离
    /// <summary>
    /// Angle in degrees in the turntable's local space; it never changes, so the target keeps its
    /// slot while the turntable spins.
    /// </summary>
    private float eldavioInitialAngle;                                 // 初始角度
    /// <summary>
    /// Set on the first hit and never cleared, so later hits and OnDisable's report are skipped.
    /// </summary>
    private bool eldavioIsDestroyed;                                   // 是否已被销毁

    /// <summary>
    /// 确保有刚体组件
    /// </summary>
    private void Awake()
    {
        // 确保有刚体（设置为运动学刚体，不受物理影响但可以被检測碰撞）
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        // An existing Rigidbody2D is kept with whatever settings it already has.
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic; // 运动学刚体，不受物理影响
            rb.useFullKinematicContacts = false;
        }
    }

    /// <summary>
    /// 更新物体位置（跟随转盘旋转）
    /// </summary>
    private void Update()
    {
        if (eldavioTurntableTransform != null && !eldavioIsDestroyed)
        {
            // 计算当前位置（基于转盘旋转角度）
            var currentAngle = eldavioInitialAngle;
            var angleRad = currentAngle * Mathf.Deg2Rad;
            var offset = new Vector3(Mathf.Cos(angleRad) * eldavioRadius, Mathf.Sin(angleRad) * eldavioRadius, 0);
            // The offset is in the turntable's local space, so TransformPoint applies the
            // turntable's current rotation and scale: with radius 3 and angle 90, the target sits
            // 3 units along the turntable's rotated local y axis.
            transform.position = eldavioTurntableTransform.TransformPoint(offset);

            // 确保物体始终朝向圆心
            Vector3 directionToCenter = (eldavioTurntableTransform.position - transform.position).normalized;
            // For example, a target directly right of the centre has direction (-1, 0), Atan2
            // gives 180, and the result is 270 degrees.
            float angleToCenter = Mathf.Atan2(directionToCenter.y, directionToCenter.x) * Mathf.Rad2Deg + 90f;
            transform.rotation = Quaternion.Euler(0, 0, angleToCenter);
        }
    }

    /// <summary>
    /// 设置转盘引用和参数
    /// </summary>
    /// <param name="turntable">转盘控制器</param>
    /// <param name="turntableTransform">转盘变换</param>
    /// <param name="radius">距离中心的距离</param>
    /// <param name="initialAngle">初始角度</param>
    public void eldavioSetTurntable(eldavio1TurntableController turntable, Transform turntableTransform, float radius, float initialAngle)
    {
        eldavioTurntable = turntable;
        eldavioTurntableTransform = turntableTransform;
        eldavioRadius = radius;
        eldavioInitialAngle = initialAngle;
    }

    /// <summary>
    /// 被子弹击中时播放特效并销毁
    /// </summary>
    public void eldavioOnHit()
    {
        // Stops a second bullet in the same frame from counting the target twice, because Destroy
        // only takes effect at the end of the frame.
        if (eldavioIsDestroyed)
        {
            return;
        }

        eldavioIsDestroyed = true;

        bool audioPlayed = false;

        // 播放被击中音效
        if (eldavioSfxSource != null && eldavioHitClip != null)
        {
            eldavioSfxSource.PlayOneShot(eldavioHitClip);
            audioPlayed = true;
        }

        // 备选：尝试通过游戏管理器播放音效
        if (!audioPlayed)
        {
            // Second source: any AudioSource on the game manager's object, which need not be the
            // manager's configured sound player.
            var gameManager = FindObjectOfType<eldavio1GameManager>();
            if (gameManager != null)
            {
                AudioSource gameManagerAudio = gameManager.GetComponent<AudioSource>();
                if (gameManagerAudio != null && eldavioHitClip != null)
                {
                    gameManagerAudio.PlayOneShot(eldavioHitClip);
                    audioPlayed = true;
                }
            }
        }

        // 最终备选：创建临时音频源（确保至少有一个音频源可以播放）
        if (!audioPlayed && eldavioHitClip != null)
        {
            AudioSource tempAudioSource = gameObject.AddComponent<AudioSource>();
            tempAudioSource.PlayOneShot(eldavioHitClip);
            // The temporary source is removed 0.1 seconds after the clip's length.
            Destroy(tempAudioSource, eldavioHitClip.length + 0.1f); // 播放完后销毁
        }

        // 播放被击中特效
        if (eldavioHitEffectPrefab != null)
        {
            GameObject effect = Instantiate(eldavioHitEffectPrefab, transform.position, Quaternion.identity);
            Destroy(effect, 2f); // 2秒后自动销毁特效
        }

        // 通知游戏管理器
        var gameManagerRef = FindObjectOfType<eldavio1GameManager>();
        if (gameManagerRef != null)
        {
            // Reported before the turntable is told; on the last target this triggers the win,
            // whose teardown empties the turntable's list, so the call below finds nothing to
            // remove.
            gameManagerRef.eldavioOnTargetHit();
        }

        // 通知转盘控制器
        if (eldavioTurntable != null)
        {
            eldavioTurntable.eldavioOnTargetDestroyed(gameObject);
        }

        // 立即销毁物体（音频已经通过PlayOneShot开始播放）
        Destroy(gameObject);
    }

    /// <summary>
    /// 当物体被禁用时通知转盘控制器
    /// </summary>
    private void OnDisable()
    {
        // This covers targets removed without a hit, such as by a clear. After a hit, eldavioOnHit has
        // already done this.
        if (eldavioTurntable != null && !eldavioIsDestroyed)
        {
            eldavioTurntable.eldavioOnTargetDestroyed(gameObject);
        }
    }
}
