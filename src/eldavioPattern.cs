/*
 * Makes one draggable pattern that the player links to another pattern of the same type by drawing
 * a line, then moves it along that line. A press starts drawing through eldavioLineManager. Drags
 * update the line and snap its end onto a matching pattern under the pointer. On release,
 * eldavioGameManager decides whether the pair is valid, and a valid pair sends this pattern point
 * by point along the drawn path in a coroutine while its trigger collider watches for contacts.
 * Reaching the target links both patterns and reveals the target's spinning child; touching any
 * other idle, unconnected pattern fails the game.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 图案脚本
/// </summary>
[RequireComponent(typeof(SpriteRenderer))]
[RequireComponent(typeof(CircleCollider2D))]
[RequireComponent(typeof(Rigidbody2D))]
public class eldavioPattern : MonoBehaviour
{
    /// <summary>
    /// patternRadius sets the collider radius in Awake and the snap radius in CheckTargetPattern.
    /// Scaled by localScale.x, it also gives GetPatternRadius and the arrival distance, so an
    /// Inspector change affects all of these.
    /// </summary>
    [Header("图案设置")]
    [SerializeField] private float patternRadius = 0.5f;     // 图案半径
    
    /// <summary>
    /// Only patterns with equal values are accepted as targets in CheckTargetPattern; it is 0 until
    /// Initialize sets it.
    /// </summary>
    private int patternType;                                   // 图案类型ID
    private SpriteRenderer spriteRenderer;
    private CircleCollider2D circleCollider;
    private Rigidbody2D rigidbody2D;                          // 刚体组件（用于碰撞检测）
    private eldavioGameManager gameManager;
    private eldavioLineManager lineManager;
    [Header("子对象设置")]
    [SerializeField] private Transform childObject;           // 连接成功后显示的子对象（包含 futouxiagn）
    /// <summary>
    /// Set on both ends of a successful link and never cleared in this class. Once true, the
    /// pattern ignores presses and triggers, and other patterns skip it as a target or obstacle.
    /// </summary>
    private bool isConnected;
    /// <summary>
    /// True from StartMoveToTarget until success, failure or a miss at the path end. Other patterns
    /// skip this one while it travels, unless it is their own target.
    /// </summary>
    private bool isMoving;
    /// <summary>
    /// Only an accepted press sets this, so drag and release events do nothing after a rejected
    /// press.
    /// </summary>
    private bool isSelected;
    /// <summary>
    /// While dragging, holds the matching pattern under the pointer; once moving, holds the
    /// destination. OnTriggerEnter2D compares contacts against it to tell success from failure.
    /// </summary>
    private eldavioPattern targetPattern;
    
    // 持续旋转相关
    private bool isRotating;                                  // 是否正在旋转
    private Coroutine rotateCoroutine;                       // 旋转协程
    
    // 碰撞检测相关
    private bool collisionDetected = false;                  // 是否检测到碰撞（防止多次触发）
    /// <summary>
    /// Rebuilt by StartMoveToTarget from the line path. MoveAlongPathCoroutine walks consecutive
    /// pairs, so a path of n points gives n-1 segments.
    /// </summary>
    private Vector3[] movePath;                              // 移动路径：[起点, 有效连接点..., 终点]
    private int currentPathIndex = 0;                       // 当前路径索引
    /// <summary>
    /// Units per second; each segment lasts its length divided by this value.
    /// </summary>
    private float moveSpeed;                                // 当前移动速度
    
    /// <summary>
    /// Unity sends trigger messages only when one of the two colliders has a Rigidbody2D, so one is
    /// kept here. Kinematic means physics never moves the pattern; the path coroutine sets its
    /// position directly.
    /// </summary>
    void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        circleCollider = GetComponent<CircleCollider2D>();
        
        // 设置碰撞器为触发器，用于检测碰撞
        if (circleCollider != null)
        {
            circleCollider.radius = patternRadius;
            circleCollider.isTrigger = true;  // 设置为触发器
            
            // 确保碰撞器不被禁用
            circleCollider.enabled = true;
        }
        
        // 获取或创建刚体组件（用于碰撞检测）
        rigidbody2D = GetComponent<Rigidbody2D>();
        if (rigidbody2D == null)
        {
            rigidbody2D = gameObject.AddComponent<Rigidbody2D>();
        }
        rigidbody2D.bodyType = RigidbodyType2D.Kinematic;  // 设置为运动学刚体
        rigidbody2D.useFullKinematicContacts = false;      // 不使用完整的碰撞检测
        rigidbody2D.simulated = true;                      // 确保刚体启用
        
        // 如果未在 Inspector 中指定子对象，尝试自动查找
        if (childObject == null && transform.childCount > 0)
        {
            // 查找包含 futouxiagn 的子对象
            for (int i = 0; i < transform.childCount; i++)
            {
                Transform child = transform.GetChild(i);
                // Only direct children are searched, the name must match exactly, and the first
                // match is kept.
                if (child.name == "futouxiagn")
                {
                    childObject = child;
                    break;
                }
            }
        }
        
        // 初始时隐藏子对象
        if (childObject != null)
        {
            // Stays hidden until another pattern's OnConnectionSuccess activates it on this
            // pattern as the target.
            childObject.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Pulls both managers from their singletons. If Initialize runs before Start, as it does when
    /// called right after Instantiate, this replaces the manager passed to Initialize with
    /// eldavioGameManager.Instance.
    /// </summary>
    void Start()
    {
        gameManager = eldavioGameManager.Instance;
        lineManager = eldavioLineManager.Instance;
    }

    /// <summary>
    /// 初始化图案
    /// </summary>
    public void Initialize(int type, Sprite sprite, eldavioGameManager manager)
    {
        patternType = type;
        gameManager = manager;

        // A null sprite leaves the current sprites in place rather than clearing them.
        if (spriteRenderer != null && sprite != null)
        {
            spriteRenderer.sprite = sprite;
        }
        
        // 设置子对象的 SpriteRenderer（用于连接成功后显示）
        if (childObject != null && sprite != null)
        {
            // The child gets the same sprite, so once revealed it shows the same image as the
            // body.
            SpriteRenderer childSpriteRenderer = childObject.GetComponent<SpriteRenderer>();
            if (childSpriteRenderer == null)
            {
                childSpriteRenderer = childObject.gameObject.AddComponent<SpriteRenderer>();
            }
            childSpriteRenderer.sprite = sprite;
        }

        // 重置角度
        transform.rotation = Quaternion.Euler(0, 0, 0);
    }

    /// <summary>
    /// 获取图案类型
    /// </summary>
    public int GetPatternType()
    {
        return patternType;
    }

    /// <summary>
    /// 获取图案半径
    /// </summary>
    public float GetPatternRadius()
    {
        // Only x scale is used: 0.5 at localScale.x 2 returns 1.
        return patternRadius * transform.localScale.x;
    }

    /// <summary>
    /// 是否已连接
    /// </summary>
    public bool IsConnected()
    {
        return isConnected;
    }

    /// <summary>
    /// 是否正在移动
    /// </summary>
    public bool IsMoving()
    {
        return isMoving;
    }
    
    /// <summary>
    /// 是否正在旋转
    /// </summary>
    public bool IsRotating()
    {
        return isRotating;
    }

    /// <summary>
    /// 隐藏图案
    /// </summary>
    public void HidePattern()
    {
        // 停止持续旋转
        StopContinuousRotation();
        
        // Only the renderers are switched off; the collider and rigidbody stay active.
        if (spriteRenderer != null)
        {
            spriteRenderer.enabled = false;
        }
        // 隐藏子对象
        if (childObject != null)
        {
            childObject.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// 鼠标按下回调
    /// </summary>
    void OnMouseDown()
    {
        // Presses count only in the Playing state, and a connected or moving pattern cannot start
        // a new line.
        if (gameManager == null || gameManager.GetCurrentState() != eldavioGameManager.GameState.Playing)
        {
            return;
        }

        if (isConnected || isMoving)
        {
            return;
        }

        isSelected = true;

        // 开始绘制线
        if (lineManager != null)
        {
            lineManager.StartDrawing(this, transform.position);
        }
    }

    /// <summary>
    /// 鼠标拖拽回调
    /// </summary>
    void OnMouseDrag()
    {
        if (!isSelected)
        {
            return;
        }

        // The pointer position is converted to world space with z forced to 0.
        Vector3 mouseWorldPos = GetWorldPositionFromInput();

        // 更新绘制
        if (lineManager != null)
        {
            // The line first follows the raw pointer. CheckTargetPattern then moves its end onto
            // the target's centre when a match is under the pointer, which gives the snap.
            lineManager.UpdateDrawing(mouseWorldPos);
        }

        // 检测目标图案（仅在拖拽过程中实时检测，用于吸附效果）
        CheckTargetPattern(mouseWorldPos);
    }

    /// <summary>
    /// 鼠标释放回调
    /// </summary>
    void OnMouseUp()
    {
        if (!isSelected)
        {
            return;
        }

        // Cleared first, so no later drag event can redraw after release, whatever the outcome
        // below.
        isSelected = false;

        Vector3 mouseWorldPos = GetWorldPositionFromInput();

        // 放开鼠标时，重新检测目标图案（确保检测的是鼠标位置下方的目标图案）
        CheckTargetPattern(mouseWorldPos);

        // 检查是否连接到目标图案
        if (targetPattern != null && gameManager != null)
        {
            // 使用管理器验证连接，确保当前图案与目标图案连接
            bool isValid = gameManager.IsValidConnection(this, targetPattern);

            // A valid pair keeps the line because StartMoveToTarget reads its path. An invalid
            // pair drops the line and returns to idle without entering a failure state.
            if (isValid)
            {
                // 开始移动到目标位置
                StartMoveToTarget(targetPattern);
            }
            else
            {
                // 连接无效，直接清除线段
                if (lineManager != null)
                {
                    lineManager.StopDrawing();
                }
                targetPattern = null;
                
                // 失败不闪烁：不显示失败提示，直接恢复游戏状态
            }
        }
        else
        {
            // 取消绘制
            if (lineManager != null)
            {
                // Released away from any matching pattern: the line is discarded and the pattern
                // can be pressed again.
                lineManager.StopDrawing();
            }
        }
    }

    /// <summary>
    /// 检查目标图案
    /// </summary>
    void CheckTargetPattern(Vector3 position)
    {
        // 使用 OverlapCircle 检测目标图案
        float detectRadius = patternRadius * 0.5f; // 使用半径的一半作为检测范围
        // Only the one collider that OverlapCircle returns is examined, within half the unscaled
        // patternRadius (0.25 at the default 0.5). Because pattern colliders are triggers, they
        // are found only while Physics2D.queriesHitTriggers is on.
        Collider2D hitCollider = Physics2D.OverlapCircle(position, detectRadius);

        if (hitCollider != null)
        {
            eldavioPattern pattern = hitCollider.GetComponent<eldavioPattern>();
            // A candidate must be another pattern that is neither connected nor moving and has the
            // same type; anything else clears targetPattern below.
            if (pattern != null && pattern != this && !pattern.IsConnected() && !pattern.IsMoving())
            {
                // 检查类型是否匹配（同类型才能连接）
                if (pattern.GetPatternType() == GetPatternType())
                {
                    targetPattern = pattern;

                    // 更新线段终点到目标图案位置
                    if (lineManager != null)
                    {
                        lineManager.UpdateDrawing(pattern.transform.position);
                    }
                    return;
                }
            }
        }

        targetPattern = null;
    }

    /// <summary>
    /// 开始移动到目标
    /// </summary>
    void StartMoveToTarget(eldavioPattern target)
    {
        // These guards return silently, leaving the line as drawn and isMoving unchanged.
        if (target == null)
        {
            // 目标为空不闪烁
            return;
        }

        if (isMoving)
        {
            // 如果已经在移动，不闪烁
            return;
        }

        // 再次检查：如果当前图案已经连接，不允许移动
        if (isConnected)
        {
            // 图案已连接不闪烁
            return;
        }

        // isMoving is set before the physics setup, so OnTriggerEnter2D accepts contacts as soon
        // as the coroutine moves the pattern.
        isMoving = true;
        targetPattern = target;
        collisionDetected = false;  // 重置碰撞检测标志
        
        // 确保碰撞器启用
        if (circleCollider != null)
        {
            circleCollider.enabled = true;
            // 保持为触发器，用于 OnTriggerEnter2D 检测
        }
        
        // 确保刚体启用（Kinematic 刚体才能触发 OnTriggerEnter2D）
        if (rigidbody2D != null)
        {
            rigidbody2D.simulated = true;
        }
        
        if (lineManager != null)
        {
            // 获取路径点（包含开始和结束点）
            movePath = lineManager.GetPath();
            
            // 开始图案移动
            lineManager.StartPatternMoving();
        }
        
        // 构建移动路径：起点 -> 有效连接点 -> 终点
        List<Vector3> path = new List<Vector3>();
        
        // 起点（当前图案位置）
        path.Add(transform.position);
        
        // 添加有效连接点（跳过第一个点，因为它就是起点）
        if (movePath != null && movePath.Length > 0)
        {
            // Index 0 of the line path is replaced by the current position, and the target's
            // position is appended. A line path [A, P1, P2] becomes [here, P1, P2, target]; a null
            // or empty line path gives [here, target].
            for (int i = 1; i < movePath.Length; i++)
            {
                path.Add(movePath[i]);
            }
        }
        
        // 终点（目标图案位置）
        path.Add(target.transform.position);
        
        movePath = path.ToArray();
        
        // 获取图案移动速度
        if (gameManager != null)
        {
            // Speed comes from the game manager and falls back to 5 units per second only when
            // there is no manager.
            moveSpeed = gameManager.GetPatternMoveSpeed();
        }
        else
        {
            moveSpeed = 5f;
        }
        
        // 开始沿路径移动
        StartCoroutine(MoveAlongPathCoroutine(target));
    }

    /// <summary>
    /// 沿路径移动的协程
    /// </summary>
    IEnumerator MoveAlongPathCoroutine(eldavioPattern target)
    {
        currentPathIndex = 0;
        
        // 逐段移动
        for (int i = 0; i < movePath.Length - 1; i++)
        {
            Vector3 startPos = movePath[i];
            Vector3 endPos = movePath[i + 1];
            float segmentDistance = Vector3.Distance(startPos, endPos);
            // A 2-unit segment at speed 5 lasts 0.4 s, about 24 frames at 60 fps. A zero-length
            // segment gives 0, so its loop is skipped.
            float travelTime = segmentDistance / moveSpeed;
            
            float elapsedTime = 0f;
            
            // OnTriggerEnter2D 会处理碰撞检测
            while (elapsedTime < travelTime)
            {
                elapsedTime += Time.deltaTime;
                float t = elapsedTime / travelTime;
                
                // Vector3.Lerp clamps t to [0, 1], so a frame that overshoots travelTime still
                // lands exactly on endPos, where the next segment starts.
                Vector3 currentPos = Vector3.Lerp(startPos, endPos, t);
                transform.position = currentPos;
                
                // 更新线段（跟随图案移动）
                if (lineManager != null)
                {
                    lineManager.UpdateLineProgress(currentPos, 0.5f);
                }
                
                // 碰撞检测由 OnTriggerEnter2D 处理
                if (collisionDetected)
                {
                    // 碰撞已被处理，停止移动
                    yield break;
                }
                
                yield return null;
            }
        }
        
        // 到达终点（如果没有碰到非法障碍物）
        if (!collisionDetected)
        {
            // 检查是否真的到达了目标（距离判断）
            float distanceToTarget = Vector3.Distance(transform.position, target.transform.position);
            // Arrival needs the two centres closer than 1.2 times the sum of both scaled radii.
            // With radius 0.5 and scale 1 on both patterns, that means under 1.2 units.
            float requiredDistance = (patternRadius * transform.localScale.x + 
                                     patternRadius * target.transform.localScale.x) * 1.2f;
            
            // Ending the path out of range only drops the line and frees the pattern; it does not
            // count as a failure.
            if (distanceToTarget < requiredDistance)
            {
                // 成功到达目标
                OnConnectionSuccess(target);
            }
            else
            {
                // 没有到达目标，但也没有碰到障碍
                isMoving = false;
                if (lineManager != null)
                {
                    lineManager.StopDrawing();
                }
            }
        }
    }
    
    /// <summary>
    /// 碰撞进入检测（处理移动过程中的碰撞）
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
    {
        // 只在移动过程中处理碰撞
        if (!isMoving)
        {
            return;
        }
        
        // Only the first qualifying contact of a move counts. Setting collisionDetected stops
        // later contacts, and the path coroutine, from acting again.
        if (collisionDetected)
        {
            return;  // 已经检测到碰撞，忽略后续碰撞
        }
        
        // 如果自身已经连接，忽略碰撞
        if (isConnected)
        {
            return;
        }
        
        eldavioPattern otherPattern = other.GetComponent<eldavioPattern>();
        if (otherPattern == null)
        {
            // 不是图案碰撞，忽略
            return;
        }
        
        // 忽略自己
        if (otherPattern == this)
        {
            return;
        }
        
        // 如果对方已经连接，忽略碰撞（不再作为障碍物）
        if (otherPattern.IsConnected())
        {
            // Connected patterns are passed through, and so are other moving patterns unless that
            // pattern is this one's target.
            return;
        }
        
        // 如果对方正在移动且不是目标图案，忽略碰撞
        if (otherPattern.IsMoving() && otherPattern != targetPattern)
        {
            return;
        }
        
        // 检测到碰撞！立即标记并停止移动
        collisionDetected = true;
        // Stopping coroutines ends MoveAlongPathCoroutine at once, leaving the pattern at the
        // contact point. Any other idle, unconnected pattern counts as an obstacle, whatever its
        // type.
        StopAllCoroutines();
        
        // 判断是合法目标还是非法障碍物
        if (otherPattern == targetPattern)
        {
            // 碰到合法目标（相同类型），连接成功
            OnConnectionSuccess(targetPattern);
        }
        else
        {
            // 碰到非法障碍物，连接失败
            OnConnectionFailed();
        }
    }

    /// <summary>
    /// 连接成功
    /// </summary>
    void OnConnectionSuccess(eldavioPattern target)
    {
        // 防止重复连接
        if (isConnected || (target != null && target.isConnected))
        {
            // If either end is already connected, this returns without doing anything, so a pair
            // is never linked twice.
            return;
        }
        
        // 停止所有协程（包括移动路径）
        StopAllCoroutines();
        
        isMoving = false;

        // 停止绘制线段
        if (lineManager != null)
        {
            lineManager.StopDrawing();
        }

        // 设置为连接状态
        isConnected = true;
        
        // 同时设置目标图案的连接状态（双向连接）
        if (target != null)
        {
            // The flag is set on the target here because this link runs only in this pattern's
            // code; from now on both patterns ignore input and triggers.
            target.isConnected = true;
        }
        
        // 连接成功时强制固定角度
        transform.rotation = Quaternion.Euler(0, 0, 0);
        if (target != null)
        {
            target.transform.rotation = Quaternion.Euler(0, 0, 0);
        }

        // 隐藏主体
        if (spriteRenderer != null)
        {
            // Only this pattern's body is hidden. The target keeps its body and also shows its
            // child, which spins.
            spriteRenderer.enabled = false;
        }
        
        // 显示子对象（包含 futouxiagn，连接成功后才能看见）
        if (target != null)
        {
            if (target.childObject != null)
            {
                target.childObject.gameObject.SetActive(true);
            }
            
            // 启动持续旋转
            target.StartContinuousRotation();
        }

        // 通知管理器
        if (gameManager != null)
        {
            // The manager is told last, after both patterns are in their final state.
            gameManager.OnPatternsConnected(this, target);
        }
    }
    
    /// <summary>
    /// 连接失败
    /// </summary>
    void OnConnectionFailed()
    {
        // 如果已经连接，不执行失败逻辑
        if (isConnected)
        {
            return;
        }
        
        // 停止所有协程
        StopAllCoroutines();
        isMoving = false;
        
        // 重置碰撞检测标志（为下次尝试做准备）
        collisionDetected = false;
        
        // 隐藏线段
        if (lineManager != null)
        {
            lineManager.StopDrawing();
        }
        
        // 通知管理器连接失败
        if (gameManager != null)
        {
            gameManager.OnGameFailed();
        }
    }
    
    /// <summary>
    /// 获取输入位置（鼠标或触摸）
    /// </summary>
    Vector3 GetWorldPositionFromInput()
    {
        // A touch overrides the mouse when present, and only the first touch is used.
        Vector3 inputPosition = Input.mousePosition;

        // 如果有触摸输入，优先使用触摸位置
        if (Input.touchCount > 0)
        {
            inputPosition = Input.touches[0].position;
        }

        // 转换屏幕坐标到世界坐标
        Camera camera = Camera.main;
        if (camera != null)
        {
            // The depth nearClipPlane + 10 only picks a point on the camera ray. Setting z to 0
            // afterwards puts all comparisons on the z = 0 plane. Without a main camera, the
            // origin is returned.
            Vector3 worldPos = camera.ScreenToWorldPoint(new Vector3(
                inputPosition.x,
                inputPosition.y,
                camera.nearClipPlane + 10f
            ));
            worldPos.z = 0;
            return worldPos;
        }

        return Vector3.zero;
    }

    /// <summary>
    /// 开始持续旋转
    /// </summary>
    public void StartContinuousRotation()
    {
        // 如果已经在旋转，先停止
        if (isRotating && rotateCoroutine != null)
        {
            // Any earlier rotation coroutine is stopped first, so two never run together and
            // double the turn rate.
            StopCoroutine(rotateCoroutine);
        }
        
        isRotating = true;
        // 持续旋转（通过协程处理）
        rotateCoroutine = StartCoroutine(ContinuousRotationCoroutine());
    }

    /// <summary>
    /// 停止持续旋转
    /// </summary>
    public void StopContinuousRotation()
    {
        // Clearing isRotating alone would end the loop on its next frame; stopping the coroutine
        // ends it at once.
        isRotating = false;
        if (rotateCoroutine != null)
        {
            StopCoroutine(rotateCoroutine);
            rotateCoroutine = null;
        }
    }

    /// <summary>
    /// 持续旋转协程（每帧更新角度）
    /// </summary>
    IEnumerator ContinuousRotationCoroutine()
    {
        // At 360 degrees per second, a frame of about 0.033 s (30 fps) turns the pattern about 12
        // degrees.
        float rotationSpeed = 360f;  // 每秒旋转360度（1秒转1圈）
        float currentRotation = 0f;  // 当前累积的旋转角度
        
        while (isRotating)
        {
            // 每帧旋转指定角度
            float deltaRotation = rotationSpeed * Time.deltaTime;
            currentRotation += deltaRotation;
            
            // 应用旋转（Z轴旋转）
            transform.Rotate(0, 0, deltaRotation);
            
            yield return null;
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        // Fields are reset after the coroutines stop, so nothing still refers to a stopped
        // rotation.
        isRotating = false;
        rotateCoroutine = null;
    }
}
