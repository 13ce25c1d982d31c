/*
 * Moves a pooled projectile straight up each frame and returns it to BlBulletManager's pool in one
 * of three cases: it rises past the camera's orthographic size plus one unit, its lifetime runs
 * out, or it enters a "zhangai" trigger that carries a BlBlock. Awake and OnEnable set up a
 * kinematic trigger collider and cache the camera. The manager then calls ResetBullet and
 * ForceInitializeCollider after activating it. Each exit path just deactivates the object when no
 * manager instance exists.
 */
using UnityEngine;
using System.Collections;

public class BlBullet : MonoBehaviour
{
    public int damage = 1;
    public float speed = 10f;
    /// <summary>
    /// Seconds before BulletLifetime pools the bullet. Deactivating the object stops that
    /// coroutine, so a bullet pooled earlier never reaches the end of the wait.
    /// </summary>
    public float lifeTime = 5f;
    
    bool hasCollided = false;
    Collider2D bulletCollider;
    Camera mainCamera;
    /// <summary>
    /// Half the orthographic view height in world units. It matches the visible top edge only while
    /// the camera sits at y 0.
    /// </summary>
    float cameraTop;
    bool cameraInitialized = false;
    Coroutine lifetimeCoroutine;

    private void Awake()
    {
        EnsureCollider();
        tag = "Pin";
        InitializeCamera();
    }
    
    void InitializeCamera()
    {
        if (cameraInitialized) return;
        
        // Camera.main can be null this early. If so, cameraInitialized stays false and OnEnable
        // retries, and until then CheckIfOutOfScreen never pools the bullet.
        mainCamera = Camera.main;
        if (mainCamera != null)
        {
            cameraTop = mainCamera.orthographicSize;
            cameraInitialized = true;
        }
    }
    
    void EnsureCollider()
    {
        bulletCollider = GetComponent<Collider2D>();
        
        if (bulletCollider == null)
        {
            var boxCollider = gameObject.AddComponent<BoxCollider2D>();
            boxCollider.isTrigger = true;
            boxCollider.size = new Vector2(0.8f, 0.8f);
            boxCollider.enabled = true;
            bulletCollider = boxCollider;
        }
        else if (bulletCollider is BoxCollider2D boxCollider)
        {
            boxCollider.isTrigger = true;
            boxCollider.size = new Vector2(0.8f, 0.8f);
            boxCollider.enabled = true;
        }
        
        // A 2D trigger only reports contacts when a Rigidbody2D is involved. Kinematic with zero
        // gravity keeps the body from moving on its own, because Update sets the position
        // directly.
        var rb = GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = gameObject.AddComponent<Rigidbody2D>();
        }
        
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0f;
        rb.simulated = true;
    }

    public void ResetBullet()
    {
        hasCollided = false;
        
        if (bulletCollider != null)
        {
            bulletCollider.enabled = true;
        }
        
        if (lifetimeCoroutine != null)
        {
            StopCoroutine(lifetimeCoroutine);
        }
        
        // StartCoroutine fails on an inactive object, which is why SpawnBullet activates the
        // bullet before calling this.
        if (gameObject.activeInHierarchy)
        {
            lifetimeCoroutine = StartCoroutine(BulletLifetime());
        }
    }
    
    private void OnEnable()
    {
        hasCollided = false;
        
        EnsureCollider();
        
        if (bulletCollider != null)
        {
            bulletCollider.enabled = true;
        }
        
        if (!cameraInitialized)
        {
            InitializeCamera();
        }
    }

    void Update()
    {
        if (hasCollided) return;
        // At speed 10 and 60 frames per second this is about 0.17 units per frame. Movement stops
        // once hasCollided is set.
        transform.position += Vector3.up * speed * Time.deltaTime;
        CheckIfOutOfScreen();
    }

    void CheckIfOutOfScreen()
    {
        if (!cameraInitialized) return;

        if (transform.position.y > cameraTop + 1f)
        {
            if (BlBulletManager.Instance != null)
            {
                BlBulletManager.Instance.ReturnBulletToPool(gameObject);
            }
            else
            {
                gameObject.SetActive(false);
            }
        }
    }

    IEnumerator BulletLifetime()
    {
        yield return new WaitForSeconds(lifeTime);
        
        if (BlBulletManager.Instance != null)
        {
            BlBulletManager.Instance.ReturnBulletToPool(gameObject);
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void OnTriggerEnter2D(Collider2D other)
    {
        // hasCollided ensures one bullet is pooled once even if several triggers fire in the same
        // step; the block takes the damage in its own trigger, so the bullet does not apply it.
        if (hasCollided) return;
        // Ignores itself and objects tagged "Player" or "jinbi". A "zhangai" object without
        // BlBlock is also passed through without pooling the bullet.
        if (other.gameObject == gameObject || 
            other.CompareTag("Player") || 
            other.CompareTag("jinbi")) return;

        if (other.CompareTag("zhangai"))
        {
            BlBlock Block = other.GetComponent<BlBlock>();
            if (Block != null)
            {
                if (BlAudioManager.Instance != null)
                {
                    BlAudioManager.Instance.PlayHitBlockSound();
                }

                hasCollided = true;
                
                if (BlBulletManager.Instance != null)
                {
                    BlBulletManager.Instance.ReturnBulletToPool(gameObject);
                }
                else
                {
                    gameObject.SetActive(false);
                }
            }
        }
    }
    
    public void ForceInitializeCollider()
    {
        EnsureCollider();
        if (bulletCollider != null)
        {
            bulletCollider.enabled = true;
        }
        hasCollided = false;
    }
}
