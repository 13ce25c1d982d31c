/*
 * Match-three board built from UI Images. grid holds each cell's type and tiles holds its Image,
 * both indexed [x, y] with row 0 at the bottom. Update turns clicks into a select or a swap of
 * neighbors, but only while GyGameManager reports InGame and is not paused. SwapAndResolve swaps,
 * then repeatedly scores, casts skills and collapses until no match remains. If no move is left
 * afterward, it builds a new board. isResolving blocks input during this, and InitializeGrid stops
 * the coroutine and resets it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 消除网格 - 点一个块再点相邻的块即交换；连成minMatchCount个以上同类的块被消除，每组按类型和块数让GyPlayer施放技能，
/// 上方的块落下并补充新块，连锁继续结算。交换后没有消除则换回。网格为width x height，第0行在最下面。
/// </summary>
public class GyMatchingSystem : MonoBehaviour
{
    [Header("网格设置")]
    public int width = 6;
    public int height = 6;
    public float tileSize = 100f;
    public RectTransform gridContainer;
    public Image tilePrefab;
    public Sprite[] tileSprites;

    [Header("结算")]
    public int scorePerTile = 10;
    public float resolveDelay = 0.2f;

    /// <summary>
    /// (-1, -1) lies outside the grid and marks "nothing selected".
    /// </summary>
    private static readonly Vector2Int None = new Vector2Int(-1, -1);
    /// <summary>
    /// Every GySkillType value can appear on the board. Random.Range with ints excludes the upper
    /// bound, so results run from 0 to typeCount - 1.
    /// </summary>
    private readonly int typeCount = System.Enum.GetValues(typeof(GySkillType)).Length;
    private GySkillType[,] grid;
    private Image[,] tiles;
    private Vector2Int selected = None;
    private bool isResolving;

    public void InitializeGrid()
    {
        StopAllCoroutines();
        isResolving = false;
        selected = None;

        // Images are created only on the first call. Later calls reuse them and just refill the
        // types.
        if (tiles == null)
        {
            grid = new GySkillType[width, height];
            tiles = new Image[width, height];
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Image tile = Instantiate(tilePrefab, gridContainer);
                    // Centers the board on the container. For width 6, (6 - 1) / 2 = 2.5, so
                    // column 0 sits at -2.5 × tileSize and column 5 at +2.5 × tileSize.
                    tile.rectTransform.anchoredPosition = new Vector2((x - (width - 1) / 2f) * tileSize, (y - (height - 1) / 2f) * tileSize);
                    tiles[x, y] = tile;
                }
            }
        }

        FillNewGrid();
    }

    // 生成没有现成消除、且至少有一步可走的网格
    private void FillNewGrid()
    {
        // Regenerates the whole board until it has no ready-made match and at least one possible
        // swap.
        do
        {
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    grid[x, y] = (GySkillType)Random.Range(0, typeCount);
                }
            }
            // 已连成的块重新随机
            for (List<HashSet<Vector2Int>> groups = FindMatches(); groups.Count > 0; groups = FindMatches())
            {
                foreach (HashSet<Vector2Int> group in groups)
                {
                    foreach (Vector2Int c in group)
                    {
                        grid[c.x, c.y] = (GySkillType)Random.Range(0, typeCount);
                    }
                }
            }
        }
        while (!HasPossibleMove());

        RefreshTiles();
    }

    private void Update()
    {
        // Reacts only on the frame the mouse goes down, and only when the board exists and no
        // resolution is running.
        if (tiles == null || isResolving || !Input.GetMouseButtonDown(0))
        {
            return;
        }
        GyGameManager gm = GyGameManager.Instance;
        if (gm == null || gm.GetCurrentState() != GyGameManager.GameState.InGame || gm.isPaused)
        {
            return;
        }

        Vector2 local = (Vector2)Input.mousePosition - (Vector2)gridContainer.position;
        // Adding width / 2 shifts the centered layout so that floor gives a column index. With
        // width 6 and tileSize 100, an offset of -250 gives 0.5, which is column 0.
        Vector2Int cell = new Vector2Int(Mathf.FloorToInt(local.x / tileSize + width / 2f), Mathf.FloorToInt(local.y / tileSize + height / 2f));
        if (!InGrid(cell))
        {
            return;
        }

        // Clicking the selected cell again deselects it. With nothing selected, the clicked cell
        // becomes selected.
        if (selected == None || selected == cell)
        {
            // 选中或取消选中
            Select(selected == cell ? None : cell);
        }
        else if (Mathf.Abs(selected.x - cell.x) + Mathf.Abs(selected.y - cell.y) == 1)
        {
            Vector2Int from = selected;
            // The selection is cleared before the swap so the highlight does not linger.
            Select(None);
            StartCoroutine(SwapAndResolve(from, cell));
        }
        else
        {
            // 不相邻则改选这一块
            Select(cell);
        }
    }

    private IEnumerator SwapAndResolve(Vector2Int a, Vector2Int b)
    {
        isResolving = true;
        Swap(a, b);
        RefreshTiles();
        // The pause lets the player see the swapped state before any match is judged.
        yield return new WaitForSeconds(resolveDelay);

        List<HashSet<Vector2Int>> groups = FindMatches();
        // A swap that makes no match is undone and input is unlocked.
        if (groups.Count == 0)
        {
            // 没有消除，换回原位
            Swap(a, b);
            RefreshTiles();
            isResolving = false;
            yield break;
        }

        while (groups.Count > 0)
        {
            // The player is looked up again on each pass. FindObjectOfType is used when the game
            // manager has no player set.
            GyPlayer player = GyGameManager.Instance != null && GyGameManager.Instance.player != null ? GyGameManager.Instance.player : FindObjectOfType<GyPlayer>();
            foreach (HashSet<Vector2Int> group in groups)
            {
                // All cells of a group share one type, because runs are same-typed and merged runs
                // share a cell, so any cell of the group gives the type.
                GySkillType type = grid[First(group).x, First(group).y];
                if (player != null)
                {
                    // Each group casts once, with its size. A cross of two 3-runs that share a
                    // cell counts as 5.
                    player.CastSkill(type, group.Count);
                }
                if (GyGameManager.Instance != null)
                {
                    GyGameManager.Instance.AddScore(group.Count * scorePerTile);
                }
            }

            // Collapse comes after scoring because it overwrites the cleared cells' types.
            Collapse(groups);
            RefreshTiles();
            yield return new WaitForSeconds(resolveDelay);
            groups = FindMatches();
        }

        // Once the chain settles, a board where no swap can match is replaced with a new one.
        if (!HasPossibleMove())
        {
            FillNewGrid();
        }
        isResolving = false;
    }

    // 消除的块空出，上方的块落下，顶部补充新块
    private void Collapse(List<HashSet<Vector2Int>> groups)
    {
        HashSet<Vector2Int> cleared = new HashSet<Vector2Int>();
        foreach (HashSet<Vector2Int> group in groups)
        {
            cleared.UnionWith(group);
        }

        for (int x = 0; x < width; x++)
        {
            // write compacts the surviving cells downward. Column [A, x, B, x, C], with x cleared,
            // becomes A, B, C in rows 0 to 2, and rows 3 and 4 get random types. Those new types
            // may form matches, which the next FindMatches finds.
            int write = 0;
            for (int y = 0; y < height; y++)
            {
                if (!cleared.Contains(new Vector2Int(x, y)))
                {
                    grid[x, write++] = grid[x, y];
                }
            }
            for (; write < height; write++)
            {
                grid[x, write] = (GySkillType)Random.Range(0, typeCount);
            }
        }
    }

    // 横竖连成的同类块，相交的合为一组
    private List<HashSet<Vector2Int>> FindMatches()
    {
        // The minimum run length comes from GyGameManager, or is 3 when there is none.
        int minCount = GyGameManager.Instance != null ? GyGameManager.Instance.minMatchCount : 3;
        List<HashSet<Vector2Int>> groups = new List<HashSet<Vector2Int>>();
        // Direction 0 scans horizontal runs and direction 1 scans vertical runs.
        for (int dir = 0; dir < 2; dir++)
        {
            Vector2Int step = dir == 0 ? Vector2Int.right : Vector2Int.up;
            for (int x = 0; x < width; x++)
            {
                for (int y = 0; y < height; y++)
                {
                    Vector2Int start = new Vector2Int(x, y);
                    Vector2Int before = start - step;
                    // A cell whose previous cell has the same type lies inside a run already
                    // measured, so only run starts are scanned.
                    if (InGrid(before) && grid[before.x, before.y] == grid[x, y])
                    {
                        continue;
                    }
                    HashSet<Vector2Int> run = new HashSet<Vector2Int>();
                    // The run extends until the type changes or the grid ends. It always holds at
                    // least the start cell.
                    for (Vector2Int c = start; InGrid(c) && grid[c.x, c.y] == grid[x, y]; c += step)
                    {
                        run.Add(c);
                    }
                    if (run.Count < minCount)
                    {
                        continue;
                    }
                    // A run is merged into the first group it shares a cell with, so an L or T
                    // shape scores as one group.
                    HashSet<Vector2Int> joined = groups.Find(g => g.Overlaps(run));
                    if (joined != null)
                    {
                        joined.UnionWith(run);
                    }
                    else
                    {
                        groups.Add(run);
                    }
                }
            }
        }
        return groups;
    }

    /// <summary>
    /// Tries every swap with the right and upper neighbor and returns at the first one that makes a
    /// match. Each test runs a full FindMatches.
    /// </summary>
    private bool HasPossibleMove()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                foreach (Vector2Int step in new[] { Vector2Int.right, Vector2Int.up })
                {
                    Vector2Int a = new Vector2Int(x, y), b = a + step;
                    if (!InGrid(b))
                    {
                        continue;
                    }
                    // Swapping twice restores the grid exactly, so the test leaves the board
                    // unchanged.
                    Swap(a, b);
                    bool found = FindMatches().Count > 0;
                    Swap(a, b);
                    if (found)
                    {
                        return true;
                    }
                }
            }
        }
        return false;
    }

    private void Swap(Vector2Int a, Vector2Int b)
    {
        GySkillType t = grid[a.x, a.y];
        grid[a.x, a.y] = grid[b.x, b.y];
        grid[b.x, b.y] = t;
    }

    private void Select(Vector2Int cell)
    {
        selected = cell;
        RefreshTiles();
    }

    // 块的图片和名字跟随类型，选中的块高亮
    private void RefreshTiles()
    {
        for (int x = 0; x < width; x++)
        {
            for (int y = 0; y < height; y++)
            {
                Image tile = tiles[x, y];
                GySkillType type = grid[x, y];
                tile.name = type.ToString();
                // Types without a sprite entry keep the Image's previous sprite.
                if (tileSprites != null && (int)type < tileSprites.Length)
                {
                    tile.sprite = tileSprites[(int)type];
                }
                bool isSelected = selected == new Vector2Int(x, y);
                // The selected cell is tinted pale yellow and scaled to 1.1. Every other cell is
                // reset to white and scale 1.
                tile.color = isSelected ? new Color(1f, 1f, 0.6f) : Color.white;
                tile.transform.localScale = isSelected ? Vector3.one * 1.1f : Vector3.one;
            }
        }
    }

    private bool InGrid(Vector2Int c)
    {
        return c.x >= 0 && c.x < width && c.y >= 0 && c.y < height;
    }

    /// <summary>
    /// Returns any cell of the set. The groups passed in always hold at least one cell, so None is
    /// not reached from SwapAndResolve.
    /// </summary>
    private static Vector2Int First(HashSet<Vector2Int> group)
    {
        foreach (Vector2Int c in group)
        {
            return c;
        }
        return None;
    }
}
