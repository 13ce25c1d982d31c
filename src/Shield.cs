/*
 * Moves a kinematic paddle sideways toward the mouse or first touch while the pointer is held,
 * clamped inside the camera view, and knocks obstacles tagged zhangai back up when they hit it.
 * Setup needs the main camera and is retried each frame until the camera is found. Input and
 * movement run only after setup and while xiaomaokongzhiqi reports the game as started.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
    public float pushForce = 3f;
    public float moveSpeed = 25f;
    public AudioClip hitSound;
    
    private Camera mainCamera;
    private AudioSource audioSource;
    private float screenHalfWidth;
    private bool isInitialized = false;
    private Vector3 targetPosition;
    private bool isDragging = false;
    
    private Transform cachedTransform;
    
    private const float BASE_SCREEN_WIDTH = 1920f;
    private float screenWidthRatio = 1f;

    void Start()
    {
        cachedTransform = transform;
        targetPosition = cachedTransform.position;
        InitComponents();
    }
    
    void InitComponents()
    {
        mainCamera = Camera.main;
        
        if (mainCamera == null)
        {
            Debug.LogWarning("未找到主相机，盾牌移动可能受影响");
            return;
        }
        
        CalculateScreenBounds();

        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
            // An added AudioSource is set not to play on awake, so it only sounds through
            // PlayOneShot.
            audioSource.playOnAwake = false;
        }

        SetupPhysicsComponents();
        
        isInitialized = true;
    }
    
    void CalculateScreenBounds()
    {
        float screenHeight = mainCamera.orthographicSize * 2;
        float screenWidth = screenHeight * mainCamera.aspect;
        // The 0.5 margin keeps the paddle's centre inside the edge: a 17.78-wide view allows x
        // from -8.39 to 8.39.
        screenHalfWidth = screenWidth / 2 - 0.5f;
        
        // Same reference width as ObstacleSpawner, so paddle speed scales with obstacle speed.
        screenWidthRatio = screenWidth / (BASE_SCREEN_WIDTH / 100f);
    }
    
    void SetupPhysicsComponents()
    {
        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb != null)
        {
            // With a kinematic body, collisions act on the obstacles while physics does not move
            // the shield itself.
            rb.bodyType = RigidbodyType2D.Kinematic;
            rb.simulated = true;
        }

        BoxCollider2D boxCollider = GetComponent<BoxCollider2D>();
        if (boxCollider != null)
        {
            boxCollider.isTrigger = false;
        }
    }

    void Update()
    {
        if (!isInitialized)
        {
            InitComponents();
            return;
        }
        
        if (xiaomaokongzhiqi.Instance == null || !xiaomaokongzhiqi.Instance.isGameStarted || mainCamera == null)
        {
            return;
        }

        HandleTouchInput();
        MoveShield();
    }

    void HandleTouchInput()
    {
        // Mouse and touch are both read each frame. A press starts a drag, holding updates the
        // target, and release stops movement.
        if (Input.GetMouseButtonDown(0))
        {
            isDragging = true;
            UpdateTargetPosition();
        }
        else if (Input.GetMouseButton(0) && isDragging)
        {
            UpdateTargetPosition();
        }
        else if (Input.GetMouseButtonUp(0))
        {
            isDragging = false;
        }

        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    isDragging = true;
                    UpdateTargetPositionFromTouch(touch.position);
                    break;
                    
                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (isDragging)
                    {
                        UpdateTargetPositionFromTouch(touch.position);
                    }
                    break;
                    
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    isDragging = false;
                    break;
            }
        }
    }
    
    void UpdateTargetPosition()
    {
        Vector3 screenPos = Input.mousePosition;
        // Using the camera's negated z as depth projects the pointer onto the z = 0 plane; for a
        // camera at z -10 the depth is 10.
        screenPos.z = -mainCamera.transform.position.z;
        Vector3 targetWorldPos = mainCamera.ScreenToWorldPoint(screenPos);
        
        // Only x follows the pointer; y and z stay where the shield already is.
        targetPosition.x = Mathf.Clamp(targetWorldPos.x, -screenHalfWidth, screenHalfWidth);
        targetPosition.y = cachedTransform.position.y;
        targetPosition.z = cachedTransform.position.z;
    }
    
    void UpdateTargetPositionFromTouch(Vector2 touchPosition)
    {
        Vector3 screenPos = new Vector3(touchPosition.x, touchPosition.y, -mainCamera.transform.position.z);
        Vector3 targetWorldPos = mainCamera.ScreenToWorldPoint(screenPos);
        
        targetPosition.x = Mathf.Clamp(targetWorldPos.x, -screenHalfWidth, screenHalfWidth);
        targetPosition.y = cachedTransform.position.y;
        targetPosition.z = cachedTransform.position.z;
    }
    
    void MoveShield()
    {
        if (isDragging)
        {
            float adaptedSpeed = moveSpeed * screenWidthRatio;
            // Lerp moves a fixed fraction of the remaining gap each frame: speed 25, ratio 0.93
            // and a 60 fps frame give about 0.39. Lerp clamps the fraction at 1, so a very long
            // frame snaps straight to the target.
            cachedTransform.position = Vector3.Lerp(
                cachedTransform.position,
                targetPosition,
                adaptedSpeed * Time.deltaTime
            );
        }
    }

    void OnCollisionEnter2D(Collision2D collision)
    {
        if (collision.gameObject == null)
        {
            return;
        }
        
        if (collision.gameObject.CompareTag("zhangai"))
        {
            if (hitSound != null && audioSource != null)
            {
                audioSource.PlayOneShot(hitSound);
            }
            
            // The direction runs from shield to obstacle with a 0.3 upward bias and is
            // renormalized, so an obstacle directly to the right leaves at about 17 degrees above
            // horizontal.
            Vector2 pushDirection = (collision.transform.position - cachedTransform.position).normalized;
            pushDirection = pushDirection + Vector2.up * 0.3f;
            pushDirection.Normalize();

            Rigidbody2D rb = collision.gameObject.GetComponent<Rigidbody2D>();
            if (rb != null)
            {
                // Velocity is cleared so the impulse alone sets the rebound. With mass 0.2 from
                // ObstacleSpawner, an impulse of 3 gives 15 units per second, which the cap brings
                // down to 5.
                rb.linearVelocity = Vector2.zero;
                rb.AddForce(pushDirection * pushForce, ForceMode2D.Impulse);
                
                if (rb.linearVelocity.magnitude > 5f)
                {
                    rb.linearVelocity = rb.linearVelocity.normalized * 5f;
                }
            }
        }
    }
    
    void OnDestroy()
    {
        audioSource = null;
        mainCamera = null;
        cachedTransform = null;
    }
}
