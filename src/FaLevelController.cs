/*
 * Builds a level as rows of tile objects under a container, from a list of tile types in groups of
 * three, shuffled by a generator seeded with the level number. A tapped tile goes to the tray
 * through PutBlockToSlot, which adds score and plays a sound when a triple clears, then re-marks
 * which board tiles can be tapped and asks FaGameController to check the game state. Rows are kept
 * in a list, so counting and clearing cover only tiles still under a row; a tile taken to the tray
 * leaves its row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Lays out a level's tiles in rows stacked as layers (the last row on top, each odd row shifted half a tile so it
/// covers the row below), hands a tapped tile to the tray and asks FaGameController to judge the board. The level
/// number seeds the layout, so a level is the same board each time; levels grow in tile types, triples and layers.
/// </summary>
public class FaLevelController : MonoBehaviour
{
    [SerializeField] private Transform blockContainer;
    [SerializeField] private GameObject blockPrefab;
    [SerializeField] private Sprite[] blockSprites;
    [SerializeField] private FaSlotManager slotManager;

    [SerializeField] private float blockSize = 100f;
    [SerializeField] private int columns = 6;
    [SerializeField] private int matchScore = 30;

    private readonly List<Transform> rows = new List<Transform>();

    // 加载关卡
    public void LoadLevel(int level)
    {
        ClearBlocks();

        System.Random random = new System.Random(level);
        // Example: level 1 gives 3 types, 3 groups (9 tiles) in 1 row; level 3 gives 5 types, 7
        // groups (21 tiles) in 3 rows. Rows stop at 4 from level 4, types at 9 from level 7 and
        // groups at 30 from level 15. Level 0 gives no rows, so nothing is placed.
        int typeCount = Mathf.Min(2 + level, 9);
        int groupCount = Mathf.Min(1 + level * 2, 30);
        int rowCount = Mathf.Min(level, 4);

        // 每组三个同类积木，打乱顺序
        List<FaBlockType> types = new List<FaBlockType>();
        for (int g = 0; g < groupCount; g++)
        {
            for (int k = 0; k < 3; k++)
            {
                // g % typeCount cycles through the types, so with more groups than types some
                // types get two triples; each type's count stays a multiple of three. At level 3,
                // seven groups over five types give types 0 and 1 six tiles each.
                types.Add((FaBlockType)(g % typeCount));
            }
        }
        // Fisher–Yates shuffle: each position swaps with a random index at or below it, drawn from
        // the seeded generator.
        for (int i = types.Count - 1; i > 0; i--)
        {
            int j = random.Next(i + 1);
            FaBlockType t = types[i];
            types[i] = types[j];
            types[j] = t;
        }

        // 分层摆放，奇数层错开半个积木
        int perRow = Mathf.CeilToInt(types.Count / (float)rowCount);
        for (int r = 0; r < rowCount; r++)
        {
            GameObject row = new GameObject("Row" + r, typeof(RectTransform));
            row.transform.SetParent(blockContainer, false);
            rows.Add(row.transform);

            int count = Mathf.Min(perRow, types.Count - r * perRow);
            int lines = Mathf.CeilToInt(count / (float)columns);
            // The offset is added to both x and y, so odd rows sit half a tile right and up. With
            // 6 columns and size 100, a row of 7 has 2 lines: tile 0 at (-250, 50), tile 6 at
            // (-250, -50).
            float offset = (r % 2) * blockSize / 2f;
            for (int i = 0; i < count; i++)
            {
                FaBlockType type = types[r * perRow + i];
                GameObject go = Instantiate(blockPrefab, row.transform);
                go.name = type.ToString();
                ((RectTransform)go.transform).anchoredPosition = new Vector2(
                    (i % columns - (columns - 1) / 2f) * blockSize + offset,
                    ((lines - 1) / 2f - i / columns) * blockSize + offset);

                FaBlock block = go.GetComponent<FaBlock>();
                block.SetType(type);
                Image image = go.GetComponent<Image>();
                // A type without a matching sprite keeps the prefab's image.
                if (image != null && blockSprites != null && (int)type < blockSprites.Length)
                {
                    image.sprite = blockSprites[(int)type];
                }
            }
        }

        RefreshBlocks();
    }

    // 积木进入插槽
    public void PutBlockToSlot(FaBlock block)
    {
        if (slotManager == null || slotManager.IsGameOver())
        {
            return;
        }

        // AddBlock returns true only when a triple was cleared, so score and sound follow a match,
        // not every tap.
        if (slotManager.AddBlock(block))
        {
            if (FaAudioManager.Instance != null)
            {
                FaAudioManager.Instance.PlayBlockMatch();
            }
            if (FaGameController.Instance != null)
            {
                FaGameController.Instance.AddScore(matchScore);
            }
        }

        // 下层露出的积木恢复可点
        RefreshBlocks();

        // This runs after the refresh, so the check sees the board and tray as this tap left them.
        if (FaGameController.Instance != null)
        {
            FaGameController.Instance.CheckGameState();
        }
    }

    // 棋盘上剩余的积木数
    public int GetActiveBlockCount()
    {
        int count = 0;
        foreach (Transform row in rows)
        {
            // GetComponentsInChildren skips inactive objects by default, so only active tiles are
            // counted.
            count += row.GetComponentsInChildren<FaBlock>().Length;
        }
        return count;
    }

    // 清除棋盘上的积木
    public void ClearBlocks()
    {
        foreach (Transform row in rows)
        {
            if (row != null)
            {
                Destroy(row.gameObject);
            }
        }
        // The list is emptied at once, so a count right after reads 0 even though Destroy removes
        // the objects only at the end of the frame.
        rows.Clear();
    }

    // 被遮挡的积木变灰不可点
    private void RefreshBlocks()
    {
        foreach (Transform row in rows)
        {
            foreach (FaBlock block in row.GetComponentsInChildren<FaBlock>())
            {
                // Every remaining tile is re-evaluated, not only those near the one taken.
                block.SetInteractable(block.CanBeMoved());
            }
        }
    }
}
