/*
 * Moves the camera along with the player during play and keeps a recorded starting pose for
 * resets. Start records the pose once, either from the scene transform or by applying preset
 * values, and the reset methods restore it. ForceResetToFixedPosition applies a given pose and
 * applies it again one frame later. While playing, each Update advances along world X or Z at the
 * player's speed.
 */
using UnityEngine;

public class jxqCameraController : MonoBehaviour
{
    public jxqGameManager gameManager;
    public jxqPlayerController playerController;
    
    [Header("Camera Settings")]
    [Tooltip("如果勾选，使用预设的初始位置而不是场景中的位置")]
    public bool usePresetInitialPosition = false;
    [Tooltip("预设的初始位置")]
    public Vector3 presetInitialPosition = new Vector3(0, 10, -10);
    [Tooltip("预设的初始旋转")]
    public Vector3 presetInitialRotation = new Vector3(20, 0, 0);
    
    /// <summary>
    /// Recorded only while initialPositionSet is false. ForceSetInitialPosition clears the flag so
    /// the pose is recorded again.
    /// </summary>
    private Vector3 initialPosition;
    private Quaternion initialRotation;
    private bool initialPositionSet = false;
    
    void Start()
    {
        SetInitialPosition();
    }

    void Update()
    {
        // gameManager and playerController must both be assigned, or this line throws on every
        // frame.
        if (gameManager.GameState == global::GameState.Playing && !gameManager.gameOver && playerController.isRunning)
        {
            // Any direction other than exactly Vector3.left counts as moving along +Z. For
            // example, movingSpeed 5 at 60 fps moves about 0.083 units per frame.
            if (playerController.dir == Vector3.left)
            {
                // 固定高度和旋转，只在x轴上移动
                transform.position += new Vector3(-playerController.movingSpeed * Time.deltaTime, 0, 0);
            }
            else
            {
                // 固定高度和旋转，只在z轴上移动
                transform.position += new Vector3(0, 0, playerController.movingSpeed * Time.deltaTime);
            }
        }
    }
    
    // 设置初始位置
    public void SetInitialPosition()
    {
        // After the first recording, later calls keep that pose even if the transform has since
        // moved.
        if (!initialPositionSet)
        {
            // 如果需要使用预设的初始位置
            if (usePresetInitialPosition)
            {
                initialPosition = presetInitialPosition;
                // The preset rotation is in Euler degrees, so the default (20,0,0) pitches the
                // camera 20 degrees downward around X.
                initialRotation = Quaternion.Euler(presetInitialRotation);
                transform.position = initialPosition;
                transform.rotation = initialRotation;
            }
            else
            {
                // Without the preset, whatever pose the transform has at this moment becomes the
                // reset target.
                initialPosition = transform.position;
                initialRotation = transform.rotation;
            }
            initialPositionSet = true;
        }
    }
    
    // 强制设置初始位置（用于确保在任何情况下都能正确设置）
    public void ForceSetInitialPosition()
    {
        initialPositionSet = false;
        SetInitialPosition();
    }
    
    // 回归初始位置
    public void ResetCamera()
    {
        if (initialPositionSet)
        {
            transform.position = initialPosition;
            transform.rotation = initialRotation;
        }
        else
        {
            // If nothing has been recorded yet, this records a pose (applying the preset if
            // enabled) instead of restoring one.
            SetInitialPosition();
        }
    }
    
    // 强制重置到指定位置（用于确保相机不会使用场景中的位置）
    public void ForceResetToPosition(Vector3 position, Quaternion rotation)
    {
        // Leaves the recorded initial pose unchanged.
        transform.position = position;
        transform.rotation = rotation;
    }
    
    // 获取当前初始位置（用于调试）
    public Vector3 GetInitialPosition()
    {
        return initialPosition;
    }
    
    public Quaternion GetInitialRotation()
    {
        return initialRotation;
    }
    
    // 强制回到已记录的初始位置
    public void ForceResetToInitialPosition()
    {
        // Unlike ResetCamera, does nothing when no pose has been recorded.
        if (initialPositionSet)
        {
            transform.position = initialPosition;
            transform.rotation = initialRotation;
        }
    }
    
    public void ForceResetToFixedPosition(Vector3 position, Quaternion rotation)
    {
        // 立即设置位置和旋转
        transform.position = position;
        transform.rotation = rotation;
        
        // 确保在下一帧也保持正确的位置（使用协程）
        StartCoroutine(EnsurePositionSet(position, rotation));
    }
    
    private System.Collections.IEnumerator EnsurePositionSet(Vector3 targetPosition, Quaternion targetRotation)
    {
        // 等待一帧，确保位置设置生效
        yield return null;
        
        // 再次确保位置正确
        transform.position = targetPosition;
        transform.rotation = targetRotation;
        
        // 再等待一帧
        yield return null;
    }
    
    // 清理资源
    private void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
    }
}
