/*
 * Rotating, optionally pulsing obstacle that sits on the launcher's position and is set up as a
 * tagged trigger collider. Initialize centres it and applies difficultyLevel, which sets spin
 * speed, sprite alpha and, from level 6, a pulse. SetDifficultyLevel reapplies the same rules for
 * a clamped level.
 */
using UnityEngine;

public class TcObstacle : MonoBehaviour
{
    [Header("旋转设置")]
    public float rotationSpeed = 50f;
    public bool rotateCounterClockwise = true;
    
    [Header("难度设置")]
    [Range(1, 10)]
    public int difficultyLevel = 1;
    
    [Header("视觉设置")]
    public Color obstacleColor = Color.red;
    public bool pulseEffect = false;
    public float pulseSpeed = 2f;
    
    private SpriteRenderer spriteRenderer;
    private Vector3 originalScale;
    
    private void Awake()
    {
        // Awake runs during Instantiate, so these are ready when the game manager calls Initialize
        // right afterwards. originalScale is the base that pulsing scales from.
        spriteRenderer = GetComponent<SpriteRenderer>();
        originalScale = transform.localScale;
        
        Collider2D col = GetComponent<Collider2D>();
        if (col != null)
        {
            // An existing 2D collider is forced to be a trigger, and a circle collider is added if
            // there is none.
            col.isTrigger = true;
        }
        else
        {
            CircleCollider2D newCol = gameObject.AddComponent<CircleCollider2D>();
            newCol.isTrigger = true;
        }
    }
    
    private void Start()
    {
        // The tag must exist in the project's tag list, or Unity throws when it is assigned.
        gameObject.tag = "zhangai";
        
        if (spriteRenderer != null)
        {
            spriteRenderer.color = obstacleColor;
        }
    }
    
    private void Update()
    {
        HandleRotation();
        HandlePulseEffect();
    }
    
    public void Initialize()
    {
        if (TcGameManager.Instance != null && TcGameManager.Instance.launcher != null)
        {
            transform.position = TcGameManager.Instance.launcher.transform.position;
        }
        else
        {
            transform.position = Vector3.zero;
        }
        
        AdjustDifficulty();
    }
    
    private void HandleRotation()
    {
        float direction = rotateCounterClockwise ? -1f : 1f;
        transform.Rotate(0, 0, rotationSpeed * direction * Time.deltaTime);
    }
    
    private void HandlePulseEffect()
    {
        if (pulseEffect)
        {
            // Scale swings between 0.9 and 1.1 times originalScale, with one cycle every 2π /
            // pulseSpeed seconds.
            float pulseValue = 1f + Mathf.Sin(Time.time * pulseSpeed) * 0.1f;
            transform.localScale = originalScale * pulseValue;
        }
    }
    
    private void AdjustDifficulty()
    {
        // Level 1 spins at 35 and level 10 at 80 degrees per second, and alpha rises from 0.64 to
        // 1.0. Level 6 pulses at speed 2.2 and level 10 at 3.0, while levels below 6 leave
        // pulseEffect as it was.
        rotationSpeed = 30f + (difficultyLevel * 5f);
        
        if (spriteRenderer != null)
        {
            Color color = obstacleColor;
            color.a = 0.6f + (difficultyLevel * 0.04f);
            spriteRenderer.color = color;
        }
        
        if (difficultyLevel >= 6)
        {
            pulseEffect = true;
            pulseSpeed = 1f + (difficultyLevel * 0.2f);
        }
    }
    
    public void SetDifficultyLevel(int level)
    {
        difficultyLevel = Mathf.Clamp(level, 1, 10);
        AdjustDifficulty();
    }
    
    public void SetRotationSpeed(float speed)
    {
        rotationSpeed = speed;
    }
    
    public void PauseRotation(bool pause)
    {
        // Disabling the component stops Update, which freezes both rotation and pulsing at their
        // current values.
        enabled = !pause;
    }
    
    public float GetCurrentAngle()
    {
        return transform.eulerAngles.z;
    }
    
    public void ResetObstacle()
    {
        transform.localScale = originalScale;
        transform.rotation = Quaternion.identity;
    }
}
