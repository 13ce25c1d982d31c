/*
 * Acts as the single round controller. Once StartGame or RestartGame sets isGameStarted, each
 * frame adds elapsed time to the score, refreshes the score text at most every 0.1 s, and now and
 * then shows a random cat message for 2 s. ObstacleSpawner and Shield read isGameStarted and
 * GetDifficulty through the static Instance. GameOver stops the round and passes whole seconds to
 * BaohuGameUIManager, and RestartGame clears obstacles and resets the Cat.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class xiaomaokongzhiqi : MonoBehaviour
{
    public static xiaomaokongzhiqi Instance;
    public Text scoreText;
    public Text catMessageText;
    public bool isGameStarted = false;

    private float gameTime = 0f;
    private float score = 0f;
    private float nextMessageTime = 10f;
    private string scoreTextPrefix = "已保护：";
    private string scoreTextSuffix = "秒";

    private List<GameObject> activeObstacles = new List<GameObject>();

    private readonly string[] catMessages = new string[]
    {
        "谢谢你保护我！",
        "你真棒！",
        "继续加油！",
        "你太厉害了！",
        "我爱你哦！"
    };
    
    private float lastScoreUpdateTime = 0f;
    private float scoreUpdateInterval = 0.1f;
    
    private ObstacleSpawner cachedObstacleSpawner;

    void Awake()
    {
        // A second instance destroys its own object, so Instance keeps the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }
        Instance = this;
        
        // The spawner is looked up once here, so RestartGame can pool obstacles without searching
        // again.
        cachedObstacleSpawner = FindObjectOfType<ObstacleSpawner>();
    }

    void Start()
    {
        isGameStarted = false;
    }

    void Update()
    {
        if (!isGameStarted)
        {
            return;
        }

        gameTime += Time.deltaTime;
        score += Time.deltaTime;

        // Limits text updates to ten per second, while the score still grows every frame.
        if (Time.time - lastScoreUpdateTime >= scoreUpdateInterval)
        {
            UpdateScoreDisplay();
            lastScoreUpdateTime = Time.time;
        }

        if (gameTime >= nextMessageTime)
        {
            ShowCatMessage();
            // The first message comes at 10 s; each later one comes 10 to 20 s after the previous
            // one.
            nextMessageTime = gameTime + UnityEngine.Random.Range(10f, 20f);
        }
    }

    void UpdateScoreDisplay()
    {
        if (scoreText != null)
        {
            // The score is shown truncated to whole seconds.
            scoreText.text = scoreTextPrefix + ((int)score).ToString() + scoreTextSuffix;
        }
    }

    public void StartGame()
    {
        isGameStarted = true;
        if (catMessageText != null)
        {
            catMessageText.text = "";
        }
        score = 0;
        gameTime = 0f;
        lastScoreUpdateTime = 0f;
        UpdateScoreDisplay();
    }

    void ShowCatMessage()
    {
        if (catMessageText == null) return;
        
        int index = UnityEngine.Random.Range(0, catMessages.Length);
        catMessageText.text = catMessages[index];
        
        StartCoroutine(ClearCatMessageDelayed(2f));
    }
    
    IEnumerator ClearCatMessageDelayed(float delay)
    {
        yield return new WaitForSeconds(delay);
        ClearCatMessage();
    }

    void ClearCatMessage()
    {
        if (catMessageText != null)
        {
            catMessageText.text = "";
        }
    }

    public float GetDifficulty()
    {
        // Grows with the square root of play time: 1 at start, 2 after 30 s, 3 after 120 s.
        return 1f + Mathf.Sqrt(gameTime / 30f);
    }

    public void GameOver()
    {
        isGameStarted = false;
        if (BaohuGameUIManager.Instance != null)
        {
            BaohuGameUIManager.Instance.GameOver((int)score);
        }
    }

    public void RegisterObstacle(GameObject obstacle)
    {
        if (obstacle != null && !activeObstacles.Contains(obstacle))
        {
            activeObstacles.Add(obstacle);
            
            // The list is pruned of destroyed or inactive entries only once it passes 20, not on
            // every add.
            if (activeObstacles.Count > 20)
            {
                CleanupObstacleList();
            }
        }
    }
    
    void CleanupObstacleList()
    {
        for (int i = activeObstacles.Count - 1; i >= 0; i--)
        {
            if (activeObstacles[i] == null || !activeObstacles[i].activeInHierarchy)
            {
                activeObstacles.RemoveAt(i);
            }
        }
    }

    public void RestartGame()
    {
        isGameStarted = true;
        gameTime = 0f;
        score = 0f;
        lastScoreUpdateTime = 0f;
        UpdateScoreDisplay();
        if (catMessageText != null)
        {
            catMessageText.text = "";
        }

        // Returns obstacles to the spawner's pools when a spawner exists; otherwise they are
        // destroyed.
        if (cachedObstacleSpawner != null && cachedObstacleSpawner.GetComponent<ObstacleSpawner>() != null)
        {
            ObstacleSpawner spawner = cachedObstacleSpawner.GetComponent<ObstacleSpawner>();
            if (spawner != null)
            {
                spawner.ClearAllObstacles();
            }
        }
        else
        {
            ClearAllObstacles();
        }
        
        ResetCatState();
    }

    void ResetCatState()
    {
        GameObject catObj = GameObject.FindGameObjectWithTag("Player");
        if (catObj != null)
        {
            Cat cat = catObj.GetComponent<Cat>();
            if (cat != null)
            {
                cat.ResetCat();
            }
        }
    }

    public void ClearAllObstacles()
    {
        foreach (GameObject obstacle in activeObstacles)
        {
            if (obstacle != null)
            {
                Destroy(obstacle);
            }
        }
        activeObstacles.Clear();

        // The tag search also catches obstacles that were never registered; it returns only active
        // objects, so inactive pooled ones are left alone.
        GameObject[] allObstacles = GameObject.FindGameObjectsWithTag("zhangai");
        foreach (GameObject obstacle in allObstacles)
        {
            if (obstacle != null)
            {
                Destroy(obstacle);
            }
        }
    }

    public void CleanupOnExit()
    {
        // Stops pending message-clearing coroutines before clearing obstacles.
        StopAllCoroutines();
        CancelInvoke();

        ClearAllObstacles();
        isGameStarted = false;
        
        cachedObstacleSpawner = null;
    }

    void OnDestroy()
    {
        // Only the active instance clears the static reference, so a destroyed duplicate does not
        // unset it.
        if (Instance == this)
        {
            Instance = null;
        }
        
        CleanupOnExit();
    }
}
