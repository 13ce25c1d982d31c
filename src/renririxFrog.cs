/*
 * Spins the frog at a steady rate every frame. On a left click that is not over UI, it spawns a
 * tongue prefab either at the mouth point or at an offset turned with the frog. It then hands the
 * tongue its speed, range, start point and the frog's up direction, and plays the shoot sound.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 青蛙控制器 - 负责青蛙的旋转和舌头发射
/// </summary>
public class renririxFrog : MonoBehaviour
{
    [Header("旋转设置")]
    [Tooltip("青蛙旋转速度(度/秒)")]
    public float rotationSpeed = 90f;
    
    [Header("舌头设置")]
    [Tooltip("舌头预制体")]
    public GameObject tonguePrefab;
    [Tooltip("舌头发射位置偏移(当未设置出生点时使用)")]
    public Vector3 tongueOffset = new Vector3(0.5f, 0f, 0f);
    [Tooltip("舌头发射速度")]
    public float tongueSpeed = 10f;
    [Tooltip("舌头最大距离")]
    public float tongueMaxDistance = 5f;
    [Tooltip("舌头出生点(青蛙嘴边的Transform，如果不设置则使用偏移量)")]
    public Transform tongueSpawnPoint;
    
    private bool canShoot = true;
    
    private void Update()
    {
        // Rotation is frame-rate independent: at 90 degrees per second and 60 fps, each frame
        // turns 1.5 degrees, and a negative speed turns clockwise.
        RotateFrog();
        
        // 检测鼠标左键点击(点在UI上的不算)
        if (Input.GetMouseButtonDown(0) && canShoot && !EventSystem.current.IsPointerOverGameObject())
        {
            // The click test needs an EventSystem in the scene, because EventSystem.current is
            // dereferenced directly.
            ShootTongue();
        }
    }
    
    /// <summary>
    /// 青蛙旋转(沿Z轴)
    /// </summary>
    private void RotateFrog()
    {
        transform.Rotate(0f, 0f, rotationSpeed * Time.deltaTime);
    }
    
    /// <summary>
    /// 发射舌头
    /// </summary>
    private void ShootTongue()
    {
        if (tonguePrefab == null)
        {
            return;
        }
        
        // 优先使用SpawnPoint作为舌头的出生位置
        Vector3 spawnPosition;
        // With no spawn point, tongueOffset is turned by the frog's rotation, so (0.5, 0, 0) at a
        // 90-degree Z rotation lands 0.5 units along world up from the frog.
        if (tongueSpawnPoint != null)
        {
            spawnPosition = tongueSpawnPoint.position;
        }
        else
        {
            // 否则计算舌头发射位置(青蛙前方)
            spawnPosition = transform.position + transform.rotation * tongueOffset;
        }
        
        // 使用青蛙的rotation，这样舌头方向与青蛙朝向完全一致
        Quaternion tongueRotation = transform.rotation;
        
        // 计算舌头的发射方向(青蛙的up方向就是前方)
        Vector3 shootDirection = transform.up;
        
        // 实例化舌头
        GameObject tongueObj = Instantiate(tonguePrefab, spawnPosition, tongueRotation);
        renririxTongue tongue = tongueObj.GetComponent<renririxTongue>();
        
        // A prefab without renririxTongue still spawns but is never initialized.
        if (tongue != null)
        {
            // The tongue is told to travel along the frog's local up axis, not along the offset
            // direction.
            tongue.Initialize(tongueSpeed, tongueMaxDistance, spawnPosition, shootDirection);
        }
        
        // 播放发射音效
        if (renririxAudioManager.Instance != null)
        {
            // The sound plays whether or not the spawned object carried renririxTongue.
            renririxAudioManager.Instance.PlayShootSound();
        }
    }
    
    private void OnDisable()
    {
        StopAllCoroutines();
    }
}
