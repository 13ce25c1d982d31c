/*
 * Spins a turntable at a set speed and spawns targets evenly around its rim, keeping a list of the
 * targets it created. The game manager starts a level with a count and speed, and ends it with
 * eldavioStopLevel, which stops the spin and destroys any targets left. Each target follows the
 * turntable through its own Update and reports its removal through eldavioOnTargetDestroyed, so
 * the list tracks live targets. Awake prepares a trigger collider, a kinematic body and a parent
 * object for spawned targets.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 转盘控制器
/// 负责转盘旋转、物体生成和管理
/// </summary>
public class eldavio1TurntableController : MonoBehaviour
{
    [Header("转盘设置")]
    [SerializeField] private Transform eldavioTurntableTransform;       // 转盘变换组件
    /// <summary>
    /// Used both for target placement and as the circle collider's radius, in the turntable's local
    /// units.
    /// </summary>
    [SerializeField] private float eldavioRadius = 3f;                   // 生成半径（距离转盘中心的距离）

    [Header("物体预制体")]
    [SerializeField] private List<GameObject> eldavioTargetPrefabs = new List<GameObject>(); // 待生成的物体预制体列表

    [Header("物体父级")]
    [SerializeField] private Transform eldavioTargetParent;             // 物体的父级容器（可选）

    // 私有变量
    private List<GameObject> eldavioSpawnedTargets = new List<GameObject>(); // 已生成的物体列表
    /// <summary>
    /// Degrees per second, set by eldavioStartLevel and zeroed on stop.
    /// </summary>
    private float eldavioCurrentRotationSpeed;                          // 当前转速
    private bool eldavioIsRotating;                                     // 是否正在旋转

    /// <summary>
    /// 初始化转盘
    /// </summary>
    private void Awake()
    {
        // 如果没有指定转盘变换，使用自身变换
        if (eldavioTurntableTransform == null)
        {
            eldavioTurntableTransform = transform;
        }

        // 确保转盘有碰撞体和刚体（用于子弹击中检测）
        eldavioEnsureTurntableCollider();

        // 如果没有指定父级，创建一个空GameObject作为父级
        if (eldavioTargetParent == null)
        {
            // The created parent is a child of this object, so it is destroyed along with it.
            GameObject parent = new GameObject("eldavioTargetParent");
            parent.transform.SetParent(transform);
            eldavioTargetParent = parent.transform;
        }
    }

    /// <summary>
    /// 确保转盘有碰撞体和刚体组件
    /// </summary>
    private void eldavioEnsureTurntableCollider()
    {
        GameObject turntableObj = eldavioTurntableTransform.gameObject;

        // 确保有碰撞体（如果没有，添加一个圆形碰撞体，设置为触发器以便检测子弹碰撞）
        Collider2D collider = turntableObj.GetComponent<Collider2D>();
        if (collider == null)
        {
            CircleCollider2D circleCollider = turntableObj.AddComponent<CircleCollider2D>();
            circleCollider.isTrigger = true; // 设置为触发器，用于检测子弹碰撞但不影响物理
            circleCollider.radius = eldavioRadius; // 碰撞体半径设置为生成半径
        }
        else
        {
            // 如果碰撞体已存在，确保是触发器
            collider.isTrigger = true;
            // Other collider shapes are kept and only made triggers; their size stays as set.
            CircleCollider2D circleCollider = collider as CircleCollider2D;
            if (circleCollider != null)
            {
                circleCollider.radius = eldavioRadius;
            }
        }

        // 确保有刚体（设置为运动学刚体，不受物理影响但可以被检测碰撞）
        Rigidbody2D rb = turntableObj.GetComponent<Rigidbody2D>();
        if (rb == null)
        {
            rb = turntableObj.AddComponent<Rigidbody2D>();
            rb.bodyType = RigidbodyType2D.Kinematic; // 运动学刚体，不受物理影响
            rb.useFullKinematicContacts = false;
        }
    }

    /// <summary>
    /// 更新转盘旋转
    /// </summary>
    private void Update()
    {
        // A positive speed turns counterclockwise around z; at level 1 the manager passes 30
        // degrees per second.
        if (eldavioIsRotating && eldavioTurntableTransform != null)
        {
            // 旋转转盘（逆时针为正）
            eldavioTurntableTransform.Rotate(0, 0, eldavioCurrentRotationSpeed * Time.deltaTime);

            // 物体位置由它们自己的Update方法更新
        }
    }

    /// <summary>
    /// 当物体被禁用时停止旋转
    /// </summary>
    private void OnDisable()
    {
        // Stopping here also destroys the spawned targets whenever the turntable is disabled.
        eldavioStopLevel();
    }

    /// <summary>
    /// 开始关卡：生成物体并开始旋转
    /// </summary>
    /// <param name="targetCount">物体数量</param>
    /// <param name="rotationSpeed">旋转速度（度/秒）</param>
    public void eldavioStartLevel(int targetCount, float rotationSpeed)
    {
        // 清除之前的物体
        eldavioClearAllTargets();

        // 设置旋转速度
        eldavioCurrentRotationSpeed = rotationSpeed;

        // 开始旋转
        eldavioIsRotating = true;

        // 生成物体
        eldavioSpawnTargets(targetCount);
    }

    /// <summary>
    /// 停止关卡：停止旋转并清除所有物体
    /// </summary>
    public void eldavioStopLevel()
    {
        eldavioIsRotating = false;
        eldavioCurrentRotationSpeed = 0f;
        // The game manager calls this on win, on fail and on every stop, so it often runs with an
        // empty list.
        eldavioClearAllTargets();
    }

    /// <summary>
    /// 生成物体在转盘边缘
    /// </summary>
    /// <param name="count">生成数量</param>
    private void eldavioSpawnTargets(int count)
    {
        if (eldavioTargetPrefabs == null || eldavioTargetPrefabs.Count == 0)
        {
            // With no prefabs, nothing is spawned and only this warning reports it.
            Debug.LogWarning("eldavio1TurntableController: 未配置物体预制体！");
            return;
        }

        // 计算每个物体之间的角度间隔（均匀分布在360度）
        var angleStep = 360f / count;

        // For example, count 4 gives an angleStep of 90 and angles 0, 90, 180 and 270; count 0
        // skips the loop.
        for (var i = 0; i < count; i++)
        {
            // 计算角度（相对于转盘）
            var angle = i * angleStep;
            
            // 转换为弧度
            var angleRad = angle * Mathf.Deg2Rad;

            // 计算相对于转盘的位置（局部空间）
            var localOffset = new Vector3(
                Mathf.Cos(angleRad) * eldavioRadius,
                Mathf.Sin(angleRad) * eldavioRadius,
                0
            );

            // 转换为世界空间位置（初始生成时的世界位置）
            Vector3 spawnPosition = eldavioTurntableTransform.TransformPoint(localOffset);

            // 随机选择一个预制体
            GameObject prefab = eldavioTargetPrefabs[Random.Range(0, eldavioTargetPrefabs.Count)];

            // 生成物体（临时放在世界位置，之后会由sqs1Target脚本接管跟随）
            GameObject target = Instantiate(prefab, spawnPosition, Quaternion.identity, eldavioTargetParent);

            // 确保物体始终朝向圆心（指向转盘中心）
            Vector3 directionToCenter = (eldavioTurntableTransform.position - spawnPosition).normalized;
            float angleToCenter = Mathf.Atan2(directionToCenter.y, directionToCenter.x) * Mathf.Rad2Deg + 90f;
            // This applies the same facing rule as eldavio1Target.Update at once, so the first frame
            // is already correct.
            target.transform.rotation = Quaternion.Euler(0, 0, angleToCenter);

            // 记录已生成的物体
            eldavioSpawnedTargets.Add(target);

            // 添加物体脚本组件（如果需要跟随转盘）
            eldavio1Target targetScript = target.GetComponent<eldavio1Target>();
            // Prefabs without the target script get one added, so they still follow the turntable.
            if (targetScript == null)
            {
                targetScript = target.AddComponent<eldavio1Target>();
            }
            // The angle is passed in degrees, the same value used for the spawn offset, so the
            // target's Update computes the same spot on the turntable.
            targetScript.eldavioSetTurntable(this, eldavioTurntableTransform, eldavioRadius, angle);
        }
    }

    /// <summary>
    /// 清除所有已生成的物体
    /// </summary>
    private void eldavioClearAllTargets()
    {
        // Walks the list backwards; entries already destroyed compare equal to null and are
        // skipped.
        for (var i = eldavioSpawnedTargets.Count - 1; i >= 0; i--)
        {
            if (eldavioSpawnedTargets[i] != null)
            {
                // Destroy is deferred to the end of the frame; each target's OnDisable then
                // reports to eldavioOnTargetDestroyed, which finds the list already cleared below.
                Destroy(eldavioSpawnedTargets[i]);
            }
        }
        eldavioSpawnedTargets.Clear();
    }

    /// <summary>
    /// 从列表中移除已销毁的物体（由sqs1Target调用）
    /// </summary>
    /// <param name="target">被销毁的物体</param>
    public void eldavioOnTargetDestroyed(GameObject target)
    {
        // Nothing happens for objects not in the list, such as a repeated report.
        if (eldavioSpawnedTargets.Contains(target))
        {
            eldavioSpawnedTargets.Remove(target);
        }
    }
}
