/*
 * Lays out a batch of cars on a half-unit grid covering the configured game area. GenerateCars
 * destroys the previous batch, validates its inputs and rebuilds the grid. It then lists one
 * candidate anchor per cell, sorts the candidates by distance from the area centre and fills them
 * outward until the requested count is reached or candidates run out. Each car covers two cells,
 * stacked for Up/Down and side by side for Left/Right, and the occupancy grid keeps later cars off
 * cells already taken. Per-column and per-row direction records keep vertical cars in one column,
 * and horizontal cars in one row, from facing opposite ways.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CarDirection = DaCarController.CarDirection;

public class DaCarGenerator : MonoBehaviour
{
    [Header("生成区域设置")]
    public float gameAreaWidth = 8f;
    public float gameAreaHeight = 6f;
    public Vector2 gameAreaCenter = Vector2.zero;

    [Header("汽车布局设置")]
    public float carWidth = 1f;
    public float carHeight = 1f;
    public float carSpacing = 0.05f;

    // 可用位置列表（按距离中心排序）
    private List<Vector2> availablePositions = new List<Vector2>();

    // 生成的汽车列表
    private List<GameObject> generatedCars = new List<GameObject>();

    // 防止在组件被销毁后访问
    private bool isDestroyed = false;

    // 网格系统
    private float gridCellSize = 0.5f; // 网格单元大小
    /// <summary>
    /// Indexed [x, y]. A true cell belongs to a car placed in the current run.
    /// </summary>
    private bool[,] gridOccupied; // 网格占用状态
    private int gridWidth, gridHeight; // 网格宽高
    private Vector2 gridStartPosition; // 网格起始位置

    // 方向管理
    private CarDirection?[] rowDirections; // 每个行的方向
    /// <summary>
    /// Each entry holds the direction of the last car placed in that line, or null if none yet.
    /// rowDirections is indexed by grid row and records horizontal cars; columnDirections is
    /// indexed by grid column and records vertical cars.
    /// </summary>
    private CarDirection?[] columnDirections; // 每个列的方向

    // 临时列表，避免重复分配
    private readonly List<CarDirection> tempDirectionList = new List<CarDirection>();
    /// <summary>
    /// Both lists are cleared and refilled on every use, so their contents are valid only until the
    /// next call of the method that fills them.
    /// </summary>
    private readonly List<GameObject> tempCarList = new List<GameObject>();

    void OnDestroy()
    {
        isDestroyed = true;
        // Destroys the cars this generator spawned before the arrays are dropped.
        ClearPreviousCars();
        availablePositions?.Clear();
        generatedCars?.Clear();
        tempDirectionList?.Clear();
        tempCarList?.Clear();
        gridOccupied = null;
        rowDirections = null;
        columnDirections = null;
    }

    /// <summary>
    /// 生成指定数量的汽车
    /// </summary>
    /// <param name="carCount">要生成的汽车数量</param>
    /// <param name="carPrefabs">所有可用的汽车预制体</param>
    /// <param name="parent">父级transform</param>
    /// <returns>实际生成的汽车数量</returns>
    public int GenerateCars(int carCount, GameObject[] carPrefabs, Transform parent)
    {
        // Returns 0 once this generator has been destroyed.
        if (isDestroyed) return 0;

        // 清理之前的汽车
        ClearPreviousCars();

        // 验证输入
        if (!ValidateInputs(carPrefabs, parent))
        {
            // The old cars were already cleared, so a failed validation leaves none of this
            // generator's cars behind.
            return 0;
        }

        // 初始化网格系统
        InitializeGrid();

        // 计算可用位置
        CalculateAvailablePositions();

        // 按距离中心排序可用位置
        SortPositionsByDistanceFromCenter();

        // 生成汽车
        int generatedCount = PlaceCars(carCount, carPrefabs, parent);

        // This can be less than carCount. With the default area there are 165 candidate anchors,
        // but neighbouring anchors share cells, so at most 96 cars (half of 192 cells) can fit.
        return generatedCount;
    }

    /// <summary>
    /// 初始化网格系统
    /// </summary>
    void InitializeGrid()
    {
        // Partial cells are dropped by flooring. The defaults 8 by 6 give 16 by 12 cells, starting
        // at (-4, -3) for a centre of zero. An area under two cells along either axis yields no
        // anchors at all.
        gridWidth = Mathf.FloorToInt(gameAreaWidth / gridCellSize);
        gridHeight = Mathf.FloorToInt(gameAreaHeight / gridCellSize);
        gridStartPosition = new Vector2(
            gameAreaCenter.x - gameAreaWidth * 0.5f,
            gameAreaCenter.y - gameAreaHeight * 0.5f
        );

        // Allocating fresh arrays each run is what resets occupancy; ClearPreviousCars only resets
        // the direction records.
        gridOccupied = new bool[gridWidth, gridHeight];
        rowDirections = new CarDirection?[gridHeight];
        columnDirections = new CarDirection?[gridWidth];
    }

    /// <summary>
    /// 检查网格位置是否可以放置汽车
    /// </summary>
    bool CanPlaceCarAt(int gridX, int gridY, CarDirection direction)
    {
        // Only upper bounds are tested. The anchors passed in come from the loops below and from
        // WorldToGridPosition on those loops' positions, so they are not negative.
        if (direction == CarDirection.Up || direction == CarDirection.Down)
        {
            // 垂直汽车：需要高度1，宽度0.5，检查自己和上一行
            return gridX < gridWidth &&
                   gridY < gridHeight - 1 && // 确保不超出边界
                   !gridOccupied[gridX, gridY] &&
                   !gridOccupied[gridX, gridY + 1];
        }
        else
        {
            // 水平汽车：需要宽度1，高度0.5，检查自己和右一列
            return gridX < gridWidth - 1 && // 确保不超出边界
                   gridY < gridHeight &&
                   !gridOccupied[gridX, gridY] &&
                   !gridOccupied[gridX + 1, gridY];
        }
    }

    /// <summary>
    /// 标记网格位置为已占用并记录方向
    /// </summary>
    void MarkGridOccupied(int gridX, int gridY, CarDirection direction)
    {
        // Each car overwrites its column's or row's record. GetRandomAvailableDirection rejects
        // the opposite direction, so within one run a record never flips.
        if (direction == CarDirection.Up || direction == CarDirection.Down)
        {
            // 垂直汽车占用两行，确保两行都存在
            if (gridX < gridWidth && gridY < gridHeight - 1)
            {
                gridOccupied[gridX, gridY] = true;
                gridOccupied[gridX, gridY + 1] = true;
            }
            // 记录该列的方向
            if (gridX < columnDirections.Length)
            {
                columnDirections[gridX] = direction;
            }
        }
        else
        {
            // 水平汽车占用两列，确保两列都存在
            if (gridX < gridWidth - 1 && gridY < gridHeight)
            {
                gridOccupied[gridX, gridY] = true;
                gridOccupied[gridX + 1, gridY] = true;
            }
            // 记录该行的方向
            if (gridY < rowDirections.Length)
            {
                rowDirections[gridY] = direction;
            }
        }
    }

    /// <summary>
    /// 网格坐标转世界坐标
    /// </summary>
    Vector2 GridToWorldPosition(int gridX, int gridY, CarDirection direction)
    {
        float posWidth, posHeight;

        if (direction == CarDirection.Up || direction == CarDirection.Down)
        {
            // 垂直汽车：宽度0.5，高度1
            posWidth = 0.5f * gridCellSize;
            posHeight = 1f * gridCellSize;
        }
        else
        {
            // 水平汽车：宽度1，高度0.5
            posWidth = 1f * gridCellSize;
            posHeight = 0.5f * gridCellSize;
        }

        // The result is the centre of the two-cell footprint. With start (-4, -3), anchor (2, 3)
        // facing Up gives (-2.75, -1.0), the middle of column 2, rows 3 and 4. Facing Right it
        // gives (-2.5, -1.25), the middle of columns 2 and 3, row 3.
        float worldX = gridStartPosition.x + gridX * gridCellSize + posWidth;
        float worldY = gridStartPosition.y + gridY * gridCellSize + posHeight;

        return new Vector2(worldX, worldY);
    }

    /// <summary>
    /// 世界坐标转网格坐标
    /// </summary>
    Vector2Int WorldToGridPosition(Vector2 worldPosition)
    {
        // The position is the centre of a two-cell footprint; half a cell back lands in its anchor cell.
        int gridX = Mathf.FloorToInt((worldPosition.x - gridStartPosition.x) / gridCellSize - 0.5f);
        // Both anchor (2, 3) centres come back to row 3: -1.0 gives 4 - 0.5 = 3.5, floored to 3,
        // and -1.25 gives 3.5 - 0.5 = 3.0, which is exactly 3.
        int gridY = Mathf.FloorToInt((worldPosition.y - gridStartPosition.y) / gridCellSize - 0.5f);
        return new Vector2Int(gridX, gridY);
    }

    /// <summary>
    /// 计算可用位置使用网格系统
    /// </summary>
    void CalculateAvailablePositions()
    {
        availablePositions.Clear();

        // 遍历所有可能的网格位置
        for (int gridX = 0; gridX < gridWidth - 1; gridX++) // 减1确保不超出边界
        {
            for (int gridY = 0; gridY < gridHeight - 1; gridY++) // 减1确保不超出边界
            {
                // 检查每个方向是否可以放置
                for (int dirIndex = 0; dirIndex < 4; dirIndex++)
                {
                    CarDirection direction = (CarDirection)dirIndex;

                    // The grid is still empty here, so Up always fits first and every stored
                    // position is the vertical centre of its anchor. PlaceCars turns it back into
                    // the anchor and recomputes the position for the direction it actually picks.
                    if (CanPlaceCarAt(gridX, gridY, direction))
                    {
                        // 获取世界位置
                        Vector2 worldPos = GridToWorldPosition(gridX, gridY, direction);

                        // 添加到可用位置
                        availablePositions.Add(worldPos);

                        // 一个位置只需要有一个可用方向就添加
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// 按距离中心排序可用位置
    /// </summary>
    void SortPositionsByDistanceFromCenter()
    {
        // OrderBy is stable, so positions at equal distance keep their column-major loop order.
        availablePositions = availablePositions
            .OrderBy(pos => Vector2.Distance(pos, gameAreaCenter))
            .ToList();
    }

    /// <summary>
    /// 在可用位置放置汽车
    /// </summary>
    /// <param name="carCount">要生成的汽车数量</param>
    /// <param name="carPrefabs">汽车预制体</param>
    /// <param name="parent">父级transform</param>
    /// <returns>实际生成的汽车数量</returns>
    int PlaceCars(int carCount, GameObject[] carPrefabs, Transform parent)
    {
        int generatedCount = 0;

        // 从中心向外逐个填充
        for (int i = 0; i < availablePositions.Count && generatedCount < carCount; i++)
        {
            // Stops early if this generator is destroyed partway through the fill.
            if (isDestroyed) break;

            Vector2 position = availablePositions[i];

            // 获取这个世界位置对应的网格坐标
            Vector2Int gridPos = WorldToGridPosition(position);
            int gridX = gridPos.x;
            int gridY = gridPos.y;

            // 获取这个位置可用的方向并随机选择一个
            CarDirection direction = GetRandomAvailableDirection(gridX, gridY);

            // The -1 cast means no direction fits. That happens when earlier cars took the cells,
            // or when every fitting direction opposes its column or row record, and the anchor is
            // then skipped.
            if (direction != (CarDirection)(-1))
            {
                // 重新计算世界位置
                Vector2 gridPosition = GridToWorldPosition(gridX, gridY, direction);

                // 随机选择一辆汽车预制体
                GameObject randomCarPrefab = GetRandomCarPrefab(carPrefabs);

                // Null only when the array has no non-null prefab, which ValidateInputs has
                // already ruled out.
                if (randomCarPrefab != null)
                {
                    // 生成汽车
                    GameObject newCar = CreateCarAtPosition(randomCarPrefab, gridPosition, parent);

                    // Occupancy and direction are recorded only after a successful spawn, so a
                    // failed one leaves its cells free for later anchors.
                    if (newCar != null)
                    {
                        // 设置汽车方向
                        SetCarDirection(newCar, direction);

                        // 标记网格被占用
                        MarkGridOccupied(gridX, gridY, direction);

                        // 添加到已生成列表
                        generatedCars.Add(newCar);

                        generatedCount++;
                    }
                }
            }
        }

        return generatedCount;
    }

    /// <summary>
    /// 获取指定位置的随机可用方向
    /// </summary>
    CarDirection GetRandomAvailableDirection(int gridX, int gridY)
    {
        tempDirectionList.Clear();

        // 检查所有方向是否适合当前位置
        List<CarDirection> availableDirections = tempDirectionList;
        for (int dirIndex = 0; dirIndex < 4; dirIndex++)
        {
            CarDirection direction = (CarDirection)dirIndex;
            if (CanPlaceCarAt(gridX, gridY, direction))
            {
                // 检查是否与已放置的汽车方向相反
                bool isValidDirection = true;

                // Vertical cars are checked against their column's record and horizontal cars
                // against their row's. A direction that matches the record, or a line with no
                // record, is allowed.
                if (direction == CarDirection.Up || direction == CarDirection.Down)
                {
                    // 垂直汽车：检查该列是否有已存在的方向，且与当前方向相反
                    if (gridX < columnDirections.Length && columnDirections[gridX].HasValue)
                    {
                        CarDirection columnDir = columnDirections[gridX].Value;
                        if (IsOppositeDirection(direction, columnDir))
                        {
                            isValidDirection = false;
                        }
                    }
                }
                else
                {
                    // 水平汽车：检查该行是否有已存在的方向，且与当前方向相反
                    if (gridY < rowDirections.Length && rowDirections[gridY].HasValue)
                    {
                        CarDirection rowDir = rowDirections[gridY].Value;
                        if (IsOppositeDirection(direction, rowDir))
                        {
                            isValidDirection = false;
                        }
                    }
                }

                if (isValidDirection)
                {
                    availableDirections.Add(direction);
                }
            }
        }

        // 随机选择一个可用方向
        if (availableDirections.Count > 0)
        {
            // Random.Range with int arguments excludes the upper bound, so each allowed direction
            // is equally likely.
            return availableDirections[UnityEngine.Random.Range(0, availableDirections.Count)];
        }

        // Not a declared member of the enum. PlaceCars compares against this same cast.
        return (CarDirection)(-1); // 无可用方向
    }

    /// <summary>
    /// 检查是否为相反方向
    /// </summary>
    bool IsOppositeDirection(CarDirection dir1, CarDirection dir2)
    {
        return (dir1 == CarDirection.Up && dir2 == CarDirection.Down) ||
               (dir1 == CarDirection.Down && dir2 == CarDirection.Up) ||
               (dir1 == CarDirection.Left && dir2 == CarDirection.Right) ||
               (dir1 == CarDirection.Right && dir2 == CarDirection.Left);
    }

    /// <summary>
    /// 在指定位置创建汽车
    /// </summary>
    /// <param name="prefab">汽车预制体</param>
    /// <param name="position">位置</param>
    /// <param name="parent">父级transform</param>
    /// <returns>生成的汽车对象</returns>
    GameObject CreateCarAtPosition(GameObject prefab, Vector2 position, Transform parent)
    {
        try
        {
            // The Vector2 position becomes a world-space point with z = 0.
            GameObject newCar = Instantiate(prefab, position, Quaternion.identity, parent);
            // Count is read before the car is added to the list, so names run Car_1, Car_2 and so
            // on within a run.
            newCar.name = $"Car_{generatedCars.Count + 1}";
            return newCar;
        }
        catch (System.Exception e)
        {
            // Any exception from Instantiate is logged and turned into a null return.
            Debug.LogError($"创建汽车失败: {e.Message}");
            return null;
        }
    }



    /// <summary>
    /// 设置汽车方向
    /// </summary>
    /// <param name="car">汽车对象</param>
    /// <param name="direction">方向</param>
    void SetCarDirection(GameObject car, CarDirection direction)
    {
        DaCarController carController = car.GetComponent<DaCarController>();
        // A prefab without DaCarController keeps its own orientation, while the grid still records
        // the chosen direction.
        if (carController != null)
        {
            carController.SetDirection(direction);
        }
    }

    /// <summary>
    /// 验证输入参数
    /// </summary>
    bool ValidateInputs(GameObject[] carPrefabs, Transform parent)
    {
        // Needs a parent and at least one non-null prefab. Null entries next to valid ones are
        // allowed, and GetRandomCarPrefab skips them.
        if (carPrefabs == null || carPrefabs.Length == 0)
        {
            Debug.LogError("汽车预制体数组为空！");
            return false;
        }

        if (parent == null)
        {
            Debug.LogError("父对象为空！");
            return false;
        }

        // 检查是否有非空预制体
        bool hasValidPrefab = false;
        foreach (GameObject prefab in carPrefabs)
        {
            if (prefab != null)
            {
                hasValidPrefab = true;
                break;
            }
        }

        if (!hasValidPrefab)
        {
            Debug.LogError("没有有效的汽车预制体！");
            return false;
        }

        return true;
    }



    /// <summary>
    /// 获取随机汽车预制体
    /// </summary>
    GameObject GetRandomCarPrefab(GameObject[] carPrefabs)
    {
        // The non-null list is rebuilt on each call. A prefab listed twice is picked twice as
        // often.
        tempCarList.Clear();

        // 收集有效的预制体列表
        foreach (GameObject prefab in carPrefabs)
        {
            if (prefab != null)
            {
                tempCarList.Add(prefab);
            }
        }

        if (tempCarList.Count == 0)
        {
            return null;
        }

        // 随机选择一辆汽车
        return tempCarList[UnityEngine.Random.Range(0, tempCarList.Count)];
    }

    /// <summary>
    /// 清理之前生成的汽车
    /// </summary>
    void ClearPreviousCars()
    {
        for (int i = generatedCars.Count - 1; i >= 0; i--)
        {
            // Cars already destroyed elsewhere compare equal to null under Unity's object equality
            // and are skipped.
            if (generatedCars[i] != null)
            {
                // Destroy is deferred to the end of the frame. Cleared cars never call
                // OnCarRemoved, because only a car's own RemoveFromGame does.
                Destroy(generatedCars[i]);
            }
        }
        generatedCars.Clear();
        
        // 重置方向记录
        if (rowDirections != null)
        {
            // Only the direction records are reset here; InitializeGrid replaces the occupancy
            // grid.
            for (int i = 0; i < rowDirections.Length; i++)
            {
                rowDirections[i] = null;
            }
        }
        if (columnDirections != null)
        {
            for (int i = 0; i < columnDirections.Length; i++)
            {
                columnDirections[i] = null;
            }
        }
    }
}
