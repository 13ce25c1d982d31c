/*
 * Moves on a grid of 9-unit cells. While idle, Update only reads keys. Otherwise it steps toward
 * targetPos and wins on reaching an end flag cell. On arrival it either ends a fall, restarting if
 * the fall crossed spikes, or ends a sideways step and calls CheckGravity, which may start a fall.
 * Down and Left turn manager.gravityDirection into world vectors, so every input is relative to
 * the rotated screen.
 */
using UnityEngine;

/// <summary>
/// 玩家 - 左右移动一格；改变重力后沿重力滑到下一个方块前停下。
/// 经过终点旗获胜；落入尖刺或掉出地图则重开本关。方向都相对屏幕（相机随重力旋转）。
/// </summary>
public class lanbevelPlayer : MonoBehaviour
{
    public lanbevelGameManager manager;

    [Tooltip("移动速度（世界单位/秒，一格9个单位）")]
    public float speed = 90f;

    [HideInInspector] public bool falling;          // 正在沿重力滑落
    [HideInInspector] public bool moving;           // 正在左右移动一格
    [HideInInspector] public bool fallingInSpikes;  // 这次滑落经过尖刺（由 GetFloor 设置）
    [HideInInspector] public Vector3 targetPos;     // 移动或滑落的目标位置

    private void Update()
    {
        // 键盘：方向键左右移动，WASD 改变重力（S 向下与按钮一样不允许）
        if (!moving && !falling)
        {
            if (Input.GetKeyDown(KeyCode.LeftArrow)) MoveInput("left");
            else if (Input.GetKeyDown(KeyCode.RightArrow)) MoveInput("right");
            else if (Input.GetKeyDown(KeyCode.W)) ChangeGravityInput("up");
            else if (Input.GetKeyDown(KeyCode.A)) ChangeGravityInput("left");
            else if (Input.GetKeyDown(KeyCode.D)) ChangeGravityInput("right");
            // A key press only sets targetPos and a flag, so movement starts on the next frame.
            return;
        }

        transform.position = Vector3.MoveTowards(transform.position, targetPos, speed * Time.deltaTime);

        // 经过终点旗即获胜，停在旗所在的格子
        int x = Mathf.RoundToInt(transform.position.x / 9), y = Mathf.RoundToInt(transform.position.y / 9);
        if (manager.grid[x, y].type == TileType.EndFlag)
        {
            transform.position = new Vector3(x * 9, y * 9, 0f);
            moving = false;
            falling = false;
            enabled = false;
            manager.OnPlayerWin();
            return;
        }

        if (transform.position == targetPos)
        {
            if (falling)
            {
                falling = false;
                if (fallingInSpikes)
                    RestartLevel();
            }
            else
            {
                moving = false;
                // 走出平台边缘就沿重力滑落
                CheckGravity();
            }
        }
    }

    /// <summary>
    /// 沿当前重力找落脚处：脚下就是方块则站住，否则滑落到方块前一格；这个方向没有方块就掉出地图
    /// </summary>
    public void CheckGravity()
    {
        Vector3 down = Down();
        fallingInSpikes = false;
        // No block anywhere in the gravity direction means the player would fall off the map, so
        // the level restarts.
        if (!manager.HasFloor(transform.position, down))
        {
            RestartLevel();
            return;
        }

        lanbevelTile floor = manager.GetFloor(transform.position, down);
        Vector3 floorPos = new Vector3(floor.x * 9, floor.y * 9, 0f);
        // A floor cell equal to the current position means the player already stands there, so
        // nothing moves.
        if (floorPos != transform.position)
        {
            targetPos = floorPos;
            falling = true;
        }
    }

    // 左右移动一格（相对屏幕），前方是方块或尖刺则不动
    public void MoveInput(string direction)
    {
        if (!enabled || moving || falling)
            return;
        Vector3 dir = direction == "left" ? Left() : -Left();
        if (!manager.PlayerCanMove(transform.position, dir))
            return;
        targetPos = transform.position + dir * 9;
        moving = true;
    }

    // 重力转向屏幕的上、左或右
    public void ChangeGravityInput(string direction)
    {
        if (!enabled || moving || falling)
            return;
        // Any string other than up, left or right keeps the current gravity.
        Vector3 down = direction == "up" ? -Down() : direction == "left" ? Left() : direction == "right" ? -Left() : Down();
        // This is the inverse of Down: world left (-x) is East, right is West, up is South, and
        // down is North.
        manager.FlipGravity(down.x < 0 ? GravityDirection.East : down.x > 0 ? GravityDirection.West : down.y > 0 ? GravityDirection.South : GravityDirection.North);
    }

    // 重力方向（世界坐标），即屏幕下方
    private Vector3 Down()
    {
        switch (manager.gravityDirection)
        {
            case GravityDirection.South: return Vector3.up;
            case GravityDirection.East: return Vector3.left;
            case GravityDirection.West: return Vector3.right;
            default: return Vector3.down;
        }
    }

    // 屏幕左方（世界坐标）：重力方向顺时针转90°
    private Vector3 Left()
    {
        Vector3 down = Down();
        // Rotating (x, y) to (y, -x) turns normal gravity (0, -1) into (-1, 0), which is world
        // left.
        return new Vector3(down.y, -down.x, 0f);
    }

    private void RestartLevel()
    {
        manager.ui.StartLevel(manager.levelId);
    }
}
