/*
 * Controls one falling piece on the board. Each Update lifts the piece's tiles off the board,
 * applies keyboard moves and checks whether the row below is blocked. It steps the piece down
 * every stepDelay seconds, counts time spent resting and locks after lockDelay, then draws the
 * piece back. Moves, rotations and wall kicks all go through Move, which accepts a new position
 * only when the board reports it valid. Locking makes the board clear lines and spawn the next
 * piece.
 */
using UnityEngine;

// 方块类，管理单个方块的行为
public class Piece : MonoBehaviour
{
    // 所属板
    public Board board { get; private set; }
    // 方块数据
    public TetrominoData data { get; private set; }
    // 当前位置
    public Vector3Int position { get; private set; }
    // 方块的单元格
    public Vector3Int[] cells { get; private set; }
    // 旋转索引
    public int rotationIndex { get; private set; }
    
    // 是否已锁定
    public bool IsLocked => locked;
    
    // 计时器
    private float stepTime;
    private float lockTime;
    
    // 锁定标志
    private bool locked = false;
    
    // 速度控制参数
    public float stepDelay = 1f;
    public float lockDelay = 0.5f;
    
    // 方块接触地面的标志
    private bool touchingBottom;
    
    // 缓存变量
    private Vector3Int tempPosition;
    private Vector3Int nextPosition;
    
    // 按键重复控制变量
    private float leftKeyTime;
    private float rightKeyTime;
    private float downKeyTime;
    private float keyRepeatDelay = 0.15f;
    
    // 初始化方块
    public void Initialize(Board board, Vector3Int position, TetrominoData data)
    {
        this.board = board;
        this.data = data;
        this.position = position;
        this.rotationIndex = 0;
        this.stepTime = Time.time + stepDelay;
        this.lockTime = 0f;
        this.locked = false;  // 确保重置锁定状态
        this.touchingBottom = false;  // 重置接触地面标志
        
        // Allocated on the first Initialize only and reused afterwards, sized by that first data's
        // cell count, so later data must have no more cells than that.
        if (cells == null)
        {
            cells = new Vector3Int[data.cells.Length];
        }
        
        // 复制单元格数据
        for (int i = 0; i < data.cells.Length; i++)
        {
            cells[i] = (Vector3Int)data.cells[i];
        }
    }
    
    // 组件销毁时的清理操作
    private void OnDestroy()
    {
        // 如果方块未锁定，则从游戏面板中清除
        if (!locked && board != null)
        {
            board.Clear(this);
        }
        
        // 清除引用
        board = null;
        cells = null;
    }
    
    private void Update()
    {
        // Nothing runs once locked. For an active piece, its own tiles are lifted off the board
        // first so the validity checks below do not see them as obstacles, and board.Set at the
        // end redraws them at the final position.
        if (board == null || locked)
        {
            return;
        }
        
        // 清除当前方块显示
        board.Clear(this);
        
        // 处理键盘输入
        HandleKeyboardInput();
        
        // 检查是否已接触地面
        CheckTouchingBottom();
        
        // 按时间步进方块
        if (Time.time >= stepTime)
        {
            // The next step is scheduled from the current time, so a long frame delays later steps
            // instead of causing several catch-up steps.
            stepTime = Time.time + stepDelay;
            Step();
        }
        
        // 如果接触地面，开始计时锁定
        if (touchingBottom)
        {
            // Resting time accumulates per frame and resets whenever the piece is free again. With
            // lockDelay 0.5 at 60 frames per second, the piece locks after about 30 consecutive
            // resting frames, and sliding off a ledge restarts the count.
            lockTime += Time.deltaTime;
            
            // 如果锁定时间到达，锁定方块
            if (lockTime >= lockDelay)
            {
                Lock();
            }
        }
        else
        {
            // 如果不接触地面，重置锁定计时器
            lockTime = 0f;
        }
        
        // 重新绘制方块
        if (!locked)
        {
            // Skipped after locking because Lock has already written the tiles with board.Set.
            board.Set(this);
        }
    }
    
    // 检查是否已接触地面
    private void CheckTouchingBottom()
    {
        // 保存当前位置
        nextPosition = position;
        nextPosition.y -= 1;
        
        // 检查下方是否可以移动
        // 如果board为null，说明GameObject已被部分销毁，直接返回false
        touchingBottom = board == null ? false : !board.IsValidPosition(this, nextPosition);
    }
    
    // 处理键盘输入
    private void HandleKeyboardInput()
    {
        if (locked)
            return;
            
        // 处理左键
        if (Input.GetKeyDown(KeyCode.LeftArrow))
        {
            Move(Vector2Int.left);
            // A fresh press moves at once and holds off repeats for keyRepeatDelay. While the key
            // is held it moves again every 0.15 seconds: pressed at 1.00, it moves at 1.00, 1.15,
            // 1.30.
            leftKeyTime = Time.time + keyRepeatDelay;
        }
        else if (Input.GetKey(KeyCode.LeftArrow) && Time.time >= leftKeyTime)
        {
            Move(Vector2Int.left);
            leftKeyTime = Time.time + keyRepeatDelay;
        }
        
        // 处理右键
        if (Input.GetKeyDown(KeyCode.RightArrow))
        {
            Move(Vector2Int.right);
            rightKeyTime = Time.time + keyRepeatDelay;
        }
        else if (Input.GetKey(KeyCode.RightArrow) && Time.time >= rightKeyTime)
        {
            Move(Vector2Int.right);
            rightKeyTime = Time.time + keyRepeatDelay;
        }
        
        // 处理上键旋转
        if (Input.GetKeyDown(KeyCode.UpArrow))
        {
            // Rotation has no hold repeat; only a fresh press rotates.
            Rotate(1);
        }
        
        // 处理下键加速
        if (Input.GetKeyDown(KeyCode.DownArrow))
        {
            Move(Vector2Int.down);
            downKeyTime = Time.time + keyRepeatDelay;
        }
        else if (Input.GetKey(KeyCode.DownArrow) && Time.time >= downKeyTime)
        {
            Move(Vector2Int.down);
            downKeyTime = Time.time + keyRepeatDelay;
        }
    }
    
    // 向左移动方块
    public void MoveLeft()
    {
        if (board == null || locked)
            return;
        
        // The keyboard path runs inside Update after the piece was already lifted off the board.
        // These public actions are called outside that cycle, so each one clears the piece before
        // moving and redraws it afterwards.
        board.Clear(this);
        Move(Vector2Int.left);
        board.Set(this);
    }
    
    // 向右移动方块
    public void MoveRight()
    {
        if (board == null || locked)
            return;
        
        board.Clear(this);
        Move(Vector2Int.right);
        board.Set(this);
    }
    
    // 旋转方块
    public void RotatePiece()
    {
        if (board == null || locked)
            return;
        
        board.Clear(this);
        Rotate(1);
        board.Set(this);
    }
    
    // 软降方块
    public void SoftDrop()
    {
        if (board == null || locked)
            return;
        
        board.Clear(this);
        Move(Vector2Int.down);
        board.Set(this);
    }
    
    // 硬降方块
    public void HardDrop()
    {
        if (board == null || locked)
            return;
        
        board.Clear(this);
        
        // 尽可能向下移动
        while (Move(Vector2Int.down))
        {
            // 继续向下移动直到无法移动
        }
        
        // Drawn at the lowest valid row; Lock then fixes it immediately without waiting for
        // lockDelay.
        board.Set(this);
        
        // 硬降后立即锁定
        Lock();
    }
    
    // 步进方块（向下移动一格）
    public void Step()
    {
        if (locked)
        {
            return;
        }
        
        nextPosition = position;
        nextPosition.y -= 1;
        
        // A blocked step only sets touchingBottom; locking is left to the lockDelay timer in
        // Update.
        if (board.IsValidPosition(this, nextPosition))
        {
            position = nextPosition;
            touchingBottom = false;
        }
        else
        {
            touchingBottom = true;
        }
    }
    
    // 锁定方块
    public void Lock()
    {
        if (locked)  // 防止重复锁定
        {
            return;
        }
        
        // Set before the board calls, so any repeated Lock on this piece returns at the guard
        // above.
        locked = true;
        board.Set(this);
        
        // 清除行并生成新方块
        board.ClearLines();
        board.SpawnPiece();
    }
    
    // 移动方块
    private bool Move(Vector2Int translation)
    {
        if (locked)
        {
            return false;
        }
        
        tempPosition = position;
        tempPosition.x += translation.x;
        tempPosition.y += translation.y;
        
        bool valid = board.IsValidPosition(this, tempPosition);
        
        if (valid)
        {
            position = tempPosition;
            
            // 检查是否移动到了底部
            if (translation.y != 0)
            {
                // Only vertical moves refresh touchingBottom here; horizontal moves leave it to
                // the next CheckTouchingBottom call.
                nextPosition = position;
                nextPosition.y -= 1;
                touchingBottom = !board.IsValidPosition(this, nextPosition);
            }
        }
        
        return valid;
    }
    
    // 旋转方块
    private void Rotate(int direction)
    {
        // Kept so that a rotation fitting no wall-kick offset can be rolled back.
        int originalRotation = rotationIndex;
        
        // 更新旋转索引（0-3循环）
        rotationIndex = Wrap(rotationIndex + direction, 0, 4);
        
        // 应用旋转矩阵
        ApplyRotationMatrix(direction);
        
        // 测试墙壁踢
        if (!TestWallKicks(rotationIndex, direction))
        {
            // 如果墙壁踢失败，回滚旋转
            rotationIndex = originalRotation;
            // The position needs no undo here, because each failed Move in the kick tests left it
            // unchanged.
            ApplyRotationMatrix(-direction);
        }
        else
        {
            // 旋转成功后，检查是否接触到地面
            nextPosition = position;
            nextPosition.y -= 1;
            touchingBottom = !board.IsValidPosition(this, nextPosition);
        }
    }
    
    // 应用旋转矩阵
    private void ApplyRotationMatrix(int direction)
    {
        for (int i = 0; i < cells.Length; i++)
        {
            // Each offset is multiplied by a 2x2 matrix stored flat in Data.RotationMatrix: x' =
            // m0*x + m1*y and y' = m2*x + m3*y. The direction scales every term, so -1 negates the
            // result.
            Vector3 cell = cells[i];
            int x;
            int y;
            
            switch (data.tetromino)
            {
                case Tetromino.I:
                case Tetromino.O:
                    // 对于I和O方块，需要特殊处理旋转中心点
                    cell.x -= 0.5f;
                    cell.y -= 0.5f;
                    x = Mathf.CeilToInt((cell.x * Data.RotationMatrix[0] * direction) + (cell.y * Data.RotationMatrix[1] * direction));
                    y = Mathf.CeilToInt((cell.x * Data.RotationMatrix[2] * direction) + (cell.y * Data.RotationMatrix[3] * direction));
                    break;
                    
                default:
                    // 对于其他方块，直接应用旋转矩阵
                    x = Mathf.RoundToInt((cell.x * Data.RotationMatrix[0] * direction) + (cell.y * Data.RotationMatrix[1] * direction));
                    y = Mathf.RoundToInt((cell.x * Data.RotationMatrix[2] * direction) + (cell.y * Data.RotationMatrix[3] * direction));
                    break;
            }
            
            cells[i] = new Vector3Int(x, y, 0);
        }
    }
    
    // 环绕索引（使用模运算确保索引在有效范围内）
    private int Wrap(int input, int min, int max)
    {
        // Maps input into [min, max). With min 0 and max 4, input 4 gives 0 + 4 % 4 = 0, and input
        // -1 gives 4 - 1 % 4 = 3.
        if (input < min)
        {
            return max - (min - input) % (max - min);
        }
        else
        {
            return min + (input - min) % (max - min);
        }
    }
    
    // 测试墙壁踢
    private bool TestWallKicks(int rotationIndex, int rotationDirection)
    {
        int wallKickIndex = GetWallKicksIndex(rotationIndex, rotationDirection);
        
        // Offsets are tried in column order, and the first one Move accepts is kept, leaving the
        // piece shifted by it.
        for (int i = 0; i < data.wallKicks.GetLength(1); i++)
        {
            Vector2Int translation = data.wallKicks[wallKickIndex, i];
            
            if (Move(translation))
            {
                return true;
            }
        }
        
        return false;
    }
    
    // 获取墙壁踢索引
    private int GetWallKicksIndex(int rotationIndex, int rotationDirection)
    {
        // Two rows per rotation state, one per direction. Entering state 1 with direction 1 uses
        // row 2, while entering state 0 with direction -1 gives -1, which Wrap turns into the last
        // row.
        int wallKickIndex = rotationIndex * 2;
        
        if (rotationDirection < 0)
        {
            wallKickIndex--;
        }
        
        return Wrap(wallKickIndex, 0, data.wallKicks.GetLength(0));
    }
}
