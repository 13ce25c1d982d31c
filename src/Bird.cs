/*
 * Drives a tap-to-fly bird. The scene starts frozen with Time.timeScale at 0. The first tap, click
 * or Space asks GameControl to start and unfreezes time, and later inputs reset vertical speed and
 * push the bird upward. The bird dies on any collision or when it falls below a line just under
 * the camera's bottom edge, and the death is reported to GameControl once. Audio sources left
 * empty in the Inspector are filled at startup, and ResetBird returns the bird to its pre-start
 * state.
 */
using UnityEngine;

public class Bird : MonoBehaviour
{
    [Header("音频设置")]
    public AudioSource fly;
    public AudioSource hit;
    public AudioSource point;

    [Header("飞行参数")]
    public float flyForce = 200f;
    
    [Header("屏幕适配")]
    public float screenEdgeOffset = 0.5f;
    
    private bool isDead = false;
    private Animator anim;
    private Rigidbody2D body;
    
    private Camera mainCamera;
    private float screenBottom;
    private bool gameStarted = false;
    
    private bool canJump = true;
    private float lastJumpTime = 0f;
    private float jumpCooldown = 0.1f;
    
    /// <summary>
    /// Update still runs at timeScale 0, so input can start the game while physics stays paused.
    /// </summary>
    void Start()
    {
        body = GetComponent<Rigidbody2D>();
        anim = GetComponent<Animator>();
        mainCamera = Camera.main;
        
        CalculateScreenBounds();
        Time.timeScale = 0f;
        
        SetupAudioReferences();
        UpdateHighScoreDisplay();
        
        isDead = false;
        gameStarted = false;
    }
    
    void Update()
    {
        if (isDead)
        {
            return;
        }

        bool inputDetected = DetectInput();

        // The input that starts the game is not also used as a jump; jumping begins with the next
        // input.
        if (!gameStarted)
        {
            if (inputDetected)
            {
                StartGame();
            }
        }
        else
        {
            if (inputDetected && canJump)
            {
                PerformJump();
            }
        }
        
        CheckScreenBounds();
    }
    
    /// <summary>
    /// Converts the screen's bottom-left corner to world space and sets the death line
    /// screenEdgeOffset below it, e.g. a bottom edge at y -5 with offset 0.5 gives -5.5. Without a
    /// main camera a fixed -4.4 is used.
    /// </summary>
    void CalculateScreenBounds()
    {
        if (mainCamera != null)
        {
            Vector3 bottomLeft = mainCamera.ScreenToWorldPoint(new Vector3(0, 0, mainCamera.nearClipPlane));
            screenBottom = bottomLeft.y - screenEdgeOffset;
        }
        else
        {
            screenBottom = -4.4f;
        }
    }
    
    private bool DetectInput()
    {
        // Only the first touch counts, and only in the frame it begins, so holding a finger does
        // not repeat jumps.
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            if (touch.phase == TouchPhase.Began)
            {
                return true;
            }
        }
        
        if (Input.GetMouseButtonDown(0))
        {
            return true;
        }
        
        if (Input.GetKeyDown(KeyCode.Space))
        {
            return true;
        }
        
        return false;
    }
    
    void StartGame()
    {
        // Without a GameControl instance nothing changes, so time stays frozen and later inputs
        // keep retrying the start.
        if (GameControl.instance != null)
        {
            GameControl.instance.startGame();
            Time.timeScale = 1f;
            gameStarted = true;
        }
    }
    
    void PerformJump()
    {
        // Time.time is scaled time, so the 0.1 s cooldown counts game time rather than real time.
        if (Time.time - lastJumpTime < jumpCooldown)
        {
            return;
        }
        
        lastJumpTime = Time.time;
        // Zeroing velocity before the force makes each jump the same height whatever the current
        // fall speed.
        body.linearVelocity = Vector2.zero;
        body.AddForce(new Vector2(0, flyForce));
        
        if (anim != null)
        {
            anim.SetTrigger("Fly");
        }
        
        if (fly != null)
        {
            fly.Play();
        }
    }
    
    void CheckScreenBounds()
    {
        if (transform.position.y < screenBottom)
        {
            Die();
        }
    }
    
    void Die()
    {
        // Both a collision and the bounds check can call this; the guard limits the sound, trigger
        // and GameControl.BirdDied to one call.
        if (isDead) return;
        
        if (hit != null)
        {
            hit.Play();
        }
        
        body.linearVelocity = Vector2.zero;
        isDead = true;
        
        if (anim != null)
        {
            anim.SetTrigger("Die");
        }
        
        if (GameControl.instance != null)
        {
            GameControl.instance.BirdDied();
        }
    }
    
    void SetupAudioReferences()
    {
        // Inspector assignments win; GameControl fields are tried first, then SoundManager fills
        // whatever is still empty.
        if (GameControl.instance != null)
        {
            if (fly == null)
            {
                if (GameControl.instance.flyAudio != null)
                    fly = GameControl.instance.flyAudio;
            }
            if (hit == null)
            {
                if (GameControl.instance.hitAudio != null)
                    hit = GameControl.instance.hitAudio;
            }
            if (point == null)
            {
                if (GameControl.instance.pointAudio != null)
                    point = GameControl.instance.pointAudio;
            }
        }
        
        if (SoundManager.instance != null)
        {
            if (fly == null)
            {
                fly = SoundManager.instance.jump;
            }
            
            if (hit == null)
            {
                hit = SoundManager.instance.hit;
            }
            
            if (point == null)
            {
                point = SoundManager.instance.point;
            }
        }
    }
    
    void UpdateHighScoreDisplay()
    {
        if (GameControl.instance != null && GameControl.instance.highScoreText != null)
        {
            // Reads the best score under the key that GameControl.BirdDied writes.
            GameControl.instance.highScoreText.text = "High Score: " + PlayerPrefs.GetInt("点击屏幕重新开始", 0).ToString();
        }
    }
    
    void OnCollisionEnter2D()
    {
        if (isDead)
        {
            return;
        }
        
        Die();
        // After dying, a small rightward force nudges the body on impact.
        body.AddForce(new Vector2(1, 0));
    }
    
    void OnTriggerEnter2D(Collider2D other)
    {
        if (isDead)
        {
            return;
        }
        
        if (point != null)
        {
            point.Play();
        }
    }
    
    /// <summary>
    /// Clears pending Fly and Die triggers so a queued animation does not fire in the next round,
    /// and re-enables physics simulation; Time.timeScale is not changed here.
    /// </summary>
    public void ResetBird()
    {
        isDead = false;
        gameStarted = false;
        canJump = true;
        lastJumpTime = 0f;
        
        if (body != null)
        {
            body.linearVelocity = Vector2.zero;
            body.angularVelocity = 0f;
            body.simulated = true;
        }
        
        if (anim != null)
        {
            anim.ResetTrigger("Die");
            anim.ResetTrigger("Fly");
        }
        
        CalculateScreenBounds();
    }
    
    /// <summary>
    /// Recomputes the death line when Unity reports a change in rect dimensions.
    /// </summary>
    void OnRectTransformDimensionsChange()
    {
        CalculateScreenBounds();
    }
}
