/*
 * Runs a grid-based level with switchable gravity: one persistent manager parses a comma-separated
 * level text into a 20 by 20 tile grid, spawns a prefab for each entry, and answers the player's
 * movement queries against that grid. World positions map to cells by dividing by 9, so every
 * spawned tile sits at a multiple of 9 and the query methods convert a player position back with
 * the same divisor. LoadLevel must run before any query, because the grid, player and spawn point
 * are only set there. Gravity changes rotate the camera and particle effect, then ask the player
 * to re-check its state; clearing destroys spawned objects and resets gravity, camera, particles
 * and UI. Winning writes per-level progress flags to PlayerPrefs.
 */
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

public class lanbevelGameManager : MonoBehaviour
{
    /// <summary>
    /// Zero-based index of the level text to load, so levelId 3 reads Levels/Level3; loading
    /// failures reset it to 0.
    /// </summary>
    public int levelId;  
    /// <summary>
    /// Count of text assets under Resources/Levels, recounted on every load; OnPlayerWin uses it so
    /// the last level unlocks nothing further.
    /// </summary>
    public int levels;
    /// <summary>
    /// Cells indexed [x, y], where x and y are world coordinates divided by 9; a file entry at (x,
    /// y) lands at [x + 1, y + 1], so index 0 is never filled from the file and stays Empty.
    /// </summary>
    public lanbevelTile[,] grid;
    /// <summary>
    /// World position of the player tile from the last load; written only when a player line is
    /// parsed.
    /// </summary>
    public Vector2 playerSpawn;
    public GravityDirection gravityDirection;
    public ParticleSystem levelCompleteParticleEffect;
    /// <summary>
    /// Taken from the spawned player object; GetFloor also sets its fallingInSpikes flag.
    /// </summary>
    public lanbevelPlayer player;
    public lanbevelCameraController cameraController;
    public lanbevelGameUI ui;
    
    /// <summary>
    /// Holds the first manager that reached Awake; later copies destroy themselves, and this one
    /// survives scene loads.
    /// </summary>
    public static lanbevelGameManager instance;

    public void Awake()
    {
        // 单例模式实现
        if (instance == null)
        {
            instance = this;
            // 防止场景切换时被销毁
            DontDestroyOnLoad(gameObject);
        }
        else if (instance != this)
        {
            // 如果已存在实例，销毁当前对象以确保单例唯一性
            Destroy(gameObject);
        }
    }
    
    private void Start()
    {
        // Only refreshes UI, camera and particle references; the level itself is built by
        // LoadLevel.
        ReacquireSceneReferences();
    }
    
    private void OnDestroy()
    {
    }

    /// <summary>
    /// Rebuilds the level for levelId: it refreshes scene references, clears the scene through the
    /// cleanup manager, fills the grid with Empty cells, then creates one tile object per valid
    /// line of the text. A missing file or an exception outside line handling retries with level 0
    /// and stores 0 as the selected level; failing at level 0 only logs.
    /// </summary>
    public void LoadLevel()
    {
        // 在加载关卡前重新获取场景引用，确保所有引用都是当前场景的
        ReacquireSceneReferences();
        
        // 使用清理管理器彻底清理当前场景
        lanbevelSceneCleanupManager.Instance.InitializeGameScene();
        
        try
        {
            // A fresh array on each load, so cells from the previous level are dropped; the loop
            // below fills every cell before level entries overwrite some.
            grid = new lanbevelTile[20, 20];
            
            TextAsset textAsset = Resources.Load<TextAsset>("Levels/Level" + levelId);
            if (textAsset == null)
            {
                Debug.LogError("无法加载关卡文件: Level" + levelId + ".txt");
                // 尝试加载默认关卡
                if (levelId != 0)
                {
                    levelId = 0;
                    PlayerPrefs.SetInt("SelectedLevel", 0);
                    // The recursion ends because levelId is now 0, which takes the else branch if
                    // Level0 is also missing.
                    LoadLevel();
                    return;
                }
                else
                {
                    Debug.LogError("连第一关都无法加载，游戏无法继续");
                    return;
                }
            }
            
            string levelContent = textAsset.text;
            if (string.IsNullOrEmpty(levelContent))
            {
                Debug.LogError("关卡文件为空: Level" + levelId + ".txt");
                return;
            }
            
            // 按换行符分割关卡数据
            string[] levelData = levelContent.Split('\n');
            if (ui != null)
            {
                ui.UpdateGameUI();
            }

            // Counts every text asset in the Levels folder, not only files named LevelN.
            levels = Resources.LoadAll<TextAsset>("Levels").Length;
            // 初始化地图，确保所有位置都有初始化的tile对象
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    lanbevelTile tile = new lanbevelTile();
                    tile.x = i;
                    tile.y = j;
                    tile.type = TileType.Empty;
                    grid[i, j] = tile;
                }
            }
            
            // 读取关卡布局
            foreach (string line in levelData)
            {
                if (string.IsNullOrEmpty(line) || string.IsNullOrWhiteSpace(line))
                {
                    continue; // 跳过空行
                }

                // Expected form is x,y,type with an optional fourth field for rotation, for
                // example 4,2,2,1.
                string[] tileDataContent = line.Split(',');
                if (tileDataContent.Length < 3)
                {
                    Debug.LogWarning("关卡数据格式错误，跳过行: " + line);
                    continue;
                }

                if (!int.TryParse(tileDataContent[0], out int x) || !int.TryParse(tileDataContent[1], out int y) || !int.TryParse(tileDataContent[2], out int type))
                {
                    Debug.LogWarning("关卡数据包含无效数字，跳过行: " + line);
                    continue;
                }

                // 验证坐标范围
                if (x < 0 || x >= 19 || y < 0 || y >= 19)
                {
                    // Only file coordinates 0 to 18 are accepted; after the +1 shift they occupy
                    // grid indices 1 to 19.
                    Debug.LogWarning("关卡数据坐标超出范围，跳过行: " + line);
                    continue;
                }

                // 验证tile类型
                if (type < 0 || type > 3)
                {
                    // File types run from 0 to 3; each is the prefab index passed to
                    // lanbevelPool.GetTile.
                    Debug.LogWarning("关卡数据tile类型无效，跳过行: " + line);
                    continue;
                }

                try
                {
                    Vector3 worldPos = new Vector3((x + 1) * 9, (y + 1) * 9, 0f);
                    GameObject go = Instantiate(lanbevelPool.GetTile(type), worldPos, Quaternion.identity);
                    
                    lanbevelTile target = new lanbevelTile();
                    target.x = x + 1;
                    target.y = y + 1;
                    // The file type is shifted up by one in the cast, so file type t is stored as
                    // TileType value t + 1.
                    target.type = (TileType)(type + 1);
                    target.tile = go;
                    
                    // These checks test the raw text of the type field rather than the parsed
                    // number; for the single digits accepted above, each matches exactly one type.
                    if (tileDataContent[2].Contains("1"))
                    {
                        // If the spawned prefab has no lanbevelPlayer, the next access throws and
                        // the inner catch skips the line. The cell is stored as Empty so movement
                        // checks treat the start cell as open.
                        player = go.GetComponent<lanbevelPlayer>();
                        player.manager = this;
                        if (cameraController != null)
                        {
                            cameraController.playerTarget = player.gameObject;
                        }
                        target.type = TileType.Empty;
                        playerSpawn = worldPos;
                        
                        // 重置玩家状态，确保关卡开始时的状态是正确的
                        player.falling = false;
                        player.moving = false;
                        player.fallingInSpikes = false;
                        player.targetPos = worldPos;
                    }

                    if (tileDataContent[2].Contains("2"))
                    {
                        // 确保有足够的数据来读取旋转角度
                        if (tileDataContent.Length > 3 && int.TryParse(tileDataContent[3], out int rotation))
                        {
                            // The rotation counts clockwise quarter turns: a fourth field of 1
                            // gives -90 degrees about z and 2 gives -180. A missing or non-numeric
                            // field keeps the prefab's rotation.
                            go.transform.rotation = Quaternion.Euler(new Vector3(0, 0, rotation * (-90))); 
                        }
                    }

                    if (tileDataContent[2].Contains("3") && levelCompleteParticleEffect != null && go != null)
                    {
                        // The level-complete effect moves onto the type 3 tile, so the last such
                        // line in the file decides where it sits.
                        levelCompleteParticleEffect.transform.position = go.transform.position;
                    }
                    
                    // This runs only after every step above succeeded; if one throws, the cell
                    // keeps its Empty default.
                    grid[x + 1, y + 1] = target;
                }
                catch (System.Exception ex)
                {
                    Debug.LogError("创建tile时发生错误，跳过行: " + line + " 错误: " + ex.Message);
                    continue;
                }
            }
            
            // 验证关卡数据的完整性
            if (player == null)
            {
                // Returns before the camera, gravity check and tutorial setup, leaving the tiles
                // already created in place.
                Debug.LogError("关卡中没有找到玩家对象(type=1)，请检查关卡数据");
                return;
            }
            
            // 设置相机目标
            if (cameraController != null)
            {
                cameraController.SetTarget(this);
            }
            else
            {
                Debug.LogWarning("cameraController为null，无法设置相机目标");
            }
            
            // 玩家必须站立在地板上且不需要重力
            player.CheckGravity();
            
            if (ui != null)
            {
                ui.SetTutorial();
            }
        }
        catch (System.Exception ex)
        {
            // Per-line errors are caught inside the loop, so this catches failures from the
            // cleanup manager, resource loading, UI calls or player setup.
            Debug.LogError("加载关卡时发生严重错误: " + ex.Message);
            Debug.LogError("错误堆栈: " + ex.StackTrace);
            
            // 尝试加载默认关卡作为备用
            if (levelId != 0)
            {
                Debug.Log("尝试加载第一关作为备用方案...");
                levelId = 0;
                PlayerPrefs.SetInt("SelectedLevel", 0);
                LoadLevel();
            }
            else
            {
                Debug.LogError("无法加载任何关卡，游戏将无法继续");
            }
        }
    }
    
    /// <summary>
    /// Turns the world position into a cell by dividing by 9 and truncating, then looks one step
    /// along dir. Block and Spike cells refuse the move; any other type allows it. Example:
    /// position (27, 9) with dir (1, 0) checks grid[4, 1]. The neighbour must lie within indices 0
    /// to 19, or the array access throws.
    /// </summary>
    public bool PlayerCanMove(Vector3 playerPos, Vector3 dir)
    {
        int pX = (int)(playerPos.x / 9);
        int pY = (int)(playerPos.y / 9);

        int dX = (int)dir.x;
        int dY = (int)dir.y;
        
        lanbevelTile tile = grid[pX + dX, pY + dY];
        
        if (tile.type == TileType.Block || tile.type == TileType.Spike)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Uses the same cell lookup as PlayerCanMove but returns the neighbour's type unfiltered.
    /// </summary>
    public TileType GetTileType(Vector3 playerPos, Vector3 dir)
    {
        int pX = (int)(playerPos.x / 9);
        int pY = (int)(playerPos.y / 9);
        int dX = (int)dir.x;
        int dY = (int)dir.y;
        return grid[pX + dX, pY + dY].type;
    }
    
    /// <summary>
    /// Walks from the player's own cell along a horizontal or vertical dir, for up to 20 cells, and
    /// returns the cell just before the first Block, where a fall in that direction stops. Example:
    /// a player at [3, 5] with dir (0, -1) and a Block at [3, 2] gets grid[3, 3]. Unlike HasFloor
    /// it does not check indices, so callers rely on a Block lying along the path.
    /// </summary>
    public lanbevelTile GetFloor(Vector3 playerPos, Vector3 dir)
    {
        int pX = (int)(playerPos.x / 9);
        int pY = (int)(playerPos.y / 9);
        
        int dX = (int)dir.x;
        int dY = (int)dir.y;
        
        // dY == 0 means a horizontal direction; a zero dir satisfies both branches, and then each
        // loop only checks the player's own cell.
        if (dY == 0)
        {
            for (int i = 0; i < 20; i++)
            {
                if (grid[pX + dX * i, pY].type == TileType.Block)
                {
                    return grid[pX + dX * i - dX, pY];
                } 
            
                if (grid[pX + dX * i, pY].type == TileType.Spike)
                {
                    // Spikes passed before the Block only set this flag and do not end the walk;
                    // nothing here clears it.
                    player.fallingInSpikes = true;
                }
            }
        }

        if (dX == 0)
        {
            for (int i = 0; i < 20; i++)
            {
                if (grid[pX, pY+ dY * i].type == TileType.Block)
                {
                    return grid[pX, pY + dY * i - dY];
                } 
            
                if (grid[pX, pY + dY * i].type == TileType.Spike)
                {
                    player.fallingInSpikes = true;
                }
            }
        }
        
        return null;
    }

    /// <summary>
    /// Performs the GetFloor walk with bounds checks and only reports whether a Block lies along
    /// dir inside the grid. The &gt; 0 test skips index 0, which the level file never fills anyway.
    /// </summary>
    public bool HasFloor(Vector3 playerPos, Vector3 dir)
    {
        int pX = (int)(playerPos.x / 9);
        int pY = (int)(playerPos.y / 9);
        
        int dX = (int)dir.x;
        int dY = (int)dir.y;
        
        if (dY == 0)
        {
            for (int i = 0; i < 20; i++)
            {
                if (pX + dX * i > 0 && pX + dX * i < 20 && grid[pX + dX * i, pY].type == TileType.Block)
                {
                    return true;
                } 
            }
        }

        if (dX == 0)
        {
            for (int i = 0; i < 20; i++)
            {
                if (pY + dY * i > 0 && pY + dY * i < 20 && grid[pX, pY+ dY * i].type == TileType.Block)
                {
                    return true;
                }
            }
        }

        return false;
    }
    
    /// <summary>
    /// Rotates the camera and the level-complete effect to a fixed angle per direction and records
    /// the direction. It then has the player re-check gravity and the UI turn its compass.
    /// gravityDirection is assigned before CheckGravity, so any read of it during that call sees
    /// the new value. A value outside the four cases skips the switch but still triggers both
    /// calls.
    /// </summary>
    public void FlipGravity(GravityDirection dir)
    {
        switch (dir)
        {
            case GravityDirection.North:
                if (cameraController != null) 
                { 
                    cameraController.transform.rotation = Quaternion.Euler(new Vector3(0, 0, 0)); 
                }
                if (levelCompleteParticleEffect != null) 
                { 
                    levelCompleteParticleEffect.transform.eulerAngles = new Vector3(-90, 0, 0); 
                }
                gravityDirection = GravityDirection.North;
                break;
                
            case GravityDirection.South:
                if (cameraController != null) 
                { 
                    cameraController.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -180)); 
                }
                if (levelCompleteParticleEffect != null) 
                { 
                    levelCompleteParticleEffect.transform.eulerAngles = new Vector3(-90, 0, 180); 
                }
                gravityDirection = GravityDirection.South;
                break;
                
            case GravityDirection.East:
                if (cameraController != null) 
                { 
                    cameraController.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -90)); 
                }
                if (levelCompleteParticleEffect != null) 
                { 
                    levelCompleteParticleEffect.transform.eulerAngles = new Vector3(-90, 0, 90); 
                }
                gravityDirection = GravityDirection.East;
                break;
                
            case GravityDirection.West:
                if (cameraController != null) 
                { 
                    // A z angle of -270 degrees is the same orientation as 90.
                    cameraController.transform.rotation = Quaternion.Euler(new Vector3(0, 0, -270)); 
                }
                if (levelCompleteParticleEffect != null) 
                { 
                    levelCompleteParticleEffect.transform.eulerAngles = new Vector3(-90, 0, 270); 
                }
                gravityDirection = GravityDirection.West;
                break;
        }
        
        // 重力方向改变后重新检查玩家状态
        if (player != null)
        {
            player.CheckGravity();
        }
        
        if (ui != null)
        {
            ui.RotateCompass(dir);
        }
    }
    
    /// <summary>
    /// Tears the level down in order: the player object, the tile objects referenced from the grid,
    /// leftovers found by name and position, then gravity, camera, particle and UI state. grid
    /// becomes null, so the query methods must not run until LoadLevel builds a new one.
    /// </summary>
    public void ClearCurrentLevel()
    {
        if (player != null)
        {
            Destroy(player.gameObject);
            player = null;
        }
        
        // 清除所有方块对象
        if (grid != null)
        {
            for (int i = 0; i < 20; i++)
            {
                for (int j = 0; j < 20; j++)
                {
                    if (grid[i, j] != null && grid[i, j].tile != null)
                    {
                        Destroy(grid[i, j].tile);
                    }
                }
            }
            grid = null;
        }
        
        // 通过名称清理游戏对象，避免误删其他游戏对象
        ClearAllGameObjectsByTag();
        
        // 重置所有游戏状态
        ResetGameState();
    }
    
    /// <summary>
    /// Makes two passes over every GameObject. The first destroys objects whose name contains one
    /// of four prefab names without (Clone), such as anything with Block in its name, unless the
    /// name contains GameManager, Camera, UI, Canvas or EventSystem. The second destroys unparented
    /// objects with a SpriteRenderer at z 0 whose x and y are multiples of 9, the positions
    /// LoadLevel spawns at. It uses the same exclusions plus Particle and this object's name.
    /// </summary>
    private void ClearAllGameObjectsByTag()
    {
        // 通过名称清理游戏对象，比使用Tag更灵活
        string[] gameObjectNames = { "Block(Clone)", "Player(Clone)", "Spike(Clone)", "EndFlag(Clone)" };
        
        foreach (string name in gameObjectNames)
        {
            // The search runs once per name, so this loop scans the scene four times.
            GameObject[] objects = FindObjectsOfType<GameObject>();
            foreach (GameObject obj in objects)
            {
                if (obj != null)
                {
                    string objName = obj.name;
                    // 检查对象名称是否匹配我们的游戏对象
                    if (objName.Contains(name.Replace("(Clone)", "")))
                    {
                        // 确保不是场景中的永久对象
                        if (!objName.Contains("GameManager") && 
                            !objName.Contains("Camera") && 
                            !objName.Contains("UI") && 
                            !objName.Contains("Canvas") &&
                            !objName.Contains("EventSystem"))
                        {
                            Destroy(obj);
                        }
                    }
                }
            }
        }
        
        // 额外清理：查找所有可能的临时游戏对象
        GameObject[] allObjects = FindObjectsOfType<GameObject>();
        foreach (GameObject obj in allObjects)
        {
            if (obj != null)
            {
                // 检查是否有SpriteRenderer且位置在游戏区域内，且不是场景中的永久对象
                SpriteRenderer renderer = obj.GetComponent<SpriteRenderer>();
                if (renderer != null && obj.transform.parent == null)
                {
                    Vector3 pos = obj.transform.position;
                    // 检查是否是游戏地图中的方块（坐标是9的倍数）
                    if (Mathf.Approximately(pos.x % 9, 0) && Mathf.Approximately(pos.y % 9, 0) && pos.z == 0)
                    {
                        // 确保不是场景中的永久对象（GameManager、Camera、UI等）
                        if (!obj.name.Contains("GameManager") && 
                            !obj.name.Contains("Camera") && 
                            !obj.name.Contains("UI") && 
                            !obj.name.Contains("Canvas") &&
                            !obj.name.Contains("EventSystem") &&
                            !obj.name.Contains("Particle") &&
                            obj.name != gameObject.name)
                        {
                            Destroy(obj);
                        }
                    }
                }
            }
        }
    }
    
    /// <summary>
    /// Returns gravity to North and puts the camera and particle effect at the angles FlipGravity
    /// uses for North. It also stops the effect if it is playing and resets the UI.
    /// </summary>
    public void ResetGameState()
    {
        // 重置重力方向
        gravityDirection = GravityDirection.North;
        
        // 重置相机变换
        if (cameraController != null)
        {
            cameraController.transform.rotation = Quaternion.Euler(Vector3.zero);
        }
        
        // 重置粒子效果
        if (levelCompleteParticleEffect != null)
        {
            levelCompleteParticleEffect.transform.eulerAngles = new Vector3(-90, 0, 0);
            if (levelCompleteParticleEffect.isPlaying)
            {
                levelCompleteParticleEffect.Stop();
            }
        }
        
        // 重置UI状态
        if (ui != null)
        {
            ui.ResetUIState();
        }
    }
    
    /// <summary>
    /// 重新获取场景引用，解决场景切换时引用丢失的问题
    /// </summary>
    public void ReacquireSceneReferences()
    {
        Debug.Log("GameManager: 重新获取场景引用...");
        
        // 重新获取UI引用
        ui = FindObjectOfType<lanbevelGameUI>();
        if (ui != null)
        {
            Debug.Log("GameManager: 成功重新获取UI引用");
            // 确保UI的manager引用也是正确的
            ui.manager = this;
        }
        else
        {
            Debug.LogWarning("GameManager: 未找到GameUI组件");
        }
        
        // 重新获取CameraController引用
        cameraController = FindObjectOfType<lanbevelCameraController>();
        if (cameraController != null)
        {
            Debug.Log("GameManager: 成功重新获取CameraController引用");
        }
        else
        {
            Debug.LogWarning("GameManager: 未找到CameraController组件");
        }
        
        // 重新获取ParticleSystem引用
        GameObject particleObj = GameObject.Find("LevelCompleteParticleEffect");
        if (particleObj == null)
        {
            // 如果通过名称找不到，通过组件查找
            ParticleSystem[] particles = FindObjectsOfType<ParticleSystem>();
            if (particles.Length > 0)
            {
                // The fallback takes the first ParticleSystem found, which may be any effect in
                // the scene.
                levelCompleteParticleEffect = particles[0];
                Debug.Log("GameManager: 成功重新获取ParticleSystem引用");
            }
            else
            {
                Debug.LogWarning("GameManager: 未找到LevelCompleteParticleEffect组件");
                levelCompleteParticleEffect = null;
            }
        }
        else
        {
            // If the named object has no ParticleSystem, GetComponent yields null and the field is
            // cleared.
            levelCompleteParticleEffect = particleObj.GetComponent<ParticleSystem>();
            if (levelCompleteParticleEffect != null)
            {
                Debug.Log("GameManager: 成功重新获取LevelCompleteParticleEffect引用");
            }
            else
            {
                Debug.LogWarning("GameManager: GameObject存在但没有ParticleSystem组件");
            }
        }
        
        // 重新设置相机跟随目标
        if (player != null && cameraController != null)
        {
            // This only applies once a player exists from an earlier LoadLevel; LoadLevel also
            // sets the camera target itself when it spawns the player.
            cameraController.playerTarget = player.gameObject;
            Debug.Log("GameManager: 重新设置相机跟随目标");
        }
        
        Debug.Log("GameManager: 场景引用重新获取完成");
    }
    
    /// <summary>
    /// Records progress under the keys Level&lt;n&gt;: 1 for the next level and 2 for the current
    /// one. Example: levelId 4 with levels 10 writes Level5 = 1 and Level4 = 2; on the last level,
    /// levelId 9, only Level9 = 2 is written. The UI reference is refreshed first if it was lost.
    /// </summary>
    public void OnPlayerWin()
    {
        // 确保UI引用有效
        if (ui == null)
        {
            ReacquireSceneReferences();
        }
        
        // 存储进度（levelId已经是0-based，可以直接使用）
        int nextLevel = levelId + 1;
        if (nextLevel < levels)
        {
            PlayerPrefs.SetInt("Level" + nextLevel, 1);
        }
        // This overwrites the 1 that the previous level's win stored under this key.
        PlayerPrefs.SetInt("Level" + levelId, 2); // 标记当前关卡已完成
        
        // 触发UI的胜利效果
        if (ui != null)
        {
            ui.OnPlayerWin();
        }
        else
        {
            Debug.LogWarning("GameManager: UI引用仍然为null，无法显示胜利面板");
        }
    }
}
