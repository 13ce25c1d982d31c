/*
 * Spins the launcher about the z axis at rotationSpeed degrees per second while isRotating is set,
 * and fires a bullet from firePoint in the direction it currently faces. Each shot shows a short
 * muzzle flash that a delayed call hides again. The game manager drives starting, stopping, speed
 * and firing from outside.
 */
using UnityEngine;

public class TcLauncher : MonoBehaviour
{
    [Header("旋转设置")]
    public float rotationSpeed = 30f;
    public bool isRotating = false;
    
    [Header("射击设置")]
    public GameObject bulletPrefab;
    public Transform firePoint;
    public Transform bulletParent;
    public float bulletSpeed = 10f;
    
    [Header("视觉效果")]
    public GameObject muzzleFlash;
    public float muzzleFlashDuration = 0.1f;
    
    private void Update()
    {
        HandleRotation();
    }
    
    private void HandleRotation()
    {
        if (isRotating)
        {
            transform.Rotate(0, 0, rotationSpeed * Time.deltaTime);
        }
    }
    
    public void StartRotation()
    {
        isRotating = true;
    }
    
    public void StopRotation()
    {
        isRotating = false;
    }
    
    public void SetRotationSpeed(float speed)
    {
        rotationSpeed = speed;
    }
    
    public void FireBullet()
    {
        if (bulletPrefab == null || firePoint == null)
        {
            Debug.LogWarning("子弹预制体或发射点未设置！");
            return;
        }
        
        GameObject bullet = Instantiate(bulletPrefab, firePoint.position, firePoint.rotation);
        
        if (bulletParent != null)
        {
            bullet.transform.SetParent(bulletParent);
        }
        
        TcBullet bulletScript = bullet.GetComponent<TcBullet>();
        if (bulletScript != null)
        {
            // firePoint.up is the muzzle's local up in world space, so the bullet leaves along the
            // angle the launcher has turned to. A bullet without TcBullet gets the same velocity
            // on its Rigidbody2D instead.
            Vector2 fireDirection = firePoint.up;
            bulletScript.Initialize(fireDirection, bulletSpeed);
        }
        else
        {
            Rigidbody2D bulletRb = bullet.GetComponent<Rigidbody2D>();
            if (bulletRb != null)
            {
                bulletRb.linearVelocity = firePoint.up * bulletSpeed;
            }
        }
        
        PlayMuzzleFlash();
    }
    
    private void PlayMuzzleFlash()
    {
        if (muzzleFlash != null)
        {
            muzzleFlash.SetActive(true);
            // Each shot queues its own hide by name, so the earliest pending hide switches the
            // flash off. ResetLauncher and OnDestroy cancel all pending hides.
            Invoke("HideMuzzleFlash", muzzleFlashDuration);
        }
    }
    
    private void HideMuzzleFlash()
    {
        if (muzzleFlash != null)
        {
            muzzleFlash.SetActive(false);
        }
    }
    
    public void ResetLauncher()
    {
        StopRotation();
        // Restores the unrotated pose, and rotation stays stopped until StartRotation is called.
        transform.rotation = Quaternion.identity;
        
        if (muzzleFlash != null)
        {
            muzzleFlash.SetActive(false);
        }
        
        CancelInvoke();
    }
    
    private void OnDestroy()
    {
        CancelInvoke();
    }
}
