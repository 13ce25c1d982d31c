/*
 * ChangeState is the only path between menu, play and game over, and every branch calls
 * BaUIManager.Instance, so that manager must exist first. Each block's BaObjectController reports
 * back through OnBlockLanded; a hit makes that block the new top and spawns the next one. The
 * spawned blocks are kept in a list so a new round or the menu can destroy them.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 盖楼游戏管理器: 菜单、游戏中、游戏结束三个状态。
/// Playing starts a tower on the foundation and sends a swinging block above its top; each block that lands is a floor
/// and sends the next one (a little faster); a missed block ends the game, which records the floors with
/// BaScoreManager and keeps the highest in PlayerPrefs.
/// </summary>
public class BaGameManager : MonoBehaviour
{
    public enum GameState { Menu, Playing, GameOver }

    public static BaGameManager Instance { get; private set; }

    [SerializeField] private GameObject blockPrefab;     // 方块预制体(带BaObjectController)
    [SerializeField] private Transform foundation;       // 地基
    [SerializeField] private Transform cameraTransform;
    [SerializeField] private float spawnHeight = 4f;     // 新方块在塔顶上方的高度
    [SerializeField] private float cameraOffsetY = 2f;   // 相机在塔顶上方的高度

    /// <summary>
    /// PlayerPrefs key that keeps the best floor count between sessions.
    /// </summary>
    private const string HighestLevelKey = "BaHighestLevel";
    /// <summary>
    /// Every spawned block, whether landed or missed, so that ClearBlocks can remove the whole
    /// tower.
    /// </summary>
    private readonly List<GameObject> blocks = new List<GameObject>();
    private int level;
    /// <summary>
    /// The block that new blocks swing over and land on; it starts as the foundation.
    /// </summary>
    private Transform top;

    public GameState CurrentState { get; private set; } = GameState.Menu;
    public int HighestLevel { get; private set; }

    private void Awake()
    {
        Instance = this;
        // Defaults to 0 when nothing has been saved yet.
        HighestLevel = PlayerPrefs.GetInt(HighestLevelKey, 0);
    }

    private void Start()
    {
        ChangeState(GameState.Menu);
    }

    public void ChangeState(GameState state)
    {
        CurrentState = state;
        switch (state)
        {
            case GameState.Menu:
                ClearBlocks();
                BaUIManager.Instance.ShowMenu();
                break;
            case GameState.Playing:
                ClearBlocks();
                level = 0;
                // Resetting top to the foundation puts the first block above the ground rather
                // than above the last round's tower.
                top = foundation;
                BaUIManager.Instance.ShowGameUI();
                SpawnBlock();
                break;
            case GameState.GameOver:
                // The best count rises during play but is written to PlayerPrefs only here, at
                // game over.
                PlayerPrefs.SetInt(HighestLevelKey, HighestLevel);
                PlayerPrefs.Save();
                if (BaScoreManager.Instance != null) BaScoreManager.Instance.UpdateScore(level);
                BaUIManager.Instance.ShowGameOverUI(level);
                break;
        }
    }

    /// <summary>方块落到塔顶(onTower)或落空</summary>
    public void OnBlockLanded(BaObjectController block, bool onTower)
    {
        // Ignores reports that arrive after game over, such as from a block still falling.
        if (CurrentState != GameState.Playing) return;
        if (!onTower)
        {
            ChangeState(GameState.GameOver);
            return;
        }
        level++;
        HighestLevel = Mathf.Max(HighestLevel, level);
        // BaObjectController destroys only its own component before this call, and Destroy takes
        // effect later, so block.transform stays valid and the block stays in the scene as the new
        // top.
        top = block.transform;
        BaUIManager.Instance.UpdateLevelText(level, HighestLevel);
        SpawnBlock();
    }

    private void SpawnBlock()
    {
        // The block spawns spawnHeight above the top's centre; with the foundation at y 0 and
        // spawnHeight 4, it appears at y 4.
        var block = Instantiate(blockPrefab, new Vector3(top.position.x, top.position.y + spawnHeight, 0f), Quaternion.identity);
        blocks.Add(block);
        // Swing speed grows by 5% per floor, so at level 3 the speed scale is 1 + 3 × 0.05 = 1.15.
        block.GetComponent<BaObjectController>().Init(top, 1f + level * 0.05f);
        if (cameraTransform != null)
        {
            Vector3 p = cameraTransform.position;
            // The camera keeps its x and z and sits cameraOffsetY above the top; with the top at y
            // 5 and an offset of 2, it moves to y 7.
            cameraTransform.position = new Vector3(p.x, top.position.y + cameraOffsetY, p.z);
        }
    }

    private void ClearBlocks()
    {
        // The null check skips missed blocks that have already destroyed themselves one second
        // after falling.
        foreach (var b in blocks) if (b != null) Destroy(b);
        blocks.Clear();
    }
}
