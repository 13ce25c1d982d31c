/*
 * Detects a falling basketball entering the hoop's trigger and forwards it to the owning tlBasket
 * for effects. Awake forces the collider to be a trigger and applies the "jinbi" tag that balls
 * check to count a score.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class tlScoreZone : MonoBehaviour
{
    [Header("得分区域设置")]
    public tlBasket basket;
    public float minDownwardSpeed = 0.1f;
    
    private Collider2D scoreCollider;
    
    void Awake()
    {
        scoreCollider = GetComponent<Collider2D>();
        if (scoreCollider != null)
        {
            scoreCollider.isTrigger = true;
        }
        
        // 设置标签
        gameObject.tag = "jinbi";
    }
    
    void Start()
    {
        if (basket == null)
        {
            // Searches the parents only when no hoop was assigned, as tlBasket.CreateScoreZone
            // already does.
            basket = GetComponentInParent<tlBasket>();
        }
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        // 检查是否是玩家篮球
        if (other.CompareTag("Player"))
        {
            Rigidbody2D rb = other.GetComponent<Rigidbody2D>();
            // Requires a downward speed above minDownwardSpeed: with the default 0.1, a y velocity
            // of -0.05 is ignored, as is any ball moving upward.
            if (rb != null && rb.linearVelocity.y < -minDownwardSpeed)
            {
                // 进球检测
                if (basket != null)
                {
                    basket.OnBasketballEnterScoreZone(other.gameObject);
                }
            }
        }
    }
    
    void OnTriggerExit2D(Collider2D other)
    {
    }
}
