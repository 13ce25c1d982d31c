/*
 * Flies a Rigidbody2D forward along its up axis at constant speed and turns it left or right from
 * one horizontal value, currentInputX. Update fills that value from the A/D or arrow keys, or else
 * from an on-screen joystick driven by the first touch or the mouse. FixedUpdate converts it into
 * velocity and angular velocity. A crash reported through gameOver(missile) freezes the body,
 * hands control to CameraBehaviour, scatters debris and shows a restart canvas after a second.
 * RestartGame routes through CameraBehaviour.restart, which calls ResetGame back to restore the
 * starting pose, input, debris and UI.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class PlaneBehaviour : MonoBehaviour
{
    [Header("游戏对象引用")]
    public Camera cam;
    /// <summary>
    /// A child transform whose rotation is recomputed each physics step to face forwardPoint;
    /// CameraBehaviour prefers it as the follow target on restart.
    /// </summary>
    public Transform plane;
    public GameObject brokenPlane;
    public GameObject canvas;
    /// <summary>
    /// RotatePlane steers toward whichever of leftPoint or rightPoint matches the input sign, so
    /// both must be assigned once input passes the dead zone.
    /// </summary>
    public Transform leftPoint;
    public Transform rightPoint;
    public Transform forwardPoint;
    public Button restartButton;
    public Button joystickButton; // 摇杆按钮

    [Header("游戏参数")]
    public float speed = 5.0f;
    [Header("游戏参数")]
    public float rotateSpeed = 50f;
    /// <summary>
    /// SetupJoystick overwrites this with half the button's larger side.
    /// </summary>
    private float joystickRadius = 100f; // 自动计算

    // 私有字段
    private Rigidbody2D rb;
    private bool isGameOver;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private bool isTouching;
    private Vector2 touchStartPos;
    private Vector2 joystickCenter;
    /// <summary>
    /// Kept apart from joystickCenter's role so the knob's visual can move while the press test and
    /// offset math keep using the original spot.
    /// </summary>
    private Vector2 joystickInitialPosition;

    // 当前的水平输入值
    private float currentInputX = 0f;
    private RectTransform joystickRect; // 摇杆的RectTransform组件

    // 爆炸碎片列表
    private static List<GameObject> brokenPlaneParts = new List<GameObject>();

    // 缓存组件
    private SpriteRenderer planeRenderer;
    private CameraBehaviour cameraBehaviour;

    void Start()
    {
        InitializeComponents();
        SaveInitialState();
        SetupJoystick();

        // 验证摇杆设置
        ValidateJoystickSetup();
    }

    /// <summary>
    /// 初始化组件引用
    /// </summary>
    private void InitializeComponents()
    {
        if (cam == null)
            cam = Camera.main;

        rb = GetComponent<Rigidbody2D>();
        planeRenderer = GetComponentInChildren<SpriteRenderer>();

        // 缓存CameraBehaviour组件
        if (cam != null)
            cameraBehaviour = cam.GetComponent<CameraBehaviour>();

        // 查找重新开始按钮
        if (restartButton == null && canvas != null)
        {
            // The true argument includes inactive children, since the canvas may be hidden when
            // this runs.
            restartButton = canvas.GetComponentInChildren<Button>(true);
        }
    }

    /// <summary>
    /// 保存初始状态
    /// </summary>
    private void SaveInitialState()
    {
        initialPosition = transform.position;
        initialRotation = transform.rotation;
    }

    /// <summary>
    /// 设置摇杆参数
    /// </summary>
    private void SetupJoystick()
    {
        if (joystickButton != null)
        {
            joystickRect = joystickButton.GetComponent<RectTransform>();
            Canvas parentCanvas = joystickButton.GetComponentInParent<Canvas>();
            if (joystickRect != null && parentCanvas != null)
            {
                // 保存摇杆的初始位置
                joystickInitialPosition = joystickRect.anchoredPosition;
                joystickCenter = joystickInitialPosition;

                // 自动计算摇杆半径（使用摇杆尺寸的一半）
                float size = Mathf.Max(joystickRect.sizeDelta.x, joystickRect.sizeDelta.y);
                // For a 200 by 200 button the radius is 100, so a press must land within 100
                // canvas units of the center; without a button or canvas the default 100 and a
                // zero center remain.
                joystickRadius = size * 0.5f; // 使用摇杆实际大小的一半作为半径
            }
        }
    }

    /// <summary>
    /// 验证摇杆设置
    /// </summary>
    private void ValidateJoystickSetup()
    {

    }

    void Update()
    {
        HandleAndroidBackKey();

        // Input is read per frame while physics is applied in FixedUpdate; both stop once
        // isGameOver is set, leaving currentInputX as it was until ResetGame zeroes it.
        if (!isGameOver)
        {
            HandleInput();
        }
    }

    void FixedUpdate()
    {
        if (!isGameOver)
        {
            MovePlane();
            RotatePlane(currentInputX); // 使用统一的输入变量
        }
    }

    /// <summary>
    /// 处理Android返回键
    /// </summary>
    private void HandleAndroidBackKey()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Escape restarts only when the game-over canvas is showing; during play, or in the
            // second before the canvas appears, it quits the application.
            if (isGameOver && canvas != null && canvas.activeInHierarchy)
            {
                RestartGame();
            }
            else
            {
                Application.Quit();
            }
        }
    }

    /// <summary>
    /// 处理输入 - 优先使用键盘，其次摇杆
    /// </summary>
    private void HandleInput()
    {
        // 优先检查键盘输入
        float keyboardInput = GetKeyboardInput();

        // 如果没有明显的键盘输入且存在摇杆，则使用摇杆输入
        if (joystickButton != null && Mathf.Abs(keyboardInput) < 0.1f)
        {
            HandleJoystickInput();
        }
        else if (Mathf.Abs(keyboardInput) > 0.1f)
        {
            currentInputX = keyboardInput;
        }
        else
        {
            // 没有输入时，逐渐回到中心
            currentInputX = Mathf.Lerp(currentInputX, 0, Time.deltaTime * 5f);
        }
    }

    /// <summary>
    /// 获取键盘输入
    /// </summary>
    private float GetKeyboardInput()
    {
        float input = 0f;
        // When both directions are held, the left keys win.
        if (Input.GetKey(KeyCode.A) || Input.GetKey(KeyCode.LeftArrow))
            input = -1f;
        else if (Input.GetKey(KeyCode.D) || Input.GetKey(KeyCode.RightArrow))
            input = 1f;
        return input;
    }

    /// <summary>
    /// 处理摇杆输入 - 统一处理触摸和鼠标输入，兼容模拟器和移动端
    /// </summary>
    private void HandleJoystickInput()
    {
        // 获取Canvas和相机
        Canvas canvas = joystickButton.GetComponentInParent<Canvas>();
        if (canvas == null) return;

        // 统一的输入检测：优先检测触摸，如果没有触摸则检测鼠标
        bool hasInput = false;
        Vector2 inputPosition = Vector2.zero;
        bool inputDown = false;
        bool inputUp = false;

        // 检测触摸输入（移动设备）
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            inputPosition = touch.position;
            hasInput = true;
            inputDown = touch.phase == TouchPhase.Began;
            // Began marks a press, Ended or Canceled a release, and any other phase counts as a
            // drag frame.
            inputUp = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
        }
        // 检测鼠标输入（PC/模拟器）
        else if (Input.GetMouseButton(0) || Input.GetMouseButtonDown(0) || Input.GetMouseButtonUp(0))
        {
            inputPosition = Input.mousePosition;
            hasInput = true;
            inputDown = Input.GetMouseButtonDown(0);
            inputUp = Input.GetMouseButtonUp(0);
        }

        if (!hasInput)
        {
            // 如果摇杆激活但没有输入，发送零输入
            if (isTouching)
            {
                // A pointer lost mid-drag is handled like a release, zeroing input and returning
                // the knob.
                isTouching = false;
                currentInputX = 0f;
                ResetJoystickPosition();
            }
            return;
        }

        // 转换为本地坐标
        Vector2 localPoint;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(
            canvas.transform as RectTransform,
            inputPosition,
            canvas.worldCamera,
            out localPoint
        );

        // 处理触摸开始
        if (inputDown)
        {
            // 检测是否在摇杆范围内
            float distance = Vector2.Distance(localPoint, joystickCenter);
            // Only presses inside the circle start a drag; presses elsewhere are ignored.
            if (distance <= joystickRadius)
            {
                isTouching = true;
                touchStartPos = localPoint;
            }
        }
        // 处理触摸结束
        else if (inputUp)
        {
            if (isTouching)
            {
                ResetJoystickPosition();
            }
            isTouching = false;
            currentInputX = 0f;
        }
        // 处理拖拽
        else if (isTouching)
        {
            // 计算相对于中心的偏移
            Vector2 offset = localPoint - joystickCenter;

            // 限制在圆形范围内
            if (offset.magnitude > joystickRadius)
            {
                offset = offset.normalized * joystickRadius;
            }

            // 计算并保存输入值
            currentInputX = offset.x / joystickRadius;

            // 更新摇杆的视觉位置
            UpdateJoystickVisualPosition(offset);
        }
    }

    /// <summary>
    /// 更新摇杆的视觉位置（摇杆按钮跟随触摸点移动）
    /// </summary>
    private void UpdateJoystickVisualPosition(Vector2 offset)
    {
        if (joystickRect != null)
        {
            // 设置摇杆的位置为初始位置加上偏移
            Vector2 newPosition = joystickInitialPosition + offset;
            // Because offset is clamped, the knob never moves more than one radius from its
            // starting spot.
            joystickRect.anchoredPosition = newPosition;
        }
    }

    /// <summary>
    /// 重置摇杆位置到初始位置
    /// </summary>
    private void ResetJoystickPosition()
    {
        if (joystickRect != null)
        {
            joystickRect.anchoredPosition = joystickInitialPosition;
        }
    }

    /// <summary>
    /// 移动飞机
    /// </summary>
    private void MovePlane()
    {
        // Velocity is set again every physics step, so during play the plane moves at speed units
        // per second along its current up axis.
        rb.linearVelocity = transform.up * speed;
    }

    /// <summary>
    /// 旋转飞机 - 使用统一的输入值
    /// </summary>
    private void RotatePlane(float inputX)
    {
        Vector2 rotatePointPos2 = Vector2.zero;

        if (inputX < -0.1f) // 向左
        {
            rotatePointPos2 = (Vector2)leftPoint.position - rb.position;
        }
        if (inputX > 0.1f)  // 向右
        {
            rotatePointPos2 = (Vector2)rightPoint.position - rb.position;
        }

        rotatePointPos2.Normalize();
        // Cross(a, up).z is positive when a lies clockwise of up. Example: up (0,1) and leftPoint
        // straight left give a = (-1,0) and z = -1, so angularVelocity becomes +rotateSpeed times
        // abs(inputX), a counter-clockwise, leftward turn.
        float rotateAmount = Vector3.Cross(rotatePointPos2, transform.up).z;

        // 根据输入强度调整旋转速度
        if (Mathf.Abs(inputX) > 0.1f)
        {
            rb.angularVelocity = -rotateSpeed * rotateAmount * Mathf.Abs(inputX);
        }
        else
        {
            // Inside the 0.1 dead zone turning stops at once rather than coasting.
            rb.angularVelocity = 0f;
        }

        // 更新飞机子物体的朝向
        if (plane != null && forwardPoint != null)
        {
            // Aims the child at forwardPoint in world space, e.g. forwardPoint straight above
            // gives 90 degrees.
            float planeDirAngle = Mathf.Atan2(
                forwardPoint.position.y - plane.transform.position.y,
                forwardPoint.position.x - plane.transform.position.x) * Mathf.Rad2Deg;
            plane.transform.rotation = Quaternion.Euler(new Vector3(0, 0, planeDirAngle));
        }
    }

    /// <summary>
    /// 游戏结束
    /// </summary>
    public void gameOver(Transform missile)
    {
        // 隐藏飞机
        if (planeRenderer != null)
            planeRenderer.enabled = false;

        // 设置游戏结束状态
        isGameOver = true;

        // 停止飞机物理移动
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Kinematic mode keeps collisions and gravity from moving the hidden body after the
            // crash.
            rb.isKinematic = true; // 确保物理引擎不再影响飞机
        }

        // 使用缓存的组件设置相机状态
        if (cameraBehaviour != null)
        {
            // SetGameOver(true) runs first and stops the camera's coroutines, ending missile
            // spawning; clearing the target then stops the follow.
            cameraBehaviour.SetGameOver(true);
            cameraBehaviour.ClearTarget();
        }

        // 创建爆炸碎片
        CreateBrokenPlane(missile);

        // 显示游戏结束UI
        StartCoroutine(ShowGameOverUI());
    }

    /// <summary>
    /// 创建爆炸碎片
    /// </summary>
    private void CreateBrokenPlane(Transform missile)
    {
        if (brokenPlane != null)
        {
            GameObject brokenPlaneInstance = Instantiate(brokenPlane, transform.position, transform.rotation);
            brokenPlaneInstance.transform.SetParent(null);
            brokenPlaneParts.Add(brokenPlaneInstance);

            // 处理爆炸碎片的物理效果
            int childCount = brokenPlaneInstance.transform.childCount;
            for (int i = 0; i < childCount; i++)
            {
                GameObject child = brokenPlaneInstance.transform.GetChild(i).gameObject;
                brokenPlaneParts.Add(child);

                Rigidbody2D childRb = child.GetComponent<Rigidbody2D>();
                if (childRb != null && missile != null)
                {
                    // The impulse points away from the missile and grows with distance: a child 2
                    // units right of the missile gets (-2,0) times -5, i.e. (10,0).
                    Vector2 force = ((Vector2)missile.position - childRb.position) * -5f;
                    childRb.AddForce(force, ForceMode2D.Impulse);
                    childRb.AddTorque(Random.Range(-10f, 10f), ForceMode2D.Impulse);
                }
            }

            // 5秒后销毁爆炸碎片
            Destroy(brokenPlaneInstance, 5f);
        }
    }

    /// <summary>
    /// 显示游戏结束UI
    /// </summary>
    private IEnumerator ShowGameOverUI()
    {
        // 稍微延迟显示UI
        yield return new WaitForSeconds(1f);

        // 显示重新开始界面
        if (canvas != null)
            canvas.SetActive(true);

        // 确保重新开始按钮可见且可点击
        if (restartButton != null)
        {
            restartButton.gameObject.SetActive(true);
            // Clearing first keeps repeated game overs from stacking several RestartGame listeners
            // on the button.
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(RestartGame);
        }
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void RestartGame()
    {
        // 统一通过相机来管理重启，避免重复调用
        if (cameraBehaviour != null)
            cameraBehaviour.restart();
    }

    /// <summary>
    /// 重置游戏状态（由相机调用）
    /// </summary>
    public void ResetGame()
    {
        // 重置状态
        isGameOver = false;
        // Stops a ShowGameOverUI still in its one-second wait, so the canvas cannot reappear after
        // the reset.
        StopAllCoroutines();

        // 重置位置和旋转
        transform.position = initialPosition;
        transform.rotation = initialRotation;

        // 重置子物体位置
        if (plane != null)
        {
            plane.localPosition = Vector3.zero;
            // Returns the child to the parent's origin and orientation, undoing the rotation
            // RotatePlane gave it.
            plane.localRotation = Quaternion.identity;
        }

        // 重置物理状态
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
            rb.angularVelocity = 0f;
            // Making the body dynamic again lets MovePlane's velocity take effect.
            rb.isKinematic = false;
        }

        // 重置输入状态
        currentInputX = 0f;
        isTouching = false;

        // 重置摇杆位置
        ResetJoystickPosition();

        // 重新显示飞机
        if (planeRenderer != null)
            planeRenderer.enabled = true;

        // 清理爆炸碎片
        CleanupBrokenParts();

        // 隐藏游戏结束UI
        HideGameOverUI();
    }

    /// <summary>
    /// 清理爆炸碎片
    /// </summary>
    private void CleanupBrokenParts()
    {
        // The list is static, so it holds debris from every PlaneBehaviour instance, and a reset
        // or OnDestroy on any of them clears all of it; destroyed entries compare equal to null
        // and are skipped.
        for (int i = brokenPlaneParts.Count - 1; i >= 0; i--)
        {
            if (brokenPlaneParts[i] != null)
            {
                Destroy(brokenPlaneParts[i]);
            }
        }
        brokenPlaneParts.Clear();
    }

    /// <summary>
    /// 隐藏游戏结束UI
    /// </summary>
    private void HideGameOverUI()
    {
        if (canvas != null)
        {
            canvas.SetActive(false);

            // 清理按钮事件监听
            if (restartButton != null)
            {
                restartButton.gameObject.SetActive(false);
                restartButton.onClick.RemoveAllListeners();
            }
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    void OnDestroy()
    {
        CleanupBrokenParts();

        // 清理按钮事件
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
        }

        // 清理引用
        cam = null;
        plane = null;
        brokenPlane = null;
        canvas = null;
        leftPoint = null;
        rightPoint = null;
        forwardPoint = null;
        restartButton = null;
        joystickButton = null;
        planeRenderer = null;
        cameraBehaviour = null;
    }
}
