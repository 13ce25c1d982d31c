/*
 * Drives one fruit in the merge game: a Rigidbody2D body that is frozen and ignores collisions
 * while the player holds it, then falls and can merge with an equal fruit it touches. Collision
 * callbacks check the type and several merge gates, flag both fruits and hand the pair to
 * HdGameManager.MergeFruits, which builds the next type in enum order. Merging stays blocked for
 * half a second after a release and for half a second after creation. A fruit already flagged for
 * a merge is not paired again.
 */
using UnityEngine;

public class HdFruit : MonoBehaviour
{
    // 水果类型枚举
    public enum FruitType
    {
        Grape,      // 葡萄
        Cherry,     // 樱桃
        Orange,     // 橙子
        Lemon,      // 柠檬
        Kiwi,       // 奇异果
        Tomato,     // 番茄
        Peach,      // 桃子
        Pineapple,  // 菠萝
        Coconut,    // 椰子
        HalfWatermelon, // 西瓜一半
        Watermelon  // 西瓜
    }

    /// <summary>
    /// Must be set on the prefab before Awake, because Awake reads it to pick scoreValue and the
    /// merge check compares it.
    /// </summary>
    public FruitType fruitType;
    [Header("水果基础属性")]
    public int scoreValue;
    private Rigidbody2D rb;
    private bool isControlled = false;
    private bool isCheckedForMerge = false;
    private SpriteRenderer spriteRenderer;
    private CircleCollider2D circleCollider;
    
    /// <summary>
    /// Shared by two gates: the time since creation and the cooldown after each release.
    /// </summary>
    private const float MERGE_COOLDOWN = 0.5f;
    private float timeSinceCreation = 0f;
    private bool canMerge = true;
    private Color currentColor;
    private WaitForSeconds mergeCooldownWait;
    
    void Awake()
    {
        InitializeComponents();
        InitializeRigidbody();
        // Overwrites any scoreValue set in the inspector with the table value for fruitType.
        SetScoreValueBasedOnType();
        timeSinceCreation = 0f;
        mergeCooldownWait = new WaitForSeconds(MERGE_COOLDOWN);
    }

    // 初始化组件
    private void InitializeComponents()
    {
        rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = gameObject.AddComponent<SpriteRenderer>();
        }
        
        circleCollider = GetComponent<CircleCollider2D>();
        if (circleCollider == null)
        {
            circleCollider = gameObject.AddComponent<CircleCollider2D>();
        }
    }

    // 初始化刚体属性
    private void InitializeRigidbody()
    {
        rb.gravityScale = 1f;
        rb.constraints = RigidbodyConstraints2D.None;
    }

    void Update()
    {
        timeSinceCreation += Time.deltaTime;
    }

    // 根据水果类型初始化分数值
    private void SetScoreValueBasedOnType()
    {
        // 根据不同类型设置不同的分数值
        int[] scoreValues = { 1, 5, 10, 20, 30, 40, 50, 60, 70, 80, 100 };
        // The enum value indexes the table. Cherry is 1 and scores 5, Watermelon is 10 and scores
        // 100, and a value outside the table scores zero.
        int typeIndex = (int)fruitType;
        scoreValue = (typeIndex >= 0 && typeIndex < scoreValues.Length) ? 
            scoreValues[typeIndex] : 0;
    }

    // 设置水果是否被玩家控制
    public void SetControlled(bool controlled)
    {
        isControlled = controlled;
        
        if (isControlled)
        {
            SetControlledState();
        }
        else
        {
            SetReleasedState();
        }
    }
    
    // 设置被控制状态
    private void SetControlledState()
    {
        // Zero gravity, zero velocity and a disabled collider keep the held fruit in place and out
        // of every collision while it is moved.
        rb.gravityScale = 0;
        rb.linearVelocity = Vector2.zero;
        rb.angularVelocity = 0;
        circleCollider.enabled = false;
        
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = true;
            // Only the alpha is forced to fully opaque, and the sprite's tint is kept.
            currentColor = spriteRenderer.color;
            currentColor.a = 1f;
            spriteRenderer.color = currentColor;
        }
    }
    
    // 设置释放状态
    private void SetReleasedState()
    {
        rb.gravityScale = 1;
        circleCollider.enabled = true;
        // Clears the merge flag so that a fruit released again can be paired.
        isCheckedForMerge = false;
        
        // 延迟后解除合成限制
        StartCoroutine(EnableMergeAfterDelay());
    }
    
    // 合成冷却协程
    private System.Collections.IEnumerator EnableMergeAfterDelay()
    {
        // canMerge stays false for MERGE_COOLDOWN seconds after each release; StopAllCoroutines in
        // OnDestroy ends the wait early.
        canMerge = false;
        yield return mergeCooldownWait;
        canMerge = true;
    }

    // 碰撞检测，用于水果合成
    void OnCollisionEnter2D(Collision2D collision)
    {
        // Both fruits receive this callback. Whichever runs first flags both, so the other returns
        // here and the pair merges once. A freshly merged fruit also waits 0.5 s through
        // timeSinceCreation.
        if (!canMerge || isCheckedForMerge || isControlled || timeSinceCreation < MERGE_COOLDOWN) return;
        
        HdFruit otherFruit = collision.gameObject.GetComponent<HdFruit>();
        if (IsValidMergeTarget(otherFruit))
        {
            MarkAsChecked(otherFruit);
            if (HdGameManager.Instance != null)
            {
                HdGameManager.Instance.MergeFruits(this, otherFruit);
            }
        }
    }

    // 持续接触时重新检查合成
    void OnCollisionStay2D(Collision2D collision)
    {
        // Fruits that were already touching while a gate was closed are retried each physics step
        // until a merge is allowed.
        OnCollisionEnter2D(collision);
    }

    // 检查是否是有效的合成目标
    private bool IsValidMergeTarget(HdFruit otherFruit)
    {
        return otherFruit != null && 
               otherFruit.fruitType == fruitType && 
               otherFruit.canMerge && 
               !otherFruit.isCheckedForMerge;
    }

    // 标记两个水果为已检查状态
    private void MarkAsChecked(HdFruit otherFruit)
    {
        isCheckedForMerge = true;
        otherFruit.isCheckedForMerge = true;
    }

    // 获取合成后的水果类型
    public static FruitType GetNextFruitType(FruitType currentType)
    {
        if (currentType == FruitType.Watermelon)
            return FruitType.Watermelon; // 已经是最大，返回自身
            
        // Relies on enum order: Coconut (8) becomes HalfWatermelon (9), and Watermelon stays
        // Watermelon.
        return (FruitType)((int)currentType + 1);
    }
    
    // 在 OnDestroy 中清理协程
    private void OnDestroy()
    {
        StopAllCoroutines();
        mergeCooldownWait = null;
    }
} 
