/*
 * Keeps the camera over the player in x and y while leaving its own z unchanged. SetTarget snaps
 * there after a level loads. LateUpdate then eases toward the player each frame, after the player
 * has moved in Update.
 */
using UnityEngine;

/// <summary>
/// 相机跟随玩家（位置）；旋转由 lanbevelGameManager.FlipGravity 设置
/// </summary>
public class lanbevelCameraController : MonoBehaviour
{
    public GameObject playerTarget;     // 跟随目标

    [Tooltip("跟随的平滑速度")]
    public float followSpeed = 5f;

    // 关卡加载后对准新玩家，立即到位
    public void SetTarget(lanbevelGameManager manager)
    {
        playerTarget = manager.player.gameObject;
        Vector3 p = playerTarget.transform.position;
        transform.position = new Vector3(p.x, p.y, transform.position.z);
    }

    private void LateUpdate()
    {
        if (playerTarget == null)
            return;
        Vector3 p = playerTarget.transform.position;
        transform.position = Vector3.Lerp(transform.position, new Vector3(p.x, p.y, transform.position.z), followSpeed * Time.deltaTime);
    }
}
