/*
 * Runs a tap-to-move match game on a grid of UI pieces inside boardArea, and swaps the start, game
 * and end panels. StartNewGame resets the board, places some random pieces and starts a coroutine
 * that adds one piece per interval until the board is full. A click on a piece selects it. A tap
 * on an empty cell then moves that piece there in the _boardPieces grid and checks for runs. Any
 * run of three or more of one type in a row, column or diagonal is shrunk, destroyed and scored.
 * _isProcessing and _isGameOver are shared flags that block input while a move is resolving or
 * after the game ends.
 */
using System.Collections;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 数字消消乐（方块数学）的全局游戏管理器。
/// 只在本场景 szxq.unity 中使用。
/// </summary>
public class szxqGameManager : MonoBehaviour
{
    [Header("基础设置")]
    [SerializeField] private int rows = 6;
    [SerializeField] private int columns = 6;

    [SerializeField] private RectTransform boardArea;
    [SerializeField] private GameObject piecePrefab;

    [Header("UI 面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject endPanel;

    [Header("按钮与文本")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private TextMeshProUGUI scoreText;

    [Header("时间与规则")]
    [Tooltip("游戏开始后，初始随机生成的棋子数量")]
    [SerializeField] private int initialPieceCount = 5;

    [Tooltip("每隔多少秒自动在空格生成一个棋子")]
    [SerializeField] private float spawnIntervalSeconds = 3f;

    [Tooltip("每消除一个棋子获得多少分")]
    [SerializeField] private int scorePerPiece = 10;

    [Header("棋子外观")]
    [Tooltip("这里放 5 张不同的棋子图片（Sprite），可以是 UI 精灵，也可以是 2D 精灵。")]
    [SerializeField] private Sprite[] pieceSprites;

    // 棋盘上的所有棋子
    private szxqPiece[,] _boardPieces;

    // 每一格在棋盘坐标系中的位置
    private Vector2[,] _cellPositions;
    private float _cellWidth;
    private float _cellHeight;
    private float _cellStartX;
    private float _cellStartY;

    private int _currentScore;
    private szxqPiece _selectedPiece;

    // 防止在动画中重复操作
    private bool _isProcessing;
    private bool _isGameOver;

    private Coroutine _spawnCoroutine;

    [Header("系统组件")]
    [SerializeField] private szxqAudioManager audioManager;

    /// <summary>
    /// 单例访问入口（通常只有一个 szxqGameManager）
    /// </summary>
    public static szxqGameManager Instance { get; private set; }

    private void Awake()
    {
        // A second manager destroys its own GameObject and returns before allocating grids, so the
        // first instance keeps Instance.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;

        _boardPieces = new szxqPiece[rows, columns];
        _cellPositions = new Vector2[rows, columns];
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so disabling and re-enabling the
        // object never leaves duplicate handlers.
        if (startButton != null)
        {
            startButton.onClick.AddListener(OnStartButtonClicked);
        }

        if (restartButton != null)
        {
            restartButton.onClick.AddListener(OnRestartButtonClicked);
        }
    }

    private void OnDisable()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(OnStartButtonClicked);
        }

        if (restartButton != null)
        {
            restartButton.onClick.RemoveListener(OnRestartButtonClicked);
        }
    }

    private void Start()
    {
        ShowStartPanel();
        audioManager?.PlayBgm();
    }

    #region 按钮回调

    private void OnStartButtonClicked()
    {
        StartNewGame();
    }

    private void OnRestartButtonClicked()
    {
        StartNewGame();
    }
    /// <summary>
    /// 用于在场景被销毁前清理所有动态创建的棋子，方便 szxqSceneCleanup 调用。
    /// </summary>
    public void CleanupRuntime()
    {
        // Stops every coroutine on this component: the spawner, a running move and a clear
        // animation. The board is then emptied and the flags are reset, so a later StartNewGame
        // begins from a blank state.
        StopAllCoroutines();
        ClearAllPiecesImmediate();
        _selectedPiece = null;
        _isProcessing = false;
        _isGameOver = false;
    }


    #endregion

    #region 游戏流程控制

    private void StartNewGame()
    {
        startPanel.SetActive(false);
        endPanel.SetActive(false);
        gamePanel.SetActive(true);

        _currentScore = 0;
        UpdateScoreText();

        // Old pieces are removed and their slots nulled before positions are recomputed and new
        // pieces spawned. Destroy only takes effect at frame end, but the grid is already empty,
        // so the new pieces can be placed in the same frame.
        ClearAllPiecesImmediate();
        _isGameOver = false;
        _isProcessing = false;
        _selectedPiece = null;

        // Recomputed on each start so the cell size follows boardArea's current rect.
        // CreatePieceAt reads these positions and needs them ready.
        CalculateCellPositions();

        // 初始随机放置若干棋子
        int initCount = Mathf.Clamp(initialPieceCount, 0, rows * columns);
        for (int i = 0; i < initCount; i++)
        {
            SpawnRandomPiece();
        }

        // Stops a spawner left from a previous round, so a restart never leaves two spawners
        // running.
        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
        }

        _spawnCoroutine = StartCoroutine(AutoSpawnPiecesCoroutine());
    }

    private void ShowStartPanel()
    {
        startPanel.SetActive(true);
        gamePanel.SetActive(false);
        endPanel.SetActive(false);
    }

    #endregion

    #region 棋盘与棋子

    /// <summary>
    /// Splits the board rect into equal cells and stores each cell centre. Example: a 600x600 rect
    /// with 6x6 cells gives 100-unit cells, _cellStartX -250 and _cellStartY 250, so cell [2,3] is
    /// at (50, 50).
    /// </summary>
    private void CalculateCellPositions()
    {
        if (boardArea == null)
        {
            Debug.LogError("szxqGameManager: boardArea 未设置，无法计算格子位置。");
            return;
        }

        Rect rect = boardArea.rect;
        _cellWidth = rect.width / columns;
        _cellHeight = rect.height / rows;

        _cellStartX = -rect.width / 2f + _cellWidth / 2f;
        _cellStartY = rect.height / 2f - _cellHeight / 2f;

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                float x = _cellStartX + c * _cellWidth;
                float y = _cellStartY - r * _cellHeight;
                _cellPositions[r, c] = new Vector2(x, y);
            }
        }
    }

    /// <summary>
    /// Instantiates the prefab under boardArea, gives it a random type, places it at the cell
    /// centre and records it in the grid. Returns null and leaves the cell empty if the prefab or
    /// its szxqPiece component is missing.
    /// </summary>
    private szxqPiece CreatePieceAt(int row, int col)
    {
        if (piecePrefab == null || boardArea == null)
        {
            Debug.LogError("szxqGameManager: 棋子预制体或棋盘区域未配置。");
            return null;
        }

        if (pieceSprites == null || pieceSprites.Length == 0)
        {
            Debug.LogWarning("szxqGameManager: pieceSprites 为空，请在 Inspector 中配置 5 种图片。");
        }

        GameObject pieceObj = Instantiate(piecePrefab, boardArea);
        if (!pieceObj.TryGetComponent(out szxqPiece piece))
        {
            Debug.LogError("szxqGameManager: 棋子预制体上缺少 szxqPiece 组件。");
            Destroy(pieceObj);
            return null;
        }

        // The type is a random sprite index. With no sprites every piece is type 0, so any three
        // pieces in a line count as a match.
        int pieceTypeId = 0;
        if (pieceSprites != null && pieceSprites.Length > 0)
        {
            pieceTypeId = Random.Range(0, pieceSprites.Length);
        }

        piece.Initialize(this, row, col, pieceTypeId, pieceSprites);
        piece.SetToCellPosition(_cellPositions[row, col]);

        _boardPieces[row, col] = piece;
        return piece;
    }

    /// <summary>
    /// Picks an empty cell uniformly at random by listing all empty cells first. Every empty cell
    /// has equal odds wherever it lies.
    /// </summary>
    private void SpawnRandomPiece()
    {
        if (IsBoardFull())
        {
            return;
        }

        // 收集所有空格
        List<(int row, int col)> emptyCells = new List<(int row, int col)>();

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                if (_boardPieces[r, c] == null)
                {
                    emptyCells.Add((r, c));
                }
            }
        }

        if (emptyCells.Count == 0)
        {
            return;
        }

        int index = Random.Range(0, emptyCells.Count);
        (int row, int col) target = emptyCells[index];
        CreatePieceAt(target.row, target.col);
    }

    #endregion

    #region 自动生成

    /// <summary>
    /// Waits first and spawns afterwards, so the first automatic piece appears one interval after
    /// the start. It does not look at _isProcessing, so a piece can appear while a move or clear is
    /// resolving.
    /// </summary>
    private IEnumerator AutoSpawnPiecesCoroutine()
    {
        while (true)
        {
            yield return new WaitForSeconds(spawnIntervalSeconds);

            // Checked after each wait so the loop ends on its own once HandleGameOver has set the
            // flag.
            if (_isGameOver)
            {
                yield break;
            }

            // 每次只生成一个新棋子
            SpawnRandomPiece();

            // 如果棋盘满了，立刻进入游戏结束状态
            if (IsBoardFull())
            {
                // HandleGameOver also stops this coroutine, and yield break ends it here in case
                // that handle was already cleared.
                HandleGameOver();
                yield break;
            }
        }
    }

    /// <summary>
    /// Scans until the first empty cell is found. On an empty board this returns false at [0,0].
    /// </summary>
    private bool IsBoardFull()
    {
        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                if (_boardPieces[r, c] == null)
                {
                    return false;
                }
            }
        }

        return true;
    }

    #endregion

    #region 点击与移动

    /// <summary>
    /// A selection state machine with three cases: nothing selected selects the piece, the same
    /// piece deselects it, and another piece moves the selection. Clicking pieces never swaps them,
    /// because moving is done only by TryMoveSelectedPieceToPosition onto an empty cell.
    /// </summary>
    public void OnPieceClicked(szxqPiece clickedPiece)
    {
        if (_isProcessing || _isGameOver)
        {
            return;
        }

        if (clickedPiece == null)
        {
            return;
        }

        audioManager?.PlayClickSfx();

        if (_selectedPiece == null)
        {
            // 当前没有选中，只是选中一个
            _selectedPiece = clickedPiece;
            _selectedPiece.SetSelectedVisual(true);
            return;
        }

        if (_selectedPiece == clickedPiece)
        {
            // 再点一次取消选中
            _selectedPiece.SetSelectedVisual(false);
            _selectedPiece = null;
            return;
        }

        // 切换选中到另一个棋子（即使它已经在上面）
        _selectedPiece.SetSelectedVisual(false);
        _selectedPiece = clickedPiece;
        _selectedPiece.SetSelectedVisual(true);
    }

    public bool IsPieceSelected()
    {
        return _selectedPiece != null;
    }

    /// <summary>
    /// 根据点击的屏幕坐标（换算为棋盘区域的本地坐标），把当前选中的棋子移动到对应格子。
    /// 目标格必须是空格，否则返回 false。
    /// </summary>
    public bool TryMoveSelectedPieceToPosition(Vector2 screenPosition, Camera eventCamera)
    {
        // A move needs a selected piece and no move in progress or finished game.
        if (_selectedPiece == null || _isProcessing || _isGameOver)
        {
            return false;
        }

        if (boardArea == null)
        {
            return false;
        }

        // Converts the screen point into boardArea's local space. That space is the same one
        // _cellPositions uses, so TryGetCellFromLocalPosition can map it to a cell.
        if (!RectTransformUtility.ScreenPointToLocalPointInRectangle(
                boardArea,
                screenPosition,
                eventCamera,
                out Vector2 localPoint))
        {
            return false;
        }

        if (!TryGetCellFromLocalPosition(localPoint, out int targetRow, out int targetCol))
        {
            return false;
        }

        if (_boardPieces[targetRow, targetCol] != null)
        {
            // 目标格已经有棋子，不允许覆盖
            return false;
        }

        // StartCoroutine runs the coroutine synchronously up to its first yield. So _isProcessing
        // is set and the grid is updated before this method returns, and the selection can be
        // cleared right after.
        StartCoroutine(MovePieceToCellCoroutine(_selectedPiece, targetRow, targetCol));
        _selectedPiece.SetSelectedVisual(false);
        _selectedPiece = null;
        
        audioManager?.PlayClickSfx();
        return true;
    }

    #endregion

    #region 匹配与消除

    /// <summary>
    /// 扫描当前棋盘，找出所有同向连续长度 ≥3 的匹配棋子。
    /// 横向、纵向、左上-右下、左下-右上四个方向均参与检测。
    /// </summary>
    private List<szxqPiece> FindAllMatches()
    {
        HashSet<szxqPiece> piecesToClear = new HashSet<szxqPiece>();

        // 四个方向向量：右、下、右下、右上
        Vector2Int[] directions =
        {
            new Vector2Int(1, 0),
            new Vector2Int(0, 1),
            new Vector2Int(1, 1),
            new Vector2Int(1, -1)
        };

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                szxqPiece centerPiece = _boardPieces[r, c];
                if (centerPiece == null)
                {
                    continue;
                }

                int typeId = centerPiece.TypeId;

                foreach (Vector2Int direction in directions)
                {
                    List<szxqPiece> line = new List<szxqPiece> { centerPiece };

                    // 沿着当前方向向一侧延伸
                    int nr = r + direction.y;
                    int nc = c + direction.x;
                    while (IsInsideBoard(nr, nc))
                    {
                        szxqPiece p = _boardPieces[nr, nc];
                        if (p != null && p.TypeId == typeId)
                        {
                            line.Add(p);
                            nr += direction.y;
                            nc += direction.x;
                        }
                        else
                        {
                            break;
                        }
                    }

                    if (line.Count >= 3)
                    {
                        foreach (szxqPiece p in line)
                        {
                            piecesToClear.Add(p);
                        }
                    }
                }
            }
        }

        return new List<szxqPiece>(piecesToClear);
    }

    private bool IsInsideBoard(int row, int col)
    {
        return row >= 0 && row < rows && col >= 0 && col < columns;
    }

    /// <summary>
    /// 根据棋盘本地坐标（BoardArea 为父物体）计算对应的行列。
    /// </summary>
    private bool TryGetCellFromLocalPosition(Vector2 localPosition, out int row, out int col)
    {
        row = -1;
        col = -1;

        if (boardArea == null)
        {
            return false;
        }

        float left = _cellStartX - _cellWidth * 0.5f;
        float right = _cellStartX + _cellWidth * (columns - 0.5f);
        float top = _cellStartY + _cellHeight * 0.5f;
        float bottom = _cellStartY - _cellHeight * (rows - 0.5f);

        if (localPosition.x < left || localPosition.x > right ||
            localPosition.y < bottom || localPosition.y > top)
        {
            return false;
        }

        float relativeX = (localPosition.x - _cellStartX) / _cellWidth;
        float relativeY = (_cellStartY - localPosition.y) / _cellHeight;

        // The clamp keeps edge points in range. A point on the right edge x = 300 gives 5.5, which
        // rounds to 6 and is clamped to 5.
        col = Mathf.Clamp(Mathf.RoundToInt(relativeX), 0, columns - 1);
        row = Mathf.Clamp(Mathf.RoundToInt(relativeY), 0, rows - 1);
        return true;
    }

    /// <summary>
    /// 将棋子从当前格移动到目标格（数据层瞬移），随后进入消除流程。
    /// </summary>
    private IEnumerator MovePieceToCellCoroutine(szxqPiece piece, int targetRow, int targetCol)
    {
        _isProcessing = true;

        int oldRow = piece.Row;
        int oldCol = piece.Column;

        // The old slot is nulled before the new one is set. The target is known to be empty
        // because TryMoveSelectedPieceToPosition checked it.
        _boardPieces[oldRow, oldCol] = null;
        _boardPieces[targetRow, targetCol] = piece;

        piece.SetGridPosition(targetRow, targetCol, _cellPositions[targetRow, targetCol]);

        // 短暂等待一帧，让棋子更新到新位置
        yield return null;

        List<szxqPiece> matches = FindAllMatches();
        if (matches.Count > 0)
        {
            yield return StartCoroutine(ClearPiecesCoroutine(matches));
        }

        _isProcessing = false;
    }

    /// <summary>
    /// Frees the matched cells at once, shrinks the pieces from their current scale to 0.2 over
    /// 0.25 seconds, then destroys them and scores. Since cells are freed first, the spawner can
    /// fill them while the animation is still running.
    /// </summary>
    private IEnumerator ClearPiecesCoroutine(List<szxqPiece> piecesToClear)
    {
        if (piecesToClear == null || piecesToClear.Count == 0)
        {
            yield break;
        }

        audioManager?.PlayClearSfx();

        // 先从数据结构中移除，确保不会影响后续匹配
        foreach (szxqPiece p in piecesToClear)
        {
            // A destroyed Unity object compares equal to null, so these checks skip pieces already
            // gone.
            if (p == null)
            {
                continue;
            }

            _boardPieces[p.Row, p.Column] = null;
        }

        // 消除动画：缩小
        const float duration = 0.25f;
        float elapsed = 0f;

        Dictionary<szxqPiece, Vector3> originalScales = new Dictionary<szxqPiece, Vector3>();
        foreach (szxqPiece p in piecesToClear)
        {
            if (p == null)
            {
                continue;
            }

            originalScales[p] = p.transform.localScale;
        }

        while (elapsed < duration)
        {
            elapsed += Time.deltaTime;
            // Frame-time based. For example, elapsed 0.125 gives t 0.5 and a factor of 0.6 of the
            // stored scale.
            float t = Mathf.Clamp01(elapsed / duration);

            float scaleFactor = Mathf.Lerp(1f, 0.2f, t);

            foreach (szxqPiece p in piecesToClear)
            {
                if (p == null)
                {
                    continue;
                }

                if (originalScales.TryGetValue(p, out Vector3 baseScale))
                {
                    p.transform.localScale = baseScale * scaleFactor;
                }
            }

            yield return null;
        }

        // 真正销毁棋子物体
        int destroyedCount = 0;
        foreach (szxqPiece p in piecesToClear)
        {
            if (p == null)
            {
                continue;
            }

            destroyedCount++;
            Destroy(p.gameObject);
        }

        // 计分
        if (destroyedCount > 0)
        {
            // Each destroyed piece is worth scorePerPiece. For example, four pieces at 10 points
            // each add 40.
            _currentScore += destroyedCount * scorePerPiece;
            UpdateScoreText();
        }

        // 消除后如果棋盘已满，则结束游戏
        if (IsBoardFull())
        {
            HandleGameOver();
        }
    }

    #endregion

    #region 清理与 UI

    /// <summary>
    /// Destroys every piece object and nulls its slot. It returns early if the grid has not been
    /// allocated, as on a manager that destroyed itself in Awake.
    /// </summary>
    private void ClearAllPiecesImmediate()
    {
        if (_boardPieces == null)
        {
            return;
        }

        for (int r = 0; r < rows; r++)
        {
            for (int c = 0; c < columns; c++)
            {
                if (_boardPieces[r, c] != null)
                {
                    Destroy(_boardPieces[r, c].gameObject);
                    _boardPieces[r, c] = null;
                }
            }
        }
    }

    private void UpdateScoreText()
    {
        if (scoreText != null)
        {
            scoreText.text = _currentScore.ToString();
        }
    }

    /// <summary>
    /// Runs once per round because of the flag. It stops the spawner, shows the end panel on top of
    /// the game panel and plays the game-over sound. OnPieceClicked and
    /// TryMoveSelectedPieceToPosition then refuse input until StartNewGame clears the flag.
    /// </summary>
    private void HandleGameOver()
    {
        if (_isGameOver)
        {
            return;
        }

        _isGameOver = true;

        if (_spawnCoroutine != null)
        {
            StopCoroutine(_spawnCoroutine);
            _spawnCoroutine = null;
        }

        endPanel.SetActive(true);
        audioManager?.PlayGameOverSfx();
    }

    #endregion
}
