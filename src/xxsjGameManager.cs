/*
 * Runs a star-ordering puzzle in which the player must click the spawned stars in ascending
 * distance rank. A star's rank shows only through the horizontal offset of its blue image from its
 * red one. StartGame resets to level 1 and LoadNextLevel adds one; both go through LoadLevel,
 * which sizes the level and calls GenerateStars. Each star reports clicks through OnStarSelected
 * to HandleStarSelected, which compares the star with _orderedStars at _currentTargetIndex.
 * Clearing the list shows the win panel, whose continue button loads the next level.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class xxsjGameManager : MonoBehaviour
{
    [Header("核心面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    [SerializeField] private GameObject winPanel;

    [Header("按钮与文字")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button continueButton;
    [SerializeField] private TextMeshProUGUI levelText;

    [Header("星星生成")]
    [SerializeField] private RectTransform starArea;
    [SerializeField] private GameObject starPrefab;
    [SerializeField] private int maxStarsPerLevel = 10;
    [Tooltip("用于限制星星生成位置的安全边距")]
    [SerializeField] private float spawnPadding = 80f;

    [Header("系统组件")]
    [SerializeField] private xxsjAudioManager audioManager;

    public static xxsjGameManager Instance { get; private set; }

    private readonly List<xxsjStar> _spawnedStars = new List<xxsjStar>();
    private readonly List<xxsjStar> _orderedStars = new List<xxsjStar>();
    private int _currentLevel = 1;
    private int _currentTargetIndex;

    private void Awake()
    {
        // A second manager destroys itself, so Instance keeps pointing at the first.
        if (Instance != null && Instance != this)
        {
            Destroy(gameObject);
            return;
        }

        Instance = this;
    }

    private void OnEnable()
    {
        // Listeners are added here and removed in OnDisable, so re-enabling the object does not
        // register StartGame or LoadNextLevel twice.
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
        }

        if (continueButton != null)
        {
            continueButton.onClick.AddListener(LoadNextLevel);
        }
    }

    private void OnDisable()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveListener(StartGame);
        }

        if (continueButton != null)
        {
            continueButton.onClick.RemoveListener(LoadNextLevel);
        }
    }

    private void Start()
    {
        ShowStartPanel();
        audioManager?.PlayBgm();
    }

    public void StartGame()
    {
        _currentLevel = 1;
        winPanel.SetActive(false);
        startPanel.SetActive(false);
        gamePanel.SetActive(true);
        LoadLevel(_currentLevel);
    }

    public void LoadNextLevel()
    {
        _currentLevel++;
        winPanel.SetActive(false);
        LoadLevel(_currentLevel);
    }

    public void CleanupRuntime()
    {
        // Unity's overloaded equality treats a destroyed component as null, so cleanup that
        // arrives after destruction returns here.
        if (this == null || gameObject == null)
        {
            return;
        }

        try
        {
            StopAllCoroutines();
            ClearStars();
            audioManager?.StopAllAudio();
        }
        catch (System.Exception)
        {
            // 忽略清理过程中的异常
        }
    }

    private void LoadLevel(int levelIndex)
    {
        // The star count is the level number plus one, clamped to [2, maxStarsPerLevel]. Level 1
        // gives 2 and level 4 gives 5; with the default maximum of 10, every level from 9 on gives
        // 10.
        int starsToSpawn = Mathf.Clamp(2 + (levelIndex - 1), 2, maxStarsPerLevel);
        levelText.text = $"第{levelIndex}关";

        winPanel.SetActive(false);
        gamePanel.SetActive(true);

        GenerateStars(starsToSpawn);
        // The target index is reset only after the new stars exist, so the first correct click
        // must be the star with the lowest rank.
        _currentTargetIndex = 0;
    }

    private void GenerateStars(int count)
    {
        // Old stars are removed first, even when the configuration check below fails, so a
        // misconfigured level shows no stars.
        ClearStars();

        if (starArea == null || starPrefab == null)
        {
            Debug.LogError("星星生成区域或预制体未配置。");
            return;
        }

        List<int> depthOrder = new List<int>(count);
        for (int i = 0; i < count; i++)
        {
            depthOrder.Add(i);
        }

        // A Fisher–Yates shuffle gives each star a distinct random rank from 0 to count-1, so
        // spawn order reveals nothing about the answer.
        for (int i = 0; i < depthOrder.Count; i++)
        {
            int swapIndex = Random.Range(i, depthOrder.Count);
            (depthOrder[i], depthOrder[swapIndex]) = (depthOrder[swapIndex], depthOrder[i]);
        }

        Vector2 areaSize = starArea.rect.size;
        // Fewer stars get larger offsets and wider spacing; at four or more stars the ranges
        // shrink to fit.
        float minOffset = count <= 3 ? 50f : 30f;
        float maxOffset = count <= 3 ? 80f : 60f;
        float minDistanceBetweenStars = count <= 3 ? 150f : 120f;

        List<Vector2> occupiedPositions = new List<Vector2>();

        for (int i = 0; i < count; i++)
        {
            GameObject starObject = Instantiate(starPrefab, starArea);
            if (!starObject.TryGetComponent(out xxsjStar star))
            {
                Debug.LogError("星星预制体缺少 xxsjStar 组件。");
                Destroy(starObject);
                continue;
            }

            Vector2 anchoredPosition;
            int maxAttempts = 50;
            int attempts = 0;
            bool validPosition = false;

            // A position is drawn inside starArea less spawnPadding on each side. It is rejected
            // if it lies closer than minDistanceBetweenStars to any earlier star. After 50 tries
            // the last sample is kept regardless.
            do
            {
                anchoredPosition = new Vector2(
                    Random.Range(-areaSize.x / 2f + spawnPadding, areaSize.x / 2f - spawnPadding),
                    Random.Range(-areaSize.y / 2f + spawnPadding, areaSize.y / 2f - spawnPadding));

                validPosition = true;
                foreach (Vector2 pos in occupiedPositions)
                {
                    if (Vector2.Distance(anchoredPosition, pos) < minDistanceBetweenStars)
                    {
                        validPosition = false;
                        break;
                    }
                }

                attempts++;
            }
            while (!validPosition && attempts < maxAttempts);

            occupiedPositions.Add(anchoredPosition);

            int distanceRank = depthOrder[i];
            // The rank is mapped to 0..1, then to a blue offset from -magnitude to +magnitude.
            // With 5 stars, rank 0 gives -magnitude, rank 2 gives 0 and rank 4 gives +magnitude. A
            // count of one maps to 0 instead of dividing by zero.
            float normalizedRank = count == 1 ? 0f : (float)distanceRank / (count - 1);
            float magnitude = Random.Range(minOffset, maxOffset);
            float blueX = Mathf.Lerp(-magnitude, magnitude, normalizedRank);
            float blueY = 0f;
            Vector2 blueOffset = new Vector2(blueX, blueY);

            star.Initialize(distanceRank, normalizedRank, anchoredPosition, blueOffset);
            star.OnStarSelected += HandleStarSelected;
            // Each new star moves to the front of the sibling list, so it is drawn beneath the
            // stars spawned before it.
            starObject.transform.SetAsFirstSibling();

            _spawnedStars.Add(star);
        }

        _orderedStars.Clear();
        _orderedStars.AddRange(_spawnedStars);
        // Sorting by rank, rather than indexing by it, keeps the order right even when a prefab
        // without xxsjStar was skipped and left a gap in the ranks.
        _orderedStars.Sort((a, b) => a.DistanceRank.CompareTo(b.DistanceRank));
    }

    private void HandleStarSelected(xxsjStar selectedStar)
    {
        // Clicks after the level is complete find the index past the end and are ignored.
        if (_orderedStars.Count == 0 || _currentTargetIndex >= _orderedStars.Count)
        {
            return;
        }

        xxsjStar expectedStar = _orderedStars[_currentTargetIndex];

        // Any other star, including one already solved, counts as an error and leaves the target
        // index unchanged.
        if (selectedStar == expectedStar)
        {
            audioManager?.PlaySuccessSfx();
            selectedStar.MarkAsSolved(_currentTargetIndex);
            _currentTargetIndex++;

            if (_currentTargetIndex >= _orderedStars.Count)
            {
                HandleLevelCompleted();
            }
        }
        else
        {
            audioManager?.PlayErrorSfx();
            selectedStar.PlayErrorFlash();
        }
    }

    private void HandleLevelCompleted()
    {
        audioManager?.PlayWinSfx();
        winPanel.SetActive(true);
    }

    private void ShowStartPanel()
    {
        startPanel.SetActive(true);
        winPanel.SetActive(false);
        gamePanel.SetActive(false);
    }

    private void ClearStars()
    {
        foreach (xxsjStar star in _spawnedStars)
        {
            // Stars already destroyed elsewhere compare equal to null and are skipped.
            if (star == null)
            {
                continue;
            }

            // Destroy only takes effect at the end of the frame, so the handler is detached first
            // to keep a late click from reaching this manager.
            star.OnStarSelected -= HandleStarSelected;
            Destroy(star.gameObject);
        }

        _spawnedStars.Clear();
        _orderedStars.Clear();
    }
}
