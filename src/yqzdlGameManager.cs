/*
 * Runs one round of a find-the-wolves game. StartGame reads a difficulty entry, draws the wolf
 * count and a target rotation group, spawns a grid-sized set of pattern pieces at spaced random
 * positions, and starts a per-frame countdown. Wolves get a rotation from the target group and
 * sheep get one from the other three groups, so orientation alone tells them apart. Clicks arrive
 * through OnSheepClicked, and GameOver ends the round when the last wolf is clicked or time runs
 * out, driving the UI and audio managers through their singletons.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class yqzdlGameManager : MonoBehaviour
{
    /// <summary>
    /// Set by the first instance's Awake; later instances destroy their own GameObject.
    /// </summary>
    public static yqzdlGameManager Instance { get; private set; }

    [Header("游戏配置")]
    [SerializeField] private GameObject sheepPrefab;
    [SerializeField] private Transform sheepContainer;

    [SerializeField] private float spawnAreaWidth = 2000f;
    [SerializeField] private float spawnAreaHeight = 800f;
    [SerializeField] private float minDistance = 150f;
    [Header("游戏区域设置")]
    [SerializeField] private SpriteRenderer areaSprite;

    [Header("难度配置")]
    [SerializeField] private yqzdlDifficultyData[] difficulties;

    private int currentLevel = 0;
    private int remainingWolves = 0;
    private float remainingTime = 60f;
    private bool isGameRunning = false;
    private int targetRotationGroup = 0;
    private Sprite currentWolfPattern;

    private Coroutine gameTimerCoroutine;
    private List<GameObject> spawnedSheep = new List<GameObject>();

    private void Awake()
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

    /// <summary>
    /// Order matters here: old pieces are cleared first, and remainingWolves and
    /// targetRotationGroup must be set before GenerateSheep, which reads them. An out-of-range
    /// level logs an error and leaves the current round untouched.
    /// </summary>
    public void StartGame(int level)
    {
        if (level < 0 || level >= difficulties.Length)
        {
            Debug.LogError("无效的关卡等级: " + level);
            return;
        }

        currentLevel = level;
        yqzdlDifficultyData difficulty = difficulties[level];

        remainingTime = difficulty.gameTime;
        remainingWolves = difficulty.GetRandomWolfCount();
        isGameRunning = true;

        ClearAllSheep();

        // Integer Random.Range excludes the upper bound, giving groups 0 to 3.
        targetRotationGroup = Random.Range(0, 4);

        currentWolfPattern = difficulty.patternSprite;

        GenerateSheep();

        int displayRotation = GetRandomRotationFromGroup(targetRotationGroup);
        yqzdlUIManager.Instance.UpdateGameInfo(remainingWolves, GetRotationGroupName(targetRotationGroup), currentWolfPattern, displayRotation);
        yqzdlUIManager.Instance.UpdateTimer(remainingTime);

        // A timer left over from an earlier round is stopped so only one countdown runs.
        if (gameTimerCoroutine != null)
        {
            StopCoroutine(gameTimerCoroutine);
        }
        gameTimerCoroutine = StartCoroutine(GameTimerCoroutine());

        yqzdlAudioManager.Instance.PlayBGM();
    }

    /// <summary>
    /// Builds a list of wolfCount trues and sheepCount falses, shuffles it, and walks it alongside
    /// the position list. For example, a 4x6 grid with 5 wolves yields 5 wolves and 19 sheep at
    /// random slots.
    /// </summary>
    private void GenerateSheep()
    {
        yqzdlDifficultyData difficulty = difficulties[currentLevel];
        int totalCount = difficulty.gridRows * difficulty.gridColumns;
        int wolfCount = remainingWolves;
        int sheepCount = totalCount - wolfCount;

        List<Vector2> positions = GenerateRandomPositions(totalCount);

        List<bool> sheepTypes = new List<bool>();

        for (int i = 0; i < wolfCount; i++)
        {
            sheepTypes.Add(true);
        }

        for (int i = 0; i < sheepCount; i++)
        {
            sheepTypes.Add(false);
        }

        ShuffleList(sheepTypes);

        List<int> otherGroups = new List<int>();
        for (int i = 0; i < 4; i++)
        {
            if (i != targetRotationGroup)
            {
                otherGroups.Add(i);
            }
        }

        Sprite patternSprite = difficulty.patternSprite;

        for (int i = 0; i < totalCount; i++)
        {
            GameObject sheep = Instantiate(sheepPrefab);
            sheep.transform.position = positions[i];

            if (sheepContainer != null)
            {
                sheep.transform.SetParent(sheepContainer);
            }

            bool isWolf = sheepTypes[i];
            int rotationGroup;

            if (isWolf)
            {
                rotationGroup = targetRotationGroup;
            }
            else
            {
                rotationGroup = otherGroups[Random.Range(0, otherGroups.Count)];
            }

            // Each group holds two angles 180 degrees apart, picked at random for each piece.
            int randomRotation = GetRandomRotationFromGroup(rotationGroup);

            yqzdlSheep sheepScript = sheep.GetComponent<yqzdlSheep>();
            sheepScript.InitializeSheep(patternSprite, randomRotation, isWolf);

            spawnedSheep.Add(sheep);
        }
    }

    /// <summary>
    /// Uses rejection sampling: a candidate is kept only if it is at least minDistance from every
    /// kept point, with up to count*50 tries (24 pieces allow 1200). Any positions still missing
    /// are then placed with no spacing check, so the list always has exactly count entries.
    /// </summary>
    private List<Vector2> GenerateRandomPositions(int count)
    {
        float minX, maxX, minY, maxY;
        GetSpawnAreaBounds(out minX, out maxX, out minY, out maxY);

        List<Vector2> positions = new List<Vector2>();
        int maxAttempts = count * 50;
        int attempts = 0;

        while (positions.Count < count && attempts < maxAttempts)
        {
            attempts++;

            float x = Random.Range(minX, maxX);
            float y = Random.Range(minY, maxY);
            Vector2 newPos = new Vector2(x, y);

            bool tooClose = false;
            foreach (Vector2 existingPos in positions)
            {
                float distance = Vector2.Distance(newPos, existingPos);
                if (distance < minDistance)
                {
                    tooClose = true;
                    break;
                }
            }

            if (!tooClose)
            {
                positions.Add(newPos);
            }
        }

        while (positions.Count < count)
        {
            float x = Random.Range(minX, maxX);
            float y = Random.Range(minY, maxY);
            positions.Add(new Vector2(x, y));
        }

        return positions;
    }

    /// <summary>
    /// Uses the area sprite's world-space bounds when set, otherwise a rectangle centred on the
    /// origin; 2000 by 800 gives x from -1000 to 1000 and y from -400 to 400.
    /// </summary>
    private void GetSpawnAreaBounds(out float minX, out float maxX, out float minY, out float maxY)
    {
        if (areaSprite != null)
        {
            Bounds bounds = areaSprite.bounds;
            minX = bounds.min.x;
            maxX = bounds.max.x;
            minY = bounds.min.y;
            maxY = bounds.max.y;
        }
        else
        {
            minX = -spawnAreaWidth / 2f;
            maxX = spawnAreaWidth / 2f;
            minY = -spawnAreaHeight / 2f;
            maxY = spawnAreaHeight / 2f;
        }
    }

    /// <summary>
    /// Groups 0 to 3 cover 0/180, 45/225, 90/270 and 135/315 degrees; any other value gives 0.
    /// </summary>
    private int GetRandomRotationFromGroup(int group)
    {
        switch (group)
        {
            case 0:
                return Random.Range(0, 2) == 0 ? 0 : 180;
            case 1:
                return Random.Range(0, 2) == 0 ? 45 : 225;
            case 2:
                return Random.Range(0, 2) == 0 ? 90 : 270;
            case 3:
                return Random.Range(0, 2) == 0 ? 135 : 315;
            default:
                return 0;
        }
    }

    /// <summary>
    /// Hint labels in the same group order as GetRandomRotationFromGroup.
    /// </summary>
    private string GetRotationGroupName(int group)
    {
        switch (group)
        {
            case 0:
                return "垂直方向";
            case 1:
                return "左斜方向";
            case 2:
                return "水平方向";
            case 3:
                return "右斜方向";
            default:
                return "未知方向";
        }
    }

    /// <summary>
    /// Fisher-Yates shuffle in place; drawing from the inclusive range 0..i keeps every order
    /// equally likely.
    /// </summary>
    private void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            int randomIndex = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }

    private void ClearAllSheep()
    {
        // The null check skips pieces already destroyed, which Unity reports as null.
        foreach (GameObject sheep in spawnedSheep)
        {
            if (sheep != null)
            {
                Destroy(sheep);
            }
        }
        spawnedSheep.Clear();
    }

    /// <summary>
    /// Counts down by frame time and pushes each value to the UI. The time can dip slightly below
    /// zero before GameOver(false) fires, and the loop also ends once isGameRunning is cleared.
    /// </summary>
    private IEnumerator GameTimerCoroutine()
    {
        while (remainingTime > 0 && isGameRunning)
        {
            remainingTime -= Time.deltaTime;
            yqzdlUIManager.Instance.UpdateTimer(remainingTime);

            if (remainingTime <= 0)
            {
                GameOver(false);
            }

            yield return null;
        }
    }

    /// <summary>
    /// Ignored once the round has ended. A wolf lowers the count, refreshes the hint with a fresh
    /// angle from the target group, and is removed and destroyed; reaching zero wins. A sheep only
    /// plays a sound and stays in place.
    /// </summary>
    public void OnSheepClicked(bool isWolf, GameObject sheep)
    {
        if (!isGameRunning) return;

        if (isWolf)
        {
            yqzdlAudioManager.Instance.PlayWolfSound();

            remainingWolves--;

            int displayRotation = GetRandomRotationFromGroup(targetRotationGroup);
            yqzdlUIManager.Instance.UpdateGameInfo(remainingWolves, GetRotationGroupName(targetRotationGroup), currentWolfPattern, displayRotation);

            spawnedSheep.Remove(sheep);
            Destroy(sheep);

            if (remainingWolves <= 0)
            {
                GameOver(true);
            }
        }
        else
        {
            yqzdlAudioManager.Instance.PlaySheepSound();
        }
    }

    /// <summary>
    /// Clears isGameRunning first so later clicks and the timer loop stop acting, then shows the
    /// result panel over the game.
    /// </summary>
    private void GameOver(bool isVictory)
    {
        isGameRunning = false;

        if (gameTimerCoroutine != null)
        {
            StopCoroutine(gameTimerCoroutine);
            gameTimerCoroutine = null;
        }

        if (isVictory)
        {
            yqzdlAudioManager.Instance.PlayVictorySound();
            yqzdlAudioManager.Instance.StopBGM();
            yqzdlUIManager.Instance.ShowVictoryPanel();
        }
        else
        {
            yqzdlAudioManager.Instance.PlayFailSound();
            yqzdlAudioManager.Instance.StopBGM();
            yqzdlUIManager.Instance.ShowFailPanel();
        }
    }

    /// <summary>
    /// StartGame resets the round; ShowGamePanel then hides the result panel.
    /// </summary>
    public void RestartCurrentLevel()
    {
        StartGame(currentLevel);
        yqzdlUIManager.Instance.ShowGamePanel();
    }

    /// <summary>
    /// Ends the round silently: no result sound or panel, only the timer stopped and all pieces
    /// removed.
    /// </summary>
    public void StopGame()
    {
        isGameRunning = false;

        if (gameTimerCoroutine != null)
        {
            StopCoroutine(gameTimerCoroutine);
            gameTimerCoroutine = null;
        }

        ClearAllSheep();
    }

    private void OnDestroy()
    {
        // Clears the static reference only if it still points here, so a destroyed duplicate
        // leaves the live instance in place.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
