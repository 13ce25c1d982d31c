/*
 * Animates a tongue that grows from a fixed root along a direction, then shrinks back and destroys
 * itself. Initialize must run first to set the speed, maximum length, root and direction. Update
 * then changes the Y scale and position each frame, while the 2D trigger callback can cut
 * extension short by catching one insect. The caught insect rides the tip during retraction. Once
 * the length reaches zero, the insect is reported to renririxGameManager along with its bomb flag.
 */
using UnityEngine;

/// <summary>
/// 舌头 - 从蛙嘴伸出抓取昆虫
/// </summary>
public class renririxTongue : MonoBehaviour
{
    private float extendSpeed;      // 伸缩速度
    private float maxLength;        // 最大长度
    private float currentLength = 0f;
    /// <summary>
    /// Starts true, so the tongue extends on the first frame; it is only ever set to false, never
    /// back to true.
    /// </summary>
    private bool isExtending = true; // true=伸出 false=收回
    private bool hasHit = false;
    private GameObject caughtInsect;
    private Vector3 tongueRoot;     // 舌头根部位置（蛙嘴）
    private Vector3 extendDirection; // 伸出方向（向下）

    /// <summary>
    /// 初始化 - 设置舌头从蛙嘴向指定方向伸出
    /// </summary>
    public void Initialize(float spd, float maxLen, Vector3 rootPos, Vector3 direction)
    {
        extendSpeed = spd;
        maxLength = maxLen;
        tongueRoot = rootPos;
        extendDirection = direction.normalized;

        // 初始状态：长度为0
        transform.localScale = new Vector3(transform.localScale.x, 0f, transform.localScale.z);
    }

    void Update()
    {
        if (isExtending)
        {
            // 伸出阶段
            currentLength += extendSpeed * Time.deltaTime;

            // 更新舌头长度（Y轴缩放）
            transform.localScale = new Vector3(transform.localScale.x, currentLength, transform.localScale.z);

            // 从根部开始向下延伸
            transform.position = tongueRoot + extendDirection * (currentLength * 0.5f);

            // Length may overshoot maxLength by up to one frame's step before retraction begins.
            if (currentLength >= maxLength)
            {
                isExtending = false; // 改为收回
            }
        }
        else
        {
            // 收回阶段
            currentLength -= extendSpeed * Time.deltaTime;
            // Clamping keeps the final scale and position at the root rather than past it.
            currentLength = Mathf.Max(0, currentLength);

            // 更新舌头长度
            transform.localScale = new Vector3(transform.localScale.x, currentLength, transform.localScale.z);

            // 从根部开始向下延伸
            transform.position = tongueRoot + extendDirection * (currentLength * 0.5f);

            // 如果抓到昆虫，昆虫跟随舌头移动到龙舌兰顶部
            if (caughtInsect != null)
            {
                // 计算当前舌头远端位置
                Vector3 tongueTipPos = tongueRoot + extendDirection * currentLength;
                caughtInsect.transform.position = tongueTipPos;
            }

            if (currentLength <= 0f)
            {
                // 收回完成
                if (hasHit && caughtInsect != null)
                {
                    renririxInsect insect = caughtInsect.GetComponent<renririxInsect>();
                    if (insect != null && renririxGameManager.Instance != null)
                    {
                        renririxGameManager.Instance.CatchInsect(caughtInsect, insect.IsBomb);
                    }
                }

                Destroy(gameObject);
            }
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        // Only the first insect touched while extending counts; later contacts are ignored.
        if (hasHit || !isExtending) return;

        renririxInsect insect = other.GetComponent<renririxInsect>();
        if (insect != null)
        {
            hasHit = true;
            caughtInsect = other.gameObject;
            isExtending = false; // 立即收回
        }
    }
}
