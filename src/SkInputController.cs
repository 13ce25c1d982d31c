/*
 * Polls the arrow keys each frame and, only while SkGameManager reports Playing, steps
 * SkAnimalPatternManager forward or back. Missing references are looked up in Start; if either is
 * still missing, input does nothing.
 */
using UnityEngine;

/// <summary>
/// SkInputController - 键盘输入
/// 游戏中按上方向键切换到下一个图案，下方向键切换到上一个图案
/// </summary>
public class SkInputController : MonoBehaviour
{
    [Header("组件引用")]
    public SkGameManager gameManager;
    public SkAnimalPatternManager patternManager;

    private void Start()
    {
        if (gameManager == null)
            gameManager = FindObjectOfType<SkGameManager>();
        if (patternManager == null)
            patternManager = FindObjectOfType<SkAnimalPatternManager>();
    }

    private void Update()
    {
        if (gameManager == null || patternManager == null) return;
        if (gameManager.GetCurrentState() != SkGameManager.GameState.Playing) return;

        // Because of the else-if, only Up acts when both keys go down in the same frame.
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            patternManager.NextPattern();
        }
        else if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            patternManager.PreviousPattern();
        }
    }
}
