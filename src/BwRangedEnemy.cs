/*
 * Enemy that, besides the base bobbing, fires enemy arrows at the player every shootInterval
 * seconds. It aims where the player will be if it keeps its current velocity, and is worth 20
 * points. The target is taken once at Start from BwGameManager.player, which the manager fills in
 * its own Start.
 */
using UnityEngine;

public class BwRangedEnemy : BwEnemy
{
    [Header("射击设置")]
    public float shootInterval = 2f;
    public float arrowSpeed = 10f;
    public GameObject arrowPrefab;
    public Transform shootPoint;
    
    private float lastShootTime;
    private BwPlayer playerTarget;
    private BwGameManager gameManager;
    
    protected override void Start()
    {
        base.Start();
        scoreValue = 20;
        gameManager = BwGameManager.Instance;
        playerTarget = gameManager.player;
        
        SetupShootPoint();
        // Pushing lastShootTime ahead delays the first shot to between shootInterval and twice
        // that after spawn, e.g. 2–4 s with the default.
        lastShootTime = Time.time + Random.Range(0f, shootInterval); // 随机初始射击时间
    }
    
    void SetupShootPoint()
    {
        if (shootPoint == null)
        {
            GameObject shootPointObj = new GameObject("ShootPoint");
            shootPointObj.transform.SetParent(transform);
            // Mirrors the player's shoot point, half a unit to the left of centre.
            shootPointObj.transform.localPosition = new Vector3(-0.5f, 0f, 0f);
            shootPoint = shootPointObj.transform;
        }
    }
    
    /// <summary>
    /// Runs only through the base Update, so only while alive and Playing.
    /// </summary>
    protected override void HandleSpecialBehavior()
    {
        // 射击逻辑
        if (Time.time - lastShootTime >= shootInterval)
        {
            TryShoot();
        }
    }
    
    void TryShoot()
    {
        if (playerTarget != null && arrowPrefab != null && 
            gameManager.currentState == BwGameManager.GameState.Playing)
        {
            Shoot();
        }
    }
    
    void Shoot()
    {
        GameObject arrow = Instantiate(arrowPrefab, shootPoint.position, Quaternion.identity);

        BwArrow arrowScript = arrow.GetComponent<BwArrow>();
        if (arrowScript != null)
        {
            arrowScript.SetArrowProperties(false); // 敌人弓箭-jiansu
        }
        
        // 计算射击方向-向玩家射击
        Vector2 direction = (CalculateTargetPosition() - (Vector2)shootPoint.position).normalized;
        
        Rigidbody2D arrowRb = arrow.GetComponent<Rigidbody2D>();
        if (arrowRb != null)
        {
            arrowRb.linearVelocity = direction * arrowSpeed;
        }
        
        lastShootTime = Time.time;
    }
    
    Vector2 CalculateTargetPosition()
    {
        if (playerTarget == null)
            return transform.position;
            
        Vector2 playerPos = playerTarget.transform.position;
        // Example: distance 10 and arrowSpeed 10 give 1 s; a player moving at (0, 5) is then aimed
        // 5 units above its current position. This is a single estimate and is not refined.
        float timeToReach = Vector2.Distance(shootPoint.position, playerPos) / arrowSpeed;
        
        // 玩家移动速度
        Rigidbody2D playerRb = playerTarget.GetComponent<Rigidbody2D>();
        Vector2 playerVelocity = playerRb != null ? playerRb.linearVelocity : Vector2.zero;
        
        // 预测玩家位置
        Vector2 predictedPosition = playerPos + playerVelocity * timeToReach;
        return predictedPosition;
    }
}
