/*
 * Moves a collectible sprite down each frame and, depending on the fall style it is given, makes
 * it sway sideways or fade in and out. It is removed when its lifetime runs out, when it falls
 * below a set height, or when a player touches it. The spawning manager must call Initialize,
 * which stores the owner, the style, the spawn time and a random phase. On pickup the item asks
 * the owner to score it, and each removal unregisters it from the owner first.
 */
using UnityEngine;
using DG.Tweening;

[RequireComponent(typeof(Collider2D), typeof(SpriteRenderer))]
public class pxelFallingItem : MonoBehaviour
{
    [Header("基础属性")]
    [SerializeField]
    private pxelItemType pxelItemType ;
    [SerializeField, Tooltip("拾取后增加的分值")]
    private int pxelScoreValue = 10; 
    [SerializeField, Tooltip("基础下落速度")]
    private float pxelFallSpeed = 2f;
    [SerializeField, Tooltip("存在时间，超过后自动回收")]
    private float pxelLifeTime = 8f;

    [Header("飘落参数")]
    [SerializeField, Tooltip("飘落时左右摆动的幅度")]
    private float pxelDriftAmplitude = 0.8f;
    [SerializeField, Tooltip("飘落时摆动频率")]
    private float pxelDriftFrequency = 2f;

    [Header("闪烁参数")]
    [SerializeField, Tooltip("闪烁频率")]
    private float pxelBlinkFrequency = 6f;
    [SerializeField, Tooltip("闪烁时最小透明度")]
    private float pxelBlinkMinAlpha = 0.2f;

    [Header("边界控制")]
    [SerializeField, Tooltip("低于该 Y 值后自动销毁")]
    private float pxelDespawnY = -6f;

    private pxelGameManager _pxelOwner; 
    private pxelFallStyle _pxelFallStyle; 
    private SpriteRenderer _pxelSpriteRenderer;
    private float _pxelSpawnTime;
    private float _pxelDriftSeed;

    public pxelItemType ItemType => pxelItemType;
    public int ScoreValue => pxelScoreValue;

    private void Awake()
    {
        _pxelSpriteRenderer = GetComponent<SpriteRenderer>();
        // Forced to be a trigger so players pass through it and collection goes through
        // OnTriggerEnter2D.
        GetComponent<Collider2D>().isTrigger = true;
    }

    private void Update()
    {
        UpdateMovement();
        UpdateBlinking();

        // Age is measured from the time stored by Initialize; with the defaults an item lasts at
        // most 8 s.
        if (Time.time - _pxelSpawnTime >= pxelLifeTime || transform.position.y <= pxelDespawnY)
        {
            Despawn();
        }
    }

    /// <summary>
    /// 初始化下落物
    /// </summary>
    /// <param name="owner">创建该物体的游戏管理器引用</param>
    public void Initialize(pxelGameManager owner,pxelFallStyle fallStyle)
    {
        _pxelOwner = owner;
        _pxelFallStyle = fallStyle; 
        _pxelSpawnTime = Time.time;
        _pxelDriftSeed = Random.Range(0f , 10f);
    }

    /// <summary>
    /// 更新位置：默认直线下落，飘落模式叠加正弦水平摆动
    /// </summary>
    private void UpdateMovement()
    {
        Vector3 position = transform.position;
        position.y -= pxelFallSpeed * Time.deltaTime;

        if (_pxelFallStyle == pxelFallStyle.Drift)
        {
            // The offset is scaled by deltaTime, so amplitude sets the peak sideways speed: with
            // 0.8 and frequency 2 the item sways about ±0.4 units over a cycle of about 3.1 s.
            float horizontalOffset = Mathf.Sin((Time.time + _pxelDriftSeed) * pxelDriftFrequency) * pxelDriftAmplitude * Time.deltaTime;
            position.x += horizontalOffset;
        }

        transform.position = position;
    }

    /// <summary>
    /// 更新闪烁效果：若闪烁风格开启则修改透明度
    /// </summary>
    private void UpdateBlinking()
    {
        if (_pxelFallStyle != pxelFallStyle.Blink || _pxelSpriteRenderer == null)
        {
            return;
        }

        // Shifts the sine from -1..1 to 0..1, then maps it to minAlpha..1; with 0.2 and frequency
        // 6, alpha runs from 0.2 to 1 about once per second.
        float wave = (Mathf.Sin(Time.time * pxelBlinkFrequency) + 1f) * 0.5f;
        wave = Mathf.Lerp(pxelBlinkMinAlpha, 1f, wave);

        Color color = _pxelSpriteRenderer.color;
        color.a = wave;
        _pxelSpriteRenderer.color = color;
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<pxelPlayerController>() == null)
        {
            return;
        }

        _pxelOwner?.pxelHandleCollect(this);
        Despawn();
    }

    /// <summary>
    /// 注销并销毁下落物
    /// </summary>
    private void Despawn()
    {
        _pxelOwner?.pxelUnregisterItem(this);
        Destroy(gameObject);
    }
}
