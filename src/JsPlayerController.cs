/*
 * Moves the player forward each frame while easing x toward the chosen lane's centre. After each
 * move it scans every platform and ball in the scene for those whose z lies within the stretch
 * just covered, and reports them to JsGameManager. Nothing moves until StartRunning is called;
 * ResetPlayer and StopRunning halt the updates.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 玩家小球 - 沿z轴向前跑且越跑越快，左右键或点屏幕左右半边切换三条轨道（x = -3, 0, 3）。
/// 每帧查看刚越过的平台和小球：越过平台即换色，越过一排小球即碰到所在轨道的那一个，交给JsGameManager判定。
/// </summary>
public class JsPlayerController : MonoBehaviour
{
    [Header("移动设置")]
    public float startSpeed = 8f;
    public float acceleration = 0.2f;
    public float maxSpeed = 20f;
    public float laneChangeSpeed = 15f;
    public float laneWidth = 3f;

    public Renderer playerRenderer;

    private int currentLane = 1; // 0左 1中 2右
    private bool isRunning;
    private float speed;
    private Vector3 startPosition;

    public Color CurrentColor { get; private set; }

    // 跑过的距离（米）
    public float Distance
    {
        // Measured from the z recorded in Awake, so it reads 0 after ResetPlayer and counts only
        // forward travel.
        get { return transform.position.z - startPosition.z; }
    }

    void Awake()
    {
        startPosition = transform.position;
        if (playerRenderer == null)
        {
            playerRenderer = GetComponent<Renderer>();
        }
    }

    public void ResetPlayer()
    {
        isRunning = false;
        currentLane = 1;
        transform.position = startPosition;
    }

    public void StartRunning(Color color)
    {
        ResetPlayer();
        SetColor(color);
        speed = startSpeed;
        isRunning = true;
    }

    public void StopRunning()
    {
        isRunning = false;
    }

    public void SetColor(Color color)
    {
        CurrentColor = color;
        if (playerRenderer != null)
        {
            playerRenderer.material.color = color;
        }
    }

    void Update()
    {
        if (!isRunning)
        {
            return;
        }

        HandleInput();

        float previousZ = transform.position.z;
        // With startSpeed 8 and acceleration 0.2, speed reaches the cap of 20 after (20 - 8) / 0.2
        // = 60 seconds.
        speed = Mathf.Min(speed + acceleration * Time.deltaTime, maxSpeed);
        Vector3 position = transform.position;
        // Lanes 0, 1 and 2 map to x = -laneWidth, 0 and +laneWidth; x moves at most
        // laneChangeSpeed per second, so a 3-unit switch takes 0.2 s with the defaults.
        position.x = Mathf.MoveTowards(position.x, (currentLane - 1) * laneWidth, laneChangeSpeed * Time.deltaTime);
        position.z += speed * Time.deltaTime;
        transform.position = position;

        CheckPassedObjects(previousZ, position.z);
    }

    void HandleInput()
    {
        int direction = 0;
        if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.A))
        {
            direction = -1;
        }
        else if (Input.GetKeyDown(KeyCode.RightArrow) || Input.GetKeyDown(KeyCode.D))
        {
            direction = 1;
        }
        else if (Input.GetMouseButtonDown(0) && (EventSystem.current == null || !EventSystem.current.IsPointerOverGameObject()))
        {
            // Clicks over UI are ignored; a click left of the screen centre moves one lane left,
            // and any other click moves one lane right.
            direction = Input.mousePosition.x < Screen.width / 2f ? -1 : 1;
        }

        // 已在最边上的轨道时不再移动
        currentLane = Mathf.Clamp(currentLane + direction, 0, 2);
    }

    // 本帧越过的平台和小球
    void CheckPassedObjects(float fromZ, float toZ)
    {
        JsGameManager gm = JsGameManager.Instance;
        if (gm == null)
        {
            return;
        }

        foreach (JsPlatform platform in FindObjectsOfType<JsPlatform>())
        {
            float z = platform.transform.position.z;
            // The half-open range (fromZ, toZ] never overlaps between frames, so each object is
            // reported at most once as the player passes it.
            if (z > fromZ && z <= toZ)
            {
                gm.OnPlatformEntered(platform);
            }
        }

        foreach (JsTargetBall ball in FindObjectsOfType<JsTargetBall>())
        {
            float z = ball.transform.position.z;
            // isRunning is checked again because a wrong-color hit earlier in this loop ends the
            // run. A ball counts when its x is within half a lane of the player; mid-switch at x =
            // 1.5 with the defaults, balls in both the middle and right lanes qualify, and the
            // group check keeps only the first.
            if (isRunning && z > fromZ && z <= toZ && Mathf.Abs(ball.transform.position.x - transform.position.x) <= laneWidth / 2f)
            {
                gm.OnBallHit(ball);
            }
        }
    }
}
