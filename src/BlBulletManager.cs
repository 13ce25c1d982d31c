/*
 * Keeps a fixed pool of bullet objects, built once in Start, and fires them from the player's
 * position on a repeating coroutine. A parallel bool array marks which slots are in flight:
 * SpawnBullet sets a slot true, while ReturnBulletToPool (called by bullets) and ResetBullets set
 * it false. Timed power-ups switch on double shots, a shorter fire interval or damage-2 red
 * bullets, and each is cleared by its own delayed coroutine. BlGameManager drives it through
 * StartShooting, StopShooting and ResetBullets.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class BlBulletManager : MonoBehaviour
{
    public static BlBulletManager Instance { get; private set; }

    [Header("子弹预制体")]
    public GameObject normalBulletPrefab;
    
    [Header("子弹生成设置")]
    public float normalShootInterval = 0.5f;
    public float speedBoostInterval = 0.2f;
    public float shootPositionOffsetY = 0.8f;
    public float bulletSpeed = 10f;
    public int maxBulletsOnScreen = 20;
    public float doubleBulletOffset = 0.3f;
    
    GameObject[] bulletPool;
    bool[] bulletActiveStates;
    int poolSize;
    int nextPoolIndex = 0;
    Coroutine shootCoroutine;
    bool isShooting = false;
    bool hasDoubleBullet = false;
    bool hasSpeedBullet = false;
    bool hasLaserBullet = false;
    Coroutine doubleBulletCoroutine;
    Coroutine speedBulletCoroutine;
    Coroutine laserBulletCoroutine;
    float currentShootInterval;
    /// <summary>
    /// WaitForSeconds keeps the duration it was built with, so every interval change creates a new
    /// one. Caching it avoids allocating one per shot.
    /// </summary>
    WaitForSeconds shootWaitTime;
    WaitForSeconds effectWaitTime;

    void Awake()
    {
        // Only the first instance registers. A later copy destroys its own GameObject and returns
        // before caching any wait objects.
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
            return;
        }
        
        currentShootInterval = normalShootInterval;
        shootWaitTime = new WaitForSeconds(currentShootInterval);
        effectWaitTime = new WaitForSeconds(1f);
    }

    void Start()
    {
        InitializeBulletPool();
    }

    void OnDestroy()
    {
        StopAllCoroutines();
        
        if (bulletPool != null)
        {
            for (int i = 0; i < poolSize; i++)
            {
                if (bulletPool[i] != null)
                {
                    Destroy(bulletPool[i]);
                }
            }
        }
        
        if (Instance == this)
        {
            Instance = null;
        }
    }

    void InitializeBulletPool()
    {
        // The pool never grows: with maxBulletsOnScreen 20, a 21st simultaneous bullet is simply
        // not spawned. A missing prefab logs and stops early, leaving null slots that every loop
        // skips.
        poolSize = maxBulletsOnScreen;
        bulletPool = new GameObject[poolSize];
        bulletActiveStates = new bool[poolSize];
        
        for (int i = 0; i < poolSize; i++)
        {
            if (normalBulletPrefab != null)
            {
                GameObject bullet = Instantiate(normalBulletPrefab, transform);
                bullet.SetActive(false);
                
                BlBullet bulletScript = bullet.GetComponent<BlBullet>();
                if (bulletScript == null)
                {
                    bulletScript = bullet.AddComponent<BlBullet>();
                }
                
                bulletScript.damage = 1;
                bulletScript.speed = bulletSpeed;
                
                bulletPool[i] = bullet;
                bulletActiveStates[i] = false;
            }
            else
            {
                Debug.LogError("子弹预制体为空！");
                return;
            }
        }
    }

    public void StartShooting()
    {
        if (!isShooting)
        {
            isShooting = true;
            shootCoroutine = StartCoroutine(ShootRoutine());
        }
    }
    
    public void StopShooting()
    {
        if (isShooting && shootCoroutine != null)
        {
            StopCoroutine(shootCoroutine);
            isShooting = false;
        }
    }

    IEnumerator ShootRoutine()
    {
        // Fires first and then waits, so each start or restart shoots at once. shootWaitTime is
        // read on every pass, so a new interval applies after the current wait unless the routine
        // is restarted.
        while (isShooting)
        {
            ShootBullet();
            yield return shootWaitTime;
        }
    }

    void ShootBullet()
    {
        // With no game manager or player there is no origin, so the shot is skipped but the loop
        // keeps running.
        if (BlGameManager.Instance == null || BlGameManager.Instance.playerController == null)
        {
            return;
        }
        
        Vector3 shootPosition = BlGameManager.Instance.playerController.transform.position + 
                              new Vector3(0, shootPositionOffsetY, 0);
        
        // Double mode places two bullets doubleBulletOffset to each side, so with 0.3 they are 0.6
        // units apart. If only one slot is free, the second spawn finds none and is dropped.
        if (hasDoubleBullet)
        {
            SpawnBullet(shootPosition + new Vector3(-doubleBulletOffset, 0, 0));
            SpawnBullet(shootPosition + new Vector3(doubleBulletOffset, 0, 0));
        }
        else
        {
            SpawnBullet(shootPosition);
        }
    }

    /// <summary>
    /// Round-robin search from nextPoolIndex. Example: poolSize 20, nextPoolIndex 18, slots 18 and
    /// 19 in flight: i=2 gives index 0, which is returned, and nextPoolIndex becomes 1. Returns
    /// null when every slot is busy or poolSize is 0.
    /// </summary>
    GameObject GetBulletFromPool()
    {
        for (int i = 0; i < poolSize; i++)
        {
            int index = (nextPoolIndex + i) % poolSize;
            
            if (bulletPool[index] != null && !bulletActiveStates[index])
            {
                nextPoolIndex = (index + 1) % poolSize;
                return bulletPool[index];
            }
        }
        
        return null;
    }

    void SpawnBullet(Vector3 position)
    {
        GameObject bullet = GetBulletFromPool();
        
        if (bullet == null)
        {
            return;
        }

        for (int i = 0; i < poolSize; i++)
        {
            if (bulletPool[i] == bullet)
            {
                bulletActiveStates[i] = true;
                break;
            }
        }

        bullet.transform.position = position;
        // Activation runs the bullet's OnEnable, which rebuilds its collider. ResetBullet must
        // come after it, because ResetBullet only starts the lifetime coroutine on an active
        // object.
        bullet.SetActive(true);
        
        BlBullet bulletScript = bullet.GetComponent<BlBullet>();
        if (bulletScript != null)
        {
            // Damage and tint are set only at spawn, so bullets already in flight keep their
            // values when the laser effect ends.
            bulletScript.damage = hasLaserBullet ? 2 : 1;
            bulletScript.speed = bulletSpeed;
            
            SpriteRenderer spriteRenderer = bullet.GetComponent<SpriteRenderer>();
            if (spriteRenderer != null)
            {
                spriteRenderer.color = hasLaserBullet ? Color.red : Color.white;
            }
            
            bulletScript.ResetBullet();
            bulletScript.ForceInitializeCollider();
        }
        else
        {
            Debug.LogError("子弹 " + bullet.name + " 没有 BlBullet 组件！");
        }
    }

    public void ReturnBulletToPool(GameObject bullet)
    {
        if (bullet == null)
        {
            return;
        }
        
        // Objects not in the pool are ignored and stay active. A bullet returned twice is simply
        // marked free and deactivated again.
        for (int i = 0; i < poolSize; i++)
        {
            if (bulletPool[i] == bullet)
            {
                bulletActiveStates[i] = false;
                bullet.SetActive(false);
                break;
            }
        }
    }

    public void EnableDoubleBullet(float duration)
    {
        // StartCoroutine cannot run on an inactive object, so the pickup is ignored while this
        // manager is inactive.
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        // Restarting the timer means a repeat pickup resets the remaining time instead of adding
        // to it. A 10-second effect picked up again after 7 seconds with 10 ends 17 seconds after
        // the first pickup.
        if (doubleBulletCoroutine != null)
        {
            StopCoroutine(doubleBulletCoroutine);
        }
        
        hasDoubleBullet = true;
        doubleBulletCoroutine = StartCoroutine(DisableDoubleBulletAfterDelay(duration));
    }

    public void EnableSpeedBullet(float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        if (speedBulletCoroutine != null)
        {
            StopCoroutine(speedBulletCoroutine);
        }
        
        hasSpeedBullet = true;
        currentShootInterval = speedBoostInterval;
        shootWaitTime = new WaitForSeconds(currentShootInterval);
        
        // Restarting the loop applies the shorter interval at once and also fires one shot
        // immediately.
        if (isShooting && shootCoroutine != null)
        {
            StopCoroutine(shootCoroutine);
            shootCoroutine = StartCoroutine(ShootRoutine());
        }
        
        speedBulletCoroutine = StartCoroutine(DisableSpeedBulletAfterDelay(duration));
    }

    public void EnableLaserBullet(float duration)
    {
        if (!gameObject.activeInHierarchy)
        {
            return;
        }
        
        if (laserBulletCoroutine != null)
        {
            StopCoroutine(laserBulletCoroutine);
        }
        
        hasLaserBullet = true;
        laserBulletCoroutine = StartCoroutine(DisableLaserBulletAfterDelay(duration));
    }

    IEnumerator DisableDoubleBulletAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        hasDoubleBullet = false;
    }

    IEnumerator DisableSpeedBulletAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        hasSpeedBullet = false;
        currentShootInterval = normalShootInterval;
        shootWaitTime = new WaitForSeconds(currentShootInterval);
        
        // Restarts the loop so the normal interval applies at once; this also fires a shot.
        if (isShooting && shootCoroutine != null)
        {
            StopCoroutine(shootCoroutine);
            shootCoroutine = StartCoroutine(ShootRoutine());
        }
    }

    IEnumerator DisableLaserBulletAfterDelay(float delay)
    {
        yield return new WaitForSeconds(delay);
        hasLaserBullet = false;
    }

    public void ResetBullets()
    {
        // Stops the loop first so no bullet is spawned while slots are cleared. Resetting
        // nextPoolIndex makes the next search start at slot 0.
        StopShooting();
        
        for (int i = 0; i < poolSize; i++)
        {
            if (bulletPool[i] != null && bulletActiveStates[i])
            {
                bulletPool[i].SetActive(false);
                bulletActiveStates[i] = false;
            }
        }
        
        nextPoolIndex = 0;
        hasDoubleBullet = false;
        hasSpeedBullet = false;
        hasLaserBullet = false;
        currentShootInterval = normalShootInterval;
        shootWaitTime = new WaitForSeconds(currentShootInterval);
        
        // Stopping the timers keeps an old effect from changing flags or restarting the loop after
        // the reset.
        if (doubleBulletCoroutine != null)
        {
            StopCoroutine(doubleBulletCoroutine);
        }
        if (speedBulletCoroutine != null)
        {
            StopCoroutine(speedBulletCoroutine);
        }
        if (laserBulletCoroutine != null)
        {
            StopCoroutine(laserBulletCoroutine);
        }
    }
}
