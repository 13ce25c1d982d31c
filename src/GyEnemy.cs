/*
 * Drives one enemy. Each frame it walks toward the object tagged Player until it is within
 * attackRange, then attacks on a cooldown through a coroutine that applies damage partway through
 * the swing. TakeDamage lowers health, flashes the sprite and refreshes the world-space slider; at
 * zero it calls Die. Die awards score, reports to the spawner and destroys the object two seconds
 * later. The spawner calls SetDifficultyMultiplier (endless mode only) and SetPlayer right after
 * instantiating, so both can run before Start.
 */
using UnityEngine;

public class GyEnemy : MonoBehaviour
{
    public string enemyName = "敌人";     

    [Header("敌人属性")]
    public GyEnemyType enemyType;
    
    /// <summary>
    /// Scaled in place by SetDifficultyMultiplier, and the divisor for both the slider fraction and
    /// GetHealthPercentage.
    /// </summary>
    public int maxHealth = 100;
    /// <summary>
    /// Refilled to maxHealth by InitializeEnemy and SetDifficultyMultiplier; TakeDamage clamps it
    /// at 0.
    /// </summary>
    public int currentHealth;
    public float moveSpeed = 2f;

    public int attackDamage = 10;
    /// <summary>
    /// Minimum seconds between attack starts, measured against lastAttackTime, which StartAttack
    /// stamps.
    /// </summary>
    public float attackInterval = 2f;
    /// <summary>
    /// Movement switches to attacking inside this distance, and AttackPlayer switches back to
    /// moving when the player is farther away.
    /// </summary>
    public float attackRange = 1.5f;


    /// <summary>
    /// Added to the game manager's score once, in Die.
    /// </summary>
    public int scoreReward = 100; 


    [Header("UI组件")]
    public UnityEngine.UI.Slider healthSlider;
    public Canvas healthCanvas;     
    

    [Header("移动目标")]
    public Transform player; 

    [Header("视觉组件")]
    public SpriteRenderer spriteRenderer;
    public Animator animator;
    public GameObject deathEffect;
    public GameObject attackEffect;

    [Header("音效")]
    public AudioSource audioSource;


    /// <summary>
    /// Set only by Die; Update, TakeDamage and Die all return early once it is true.
    /// </summary>
    protected bool isDead;
    protected bool isAttacking;
    /// <summary>
    /// Chooses between the move branch and the attack branch of Update.
    /// </summary>
    protected bool hasReachedPlayer;    
    protected Vector3 targetPosition;
    protected Vector3 startPosition;

    /// <summary>
    /// Starts at 0, so no attack can begin before Time.time reaches attackInterval.
    /// </summary>
    protected float lastAttackTime;
    protected Coroutine attackCoroutine;

   
    /// <summary>
    /// Captured in InitializeEnemy so HitFlashEffect can restore the sprite after turning it red.
    /// </summary>
    protected Color originalColor;
    /// <summary>
    /// While a flash is running, further hits do not start another one or extend it.
    /// </summary>
    protected bool isFlashing;

    
    /// <summary>
    /// Cleared by StopAttacking and set again by ResumeAttacking; AttackPlayer does nothing while
    /// it is false.
    /// </summary>
    protected bool canAttack = true;
    
    /// <summary>
    /// InitializeEnemy runs before FindPlayer, so without a preassigned player the first target is
    /// the default point; MoveTowardsPlayer overwrites targetPosition every frame once a player
    /// exists.
    /// </summary>
    protected virtual void Start()
    {
        InitializeEnemy();
        FindPlayer();
    }
    
    /// <summary>
    /// The health bar is refreshed every frame in both branches, which also keeps its canvas
    /// following the enemy.
    /// </summary>
    protected virtual void Update()
    {
        if (isDead) return;
        
        if (!hasReachedPlayer)
        {
            MoveTowardsPlayer();  
        }
        else
        {
            AttackPlayer();
        }


        UpdateHealthBar();
    }
    
    protected virtual void OnDestroy()
    {
        CleanupEnemy();
    }

    
    protected virtual void InitializeEnemy()
    {
        // If SetDifficultyMultiplier ran before Start, maxHealth is already scaled and health
        // starts at the scaled value.
        currentHealth = maxHealth;
        startPosition = transform.position;
        

        SetupHealthBar();
        
        if (spriteRenderer == null)
            spriteRenderer = GetComponent<SpriteRenderer>();
        
        if (animator == null)
            animator = GetComponent<Animator>();
            
        // Guarantees PlaySound has a source by adding one when the object has none.
        if (audioSource == null)
        {

            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
                audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        if (spriteRenderer != null)
            originalColor = spriteRenderer.color;
            

        SetTargetPosition();
    }


    /// <summary>
    /// Multiplies health, damage and reward by the multiplier and rounds each, e.g. 1.3 turns
    /// 100/10/100 into 130/13/130. Calls compound, because each one scales the current values.
    /// Mathf.RoundToInt sends .5 to the even integer, so 10 × 1.25 gives 12. Health is refilled to
    /// the new maximum.
    /// </summary>
    public void SetDifficultyMultiplier(float multiplier)
    {

        maxHealth = Mathf.RoundToInt(maxHealth * multiplier);
        attackDamage = Mathf.RoundToInt(attackDamage * multiplier);
        scoreReward = Mathf.RoundToInt(scoreReward * multiplier);
        
        currentHealth = maxHealth;
        UpdateHealthBar();
    }

    
    /// <summary>
    /// Searches only when no player is assigned, taking the first object tagged "Player".
    /// </summary>
    protected virtual void FindPlayer()
    {
        if (player == null)
        {
            GameObject playerObj = GameObject.FindGameObjectWithTag("Player");
            if (playerObj != null)
            {
                player = playerObj.transform;
            }
        }
    }
    
    protected virtual void SetTargetPosition()
    {
        if (player != null)
        {
            targetPosition = player.position;
        }
        else
        {

            // Without a player, the target is x = -10 on the enemy's own row.
            targetPosition = new Vector3(-10f, transform.position.y, transform.position.z);
        }
    }
    
    /// <summary>
    /// While no player exists, the tag search is retried every frame and the enemy walks to the
    /// default point instead.
    /// </summary>
    protected virtual void MoveTowardsPlayer()
    {
        if (player == null)
        {
    
            FindPlayer();
            
    
            if (player == null)
            {
                MoveToDefaultTarget();
                return;
            }
        }
        

        targetPosition = player.position;
        

        // Direction is normalized, so moveSpeed is in units per second regardless of distance.
        Vector3 direction = (targetPosition - transform.position).normalized;
        transform.position += direction * moveSpeed * Time.deltaTime;
        

        // The range check runs after the step, so the frame that closes the gap already flags
        // arrival and triggers OnReachPlayer once.
        if (Vector3.Distance(transform.position, player.position) <= attackRange)
        {
            hasReachedPlayer = true;
            OnReachPlayer();
        }
        
        if (direction.x != 0)
        {
            // Facing follows the sign of the x direction and replaces any other scale with ±1; a
            // purely vertical move keeps the last facing.
            transform.localScale = new Vector3(direction.x > 0 ? 1 : -1, 1, 1);
        }
        
        if (animator != null)
        {
            animator.SetBool("IsMoving", true);
        }
    }

    protected virtual void MoveToDefaultTarget()
    {
        // The target shares the enemy's y and z, so this walk is purely horizontal.
        Vector3 defaultTarget = new Vector3(-10f, transform.position.y, transform.position.z);
        Vector3 direction = (defaultTarget - transform.position).normalized;
        
        transform.position += direction * moveSpeed * Time.deltaTime;
        
        if (direction.x != 0)
        {
            transform.localScale = new Vector3(direction.x > 0 ? 1 : -1, 1, 1);
        }
        
        if (animator != null)
        {
            animator.SetBool("IsMoving", true);
        }
        
        if (Vector3.Distance(transform.position, defaultTarget) < 0.5f)
        {
            if (animator != null)
            {
                animator.SetBool("IsMoving", false);
            }
        }
    }
    
    /// <summary>
    /// Switches the animator from moving to attacking; the actual hits come from AttackPlayer on
    /// later frames.
    /// </summary>
    protected virtual void OnReachPlayer()
    {
        if (animator != null)
        {
            animator.SetBool("IsMoving", false);
            animator.SetBool("IsAttacking", true);
        }
    }

    protected virtual void AttackPlayer()
    {
        // The checks run cheapest first: the attack gate, the player's liveness, then the
        // cooldown, then range.
        if (!canAttack || isAttacking || player == null) return;


        GyPlayer playerScript = player.GetComponent<GyPlayer>();
        if (playerScript == null || playerScript.IsDead()) return;
        
        if (Time.time - lastAttackTime < attackInterval) return;
        // If the player has moved out of range, the enemy goes back to moving on the next frame
        // instead of attacking.
        if (Vector3.Distance(transform.position, player.position) > attackRange)
        {
            hasReachedPlayer = false;
            return;
        }
        
        StartAttack();
    }
    
    protected virtual void StartAttack()
    {
        isAttacking = true;
        // The cooldown is timed from the start of the swing, so with attackInterval 2 a new attack
        // starts every 2 s regardless of the 0.5 s swing.
        lastAttackTime = Time.time;
        
        if (attackCoroutine != null)
            StopCoroutine(attackCoroutine);
            
        attackCoroutine = StartCoroutine(AttackCoroutine());
    }

    /// <summary>
    /// A 0.5 s swing: damage lands 0.3 s in, and isAttacking clears at 0.5 s so AttackPlayer can
    /// start the next one once the cooldown allows.
    /// </summary>
    protected virtual System.Collections.IEnumerator AttackCoroutine()
    {
        float attackAnimationTime = 0.5f;
        
        if (animator != null)
        {
            animator.SetTrigger("Attack");
        }
        
        yield return new WaitForSeconds(attackAnimationTime * 0.6f);
        DealDamageToPlayer();
        
        yield return new WaitForSeconds(attackAnimationTime * 0.4f);
        isAttacking = false;
    }
    
    protected virtual void DealDamageToPlayer()
    {
        // The player is checked again here because the 0.3 s wait may have let the player die or
        // disappear.
        if (player == null) return;
        

        GyPlayer playerScript = player.GetComponent<GyPlayer>();
        if (playerScript != null && !playerScript.IsDead())
        {
            playerScript.TakeDamage(attackDamage);
            

            PlayAttackEffect();
            

            PlayAttackSound();
        }
    }


    /// <summary>
    /// Damage clamps at zero, e.g. 30 health hit for 50 becomes 0 and calls Die in the same call.
    /// </summary>
    public virtual void TakeDamage(int damage)
    {
        if (isDead) return;
        
        currentHealth = Mathf.Max(0, currentHealth - damage);
        

        PlayHitEffect();
        

        UpdateHealthBar();
        
        if (currentHealth <= 0)
        {
            Die();
        }
    }

    protected virtual void UpdateHealthBar()
    {
        if (healthSlider != null)
        {
            // This gives a 0–1 fraction to match the maxValue of 1 set in SetupHealthBar; the
            // canvas is placed 1.5 units above the enemy.
            healthSlider.value = (float)currentHealth / maxHealth;

            if (healthCanvas != null)
            {
                healthCanvas.transform.position = transform.position + Vector3.up * 1.5f;
            }
        }
    }
    
    protected virtual void SetupHealthBar()
    {
        if (healthSlider != null)
        {
            healthSlider.maxValue = 1f;
            healthSlider.value = 1f;
            

            if (healthCanvas != null)
            {
                // Points the health canvas at the main camera and sorts it in front at order 10.
                healthCanvas.worldCamera = Camera.main;
                healthCanvas.sortingOrder = 10;
            }
        }
    }
    
    protected virtual void Die()
    {
        if (isDead) return;
        
        isDead = true;
        

        // Cancels any swing in progress before its damage lands, as well as any hit flash.
        StopAllCoroutines();
        

        PlayDeathEffect();
        

        if (GyGameManager.Instance != null)
        {
            GyGameManager.Instance.AddScore(scoreReward);
        }
        

        if (healthSlider != null)
        {
            healthSlider.gameObject.SetActive(false);
        }
        

        if (animator != null)
        {
            animator.SetTrigger("Death");
        }
        
        // Uses the first spawner found in the scene; that spawner removes this enemy from its
        // active list and checks for level completion.
        GyEnemySpawner spawner = Object.FindObjectOfType<GyEnemySpawner>();
        if (spawner != null)
        {
            spawner.OnEnemyDied(this);
        }
        
        // The object stays in the scene for 2 s after death while Update returns early, then is
        // destroyed.
        StartCoroutine(DestroyAfterDelay(2f));
    }
    
    protected virtual System.Collections.IEnumerator DestroyAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        if (gameObject != null)
        {
            Destroy(gameObject);
        }
    }


    protected virtual void PlayHitEffect()
    {
        if (!isFlashing)
        {
            StartCoroutine(HitFlashEffect());
        }
    }
    
    /// <summary>
    /// Turns the sprite red for 0.1 s, then restores originalColor.
    /// </summary>
    protected virtual System.Collections.IEnumerator HitFlashEffect()
    {
        if (spriteRenderer == null) yield break;
        
        isFlashing = true;
        spriteRenderer.color = Color.red;
        
        yield return new WaitForSeconds(0.1f);
        
        spriteRenderer.color = originalColor;
        isFlashing = false;
    }
    
    protected virtual void PlayAttackEffect()
    {
        if (attackEffect != null)
        {
            // Spawns a copy of the effect at the enemy's position and removes it after 2 s; death
            // effects last 3 s.
            GameObject effect = Instantiate(attackEffect, transform.position, Quaternion.identity);
            Destroy(effect, 2f);
        }
    }
    
    protected virtual void PlayDeathEffect()
    {
        if (deathEffect != null)
        {
            GameObject effect = Instantiate(deathEffect, transform.position, Quaternion.identity);
            Destroy(effect, 3f);
        }
        
        PlayDeathSound();
    }
    
    protected virtual void PlayAttackSound()
    {
        if (attackEffect != null)
        {
            // Borrows the clip from the AudioSource on the effect prefab and plays it through this
            // enemy's own source.
            AudioSource effectAudio = attackEffect.GetComponent<AudioSource>();
            if (effectAudio != null && effectAudio.clip != null)
            {
                PlaySound(effectAudio.clip);
            }
        }
    }
    
    protected virtual void PlayDeathSound()
    {
        if (deathEffect != null)
        {
            AudioSource effectAudio = deathEffect.GetComponent<AudioSource>();
            if (effectAudio != null && effectAudio.clip != null)
            {
                PlaySound(effectAudio.clip);
            }
        }
    }
    
    protected virtual void PlaySound(AudioClip clip)
    {
        // PlayOneShot lets overlapping sounds play at once instead of cutting each other off.
        if (audioSource != null && clip != null)

            audioSource.PlayOneShot(clip);
    }


    public bool IsDead()
    {
        return isDead;
    }
    
    public int GetAttackDamage()
    {
        return attackDamage;
    }

    public GyEnemyType GetEnemyType()
    {
        return enemyType;
    }
    public float GetHealthPercentage()
    {
        return (float)currentHealth / maxHealth;
    }
    
    public int GetCurrentHealth()
    {
        return currentHealth;
    }
    
    public int GetMaxHealth()
    {
        return maxHealth;
    }
    
    public int GetScoreReward()
    {
        return scoreReward;
    }
    
    public Vector3 GetPosition()
    {
        return transform.position;
    }
    
    /// <summary>
    /// Returns the arrival flag set by movement, not a live distance check.
    /// </summary>
    public bool IsInAttackRange()
    {
        return hasReachedPlayer;
    }


    /// <summary>
    /// Also resets targetPosition immediately, before Start has run.
    /// </summary>
    public void SetPlayer(Transform playerTransform)
    {
        player = playerTransform;
        SetTargetPosition();
    }
    
    /// <summary>
    /// Stopping the coroutine prevents a swing already in progress from dealing its damage; an
    /// enemy that has reached the player stands idle until ResumeAttacking.
    /// </summary>
    public void StopAttacking()
    {
        canAttack = false;
        isAttacking = false;

        if (attackCoroutine != null)
        {
            StopCoroutine(attackCoroutine);
            attackCoroutine = null;
        }
    }
    
    /// <summary>
    /// lastAttackTime is kept, so the normal cooldown still applies after resuming.
    /// </summary>
    public void ResumeAttacking()
    {
        canAttack = true;
    }


    /// <summary>
    /// The skill type is ignored; only the damage is applied.
    /// </summary>
    protected virtual void OnSkillHit(GySkillType skillType, int damage)
    {
        TakeDamage(damage);
    }
    
    protected virtual void OnPlayerNear()
    {

    }
    
    protected virtual void OnPlayerFar()
    {

    }


    protected virtual void CleanupEnemy()
    {
        // Removes the slider's GameObject along with the enemy.
        StopAllCoroutines();
        

        if (healthSlider != null && healthSlider.gameObject != null)
        {
            Destroy(healthSlider.gameObject);
        }
    }
    

    protected virtual void OnTriggerEnter2D(Collider2D other)
    {
        // Hands the hit to the skill's own HitEnemy, which decides what happens to this enemy;
        // dead enemies are skipped.
        GySkillBase skill = other.GetComponent<GySkillBase>();
        if (skill != null && !isDead)
        {
            skill.HitEnemy(this);
        }
    }
}
