/*
 * Runs a chain of bosses shown in UI. Awake registers the single instance, checks the three UI
 * references, caches the image's start position and color, then loads entry 0 of bossDataList.
 * Damage arrives through TakeDamage directly, or through OnSkillHit, which flashes the image and
 * applies the damage when the flash ends. Each hit clamps health at zero, refreshes the slider and
 * text, may shake the image and plays a sound through FrAudioManager. Reaching zero loads the next
 * entry until the list runs out, and GetSkillTargetWorldPosition gives a world point for skills
 * hitting the boss.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// Boss进度管理系统
/// 处理Boss血量、图片切换和击中效果
/// 使用DOTween进行动画效果
/// </summary>
public class FrBossManager : MonoBehaviour
{
    /// <summary>
    /// Per-boss settings edited in the Inspector; each entry's maxHealth becomes both the starting
    /// and the maximum health when that boss is loaded.
    /// </summary>
    [System.Serializable]
    public class BossData
    {
        public Sprite bossSprite; // Boss图片
        public int maxHealth = 100; // Boss最大血量
    }
    
    [Header("Boss数据")]
    public BossData[] bossDataList; // Boss数据列表
    
    [Header("UI组件")]
    public Image bossImage; // Boss图片显示
    public Slider healthSlider; // 血条Slider
    public Text healthText; // 血量文本显示
    
    [Header("技能接收点坐标")]
    public Transform skillTargetPoint; // 技能接收点坐标（空Transform）
    
    /// <summary>
    /// Index of the boss now shown; OnBossDeath adds one to it to pick the next entry.
    /// </summary>
    private int currentBossIndex;
    private int currentHealth;
    private int maxHealth;
    
    // 保存原始变换状态
    private Vector3 originalBossImagePosition;
    /// <summary>
    /// Captured once in Awake; every new boss and every flash return the image to this color, and
    /// every shake returns it to the stored position.
    /// </summary>
    private Color originalBossImageColor;
    private RectTransform bossImageRect;
    
    /// <summary>
    /// Single shared instance; a second copy destroys its whole GameObject in Awake.
    /// </summary>
    public static FrBossManager Instance { get; private set; }
    
    private void Awake()
    {
        // 单例模式
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // 验证组件
        if (!ValidateComponents())
        {
            // When any UI reference is missing, caching and boss setup are skipped, so
            // bossImageRect stays null, no shake can run, and health stays zero, so every hit is
            // ignored.
            return;
        }
        
        // 缓存组件和初始状态
        CacheComponentsAndValues();
        
        // 初始化第一个Boss
        InitializeFirstBoss();
    }
    
    /// <summary>
    /// 验证必要的组件
    /// </summary>
    private bool ValidateComponents()
    {
        // All three references are checked rather than stopping at the first, so every missing one
        // is logged.
        bool allValid = true;
        
        if (bossImage == null)
        {
            Debug.LogError("FrBossManager: Boss图片组件未赋值!");
            allValid = false;
        }
        
        if (healthSlider == null)
        {
            Debug.LogError("FrBossManager: 血条组件未赋值!");
            allValid = false;
        }
        
        if (healthText == null)
        {
            Debug.LogError("FrBossManager: 血量文本组件未赋值!");
            allValid = false;
        }
        
        return allValid;
    }
    
    /// <summary>
    /// 缓存组件和初始状态
    /// </summary>
    private void CacheComponentsAndValues()
    {
        if (bossImage != null)
        {
            bossImageRect = bossImage.GetComponent<RectTransform>();
            if (bossImageRect != null)
            {
                originalBossImagePosition = bossImageRect.localPosition;
            }
            originalBossImageColor = bossImage.color;
        }
    }
    
    /// <summary>
    /// 初始化第一个Boss
    /// </summary>
    public void InitializeFirstBoss()
    {
        // Public, so calling it again restarts the chain at the first boss with full health.
        if (bossDataList == null || bossDataList.Length == 0)
        {
            Debug.LogError("FrBossManager: Boss数据列表为空!");
            return;
        }
        
        SetupBoss(0);
    }
    
    /// <summary>
    /// 设置指定Boss
    /// </summary>
    private void SetupBoss(int index)
    {
        // Past the end nothing changes, and the boss on screen keeps its current state.
        if (index >= bossDataList.Length)
        {
            // 所有Boss已完成
            return;
        }
        
        currentBossIndex = index;
        BossData bossData = bossDataList[index];
        
        if (bossData == null)
        {
            Debug.LogError("FrBossManager: Boss数据为空! Index: " + index);
            return;
        }
        
        // 设置血量
        maxHealth = bossData.maxHealth;
        currentHealth = maxHealth;
        
        // 设置Boss图片
        if (bossData.bossSprite != null && bossImage != null)
        {
            // Color and position are reset only when the new entry has a sprite; otherwise the
            // image keeps its previous sprite and state.
            bossImage.sprite = bossData.bossSprite;
            // 确保颜色重置
            bossImage.color = originalBossImageColor;
            // 确保位置重置
            if (bossImageRect != null)
            {
                bossImageRect.localPosition = originalBossImagePosition;
            }
        }
        else
        {
            Debug.LogWarning("FrBossManager: Boss图片为空! Index: " + index);
        }
        
        // 更新UI
        UpdateHealthUI();
    }
    
    /// <summary>
    /// Boss受到伤害
    /// </summary>
    public void TakeDamage(int damage)
    {
        // Once health is zero every further hit is ignored, so the last boss in the list takes no
        // damage after it falls.
        if (currentHealth <= 0) return;
        
        // Health is clamped at zero; for example, 10 health taking 25 damage ends at 0, not -15.
        currentHealth = Mathf.Max(0, currentHealth - damage);
        UpdateHealthUI();
        
        // 播放击中抖动效果
        if (enableShakeEffect && bossImageRect != null)
        {
            PerformShakeEffect();
        }
        
        // 播放Boss被击中音效
        if (FrAudioManager.Instance != null)
        {
            FrAudioManager.Instance.PlayBossHitSound();
        }
        
        // 检查Boss是否死亡
        if (currentHealth <= 0)
        {
            // Death is handled after the UI update, shake and hit sound, so the hit is fully
            // processed before the next boss is loaded.
            OnBossDeath();
        }
    }
    
    /// <summary>
    /// Total length of the color flash in OnSkillHit, split evenly: 0.3 gives 0.15 s to black and
    /// 0.15 s back.
    /// </summary>
    public float hitEffectDuration = 0.3f;
    
    [Header("设备设置")]
    public bool enableShakeEffect = true;
    
    /// <summary>
    /// 执行抖动效果
    /// </summary>
    private void PerformShakeEffect()
    {
        // Kills earlier tweens whose target is the rect before building a new shake.
        DOTween.Kill(bossImageRect); // 先终止之前的动画
        
        // Three right-left swings of 20 units around the stored x, plus a final 0.06 s return,
        // make 7 × 0.06 = 0.42 s in all; SetUpdate(true) runs the sequence on unscaled time.
        Sequence shakeSequence = DOTween.Sequence();
        
        float shakeAmount = 20f; // 抖动幅度
        float shakeTime = 0.06f; // 单次时间
        
        // 抖动3次
        for (int i = 0; i < 3; i++)
        {
            shakeSequence.Append(bossImageRect.DOLocalMoveX(originalBossImagePosition.x + shakeAmount, shakeTime));
            shakeSequence.Append(bossImageRect.DOLocalMoveX(originalBossImagePosition.x - shakeAmount, shakeTime));
        }
        
        // 最后回到原位
        shakeSequence.Append(bossImageRect.DOLocalMove(originalBossImagePosition, shakeTime))
                     .SetUpdate(true)
                     .OnComplete(() => 
                     {
                         // 确保回到原位
                         if (bossImageRect != null)
                         {
                             // Sets the exact stored position once the sequence finishes, so the
                             // image ends where it began.
                             bossImageRect.localPosition = originalBossImagePosition;
                         }
                     });
    }
    
    /// <summary>
    /// Boss死亡处理
    /// </summary>
    private void OnBossDeath()
    {
        Debug.Log("Boss defeated!");
        
        // 播放Boss死亡音效
        if (FrAudioManager.Instance != null)
        {
            FrAudioManager.Instance.PlayBossDeadSound();
        }
        
        // 切换到下一个Boss
        if (currentBossIndex < bossDataList.Length - 1)
        {
            // Advances only while a later entry exists; after the last boss no new boss is loaded
            // and health stays at zero.
            SetupBoss(currentBossIndex + 1);
        }
        else
        {
            // 所有Boss都已完成
            Debug.Log("All bosses defeated!");
        }
    }
    
    /// <summary>
    /// 更新血量UI
    /// </summary>
    private void UpdateHealthUI()
    {
        if (healthSlider != null)
        {
            // A ratio from 0 to 1; for example, 30 of 100 health gives 0.3 and the text 30/100.
            healthSlider.value = (float)currentHealth / maxHealth;
        }
        
        if (healthText != null)
        {
            healthText.text = $"{currentHealth}/{maxHealth}";
        }
    }
    
    /// <summary>
    /// 技能命中Boss时的效果（颜色闪烁后扣血）
    /// </summary>
    public void OnSkillHit(int damage)
    {
        if (currentHealth <= 0 || bossImage == null) return;
        
        DOTween.Kill(bossImage); // 先终止之前的动画
        
        // Damage is not applied here but in OnComplete after the whole flash, so health and UI
        // change hitEffectDuration seconds after the call.
        Sequence hitEffect = DOTween.Sequence();
        
        // 简化的颜色闪烁效果
        hitEffect.Append(bossImage.DOColor(Color.black, hitEffectDuration * 0.5f))
                .Append(bossImage.DOColor(originalBossImageColor, hitEffectDuration * 0.5f))
                .OnComplete(() => TakeDamage(damage));
    }
    
    
    /// <summary>
    /// 获取技能接收点的世界坐标
    /// </summary>
    public Vector3 GetSkillTargetWorldPosition()
    {
        if (skillTargetPoint != null)
        {
            // Falls back from the skill point to the image's world position, and then to this
            // object's own position.
            return skillTargetPoint.position;
        }
        
        // 如果没有设置技能点，使用Boss图片位置
        if (bossImageRect != null)
        {
            return bossImageRect.position;
        }
        
        return transform.position;
    }
    
    /// <summary>
    /// 销毁时清理
    /// </summary>
    private void OnDestroy()
    {
        // Clears the shared instance only if it points here, so destroying a rejected duplicate
        // leaves the live manager registered.
        if (Instance == this) 
        {
            Instance = null; 
        }
        
        // 清理缓存的组件引用和动画
        if (bossImageRect != null)
        {
            DOTween.Kill(bossImageRect);
        }
        if (bossImage != null)
        {
            DOTween.Kill(bossImage);
        }
        
        bossImageRect = null;
    }
    
    /// <summary>
    /// 应用暂停时停止动画
    /// </summary>
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pauses tweens targeting the image and its rect when the app goes to the background, and
        // resumes them on return.
        if (pauseStatus)
        {
            // 暂停动画
            if (bossImageRect != null) DOTween.Pause(bossImageRect);
            if (bossImage != null) DOTween.Pause(bossImage);
        }
        else
        {
            // 恢复动画
            if (bossImageRect != null) DOTween.Play(bossImageRect);
            if (bossImage != null) DOTween.Play(bossImage);
        }
    }
}
