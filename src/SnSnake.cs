/*
 * Runs a grid-stepping snake. Update reads keyboard input and, every moveInterval seconds, steps
 * the head one gridSize cell, wraps it across the screen bounds, shifts each body segment into the
 * old position of the segment ahead of it, and then checks for contacts. A drag joystick wired
 * through an EventTrigger also sets the direction, and neither input allows a direct reversal.
 * segments holds the head at index 0 followed by the body in order; it is created in Start, so
 * ResetSnake, Grow and ShortenSnake rely on Start having run. Food grows, shortens or speeds up
 * the snake, while walls and its own body end the game through SnGameManager.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class SnSnake : MonoBehaviour
{
    [Header("蛇设置")]
    public GameObject snakeHeadPrefab;
    public GameObject snakeBodyPrefab;
    /// <summary>
    /// Seconds between steps. SpeedBoost halves this value for a while, and ResetSnake doubles it
    /// back if a boost is cut short.
    /// </summary>
    public float moveInterval = 0.25f;
    public float gridSize = 1.5f;

    [Header("屏幕边界设置")]
    public float screenBoundaryX = 9f;
    public float screenBoundaryY = 4.5f;

    [Header("安卓摇杆控制")]
    public RectTransform joystickArea;
    public RectTransform joystickHandle;
    /// <summary>
    /// Drag radius in the joystick area's local units. Input is divided by it, so deadZone is a
    /// fraction of this radius, for example 0.3 × 50 = 15 units.
    /// </summary>
    public float joystickRange = 50f;
    public float deadZone = 0.3f;

    private List<Transform> segments;
    private Vector2 direction = Vector2.right;
    private float moveTimer;
    private bool isSpeedBoosted = false;
    private bool isDragging;
    private Vector2 joystickInput;
    private Vector2 joystickCenter;

    private readonly Vector2[] directions =
    {
        Vector2.up,
        Vector2.down,
        Vector2.left,
        Vector2.right
    };

    /// <summary>
    /// Head rotation in degrees clockwise from up, indexed as up, down, left, right; RotateHead
    /// negates these values when applying them.
    /// </summary>
    private readonly float[] angles =
    {
        0f, 180f, 270f, 90f
    };

    // 缓存等待对象
    private WaitForSeconds speedBoostWait;

    private void Awake()
    {
        // Cached once so each speed boost waits five seconds without creating a new wait object.
        speedBoostWait = new WaitForSeconds(5f);
    }

    private void Start()
    {
        segments = new List<Transform>();
        // The list must exist before ResetSnake, which clears it and builds the starting snake.
        ResetSnake();
        SetupJoystickControl();
    }

    private void SetupJoystickControl()
    {
        if (joystickArea != null)
        {
            joystickCenter = joystickArea.anchoredPosition;
            
            // 添加按钮组件确保可交互
            if (joystickArea.GetComponent<Button>() == null)
            {
                joystickArea.gameObject.AddComponent<Button>();
            }
            
            EventTrigger trigger = joystickArea.GetComponent<EventTrigger>();
            if (trigger == null) 
            {
                trigger = joystickArea.gameObject.AddComponent<EventTrigger>();
            }
            
            // 清除现有事件
            trigger.triggers.Clear();
            
            // Because the list was just cleared, these three entries are the trigger's only
            // handlers, and each casts the base event data to PointerEventData.
            EventTrigger.Entry beginDrag = new EventTrigger.Entry();
            beginDrag.eventID = EventTriggerType.BeginDrag;
            beginDrag.callback.AddListener((data) => { OnJoystickBeginDrag((PointerEventData)data); });
            trigger.triggers.Add(beginDrag);
            
            EventTrigger.Entry drag = new EventTrigger.Entry();
            drag.eventID = EventTriggerType.Drag;
            drag.callback.AddListener((data) => { OnJoystickDrag((PointerEventData)data); });
            trigger.triggers.Add(drag);
            
            EventTrigger.Entry endDrag = new EventTrigger.Entry();
            endDrag.eventID = EventTriggerType.EndDrag;
            endDrag.callback.AddListener((data) => { OnJoystickEndDrag((PointerEventData)data); });
            trigger.triggers.Add(endDrag);
        }
    }

    private void OnJoystickBeginDrag(PointerEventData eventData)
    {
        isDragging = true;
    }

    private void OnJoystickDrag(PointerEventData eventData)
    {
        // Drag events are ignored unless BeginDrag came first and both rects are assigned.
        if (!isDragging || joystickArea == null || joystickHandle == null)
            return;

        Vector2 localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            joystickArea, 
            eventData.position, 
            eventData.pressEventCamera, 
            out localPosition);

        // Clamping to joystickRange keeps the handle inside the pad and keeps the normalized input
        // at length 1 or less.
        localPosition = Vector2.ClampMagnitude(localPosition, joystickRange);
        joystickHandle.anchoredPosition = localPosition;

        Vector2 normalizedInput = localPosition / joystickRange;
        joystickInput = normalizedInput;

        // Direction is updated on every drag event, but the snake only turns when Move next runs.
        ProcessJoystickInput();
    }

    private void OnJoystickEndDrag(PointerEventData eventData)
    {
        isDragging = false;
        
        if (joystickHandle != null)
        {
            joystickHandle.anchoredPosition = Vector2.zero;
        }
        
        // Zeroing the input leaves direction unchanged, so the snake keeps its last heading after
        // release.
        joystickInput = Vector2.zero;
    }
    
    private void ProcessJoystickInput()
    {
        if (SnGameManager.Instance?.currentState != SnGameManager.GameState.Playing)
            return;
            
        // Example with range 50: a local offset of (40, -10) becomes (0.8, -0.2), magnitude about
        // 0.82, which passes the 0.3 dead zone.
        if (joystickInput.magnitude < deadZone)
            return;

        Vector2 newDirection = direction;

        // The larger axis wins. Continuing the example, |0.8| > |0.2|, so the snake turns right
        // unless it is moving left, in which case direction stays as it is.
        if (Mathf.Abs(joystickInput.x) > Mathf.Abs(joystickInput.y))
        {
            if (joystickInput.x > 0 && direction != Vector2.left)
                newDirection = Vector2.right;
            else if (joystickInput.x < 0 && direction != Vector2.right)
                newDirection = Vector2.left;
        }
        else
        {
            // Equal axis values fall into this vertical branch.
            if (joystickInput.y > 0 && direction != Vector2.down)
                newDirection = Vector2.up;
            else if (joystickInput.y < 0 && direction != Vector2.up)
                newDirection = Vector2.down;
        }

        direction = newDirection;
    }

    private void Update()
    {
        // Input and movement both stop whenever the manager is missing or not in the Playing
        // state.
        if (SnGameManager.Instance?.currentState != SnGameManager.GameState.Playing)
            return;

        HandleKeyboardInput();

        moveTimer += Time.deltaTime;
        // The timer resets to zero instead of subtracting moveInterval, so at most one step
        // happens per frame and any leftover time is dropped.
        if (moveTimer >= moveInterval)
        {
            moveTimer = 0f;
            Move();
            // Collisions are checked after the step, against the head's new position.
            CheckCollisions();
        }
    }

    private void HandleKeyboardInput()
    {
        // The else-if chain takes at most one key per frame, in the order up, down, left, right,
        // and a key opposite the current direction is ignored.
        if (Input.GetKeyDown(KeyCode.UpArrow) || Input.GetKeyDown(KeyCode.W))
        {
            if (direction != Vector2.down)
                direction = Vector2.up;
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow) || Input.GetKeyDown(KeyCode.S))
        {
            if (direction != Vector2.up)
                direction = Vector2.down;
        }
        else if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            if (direction != Vector2.right)
                direction = Vector2.left;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            if (direction != Vector2.left)
                direction = Vector2.right;
        }
    }

    private void Move()
    {
        if (segments.Count == 0)
            return;

        // The old head position is saved before the head moves, because the first body segment
        // moves into it.
        Vector3 previousHeadPosition = segments[0].position;
        Vector3 newPosition = previousHeadPosition + new Vector3(
            direction.x * gridSize,
            direction.y * gridSize,
            0
        );

        // With the default boundary 9 and grid 1.5, a head at x 7.5 steps to 9, which is not
        // beyond the limit; the next step to 10.5 wraps to -9.
        newPosition = HandleScreenWrapping(newPosition);
        segments[0].position = newPosition;
        
        RotateHead();
        MoveBodySegments(previousHeadPosition);
    }

    private Vector3 HandleScreenWrapping(Vector3 position)
    {
        if (position.x > screenBoundaryX)
            position.x = -screenBoundaryX;
        else if (position.x < -screenBoundaryX)
            position.x = screenBoundaryX;

        if (position.y > screenBoundaryY)
            position.y = -screenBoundaryY;
        else if (position.y < -screenBoundaryY)
            position.y = screenBoundaryY;

        return position;
    }

    private void MoveBodySegments(Vector3 previousHeadPosition)
    {
        Vector3 previousPosition = previousHeadPosition;
        
        // Each segment takes the position its predecessor held before this step, so the body
        // follows the head's path one step behind; body rotation is never changed.
        for (int i = 1; i < segments.Count; i++)
        {
            Vector3 currentPosition = segments[i].position;
            segments[i].position = previousPosition;
            previousPosition = currentPosition;
        }
    }

    private void RotateHead()
    {
        if (segments.Count == 0)
            return;

        float targetAngle = 0;

        if (direction == Vector2.up)
            targetAngle = angles[0];
        else if (direction == Vector2.right)
            targetAngle = angles[3];
        else if (direction == Vector2.down)
            targetAngle = angles[1];
        else if (direction == Vector2.left)
            targetAngle = angles[2];

        // The clockwise angle is negated because positive z rotation in Unity turns
        // counter-clockwise; moving right gives z = -90.
        segments[0].rotation = Quaternion.Euler(0, 0, -targetAngle);
    }

    public void ResetSnake()
    {
        // DestroyImmediate in reverse order removes the old segments at once, before the new ones
        // are created in the same frame.
        for (int i = segments.Count - 1; i >= 0; i--)
        {
            if (segments[i] != null)
            {
                DestroyImmediate(segments[i].gameObject);
            }
        }
        segments.Clear();

        CreateSnakeHead();

        // The head starts at the origin, with body segments at (-1.5, 0) and (-3, 0) for the
        // default grid, behind a head facing right.
        for (int i = 1; i <= 2; i++)
        {
            Vector3 bodyPosition = new Vector3(-i * gridSize, 0, 0);
            CreateBodySegment(bodyPosition);
        }

        direction = Vector2.right;
        moveTimer = 0f;
        // A running boost has halved moveInterval, and stopping its coroutine skips the restore,
        // so the value is doubled back, for example from 0.125 to 0.25. StopAllCoroutines stops
        // every coroutine on this component.
        if (isSpeedBoosted)
        {
            StopAllCoroutines();
            moveInterval *= 2f;
        }
        isSpeedBoosted = false;
        isDragging = false;
        joystickInput = Vector2.zero;
        
        if (joystickHandle != null)
        {
            joystickHandle.anchoredPosition = Vector2.zero;
        }
        
        RotateHead();
    }

    private void CreateSnakeHead()
    {
        // Only the head gets a trigger collider and a kinematic Rigidbody2D here; body segments
        // keep whatever their prefab provides.
        GameObject headObj = Instantiate(snakeHeadPrefab, Vector3.zero, Quaternion.identity);
        Transform head = headObj.transform;
        head.gameObject.tag = "Player";
        
        BoxCollider2D headCollider = head.GetComponent<BoxCollider2D>();
        if (headCollider == null)
        {
            headCollider = head.gameObject.AddComponent<BoxCollider2D>();
        }
        headCollider.isTrigger = true;
        headCollider.size = new Vector2(0.8f, 0.8f);
        
        Rigidbody2D rb = head.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = head.gameObject.AddComponent<Rigidbody2D>();
        }
        rb.bodyType = RigidbodyType2D.Kinematic;
        rb.gravityScale = 0;
        
        head.SetParent(transform);
        segments.Add(head);
    }

    private void CreateBodySegment(Vector3 position)
    {
        GameObject bodyObj = Instantiate(snakeBodyPrefab, position, Quaternion.identity);
        Transform body = bodyObj.transform;
        body.gameObject.tag = "Player";
        
        body.SetParent(transform);
        segments.Add(body);
    }

    public void Grow()
    {
        // A tail and the segment before it are both needed to know which way to extend.
        if (segments.Count < 2)
            return;

        Transform tail = segments[segments.Count - 1];
        Transform secondLastSegment = segments[segments.Count - 2];
        // This local direction hides the movement field. Example with grid 1.5: second-to-last at
        // (-1.5, 0) and tail at (-3, 0) give (-1, 0), so the new segment goes to (-4.5, 0).
        Vector3 direction = (tail.position - secondLastSegment.position).normalized;
        Vector3 newSegmentPosition = tail.position + direction * gridSize;
        
        CreateBodySegment(newSegmentPosition);
    }

    public void ShortenSnake()
    {
        // The snake is never cut below two segments, so a head and one body segment always remain.
        if (segments.Count <= 2)
            return;

        int lastIndex = segments.Count - 1;
        Transform tailToRemove = segments[lastIndex];
        
        segments.RemoveAt(lastIndex);
        
        if (tailToRemove != null)
        {
            // A deferred Destroy is enough here because the transform has already left the list
            // that Move and the collision checks read.
            Destroy(tailToRemove.gameObject);
        }
    }

    private void CheckCollisions()
    {
        if (segments.Count == 0)
            return;

        // A 0.6 by 0.6 box around the head, smaller than the head's 0.8 collider, collects every
        // overlapping collider.
        Collider2D[] hits = Physics2D.OverlapBoxAll(
            segments[0].position, 
            new Vector2(0.6f, 0.6f), 
            0f
        );

        foreach (var hit in hits)
        {
            if (hit == null || hit.transform == segments[0])
                continue;
                
            // Food ends the scan with break, so the self-collision check still runs afterwards; a
            // wall returns at once and skips that check.
            if (hit.CompareTag("Pin"))
            {
                HandleFoodCollision(hit);
                break;
            }
            else if (hit.CompareTag("qiang"))
            {
                HandleWallCollision(hit);
                return;
            }
        }

        CheckSelfCollision();
    }

    private void HandleFoodCollision(Collider2D foodCollider)
    {
        AudioManager.Instance?.PlayEatSound();
        
        SnFood foodComponent = foodCollider.GetComponent<SnFood>();
        if (foodComponent != null)
        {
            // The effect uses the food's type as it is now, before SpawnFood is called on it.
            ProcessFoodEffect(foodComponent.currentType);
            SnGameManager.Instance?.AddScore();
            foodComponent.SpawnFood();
        }
    }

    private void HandleWallCollision(Collider2D wallCollider)
    {
        // A wall ends the game only when its transform is within 0.6 units of the head's centre.
        if (Vector2.Distance(segments[0].position, wallCollider.transform.position) < 0.6f)
        {
            SnGameManager.Instance?.GameOver();
        }
    }

    private void CheckSelfCollision()
    {
        Vector3 headPosition = segments[0].position;
        
        // The scan starts at index 4, skipping the head and the first three body segments; 0.09 is
        // 0.3 squared, so any later segment whose centre is under 0.3 units from the head is a
        // hit.
        for (int i = 4; i < segments.Count; i++)
        {
            if (Vector2.SqrMagnitude(headPosition - segments[i].position) < 0.09f)
            {
                SnGameManager.Instance?.GameOver();
                break;
            }
        }
    }

    private void ProcessFoodEffect(SnFood.FoodType foodType)
    {
        switch (foodType)
        {
            case SnFood.FoodType.Normal:
                Grow();
                break;
            case SnFood.FoodType.Golden:
                Grow();
                break;
            case SnFood.FoodType.Speed:
                // A speed item eaten during a boost has no further effect: it neither stacks nor
                // extends the five seconds.
                if (!isSpeedBoosted)
                    StartCoroutine(SpeedBoost());
                break;
            case SnFood.FoodType.Short:
                ShortenSnake();
                break;
        }
    }

    private System.Collections.IEnumerator SpeedBoost()
    {
        isSpeedBoosted = true;
        float originalInterval = moveInterval;
        // With the default 0.25, the snake steps every 0.125 seconds for five seconds, and then
        // the saved value is restored.
        moveInterval *= 0.5f;
        
        yield return speedBoostWait;
        
        moveInterval = originalInterval;
        isSpeedBoosted = false;
    }
    
    private void OnDestroy()
    {
        if (joystickArea != null)
        {
            EventTrigger trigger = joystickArea.GetComponent<EventTrigger>();
            if (trigger != null)
            {
                // Clearing the entries drops the listeners that refer to this component.
                trigger.triggers.Clear();
            }
        }
    }
}
