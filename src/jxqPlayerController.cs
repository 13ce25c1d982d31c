/*
 * Moves the car every frame along dir while isRunning is set and the manager reports Playing and
 * not game over. A click that does not land on UI swaps dir between left and forward and turns the
 * model to face the new heading.
 */
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// 小车控制 - 游戏中沿 dir 匀速行驶，点击屏幕在左(-x)和前(+z)两个方向之间转向
/// </summary>
public class jxqPlayerController : MonoBehaviour
{
    public jxqGameManager gameManager;

    [Tooltip("行驶速度（每秒格数）")]
    public float movingSpeed = 3f;

    [HideInInspector] public bool isRunning = false;        // 是否在行驶
    [HideInInspector] public Vector3 dir = Vector3.left;    // 当前方向：Vector3.left 或 Vector3.forward

    void Update()
    {
        if (!isRunning || gameManager.GameState != global::GameState.Playing || gameManager.gameOver)
            return;

        // 点击屏幕转向；点在UI上（按钮等）不算
        if (Input.GetMouseButtonDown(0) && !(EventSystem.current != null && EventSystem.current.IsPointerOverGameObject()))
        {
            dir = dir == Vector3.left ? Vector3.forward : Vector3.left;
            transform.rotation = Quaternion.LookRotation(dir);
        }

        // Multiplying by deltaTime turns movingSpeed into a per-second rate: at 3 and 60 fps, each
        // frame moves 0.05 units.
        transform.position += dir * movingSpeed * Time.deltaTime;
    }
}
