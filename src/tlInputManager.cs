/*
 * Turns a mouse press, drag and release into one basketball throw. A press records the world start
 * point and plays the shoot animation; while the button is held the trajectory preview is drawn
 * toward the pointer, and the release spawns the prefab at ballSpawnPoint and launches it toward
 * the release point. Launch strength grows with the distance dragged from the press point and is
 * clamped between minLaunchForce and maxLaunchForce. Only one ball flies at a time: isBallActive
 * is set at launch and cleared when the ball calls OnBasketballDestroyed, and a short cooldown
 * blocks new presses right after a throw.
 */
using UnityEngine;

public class tlInputManager : MonoBehaviour
{
    [Header("发射设置")]
    public Transform ballSpawnPoint;
    public GameObject basketballPrefab;
    public float launchForce = 10f;
    public float maxLaunchForce = 20f;
    public float minLaunchForce = 5f;
    
    [Header("轨迹线设置")]
    public tlTrajectoryLine trajectoryLine;
    public bool showTrajectory = true;
    
    [Header("输入设置")]
    public LayerMask inputLayerMask = -1;
    public Camera gameCamera;
    
    [Header("玩家动画设置")]
    public Animator playerAnimator;
    public string shootAnimationTrigger = "Shoot";
    
    /// <summary>
    /// Links the three input phases; drag and release are ignored unless an accepted press started
    /// them.
    /// </summary>
    private bool isDragging = false;
    private Vector3 startTouchPos;
    private Vector3 currentTouchPos;
    private bool canShoot = true;
    private bool isBallActive = false;
    
    void Start()
    {
        InitializeInputManager();
    }
    
    void Update()
    {
        // No input is handled without an active round, which also covers a pause and game over.
        if (tlGameManager.Instance == null || !tlGameManager.Instance.isGameActive)
            return;
            
        HandleInput();
    }
    
    private void InitializeInputManager()
    {
        if (gameCamera == null)
        {
            // Tries Camera.main first, then any camera in the scene.
            gameCamera = Camera.main;
            if (gameCamera == null)
            {
                gameCamera = FindObjectOfType<Camera>();
            }
        }
        
        if (trajectoryLine == null)
        {
            trajectoryLine = FindObjectOfType<tlTrajectoryLine>();
        }
        
        // 确保发射点存在
        if (ballSpawnPoint == null)
        {
            // Only logged; LaunchBasketball later returns without spawning while either reference
            // is missing.
            Debug.LogError("篮球发射点未设置！请在Inspector中设置ballSpawnPoint");
        }
        
        // 确保篮球预制体存在
        if (basketballPrefab == null)
        {
            Debug.LogError("篮球预制体未设置！请在Inspector中设置basketballPrefab");
        }
    }
    
    private void HandleInput()
    {
        HandleMouseInput();
    }
    
    private void HandleMouseInput()
    {
        // One branch per frame: a new press wins, then a held drag, then the release.
        if (Input.GetMouseButtonDown(0))
        {
            OnInputStart(Input.mousePosition);
        }
        else if (Input.GetMouseButton(0) && isDragging)
        {
            OnInputDrag(Input.mousePosition);
        }
        else if (Input.GetMouseButtonUp(0))
        {
            OnInputEnd(Input.mousePosition);
        }
    }
    
    private void HandleTouchInput()
    {
        if (Input.touchCount > 0)
        {
            Touch touch = Input.GetTouch(0);
            
            switch (touch.phase)
            {
                case TouchPhase.Began:
                    OnInputStart(touch.position);
                    break;
                case TouchPhase.Moved:
                    if (isDragging)
                        OnInputDrag(touch.position);
                    break;
                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    OnInputEnd(touch.position);
                    break;
            }
        }
    }
    
    private void OnInputStart(Vector2 screenPosition)
    {
        // Presses during the post-throw cooldown are dropped, so no drag or launch follows them.
        if (!canShoot) return;
        
        Vector3 worldPosition = ScreenToWorldPoint(screenPosition);
        startTouchPos = worldPosition;
        currentTouchPos = worldPosition;
        // The shoot animation below plays at press time, even if the release later throws nothing.
        isDragging = true;
        
        // 播放发射动画
        PlayShootAnimation();
    }
    
    private void OnInputDrag(Vector2 screenPosition)
    {
        if (!isDragging) return;
        
        Vector3 worldPosition = ScreenToWorldPoint(screenPosition);
        currentTouchPos = worldPosition;
        
        // 显示轨迹
        if (showTrajectory && trajectoryLine != null && ballSpawnPoint != null)
        {
            float distance = Vector3.Distance(startTouchPos, currentTouchPos);
            // Force is twice the drag length, clamped: 1.5 units gives 3, raised to 5; 6 gives 12;
            // 15 gives 30, capped at 20. The launch uses the same formula, so the preview matches
            // the throw.
            float scaledForce = Mathf.Clamp(distance * 2f, minLaunchForce, maxLaunchForce);
            trajectoryLine.ShowTrajectory(ballSpawnPoint.position, currentTouchPos, scaledForce);
        }
    }
    
    private void OnInputEnd(Vector2 screenPosition)
    {
        if (!isDragging) return;
        
        // 如果球已经激活，只隐藏轨迹
        if (isBallActive)
        {
            // While a ball is still in flight the release only ends the drag and clears the
            // preview, without throwing.
            if (trajectoryLine != null)
            {
                trajectoryLine.HideTrajectory();
            }
            isDragging = false;
            return;
        }
        
        Vector3 worldPosition = ScreenToWorldPoint(screenPosition);
        LaunchBasketball(worldPosition);
        
        // 隐藏轨迹
        if (trajectoryLine != null)
        {
            trajectoryLine.HideTrajectory();
        }
        
        isDragging = false;
    }
    
    private void LaunchBasketball(Vector3 targetPosition)
    {
        if (basketballPrefab == null || ballSpawnPoint == null)
            return;
            
        // 创建篮球物体
        GameObject basketball = Instantiate(basketballPrefab, ballSpawnPoint.position, Quaternion.identity);
        // Set before the script lookup, so a prefab without tlBasketball still blocks further
        // throws until ResetInputManager.
        isBallActive = true;
        
        // 设置篮球的初始速度
        tlBasketball basketballScript = basketball.GetComponent<tlBasketball>();
        if (basketballScript != null)
        {
            // 设置输入管理器引用
            basketballScript.SetInputManager(this);
            
            // The force comes from the distance between the press point and the release point, not
            // from the spawn point.
            float distance = Vector3.Distance(startTouchPos, targetPosition);
            float scaledForce = Mathf.Clamp(distance * 2f, minLaunchForce, maxLaunchForce);
            basketballScript.LaunchToTarget(targetPosition, scaledForce);
        }
        
        // 播放音效
        if (tlAudioManager.Instance != null)
        {
            tlAudioManager.Instance.PlayShootSound();
        }
        
        // 延迟一小段时间再允许发射下一个篮球（防止防抖）
        StartCoroutine(ShootCooldown());
    }
    
    private System.Collections.IEnumerator ShootCooldown()
    {
        canShoot = false;
        // WaitForSeconds uses scaled time, so the cooldown stalls while timeScale is 0;
        // ResetInputManager re-enables shooting directly.
        yield return new WaitForSeconds(0.5f);
        canShoot = true;
    }
    
    private Vector3 ScreenToWorldPoint(Vector2 screenPosition)
    {
        // Without a camera every pointer position maps to the world origin.
        if (gameCamera == null) 
            return Vector3.zero;
            
        // Projects at a depth of nearClipPlane + 10 in front of the camera; z is then flattened to
        // 0 so every point lies on the game plane.
        Vector3 worldPosition = gameCamera.ScreenToWorldPoint(
            new Vector3(screenPosition.x, screenPosition.y, gameCamera.nearClipPlane + 10f)
        );
        
        // 确保Z坐标为0（2D游戏）
        worldPosition.z = 0f;
        
        return worldPosition;
    }
    
    // 播放发射动画
    private void PlayShootAnimation()
    {
        if (playerAnimator != null)
        {
            // 触发发射动画但不改变位置
            playerAnimator.SetTrigger(shootAnimationTrigger);
        }
    }
    
    // 当篮球被销毁时调用，重新启用发射系统
    public void OnBasketballDestroyed()
    {
        // Called by the ball from DestroyBasketball; this is what allows a launch after the
        // previous ball.
        isBallActive = false;
    }
    
    // 公共方法来调整发射力度
    public void SetLaunchForce(float force)
    {
        // With the default range, 25 becomes 20 and 2 becomes 5.
        launchForce = Mathf.Clamp(force, minLaunchForce, maxLaunchForce);
    }
    
    // 公共方法来启用/禁用轨迹显示
    public void SetTrajectoryVisible(bool show)
    {
        showTrajectory = show;
        if (!show && trajectoryLine != null)
        {
            trajectoryLine.HideTrajectory();
        }
    }
    
    // 公共方法来重置输入管理器
    public void ResetInputManager()
    {
        // 重置所有状态
        isBallActive = false;
        // Called by the game reset and the scene cleanup, where balls are destroyed without
        // notifying this manager, so all three flags are cleared here.
        isDragging = false;
        canShoot = true;
        
        // 隐藏轨迹
        if (trajectoryLine != null)
        {
            trajectoryLine.HideTrajectory();
        }
    }
}
