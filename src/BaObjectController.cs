using UnityEngine;

/// <summary>
/// 待落下的楼层方块: 在塔顶上方左右摆动, 按下落键(空格)或下落按钮后竖直落下。
/// Lands on the tower when its centre is within half a block of the top block's centre; otherwise it falls past
/// and the game is over.
/// </summary>
public class BaObjectController : MonoBehaviour
{
    [Header("移动设置")]
    public float swingRange = 2.5f;  // 摆动幅度
    public float swingSpeed = 2f;    // 摆动角速度(弧度/秒)
    public float fallSpeed = 10f;    // 下落速度
    public float blockWidth = 2f;
    public float blockHeight = 1f;

    private Transform topBlock;      // 当前塔顶
    private float speedScale = 1f;
    private float swingTime;
    private bool dropping;
    private bool missed;

    /// <summary>开始在塔顶上方摆动, 从左端出发</summary>
    public void Init(Transform top, float speed)
    {
        topBlock = top;
        speedScale = speed;
    }

    private void Update()
    {
        Vector3 pos = transform.position;
        if (!dropping)
        {
            swingTime += Time.deltaTime * speedScale;
            pos.x = topBlock.position.x - swingRange * Mathf.Cos(swingTime * swingSpeed);
            transform.position = pos;
            if (Input.GetKeyDown(KeyCode.Space)) SimulateDropInput();
            return;
        }

        pos.y -= fallSpeed * Time.deltaTime;
        float topY = topBlock.position.y + blockHeight;
        if (!missed && pos.y <= topY)
        {
            if (Mathf.Abs(pos.x - topBlock.position.x) <= blockWidth / 2f)
            {
                // 叠上塔顶: 成为新的塔顶, 不再受控
                transform.position = new Vector3(pos.x, topY, pos.z);
                Destroy(this);
                BaGameManager.Instance.OnBlockLanded(this, true);
                return;
            }
            missed = true;
            BaGameManager.Instance.OnBlockLanded(this, false);
            Destroy(gameObject, 1f);
        }
        transform.position = pos;
    }

    /// <summary>下落(按钮模拟下落键); 已在下落时无效</summary>
    public void SimulateDropInput()
    {
        if (dropping) return;
        dropping = true;
        if (BaUIManager.Instance != null) BaUIManager.Instance.PlayDropSound();
    }
}
