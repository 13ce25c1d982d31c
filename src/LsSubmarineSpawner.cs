/*
 * Spawns enemy submarines just outside the left or right camera edge at random intervals. It picks
 * a prefab at random and sets each copy's heading and type from that choice. StartSpawning begins
 * the loop; when no prefabs are assigned, it first takes active scene objects tagged
 * SubmarinePrefab or builds an inactive placeholder template. StopSpawning ends the coroutine. One
 * Instance is kept, and a second spawner destroys its own GameObject in Awake.
 */
using System.Collections;
using UnityEngine;

public class LsSubmarineSpawner : MonoBehaviour
{
    [Header("生成设置")]
    public float minSpawnInterval = 2f;
    public float maxSpawnInterval = 5f;
    
    // 潜艇预制体数组
    [Header("潜艇预制体")]
    public GameObject[] submarinePrefabs;
    
    // 生成状态
    private bool isSpawning;
    
    // 协程引用
    private Coroutine spawnCoroutine;
    
    // 单例模式
    public static LsSubmarineSpawner Instance { get; private set; }
    
    // 初始化单例
    void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Destroy(gameObject);
        }
    }
    
    // 检查预制体设置
    void Start()
    {
        // 确保submarinePrefabs不为null
        if (submarinePrefabs == null || submarinePrefabs.Length == 0)
        {
            // 禁用脚本，避免生成空预制体
            this.enabled = false;
        }
    }
    
    // 手动开始生成
    public void StartSpawning()
    {
        // 确保submarinePrefabs不为null
        if (submarinePrefabs == null || submarinePrefabs.Length == 0)
        {
            // 尝试按标签查找预制体
            GameObject[] foundPrefabs = GameObject.FindGameObjectsWithTag("SubmarinePrefab");
            // FindGameObjectsWithTag returns only active objects, and those scene objects
            // themselves become the templates that Instantiate copies.
            if (foundPrefabs.Length > 0)
            {
                submarinePrefabs = foundPrefabs;
            }
            else
            {
                // 创建一个默认的潜艇对象
                CreateDefaultSubmarine();
            }
        }
        
        if (!isSpawning)
        {
            isSpawning = true;
            // 立即生成第一个潜艇
            SpawnSubmarine();
            // StartCoroutine runs SpawnRoutine up to its first yield right away, and that loop
            // spawns before waiting, so two submarines appear on this frame.
            spawnCoroutine = StartCoroutine(SpawnRoutine());
        }
    }
    
    // 手动停止生成
    public void StopSpawning()
    {
        if (isSpawning)
        {
            isSpawning = false;
            if (spawnCoroutine != null)
            {
                StopCoroutine(spawnCoroutine);
                spawnCoroutine = null;
            }
        }
    }
    
    // 生成潜艇协程
    IEnumerator SpawnRoutine()
    {
        while (isSpawning)
        {
            // 生成潜艇
            SpawnSubmarine();
            
            // 随机等待时间
            float waitTime = Random.Range(minSpawnInterval, maxSpawnInterval);
            // With the defaults the gap is 2 to 5 s of scaled time, so spawning pauses while
            // Time.timeScale is 0.
            yield return new WaitForSeconds(waitTime);
        }
    }
    
    // 生成潜艇
    void SpawnSubmarine()
    {
        // 确保submarinePrefabs不为null
        if (submarinePrefabs == null || submarinePrefabs.Length == 0)
        {
            return;
        }
        
        // 确定生成位置和方向
        Vector3 spawnPosition = CalculateSpawnPosition();
        
        // 直接实例化潜艇，每次创建新的对象
        int randomIndex = Random.Range(0, submarinePrefabs.Length);
        // Integer Random.Range excludes its maximum, so the index is always valid. It also becomes
        // the submarine type below: 0, 1 and 2 give Type1, Type2 and Type3.
        GameObject prefab = submarinePrefabs[randomIndex];
        
        // 确保预制体不为null
        if (prefab == null)
        {
            return;
        }
        
        // 实例化新潜艇
        GameObject submarine = Instantiate(prefab, spawnPosition, Quaternion.identity);
        
        // 确保潜艇对象是激活的
        submarine.SetActive(true);
        
        // 确保潜艇有正确的标签
        submarine.tag = "AI";
        
        // 确保潜艇有SpriteRenderer组件
        if (!submarine.GetComponent<SpriteRenderer>())
        {
            SpriteRenderer spriteRenderer = submarine.AddComponent<SpriteRenderer>();
            spriteRenderer.sprite = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
            spriteRenderer.color = Color.red;
            spriteRenderer.sortingOrder = 5;
        }
        
        // 设置潜艇方向
        bool moveRight = spawnPosition.x < 0;
        
        // 获取潜艇组件并设置方向
        LsSubmarine submarineComponent = submarine.GetComponent<LsSubmarine>();
        // Heading comes from world x compared with 0, not from the camera. With the camera at x=0,
        // a left spawn heads right and a right spawn heads left.
        if (submarineComponent != null)
        {
            submarineComponent.SetMoveDirection(moveRight);
            // An index of 3 or more casts to a value that SetSubmarineType has no case for, so
            // that copy keeps its prefab speed and score.
            submarineComponent.SetSubmarineType((LsSubmarine.SubmarineType)randomIndex);
        }
        else
        {
            // 如果预制体没有LsSubmarine组件，动态添加
            submarineComponent = submarine.AddComponent<LsSubmarine>();
            submarineComponent.SetMoveDirection(moveRight);
            // An added LsSubmarine has no missile prefab, so its FireMissile returns without
            // shooting.
            submarineComponent.moveSpeed = 3f;
        }
    }
    
    // 计算生成位置
    Vector3 CalculateSpawnPosition()
    {
        // 获取屏幕边界
        if (Camera.main == null)
        {
            // Without a main camera, the spawn falls back to x in -5..5 and y = -3, and the
            // heading then depends only on the sign of x.
            return new Vector3(Random.Range(-5f, 5f), -3f, 0f);
        }
        
        float cameraHeight = 2f * Camera.main.orthographicSize;
        float cameraWidth = cameraHeight * Camera.main.aspect;
        Vector3 cameraPos = Camera.main.transform.position;
        
        // 随机选择从左侧或右侧进入
        float x;
        // Integer Range(0, 2) yields 0 or 1, an even choice of side; the 1 unit offset puts the
        // spawn just beyond the view edge.
        if (UnityEngine.Random.Range(0, 2) == 0)
        {
            // 从左侧进入，确保完全在屏幕外
            x = cameraPos.x - cameraWidth / 2f - 1f;
        }
        else
        {
            // 从右侧进入，确保完全在屏幕外
            x = cameraPos.x + cameraWidth / 2f + 1f;
        }
        
        // 随机选择Y坐标，避免太靠近上边界或太靠近下边界
        // 确保潜艇在可见区域内
        float minY = cameraPos.y - cameraHeight / 2f + cameraHeight * 0.2f; // 离屏幕底部20%的位置
        // For example, with orthographicSize 5 at y=0 the height is 10, minY is -5+2=-3 and maxY
        // is -1.5, so spawns land between y=-3 and y=-1.5.
        float maxY = cameraPos.y - cameraHeight / 2f * 0.3f; // 离相机位置下30%的位置，确保在可见区域内
        float y = UnityEngine.Random.Range(minY, maxY);
        
        return new Vector3(x, y, 0);
    }
    
    // 从对象池返回潜艇
    public void ReturnSubmarineToPool(GameObject submarine, int poolIndex)
    {
        if (submarine != null)
        {
            // 直接销毁返回池子的潜艇
            Destroy(submarine);
        }
    }
    
    // 创建一个默认的潜艇预制体
    void CreateDefaultSubmarine()
    {
        // Builds the template as a scene object and deactivates it at the end, so its own
        // LsSubmarine never starts. SpawnSubmarine activates each copy, which only then runs Awake
        // and Start. Assigning the SubmarinePrefab and AI tags fails unless both are defined in
        // the project's tag list.
        GameObject defaultSubmarine = new GameObject("DefaultSubmarine");
        
        // 添加SpriteRenderer
        SpriteRenderer spriteRenderer = defaultSubmarine.AddComponent<SpriteRenderer>();
        
        // 尝试使用内置的默认精灵
        spriteRenderer.sprite = Resources.GetBuiltinResource<Sprite>("UI/Skin/UISprite.psd");
        
        // 如果内置精灵不存在，创建一个简单的色块
        if (spriteRenderer.sprite == null)
        {
            // The fallback block is 32 by 32 = 1024 yellow pixels with a centred pivot; at
            // Sprite.Create's default of 100 pixels per unit it is 0.32 units wide.
            Texture2D texture = new Texture2D(32, 32);
            Color[] pixels = new Color[32 * 32];
            for (int i = 0; i < pixels.Length; i++)
            {
                pixels[i] = Color.yellow;
            }
            texture.SetPixels(pixels);
            texture.Apply();
            spriteRenderer.sprite = Sprite.Create(texture, new Rect(0, 0, 32, 32), new Vector2(0.5f, 0.5f));
        }
        
        spriteRenderer.color = Color.yellow; // 设置为黄色，易于识别
        spriteRenderer.sortingOrder = 5; // 确保在背景和水面之上
        
        // 添加碰撞体
        BoxCollider2D collider = defaultSubmarine.AddComponent<BoxCollider2D>();
        // A trigger collider with the Rigidbody2D below lets LsSubmarine's OnTriggerEnter2D see
        // Pin objects.
        collider.isTrigger = true;
        
        // 添加刚体
        Rigidbody2D rb = defaultSubmarine.AddComponent<Rigidbody2D>();
        rb.gravityScale = 0f;
        
        // 添加潜艇组件
        defaultSubmarine.AddComponent<LsSubmarine>();
        
        // 设置标签
        defaultSubmarine.tag = "SubmarinePrefab";
        
        // 不激活对象
        defaultSubmarine.SetActive(false);
        
        // 将默认对象添加到预制体数组
        submarinePrefabs = new GameObject[] { defaultSubmarine };
    }
}
