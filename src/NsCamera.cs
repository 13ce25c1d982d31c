/*
 * Sets the attached camera's orthographic size once at start. Then, on every frame where the game
 * is Playing (or no game manager was found) and a Player-tagged object exists, it clamps the
 * camera's y between bottomBoundary and topBoundary; it never moves the camera toward anything.
 */
using UnityEngine;

public class NsCamera : MonoBehaviour
{
    [Header("边界设置")]
    public float topBoundary = 5f; // 顶部边界
    public float bottomBoundary = -5f; // 底部边界
    
    [Header("视野设置")]
    public float cameraSize = 5f; // 摄像机大小
    
    private Camera cam;
    private NsGameManager gameManager;

    void Start()
    {
        // 获取摄像机组件
        cam = GetComponent<Camera>();
        // The game manager is cached once here. If it is null at this point, Update treats the
        // game as always playing.
        gameManager = NsGameManager.Instance;
        
        // 设置摄像机的正交大小
        if (cam != null)
        {
            cam.orthographicSize = cameraSize;
        }
    }

    void Update()
    {
        // 只在游戏进行时限制摄像机边界
        if (gameManager != null && gameManager.CurrentState != NsGameManager.GameState.Playing)
        {
            return;
        }
        
        // 确保只有在找到玩家时才处理屏幕边界
        var player = GameObject.FindGameObjectWithTag("Player");
        if (player == null)
        {
            return;
        }
        
        // 限制摄像机在上下边界内（使用锁定模式，移动正好达到边界就停止）
        ClampCameraPosition();
    }

    private void ClampCameraPosition()
    {
        Vector3 cameraPos = transform.position;
        
        // 限制摄像机不能超出上下边界
        cameraPos.y = Mathf.Clamp(cameraPos.y, bottomBoundary, topBoundary);
        
        transform.position = cameraPos;
    }
    
    /// <summary>
    /// 重置摄像机位置
    /// </summary>
    public void ResetCamera()
    {
        // Both x and y go to 0, while z is kept so the camera stays at its depth.
        transform.position = new Vector3(0, 0, transform.position.z);
    }
}
