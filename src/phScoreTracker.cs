/*
 * The score is the largest x offset the bike has reached from its position at Start. Update only
 * ever raises maxDistance, so moving backward never lowers it, and ResetScore returns it to zero.
 */
using UnityEngine;

/// <summary>
/// 记录车从起点向前走过的最远距离（分数）
/// </summary>
public class phScoreTracker : MonoBehaviour
{
    public static phScoreTracker instance;

    [SerializeField] private Transform bike;    // 车（默认找 Player 标签）

    private float startX;
    private float maxDistance;

    private void Awake()
    {
        instance = this;
    }

    private void Start()
    {
        if (bike == null)
        {
            GameObject player = GameObject.FindWithTag("Player");
            if (player != null) bike = player.transform;
        }
        if (bike != null)
            startX = bike.position.x;
    }

    private void Update()
    {
        // For example, with startX 5 and the bike at 3, the offset is -2, and Max with 0 keeps 0.
        if (bike != null)
            maxDistance = Mathf.Max(maxDistance, bike.position.x - startX);
    }

    public void ResetScore()
    {
        maxDistance = 0f;
    }

    public float GetMaxDistance()
    {
        return maxDistance;
    }
}
