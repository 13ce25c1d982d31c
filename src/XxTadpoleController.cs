/*
 * Lets a single touch drag the tadpole within the camera view and reports contact with frogs to
 * the game manager. A touch that begins inside the collider's bounds starts a drag and records the
 * finger-to-tadpole offset. Moves apply that offset and clamp to cached view bounds shrunk by a
 * padding, and end or cancel stops the drag. The collider is made a trigger so that
 * OnTriggerEnter2D passes the frog's type to XxGameManager.HandleFrogCollision. The manager calls
 * ResetDragState when it puts the tadpole back.
 */
using UnityEngine;

public class XxTadpoleController : MonoBehaviour
{
    [Header("移动设置")]
    public float moveSpeed = 20f;
    
    [Header("边界限制")]
    [SerializeField] private float screenBorderPadding = 0.5f;
    
    private bool isDragging = false;
    /// <summary>
    /// Tadpole position minus the finger's world point at drag start, so the grab point stays under
    /// the finger instead of the centre snapping to it.
    /// </summary>
    private Vector3 offset;
    private XxGameManager gameManager;
    private Camera mainCamera;
    private Collider2D tadpoleCollider;
    
    private float screenWidth;
    private float screenHeight;
    
    /// <summary>
    /// World-unit clamp limits, valid only once boundariesCached is true.
    /// </summary>
    private float minX;
    private float maxX;
    private float minY;
    private float maxY;
    private bool boundariesCached = false;
    
    void Awake()
    {
        tadpoleCollider = GetComponent<Collider2D>();
        if (tadpoleCollider == null)
        {
            // A collider added here becomes a 0.8 by 0.8 trigger box.
            tadpoleCollider = gameObject.AddComponent<BoxCollider2D>();
            BoxCollider2D box = tadpoleCollider as BoxCollider2D;
            if (box != null)
            {
                box.isTrigger = true;
                box.size = new Vector2(0.8f, 0.8f);
            }
        }
        else
        {
            // An existing collider is also turned into a trigger, because contact with frogs is
            // detected through OnTriggerEnter2D.
            tadpoleCollider.isTrigger = true;
        }
        
        mainCamera = Camera.main;
        CacheScreenBoundaries();
    }
    
    void Start()
    {
        // If this search finds nothing, HandleCollision searches again at the first frog contact.
        gameManager = FindObjectOfType<XxGameManager>();
    }
    
    void Update()
    {
        HandleTouchInput();
    }
    
    private void HandleTouchInput()
    {
        if (Input.touchCount > 0)
        {
            // Only the first touch drives the drag.
            Touch touch = Input.GetTouch(0);
            
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    if (IsTouchOverTadpole(touch.position))
                    {
                        StartDragging(touch.position);
                    }
                    break;
                    
                case TouchPhase.Moved:
                    if (isDragging)
                    {
                        DragTadpole(touch.position);
                    }
                    break;
                    
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    if (isDragging)
                    {
                        StopDragging();
                    }
                    break;
            }
        }
    }
    
    private bool IsTouchOverTadpole(Vector2 touchPosition)
    {
        if (tadpoleCollider == null) return false;
        
        Vector3 worldPoint = GetTouchWorldPosition(touchPosition);
        // Tests the collider's axis-aligned bounds, not its exact shape.
        return tadpoleCollider.bounds.Contains(worldPoint);
    }
    
    private void StartDragging(Vector2 inputPosition)
    {
        isDragging = true;
        Vector3 worldPoint = GetTouchWorldPosition(inputPosition);
        offset = transform.position - worldPoint;
    }
    
    private void DragTadpole(Vector2 inputPosition)
    {
        Vector3 worldPoint = GetTouchWorldPosition(inputPosition);
        Vector3 newPosition = worldPoint + offset;
        
        newPosition = ClampPositionToScreen(newPosition);
        
        // Keeps the current z, so dragging only moves x and y.
        transform.position = new Vector3(newPosition.x, newPosition.y, transform.position.z);
    }
    
    private void CacheScreenBoundaries()
    {
        if (mainCamera == null)
        {
            mainCamera = Camera.main;
            if (mainCamera == null) 
            {
                return;
            }
        }
        
        // Orthographic size is half the view height. With size 5 and a 16:9 aspect, height is 10
        // and width about 17.78, so the 0.5 padding clamps x to ±8.39 and y to ±4.5.
        screenHeight = 2f * mainCamera.orthographicSize;
        screenWidth = screenHeight * mainCamera.aspect;
        
        minX = -screenWidth / 2f + screenBorderPadding;
        maxX = screenWidth / 2f - screenBorderPadding;
        minY = -screenHeight / 2f + screenBorderPadding;
        maxY = screenHeight / 2f - screenBorderPadding;
        
        boundariesCached = true;
    }
    
    private Vector3 ClampPositionToScreen(Vector3 position)
    {
        if (!boundariesCached)
        {
            CacheScreenBoundaries();
        }
        
        position.x = Mathf.Clamp(position.x, minX, maxX);
        position.y = Mathf.Clamp(position.y, minY, maxY);
        
        return position;
    }
    
    private void StopDragging()
    {
        isDragging = false;
    }
    
    public void ResetDragState()
    {
        isDragging = false;
    }
    
    private Vector3 GetTouchWorldPosition(Vector2 touchPosition)
    {
        if (mainCamera == null) 
        {
            mainCamera = Camera.main;
            if (mainCamera == null) return Vector3.zero;
        }
        
        // Using minus the camera's z as depth maps the touch onto the z = 0 plane for a camera
        // such as one at z = -10 facing +z.
        Vector3 screenPoint = new Vector3(touchPosition.x, touchPosition.y, -mainCamera.transform.position.z);
        return mainCamera.ScreenToWorldPoint(screenPoint);
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus)
        {
            // Recomputes the bounds on regaining focus, since the view's aspect may have changed.
            boundariesCached = false;
            CacheScreenBoundaries();
        }
    }
    void OnTriggerEnter2D(Collider2D other)
    {
        HandleCollision(other);
    }
    
    /// <summary>
    /// Ignores colliders without XxFrogController. If the manager isn't known yet, it is looked up
    /// once more before the frog's type is reported.
    /// </summary>
    private void HandleCollision(Collider2D other)
    {
        XxFrogController frog = other.GetComponent<XxFrogController>();
        if (frog != null && gameManager != null)
        {
            int frogType = frog.GetFrogType();
            gameManager.HandleFrogCollision(frogType);
        }
        else if (frog != null && gameManager == null)
        {
            gameManager = FindObjectOfType<XxGameManager>();
            if (gameManager != null)
            {
                int frogType = frog.GetFrogType();
                gameManager.HandleFrogCollision(frogType);
            }
        }
    }
}
