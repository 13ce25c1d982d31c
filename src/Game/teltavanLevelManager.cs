/*
 * Runs the connect-the-dots puzzle. InitializeLevel builds a square grid from the level's row
 * strings, where letters mark endpoints and '.' marks empty cells. The drag callbacks grow or trim
 * one color's path per drag, stored in _paths, and every change redraws all line segments. A color
 * counts as connected when its path has at least two cells and ends on an endpoint tile. When a
 * drag ends with every color connected, the level is saved as completed and LevelCompleted fires.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MainMenu;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Game
{
    /// <summary>
    /// 关卡管理器（连线游戏本身）
    /// 按关卡数据生成格子；从一个端点拖动画线，经过相邻的空格子连到同色的另一个端点；
    /// 所有颜色都连通即过关。线不能穿过别的颜色；拖回自己的线上会把线截短
    /// </summary>
    public class teltavanLevelManager : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        /// <summary>
        /// Set in Awake, so the last manager to wake wins. OnDestroy clears it only if this object
        /// still holds it.
        /// </summary>
        public static teltavanLevelManager Instance { get; private set; }

        /// <summary>
        /// 过关事件
        /// </summary>
        public static event Action LevelCompleted;

        [SerializeField] private teltavanGridTile _tilePrefab;
        [SerializeField] private teltavanTileJoin _joinPrefab;
        [SerializeField] private float _cellSize = 1f;

        public LevelGroup LevelGroup { get; private set; }
        public Level Level { get; private set; }

        /// <summary>
        /// dsp 模板的叫法：当前关卡组
        /// </summary>
        public LevelGroup GameMode => LevelGroup;

        // 格子（列，行）
        private teltavanGridTile[,] _tiles;
        // 每种颜色已画的线（从一个端点开始的格子序列）
        private readonly Dictionary<int, List<Vector2Int>> _paths = new Dictionary<int, List<Vector2Int>>();
        /// <summary>
        /// Line segment objects are tracked apart from the tiles, so RedrawJoins can destroy them
        /// without touching the grid.
        /// </summary>
        private readonly List<GameObject> _joins = new List<GameObject>();
        // 正在画的颜色，-1 表示没有在画
        private int _drawingColor = -1;

        /// <summary>
        /// 已连通的颜色数 / 颜色总数
        /// </summary>
        public int ConnectedCount => _paths.Keys.Count(IsConnected);
        /// <summary>
        /// InitializeLevel adds one path per endpoint letter, so both endpoints of a color share an
        /// entry and this counts distinct colors.
        /// </summary>
        public int ColorCount => _paths.Count;

        /// <summary>
        /// The grid is square, so the first dimension serves as both width and height.
        /// </summary>
        private int Size => _tiles.GetLength(0);

        private void Awake()
        {
            Instance = this;
        }

        private void OnDestroy()
        {
            if (Instance == this) Instance = null;
        }

        /// <summary>
        /// 初始化关卡：清掉旧格子和线，按关卡数据生成格子
        /// </summary>
        public void InitializeLevel(LevelGroup levelGroup, Level level)
        {
            LevelGroup = levelGroup;
            Level = level;
            // This removes old tiles and segments. Destroy takes effect at the end of the frame,
            // so the old objects linger for that frame.
            foreach (Transform child in transform)
            {
                Destroy(child.gameObject);
            }
            _joins.Clear();
            _paths.Clear();
            _drawingColor = -1;

            // The size comes from the row count, and each row string needs at least that many
            // characters. For example, rows {"A.B","...","A.B"} give a 3x3 grid with colors 0 and
            // 1.
            int size = level.rows.Length;
            _tiles = new teltavanGridTile[size, size];
            for (int y = 0; y < size; y++)
            {
                for (int x = 0; x < size; x++)
                {
                    var tile = Instantiate(_tilePrefab, transform);
                    tile.name = $"Tile_{x}_{y}";
                    tile.Coordinate = new Vector2Int(x, y);
                    tile.Size = _cellSize;
                    tile.transform.position = CellToWorld(tile.Coordinate, size);
                    char c = level.rows[y][x];
                    tile.HasEnd = c != '.';
                    if (tile.HasEnd)
                    {
                        // The color is the letter's offset from 'A', so 'A' is 0 and 'C' is 2.
                        // RedrawJoins uses the same number as an index into
                        // teltavanColorGroup.Default.
                        tile.Color = c - 'A';
                        _paths[tile.Color] = new List<Vector2Int>();
                    }
                    _tiles[x, y] = tile;
                }
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_tiles == null) return;
            // A drag can only begin on an endpoint or on an existing line. Cells outside the grid
            // and empty cells are ignored.
            Vector2Int cell = ScreenToCell(eventData.position);
            if (!Inside(cell)) return;
            int color = OwnerOf(cell);
            if (color < 0) return;
            var path = _paths[color];
            // Grabbing a cell already on this color's path cuts off everything after it. Grabbing
            // an endpoint that is not on the path restarts the line from that end.
            int index = path.IndexOf(cell);
            if (index >= 0)
            {
                // 从自己的线上接着画：截到这里
                path.RemoveRange(index + 1, path.Count - index - 1);
            }
            else
            {
                // 从端点重新画
                path.Clear();
                path.Add(cell);
            }
            // OnDrag and OnEndDrag do nothing while this is -1, so it is set only once the path is
            // ready.
            _drawingColor = color;
            RedrawJoins();
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_drawingColor < 0) return;
            Vector2Int cell = ScreenToCell(eventData.position);
            // Clamping keeps the target on the board, so dragging off the edge walks toward the
            // nearest edge cell.
            var target = new Vector2Int(Mathf.Clamp(cell.x, 0, Size - 1), Mathf.Clamp(cell.y, 0, Size - 1));
            var path = _paths[_drawingColor];
            // 一格一格走向手指所在的格子，走不通就停
            while (path[path.Count - 1] != target)
            {
                Vector2Int head = path[path.Count - 1];
                // The head moves along x until the column matches, then along y. From (0,0) to
                // (2,1) it visits (1,0), then (2,0), then (2,1).
                Vector2Int step = head.x != target.x ? new Vector2Int(Math.Sign(target.x - head.x), 0) : new Vector2Int(0, Math.Sign(target.y - head.y));
                // Each successful step leaves the head one cell nearer the target, and that
                // includes trimming back. The loop ends at the target or at the first blocked
                // cell.
                if (!TryExtend(path, _drawingColor, head + step)) break;
            }
            RedrawJoins();
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            if (_drawingColor < 0) return;
            _drawingColor = -1;
            // Completion is checked only when a drag ends. The ColorCount > 0 guard stops a level
            // with no endpoints from completing at once.
            if (ColorCount > 0 && ConnectedCount == ColorCount)
            {
                // Stores 1 under the key that teltavanLevelsPanel.CompletedKey builds from the
                // group and level.
                teltavanPrefManager.SetInt(teltavanLevelsPanel.CompletedKey(LevelGroup, Level), 1);
                LevelCompleted?.Invoke();
            }
        }

        private bool TryExtend(List<Vector2Int> path, int color, Vector2Int next)
        {
            // Stepping back onto its own path trims it to that cell. This is checked before the
            // connected test, so a finished line can still be shortened.
            int index = path.IndexOf(next);
            if (index >= 0)
            {
                // 退回到自己的线上：截短
                path.RemoveRange(index + 1, path.Count - index - 1);
                return true;
            }
            // A connected line cannot grow any further.
            if (IsConnected(color)) return false;
            int owner = OwnerOf(next);
            // Another color's endpoint or line blocks the step. An empty cell, or this color's
            // other endpoint, is accepted; the latter completes the connection.
            if (owner >= 0 && owner != color) return false;
            // 空格子，或同色的另一个端点（连通）
            path.Add(next);
            return true;
        }

        private bool IsConnected(int color)
        {
            var path = _paths[color];
            // Requiring at least two cells rules out a path holding only its starting endpoint,
            // which is itself an endpoint tile.
            return path.Count >= 2 && _tiles[path[path.Count - 1].x, path[path.Count - 1].y].HasEnd;
        }

        // 格子的颜色：端点的颜色或经过它的线的颜色，空格子为 -1
        private int OwnerOf(Vector2Int cell)
        {
            // An endpoint belongs to its color even with no line drawn. Any other cell is found by
            // scanning every path.
            var tile = _tiles[cell.x, cell.y];
            if (tile.HasEnd) return tile.Color;
            foreach (var pair in _paths)
            {
                if (pair.Value.Contains(cell)) return pair.Key;
            }
            return -1;
        }

        private void RedrawJoins()
        {
            // Every segment is destroyed and recreated on each redraw, so the cost grows with the
            // total number of drawn cells.
            foreach (var join in _joins)
            {
                Destroy(join);
            }
            _joins.Clear();
            var colors = teltavanColorGroup.Default.ToList();
            foreach (var pair in _paths)
            {
                for (int i = 1; i < pair.Value.Count; i++)
                {
                    Vector2Int from = pair.Value[i - 1], to = pair.Value[i];
                    var join = Instantiate(_joinPrefab, transform);
                    // Each segment sits on its from cell and points toward the next cell.
                    join.transform.position = CellToWorld(from, Size);
                    join.Size = _cellSize;
                    // y is negated because row 0 is at the top while world y grows upward. A step
                    // to the next row gives (0,-1), which points down on screen.
                    join.Direction = new Vector2(to.x - from.x, from.y - to.y);
                    join.Color = colors[pair.Key];
                    _joins.Add(join.gameObject);
                }
            }
        }

        private bool Inside(Vector2Int cell) => cell.x >= 0 && cell.y >= 0 && cell.x < Size && cell.y < Size;

        // 第 0 行在最上面，棋盘以本物体为中心
        private Vector3 CellToWorld(Vector2Int cell, int size)
        {
            // Centers the board on this object. For size 5, half is 2, so cell (0,0) sits at
            // (-2,2) times _cellSize and cell (2,2) sits at the center.
            float half = (size - 1) / 2f;
            return transform.position + new Vector3((cell.x - half) * _cellSize, (half - cell.y) * _cellSize, 0f);
        }

        private Vector2Int ScreenToCell(Vector2 screenPosition)
        {
            // Reverses CellToWorld using Camera.main, measured relative to this object.
            Vector3 world = Camera.main.ScreenToWorldPoint(screenPosition) - transform.position;
            float half = (Size - 1) / 2f;
            // Rounding picks the nearest cell center. The result can fall outside the grid;
            // OnBeginDrag rejects it and OnDrag clamps it.
            return new Vector2Int(Mathf.RoundToInt(world.x / _cellSize + half), Mathf.RoundToInt(half - world.y / _cellSize));
        }
    }
}
