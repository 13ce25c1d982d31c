/*
 * Moves the food to a random free cell of the snake's grid and rerolls its type and colour each
 * time SpawnFood is called. Cells are whole multiples of gridSize from -max to +max on each axis,
 * with the limits taken from the snake's screen boundaries (or 8 and 4 without a snake). A cell is
 * free when a physics overlap box finds no collider but the food's own, and the type comes from a
 * cumulative roll over typeWeights.
 */
using UnityEngine;

/// <summary>
/// 贪吃蛇的食物：被吃后换到网格上一个空格子，并随机换一种类型。
/// Normal and Golden grow the snake, Speed doubles its speed for a while, Short removes a segment
/// (SnSnake.ProcessFoodEffect). Cells are the snake's grid: multiples of gridSize within its
/// screen boundaries.
/// </summary>
public class SnFood : MonoBehaviour
{
    public enum FoodType
    {
        Normal,
        Golden,
        Speed,
        Short
    }

    public FoodType currentType = FoodType.Normal;

    [Header("网格")]
    public SnSnake snake;

    [Header("类型概率（Normal, Golden, Speed, Short）")]
    public float[] typeWeights = { 0.6f, 0.15f, 0.15f, 0.1f };
    public Color[] typeColors = { Color.red, Color.yellow, Color.cyan, Color.magenta };

    private SpriteRenderer spriteRenderer;

    private void Awake()
    {
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (snake == null)
        {
            snake = FindObjectOfType<SnSnake>();
        }
    }

    /// <summary>
    /// 在空格子上重新生成食物
    /// </summary>
    public void SpawnFood()
    {
        float grid = snake != null ? snake.gridSize : 1f;
        // Example: boundary 8 with grid 0.5 gives maxX 16, so x runs from -8 to 8; the +1 in the
        // Range call below is needed because the integer maximum is exclusive.
        int maxX = Mathf.FloorToInt((snake != null ? snake.screenBoundaryX : 8f) / grid);
        int maxY = Mathf.FloorToInt((snake != null ? snake.screenBoundaryY : 4f) / grid);

        // 随机找一个没有蛇身或墙的格子
        Vector3 position = transform.position;
        // If 100 tries all hit occupied cells, the food stays where it was but still gets a new
        // type.
        for (int attempt = 0; attempt < 100; attempt++)
        {
            Vector3 cell = new Vector3(Random.Range(-maxX, maxX + 1) * grid, Random.Range(-maxY, maxY + 1) * grid, 0f);
            if (IsFree(cell))
            {
                position = cell;
                break;
            }
        }
        transform.position = position;

        currentType = RandomType();
        // The colour is set only when typeColors has an entry for the type.
        if (spriteRenderer != null && (int)currentType < typeColors.Length)
        {
            spriteRenderer.color = typeColors[(int)currentType];
        }
    }

    private bool IsFree(Vector3 cell)
    {
        // Any collider in the 0.6×0.6 box other than the food's own marks the cell as taken.
        foreach (Collider2D hit in Physics2D.OverlapBoxAll(cell, new Vector2(0.6f, 0.6f), 0f))
        {
            if (hit.gameObject != gameObject)
            {
                return false;
            }
        }
        return true;
    }

    private FoodType RandomType()
    {
        float roll = Random.value;
        // Example: a roll of 0.7 becomes 0.1 after Normal and -0.05 after Golden, so Golden is
        // chosen. If the weights add up to less than 1, the leftover goes to Normal.
        for (int i = 0; i < typeWeights.Length; i++)
        {
            roll -= typeWeights[i];
            if (roll < 0f)
            {
                return (FoodType)i;
            }
        }
        return FoodType.Normal;
    }
}
