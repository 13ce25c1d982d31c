/*
 * Spawns rows of falling numbered blocks and occasional falling power-ups at the spawn point's
 * height, and keeps a set of the blocks it spawned. StartBlockSpawning launches three coroutines
 * that share the isSpawning flag. One spawns a row each spawnInterval, one raises the top block
 * value over time, and one rolls for a power-up every three or six seconds. Each block reports its
 * destruction or screen exit through its events, which removes it from the set and, on
 * destruction, adds score. Runtime-built sprites are tracked so their textures are destroyed along
 * with the manager.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BlBlockManager : MonoBehaviour
{
    [Header("方块生成设置")]
    public int blocksPerRow = 10;
    public float blockSpacing = 0.001f;
    public float blockSize = 0.8f;
    public float spawnInterval = 4f;
    public float blockFallSpeed = 2f;
    
    [Header("道具生成设置")]
    public float powerUpSpawnChance = 0.2f;
    public float powerUpFallSpeed = 3f;
    public float powerUpSize = 0.7f;

    [Header("方块数值设置")]
    public int minBlockValue = 1;
    public int maxBlockValue = 5;
    /// <summary>
    /// Seconds between each rise of maxBlockValue, which stops growing once it reaches 10.
    /// </summary>
    public float blockValueIncreaseInterval = 20f;

    [Header("方块预制体")]
    public GameObject blockPrefab;
    
    [Header("道具设置")]
    public GameObject powerUpPrefab;
    public Sprite doubleBulletSprite;
    public Sprite speedBulletSprite;
    public Sprite laserBulletSprite;

    public Transform spawnPoint;
    private Coroutine spawnCoroutine;
    private Coroutine valueIncreaseCoroutine;
    private Coroutine powerUpCoroutine;
    private bool isSpawning = false;
    private float screenWidth;
    private float startX;
    private bool gameAreaCalculated = false;

    /// <summary>
    /// Spawned blocks that are still alive. Entries leave through the block callbacks or through
    /// ClearAllBlocks.
    /// </summary>
    private HashSet<GameObject> activeBlocks = new HashSet<GameObject>();
    /// <summary>
    /// Scratch list reused by ClearAllBlocks so that no list is allocated per call.
    /// </summary>
    private List<GameObject> blocksToRemove = new List<GameObject>();
    /// <summary>
    /// Sprites built at runtime by this manager, whose textures are destroyed in OnDestroy. Sprites
    /// loaded from Resources aren't added.
    /// </summary>
    private List<Sprite> temporarySprites = new List<Sprite>();

    private WaitForSeconds spawnWaitTime;
    private WaitForSeconds valueIncreaseWaitTime;
    private WaitForSeconds powerUpWaitTimeShort;
    private WaitForSeconds powerUpWaitTimeLong;

    private void Start()
    {
        // The waits are built once from the inspector values. Changing spawnInterval or
        // blockValueIncreaseInterval after Start doesn't change the timing.
        spawnWaitTime = new WaitForSeconds(spawnInterval);
        valueIncreaseWaitTime = new WaitForSeconds(blockValueIncreaseInterval);
        powerUpWaitTimeShort = new WaitForSeconds(3f);
        powerUpWaitTimeLong = new WaitForSeconds(6f);

        CalculateGameArea();
        EnsureDefaultPowerUpSprites();
    }

    private void OnDestroy()
    {
        StopAllCoroutines();
        ClearAllBlocks();

        // Textures made with new Texture2D aren't freed when nothing references them, so each one
        // is destroyed explicitly.
        foreach (Sprite sprite in temporarySprites)
        {
            if (sprite != null && sprite.texture != null)
            {
                Destroy(sprite.texture);
            }
        }
        temporarySprites.Clear();
    }

    private void EnsureDefaultPowerUpSprites()
    {
        if (doubleBulletSprite == null)
        {
            doubleBulletSprite = CreateColoredSprite(Color.yellow);
            temporarySprites.Add(doubleBulletSprite);
        }

        if (speedBulletSprite == null)
        {
            speedBulletSprite = CreateColoredSprite(Color.cyan);
            temporarySprites.Add(speedBulletSprite);
        }

        if (laserBulletSprite == null)
        {
            laserBulletSprite = CreateColoredSprite(Color.red);
            temporarySprites.Add(laserBulletSprite);
        }
    }

    /// <summary>
    /// A 16×16 texture at 16 pixels per unit makes a one-unit square with a centred pivot, the same
    /// size as the unit box colliders. An object's localScale therefore sets its world size
    /// directly.
    /// </summary>
    private Sprite CreateColoredSprite(Color color)
    {
        Texture2D texture = new Texture2D(16, 16);
        Color[] pixels = new Color[16 * 16];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = color;
        }
        texture.SetPixels(pixels);
        texture.Apply();

        return Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16f);
    }

    private void CalculateGameArea()
    {
        if (gameAreaCalculated) return;

        Camera cam = Camera.main;
        if (cam == null)
        {
            Debug.LogError("找不到主相机！");
            return;
        }

        // Visible size in world units from the orthographic camera. For example, size 5 and aspect
        // 0.5625 give a height of 10 and a width of 5.625.
        float screenHeight = 2f * cam.orthographicSize;
        float width = screenHeight * cam.aspect;
        screenWidth = width;

        // Counts every block plus the gaps between them. The defaults give 10 × 0.8 + 9 × 0.001 =
        // 8.009.
        float totalBlocksWidth = blocksPerRow * blockSize + (blocksPerRow - 1) * blockSpacing;
        // Algebraically this is -totalBlocksWidth / 2, so it doesn't depend on the screen width.
        // With the defaults it is -4.0045, and each next block steps right by 0.801.
        startX = -width / 2f + (width - totalBlocksWidth) / 2f;
        
        gameAreaCalculated = true;
    }

    public void StartBlockSpawning()
    {
        // The flag prevents a second set of coroutines, and the activity check matters because
        // coroutines can't start on an inactive object.
        if (!isSpawning && gameObject.activeInHierarchy)
        {
            isSpawning = true;
            spawnCoroutine = StartCoroutine(SpawnBlocksRoutine());
            valueIncreaseCoroutine = StartCoroutine(IncreaseBlockValueRoutine());
            powerUpCoroutine = StartCoroutine(SpawnPowerUpsRoutine());
        }
    }

    public void StopBlockSpawning()
    {
        // Clearing the flag also ends the loops and lets StartBlockSpawning run again later.
        isSpawning = false;
        if (spawnCoroutine != null)
        {
            StopCoroutine(spawnCoroutine);
            spawnCoroutine = null;
        }

        if (valueIncreaseCoroutine != null)
        {
            StopCoroutine(valueIncreaseCoroutine);
            valueIncreaseCoroutine = null;
        }

        if (powerUpCoroutine != null)
        {
            StopCoroutine(powerUpCoroutine);
            powerUpCoroutine = null;
        }
    }

    private IEnumerator SpawnBlocksRoutine()
    {
        while (isSpawning)
        {
            SpawnBlockRow();
            // Spawns first and then waits, so a row appears as soon as spawning starts.
            yield return spawnWaitTime;
        }
    }

    private IEnumerator SpawnPowerUpsRoutine()
    {
        while (isSpawning)
        {
            // Even odds of a 3 or 6 second gap, which averages 4.5 seconds between rolls.
            if (Random.value < 0.5f)
            {
                yield return powerUpWaitTimeShort;
            }
            else
            {
                yield return powerUpWaitTimeLong;
            }

            // Checked again because spawning may have stopped during the wait.
            if (isSpawning)
            {
                SpawnRandomPowerUp();
            }
        }
    }

    private void SpawnRandomPowerUp()
    {
        // With a chance of 0.2, about one roll in five succeeds, which is roughly one power-up
        // every 22.5 seconds on average.
        if (Random.value <= powerUpSpawnChance)
        {
            // Integer Random.Range excludes its upper bound, so this picks 0, 1 or 2 as the enum
            // value.
            BlPowerUp.PowerUpType powerUpType = (BlPowerUp.PowerUpType)Random.Range(0, 3);

            // Leaves one world unit of margin on each side. The float overload of Range includes
            // both ends.
            float xPosition = Random.Range(-screenWidth / 2 + 1, screenWidth / 2 - 1);
            Vector3 spawnPosition = new Vector3(xPosition, spawnPoint.position.y, 0);

            CreatePowerUp(powerUpType, spawnPosition);
        }
    }

    private void CreatePowerUp(BlPowerUp.PowerUpType type, Vector3 position)
    {
        GameObject powerUpObj = null;
        
        if (powerUpPrefab != null)
        {
            powerUpObj = Instantiate(powerUpPrefab, position, Quaternion.identity, transform);
        }
        else
        {
            powerUpObj = new GameObject("BlPowerUp");
            powerUpObj.transform.position = position;
            powerUpObj.transform.parent = transform;

            SpriteRenderer spriteRenderer = powerUpObj.AddComponent<SpriteRenderer>();

            switch (type)
            {
                case BlPowerUp.PowerUpType.DoubleBullet:
                    spriteRenderer.sprite = doubleBulletSprite;
                    break;
                case BlPowerUp.PowerUpType.SpeedBullet:
                    spriteRenderer.sprite = speedBulletSprite;
                    break;
                case BlPowerUp.PowerUpType.LaserBullet:
                    spriteRenderer.sprite = laserBulletSprite;
                    break;
            }

            powerUpObj.transform.localScale = new Vector3(powerUpSize, powerUpSize, 1);

            BoxCollider2D collider = powerUpObj.AddComponent<BoxCollider2D>();
            collider.isTrigger = true;
            collider.size = Vector2.one;
        }
        
        // Set on both the prefab and the built path. ClearAllPowerUps finds power-ups by this tag.
        powerUpObj.tag = "jinbi";

        BlPowerUp powerUp = powerUpObj.GetComponent<BlPowerUp>();
        if (powerUp == null)
        {
            powerUp = powerUpObj.AddComponent<BlPowerUp>();
        }

        powerUp.SetType(type);
        powerUp.fallSpeed = powerUpFallSpeed;

        // Overrides whatever sprite the prefab or fallback set. A known sprite is shown untinted,
        // while a missing one is replaced by the default square tinted with the type's colour.
        SpriteRenderer renderer = powerUpObj.GetComponent<SpriteRenderer>();
        if (renderer != null)
        {
            Sprite sprite = null;
            Color color = Color.white;

            switch (type)
            {
                case BlPowerUp.PowerUpType.DoubleBullet:
                    sprite = doubleBulletSprite;
                    color = Color.yellow;
                    break;
                case BlPowerUp.PowerUpType.SpeedBullet:
                    sprite = speedBulletSprite;
                    color = Color.cyan;
                    break;
                case BlPowerUp.PowerUpType.LaserBullet:
                    sprite = laserBulletSprite;
                    color = Color.red;
                    break;
            }

            if (sprite != null)
            {
                renderer.sprite = sprite;
                renderer.color = Color.white;
            }
            else
            {
                renderer.sprite = CreateDefaultSprite();
                renderer.color = color;
            }
        }
    }

    private void SpawnBlockRow()
    {
        // Retries in case no camera existed at Start. If it fails again, startX stays 0 and the
        // row begins at x 0.
        if (!gameAreaCalculated)
        {
            CalculateGameArea();
        }

        float posX = startX;

        // Adds BlBlock to the prefab object itself, so every later instance already carries it.
        if (blockPrefab != null && blockPrefab.GetComponent<BlBlock>() == null)
        {
            blockPrefab.AddComponent<BlBlock>();
        }

        for (int i = 0; i < blocksPerRow; i++)
        {
            Vector3 spawnPosition = new Vector3(posX, spawnPoint.position.y, 0);
            GameObject block = null;

            if (blockPrefab != null)
            {
                block = Instantiate(blockPrefab, spawnPosition, Quaternion.identity, transform);
            }
            else
            {
                block = new GameObject("BlBlock_" + i);
                block.transform.position = spawnPosition;
                block.transform.parent = transform;

                SpriteRenderer spriteRenderer = block.AddComponent<SpriteRenderer>();
                spriteRenderer.sprite = CreateDefaultSprite();
                spriteRenderer.color = Color.white;
            }

            // Because the sprite and collider are one unit, this scale is the block's world size.
            // A blockSize of 0.8 gives 0.8-unit blocks.
            block.transform.localScale = new Vector3(blockSize, blockSize, 1);
            block.tag = "zhangai";

            BlBlock blockScript = block.GetComponent<BlBlock>();
            if (blockScript == null)
            {
                blockScript = block.AddComponent<BlBlock>();
            }

            Collider2D existingCol = block.GetComponent<Collider2D>();
            if (existingCol == null)
            {
                BoxCollider2D col = block.AddComponent<BoxCollider2D>();
                col.isTrigger = true;
                col.size = Vector2.one;
            }
            else if (existingCol is BoxCollider2D boxCol)
            {
                boxCol.size = Vector2.one;
                boxCol.isTrigger = true;
            }

            if (blockScript != null)
            {
                // Integer Range excludes the top value, hence the +1. A min of 1 and a max of 5
                // yield 1 to 5 inclusive.
                int randomValue = Random.Range(minBlockValue, maxBlockValue + 1);
                randomValue = Mathf.Max(1, randomValue);
                // This runs before the block's Start has found its label, so only the tint changes
                // now. Start later finds the TextDisplay made below and writes the value into it.
                blockScript.SetValue(randomValue);
                blockScript.fallSpeed = blockFallSpeed;

                // These subscriptions keep the set and the score in step with blocks that die or
                // leave the screen.
                blockScript.OnBlockDestroyed += OnBlockDestroyed;
                blockScript.OnBlockExitedScreen += OnBlockExitedScreen;

                if (block.transform.Find("TextDisplay") == null)
                {
                    GameObject textObj = new GameObject("TextDisplay");
                    textObj.transform.SetParent(block.transform);
                    textObj.transform.localPosition = new Vector3(0, 0, -0.1f);
                    textObj.transform.localRotation = Quaternion.identity;
                    textObj.transform.localScale = Vector3.one;

                    TextMesh textMesh = textObj.AddComponent<TextMesh>();
                    textMesh.fontSize = 100;
                    textMesh.characterSize = 0.06f;
                    textMesh.anchor = TextAnchor.MiddleCenter;
                    textMesh.alignment = TextAlignment.Center;
                    textMesh.color = Color.white;
                    textMesh.fontStyle = FontStyle.Bold;
                    textMesh.text = randomValue.ToString();
                }
            }
            
            activeBlocks.Add(block);

            posX += blockSize + blockSpacing;
        }
    }

    /// <summary>
    /// Awards one point per destroyed block, whatever its starting value was.
    /// </summary>
    private void OnBlockDestroyed(BlBlock block)
    {
        if (block != null && block.gameObject != null)
        {
            activeBlocks.Remove(block.gameObject);

            if (BlScoreManager.Instance != null)
            {
                BlScoreManager.Instance.AddScore(1);
            }
        }
    }

    private void OnBlockExitedScreen(BlBlock block)
    {
        if (block != null && block.gameObject != null)
        {
            activeBlocks.Remove(block.gameObject);
        }
    }

    /// <summary>
    /// Collects the live entries first, skipping any Unity has already destroyed. It then
    /// unsubscribes and destroys each one, and the destruction takes effect at frame end.
    /// </summary>
    public void ClearAllBlocks()
    {
        blocksToRemove.Clear();

        foreach (GameObject block in activeBlocks)
        {
            if (block != null)
            {
                blocksToRemove.Add(block);
            }
        }

        foreach (GameObject blockObj in blocksToRemove)
        {
            if (blockObj != null)
            {
                BlBlock blockScript = blockObj.GetComponent<BlBlock>();
                if (blockScript != null)
                {
                    blockScript.OnBlockDestroyed -= OnBlockDestroyed;
                    blockScript.OnBlockExitedScreen -= OnBlockExitedScreen;
                }
                Destroy(blockObj);
            }
        }

        activeBlocks.Clear();
        blocksToRemove.Clear();
    }

    private void ClearAllPowerUps()
    {
        // Searches the whole scene by tag, so every active object tagged jinbi is removed, whether
        // or not this manager spawned it.
        GameObject[] allPowerUps = GameObject.FindGameObjectsWithTag("jinbi");
        foreach (GameObject powerUp in allPowerUps)
        {
            if (powerUp != null)
            {
                Destroy(powerUp);
            }
        }
    }
    
    private IEnumerator IncreaseBlockValueRoutine()
    {
        while (isSpawning)
        {
            // Waits before each rise. Starting at 5 with a 20-second interval, the maximum reaches
            // 10 after 100 seconds of spawning, and StopBlockSpawning doesn't reset it.
            yield return valueIncreaseWaitTime;
            
            if (maxBlockValue < 10)
            {
                maxBlockValue++;
            }
        }
    }
    
    private Sprite CreateDefaultSprite()
    {
        // A sprite from Resources is shared and isn't tracked. Otherwise each call builds a new
        // white texture, so blocks made without a prefab each own one, and all of them are freed
        // in OnDestroy.
        Sprite resourceSprite = Resources.Load<Sprite>("DefaultSquare");
        if (resourceSprite != null)
        {
            return resourceSprite;
        }

        Texture2D texture = new Texture2D(16, 16);
        Color[] pixels = new Color[16 * 16];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = Color.white;
        }
        texture.SetPixels(pixels);
        texture.Apply();

        Sprite sprite = Sprite.Create(texture, new Rect(0, 0, 16, 16), new Vector2(0.5f, 0.5f), 16.0f);
        temporarySprites.Add(sprite);
        return sprite;
    }
}
