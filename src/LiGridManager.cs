/*
 * Maintains a rows-by-columns board of LiGridNode cells centred on the world origin and tracks the
 * line currently being drawn across it. InitializeGrid takes node objects from a reusable pool (or
 * instantiates them), places them nodeSpacing apart and links each to its four neighbours, and
 * GetClosestNode maps a world point back to a cell. A path is built either step by step with
 * StartNewPath then ExtendPath, or in one go with FindPath's breadth-first search, and its non-dot
 * nodes are marked occupied in the line colour. FinalizeCurrentPath shields those nodes from later
 * ClearCurrentPath calls until RemoveFinalizedNodes or ClearAllPaths releases them.
 */
using UnityEngine;
using System.Collections.Generic;

public class LiGridManager : MonoBehaviour
{
    [Header("网格设置")]
    public int rows = 9;
    public int columns = 9;
    /// <summary>
    /// Distance in world units between neighbouring node centres; GetClosestNode divides by it, so
    /// zero would break the position-to-cell lookup.
    /// </summary>
    public float nodeSpacing = 1f;
    public float nodeScale = 0.4f; // 控制节点的大小

    [Header("性能优化设置")]
    public bool enableNodePooling = true;
    /// <summary>
    /// Number of inactive node objects created in Awake; a grid with more cells makes
    /// GetNodeFromPool instantiate the extra objects. The default of 100 covers the 81 cells of a 9
    /// by 9 grid.
    /// </summary>
    public int initialPoolSize = 100;

    public GameObject gridNodePrefab;
    [Header("引用")]
    public Transform gridContainer;

    /// <summary>
    /// Indexed [row, column]; row 0 is the bottom row (lowest y) and column 0 the leftmost. A cell
    /// stays null when its object has no LiGridNode component.
    /// </summary>
    private LiGridNode[,] grid;

    // 当前路径
    private List<LiGridNode> currentPath = new List<LiGridNode>();
    // 已固化的路径节点引用（用于多线条清除判定）
    private HashSet<LiGridNode> finalizedPathNodes = new HashSet<LiGridNode>();
    // 当前连线颜色
    private Color currentLineColor;
    
    // 节点池
    private Queue<GameObject> nodePool = new Queue<GameObject>();
    // 活跃节点引用
    private List<GameObject> activeNodes = new List<GameObject>();

    /// <summary>
    /// Runs before any InitializeGrid call, so pooled objects already exist for the first grid; the
    /// pool is only pre-filled here, so after CleanupResources empties it every node is
    /// instantiated on demand.
    /// </summary>
    private void Awake()
    {
        // 注册场景卸载事件，确保场景切换时释放资源
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded += OnSceneUnloaded;
        
        // 初始化节点池
        if (enableNodePooling)
        {
            InitializeNodePool();
        }
    }

    private void InitializeNodePool()
    {
        // Without a prefab the pool stays empty and nothing is created.
        if (gridNodePrefab == null) return;

        // 预创建节点池
        for (int i = 0; i < initialPoolSize; i++)
        {
            GameObject node = Instantiate(gridNodePrefab);
            node.SetActive(false);
            nodePool.Enqueue(node);
        }
    }

    // 从节点池获取节点
    private GameObject GetNodeFromPool()
    {
        // Pooled objects are reactivated here, while newly instantiated ones are already active;
        // either way the object is tracked in activeNodes so CleanupResources can find it.
        if (nodePool.Count > 0)
        {
            GameObject node = nodePool.Dequeue();
            node.SetActive(true);
            activeNodes.Add(node);
            return node;
        }
        else
        {
            // 池已空，动态创建新节点
            GameObject node = Instantiate(gridNodePrefab);
            activeNodes.Add(node);
            return node;
        }
    }

    // 返回节点到池中
    private void ReturnNodeToPool(GameObject node)
    {
        if (node == null) return;

        // Deactivated and detached from gridContainer so an idle object does not sit in the board
        // hierarchy; activeNodes.Remove is why CleanupResources walks that list backwards.
        node.SetActive(false);
        node.transform.parent = null;
        activeNodes.Remove(node);

        // With pooling off the object is destroyed instead, so nothing released this way can be
        // reused.
        if (enableNodePooling)
        {
            nodePool.Enqueue(node);
        }
        else
        {
            // 不使用池时直接销毁
            Destroy(node);
        }
    }

    /// <summary>
    /// Unsubscribes first so a later scene unload cannot call into a destroyed manager, then
    /// releases everything.
    /// </summary>
    private void OnDestroy()
    {
        // 取消场景卸载事件注册
        UnityEngine.SceneManagement.SceneManager.sceneUnloaded -= OnSceneUnloaded;
        
        // 释放资源
        CleanupResources();
    }

    /// <summary>
    /// sceneUnloaded is raised for every unloaded scene, not only the one holding this manager, so
    /// any unload wipes the grid and pool; InitializeGrid must be called again before the board is
    /// used.
    /// </summary>
    private void OnSceneUnloaded(UnityEngine.SceneManagement.Scene scene)
    {
        // 场景卸载时释放资源
        CleanupResources();
    }

    /// <summary>
    /// Order matters: paths are cleared while grid still exists so occupancy and colours reset,
    /// then active nodes go back to the pool, and only then is the pool drained and each object
    /// destroyed, so with pooling on every node object ends up destroyed.
    /// </summary>
    private void CleanupResources()
    {
        // 清除路径
        ClearAllPaths();
        
        // 清除所有节点
        for (int i = activeNodes.Count - 1; i >= 0; i--)
        {
            // Iterates backwards because ReturnNodeToPool removes the entry from activeNodes; a
            // forward loop would skip the element after each removal.
            if (activeNodes[i] != null)
            {
                ReturnNodeToPool(activeNodes[i]);
            }
        }
        // Drops any entries left over, such as already-destroyed objects that compared equal to
        // null and were skipped above.
        activeNodes.Clear();
        
        // 清除对象池
        while (nodePool.Count > 0)
        {
            GameObject node = nodePool.Dequeue();
            if (node != null)
            {
                Destroy(node);
            }
        }
        
        // 清除网格引用
        if (grid != null)
        {
            // Breaks every neighbour link so nodes no longer reference each other once the array
            // is released.
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    if (grid[i, j] != null)
                    {
                        // 清除邻居引用
                        for (int d = 0; d < 4; d++)
                        {
                            grid[i, j].neighbors[d] = null;
                        }
                    }
                }
            }
            grid = null;
        }
        
        // 清除路径引用
        currentPath.Clear();
        
        // 强制垃圾回收
        System.GC.Collect();
    }

    // 创建网格
    public void InitializeGrid()
    {
        // 如果已存在网格，先清除
        if (grid != null)
        {
            // Old nodes go back to the pool before a fresh array is allocated. The loops in
            // ClearGrid use the old array's own dimensions, so rows and columns may change first.
            ClearGrid();
        }

        grid = new LiGridNode[rows, columns];

        // 计算网格起始位置（居中）
        float startX = -(columns - 1) * nodeSpacing / 2;
        // Offsets centre the grid on the origin: with 9 columns and spacing 1, startX = -(8 * 1) /
        // 2 = -4, so columns 0 to 8 sit at x = -4 to 4; rows grow upwards in y the same way.
        float startY = -(rows - 1) * nodeSpacing / 2;

        // 创建网格节点
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                // 计算节点位置
                float x = startX + j * nodeSpacing;
                float y = startY + i * nodeSpacing;
                Vector3 position = new Vector3(x, y, 0);

                // 从池中获取或创建节点
                GameObject nodeObj;
                if (enableNodePooling)
                {
                    nodeObj = GetNodeFromPool();
                    nodeObj.transform.parent = gridContainer;
                    // Set in world space, so the layout is centred on the world origin wherever
                    // gridContainer sits; the Instantiate branch below also takes a world
                    // position, which GetClosestNode relies on.
                    nodeObj.transform.position = position;
                    nodeObj.transform.rotation = Quaternion.identity;
                }
                else
                {
                    nodeObj = Instantiate(gridNodePrefab, position, Quaternion.identity, gridContainer);
                    activeNodes.Add(nodeObj);
                }
                
                // The name uses (row,column), matching the node component's ToString.
                nodeObj.name = $"GridNode_({i},{j})";

                // 设置节点缩放
                nodeObj.transform.localScale = new Vector3(nodeScale, nodeScale, 1f);

                // 获取节点组件
                LiGridNode node = nodeObj.GetComponent<LiGridNode>();
                // Objects without a LiGridNode leave their cell null, which SetupNeighbors skips
                // and which then appears as a null neighbour to adjacent cells.
                if (node != null)
                {
                    node.row = i;
                    node.column = j;
                    grid[i, j] = node;
                }
            }
        }

        // 设置节点之间的邻居关系（4方向）
        SetupNeighbors();
    }

    // 设置节点之间的邻居关系
    private void SetupNeighbors()
    {
        // UP links to row i + 1 because rows increase in y; edge cells skip the outward direction.
        for (int i = 0; i < rows; i++)
        {
            for (int j = 0; j < columns; j++)
            {
                LiGridNode node = grid[i, j];

                if (node == null) continue;

                // 上
                if (i < rows - 1)
                {
                    node.SetNeighbor(LiGridNode.UP, grid[i + 1, j]);
                }

                // 右
                if (j < columns - 1)
                {
                    node.SetNeighbor(LiGridNode.RIGHT, grid[i, j + 1]);
                }

                // 下
                if (i > 0)
                {
                    node.SetNeighbor(LiGridNode.DOWN, grid[i - 1, j]);
                }

                // 左
                if (j > 0)
                {
                    node.SetNeighbor(LiGridNode.LEFT, grid[i, j - 1]);
                }
            }
        }
    }

    // 清除网格
    private void ClearGrid()
    {
        if (grid == null) return;

        // Uses the array's own dimensions, not rows and columns, which may already hold the size
        // of the grid about to be built.
        for (int i = 0; i < grid.GetLength(0); i++)
        {
            for (int j = 0; j < grid.GetLength(1); j++)
            {
                if (grid[i, j] != null && grid[i, j].gameObject != null)
                {
                    // Returning to the pool only deactivates and detaches the object; its
                    // LiGridNode fields keep their values.
                    ReturnNodeToPool(grid[i, j].gameObject);
                }
            }
        }

        grid = null;
    }

    // 获取网格位置对应的节点
    public LiGridNode GetClosestNode(Vector3 position)
    {
        if (grid == null)
        {
            return null;
        }

        // 原点始终为0,0
        // 计算最近的行列（使用浮点数计算后取整，提高性能）
        float startX = -(columns - 1) * nodeSpacing / 2;
        float startY = -(rows - 1) * nodeSpacing / 2;
        
        // Inverts the InitializeGrid layout: with 9 columns and spacing 1, x = 1.3 gives (1.3 + 4)
        // / 1 = 5.3, rounded to column 5. Points off the board are clamped to the nearest edge
        // cell, so a position never returns null by itself, only when the grid or that cell is
        // null.
        int closestRow = Mathf.RoundToInt((position.y - startY) / nodeSpacing);
        int closestColumn = Mathf.RoundToInt((position.x - startX) / nodeSpacing);
        
        // 确保行列在有效范围内（使用Mathf.Clamp优化）
        closestRow = Mathf.Clamp(closestRow, 0, rows - 1);
        closestColumn = Mathf.Clamp(closestColumn, 0, columns - 1);
        
        // 🔧 调试：输出计算过程
        Debug.Log($"[GetClosestNode] 输入位置:{position} -> 计算行列:({closestRow},{closestColumn}) | startX:{startX}, startY:{startY}, spacing:{nodeSpacing}");

        return grid[closestRow, closestColumn];
    }

    // 获取指定行列的节点
    public LiGridNode GetNodeAt(int row, int column)
    {
        // Out-of-range indices return null rather than throwing, checked against rows and columns
        // before the grid itself.
        if (row < 0 || row >= rows || column < 0 || column >= columns)
        {
            return null;
        }

        if (grid == null) return null;
        return grid[row, column];
    }

    // 开始新的连线路径
    public void StartNewPath(LiGridNode startNode, Color lineColor)
    {
        // Releases the previous path's unfinalized nodes before starting over.
        ClearCurrentPath();
        currentPath.Add(startNode);
        // 一字点起点不占用格子
        if (!startNode.isDotNode)
        {
            startNode.SetOccupied(true, lineColor);
        }
        // Kept for ExtendPath, which uses it both to colour nodes and to check dot colours.
        currentLineColor = lineColor;
    }

    // 扩展路径到指定节点
    public bool ExtendPath(LiGridNode node)
    {
        // Fails until StartNewPath or a successful FindPath has put a first node in place.
        if (currentPath.Count == 0) return false;

        LiGridNode lastNode = currentPath[currentPath.Count - 1];

        // 检查是否是相邻节点
        bool isNeighbor = false;
        // Only the four stored neighbour links count, so diagonal or distant nodes are rejected.
        for (int i = 0; i < 4; i++)
        {
            if (lastNode.neighbors[i] == node)
            {
                isNeighbor = true;
                break;
            }
        }

        // After adjacency two more checks follow: a dot of another colour is always refused, and
        // an occupied node is refused unless it is the path's first node or a dot of this colour.
        // Non-dot nodes already on this path are occupied, so dragging back over them fails unless
        // it reaches the start.
        if (!isNeighbor) return false;

        // 一字点：禁止经过其他颜色的一字点
        if (node.isDotNode && node.dotColor != currentLineColor) return false;

        // 节点已被其他颜色连线占用，不能穿过（但可以回溯到自己的起点或延伸到自己的一字点）
        if (node.isOccupied && node != currentPath[0] && !(node.isDotNode && node.dotColor == currentLineColor)) return false;

        // 扩展路径
        currentPath.Add(node);
        // 一字点不占用格子
        if (!node.isDotNode)
        {
            // Dots are appended but never marked occupied, so their sprite is left unchanged and
            // they stay open to later lines of their colour.
            node.SetOccupied(true, currentLineColor);
        }

        // 播放节点扫过音效
        if (LiGameManager.Instance != null && LiGameManager.Instance.uiManager != null)
        {
            LiGameManager.Instance.uiManager.PlayNodePassSound();
        }

        return true;
    }

    // 获取当前路径的位置列表
    public List<Vector3> GetCurrentPathPositions()
    {
        // Positions come in path order, start first, read from each node's transform at call time.
        List<Vector3> positions = new List<Vector3>();
        foreach (LiGridNode node in currentPath)
        {
            positions.Add(node.GetPosition());
        }
        return positions;
    }

    // 清除当前路径（支持回溯）
    public void ClearCurrentPath()
    {
        // 清除当前路径节点占用（排除已固化的节点）
        foreach (LiGridNode node in currentPath)
        {
            // Finalized nodes and dots keep their state; only this line's own unprotected cells
            // are released.
            if (node != null && !finalizedPathNodes.Contains(node) && !node.isDotNode)
            {
                node.isOccupied = false;
                node.SetOccupied(false);
            }
        }
        currentPath.Clear();
    }

    // 获取当前路径的节点列表（供外部计算路径长度）
    public List<LiGridNode> GetCurrentPathNodes()
    {
        // Returns a copy, so callers can change the list without touching currentPath.
        return new List<LiGridNode>(currentPath);
    }

    // 查找路径
    public bool FindPath(LiGridNode startNode, LiGridNode endNode, Color lineColor)
    {
        // Null endpoints fail before anything is cleared; past this point the previous current
        // path is released even when no route is found, leaving currentPath empty.
        if (startNode == null || endNode == null) return false;

        // 先清除当前路径（内部已跳过固化节点）
        ClearCurrentPath();
        
        // cameFrom holds each node's predecessor for rebuilding the route; visited is marked on
        // enqueue, so each node enters the queue at most once.
        Dictionary<LiGridNode, LiGridNode> cameFrom = new Dictionary<LiGridNode, LiGridNode>();
        Queue<LiGridNode> openQueue = new Queue<LiGridNode>();
        HashSet<LiGridNode> visited = new HashSet<LiGridNode>();

        // 初始化
        openQueue.Enqueue(startNode);
        visited.Add(startNode);

        // 广度优先搜索
        while (openQueue.Count > 0)
        {
            // Breadth-first order means the end is first dequeued along a route with the fewest
            // steps, with ties settled by the neighbour order UP, RIGHT, DOWN, LEFT.
            LiGridNode current = openQueue.Dequeue();

            // 找到终点
            if (current == endNode)
            {
                // 重建路径
                List<LiGridNode> path = new List<LiGridNode>();
                LiGridNode temp = endNode;

                // Walks predecessors back from the end; if start equals end the loop is skipped
                // and the path is the single start node.
                while (temp != startNode)
                {
                    path.Add(temp);
                    temp = cameFrom[temp];
                }
                path.Add(startNode);
                path.Reverse();

                // 验证路径上的一字点：若路径中经过了其他颜色的一字点，路径无效
                bool pathValid = true;
                // Checks only interior nodes, so either endpoint may be a dot of any colour.
                for (int k = 1; k < path.Count - 1; k++)
                {
                    if (path[k].isDotNode && path[k].dotColor != lineColor)
                    {
                        pathValid = false;
                        break;
                    }
                }
                if (!pathValid) return false;

                // 应用路径
                currentPath = path;
                currentLineColor = lineColor;
                foreach (LiGridNode node in currentPath)
                {
                    if (!node.isDotNode)
                    {
                        node.SetOccupied(true, lineColor);
                    }
                }

                return true;
            }

            // 遍历四个方向的邻居
            for (int i = 0; i < 4; i++)
            {
                LiGridNode neighbor = current.neighbors[i];

                if (neighbor != null && !visited.Contains(neighbor))
                {
                    // 检查节点是否可通行（不能非法占用他人节点）
                    bool isPassable = !neighbor.isOccupied || neighbor == endNode;
                    
                    // 一字点特殊通过规则
                    if (neighbor.isDotNode)
                    {
                        // 同一颜色的一字点可以通过（形成完整路径）
                        // 不同颜色的一字点不可穿越
                        isPassable = (neighbor.dotColor == lineColor) || (neighbor == endNode);
                    }
                    
                    // For dots the occupancy result above is overridden: a dot of the line colour
                    // or the end node passes even if occupied, and any other dot blocks.
                    if (isPassable)
                    {
                        visited.Add(neighbor);
                        cameFrom[neighbor] = current;
                        openQueue.Enqueue(neighbor);
                    }
                }
            }
        }

        // 没有找到路径
        return false;
    }

    // 固化当前路径
    public void FinalizeCurrentPath()
    {
        // 将当前路径的节点加入已固化节点集合
        foreach (LiGridNode node in currentPath)
        {
            // Dots on the path are stored too, and currentPath itself is kept; until removed,
            // these nodes are skipped by ClearCurrentPath and stay occupied.
            if (node != null)
            {
                finalizedPathNodes.Add(node);
            }
        }
        Debug.Log($"[FinalizeCurrentPath] 固化路径节点数:{currentPath.Count}, 总固化节点数:{finalizedPathNodes.Count}");
    }
    
    // 移除已固化的节点
    public void RemoveFinalizedNodes(List<LiGridNode> nodes)
    {
        // Only drops the protection; occupancy and colour stay as they are until a
        // ClearCurrentPath covering these nodes or ClearAllPaths resets them.
        foreach (LiGridNode node in nodes)
        {
            if (node != null)
            {
                finalizedPathNodes.Remove(node);
            }
        }
        Debug.Log($"[RemoveFinalizedNodes] 移除固化节点数:{nodes.Count}, 剩余固化节点数:{finalizedPathNodes.Count}");
    }

    // 清除所有路径（包括已固化的）
    public void ClearAllPaths()
    {
        // ClearCurrentPath runs while finalized nodes are still protected, so the loop below is
        // what frees them; dots are skipped throughout and keep their state.
        ClearCurrentPath();
        finalizedPathNodes.Clear();
        
        // 清除所有节点的占用状态
        if (grid != null)
        {
            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    if (grid[i, j] != null && !grid[i, j].isDotNode)
                    {
                        grid[i, j].isOccupied = false;
                        grid[i, j].SetOccupied(false);
                    }
                }
            }
        }
        
        currentPath.Clear();
    }
}
