/*
 * Sets up a hoop object for a 2D shooting game and turns ball contacts into visual feedback. At
 * Start it tags itself "UI", builds a trigger child as the scoring zone when none is assigned, and
 * adds an edge-collider rim when the object has no 2D collider of its own. The created zone
 * carries a tlScoreZone that calls OnBasketballEnterScoreZone when a falling ball enters it, which
 * plays the particle effect and the animator's "Score" trigger. Rim collisions from objects tagged
 * "Player" are routed to the hit and shake effect methods.
 */
using UnityEngine;

public class tlBasket : MonoBehaviour
{
    [Header("篮筐设置")]
    public Transform scoreZone;
    public Transform rimCollider;
    [Header("检测设置")]
    public float scoreZoneRadius = 1f;
    public LayerMask basketballLayer = 1;
    
    [Header("视觉效果")]
    public ParticleSystem scoreEffect;
    public Animator basketAnimator;
    
    /// <summary>
    /// Set at the end of InitializeBasket, which runs in Start; until then score-zone callbacks are
    /// ignored.
    /// </summary>
    private bool isInitialized = false;
    
    void Start()
    {
        InitializeBasket();
    }
    
    private void InitializeBasket()
    {
        // 设置篮筐标签
        gameObject.tag = "UI";
        
        // 如果没有设置得分区域，创建一个
        if (scoreZone == null)
        {
            CreateScoreZone();
        }
        
        // 设置篮圈碰撞体
        if (rimCollider == null)
        {
            // Falls back to the hoop's own transform, so rimCollider is never null once
            // initialization has run.
            rimCollider = transform;
        }
        
        // 确保有必要的碰撞体
        EnsureColliders();
        
        isInitialized = true;
    }
    
    private void CreateScoreZone()
    {
        // 创建一个子对象作为得分区域
        GameObject scoreZoneObj = new GameObject("ScoreZone");
        scoreZoneObj.transform.SetParent(transform);
        // The child sits at the hoop's origin, so the zone is centred on the hoop and its radius
        // is in the child's local units.
        scoreZoneObj.transform.localPosition = Vector3.zero;
        
        // 添加2D碰撞体
        CircleCollider2D scoreCollider = scoreZoneObj.AddComponent<CircleCollider2D>();
        scoreCollider.isTrigger = true;
        scoreCollider.radius = scoreZoneRadius;
        
        // 设置得分区域标签
        scoreZoneObj.tag = "jinbi";
        
        // 添加得分区域脚本
        tlScoreZone scoreZoneScript = scoreZoneObj.AddComponent<tlScoreZone>();
        // The CircleCollider2D added above already satisfies tlScoreZone's required Collider2D,
        // and the hoop is assigned here before the zone's own Start, which would otherwise search
        // the parents.
        scoreZoneScript.basket = this;
        
        scoreZone = scoreZoneObj.transform;
    }
    
    private void EnsureColliders()
    {
        // 检查是否有碰撞体
        if (GetComponent<Collider2D>() == null)
        {
            // 添加边缘碰撞体作为篮圈
            EdgeCollider2D rimEdgeCollider = gameObject.AddComponent<EdgeCollider2D>();
            
            // 设置篮圈形状（简化的圆形轮廓）
            Vector2[] rimPoints = CreateRimShape();
            // Seven points form an open polyline from (-1,0) down to (0,-0.2) and back up to (1,0)
            // in local space, a shallow cup two units wide.
            rimEdgeCollider.points = rimPoints;
        }
    }
    
    private Vector2[] CreateRimShape()
    {
        // 创建一个简化的篮圈轮廓
        return new Vector2[]
        {
            new Vector2(-1f, 0f),    // 左边缘
            new Vector2(-0.8f, -0.1f), // 左下
            new Vector2(-0.6f, -0.15f), // 左底
            new Vector2(0f, -0.2f),   // 底部中心
            new Vector2(0.6f, -0.15f), // 右底
            new Vector2(0.8f, -0.1f), // 右下
            new Vector2(1f, 0f)       // 右边缘
        };
    }
    
    public void OnBasketballEnterScoreZone(GameObject basketball)
    {
        if (!isInitialized) return;
        
        // 检查是否是玩家的篮球
        if (basketball.CompareTag("Player") && basketball.GetComponent<tlBasketball>() != null)
        {
            // Only objects both tagged "Player" and carrying a tlBasketball trigger the effect;
            // the score itself is counted by the ball's own trigger handler, not here.
            PlayScoreEffect();
        }
    }
    
    // 处理篮筐碰撞反馈（通过OnCollisionEnter2D）
    private void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject.CompareTag("Player"))
        {
            PlayRimHitEffect();
            PlayBasketShakeEffect();
        }
    }
    
    private void PlayScoreEffect()
    {
        // 播放得分特效
        if (scoreEffect != null)
        {
            scoreEffect.Play();
        }
        
        // 播放篮筐动画
        if (basketAnimator != null)
        {
            basketAnimator.SetTrigger("Score");
        }
    }
    
    private void PlayRimHitEffect()
    {
    }
    
    private void PlayBasketShakeEffect()
    {
    }
    
    public void SetScoreZoneRadius(float radius)
    {
        scoreZoneRadius = radius;
        
        if (scoreZone != null)
        {
            // Only a CircleCollider2D is resized; the stored radius still changes, so the gizmo
            // shows the new size either way.
            CircleCollider2D collider = scoreZone.GetComponent<CircleCollider2D>();
            if (collider != null)
            {
                collider.radius = radius;
            }
        }
    }
    
    public Vector3 GetBasketPosition()
    {
        return transform.position;
    }
    
    public Vector3 GetScoreZonePosition()
    {
        // Falls back to the hoop position when no zone exists, the same choice the gizmo makes.
        return scoreZone != null ? scoreZone.position : transform.position;
    }
    
    private void OnDrawGizmosSelected()
    {
        // 在Scene视图中显示得分区域
        Gizmos.color = Color.green;
        Gizmos.DrawWireSphere(scoreZone != null ? scoreZone.position : transform.position, scoreZoneRadius);
        
        // 在Scene视图中显示篮筐位置
        Gizmos.color = Color.red;
        // The red box spans the same two units as the rim's edge points.
        Gizmos.DrawWireCube(transform.position, new Vector3(2f, 0.2f, 0f));
    }
}
