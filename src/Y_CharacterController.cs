/*
 * Spawns, moves and recycles sprite characters around a house for a counting round, keeping
 * peopleCount as the running total. Characters come from a pool that grows on demand. Each time an
 * object goes back to the pool, its entry in poolVersions rises, and MoveCharacterTo captures that
 * number, so a move coroutine gives up once its object has been recycled. SpawnInitialCharacters
 * lays out the starting group, and ShowHouse hides it inside the house. MoveCharactersIn and
 * MoveCharactersOut send groups toward or away from the house at a speed derived from the game
 * manager's current level. Start must run first, since it creates the house and the pool.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class Y_CharacterController : MonoBehaviour
{
    [Header("预制体")]
    public GameObject characterPrefab;
    public GameObject housePrefab;

    [Header("场景引用")]
    public Transform characterContainer;
    public Transform spawnPoint; // 角色生成点（屏幕外）
    public Transform housePosition; // 房子位置

    [Header("移动设置")]
    public float moveSpeed = 5f;
    public float moveSpeedIncrement = 0.5f; // 每级增加的速度
    public float maxMoveSpeed = 10f;
    public float characterSpacing = 1.2f; // 角色之间的间距

    [Header("对象池设置")]
    public int initialPoolSize = 10;

    [Header("外观设置")]
    public Color[] characterColors;

    /// <summary>
    /// Characters placed by SpawnInitialCharacters and still shown; ShowHouse and
    /// ClearAllCharacters empty it back into the pool.
    /// </summary>
    private List<GameObject> initialCharacters = new List<GameObject>();
    /// <summary>
    /// Characters with a running MoveCharacterTo coroutine; each one removes itself when it
    /// arrives.
    /// </summary>
    private List<GameObject> movingCharacters = new List<GameObject>();
    private GameObject house;
    /// <summary>
    /// Count of people treated as inside the house; it changes when a move starts, not when the
    /// characters arrive.
    /// </summary>
    private int peopleCount = 0;
    /// <summary>
    /// Set by MoveCharactersIn and read through GetMoveDuration, so the caller can wait until the
    /// group arrives.
    /// </summary>
    private float currentMoveDuration = 2f; // 当前移动持续时间
    private List<GameObject> characterPool = new List<GameObject>();  // 对象池
    /// <summary>
    /// Recycle counter per pooled object; an object never returned reads as 0 through PoolVersion.
    /// </summary>
    private Dictionary<GameObject, int> poolVersions = new Dictionary<GameObject, int>();

    private void Start()
    {
        // Returning here leaves both the house and the pool uncreated.
        if (characterPrefab == null || housePrefab == null)
        {
            Debug.LogError("角色控制器缺少必要的预制体引用！");
            return;
        }

        CreateHouse();
        InitializeObjectPool();  // 初始化对象池
    }

    // 初始化对象池
    private void InitializeObjectPool()
    {
        for (int i = 0; i < initialPoolSize; i++)
        {
            GameObject character = CreateCharacterObject();
            character.SetActive(false);
            characterPool.Add(character);
        }
    }

    // 从池中获取角色
    private GameObject GetCharacterFromPool()
    {
        // 查找未激活的对象
        for (int i = 0; i < characterPool.Count; i++)
        {
            // An inactive object counts as free, and activating it here marks it taken, so two
            // calls in a row never hand out the same object.
            if (!characterPool[i].activeInHierarchy)
            {
                characterPool[i].SetActive(true);
                return characterPool[i];
            }
        }

        // 如果池中没有可用对象，创建新对象
        GameObject newCharacter = CreateCharacterObject();
        newCharacter.SetActive(true);
        characterPool.Add(newCharacter);
        return newCharacter;
    }

    // 创建角色对象
    private GameObject CreateCharacterObject()
    {
        // Parented to characterContainer and kept inactive until handed out.
        GameObject character = Instantiate(characterPrefab, characterContainer);
        character.SetActive(false);
        return character;
    }

    // 将角色返回到池中
    private void ReturnToPool(GameObject obj)
    {
        if (obj != null)
        {
            // Raising the version before deactivating makes any MoveCharacterTo still tracking
            // this object stop, even if the object is handed out again before that coroutine's
            // next frame. For example, version 2 becomes 3, and a coroutine that captured 2 exits.
            poolVersions[obj] = PoolVersion(obj) + 1;
            obj.SetActive(false);
            obj.transform.position = Vector3.zero;
            obj.transform.rotation = Quaternion.identity;
            
            // 确保对象在池中
            if (!characterPool.Contains(obj))
            {
                characterPool.Add(obj);
            }
        }
    }

    private int PoolVersion(GameObject obj)
    {
        int version;
        return poolVersions.TryGetValue(obj, out version) ? version : 0;
    }

    // 创建房子
    private void CreateHouse()
    {
        if (housePrefab != null && housePosition != null)
        {
            // The house is a child of this controller and stays hidden until ShowHouse.
            house = Instantiate(housePrefab, housePosition.position, Quaternion.identity, transform);
            house.SetActive(false); // 初始时隐藏房子
        }
    }

    /// <summary>
    /// 生成初始角色（屏幕内）
    /// </summary>
    /// <param name="count">初始人数</param>
    public void SpawnInitialCharacters(int count)
    {
        // ClearAllCharacters leaves the count alone, so afterwards peopleCount equals count.
        peopleCount = count;
        ClearAllCharacters();

        // 确保房子初始状态为隐藏
        if (house != null)
        {
            house.SetActive(false);
        }

        // 生成初始角色在空中展开状态
        for (int i = 0; i < count; i++)
        {
            // 计算角色位置，在屏幕上均匀展开
            float offset = (i - (count - 1) / 2.0f) * characterSpacing;
            // The offset centres the row on the house: count 3 with spacing 1.2 gives -1.2, 0 and
            // 1.2, and count 4 gives -1.8, -0.6, 0.6 and 1.8.
            Vector3 characterPosition = housePosition.position + new Vector3(offset, 0, 0);

            // 使用对象池获取角色
            GameObject character = GetCharacterFromPool();
            character.transform.position = characterPosition;

            // 随机设置颜色
            if (characterColors != null && characterColors.Length > 0)
            {
                SpriteRenderer spriteRenderer = character.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    // Random.Range with int arguments excludes the upper bound, so any index from
                    // 0 to Length - 1 can be picked.
                    spriteRenderer.color = characterColors[Random.Range(0, characterColors.Length)];
                }
            }

            initialCharacters.Add(character);
        }
    }

    /// <summary>
    /// 显示房子（角色集合进入房子）
    /// </summary>
    public void ShowHouse()
    {
        // 将所有初始角色返回到池中
        foreach (GameObject character in initialCharacters)
        {
            // Returning these characters leaves peopleCount unchanged, since from now on they
            // count as inside the house.
            ReturnToPool(character);
        }
        initialCharacters.Clear();

        // 显示房子
        if (house != null)
        {
            house.SetActive(true);
        }
    }

    /// <summary>
    /// 清除所有角色
    /// </summary>
    private void ClearAllCharacters()
    {
        // 将所有初始角色和移动中角色返回到池中
        foreach (GameObject character in initialCharacters)
        {
            ReturnToPool(character);
        }
        initialCharacters.Clear();
        
        // Returning moving characters raises their versions, so their coroutines stop without
        // touching them again.
        foreach (GameObject character in movingCharacters)
        {
            ReturnToPool(character);
        }
        movingCharacters.Clear();
    }

    /// <summary>
    /// 移入指定数量的角色
    /// </summary>
    /// <param name="count">移入数量</param>
    public void MoveCharactersIn(int count)
    {
        // The count rises at once, so GetPeopleCount already includes a group still walking in.
        // All characters in the group share one duration, distance over speed, and
        // currentMoveDuration is overwritten on every call; for example, 12 units at speed 6 gives
        // 2 seconds.
        peopleCount += count;
        
        // 计算移动速度（随着关卡提高）
        float speed = CalculateCurrentMoveSpeed();
        
        // 计算移动持续时间
        currentMoveDuration = Vector3.Distance(spawnPoint.position, housePosition.position) / speed;
        
        // 创建并移动角色
        for (int i = 0; i < count; i++)
        {
            // 计算分布位置
            float offset = (i - (count - 1) / 2.0f) * characterSpacing;
            // Start and target share the same offset, so each character walks in a straight line
            // and keeps its place in the row.
            Vector3 spawnPos = spawnPoint.position + new Vector3(offset, 0, 0);
            Vector3 targetPos = housePosition.position + new Vector3(offset, 0, 0);

            // 使用对象池获取角色
            GameObject character = GetCharacterFromPool();
            character.transform.position = spawnPos;

            // 随机设置颜色
            if (characterColors != null && characterColors.Length > 0)
            {
                SpriteRenderer spriteRenderer = character.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = characterColors[Random.Range(0, characterColors.Length)];
                }
            }

            movingCharacters.Add(character);
            
            // 启动移动协程
            StartCoroutine(MoveCharacterTo(character, targetPos, currentMoveDuration));
        }
    }
    
    /// <summary>
    /// 逐个移出指定数量的角色
    /// </summary>
    /// <param name="count">移出数量</param>
    public IEnumerator MoveCharactersOut(int count)
    {
        // Subtracted up front; the game manager caps count at the current total, so the count does
        // not drop below zero.
        peopleCount -= count;
        
        // 计算每个角色的延迟时间
        float staggerDelay = 0.4f; // 每个角色之间的延迟时间
        float lastMoveDuration = 0;
        
        for (int i = 0; i < count; i++)
        {
            // 计算速度
            float speed = CalculateCurrentMoveSpeed();
            
            // 随机移动方向（只能是右、上或下）
            Vector3[] possibleDirections = new Vector3[] { Vector3.right, Vector3.up, Vector3.down };
            // Each character draws right, up or down on its own, with equal chances.
            Vector3 direction = possibleDirections[Random.Range(0, possibleDirections.Length)];
            
            // 计算目标位置
            Vector3 targetPos = housePosition.position + direction * 15f; // 移动到屏幕外
            
            // 计算移动持续时间
            lastMoveDuration = Vector3.Distance(housePosition.position, targetPos) / speed;
            
            // 创建角色
            Vector3 spawnPos = housePosition.position;
            // Leaving characters are fresh pool objects appearing at the house, because the
            // entering ones were returned on arrival. Each walks 15 units, which takes 3 seconds
            // at the level-1 speed of 5.
            GameObject character = GetCharacterFromPool();
            character.transform.position = spawnPos;

            // 随机设置颜色
            if (characterColors != null && characterColors.Length > 0)
            {
                SpriteRenderer spriteRenderer = character.GetComponent<SpriteRenderer>();
                if (spriteRenderer != null)
                {
                    spriteRenderer.color = characterColors[Random.Range(0, characterColors.Length)];
                }
            }

            movingCharacters.Add(character);
            
            // 启动移动协程
            StartCoroutine(MoveCharacterTo(character, targetPos, lastMoveDuration));
            
            // 如果不是最后一个角色，等待交错时间
            if (i < count - 1)
            {
                yield return new WaitForSeconds(staggerDelay);
            }
        }
        
        // 等待最后一个角色完成移动
        yield return new WaitForSeconds(lastMoveDuration);
    }

    /// <summary>
    /// 角色移动协程
    /// </summary>
    private IEnumerator MoveCharacterTo(GameObject character, Vector3 targetPosition, float duration)
    {
        Vector3 startPosition = character.transform.position;
        // Captured once, so a later ReturnToPool, which raises the version, ends this loop even if
        // the same object is active again.
        int version = PoolVersion(character);
        float startTime = Time.time;
        float endTime = startTime + duration;

        // With a duration of 0 the loop body never runs, and the character snaps straight to the
        // target.
        while (Time.time < endTime && character != null && character.activeInHierarchy && PoolVersion(character) == version)
        {
            // t grows from 0 toward 1, and Vector3.Lerp clamps it, so a late frame cannot
            // overshoot the target.
            float t = (Time.time - startTime) / duration;
            character.transform.position = Vector3.Lerp(startPosition, targetPosition, t);
            yield return null;
        }

        // 确保角色到达目标位置
        if (character != null && character.activeInHierarchy && PoolVersion(character) == version)
        {
            // Only the coroutine that still owns the object finishes it: it snaps to the target,
            // leaves movingCharacters and goes back to the pool.
            character.transform.position = targetPosition;
            movingCharacters.Remove(character);
            ReturnToPool(character);
        }
    }

    /// <summary>
    /// 计算当前关卡的移动速度
    /// </summary>
    /// <returns>当前关卡的移动速度</returns>
    private float CalculateCurrentMoveSpeed()
    {
        // 获取游戏管理器中的当前关卡
        int currentLevel = Y_GameManager.Instance.currentLevel;
        
        // 根据关卡增加速度
        return Mathf.Min(moveSpeed + (currentLevel - 1) * moveSpeedIncrement, maxMoveSpeed);
    }

    /// <summary>
    /// 获取当前移动持续时间
    /// </summary>
    /// <returns>当前移动持续时间</returns>
    public float GetMoveDuration()
    {
        // This is 2 seconds before any entering move. After that, it is distance over a speed of
        // moveSpeed plus moveSpeedIncrement per level above 1, capped at maxMoveSpeed. With the
        // defaults, level 3 gives 6 and level 11 or later gives 10.
        return currentMoveDuration;
    }

    /// <summary>
    /// 重置人数
    /// </summary>
    public void ResetCount()
    {
        peopleCount = 0;
        // Returns both lists to the pool, raising versions so running moves stop.
        ClearAllCharacters();
    }

    /// <summary>
    /// 获取当前人数
    /// </summary>
    /// <returns>当前人数</returns>
    public int GetPeopleCount()
    {
        return peopleCount;
    }

    private void OnDestroy()
    {
        // Lists are emptied into the pool first; the pool loop below then destroys every character
        // ever created.
        ClearAllCharacters();
        
        // 清理对象池
        foreach (var obj in characterPool)
        {
            if (obj != null)
            {
                Destroy(obj);
            }
        }
        characterPool.Clear();
        
        // 清理房子
        if (house != null)
        {
            Destroy(house);
            house = null;
        }
    }
} 
