/*
 * Runs a round-based game where the player drags a spawned tadpole onto one of three frogs placed
 * in shuffled slots, and only the frog reporting type 1 wins. Start wires the buttons and shows
 * the start panel. StartGame spawns the tadpole and frogs, and the tadpole's controller reports
 * each contact to HandleFrogCollision. A win plays a sound, shows the victory panel and starts a
 * coroutine that, after victoryDisplayTime, hides the panel, moves the tadpole back and respawns
 * the frogs. A miss plays the error sound and returns the tadpole. The paths that must cancel that
 * delayed restart share autoStartCoroutine.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Collections;

public class XxGameManager : MonoBehaviour
{
    [Header("预制体引用")]
    public GameObject tadpolePrefab;
    public GameObject frog1Prefab;
    public GameObject frog2Prefab;
    public GameObject frog3Prefab;
    
    [Header("UI引用")]
    public GameObject startPanel;
    public GameObject gamePanel;
    public GameObject victoryPanel;
    public Button startButton;
    public Button returnButton;
    
    [Header("UI适配")]
    [SerializeField] private Canvas mainCanvas;
    [SerializeField] private CanvasScaler canvasScaler;
    
    [Header("游戏设置")]
    public float victoryDisplayTime = 1.5f;
    
    [Header("音效")]
    public AudioClip victorySound;
    public AudioClip errorSound;
    
    [Header("安卓返回键设置")]
    [SerializeField] private bool enableBackKeyExit = true;
    
    private AudioSource audioSource;
    
    private GameObject tadpoleInstance;
    /// <summary>
    /// Indexed by prefab, not by position: element i holds the instance of the (i+1)th frog prefab,
    /// wherever it was placed. Start gives it a length of 3.
    /// </summary>
    private GameObject[] frogInstances;
    
    /// <summary>
    /// Built once in Start from victoryDisplayTime, so a later change to that field doesn't change
    /// the delay.
    /// </summary>
    private WaitForSeconds victoryWaitTime;
    /// <summary>
    /// Handle of the pending delayed restart, or null when none is pending. The coroutine nulls it
    /// when it finishes, and each path that stops the restart early nulls it too.
    /// </summary>
    private Coroutine autoStartCoroutine;
    
    /// <summary>
    /// Last screen size seen, compared every frame so the canvas scaler is reconfigured only when
    /// the size changes, e.g. on rotation.
    /// </summary>
    private float lastScreenWidth;
    private float lastScreenHeight;
    
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        // 确保音频源不会自动播放
        audioSource.playOnAwake = false;
        frogInstances = new GameObject[3];
        // Reused on every victory instead of allocating a new wait each time.
        victoryWaitTime = new WaitForSeconds(victoryDisplayTime);
        
        if (startButton != null)
        {
            startButton.onClick.AddListener(StartGame);
        }
        
        if (returnButton != null)
        {
            returnButton.onClick.AddListener(ExitScene);
        }
        
        ShowStartPanel();
        SetupCanvasScaler();
        // Caching after SetupCanvasScaler gives CheckScreenSizeChange a baseline, so the first
        // Update doesn't reconfigure the scaler again.
        CacheScreenSize();
        OptimizeForMobile();
    }
    
    void Update()
    {
        HandleAndroidBackKey();
        CheckScreenSizeChange();
    }
    
    private void HandleAndroidBackKey()
    {
    }
    
    /// <summary>
    /// Steps back one screen per press. From victory it cancels the delayed restart and starts the
    /// next round at once; from the game it clears spawned objects and returns to the start panel;
    /// from the start panel it leaves the scene. The victory panel is checked first because the
    /// game panel stays active beneath it.
    /// </summary>
    private void OnBackKeyPressed()
    {
        if (victoryPanel != null && victoryPanel.activeSelf)
        {
            if (autoStartCoroutine != null)
            {
                StopCoroutine(autoStartCoroutine);
                autoStartCoroutine = null;
            }
            StartNextRound();
        }
        else if (gamePanel != null && gamePanel.activeSelf)
        {
            CleanupGameObjects();
            ShowStartPanel();
        }
        else if (startPanel != null && startPanel.activeSelf)
        {
            ExitScene();
        }
    }
    
    private void CacheScreenSize()
    {
        lastScreenWidth = Screen.width;
        lastScreenHeight = Screen.height;
    }
    
    private void CheckScreenSizeChange()
    {
        if (Screen.width != lastScreenWidth || Screen.height != lastScreenHeight)
        {
            CacheScreenSize();
            SetupCanvasScaler();
        }
    }
    
    private void OptimizeForMobile()
    {
        // Caps the frame rate at 60 and disables multi-touch, so only one touch reaches the
        // tadpole's drag handling.
        Application.targetFrameRate = 60;
        
        Input.multiTouchEnabled = false;
    }
    
    void OnEnable()
    {
        // sceneUnloaded is a static event, so the handler is paired with removal in OnDisable to
        // stop calls into a disabled manager.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    void OnDisable()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
    }
    
    private void OnSceneUnloaded(Scene scene)
    {
        CleanupGameObjects();
    }
    
    /// <summary>
    /// Can run more than once, because each reference is checked and nulled after Destroy;
    /// ExitScene and the sceneUnloaded handler can both reach it.
    /// </summary>
    public void CleanupGameObjects()
    {
        if (autoStartCoroutine != null)
        {
            StopCoroutine(autoStartCoroutine);
            autoStartCoroutine = null;
        }
        
        if (tadpoleInstance != null)
        {
            Destroy(tadpoleInstance);
            tadpoleInstance = null;
        }
        
        if (frogInstances != null)
        {
            for (int i = 0; i < frogInstances.Length; i++)
            {
                if (frogInstances[i] != null)
                {
                    Destroy(frogInstances[i]);
                    frogInstances[i] = null;
                }
            }
        }
        
        // Also ends coroutines on this behaviour that autoStartCoroutine doesn't track.
        StopAllCoroutines();
        
        if (audioSource != null)
        {
            audioSource.Stop();
            // Clearing the clip drops the reference to the last played sound.
            audioSource.clip = null;
        }
        
        System.GC.Collect();
    }
    
    public void ExitScene()
    {
        CleanupGameObjects();
        Debug.Log("退出小蝌蚪场景");
        // Loads by scene name, which requires a scene named MainScene in the build settings.
        SceneManager.LoadScene("MainScene");
    }
    
    public void ShowStartPanel()
    {
        SetPanelActive(startPanel, true);
        SetPanelActive(gamePanel, false);
        SetPanelActive(victoryPanel, false);
    }
    
    public void ShowGamePanel()
    {
        SetPanelActive(startPanel, false);
        SetPanelActive(gamePanel, true);
        SetPanelActive(victoryPanel, false);
    }
    
    /// <summary>
    /// Leaves the game panel active underneath. The stored handle lets StartNextRound,
    /// OnBackKeyPressed or CleanupGameObjects cancel the delayed restart.
    /// </summary>
    public void ShowVictoryPanel()
    {
        SetPanelActive(victoryPanel, true);
        autoStartCoroutine = StartCoroutine(AutoStartNextRound());
    }
    
    public void HideVictoryPanel()
    {
        SetPanelActive(victoryPanel, false);
    }
    
    private void SetPanelActive(GameObject panel, bool active)
    {
        if (panel != null)
        {
            panel.SetActive(active);
        }
    }
    
    /// <summary>
    /// Does the same steps as StartNextRound after the victory delay. The tadpole instance is kept
    /// and only moved, while the frogs are destroyed and respawned in a fresh shuffle.
    /// </summary>
    private IEnumerator AutoStartNextRound()
    {
        yield return victoryWaitTime;
        HideVictoryPanel();
        ResetTadpolePosition();
        SpawnFrogs();
        autoStartCoroutine = null;
    }
    
    public void StartGame()
    {
        SpawnTadpole();
        SpawnFrogs();
        ShowGamePanel();
    }
    
    /// <summary>
    /// Replaces any existing tadpole. ResetTadpolePosition reuses the same (0, -2) start point.
    /// </summary>
    private void SpawnTadpole()
    {
        if (tadpoleInstance != null)
        {
            Destroy(tadpoleInstance);
        }
        
        Vector2 tadpolePosition = new Vector2(0, -2);
        tadpoleInstance = Instantiate(tadpolePrefab, tadpolePosition, Quaternion.identity);
    }
    
    private void SpawnFrogs()
    {
        for (int i = 0; i < frogInstances.Length; i++)
        {
            if (frogInstances[i] != null)
            {
                Destroy(frogInstances[i]);
            }
        }
        
        Vector2[] frogPositions = new Vector2[]
        {
            new Vector2(-4, 2),
            new Vector2(0, 2),
            new Vector2(4, 2)
        };
        
        // Shuffling slot indices decouples prefab from position: prefab i goes to
        // frogPositions[randomIndices[i]]. E.g. a shuffle of {2, 0, 1} puts frog1 at (4, 2), frog2
        // at (-4, 2) and frog3 at (0, 2).
        int[] randomIndices = { 0, 1, 2 };
        ShuffleArray(randomIndices);
        
        GameObject[] frogPrefabs = new GameObject[] { frog1Prefab, frog2Prefab, frog3Prefab };
        
        for (int i = 0; i < 3; i++)
        {
            // A missing prefab leaves its slot null and its position empty.
            if (frogPrefabs[i] != null)
            {
                frogInstances[i] = Instantiate(frogPrefabs[i], frogPositions[randomIndices[i]], Quaternion.identity);
                
                XxFrogController frogController = frogInstances[i].GetComponent<XxFrogController>();
                if (frogController != null)
                {
                    // Types are 1-based in prefab order, so frog1Prefab is given type 1, which is
                    // the winning type in HandleFrogCollision.
                    frogController.SetFrogType(i + 1);
                    frogController.ResetInitialPosition();
                }
            }
        }
    }
    
    /// <summary>
    /// Fisher–Yates shuffle in place: from the last index down, each element swaps with a random
    /// index at or below it. Integer Random.Range excludes its max, so n + 1 lets k equal n and the
    /// element can stay put. For three items, n=2 picks k in 0..2, then n=1 picks k in 0..1.
    /// </summary>
    private void ShuffleArray(int[] array)
    {
        int n = array.Length;
        while (n > 1)
        {
            n--;
            int k = Random.Range(0, n + 1);
            int temp = array[k];
            array[k] = array[n];
            array[n] = temp;
        }
    }
    
    public void ResetTadpolePosition()
    {
        if (tadpoleInstance != null)
        {
            // Moves the existing tadpole instead of respawning it. Clearing the drag flag stops a
            // finger still down from dragging the tadpole from its old offset.
            tadpoleInstance.transform.position = new Vector2(0, -2);
            
            XxTadpoleController tadpoleController = tadpoleInstance.GetComponent<XxTadpoleController>();
            if (tadpoleController != null)
            {
                tadpoleController.ResetDragState();
            }
        }
    }
    
    /// <summary>
    /// Type 1 wins; any other value counts as a miss.
    /// </summary>
    public void HandleFrogCollision(int frogType)
    {
        if (frogType == 1)
        {
            PlaySound(victorySound);
            ShowVictoryPanel();
        }
        else
        {
            PlaySound(errorSound);
            ResetTadpolePosition();
        }
    }
    
    private void PlaySound(AudioClip clip)
    {
        if (clip != null && audioSource != null)
        {
            // Assigning the clip and calling Play restarts from the beginning, which cuts off a
            // sound still playing.
            audioSource.clip = clip;
            audioSource.Play();
        }
    }
    
    /// <summary>
    /// Cancels the pending delayed restart first, so the round isn't advanced twice.
    /// </summary>
    public void StartNextRound()
    {
        if (autoStartCoroutine != null)
        {
            StopCoroutine(autoStartCoroutine);
            autoStartCoroutine = null;
        }
        
        HideVictoryPanel();
        ResetTadpolePosition();
        SpawnFrogs();
    }
    
    /// <summary>
    /// Uses the inspector canvas if assigned, otherwise one on this object, otherwise any canvas in
    /// the scene, and reads its scaler only when none is assigned. Screens wider than 16:9 match
    /// height and the rest match width, so the 1920x1080 layout fits. E.g. 2400x1080 has aspect
    /// 2.22 &gt; 1.78, giving match 1; 1080x2400 has 0.45, giving match 0.
    /// </summary>
    private void SetupCanvasScaler()
    {
        if (mainCanvas == null)
        {
            mainCanvas = GetComponent<Canvas>();
            if (mainCanvas == null)
            {
                mainCanvas = FindObjectOfType<Canvas>();
            }
        }
        
        if (mainCanvas != null && canvasScaler == null)
        {
            canvasScaler = mainCanvas.GetComponent<CanvasScaler>();
        }
        
        if (canvasScaler != null)
        {
            canvasScaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
            canvasScaler.referenceResolution = new Vector2(1920, 1080);
            canvasScaler.screenMatchMode = CanvasScaler.ScreenMatchMode.MatchWidthOrHeight;
            
            float screenAspect = (float)Screen.width / (float)Screen.height;
            float targetAspect = 16f / 9f;
            
            if (screenAspect > targetAspect)
            {
                canvasScaler.matchWidthOrHeight = 1f;
            }
            else
            {
                canvasScaler.matchWidthOrHeight = 0f;
            }
        }
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        // Pauses any playing sound when the app goes to the background.
        if (pauseStatus)
        {
            if (audioSource != null && audioSource.isPlaying)
            {
                audioSource.Pause();
            }
        }
    }
}
