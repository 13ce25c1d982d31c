/*
 * Drives the player. Jump moves it along a scripted quadratic Bezier arc of a given number of
 * steps, and when the arc ends a short downward raycast decides whether it stands on a platform or
 * starts falling under gravity. Update advances the arc every frame and runs a slower update every
 * 0.1 s. That update asks YbPlatformGenerator for platforms ahead, ends the game below y = -5 and
 * recovers from a fall that lasts too long. Landing is detected both by the raycast and by
 * collisions with objects tagged "qiang", and both paths re-enable input through YbGameManager.
 * Touching a "jinbi" coin adds a point, plays a sound, releases the coin and shows a rising,
 * fading "+1" effect that is tracked in a dictionary until it expires.
 */
using UnityEngine;
using System.Collections.Generic;

public class YbPlayer : MonoBehaviour
{
    /// <summary>
    /// ResetPosition assigns this Vector2 to the Vector3 position, so z becomes 0.
    /// </summary>
    [SerializeField] private Vector2 startPosition = new Vector2(-6f, 0f);
    /// <summary>
    /// Height of the Bezier control point above the arc's midpoint; the path itself peaks at half
    /// of this height.
    /// </summary>
    [SerializeField] private float jumpHeight = 2f;
    /// <summary>
    /// Duration of one jump arc in seconds.
    /// </summary>
    [SerializeField] private float jumpTime = 0.5f;
    /// <summary>
    /// Applied to the Rigidbody only while falling; the rest of the time gravity is held at 0.
    /// </summary>
    [SerializeField] private float gravityScale = 1.5f;
    [SerializeField] private AudioClip jumpSound;
    [SerializeField] private AudioClip coinSound;
    [SerializeField] private GameObject scoreEffectPrefab;
    
    // State flags
    private bool isJumping = false;
    /// <summary>
    /// Set when the post-jump raycast finds no platform. Cleared by either landing path or by the
    /// stuck-fall timeout.
    /// </summary>
    private bool isFalling = false;
    /// <summary>
    /// Grows by the fixed 0.1 interval on each HandleFallingState call, not by real elapsed time.
    /// </summary>
    private float landingCheckTimer = 0f;
    private const float MAX_LANDING_CHECK_TIME = 1.5f;
    private float jumpCooldown = 0f;
    private const float JUMP_COOLDOWN_TIME = 0.1f;
    private float jumpTimer = 0f;
    /// <summary>
    /// Jump sets this together with isJumping, and both are cleared together when the arc finishes.
    /// </summary>
    private bool isAnimatingJump = false;
    private Vector3 jumpStartPos;
    /// <summary>
    /// Control point of the quadratic Bezier arc, not a point on the path.
    /// </summary>
    private Vector3 jumpMidPos;
    private Vector3 jumpEndPos;
    /// <summary>
    /// Minimum number of seconds between regular landing checks while falling.
    /// </summary>
    private float landingCheckFrequency = 0.15f;
    private float lastLandingCheckTime = 0f;
    
    // Components
    private Rigidbody2D rb;
    private BoxCollider2D boxCollider;

    // Active score effects
    private Dictionary<GameObject, ScoreEffectData> activeEffects = new Dictionary<GameObject, ScoreEffectData>();
    /// <summary>
    /// Created on demand when no prefab is set, and used only as the pool key for text effects.
    /// </summary>
    private GameObject scoreEffectTemplate;
    
    private float performanceTimer = 0f;
    private const float PERFORMANCE_UPDATE_INTERVAL = 0.1f;
    
    // Getter methods for state
    public bool IsJumping() { return isJumping || isAnimatingJump; }
    public bool IsFalling() { return isFalling; }
    
    // Set coin sound
    public void SetCoinSound(AudioClip sound) { coinSound = sound; }
    
    private void Awake()
    {
        // Get components
        rb = GetComponent<Rigidbody2D>();
        boxCollider = GetComponent<BoxCollider2D>();
        
        // Initialize physics
        rb.gravityScale = 0f;
        // Gravity starts at 0 so the player moves only along scripted arcs; CheckForLanding turns
        // it on when nothing is below. Rotation is frozen so collisions cannot tip the player
        // over.
        rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        
        // Initialize dictionary for score effects with initial capacity
        activeEffects = new Dictionary<GameObject, ScoreEffectData>(5);
    }
    
    /// <summary>
    /// Releases tracked effects and destroys the template, which this script created with new
    /// GameObject.
    /// </summary>
    private void OnDestroy()
    {
        StopAllCoroutines();
        ClearAllActiveEffects();
        if (scoreEffectTemplate != null)
        {
            Destroy(scoreEffectTemplate);
        }
        
        jumpSound = null;
        coinSound = null;
        scoreEffectPrefab = null;
    }
    
    /// <summary>
    /// Returns each tracked effect to the pool, or destroys it when there is no pool, then empties
    /// the dictionary. Used on reset and on destroy.
    /// </summary>
    private void ClearAllActiveEffects()
    {
        foreach (var kvp in activeEffects)
        {
            GameObject effect = kvp.Key;
            if (effect != null)
            {
                if (YbObjectPool.Instance != null)
                {
                    YbObjectPool.Instance.ReturnObject(effect);
                }
                else
                {
                    Destroy(effect);
                }
            }
        }
        activeEffects.Clear();
    }
    
    private void Update()
    {
        // Update cooldown
        if (jumpCooldown > 0)
        {
            jumpCooldown -= Time.deltaTime;
        }
        
        // Handle jump animation every frame (needs smooth motion)
        if (isAnimatingJump)
        {
            UpdateJumpAnimation();
        }
        
        // Update performance systems at intervals
        performanceTimer += Time.deltaTime;
        // Example: at 60 fps about six frames accumulate before the 0.1 s update runs. The timer
        // is then set to 0, so any leftover time is dropped.
        if (performanceTimer >= PERFORMANCE_UPDATE_INTERVAL)
        {
            performanceTimer = 0f;
            PerformanceUpdate();
        }
        
        // Update score effects
        UpdateScoreEffects();
    }
    
    /// <summary>
    /// Runs every 0.1 s. The platform top-up happens only while the game state is Playing.
    /// </summary>
    private void PerformanceUpdate()
    {
        // Maintain platforms ahead of player
        if (YbGameManager.Instance != null && YbGameManager.Instance.CurrentState == YbGameManager.GameState.Playing)
        {
            if (YbPlatformGenerator.Instance != null)
            {
                YbPlatformGenerator.Instance.EnsurePlatformsAhead(transform.position);
            }
        }
        
        // Check for falling off screen
        if (transform.position.y < -5f && !isJumping && !isAnimatingJump)
        {
            // Being below y = -5 while not mid-arc counts as falling off the screen. This check
            // runs before HandleFallingState in each slow update.
            if (YbGameManager.Instance != null)
            {
                YbGameManager.Instance.GameOver();
            }
        }
        
        HandleFallingState();
    }
    
    // Check for stuck in falling state
    private void HandleFallingState()
    {
        // Called from the 0.1 s update. While falling, a landing check runs whenever at least
        // landingCheckFrequency (0.15 s) has passed, which at this call rate is about every second
        // call.
        if (isFalling)
        {
            landingCheckTimer += PERFORMANCE_UPDATE_INTERVAL;
            
            // Check for landing less frequently
            if (Time.time - lastLandingCheckTime >= landingCheckFrequency)
            {
                lastLandingCheckTime = Time.time;
                CheckForLanding();
            }
            
            // Fix stuck jumping state
            if (landingCheckTimer > MAX_LANDING_CHECK_TIME)
            {
                // Once the timer passes 1.5, after about fifteen calls of 0.1, one last check
                // runs. If there is still no platform, the fall stops where the player is: gravity
                // and velocity are zeroed and input is re-enabled.
                landingCheckTimer = 0f;
                CheckForLanding();
                
                if (isFalling)
                {
                    isFalling = false;
                    if (rb != null)
                    {
                        rb.gravityScale = 0;
                        rb.linearVelocity = Vector2.zero;
                    }
                    if (YbGameManager.Instance != null)
                    {
                        YbGameManager.Instance.EnableInput();
                    }
                }
            }
        }
        else
        {
            landingCheckTimer = 0f;
        }
    }
    
    /// <summary>
    /// Advances the arc by elapsed time. Progress is jumpTimer / jumpTime, so with jumpTime 0.5 the
    /// arc ends after half a second.
    /// </summary>
    private void UpdateJumpAnimation()
    {
        jumpTimer += Time.deltaTime;
        float progress = jumpTimer / jumpTime;
        
        if (progress >= 1f)
        {
            // Animation complete
            transform.position = jumpEndPos;
            // Snapping to jumpEndPos puts the player exactly on the target whatever the last
            // frame's progress was. The flags are cleared before the landing check, so a miss can
            // switch straight to falling.
            isAnimatingJump = false;
            isJumping = false;
            
            // Check landing
            CheckForLanding();
            return;
        }
        
        // Calculate bezier curve
        Vector3 m1 = Vector3.Lerp(jumpStartPos, jumpMidPos, progress);
        Vector3 m2 = Vector3.Lerp(jumpMidPos, jumpEndPos, progress);
        // Two nested lerps give a quadratic Bezier. Example: start (-6, 0), control (-4, 2) and
        // end (-2, 0) at progress 0.5 give m1 = (-5, 1), m2 = (-3, 1) and a position of (-4, 1),
        // so the peak is half of jumpHeight.
        transform.position = Vector3.Lerp(m1, m2, progress);
    }
    
    /// <summary>
    /// Moves each tracked effect from StartPos to EndPos and fades its colour over Duration,
    /// releasing it once the time is up.
    /// </summary>
    private void UpdateScoreEffects()
    {
        // Early return if no effects to update
        if (activeEffects.Count == 0) return;
        
        // Temporary list to store effects that need removal (capacity estimate)
        var effectsToRemove = new List<GameObject>(activeEffects.Count);
        
        // ScoreEffectData is a class, so changing data.Timer updates the object stored in the
        // dictionary. The dictionary itself is not changed inside this loop, because modifying a
        // Dictionary while enumerating it throws.
        foreach (var kvp in activeEffects)
        {
            GameObject effect = kvp.Key;
            ScoreEffectData data = kvp.Value;
            
            // A destroyed Unity object compares equal to null, so effects destroyed elsewhere are
            // dropped from tracking here.
            if (effect == null)
            {
                effectsToRemove.Add(effect);
                continue;
            }
            
            // Update timer
            data.Timer += Time.deltaTime;
            // Example: Duration 1.2 and Timer 0.6 give 0.5, so the text has risen half of its 1.5
            // units and its alpha is 0.5.
            float normalizedTime = data.Timer / data.Duration;
            
            if (normalizedTime >= 1f)
            {
                effectsToRemove.Add(effect);
                
                // Return to pool
                if (YbObjectPool.Instance != null)
                {
                    YbObjectPool.Instance.ReturnObject(effect);
                }
                else
                {
                    Destroy(effect);
                }
                continue;
            }
            
            // Update position and color
            effect.transform.position = Vector3.Lerp(data.StartPos, data.EndPos, normalizedTime);
            
            if (data.TextMesh != null)
            {
                data.TextMesh.color = Color.Lerp(data.StartColor, data.EndColor, normalizedTime);
            }
        }
        
        // Remove expired effects in batch
        int removeCount = effectsToRemove.Count;
        for (int i = 0; i < removeCount; i++)
        {
            activeEffects.Remove(effectsToRemove[i]);
        }
    }
    
    // Reset player position and state
    public void ResetPosition()
    {
        // Returns every state flag and timer to idle, puts the player at startPosition with no
        // velocity or gravity, and releases active effects.
        StopAllCoroutines();
        isJumping = false;
        isFalling = false;
        landingCheckTimer = 0f;
        jumpCooldown = 0f;
        isAnimatingJump = false;
        jumpTimer = 0f;
        performanceTimer = 0f;
        
        transform.position = startPosition;
        
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.gravityScale = 0;
        }
        
        ClearAllActiveEffects();
    }
    
    // Jump to specified number of steps
    public void Jump(int steps)
    {
        // Ignored while an arc is running or the player is falling, so input during a jump is
        // dropped rather than queued.
        if (isJumping || isFalling || isAnimatingJump) return;
        
        jumpCooldown = JUMP_COOLDOWN_TIME;
        
        // Play sound
        if (jumpSound != null && YbGameManager.Instance != null)
        {
            YbGameManager.Instance.PlaySound(jumpSound, 1f);
        }
        
        // Calculate jump distance
        float stepDistance = YbPlatformGenerator.Instance != null ? 
            YbPlatformGenerator.Instance.GetStepDistance() : 2f;
        // Without a generator the step width falls back to 2, the same value as the generator's
        // field default.
        float distance = steps * stepDistance;
        
        // Prepare animation
        isJumping = true;
        isAnimatingJump = true;
        jumpTimer = 0f;
        
        jumpStartPos = transform.position;
        // The arc is purely horizontal: it ends at the starting y, steps * stepDistance units to
        // the right. Example: 2 steps of 2 from x = -6 end at x = -2.
        jumpEndPos = jumpStartPos + new Vector3(distance, 0, 0);
        jumpMidPos = (jumpStartPos + jumpEndPos) / 2 + new Vector3(0, jumpHeight, 0);
    }
    
    // Check if player has landed
    private void CheckForLanding()
    {
        // Casts 0.5 units straight down from the player's position on the Default layer; only a
        // hit tagged "qiang" counts as a platform.
        LayerMask groundMask = LayerMask.GetMask("Default");
        RaycastHit2D hit = Physics2D.Raycast(transform.position, Vector2.down, 0.5f, groundMask);
        
        if (hit.collider != null && hit.collider.CompareTag("qiang"))
        {
            // Landed on platform
            if (boxCollider != null)
            {
                Vector3 adjustedPosition = transform.position;
                // Places the player's centre half the collider height above the hit point so it
                // rests on the surface.
                adjustedPosition.y = hit.point.y + boxCollider.size.y / 2f;
                transform.position = adjustedPosition;
            }
            
            if (rb != null)
            {
                rb.gravityScale = 0;
                rb.linearVelocity = Vector2.zero;
            }
            
            isFalling = false;
            
            if (YbGameManager.Instance != null)
            {
                YbGameManager.Instance.EnableInput();
            }
        }
        else
        {
            // No platform, start falling
            isFalling = true;
            if (rb != null)
            {
                // Turning gravity on hands movement to physics. The fall then ends through
                // OnCollisionEnter2D or a later check from HandleFallingState.
                rb.gravityScale = gravityScale;
            }
        }
    }
    
    // Handle collision with coin
    private void OnTriggerEnter2D(Collider2D other)
    {
        // Only objects tagged "jinbi" score, and only while a game manager exists.
        if (other != null && other.CompareTag("jinbi") && YbGameManager.Instance != null)
        {
            YbGameManager.Instance.AddScore(1);
            
            // Play sound
            if (coinSound != null && YbGameManager.Instance != null)
            {
                YbGameManager.Instance.PlaySound(coinSound, 1f);
            }
            
            // Show effect
            ShowScoreEffect(other.transform.position);
            
            // Return coin to pool or destroy
            if (YbObjectPool.Instance != null)
            {
                // The coin is released after its position has been read for the effect.
                YbObjectPool.Instance.ReturnObject(other.gameObject);
            }
            else
            {
                Destroy(other.gameObject);
            }
        }
    }
    
    // Handle collision with platform
    private void OnCollisionEnter2D(Collision2D collision)
    {
        // Collisions with platforms end only a fall that CheckForLanding started; landings at the
        // end of a scripted arc go through CheckForLanding instead.
        if (collision != null && collision.gameObject.CompareTag("qiang") && isFalling)
        {
            // Landed on platform
            if (rb != null)
            {
                rb.gravityScale = 0;
                rb.linearVelocity = Vector2.zero;
            }
            isFalling = false;
            // Reset so a later fall gets the full timeout.
            landingCheckTimer = 0f;
            
            if (YbGameManager.Instance != null)
            {
                YbGameManager.Instance.EnableInput();
            }
        }
    }
    
    // Show score effect
    private void ShowScoreEffect(Vector3 position)
    {
        // Limit maximum effects to avoid GC pressure
        if (activeEffects.Count >= 8) return;
        
        // The cap of 8 is checked first, so extra coins picked up while 8 effects are active still
        // score but show no text. The text starts half a unit above the coin.
        Vector3 effectPosition = position + Vector3.up * 0.5f;
        
        if (scoreEffectPrefab == null)
        {
            // Create simple effect object
            GameObject effect = null;
            
            if (YbObjectPool.Instance != null)
            {
                // Without a prefab one shared GameObject is created once and used as the pool key.
                if (scoreEffectTemplate == null)
                {
                    scoreEffectTemplate = new GameObject("ScoreEffect");
                }
                effect = YbObjectPool.Instance.GetObject(scoreEffectTemplate, effectPosition, Quaternion.identity);
            }
            
            // This also covers the pool returning nothing, so an effect always exists past this
            // point.
            if (effect == null)
            {
                effect = new GameObject("ScoreEffect");
                effect.transform.position = effectPosition;
            }
            
            // Reuse existing TextMesh component if present
            TextMesh textMesh = effect.GetComponent<TextMesh>();
            // A TextMesh is added and styled only once; pooled effects keep theirs and only get
            // new text and colour.
            if (textMesh == null)
            {
                textMesh = effect.AddComponent<TextMesh>();
                textMesh.fontSize = 20;
                textMesh.alignment = TextAlignment.Center;
                textMesh.anchor = TextAnchor.MiddleCenter;
            }
            
            textMesh.text = "+1";
            textMesh.color = Color.yellow;
            
            // Create data object
            ScoreEffectData data = new ScoreEffectData
            {
                Timer = 0f,
                Duration = 1.2f,
                StartPos = effectPosition,
                EndPos = effectPosition + Vector3.up * MAX_LANDING_CHECK_TIME,
                StartColor = Color.yellow,
                EndColor = new Color(Color.yellow.r, Color.yellow.g, Color.yellow.b, 0f),
                TextMesh = textMesh
            };
            
            // EndPos lies 1.5 units above StartPos (the value of MAX_LANDING_CHECK_TIME), and
            // EndColor is yellow with alpha 0, so the text rises and fades out over 1.2 s.
            activeEffects[effect] = data;
        }
        else
        {
            GameObject effect = null;
            
            if (YbObjectPool.Instance != null)
            {
                effect = YbObjectPool.Instance.GetObject(scoreEffectPrefab, effectPosition, Quaternion.identity);
            }
            else
            {
                effect = Instantiate(scoreEffectPrefab, effectPosition, Quaternion.identity);
            }
            
            // Prefab effects are not stored in activeEffects, so they do not count toward the cap
            // of 8. They are removed by a Destroy delayed 2 seconds rather than by
            // UpdateScoreEffects.
            Destroy(effect, 2f);
        }
    }
    
    // Data class for score effects
    private class ScoreEffectData
    {
        /// <summary>
        /// Seconds elapsed since the effect appeared; UpdateScoreEffects ends the effect once this
        /// reaches Duration.
        /// </summary>
        public float Timer;
        public float Duration;
        public Vector3 StartPos;
        public Vector3 EndPos;
        public Color StartColor;
        public Color EndColor;
        /// <summary>
        /// When this is null, UpdateScoreEffects still moves the effect but skips the colour fade.
        /// </summary>
        public TextMesh TextMesh;
    }
}
