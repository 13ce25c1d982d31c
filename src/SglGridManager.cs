/*
 * Holds the fruit board as a width×height array of SglFruit, with each fruit also storing its own
 * gridX and gridY; every move updates both. GenerateGrid fills every cell with a random fruit.
 * RemoveFruits empties cells, and the DropAndRefillFruits coroutine then packs each column
 * downward and refills the emptied top cells while the per-game refill stock lasts. Row 0 is the
 * bottom, and cell positions are measured from the container's centre.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// 网格管理器
/// 生成水果网格、判断相邻、移除水果、下落和补充
/// The size and the number of kinds come from SglGameManager. Row 0 is the bottom; fruits fall
/// down into emptied cells. Refills come from a stock of refillFruitCount fruits per game; once
/// it is spent the board only drains, until fewer than three fruits are left and the game ends.
/// </summary>
public class SglGridManager : MonoBehaviour
{
    [Header("网格配置")]
    public GameObject fruitPrefab;          // 水果预制体
    public RectTransform gridContainer;     // 水果的父物体（网格中心）
    public float cellSize = 130f;           // 格子大小（像素）
    public int refillFruitCount = 30;       // 每局可补充的水果数量

    [Header("动画配置")]
    public float dropDuration = 0.3f;       // 下落动画时间

    // 网格数据
    private SglFruit[,] grid;
    private int width;
    private int height;
    private int refillsLeft;

    /// <summary>
    /// 生成新的网格（先清掉旧的）
    /// </summary>
    public void GenerateGrid()
    {
        ClearGrid();
        SglGameManager gameManager = SglGameManager.Instance;
        // Without a game manager the board defaults to 7×7.
        width = gameManager != null ? gameManager.gridWidth : 7;
        height = gameManager != null ? gameManager.gridHeight : 7;
        // The refill stock is reset only here, so it spans one whole game.
        refillsLeft = refillFruitCount;
        grid = new SglFruit[width, height];

        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                grid[x, y] = CreateFruit(x, y, CellPosition(x, y));
            }
        }
    }

    /// <summary>
    /// 两个水果是否上下或左右相邻
    /// </summary>
    public bool AreAdjacent(SglFruit a, SglFruit b)
    {
        if (a == null || b == null) return false;
        // Requires a Manhattan distance of exactly one: a diagonal pair gives 2, and a fruit
        // compared with itself gives 0.
        return Mathf.Abs(a.gridX - b.gridX) + Mathf.Abs(a.gridY - b.gridY) == 1;
    }

    /// <summary>
    /// 从网格中移除并销毁水果
    /// </summary>
    public void RemoveFruits(List<SglFruit> fruits)
    {
        foreach (SglFruit fruit in fruits)
        {
            if (fruit == null) continue;
            // The cell is cleared only if it still holds this fruit, but the fruit is destroyed
            // either way.
            if (grid != null && grid[fruit.gridX, fruit.gridY] == fruit)
            {
                grid[fruit.gridX, fruit.gridY] = null;
            }
            Destroy(fruit.gameObject);
        }
    }

    /// <summary>
    /// 水果下落填补空格，再从上方补充新水果（补充数量用完为止）
    /// </summary>
    public IEnumerator DropAndRefillFruits()
    {
        if (grid == null) yield break;

        for (int x = 0; x < width; x++)
        {
            // 下落：把本列的水果依次压到底部
            int nextY = 0;
            for (int y = 0; y < height; y++)
            {
                SglFruit fruit = grid[x, y];
                if (fruit == null) continue;
                if (y != nextY)
                {
                    grid[x, y] = null;
                    grid[x, nextY] = fruit;
                    fruit.gridY = nextY;
                    fruit.name = $"Fruit_{x}_{nextY}";
                    fruit.PlayMoveAnimation(CellPosition(x, nextY), dropDuration);
                }
                nextY++;
            }

            // 补充：新水果从网格上方落入空格
            for (int y = nextY; y < height && refillsLeft > 0; y++)
            {
                refillsLeft--;
                // Each new fruit starts as many rows above the board as the column has empty
                // cells. Example: height 7 and nextY 5 start the fruits for rows 5 and 6 at rows 7
                // and 8, so each falls two rows.
                SglFruit fruit = CreateFruit(x, y, CellPosition(x, y + height - nextY));
                grid[x, y] = fruit;
                fruit.PlayMoveAnimation(CellPosition(x, y), dropDuration);
            }
        }

        // All drops start together with the same duration, so one wait covers every animation.
        yield return new WaitForSeconds(dropDuration);
    }

    /// <summary>
    /// 网格中剩余的水果数量
    /// </summary>
    public int GetFruitCount()
    {
        int count = 0;
        if (grid == null) return count;
        foreach (SglFruit fruit in grid)
        {
            if (fruit != null) count++;
        }
        return count;
    }

    /// <summary>
    /// 销毁所有水果
    /// </summary>
    public void ClearGrid()
    {
        if (grid == null) return;
        foreach (SglFruit fruit in grid)
        {
            if (fruit != null) Destroy(fruit.gameObject);
        }
        // A null grid makes GetFruitCount return 0 and makes DropAndRefillFruits do nothing until
        // GenerateGrid runs again.
        grid = null;
    }

    // 创建一个随机种类的水果
    private SglFruit CreateFruit(int x, int y, Vector2 position)
    {
        GameObject fruitObj = Instantiate(fruitPrefab, gridContainer);
        fruitObj.name = $"Fruit_{x}_{y}";
        SglFruit fruit = fruitObj.GetComponent<SglFruit>();
        // Defaults to 6 kinds; the integer Random.Range excludes its maximum, so kinds run from 0
        // to types-1.
        int types = SglGameManager.Instance != null ? SglGameManager.Instance.fruitTypes : 6;
        fruit.InitializeFruit(Random.Range(0, types), x, y);
        ((RectTransform)fruitObj.transform).anchoredPosition = position;
        return fruit;
    }

    // 格子中心相对网格中心的位置
    private Vector2 CellPosition(int x, int y)
    {
        // Example: with width 7 and cellSize 130, column 0 sits at x -390 and column 3 at 0; an
        // even width puts the centre between two columns.
        return new Vector2((x - (width - 1) / 2f) * cellSize, (y - (height - 1) / 2f) * cellSize);
    }
}
