/*
 * Draws a 13 by 13 grid of line renderers in the board's local XZ plane, turns a tap or left click
 * into a grid intersection, and shows stones placed there. Input is read only while the game
 * manager reports Black to move and the Playing state. A raycast hit is rounded to the nearest
 * intersection and passed to TryPlacePiece, and a black stone is shown only if that call succeeds.
 * Stones come from two per-colour queues filled in Start, are parented to the board, and drop in
 * through a short coroutine. ClearBoard stops those coroutines and returns stones to the queues,
 * and OnDestroy destroys the pooled stones and the lines.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class GoBoard : MonoBehaviour
{
    [Tooltip("棋盘线条颜色")]
    public Color lineColor = Color.black;

    [Tooltip("棋盘线条宽度")]
    public float lineWidth = 0.02f;

    [Header("棋盘设置")]
    [Tooltip("棋盘材质")]
    public Material boardMaterial;

    [Header("棋子设置")]
    [Tooltip("黑子预制体")]
    public GameObject blackPiecePrefab;

    [Tooltip("白子预制体")]
    public GameObject whitePiecePrefab;

    [Header("移动端设置")]
    [Tooltip("触摸检测范围（用于优化触摸精度）")]
    public float touchRadius = 0.5f;

    /// <summary>
    /// Sizes the drawn grid and the stone positions. ProcessInput maps clicks with
    /// GoGameManager.BOARD_SIZE instead, so the two must stay equal or clicks land on different
    /// intersections than the drawn ones.
    /// </summary>
    private int boardSize = 13;
    private LineRenderer[] horizontalLines;
    private LineRenderer[] verticalLines;
    private Camera mainCamera;
    /// <summary>
    /// Every stone handed out by PlacePiece since the last ClearBoard, which returns each one to a
    /// pool.
    /// </summary>
    private List<GameObject> pieces = new List<GameObject>();
    /// <summary>
    /// Grows by one handle per placed stone and is drained only by ClearBoard. Finished animations
    /// stay in it until then.
    /// </summary>
    private Queue<Coroutine> activeCoroutines = new Queue<Coroutine>();
    /// <summary>
    /// Time of the last accepted tap. Any input within touchCooldown of it is dropped, not
    /// deferred. For example, after a tap accepted at 2.00 s, a tap at 2.05 s is ignored and one at
    /// 2.10 s is processed.
    /// </summary>
    private float lastTouchTime = 0f;
    private const float touchCooldown = 0.1f; // 触摸冷却时间，防止误触
    
    // 对象池相关
    private Queue<GameObject> blackPiecePool = new Queue<GameObject>();
    private Queue<GameObject> whitePiecePool = new Queue<GameObject>();

    private void Start()
    {
        boardSize = 13; // 直接设置为13路棋盘
        mainCamera = Camera.main;
        CreateBoard();
        PrewarmPiecePool(); // 预热对象池
    }
    
    /// <summary>
    /// Creates five inactive unparented copies per colour so early placements can reuse objects. A
    /// null prefab skips its colour's pool.
    /// </summary>
    private void PrewarmPiecePool()
    {
        int prewarmCount = 5; // 预热数量
        
        // 预热黑子池
        for (int i = 0; i < prewarmCount; i++)
        {
            if (blackPiecePrefab != null)
            {
                GameObject piece = Instantiate(blackPiecePrefab);
                piece.SetActive(false);
                blackPiecePool.Enqueue(piece);
            }
        }
        
        // 预热白子池
        for (int i = 0; i < prewarmCount; i++)
        {
            if (whitePiecePrefab != null)
            {
                GameObject piece = Instantiate(whitePiecePrefab);
                piece.SetActive(false);
                whitePiecePool.Enqueue(piece);
            }
        }
    }
    
    /// <summary>
    /// Matches the prefab by reference against the two configured prefabs and throws for anything
    /// else. An empty queue falls back to a fresh Instantiate, so placement never waits on the
    /// pool.
    /// </summary>
    private GameObject GetPieceFromPool(GameObject prefab)
    {
        GameObject piece;
        
        if (prefab == blackPiecePrefab)
        {
            if (blackPiecePool.Count > 0)
            {
                piece = blackPiecePool.Dequeue();
                piece.SetActive(true);
            }
            else
            {
                piece = Instantiate(blackPiecePrefab);
            }
        }
        else if (prefab == whitePiecePrefab)
        {
            if (whitePiecePool.Count > 0)
            {
                piece = whitePiecePool.Dequeue();
                piece.SetActive(true);
            }
            else
            {
                piece = Instantiate(whitePiecePrefab);
            }
        }
        else
        {
            throw new System.ArgumentException("Invalid prefab provided");
        }
        
        return piece;
    }
    
    /// <summary>
    /// Detaches and hides the stone, then chooses a queue by its lower-case name. Clones are named
    /// after their prefab, so a prefab "BlackStone" yields "blackstone(clone)", which contains
    /// "blackstone". Black is tested first, so a name matching both goes to the black queue. A name
    /// matching neither is destroyed.
    /// </summary>
    private void ReturnPieceToPool(GameObject piece)
    {
        if (piece != null)
        {
            piece.SetActive(false);
            piece.transform.SetParent(null);
            
            // 根据对象名称判断归属哪个池
            string pieceName = piece.name.ToLower();
            
            if (blackPiecePrefab != null)
            {
                if (pieceName.Contains("black") || pieceName.Contains(blackPiecePrefab.name.ToLower()))
                {
                    blackPiecePool.Enqueue(piece);
                    return;
                }
            }
            
            if (whitePiecePrefab != null)
            {
                if (pieceName.Contains("white") || pieceName.Contains(whitePiecePrefab.name.ToLower()))
                {
                    whitePiecePool.Enqueue(piece);
                    return;
                }
            }
            
            // 无法确定归属，直接销毁
            Destroy(piece);
        }
    }

    /// <summary>
    /// Builds thirteen horizontal lines, then thirteen vertical ones, each on its own child
    /// GameObject.
    /// </summary>
    private void CreateBoard()
    {
        // 创建水平线
        horizontalLines = new LineRenderer[boardSize];
        for (int i = 0; i < boardSize; i++)
        {
            horizontalLines[i] = CreateLine();
            SetLinePoints(horizontalLines[i], true, i);
        }

        // 创建垂直线
        verticalLines = new LineRenderer[boardSize];
        for (int i = 0; i < boardSize; i++)
        {
            verticalLines[i] = CreateLine();
            SetLinePoints(verticalLines[i], false, i);
        }
    }

    /// <summary>
    /// Local-space points make the lines move, rotate and scale with the board, which is also how
    /// stones are positioned.
    /// </summary>
    private LineRenderer CreateLine()
    {
        GameObject lineObj = new GameObject("BoardLine");
        lineObj.transform.SetParent(transform);
        
        LineRenderer line = lineObj.AddComponent<LineRenderer>();
        line.material = boardMaterial;
        line.startColor = line.endColor = lineColor;
        line.startWidth = line.endWidth = lineWidth;
        line.positionCount = 2;
        line.useWorldSpace = false;
        
        return line;
    }

    private void SetLinePoints(LineRenderer line, bool isHorizontal, int index)
    {
        // For 13 lines both ends lie at -6 and 6, and index 0 to 12 maps to -6 to 6, giving one
        // local unit between lines. Horizontal lines run along X at z = position, and vertical
        // lines run along Z at x = position.
        float halfBoard = -(boardSize - 1) / 2f;
        float halfBoardPos = (boardSize - 1) / 2f;
        float position = halfBoard + index;

        if (isHorizontal)
        {
            line.SetPosition(0, new Vector3(halfBoard, 0, position));
            line.SetPosition(1, new Vector3(halfBoardPos, 0, position));
        }
        else
        {
            line.SetPosition(0, new Vector3(position, 0, halfBoard));
            line.SetPosition(1, new Vector3(position, 0, halfBoardPos));
        }
    }

    private void Update()
    {
        // 只有在黑子回合且游戏进行中才处理触摸
        if (GoGameManager.Instance.CurrentPlayer == GoGameManager.Player.Black && 
            GoGameManager.Instance.CurrentGameState == GoGameManager.GameState.Playing)
        {
            // 检查触摸冷却
            if (Time.time - lastTouchTime < touchCooldown)
                return;

            Vector2 touchPosition = Vector2.zero;
            bool hasTouch = false;

            // 移动端触摸检测
            if (Input.touchCount > 0)
            {
                Touch touch = Input.GetTouch(0);
                if (touch.phase == TouchPhase.Began)
                {
                    touchPosition = touch.position;
                    hasTouch = true;
                    lastTouchTime = Time.time;
                }
            }
            // 鼠标点击（编辑器和PC平台）
            else if (Input.GetMouseButtonDown(0))
            {
                touchPosition = Input.mousePosition;
                hasTouch = true;
                lastTouchTime = Time.time;
            }

            if (hasTouch)
            {
                ProcessInput(touchPosition);
            }
        }
    }

    /// <summary>
    /// Needs a collider under the pointer. With no hit, or with no camera, nothing happens.
    /// </summary>
    private void ProcessInput(Vector2 screenPosition)
    {
        if (mainCamera == null) return;

        // 创建射线检测点击位置
        Ray ray = mainCamera.ScreenPointToRay(screenPosition);
        RaycastHit hit;

        if (Physics.Raycast(ray, out hit))
        {
            // 将点击位置转换为棋盘坐标
            Vector3 localPoint = transform.InverseTransformPoint(hit.point);
            int boardX = Mathf.RoundToInt(localPoint.x + (GoGameManager.BOARD_SIZE - 1) / 2f);
            int boardZ = Mathf.RoundToInt(localPoint.z + (GoGameManager.BOARD_SIZE - 1) / 2f);

            // 检查坐标是否在棋盘范围内
            if (boardX >= 0 && boardX < GoGameManager.BOARD_SIZE &&
                boardZ >= 0 && boardZ < GoGameManager.BOARD_SIZE)
            {
                // 尝试落子
                if (GoGameManager.Instance.TryPlacePiece(boardX, boardZ))
                {
                    PlacePiece(boardX, boardZ, GoGameManager.Player.Black);
                }
            }
        }
    }

    /// <summary>
    /// Does no occupancy or range check, so callers must validate first. Cell (0, 0) maps to local
    /// (-6, 0.1, -6) and cell (6, 6) to the centre (0, 0.1, 0). The 0.1 height keeps the stone
    /// above the lines.
    /// </summary>
    public void PlacePiece(int x, int z, GoGameManager.Player player)
    {
        float halfBoard = -(boardSize - 1) / 2f;
        Vector3 position = new Vector3(
            halfBoard + x,
            0.1f,
            halfBoard + z
        );

        GameObject piecePrefab;
        if (player == GoGameManager.Player.Black)
        {
            piecePrefab = blackPiecePrefab;
        }
        else
        {
            piecePrefab = whitePiecePrefab;
        }

        GameObject piece = GetPieceFromPool(piecePrefab);
        // The position is set after parenting, in AnimatePiecePlacement, and it is a local
        // position. This means the stone follows the board's transform like the grid lines do.
        piece.transform.SetParent(transform);
        
        // 使用协程实现落子动画效果
        Coroutine animationCoroutine = StartCoroutine(AnimatePiecePlacement(piece, position));
        
        // 添加到协程队列
        activeCoroutines.Enqueue(animationCoroutine);
        
        pieces.Add(piece);
    }
    
    /// <summary>
    /// Drops the stone 0.3 units over 0.15 s with the smoothstep curve t*t*(3-2t). For example, at
    /// a quarter of the time it has covered 0.15625 of the distance.
    /// </summary>
    private IEnumerator AnimatePiecePlacement(GameObject piece, Vector3 targetPosition)
    {
        // 初始位置：稍微高于目标位置
        Vector3 startPosition = targetPosition + new Vector3(0, 0.3f, 0);
        piece.transform.localPosition = startPosition;
        
        // 动画参数
        float duration = 0.15f;
        float elapsed = 0f;
        
        while (elapsed < duration)
        {
            float t = elapsed / duration;
            // 平滑缓动曲线
            t = t * t * (3f - 2f * t);
            
            // 更新位置
            piece.transform.localPosition = Vector3.Lerp(startPosition, targetPosition, t);
            
            // 更新时间
            elapsed += Time.deltaTime;
            yield return null;
        }
        
        // 确保最终位置正确
        piece.transform.localPosition = targetPosition;
    }

    /// <summary>
    /// Stones interrupted mid-drop are still returned to their pools. Their height is reset on
    /// reuse because AnimatePiecePlacement sets the start position first.
    /// </summary>
    public void ClearBoard()
    {
        // 停止所有活跃的协程
        while (activeCoroutines.Count > 0)
        {
            Coroutine coroutine = activeCoroutines.Dequeue();
            if (coroutine != null)
            {
                StopCoroutine(coroutine);
            }
        }
        
        // 清理棋子 - 返回到对象池而不是销毁
        foreach (GameObject piece in pieces)
        {
            ReturnPieceToPool(piece);
        }
        pieces.Clear();
    }
    
    private void OnDestroy()
    {
        // 停止所有协程
        StopAllCoroutines();
        
        // 取消所有Invoke调用
        CancelInvoke();
        
        // 清理所有棋子
        ClearBoard();
        
        // 清空对象池
        CleanupPiecePool(blackPiecePool);
        CleanupPiecePool(whitePiecePool);
        
        // 清理棋盘线条
        CleanupLineRenderers(horizontalLines);
        CleanupLineRenderers(verticalLines);
        
        // 置空引用以帮助GC
        horizontalLines = null;
        verticalLines = null;
        mainCamera = null;
        
        Debug.Log("[GoBoard] 棋盘资源已完全清理");
    }
    
    /// <summary>
    /// Empties the queue completely and destroys each stone immediately instead of at the end of
    /// the frame.
    /// </summary>
    private void CleanupPiecePool(Queue<GameObject> piecePool)
    {
        while (piecePool.Count > 0)
        {
            GameObject piece = piecePool.Dequeue();
            if (piece != null)
            {
                DestroyImmediate(piece);
            }
        }
    }
    
    private void CleanupLineRenderers(LineRenderer[] lineArray)
    {
        if (lineArray != null)
        {
            foreach (LineRenderer line in lineArray)
            {
                if (line != null && line.gameObject != null)
                {
                    DestroyImmediate(line.gameObject);
                }
            }
        }
    }
}
