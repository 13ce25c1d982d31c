/*
 * Swims the fish sideways at swimSpeed in the given direction and destroys it once it passes
 * despawnX on either side.
 */
using UnityEngine;

/// <summary>
/// 敌方鱼：从屏幕一侧横向游到另一侧，游出画面后销毁。等级越高体型越大，玩家只能吃等级不高于自己的鱼。
/// </summary>
public class dyEnemyFish : MonoBehaviour
{
    public int fishLevel = 1;           // 鱼的等级
    public float swimSpeed = 2f;        // 游动速度
    public float direction = 1f;        // 1 向右游，-1 向左游
    public float despawnX = 11f;        // 超出此横坐标即销毁

    void Start()
    {
        // 体型随等级变大，并朝游动方向
        float size = 0.5f + 0.25f * fishLevel;
        // Start runs after the spawner has set fishLevel and direction. Level 1 gives size 0.75
        // and level 5 gives 1.75, and direction -1 mirrors x so the fish faces left.
        transform.localScale = new Vector3(size * direction, size, 1f);
    }

    void Update()
    {
        transform.position += Vector3.right * direction * swimSpeed * Time.deltaTime;
        if (Mathf.Abs(transform.position.x) > despawnX)
        {
            Destroy(gameObject);
        }
    }
}
