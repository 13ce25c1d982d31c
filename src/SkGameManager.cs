/*
 * Tracks the game state and the selected movement mode, and applies both to SkAnimalController.
 * The controller is disabled outside play so its updates stop. StartGame and ReturnToStart reset
 * the controller's position before enabling or disabling it, so movement always begins from the
 * merged centre. The selected mode survives a return to the menu and is passed on again at each
 * StartGame.
 */
using UnityEngine;

/// <summary>
/// SkGameManager - 颜色重叠游戏管理器
/// 
/// 管理游戏状态（开始界面、游戏中、暂停）和移动模式（自动、手动），
/// 并把模式交给SkAnimalController。The figures move only while Playing; the start menu shows
/// them merged at the centre.
/// </summary>
public class SkGameManager : MonoBehaviour
{
    public enum MovementMode
    {
        Auto,       // 自动分开、靠拢
        Manual      // 点击屏幕左右两侧控制
    }

    public enum GameState
    {
        StartMenu,  // 开始界面
        Playing,    // 游戏中
        Paused      // 暂停
    }

    [Header("组件引用")]
    public SkAnimalController animalController;

    [Header("初始设置")]
    public MovementMode defaultMode = MovementMode.Auto;

    private GameState currentState = GameState.StartMenu;
    private MovementMode currentMode;

    private void Start()
    {
        if (animalController == null)
        {
            // Falls back to a scene search; if none is found, every later controller call is
            // skipped.
            animalController = FindObjectOfType<SkAnimalController>();
        }

        currentMode = defaultMode;
        // 开始界面时动物不移动
        if (animalController != null)
        {
            animalController.enabled = false;
        }
    }

    public GameState GetCurrentState()
    {
        return currentState;
    }

    public MovementMode GetCurrentMode()
    {
        return currentMode;
    }

    /// <summary>
    /// 开始游戏：动物从中心按当前模式开始移动
    /// </summary>
    public void StartGame()
    {
        currentState = GameState.Playing;
        if (animalController != null)
        {
            // Resetting before enabling means the first update already starts from the centre.
            animalController.ResetPosition();
            animalController.SetMovementMode(currentMode);
            animalController.enabled = true;
        }
        Debug.Log($"SkGameManager: 游戏开始，模式：{currentMode}");
    }

    /// <summary>
    /// 切换移动模式
    /// </summary>
    public void SetMovementMode(MovementMode mode)
    {
        // The mode is stored and sent straight away, even while the controller is disabled at the
        // menu.
        currentMode = mode;
        if (animalController != null)
        {
            animalController.SetMovementMode(mode);
        }
    }

    /// <summary>
    /// 返回开始界面：动物回到中心重叠并停止
    /// </summary>
    public void ReturnToStart()
    {
        currentState = GameState.StartMenu;
        if (animalController != null)
        {
            animalController.ResetPosition();
            animalController.enabled = false;
        }
    }
}
