/*
 * Makes the camera trail a target transform at a fixed offset and drops homing missiles near that
 * target until the round ends. Start records the starting pose and derives the offset as target
 * minus camera. It then launches StartAnimation, which starts the MissileSpawner loop. LateUpdate
 * eases the camera toward target position minus offset while gameOver is false. SetGameOver(true)
 * halts every coroutine on this component, including the spawner; restart clears missiles, has
 * PlaneBehaviour reset itself, snaps the camera a frame later and starts spawning again.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraBehaviour : MonoBehaviour
{
    [Header("游戏对象引用")]
    public Transform target;
    public GameObject canvas;
    public GameObject missilePrefab;
    /// <summary>
    /// Read by LateUpdate and MissileSpawner; setting it through SetGameOver(true) also stops all
    /// coroutines here, while a direct assignment only changes the flag.
    /// </summary>
    public bool gameOver;

    [Header("游戏参数")]
    public float speed = 5f;

    // 私有字段
    private Vector3 offSet;
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private Coroutine missileSpawnerCoroutine;
    private PlaneBehaviour planeBehaviour;

    // 预先分配的向量，避免频繁创建
    private Vector3 targetPosition;
    private Vector3 spawnPosition;

    // 预先分配的等待对象
    private WaitForSeconds missileSpawnWait;
    private WaitForSeconds gameOverWait;

    void Start()
    {
        InitializeComponents();
        SaveInitialState();
        CalculateOffset();
        InitializeGame();
    }

    /// <summary>
    /// 初始化组件引用
    /// </summary>
    private void InitializeComponents()
    {
        // 查找飞机控制器
        planeBehaviour = FindObjectOfType<PlaneBehaviour>();

        // 预先分配等待时间对象
        gameOverWait = new WaitForSeconds(0.1f);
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
    /// 计算相机偏移量
    /// </summary>
    private void CalculateOffset()
    {
        if (target != null)
        {
            // Stored as target minus camera, so the camera's goal each frame is target.position -
            // offSet, keeping the target at the displacement it had at startup; it stays zero if
            // no target is assigned.
            offSet = target.position - transform.position;
        }
    }

    /// <summary>
    /// 初始化游戏状态
    /// </summary>
    private void InitializeGame()
    {
        gameOver = false;
        if (canvas != null)
            canvas.SetActive(false);

        StartCoroutine(StartAnimation());
    }

    void LateUpdate()
    {
        // 添加gameOver检查，避免游戏结束后相机跟随飞机
        if (target != null && !gameOver)
        {
            // 复用预分配的向量
            targetPosition = target.position - offSet;
            // The Lerp factor is speed times frame time, e.g. speed 5 at 60 fps closes about 8% of
            // the remaining gap each frame, so the camera lags and settles rather than snapping.
            transform.position = Vector3.Lerp(transform.position, targetPosition, speed * Time.deltaTime);
        }
    }

    /// <summary>
    /// 导弹生成协程
    /// </summary>
    IEnumerator MissileSpawner()
    {
        // The loop spawns on entry and then waits; it ends once gameOver is true at the next
        // check, and SetGameOver(true) also stops it outright through StopAllCoroutines.
        while (!gameOver)
        {
            if (target != null)
            {
                // 计算生成位置
                float targetRotationZ = target.eulerAngles.z;
                // The integer Random.Range excludes its maximum, so while the target's Z rotation
                // is under 180 degrees each axis gets an offset of 8 or 9 units; from 180 upward
                // the bounds switch to negative values.
                int maxOffset = targetRotationZ < 180 ? 10 : -10;
                int minOffset = targetRotationZ < 180 ? 8 : -8;

                // 复用预分配的向量
                spawnPosition.x = target.position.x + Random.Range(minOffset, maxOffset);
                spawnPosition.y = target.position.y + Random.Range(minOffset, maxOffset);
                spawnPosition.z = 0; // 确保Z坐标为0（2D游戏）

                // 实例化导弹
                GameObject missileInstance = Instantiate(missilePrefab, spawnPosition, missilePrefab.transform.rotation);
                // A prefab without MissileBehaviour still spawns but gets no target.
                MissileBehaviour missileBehaviour = missileInstance.GetComponent<MissileBehaviour>();

                if (missileBehaviour != null)
                {
                    missileBehaviour.target = target;
                }
            }

            // 随机等待时间
            float waitTime = Random.Range(3f, 5f);
            // A new WaitForSeconds is built each pass because the delay, drawn from 3 to 5
            // seconds, changes every time.
            missileSpawnWait = new WaitForSeconds(waitTime);
            yield return missileSpawnWait;
        }
    }

    /// <summary>
    /// 启动游戏动画
    /// </summary>
    IEnumerator StartAnimation()
    {
        if (canvas != null)
            canvas.SetActive(false);

        // 直接启动导弹生成器，相机立即跟随
        missileSpawnerCoroutine = StartCoroutine(MissileSpawner());

        // StartCoroutine runs MissileSpawner up to its first yield, so the first missile already
        // exists by this point.
        yield return null;
    }

    /// <summary>
    /// 立即将相机移动到目标位置
    /// </summary>
    private void SnapCameraToTarget()
    {
        if (target != null)
        {
            // 立即设置相机位置到目标位置（加上偏移量）
            targetPosition = target.position - offSet;
            transform.position = targetPosition;

            // 重置相机朝向到初始状态
            transform.rotation = initialRotation;
        }
    }

    /// <summary>
    /// 重新开始游戏
    /// </summary>
    public void restart()
    {
        // Clearing gameOver first lets LateUpdate follow again and keeps MissileSpawner's loop
        // condition true once it restarts at the end.
        SetGameOver(false);

        // 停止导弹生成
        if (missileSpawnerCoroutine != null)
        {
            // Stopped explicitly because SetGameOver(false) stops nothing; without this a second
            // spawner could run beside the new one.
            StopCoroutine(missileSpawnerCoroutine);
            missileSpawnerCoroutine = null;
        }

        // 销毁所有导弹
        DestroyAllMissiles();

        // 重置飞机和相机位置
        ResetPlaneAndCamera();

        // 重新启动游戏
        StartCoroutine(StartAnimation());
    }

    /// <summary>
    /// 销毁场景中所有导弹
    /// </summary>
    private void DestroyAllMissiles()
    {
        // Collects every MissileBehaviour in the scene, not only the ones spawned here.
        MissileBehaviour[] existingMissiles = FindObjectsOfType<MissileBehaviour>();
        for (int i = 0; i < existingMissiles.Length; i++)
        {
            if (existingMissiles[i] != null)
                Destroy(existingMissiles[i].gameObject);
        }
    }

    /// <summary>
    /// 重置飞机和相机
    /// </summary>
    private void ResetPlaneAndCamera()
    {
        // Searches the scene again if the cached controller was not found at Start or has since
        // been destroyed.
        if (planeBehaviour == null)
        {
            planeBehaviour = FindObjectOfType<PlaneBehaviour>();
        }

        // The target is re-picked here because PlaneBehaviour clears it at game over; the offset
        // is then rebuilt against the camera's starting position, using the target's position
        // before ResetGame moves the plane back.
        if (planeBehaviour != null)
        {
            // 确保使用正确的目标引用
            if (planeBehaviour.plane != null)
            {
                target = planeBehaviour.plane;
            }
            else
            {
                // 如果plane为空，使用飞机控制器的transform
                target = planeBehaviour.transform;
            }

            // 重置偏移量
            offSet = target.position - initialPosition;

            // 重置飞机状态
            planeBehaviour.ResetGame();
            // Snapping waits one frame, then places the camera at target minus offset and restores
            // its starting rotation.
            StartCoroutine(SnapCameraNextFrame());
        }
    }

    /// <summary>
    /// 清理资源
    /// </summary>
    void OnDestroy()
    {
        StopAllCoroutines();

        // 清理引用
        target = null;
        planeBehaviour = null;

        // 清理预分配的对象
        missileSpawnWait = null;
        gameOverWait = null;

    }

    /// <summary>
    /// 下一帧执行相机定位
    /// </summary>
    private IEnumerator SnapCameraNextFrame()
    {
        yield return null;
        SnapCameraToTarget();
    }

    /// <summary>
    /// 设置游戏结束状态
    /// </summary>
    public void SetGameOver(bool isGameOver)
    {
        gameOver = isGameOver;

        // Only a true value acts; passing false just clears the flag and leaves coroutines and
        // position alone.
        if (gameOver)
        {
            // 游戏结束时固定相机位置
            FixCameraPosition();
        }
    }

    /// <summary>
    /// 清除跟随目标
    /// </summary>
    public void ClearTarget()
    {
        // With target null, LateUpdate, MissileSpawner and SnapCameraToTarget skip their target
        // work until ResetPlaneAndCamera assigns one again.
        target = null;
    }

    /// <summary>
    /// 固定相机位置（游戏结束时使用）
    /// </summary>
    private void FixCameraPosition()
    {
        // 将相机位置固定到当前位置
        Vector3 fixedPosition = transform.position;
        transform.position = fixedPosition;

        // 停止所有协程
        StopAllCoroutines();
    }
}
