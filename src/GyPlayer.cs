/*
 * Holds the player's health and shield count, applies damage, healing and shields, and turns
 * matched blocks into skills. GyGameManager is expected to call InitializePlayer, which resets
 * state and captures the sprite color that the damage flash and CleanupPlayer restore. TakeDamage
 * lets a shield absorb a whole hit; otherwise it lowers health, starts a short invulnerability
 * window with a red flash, and on zero health marks the player dead and reports to the game
 * manager. Health and shield changes are pushed to the slider and to the game manager's UI
 * manager. CastSkill either spawns a projectile prefab from GySkillManager or heals or shields
 * directly.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 玩家角色类 - 管理角色的健康值和技能释放
/// </summary>
public class GyPlayer : MonoBehaviour
{
    [Header("玩家属性")]
    public int maxHealth = 100;
    /// <summary>
    /// Set by InitializePlayer, and kept between 0 and maxHealth by TakeDamage, Heal and
    /// SetMaxHealth.
    /// </summary>
    public int currentHealth;
    /// <summary>
    /// Each point absorbs one whole hit regardless of its damage, and AddShield caps the count at
    /// 10.
    /// </summary>
    public int shieldCount = 0;
    /// <summary>
    /// Length of the window after a hit during which TakeDamage is ignored; it also sets how many
    /// times DamageFlashEffect blinks.
    /// </summary>
    private float invulnerabilityDuration = 0.5f; // 受击无敌时间
    
    [Header("UI组件")]
    public Slider healthSlider;
    public Transform skillSpawnPoint;
    
    [Header("视觉效果")]
    public GameObject damageEffect;
    public GameObject healEffect;
    public GameObject shieldEffect;
    public SpriteRenderer playerRenderer;
    
    [Header("音效")]
    public AudioSource audioSource;
    
    // 状态变量
    private bool isDead = false;
    private bool isInvulnerable = false;
    private Color originalColor;
    private Coroutine damageFlashCoroutine;
    
    private void Start()
    {
        // 不在Start中立即初始化，让GameManager调用InitializePlayer
        // 这样确保在UI创建完成后才初始化玩家状态
    }
    
    private void Update()
    {
        // 处理护盾动态效果
        UpdateShieldEffect();
    }
    
    public void InitializePlayer()
    {
        // 设置最大健康值
        if (GyGameManager.Instance != null)
        {
            // The game manager's value overrides the inspector maxHealth, and current health is
            // then reset to that full value.
            maxHealth = GyGameManager.Instance.playerMaxHealth;
        }
        
        currentHealth = maxHealth;
        shieldCount = 0;
        isDead = false;
        isInvulnerable = false;
        
        UpdateHealthUI();
        UpdateShieldDisplay();
        
        // 保存原始颜色
        if (playerRenderer != null)
        {
            // The only place originalColor is captured, so the damage flash and CleanupPlayer
            // restore whatever color the sprite had at this point.
            originalColor = playerRenderer.color;
        }
        
        // 设置技能生成点
        if (skillSpawnPoint == null)
        {
            skillSpawnPoint = transform;
        }
        
        // 设置音频源
        if (audioSource == null)
        {
            audioSource = GetComponent<AudioSource>();
            if (audioSource == null)
            {
                audioSource = gameObject.AddComponent<AudioSource>();
            }
        }
    }
    
    /// <summary>
    /// 受到伤害
    /// </summary>
    /// <param name="damage">伤害量</param>
    public void TakeDamage(int damage)
    {
        // Hits during the invulnerability window are dropped entirely, not queued.
        if (isDead || isInvulnerable)
            return;
        
        // 护盾优先抵挡伤害
        if (shieldCount > 0)
        {
            // A shield absorbs the hit whatever its damage and starts no invulnerability, so with
            // one shield a 50-damage hit leaves health unchanged and the next hit lands in full.
            shieldCount--;
            PlayShieldBlockEffect();
            UpdateShieldDisplay();
            return;
        }
        
        // Clamped at 0 so health never goes negative; for example, 15 health taking 30 damage
        // becomes 0 and triggers Die.
        currentHealth = Mathf.Max(0, currentHealth - damage);
        UpdateHealthUI();
        PlayDamageEffect();
        StartInvulnerability();
        
        // 检查是否死亡
        if (currentHealth <= 0)
        {
            Die();
        }
    }
    
    /// <summary>
    /// 治疗
    /// </summary>
    /// <param name="healAmount">治疗量</param>
    public void Heal(int healAmount)
    {
        if (isDead)
            return;
        
        int previousHealth = currentHealth;
        // Capped at maxHealth, so 90 of 100 healed by 20 gives 100; when health is already full
        // nothing changes and no effect or UI update runs.
        currentHealth = Mathf.Min(maxHealth, currentHealth + healAmount);
        
        if (currentHealth > previousHealth)
        {
            UpdateHealthUI();
            PlayHealEffect();
        }
    }
    
    /// <summary>
    /// 增加护盾
    /// </summary>
    /// <param name="shieldAmount">护盾数量</param>
    public void AddShield(int shieldAmount)
    {
        if (isDead)
            return;
        
        shieldCount += shieldAmount;
        // The cap is applied after adding, so 9 shields plus 4 gives 10 and the extra is lost.
        shieldCount = Mathf.Min(shieldCount, 10); // 最大护盾数为10
        
        UpdateShieldDisplay();
        PlayShieldAddEffect();
    }
    
    /// <summary>
    /// 更新血量UI
    /// </summary>
    private void UpdateHealthUI()
    {
        if (healthSlider != null)
        {
            // The slider works in a 0 to 1 fraction, so 40 of 100 sets 0.4, while the UI manager
            // receives the raw values.
            healthSlider.value = (float)currentHealth / maxHealth;
        }
        
        // 通知UI管理器更新显示
        if (GyGameManager.Instance?.uiManager != null)
        {
            GyGameManager.Instance.uiManager.UpdatePlayerHealth(currentHealth, maxHealth);
        }
    }
    
    /// <summary>
    /// 更新护盾UI
    /// </summary>
    private void UpdateShieldDisplay()
    {
        // 通知UI管理器显示护盾数量
        if (GyGameManager.Instance?.uiManager != null)
        {
            GyGameManager.Instance.uiManager.UpdateShieldDisplay(shieldCount);
        }
    }
    
    /// <summary>
    /// 根据消除类型施放技能
    /// </summary>
    /// <param name="skillType">技能类型</param>
    /// <param name="matchCount">消除块数</param>
    public void CastSkill(GySkillType skillType, int matchCount)
    {
        if (isDead)
            return;
        
        switch (skillType)
        {
            // These five types become moving prefabs, while Meat and Shield act on the player at
            // once and spawn nothing.
            case GySkillType.Hurricane:
            case GySkillType.Bomb:
            case GySkillType.Stone:
            case GySkillType.Fire:
            case GySkillType.Water:
                LaunchProjectile(skillType, matchCount);
                break;
                
            case GySkillType.Meat:
                // 肉类是恢复当前角色健康的技能
                int bonusMatches = Mathf.Max(0, matchCount - 3);
                // This is the same formula as GyMeatSkill's defaults: a 3-match heals 20 and a
                // 6-match heals 20 + 3 * 5 = 35.
                int healAmount = 20 + bonusMatches * 5; // 基础恢复量 + 额外块数加成
                Heal(healAmount);
                break;
                
            case GySkillType.Shield:
                // 护盾按照消除的球的数量，每个球增加一个进度
                // 玩家动态显示拥有的护盾球的数量，最大护盾数为10
                int shieldCount = 2 + Mathf.Max(0, matchCount - 3);
                AddShield(shieldCount);
                break;
        }
    }
    
    /// <summary>
    /// 发射投掷技能
    /// </summary>
    private void LaunchProjectile(GySkillType skillType, int matchCount)
    {
        GameObject skillPrefab = GySkillManager.Instance?.GetSkillPrefab(skillType);
        if (skillPrefab != null)
        {
            // Spawned at skillSpawnPoint, which InitializePlayer defaults to the player's own
            // transform. Initialize must then run on the new skill, because GySkillBase does
            // nothing in Update until it has.
            GameObject skillObject = Instantiate(skillPrefab, skillSpawnPoint.position, Quaternion.identity);
            GySkillBase skill = skillObject.GetComponent<GySkillBase>();
            
            if (skill != null)
            {
                skill.Initialize(matchCount);
            }
        }
    }
    
    /// <summary>
    /// 开始无敌状态
    /// </summary>
    private void StartInvulnerability()
    {
        if (isInvulnerable)
            return;
        
        StartCoroutine(InvulnerabilityCoroutine());
    }
    
    /// <summary>
    /// 无敌时间协程
    /// </summary>
    private IEnumerator InvulnerabilityCoroutine()
    {
        // Set before the first yield, so a second hit in the same frame is already rejected by
        // TakeDamage.
        isInvulnerable = true;
        
        // 开始闪烁效果
        if (damageFlashCoroutine != null)
        {
            // Stopping an unfinished flash first keeps two flashes from fighting over the sprite
            // color.
            StopCoroutine(damageFlashCoroutine);
        }
        damageFlashCoroutine = StartCoroutine(DamageFlashEffect());
        
        yield return new WaitForSeconds(invulnerabilityDuration);
        
        isInvulnerable = false;
    }
    
    /// <summary>
    /// 伤害闪烁效果
    /// </summary>
    private IEnumerator DamageFlashEffect()
    {
        if (playerRenderer == null)
            yield break;
        
        float flashDuration = 0.1f;
        // With 0.5 s of invulnerability and 0.1 s per color, this gives 2 red-and-back cycles,
        // about 0.4 s in all.
        int flashCount = Mathf.RoundToInt(invulnerabilityDuration / (flashDuration * 2));
        
        for (int i = 0; i < flashCount; i++)
        {
            playerRenderer.color = Color.red;
            yield return new WaitForSeconds(flashDuration);
            playerRenderer.color = originalColor;
            yield return new WaitForSeconds(flashDuration);
        }
        
        // Restores the color even when flashCount is 0.
        playerRenderer.color = originalColor;
    }
    
    /// <summary>
    /// 死亡处理
    /// </summary>
    private void Die()
    {
        // Guards against reporting death to the game manager more than once.
        if (isDead)
            return;
        
        isDead = true;
        PlayDeathEffect();
        
        // 通知GameManager玩家死亡
        if (GyGameManager.Instance != null)
        {
            GyGameManager.Instance.OnPlayerDeath();
        }
    }
    
    /// <summary>
    /// 播放受伤效果
    /// </summary>
    private void PlayDamageEffect()
    {
        if (damageEffect != null)
        {
            GameObject effect = Instantiate(damageEffect, transform.position, Quaternion.identity);
            Destroy(effect, 2f);
        }
        
        if (audioSource != null && audioSource.clip != null)
        {
            // Play restarts the source's single assigned clip, so damage, heal, shield and death
            // all use the same sound.
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 播放治疗效果
    /// </summary>
    private void PlayHealEffect()
    {
        if (healEffect != null)
        {
            GameObject effect = Instantiate(healEffect, transform.position, Quaternion.identity);
            Destroy(effect, 2f);
        }
        
        if (audioSource != null && audioSource.clip != null)
        {
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 播放获得护盾效果
    /// </summary>
    private void PlayShieldAddEffect()
    {
        if (shieldEffect != null)
        {
            GameObject effect = Instantiate(shieldEffect, transform.position, Quaternion.identity);
            // Activated after spawning because the scene shieldEffect object is inactive while no
            // shields are held, and a clone copies that state.
            effect.SetActive(true);
            Destroy(effect, 2f);
        }
        
        if (audioSource != null && audioSource.clip != null)
        {
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 播放护盾抵挡效果
    /// </summary>
    private void PlayShieldBlockEffect()
    {
        if (shieldEffect != null)
        {
            GameObject effect = Instantiate(shieldEffect, transform.position, Quaternion.identity);
            effect.SetActive(true);
            Destroy(effect, 1f);
        }
        
        if (audioSource != null && audioSource.clip != null)
        {
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 播放死亡效果
    /// </summary>
    private void PlayDeathEffect()
    {
        if (damageEffect != null)
        {
            GameObject effect = Instantiate(damageEffect, transform.position, Quaternion.identity);
            Destroy(effect, 3f);
        }
        
        if (audioSource != null && audioSource.clip != null)
        {
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// 更新护盾视觉效果
    /// </summary>
    private void UpdateShieldEffect()
    {
        if (shieldEffect != null)
        {
            // shieldEffect is also used as a prefab for Instantiate; only a scene object is
            // toggled here, never a prefab asset.
            if (shieldEffect.scene.IsValid())
            {
                // Runs every frame from Update, so the scene shield object appears and hides as
                // soon as shieldCount crosses zero.
                shieldEffect.SetActive(shieldCount > 0);
            }
        }
    }
    
    /// <summary>
    /// 播放技能施放音效
    /// </summary>
    private void PlaySkillCastSound()
    {
        // 技能音效已移除
    }
    
    /// <summary>
    /// 播放音效
    /// </summary>
    /// <param name="clip">音效片段</param>
    private void PlaySound(AudioClip clip)
    {
        if (audioSource != null && clip != null)
        {
            audioSource.PlayOneShot(clip);
        }
    }
    
    /// <summary>
    /// 检查玩家是否死亡
    /// </summary>
    /// <returns>是否死亡</returns>
    public bool IsDead()
    {
        return isDead;
    }
    
    /// <summary>
    /// 检查玩家是否无敌
    /// </summary>
    /// <returns>是否无敌</returns>
    public bool IsInvulnerable()
    {
        return isInvulnerable;
    }
    
    /// <summary>
    /// 获取当前血量百分比
    /// </summary>
    /// <returns>血量百分比</returns>
    public float GetHealthPercentage()
    {
        return (float)currentHealth / maxHealth;
    }
    
    /// <summary>
    /// 获取当前血量
    /// </summary>
    /// <returns>当前血量</returns>
    public int GetCurrentHealth()
    {
        return currentHealth;
    }
    
    /// <summary>
    /// 获取最大血量
    /// </summary>
    /// <returns>最大血量</returns>
    public int GetMaxHealth()
    {
        return maxHealth;
    }
    
    /// <summary>
    /// 获取当前护盾数量
    /// </summary>
    /// <returns>护盾数量</returns>
    public int GetShieldCount()
    {
        return shieldCount;
    }
    
    /// <summary>
    /// 获取技能生成位置
    /// </summary>
    /// <returns>技能生成位置</returns>
    public Vector3 GetSkillSpawnPosition()
    {
        return skillSpawnPoint != null ? skillSpawnPoint.position : transform.position;
    }
    
    /// <summary>
    /// 设置玩家最大血量
    /// </summary>
    /// <param name="newMaxHealth">新的最大血量</param>
    public void SetMaxHealth(int newMaxHealth)
    {
        maxHealth = newMaxHealth;
        // Only lowers current health to fit a smaller maximum; a larger maximum leaves current
        // health where it was.
        currentHealth = Mathf.Min(currentHealth, maxHealth);
        UpdateHealthUI();
    }
    
    /// <summary>
    /// 完全恢复血量
    /// </summary>
    public void FullHeal()
    {
        // Unlike Heal, this runs even after death and always plays the heal effect.
        currentHealth = maxHealth;
        UpdateHealthUI();
        PlayHealEffect();
    }
    
    /// <summary>
    /// 清除护盾
    /// </summary>
    public void ClearShields()
    {
        shieldCount = 0;
        UpdateShieldDisplay();
    }
    
    /// <summary>
    /// 碰撞检测，处理与敌人的碰撞
    /// </summary>
    /// <param name="other">碰撞对象</param>
    private void OnTriggerEnter2D(Collider2D other)
    {
        GyEnemy enemy = other.GetComponent<GyEnemy>();
        // Dead enemies cause no damage, and repeated contact within the invulnerability window is
        // ignored by TakeDamage.
        if (enemy != null && !enemy.IsDead())
        {
            // 敌人碰撞到玩家
            TakeDamage(enemy.GetAttackDamage());
        }
    }
    
    /// <summary>
    /// 清理玩家组件状态
    /// </summary>
    public void CleanupPlayer()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 重置状态
        isDead = false;
        // Cleared by hand because StopAllCoroutines ends the coroutine that would have cleared it;
        // the color reset below undoes a flash stopped midway.
        isInvulnerable = false;
        
        // 重置视觉效果
        if (playerRenderer != null)
        {
            playerRenderer.color = originalColor;
        }
    }
    
    private void OnDestroy()
    {
        CleanupPlayer();
    }
}
