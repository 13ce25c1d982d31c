/*
 * Moves a numbered block straight down every frame, shows its remaining value as a label and a
 * tint, and removes it when the value reaches zero or it drops past the camera's lower edge. Awake
 * sets up the collider, rigidbody, tag and camera bound. Start finds or builds the text child, so
 * a value set between the two only changes the tint until Start runs. The isDestroying flag is
 * checked by Update, TakeDamage, the trigger handler and the bounds check, so each block reports
 * at most one outcome through its two events.
 */
using UnityEngine;

public class BlBlock : MonoBehaviour
{
    public int value = 0;
    public float fallSpeed = 2f;

    private TextMesh valueText;
    private SpriteRenderer spriteRenderer;
    private Vector3 fallDirection = Vector3.down;
    private bool isDestroying = false;
    private Transform cachedTransform;
    private Camera mainCamera;
    /// <summary>
    /// This is the negated orthographic size, which is the lower screen edge in world y only while
    /// the camera sits at y 0. The camera's own position isn't added.
    /// </summary>
    private float cameraBottom;
    private bool cameraInitialized = false;

    public delegate void BlockCallback(BlBlock block);
    public event BlockCallback OnBlockDestroyed;
    public event BlockCallback OnBlockExitedScreen;

    private int frameCounter = 0;
    private const int BOUNDARY_CHECK_INTERVAL = 10;

    private void Awake()
    {
        cachedTransform = transform;

        spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponent<SpriteRenderer>();
        }

        EnsureCollider();
        tag = "zhangai";
        InitializeCamera();
    }

    private void Start()
    {
        InitializeTextDisplay();
        UpdateDisplay();
    }

    private void InitializeCamera()
    {
        if (!cameraInitialized)
        {
            mainCamera = Camera.main;
            if (mainCamera != null)
            {
                cameraBottom = -mainCamera.orthographicSize;
                cameraInitialized = true;
            }
        }
    }

    private void EnsureCollider()
    {
        // A collider of any other shape is left as it is. Only a box collider is forced to a
        // one-unit trigger, so its world size follows the transform's scale.
        Collider2D col = GetComponent<Collider2D>();
        if (col == null)
        {
            BoxCollider2D box = gameObject.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = Vector2.one;
            box.enabled = true;
        }
        else if (col is BoxCollider2D box)
        {
            box.isTrigger = true;
            box.size = Vector2.one;
            box.enabled = true;
        }

        Rigidbody2D rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }

        // Kinematic with zero gravity, so physics never moves the block and Update alone drives
        // it. Simulated stays on so that trigger callbacks still fire.
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;
        rb.simulated = true;
    }

    private void InitializeTextDisplay()
    {
        // Reuses a TextDisplay child if one exists, since the spawner may already have made one.
        // Only otherwise does it build a centred bold white label.
        Transform textTransform = cachedTransform.Find("TextDisplay");
        if (textTransform != null)
        {
            valueText = textTransform.GetComponent<TextMesh>();
        }

        if (valueText == null)
        {
            GameObject textObj = new GameObject("TextDisplay");
            textObj.transform.SetParent(cachedTransform);
            textObj.transform.localPosition = new Vector3(0, 0, -0.1f);
            textObj.transform.localRotation = Quaternion.identity;
            textObj.transform.localScale = Vector3.one;

            valueText = textObj.AddComponent<TextMesh>();
            valueText.fontSize = 100;
            valueText.characterSize = 0.06f;
            valueText.anchor = TextAnchor.MiddleCenter;
            valueText.alignment = TextAlignment.Center;
            valueText.color = Color.white;
            valueText.fontStyle = FontStyle.Bold;
        }
    }

    private void Update()
    {
        if (isDestroying) return;

        // This is scaled by frame time, so with fallSpeed 2 a block drops 2 world units per second
        // at any frame rate.
        cachedTransform.position += fallDirection * fallSpeed * Time.deltaTime;

        frameCounter++;
        // With an interval of 10, the exit test runs on frames 10, 20, 30 and so on, so an exit is
        // noticed up to nine frames late.
        if (frameCounter >= BOUNDARY_CHECK_INTERVAL)
        {
            frameCounter = 0;
            CheckIfOutOfScreen();
        }
    }

    private void OnDestroy()
    {
        OnBlockDestroyed = null;
        OnBlockExitedScreen = null;
    }

    public void SetValue(int newValue)
    {
        // Values below 1 are raised to 1, so SetValue(0) or SetValue(-3) gives a one-hit block.
        value = Mathf.Max(1, newValue);
        UpdateDisplay();
    }

    private void UpdateDisplay()
    {
        if (valueText != null)
        {
            valueText.text = value.ToString();
        }

        if (spriteRenderer != null)
        {
            // Case 5 and the default are both red, so 0 and every value above 5 also show red.
            switch (value)
            {
                case 1: spriteRenderer.color = Color.green; break;
                case 2: spriteRenderer.color = Color.blue; break;
                case 3: spriteRenderer.color = Color.yellow; break;
                case 4: spriteRenderer.color = new Color(1f, 0.5f, 0f); break;
                case 5: spriteRenderer.color = Color.red; break;
                default: spriteRenderer.color = Color.red; break;
            }
        }
    }

    public void TakeDamage(int damage)
    {
        if (isDestroying) return;

        // The sign is discarded, so negative damage still lowers the value.
        int effectiveDamage = Mathf.Abs(damage);

        // Example: value 3 with damage 5 gives -2, which is clamped to 0 and kills the block.
        // Damage 1 instead leaves 2, which repaints blue and plays the hit sound.
        value -= effectiveDamage;
        value = Mathf.Max(0, value);

        if (value <= 0)
        {
            // The flag is set before the event fires, so any re-entry through triggers or the
            // bounds check returns early. Destroy takes effect at frame end, so listeners still
            // receive a live object.
            isDestroying = true;

            if (BlAudioManager.Instance != null)
            {
                BlAudioManager.Instance.PlayDestroyBlockSound();
            }

            OnBlockDestroyed?.Invoke(this);
            Destroy(gameObject);
        }
        else
        {
            UpdateDisplay();
            if (BlAudioManager.Instance != null)
            {
                BlAudioManager.Instance.PlayHitBlockSound();
            }
        }
    }

    private void CheckIfOutOfScreen()
    {
        if (isDestroying) return;
        
        // Retries the camera lookup each time. Without a main camera the block is never removed
        // for leaving the screen.
        if (!cameraInitialized)
        {
            InitializeCamera();
            if (!cameraInitialized)
                return;
        }
        
        // This is the centre y plus half the y scale. For a one-unit shape that is its upper edge,
        // so removal waits until the whole block is below cameraBottom.
        float blockBottom = cachedTransform.position.y + cachedTransform.localScale.y / 2;
        if (blockBottom < cameraBottom)
        {
            isDestroying = true;

            OnBlockExitedScreen?.Invoke(this);
            Destroy(gameObject);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        if (isDestroying) return;

        if (other.CompareTag("Player"))
        {
            // Stops the block falling and makes it ignore later hits. The block itself isn't
            // destroyed here.
            isDestroying = true;
            
            if (BlGameManager.Instance != null)
            {
                BlGameManager.Instance.GameOver();
            }
        }
        else if (other.CompareTag("Pin"))
        {
            BlBullet bullet = other.GetComponent<BlBullet>();
            if (bullet != null)
            {
                // Damage is applied before the bullet is recycled. Pin-tagged colliders without a
                // BlBullet component are ignored.
                TakeDamage(bullet.damage);

                if (BlBulletManager.Instance != null)
                {
                    BlBulletManager.Instance.ReturnBulletToPool(bullet.gameObject);
                }
                else
                {
                    bullet.gameObject.SetActive(false);
                }
            }
        }
    }
}
