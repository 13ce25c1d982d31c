/*
 * Moves one disc target across a 2D scene and handles its hit. Start makes sure a Rigidbody2D and
 * a collider exist, then InitializeMovement sets velocity and gravity for the chosen trajectory.
 * Linear and Parabolic discs are then left to physics, while Curve discs are re-steered every
 * FixedUpdate. Update checks every half second whether the disc has left a screen box shared by
 * all discs, and a 10 second timer also removes it. OnHit, called from outside, freezes the disc,
 * scores, plays effects and destroys it shortly after; OnDestroy asks for the next disc only when
 * the disc was not hit.
 */
using UnityEngine;

public class DfpDiscController : MonoBehaviour
{
    [Header("轨迹设置")]
    public TrajectoryType trajectoryType = TrajectoryType.Linear;
    public float gravityScale = 0f;
    [Header("击中特效")]
    public GameObject hitEffectPrefab;
    [Header("移动设置")]
    public float moveSpeed = 5f;
    public Vector2 moveDirection = Vector2.left;
    public float curveAmplitude = 1f;
    public float curveFrequency = 1f;
    [Header("分数设置")]
    public int scoreValue = 10;
    public float effectDuration = 1f;
    /// <summary>
    /// Static and shared by every disc; one WaitForSeconds instance can be yielded repeatedly, so
    /// each hit reuses it for its 0.1 s removal delay.
    /// </summary>
    private static readonly WaitForSeconds destroyDelay = new WaitForSeconds(0.1f);
    /// <summary>
    /// Set once by OnHit and never cleared; it halts Update and FixedUpdate and makes the setters
    /// leave the Rigidbody2D alone.
    /// </summary>
    private bool isHit = false;
    /// <summary>
    /// Set by OnHit before removal so that OnDestroy skips the next-disc request, and by
    /// TriggerNextRound so that request fires at most once.
    /// </summary>
    private bool hasTriggeredNextRound = false;
    private Rigidbody2D rb2D;
    private SpriteRenderer spriteRenderer;
    private Vector3 initialPosition;
    /// <summary>
    /// Fixed-step seconds since movement was last initialised; the setters reset it to zero and
    /// MoveCurve uses it as the wave phase.
    /// </summary>
    private float timeElapsed;
    private Vector2 initialVelocity;
    /// <summary>
    /// These statics are shared by all discs: the first disc to start caches the camera, and the
    /// first bounds check fixes the screen box for every later disc.
    /// </summary>
    private static Camera cachedMainCamera;
    private float lastBoundsCheckTime = 0f;
    private const float boundsCheckInterval = 0.5f;
    private static Vector3 cachedScreenBounds;
    private static bool boundsInitialized = false;
    

    /// <summary>
    /// Start runs after any setter calls made in the same frame as Instantiate, so the direction,
    /// speed and trajectory they stored are applied by the InitializeMovement call at its end.
    /// </summary>
    private void Start()
    {
        // 缓存相机引用
        if (cachedMainCamera == null)
        {
            cachedMainCamera = Camera.main;
        }
        
        rb2D = GetComponent<Rigidbody2D>();
        spriteRenderer = GetComponent<SpriteRenderer>();
        
        // 如果没有Rigidbody2D，自动添加一个
        if (rb2D == null)
        {
            rb2D = gameObject.AddComponent<Rigidbody2D>();
        }
        
        // 设置刚体参数
        rb2D.gravityScale = 0f;
        rb2D.interpolation = RigidbodyInterpolation2D.Interpolate;
        rb2D.collisionDetectionMode = CollisionDetectionMode2D.Continuous;
        rb2D.freezeRotation = true;
        
        // 如果没有Collider2D，自动添加一个
        if (GetComponent<Collider2D>() == null)
        {
            CircleCollider2D circleCollider = gameObject.AddComponent<CircleCollider2D>();
            circleCollider.isTrigger = true;
        }
        
        // 设置层级
        gameObject.layer = LayerMask.NameToLayer("daoju");
        
        // 记录初始位置
        initialPosition = transform.position;
        
        // 初始化运动
        InitializeMovement();
        
        // 10秒后自动销毁
        Destroy(gameObject, 10f);
    }
    
    private void Update()
    {
        if (isHit) return;
        // Throttles the bounds test to once per 0.5 s; because lastBoundsCheckTime starts at 0,
        // the first check happens once Time.time passes 0.5.
        if (Time.time - lastBoundsCheckTime > boundsCheckInterval)
        {
            CheckOutOfBounds();
            lastBoundsCheckTime = Time.time;
        }
    }
    
    private void FixedUpdate()
    {
        if (isHit) return;
        
        // 更新时间
        timeElapsed += Time.fixedDeltaTime;
        
        // 根据轨迹类型进行运动
        MoveWithTrajectory();
    }
    
    /// <summary>
    /// Each case sets velocity and gravity scale from the current fields. The rb2D checks matter
    /// because the setters can call this before Start has fetched the body; Start then applies the
    /// same settings.
    /// </summary>
    private void InitializeMovement()
    {
        switch (trajectoryType)
        {
            case TrajectoryType.Linear:
                // 直线运动
                if (rb2D != null)
                {
                    rb2D.linearVelocity = moveDirection.normalized * moveSpeed;
                    rb2D.gravityScale = 0f;
                }
                break;
                
            case TrajectoryType.Parabolic:
                // 抛物线运动
                initialVelocity = moveDirection.normalized * moveSpeed;
                if (rb2D != null)
                {
                    rb2D.linearVelocity = initialVelocity;
                    // Gravity scale comes from the field, so Physics2D gravity bends the launch
                    // velocity into an arc; with gravityScale 0 the disc flies straight like
                    // Linear.
                    rb2D.gravityScale = gravityScale;
                }
                break;
                
            case TrajectoryType.Curve:
                // 曲线运动
                if (rb2D != null)
                {
                    rb2D.linearVelocity = Vector2.zero; // 曲线运动由代码控制
                    rb2D.gravityScale = 0f;
                }
                break;
        }
    }
    
    private void MoveWithTrajectory()
    {
        switch (trajectoryType)
        {
            case TrajectoryType.Linear:
                // 直线运动由物理引擎处理
                break;
                
            case TrajectoryType.Parabolic:
                // 抛物线运动由物理引擎处理
                break;
                
            case TrajectoryType.Curve:
                // 手动控制曲线运动
                MoveCurve();
                break;
        }
    }
    
    
    /// <summary>
    /// Sets velocity rather than position: a sideways displacement of A·sin(2πft) has velocity
    /// A·2πf·cos(2πft), which is curveOffset, so the disc weaves around a straight line with
    /// amplitude A. For A = 2 and f = 0.5, the peak sideways speed is about 6.28, while forward
    /// speed stays moveSpeed.
    /// </summary>
    private void MoveCurve()
    {
        if (rb2D != null)
        {
            // 主方向移动 - 沿着设定的方向移动
            Vector2 mainMovement = moveSpeed * moveDirection.normalized;

            // 计算垂直于主方向的法向量
            Vector2 perpendicular = new Vector2(-moveDirection.y, moveDirection.x);

            // 曲线偏移量 - 沿着法向量方向的周期性偏移，形成波浪状曲线
            float curveOffset = Mathf.Cos(timeElapsed * curveFrequency * Mathf.PI * 2f) * curveAmplitude * curveFrequency * Mathf.PI * 2f;
            // The perpendicular is the direction turned 90° counter-clockwise. For a leftward disc
            // (-1, 0) it is (0, -1), so at t = 0, where cos is 1, the disc first drifts downward.
            Vector2 curveMovement = perpendicular * curveOffset;

            // 组合主方向和曲线偏移
            Vector2 totalVelocity = mainMovement + curveMovement;

            rb2D.linearVelocity = totalVelocity;
        }
    }
    
    /// <summary>
    /// Treats the world point of the screen's top-right corner as half-extents mirrored about the
    /// world origin, plus a 2 unit margin. For a corner at (9, 5), a disc is removed once x leaves
    /// [-11, 11] or y leaves [-7, 7].
    /// </summary>
    private void CheckOutOfBounds()
    {
        // 确保相机引用存在
        if (cachedMainCamera == null)
        {
            return;
        }
        
        // 首次检查时初始化屏幕边界
        if (!boundsInitialized)
        {
            // The flag is static, so only the first disc to check computes the box, and later
            // screen size changes are not picked up.
            InitializeScreenBounds();
        }
        
        Vector3 currentPosition = transform.position;

        // 使用缓存的屏幕边界位置
        if (currentPosition.x < -cachedScreenBounds.x - 2f || 
            currentPosition.x > cachedScreenBounds.x + 2f ||
            currentPosition.y < -cachedScreenBounds.y - 2f || 
            currentPosition.y > cachedScreenBounds.y + 2f)
        {
            Destroy(gameObject);
        }
    }
    
    private void InitializeScreenBounds()
    {
        // 使用缓存的相机引用计算一次屏幕边界，然后复用
        if (cachedMainCamera != null)
        {
            cachedScreenBounds = cachedMainCamera.ScreenToWorldPoint(new Vector3(Screen.width, Screen.height, cachedMainCamera.transform.position.z));
            boundsInitialized = true;
        }
    }
    
    public void OnHit()
    {
        if (isHit) return;
        
        isHit = true;
        
        // 停止物理运动
        StopMoving();
        
        // 增加分数
        AddScore();
        
        // 播放击中音效
        PlayHitSound();
        
        // 创建击中特效
        CreateHitEffect();
        
        // 触发弹出物体显示
        TriggerPopupObjects();
        
        // Marking the round as handled here stops OnDestroy from calling TriggerNextDiscGeneration
        // for a disc that was hit.
        hasTriggeredNextRound = true;
        
        // 销毁飞盘
        DestroyDisc();
    }
    
    private void StopMoving()
    {
        // 只停止物理运动，不销毁物体
        if (rb2D != null)
        {
            rb2D.linearVelocity = Vector2.zero;
            rb2D.angularVelocity = 0f;
        }
    }
    
    private void AddScore()
    {
        // 通知游戏管理器增加分数
        if (DfpGameManager.Instance != null)
        {
            DfpGameManager.Instance.AddScore(scoreValue);
        }
    }
    
    private void PlayHitSound()
    {
        // 通知游戏管理器播放击中音效
        if (DfpGameManager.Instance != null)
        {
            DfpGameManager.Instance.PlayDiscHitSound();
        }
    }
    
    /// <summary>
    /// With a prefab, one instance is spawned and removed after effectDuration; without one,
    /// particles and fragments are built in code.
    /// </summary>
    private void CreateHitEffect()
    {
        Vector3 position = transform.position;
        
        // 如果有预制体，使用预制体
        if (hitEffectPrefab != null)
        {
            GameObject effect = Instantiate(hitEffectPrefab, position, Quaternion.identity);
            Destroy(effect, effectDuration);
        }
        else
        {
            // 如果没有预制体，创建简单的视觉效果
            CreateSimpleParticleEffect(position);
        }
    }
    
    private void CreateSimpleParticleEffect(Vector3 position)
    {
        // 创建烟花效果
        CreateFireworksEffect(position);
        
        // 创建碎片效果
        if (spriteRenderer != null)
        {
            // Fragments copy this disc's sprite, so they are made only when it has a
            // SpriteRenderer.
            CreateRendererEffect(position);
        }
    }
    
    private void CreateFireworksEffect(Vector3 position)
    {
        // 创建主烟花粒子系统 - 放在击中物体内部
        GameObject fireworksObject = new GameObject("FireworksEffect");
        fireworksObject.transform.position = position;
        
        ParticleSystem fireworks = fireworksObject.AddComponent<ParticleSystem>();
        ConfigureMainFireworksParticles(fireworks);
        
        // 创建闪烁效果 - 作为主效果的子对象
        GameObject sparkleObject = new GameObject("SparkleEffect");
        // The sparkle is a child, so destroying the fireworks object after effectDuration removes
        // both.
        sparkleObject.transform.parent = fireworksObject.transform;
        sparkleObject.transform.localPosition = Vector3.zero;
        
        ParticleSystem sparkle = sparkleObject.AddComponent<ParticleSystem>();
        ConfigureSparkleParticles(sparkle);
        
        // 销毁烟花对象
        Destroy(fireworksObject, effectDuration);
    }
    
    private void ConfigureMainFireworksParticles(ParticleSystem particles)
    {
        // Main模块设置
        var main = particles.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.6f, 1.0f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(2f, 4f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.1f, 0.2f);
        // The bursts below emit 8 + 5 = 13 particles, within this cap of 15.
        main.maxParticles = 15;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        
        // 设置颜色
        if (DfpGameManager.Instance != null)
        {
            Color modeColor = DfpGameManager.Instance.GetModeColor();
            main.startColor = new ParticleSystem.MinMaxGradient(modeColor, Color.white);
        }
        else
        {
            main.startColor = new ParticleSystem.MinMaxGradient(Color.red, Color.yellow);
        }
        
        // Emission模块设置 - 爆炸式发射
        var emission = particles.emission;
        emission.rateOverTime = 0f;
        emission.SetBursts(new ParticleSystem.Burst[]
        {
            new ParticleSystem.Burst(0f, 8),
            new ParticleSystem.Burst(0.1f, 5)
        });
        
        // Shape模块设置
        var shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Sphere;
        shape.radius = 0.1f;
        
        // Velocity over Lifetime设置
        var velocity = particles.velocityOverLifetime;
        velocity.enabled = true;
        velocity.space = ParticleSystemSimulationSpace.Local;
        // Negative radial velocity pulls particles back toward the centre against their 2–4
        // outward start speed, so the burst slows and stays close to the hit.
        velocity.radial = new ParticleSystem.MinMaxCurve(-2f, -1f);
        
        // Force over Lifetime设置
        var force = particles.forceOverLifetime;
        force.enabled = true;
        force.y = new ParticleSystem.MinMaxCurve(-3f);
        
        // Size over Lifetime设置
        var sizeOverLifetime = particles.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        AnimationCurve sizeCurve = new AnimationCurve();
        sizeCurve.AddKey(0f, 1f);
        sizeCurve.AddKey(0.8f, 0.5f);
        sizeCurve.AddKey(1f, 0f);
        // Size shrinks to half over the first 80% of lifetime and then to zero at the end.
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);
        
        // Color over Lifetime设置
        var color = particles.colorOverLifetime;
        color.enabled = true;
        Gradient colorGradient = new Gradient();
        colorGradient.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(Color.yellow, 0.3f),
                new GradientColorKey(Color.red, 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(1f, 0f),
                new GradientAlphaKey(0.8f, 0.7f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        color.color = colorGradient;
    }
    
    private void ConfigureSparkleParticles(ParticleSystem particles)
    {
        // Main模块设置
        var main = particles.main;
        main.startLifetime = new ParticleSystem.MinMaxCurve(0.3f, 0.6f);
        main.startSpeed = new ParticleSystem.MinMaxCurve(0.8f, 2f);
        main.startSize = new ParticleSystem.MinMaxCurve(0.05f, 0.1f);
        // The bursts emit 5 + 3 + 1 = 9 particles over 0.4 s, within this cap of 10.
        main.maxParticles = 10;
        main.startColor = Color.white;
        main.simulationSpace = ParticleSystemSimulationSpace.World;
        
        // Emission模块设置
        var emission = particles.emission;
        emission.rateOverTime = 0f;
        emission.SetBursts(new ParticleSystem.Burst[]
        {
            new ParticleSystem.Burst(0f, 5),
            new ParticleSystem.Burst(0.2f, 3),
            new ParticleSystem.Burst(0.4f, 1)
        });
        
        // Shape模块设置
        var shape = particles.shape;
        shape.shapeType = ParticleSystemShapeType.Circle;
        shape.radius = 0.5f;
        
        // Color over Lifetime设置
        var color = particles.colorOverLifetime;
        color.enabled = true;
        Gradient colorGradient = new Gradient();
        colorGradient.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(Color.white, 0f),
                new GradientColorKey(Color.yellow, 0.5f),
                new GradientColorKey(Color.white, 1f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(0f, 0f),
                new GradientAlphaKey(1f, 0.3f),
                new GradientAlphaKey(0.8f, 0.7f),
                new GradientAlphaKey(0f, 1f)
            }
        );
        // Alpha starts at 0, so each sparkle fades in by 30% of its life before fading out.
        color.color = colorGradient;
        
        // Size over Lifetime设置
        var sizeOverLifetime = particles.sizeOverLifetime;
        sizeOverLifetime.enabled = true;
        AnimationCurve sizeCurve = new AnimationCurve();
        sizeCurve.AddKey(0f, 0f);
        sizeCurve.AddKey(0.2f, 1f);
        sizeCurve.AddKey(0.8f, 0.7f);
        sizeCurve.AddKey(1f, 0f);
        // Size grows from zero to full in the first 20% of life, eases to 0.7, then shrinks to
        // zero.
        sizeOverLifetime.size = new ParticleSystem.MinMaxCurve(1f, sizeCurve);
    }
    
    private void CreateRendererEffect(Vector3 position)
    {
        // 创建碎片效果
        for (int i = 0; i < 2; i++)
        {
            GameObject fragment = new GameObject("Fragment");
            fragment.transform.position = position + (Vector3)(Random.insideUnitCircle * 0.4f);
            
            SpriteRenderer fragmentRenderer = fragment.AddComponent<SpriteRenderer>();
            fragmentRenderer.sprite = spriteRenderer.sprite;
            fragmentRenderer.color = spriteRenderer.color;
            fragmentRenderer.sortingOrder = spriteRenderer.sortingOrder + 1;
            
            float scale = Random.Range(0.06f, 0.15f);
            // The fragment is a new root object, so this scale is absolute rather than relative to
            // the disc's own random scale.
            fragment.transform.localScale = Vector3.one * scale;
            
            Rigidbody2D fragmentRb = fragment.AddComponent<Rigidbody2D>();
            fragmentRb.gravityScale = 0.6f;
            fragmentRb.linearVelocity = Random.insideUnitCircle * 1.5f;
            fragmentRb.angularVelocity = Random.Range(-120f, 120f);
            
            // With the default effectDuration of 1, the fragments last 0.6 s.
            Destroy(fragment, effectDuration * 0.6f);
        }
    }
    
    /// <summary>
    /// During the 0.1 s wait the disc is already frozen and flagged as hit, so it sits still while
    /// the effects start.
    /// </summary>
    private void DestroyDisc()
    {
        // 延迟一小段时间后销毁，确保效果能播放
        StartCoroutine(DestroyDelayed());
    }
    
    private System.Collections.IEnumerator DestroyDelayed()
    {
        yield return destroyDelay;
        
        if (gameObject != null)
        {
            // 销毁飞盘物体
            Destroy(gameObject);
        }
    }
    
    // 公共方法，供外部控制
    public void SetMoveDirection(Vector2 direction)
    {
        // Setters store the value and, unless the disc is hit, reset the phase and re-run
        // InitializeMovement, so a moving disc changes at once. Normalising keeps a zero vector
        // zero, which leaves a Linear disc at rest.
        moveDirection = direction.normalized;

        if (!isHit)
        {
            timeElapsed = 0f;
            
            // 重新记录初始位置
            initialPosition = transform.position;
            InitializeMovement();
        }
    }
    
    public void SetMoveSpeed(float speed)
    {
        moveSpeed = Mathf.Max(0f, speed);
        if (!isHit)
        {
            timeElapsed = 0f;
            
            // 重新记录初始位置
            initialPosition = transform.position;
            InitializeMovement();
        }
    }
    
    public void SetTrajectoryType(TrajectoryType type)
    {
        trajectoryType = type;
        // 重置时间
        if (!isHit)
        {
            timeElapsed = 0f;
            
            // 重新记录初始位置
            initialPosition = transform.position;
            InitializeMovement();
        }
    }
    
    /// <summary>
    /// Amplitude and frequency are always overwritten, so a call with only a type and gravity
    /// resets both to 1.
    /// </summary>
    public void SetTrajectoryParameters(TrajectoryType type, float gravity = 0f, float amplitude = 1f, float frequency = 1f)
    {
        trajectoryType = type;
        gravityScale = gravity;
        curveAmplitude = amplitude;
        curveFrequency = frequency;
        // 重置时间
        if (!isHit)
        {
            timeElapsed = 0f;
            
            // 重新记录初始位置
            initialPosition = transform.position;
            InitializeMovement();
        }
    }
    
    public void SetScoreValue(int value)
    {
        scoreValue = Mathf.Max(0, value);
    }
    
    public bool IsHit()
    {
        return isHit;
    }
    
    private void OnTriggerEnter2D(Collider2D other)
    {
    }
    
    // 触发弹出物体显示
    private void TriggerPopupObjects()
    {
        // 通过游戏管理器找到UI管理器并触发
        if (DfpGameManager.Instance != null)
        {
            var uiManager = DfpGameManager.Instance.GetUIManager();
            if (uiManager != null)
            {
                uiManager.ShowPopupObjects();
            }
        }
    }
    
    // 触发下一轮生成
    private void TriggerNextRound()
    {
        // Reached from OnDestroy, whether the disc was hit, left the screen box or hit its 10
        // second timer.
        if (hasTriggeredNextRound)
        {
            return;
        }
        
        hasTriggeredNextRound = true;
        
        // 只有在不是被击中状态时才触发下一轮
        if (!isHit && DfpGameManager.Instance != null)
        {
            // Only a disc removed without being hit requests the next disc generation, and only
            // once.
            var uiManager = DfpGameManager.Instance.GetUIManager();
            if (uiManager != null)
            {
                uiManager.TriggerNextDiscGeneration();
            }
        }
    }

    private void OnDestroy()
    {
        TriggerNextRound();
    }
}
