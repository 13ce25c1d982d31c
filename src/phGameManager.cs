/*
 * Runs the game's screen flow for one scene: a start panel, a gameplay panel and a game-over
 * panel, switched by buttons and the Escape key, with a bike object that is frozen, put back in
 * its starting pose and released as the state changes. Awake claims a static instance and prepares
 * two AudioSources. Start fills in references left empty by searching the scene, wires the
 * buttons, records the bike's starting transform and shows the start panel. StartGame resets the
 * bike within one frame, while ResetGame runs a coroutine that disables the bike, moves it and
 * re-enables it over several frames before marking play active. Both paths reset the score tracker
 * and the terrain generators, and isGameActive gates GameOver so it acts once per round.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using UnityEngine.Events;
using System.Collections;
using System;

/// <summary>
/// Marked Serializable so that fields of this UnityEvent&lt;float&gt; type can be shown and saved
/// by Unity in the Inspector.
/// </summary>
[System.Serializable]
public class phOnReachNewDistance : UnityEvent<float> { }

public class phGameManager : MonoBehaviour
{
    /// <summary>
    /// Set in Awake by the first manager to wake. CleanupResources clears it only when run by that
    /// same live instance, so a duplicate being destroyed never blanks it.
    /// </summary>
    public static phGameManager instance;
    
    [Header("UI面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gameplayPanel;
    [SerializeField] private GameObject gameOverPanel;
    
    [Header("游戏对象")]
    [SerializeField] private GameObject bikeObject;
    /// <summary>
    /// Starting pose captured once in Start by SaveBikeInitialPosition; StartGame and the ResetGame
    /// coroutine both move the bike back to it. If no bike is found, it stays at the origin with
    /// identity rotation.
    /// </summary>
    private Vector3 bikeInitialPosition;
    private Quaternion bikeInitialRotation;
    
    [Header("按钮")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button restartButton;
    [SerializeField] private Button gameplayRestartButton;
    
    [Header("UI元素")]
    [SerializeField] private Text finalScoreText;
    
    [Header("音效")]
    [SerializeField] private AudioClip bikeEngineSound;
    [SerializeField] private AudioClip gameOverSound;
    
    private AudioSource audioSource;
    /// <summary>
    /// Kept apart from audioSource so the one-shot game-over clip does not replace the looping
    /// engine clip, and each can be stopped on its own.
    /// </summary>
    private AudioSource gameOverAudioSource;
    
    /// <summary>
    /// True from StartGame, or from the end of PerformThoroughReset, until GameOver or
    /// ShowStartPanel. Escape handling and GameOver both check it.
    /// </summary>
    private bool isGameActive = false;
    /// <summary>
    /// Static guard that drops a second ResetGame while the reset coroutine runs. Because it is
    /// static it survives a scene reload, which is why Awake clears it.
    /// </summary>
    private static bool isRestarting = false;
    
    /// <summary>
    /// Time.time of the last unpaired Escape press on the start panel. A second press less than
    /// BACK_KEY_DOUBLE_PRESS_TIME later quits.
    /// </summary>
    private float backKeyPressTime = 0f;
    private const float BACK_KEY_DOUBLE_PRESS_TIME = 2f;
    
    private void Awake()
    {
        // Cleared before the duplicate check, so even a manager that is about to destroy itself
        // resets the static flag.
        isRestarting = false;
        
        // Keeps a single manager. A second copy destroys its own GameObject and returns before
        // touching audio or subscribing to sceneUnloaded.
        if (instance != null && instance != this)
        {
            Destroy(gameObject);
            return;
        }
        
        instance = this;
        
        SetupAudio();
        
        // Paired with the unsubscribe in OnDestroy. On any scene unload, CleanupResources stops
        // sound and clears the shared static references.
        SceneManager.sceneUnloaded += OnSceneUnloaded;
    }
    
    /// <summary>
    /// Cleared by ResetGame so Escape does nothing while the reset coroutine runs. It is set back
    /// at the coroutine's end and on every panel switch.
    /// </summary>
    private bool canHandleBackKey = true;
    
    private void Update()
    {
        HandleEscapeKey();
    }
    
    /// <summary>
    /// Escape acts on the visible panel, checked in order. From game over it returns to the start
    /// panel, during active play it ends the round, and on the start panel it arms or triggers
    /// quitting. Only the first matching branch runs, so one press never chains two transitions.
    /// </summary>
    private void HandleEscapeKey()
    {
        if (Input.GetKeyDown(KeyCode.Escape) && canHandleBackKey)
        {
            if (gameOverPanel != null && gameOverPanel.activeInHierarchy)
            {
                ShowStartPanel();
            }
            else if (gameplayPanel != null && gameplayPanel.activeInHierarchy && isGameActive)
            {
                GameOver();
            }
            else if (startPanel != null && startPanel.activeInHierarchy)
            {
                HandleDoubleEscToExit();
            }
        }
    }
    
    private void HandleDoubleEscToExit()
    {
        // Example: a press at 10.0 s stores 10.0. A press at 11.5 s gives 1.5 < 2 and quits. A
        // press at 12.5 s gives 2.5, so it only stores 12.5 as a new first press. Application.Quit
        // is ignored in the Editor.
        if (Time.time - backKeyPressTime < BACK_KEY_DOUBLE_PRESS_TIME)
        {
            Application.Quit();
        }
        else
        {
            backKeyPressTime = Time.time;
        }
    }
    
    private void OnSceneUnloaded(Scene scene)
    {
        CleanupResources();
    }
    
    private void OnDestroy()
    {
        SceneManager.sceneUnloaded -= OnSceneUnloaded;
        CleanupResources();
    }
    
    /// <summary>
    /// Runs both on scene unload and on destroy, so it can run twice for one manager. The second
    /// run finds instance no longer equal to this and only stops audio again. The other managers'
    /// static references are cleared only by the live instance.
    /// </summary>
    private void CleanupResources()
    {
        StopAllAudio();

        bool isLiveInstance = instance == this;
        if (isLiveInstance)
        {
            instance = null;
        }

        if (isLiveInstance && phUIManager.instance != null)
        {
            phUIManager.instance = null;
        }
        
        if (isLiveInstance && phScoreTracker.instance != null)
        {
            phScoreTracker.instance = null;
        }
        
        GC.Collect();
    }
    
    /// <summary>
    /// An AudioSource already on the object is taken for the engine sound, otherwise one is added.
    /// The game-over source is added new the first time, with playOnAwake off so it stays silent
    /// until PlayGameOverSound.
    /// </summary>
    private void SetupAudio()
    {
        audioSource = GetComponent<AudioSource>();
        if (audioSource == null)
        {
            audioSource = gameObject.AddComponent<AudioSource>();
        }
        
        if (gameOverAudioSource == null)
        {
            gameOverAudioSource = gameObject.AddComponent<AudioSource>();
            gameOverAudioSource.playOnAwake = false;
        }
    }
    
    /// <summary>
    /// References are looked up before listeners are wired, and the bike pose is saved before
    /// ShowStartPanel pauses the bike, so the recorded pose is its placement in the scene.
    /// </summary>
    private void Start()
    {
        FindGameObjects();
        SetupButtonListeners();
        
        ResetScoreTracker();
        
        SaveBikeInitialPosition();
        ShowStartPanel();
    }
    
    /// <summary>
    /// Falls back to the object tagged "Player" when none is assigned, and to the origin with no
    /// rotation when that also fails.
    /// </summary>
    private void SaveBikeInitialPosition()
    {
        if (bikeObject != null)
        {
            bikeInitialPosition = bikeObject.transform.position;
            bikeInitialRotation = bikeObject.transform.rotation;
        }
        else
        {
            bikeObject = GameObject.FindWithTag("Player");
            if (bikeObject != null)
            {
                bikeInitialPosition = bikeObject.transform.position;
                bikeInitialRotation = bikeObject.transform.rotation;
            }
            else
            {
                bikeInitialPosition = Vector3.zero;
                bikeInitialRotation = Quaternion.identity;
            }
        }
    }
    
    /// <summary>
    /// Either singleton may not exist yet, so each is touched only when present. Forcing the
    /// display to 0 shows zero at once instead of waiting for the next distance update.
    /// </summary>
    private void ResetScoreTracker()
    {
        if (phScoreTracker.instance != null)
        {
            phScoreTracker.instance.ResetScore();
        }
        
        if (phUIManager.instance != null)
        {
            phUIManager.instance.ForceUpdateDistanceDisplay(0f);
        }
    }
    
    /// <summary>
    /// Resets every phInfinityLevelGenerator found in the scene, then calls the static
    /// phTerrainGenerator.ResetGenerator. FindObjectsOfType skips inactive objects, so a generator
    /// on a disabled object is not reset.
    /// </summary>
    private void ResetTerrainGenerator()
    {
        phInfinityLevelGenerator[] generators = FindObjectsOfType<phInfinityLevelGenerator>();
        foreach (var generator in generators)
        {
            if (generator != null)
            {
                generator.ResetGenerator();
            }
        }
        phTerrainGenerator.ResetGenerator();
        
        Debug.Log("[游戏管理器] 地形生成器已重置");
    }
    
    /// <summary>
    /// Fills only references left empty in the Inspector, using scene object names, the "Player"
    /// tag and, for the score text, the first active Text under the game-over panel.
    /// GameObject.Find returns only active objects, so a panel that is inactive at load stays null
    /// here.
    /// </summary>
    private void FindGameObjects()
    {
        if (startPanel == null) startPanel = GameObject.Find("StartPanel");
        if (gameplayPanel == null) gameplayPanel = GameObject.Find("GameplayPanel");
        if (gameOverPanel == null) gameOverPanel = GameObject.Find("GameOverPanel");
        if (bikeObject == null) bikeObject = GameObject.FindWithTag("Player");
        
        FindButtons();
        
        if (finalScoreText == null && gameOverPanel != null)
        {
            finalScoreText = gameOverPanel.GetComponentInChildren<Text>();
        }
    }
    
    /// <summary>
    /// Each button is first looked up by name among its panel's direct children. If that fails, the
    /// first active Button under the panel is taken, which may be the wrong one if the panel holds
    /// several. The gameplay button also tries "ReplayButton" before that fallback.
    /// </summary>
    private void FindButtons()
    {
        if (startButton == null && startPanel != null)
        {
            Transform startButtonTransform = startPanel.transform.Find("StartButton");
            if (startButtonTransform != null)
            {
                startButton = startButtonTransform.GetComponent<Button>();
            }
            
            if (startButton == null)
            {
                startButton = startPanel.GetComponentInChildren<Button>();
            }
        }
        
        if (restartButton == null && gameOverPanel != null)
        {
            Transform restartButtonTransform = gameOverPanel.transform.Find("RestartButton");
            if (restartButtonTransform != null)
            {
                restartButton = restartButtonTransform.GetComponent<Button>();
            }
            
            if (restartButton == null)
            {
                restartButton = gameOverPanel.GetComponentInChildren<Button>();
            }
        }
        
        if (gameplayRestartButton == null && gameplayPanel != null)
        {
            Transform gameplayRestartButtonTransform = gameplayPanel.transform.Find("RestartButton");
            if (gameplayRestartButtonTransform != null)
            {
                gameplayRestartButton = gameplayRestartButtonTransform.GetComponent<Button>();
            }
            
            if (gameplayRestartButton == null)
            {
                gameplayRestartButtonTransform = gameplayPanel.transform.Find("ReplayButton");
                if (gameplayRestartButtonTransform != null)
                {
                    gameplayRestartButton = gameplayRestartButtonTransform.GetComponent<Button>();
                }
            }
            
            if (gameplayRestartButton == null)
            {
                gameplayRestartButton = gameplayPanel.GetComponentInChildren<Button>();
            }
        }
    }
    
    /// <summary>
    /// Removing listeners before adding them means repeated calls, from Start and from every
    /// GameOver, leave one handler per button instead of stacking handlers that would fire several
    /// times per click. Listeners set in the Inspector are persistent and are not removed by
    /// RemoveAllListeners.
    /// </summary>
    private void SetupButtonListeners()
    {
        if (startButton != null)
        {
            startButton.onClick.RemoveAllListeners();
            startButton.onClick.AddListener(StartGame);
        }
        
        if (restartButton != null)
        {
            restartButton.onClick.RemoveAllListeners();
            restartButton.onClick.AddListener(ResetGame);
        }
        
        if (gameplayRestartButton != null)
        {
            gameplayRestartButton.onClick.RemoveAllListeners();
            gameplayRestartButton.onClick.AddListener(ResetGame);
        }
    }
    
    /// <summary>
    /// Freezes the bike through PauseBike without moving it. The pose is restored only when a round
    /// starts.
    /// </summary>
    public void ShowStartPanel()
    {
        isGameActive = false;
        
        canHandleBackKey = true;
        
        SafeSetActive(startPanel, true);
        SafeSetActive(gameplayPanel, false);
        SafeSetActive(gameOverPanel, false);
        StopBikeSound();
        
        PauseBike(true);
    }
    
    private void SafeSetActive(GameObject obj, bool state)
    {
        if (obj != null)
        {
            obj.SetActive(state);
        }
    }
    
    /// <summary>
    /// Restarts within a single frame. The driver state is reset, the bike is put back to the saved
    /// pose, its bodies are zeroed, and only then is simulation turned on. Score and terrain are
    /// reset last, after the bike is already live. The restart buttons use the slower ResetGame
    /// path instead.
    /// </summary>
    public void StartGame()
    {
        isGameActive = true;
        canHandleBackKey = true;
        
        SafeSetActive(startPanel, false);
        SafeSetActive(gameplayPanel, true);
        SafeSetActive(gameOverPanel, false);
        
        if (bikeObject != null)
        {
            phBikeDriver startDriver = bikeObject.GetComponent<phBikeDriver>();
            if (startDriver != null)
            {
                startDriver.ResetState();
            }
            bikeObject.transform.position = bikeInitialPosition;
            bikeObject.transform.rotation = bikeInitialRotation;
            // ResetBikePhysics turns simulation on for the bodies, so the PauseBike(false) that
            // follows mainly re-enables the wheel controller and sets interpolation.
            ResetBikePhysics(bikeObject);
        }
        
        PauseBike(false);
        PlayBikeSound();
        
        ResetScoreTracker();
        
        ResetTerrainGenerator();
    }
    
    /// <summary>
    /// The early return makes a second call in the same round do nothing. If no game-over panel can
    /// be found, it returns after clearing isGameActive, leaving the gameplay panel shown and the
    /// bike unpaused.
    /// </summary>
    public void GameOver()
    {
        if (!isGameActive)
            return;
            
        isGameActive = false;
        
        canHandleBackKey = true;
        
        if (gameOverPanel == null)
        {
            gameOverPanel = GameObject.Find("GameOverPanel");
            
            if (gameOverPanel == null)
            {
                return;
            }
        }
        
        // restartButton can still be null if the first lookup found nothing. FindButtons retries
        // now, and SetupButtonListeners at the end wires whatever it finds.
        if (gameOverPanel != null && restartButton == null)
        {
            FindButtons();
        }
        
        PlayGameOverSound();
        
        StopBikeSound();
        
        SafeSetActive(startPanel, false);
        SafeSetActive(gameplayPanel, false);
        SafeSetActive(gameOverPanel, true);
        
        UpdateFinalScore();
        
        PauseBike(true);
        
        SetupButtonListeners();
    }
    
    /// <summary>
    /// Rounds the tracker's maximum distance, so 87.6 shows as 88. If the text reference is still
    /// empty, it takes the first active Text under the game-over panel. Nothing is written if the
    /// tracker is missing.
    /// </summary>
    private void UpdateFinalScore()
    {
        if (finalScoreText != null && phScoreTracker.instance != null)
        {
            int finalScore = Mathf.RoundToInt(phScoreTracker.instance.GetMaxDistance());
            finalScoreText.text = $"最终距离: {finalScore}";
        }
        else if (gameOverPanel != null && finalScoreText == null)
        {
            finalScoreText = gameOverPanel.GetComponentInChildren<Text>();
            if (finalScoreText != null && phScoreTracker.instance != null)
            {
                int finalScore = Mathf.RoundToInt(phScoreTracker.instance.GetMaxDistance());
                finalScoreText.text = $"最终距离: {finalScore}";
            }
        }
    }
    
    /// <summary>
    /// Restart entry for both restart buttons. The static isRestarting flag drops clicks made while
    /// a reset is already running, and Escape stays off until the coroutine finishes. Audio stops
    /// at once, so sound cuts on the click rather than after the multi-frame reset.
    /// </summary>
    public void ResetGame()
    {
        if (isRestarting)
        {
            return;
        }
        
        isRestarting = true;
        
        canHandleBackKey = false;
        
        StopAllAudio();
        
        StartCoroutine(PerformThoroughReset());
    }
    
    /// <summary>
    /// Hides all panels, waits a frame, then runs ThoroughlyResetBike to completion before showing
    /// the gameplay panel and resetting score and terrain. Play is marked active only after one
    /// more frame, so GameOver calls before then are ignored. The last driver reset and collision
    /// check run once everything else is back on.
    /// </summary>
    private IEnumerator PerformThoroughReset()
    {
        SafeSetActive(startPanel, false);
        SafeSetActive(gameplayPanel, false);
        SafeSetActive(gameOverPanel, false);
        
        yield return null;
        
        yield return StartCoroutine(ThoroughlyResetBike());
        
        yield return null;
        
        SafeSetActive(startPanel, false);
        SafeSetActive(gameplayPanel, true);
        SafeSetActive(gameOverPanel, false);
        
        ResetScoreTracker();
        ResetTerrainGenerator();
        
        yield return null;
        
        PlayBikeSound();
        
        isGameActive = true;
        
        canHandleBackKey = true;
        
        if (bikeObject != null)
        {
            phBikeDriver driver = bikeObject.GetComponent<phBikeDriver>();
            if (driver != null)
            {
                driver.enabled = true;
                driver.ResetState();
                
                VerifyCollisionSetup(bikeObject);
            }
        }
        
        // If the coroutine stops before this line, for example because the object is destroyed,
        // the flag stays set until the next Awake clears it.
        isRestarting = false;
    }
    
    /// <summary>
    /// Moves the bike root off the Ignore Raycast layer to layer 0, and turns on any disabled
    /// Collider2D on the root. Children are not touched here.
    /// </summary>
    private void VerifyCollisionSetup(GameObject bike)
    {
        int currentLayer = bike.layer;
        int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
        
        if (currentLayer == ignoreRaycastLayer)
        {
            bike.layer = 0; // 默认层
        }
        
        Collider2D[] colliders = bike.GetComponents<Collider2D>();
        if (colliders.Length != 0)
        {
            foreach (Collider2D col in colliders)
            {
                if (!col.enabled)
                {
                    col.enabled = true;
                }
            }
        }
    }
    
    /// <summary>
    /// Staged reset over five frames. First the driver state is reset, then the hierarchy is moved
    /// to Ignore Raycast and its behaviours, colliders and bodies are disabled, so the teleport
    /// raises no contacts. After the move, the wheel controller, the physics, the original layer
    /// and all components come back one step per frame. It gives up silently when no bike is
    /// assigned or tagged.
    /// </summary>
    private IEnumerator ThoroughlyResetBike()
    {
        if (bikeObject == null)
        {
            bikeObject = GameObject.FindWithTag("Player");
        }
        
        if (bikeObject == null)
        {
            yield break;
        }
        
        phBikeDriver driver = bikeObject.GetComponent<phBikeDriver>();
        if (driver != null)
        {
            driver.ResetState();
        }
        
        // Read before the layer change. RestoreBikeOriginalLayer puts it back later, mapping it to
        // 0 if it was already Ignore Raycast.
        int originalLayer = bikeObject.layer;
        
        SetBikeToNonCollidingLayer(bikeObject);
        
        DisableAllBikeComponents(bikeObject);
        
        yield return null;
        
        phWheelsController wheelController = bikeObject.GetComponent<phWheelsController>();
        if (wheelController != null)
        {
            wheelController.ResetState();
        }
        
        bikeObject.transform.position = bikeInitialPosition;
        bikeObject.transform.rotation = bikeInitialRotation;
        
        // Only direct children whose name contains "wheel" in any case, such as "FrontWheel", get
        // zero local position and rotation. Deeper descendants keep their local pose.
        ResetAllChildTransforms(bikeObject);
        
        yield return null;
        
        EnableBasicBikeComponents(bikeObject);
        
        yield return null;
        
        ResetBikePhysics(bikeObject);
        
        yield return null;
        
        RestoreBikeOriginalLayer(bikeObject, originalLayer);
        
        EnableAllBikeComponents(bikeObject);
        
        PauseBike(false);
        
        // Runs after PauseBike(false) has re-enabled simulation, so the main body is held
        // kinematic for one frame while the child bodies are zeroed and put to sleep.
        ForceStopAllMotion();
        
        EnsureKeyComponentsEnabled(bikeObject);
        
        yield return null;
    }
    
    /// <summary>
    /// The main body becomes kinematic, and DelayedKinematicReset restores it a frame later,
    /// zeroing its velocities again. Other bodies in the hierarchy are zeroed and slept at once.
    /// Inactive children are skipped.
    /// </summary>
    private void ForceStopAllMotion()
    {
        if (bikeObject == null)
            return;
            
        Rigidbody2D mainBody = bikeObject.GetComponent<Rigidbody2D>();
        if (mainBody != null)
        {
            bool originalKinematic = mainBody.isKinematic;
            mainBody.isKinematic = true;
            StartCoroutine(DelayedKinematicReset(mainBody, originalKinematic));
        }
        
        Rigidbody2D[] allBodies = bikeObject.GetComponentsInChildren<Rigidbody2D>();
        foreach (Rigidbody2D rb in allBodies)
        {
            if (rb != mainBody)
            {
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
                rb.Sleep();
            }
        }
    }
    
    /// <summary>
    /// originalState is the kinematic flag captured before the change, so a body that was already
    /// kinematic stays kinematic.
    /// </summary>
    private IEnumerator DelayedKinematicReset(Rigidbody2D rb, bool originalState)
    {
        yield return null;
        rb.isKinematic = originalState;
        rb.linearVelocity = Vector2.zero;
        rb.angularVelocity = 0f;
    }
    
    /// <summary>
    /// NameToLayer returns -1 for an unknown layer name. In that case the bike keeps its layers
    /// instead of receiving an invalid layer.
    /// </summary>
    private void SetBikeToNonCollidingLayer(GameObject bike)
    {
        int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
        
        if (ignoreRaycastLayer == -1)
        {
            return;
        }
        
        SetLayerRecursively(bike, ignoreRaycastLayer);
    }
    
    /// <summary>
    /// Depth-first over the whole hierarchy. Iterating a Transform yields every direct child,
    /// active or not.
    /// </summary>
    private void SetLayerRecursively(GameObject obj, int layer)
    {
        obj.layer = layer;
        foreach (Transform child in obj.transform)
        {
            SetLayerRecursively(child.gameObject, layer);
        }
    }
    
    /// <summary>
    /// Applies the saved root layer to every child as well, so children that started on other
    /// layers end up on the root's layer. The final check falls back to layer 0 a second time.
    /// </summary>
    private void RestoreBikeOriginalLayer(GameObject bike, int originalLayer)
    {
        if (originalLayer == LayerMask.NameToLayer("Ignore Raycast"))
        {
            originalLayer = 0; // Default层
        }
        
        SetLayerRecursively(bike, originalLayer);
        
        int currentLayer = bike.layer;
        int ignoreRaycastLayer = LayerMask.NameToLayer("Ignore Raycast");
        
        if (currentLayer == ignoreRaycastLayer)
        {
            SetLayerRecursively(bike, 0);
        }
    }
    
    /// <summary>
    /// Includes inactive children. Cameras are skipped so a camera under the bike keeps rendering
    /// during the reset. Rigidbody2D is not a Behaviour, so bodies are taken out of simulation in
    /// their own loop.
    /// </summary>
    private void DisableAllBikeComponents(GameObject bike)
    {
        Behaviour[] behaviours = bike.GetComponentsInChildren<Behaviour>(true);
        foreach (Behaviour behaviour in behaviours)
        {
            if (!(behaviour is Camera))
            {
                behaviour.enabled = false;
            }
        }
        
        Collider2D[] colliders = bike.GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = false;
        }
        
        Rigidbody2D[] rigidbodies = bike.GetComponentsInChildren<Rigidbody2D>(true);
        foreach (Rigidbody2D rb in rigidbodies)
        {
            rb.simulated = false;
        }
    }
    
    private void ResetAllChildTransforms(GameObject bike)
    {
        foreach (Transform child in bike.transform)
        {
            if (child.name.ToLower().Contains("wheel"))
            {
                child.localPosition = Vector3.zero;
                child.localRotation = Quaternion.identity;
            }
        }
    }
    
    /// <summary>
    /// Turns on only the wheel controller, one frame after the move and ahead of the other
    /// components.
    /// </summary>
    private void EnableBasicBikeComponents(GameObject bike)
    {
        phWheelsController wheelController = bike.GetComponent<phWheelsController>();
        if (wheelController != null)
        {
            wheelController.enabled = true;
        }
    }
    
    /// <summary>
    /// The root body is handled first and excluded from the loop, because GetComponentsInChildren
    /// also returns the root's own component. Each active body ends awake with zero linear and
    /// angular velocity.
    /// </summary>
    private void ResetBikePhysics(GameObject bike)
    {
        Rigidbody2D mainBody = bike.GetComponent<Rigidbody2D>();
        if (mainBody != null)
        {
            mainBody.simulated = true;
            mainBody.linearVelocity = Vector2.zero;
            mainBody.angularVelocity = 0f;
            mainBody.Sleep();
            mainBody.WakeUp();
        }
        
        Rigidbody2D[] allBodies = bike.GetComponentsInChildren<Rigidbody2D>();
        foreach (Rigidbody2D rb in allBodies)
        {
            if (rb != mainBody)
            {
                rb.simulated = true;
                rb.linearVelocity = Vector2.zero;
                rb.angularVelocity = 0f;
                rb.Sleep();
                rb.WakeUp();
            }
        }
    }
    
    /// <summary>
    /// Turns back on everything DisableAllBikeComponents turned off, including inactive children,
    /// and also any Behaviour that was already disabled before the reset. Body simulation is left
    /// to ResetBikePhysics.
    /// </summary>
    private void EnableAllBikeComponents(GameObject bike)
    {
        Behaviour[] behaviours = bike.GetComponentsInChildren<Behaviour>(true);
        foreach (Behaviour behaviour in behaviours)
        {
            if (!(behaviour is Camera))
            {
                behaviour.enabled = true;
            }
        }
        
        phBikeDriver driver = bike.GetComponent<phBikeDriver>();
        if (driver != null)
        {
            driver.enabled = true;
        }
        
        Collider2D[] colliders = bike.GetComponentsInChildren<Collider2D>(true);
        foreach (Collider2D collider in colliders)
        {
            collider.enabled = true;
        }
        
        Joint2D[] joints = bike.GetComponentsInChildren<Joint2D>(true);
        foreach (Joint2D joint in joints)
        {
            joint.enabled = true;
        }
    }
    
    private void StopAllAudio()
    {
        if (audioSource != null)
        {
            audioSource.Stop();
        }
        
        if (gameOverAudioSource != null)
        {
            gameOverAudioSource.Stop();
        }
    }
    
    /// <summary>
    /// Pausing disables the wheel controller and takes only the root body out of simulation; child
    /// bodies keep simulating. Interpolation is set to Interpolate on both pause and resume.
    /// </summary>
    private void PauseBike(bool isPaused)
    {
        if (bikeObject == null)
        {
            bikeObject = GameObject.FindWithTag("Player");
        }
        
        if (bikeObject != null)
        {
            phWheelsController wheelController = bikeObject.GetComponent<phWheelsController>();
            if (wheelController != null)
            {
                wheelController.enabled = !isPaused;
            }
            
            Rigidbody2D bikeBody = bikeObject.GetComponent<Rigidbody2D>();
            if (bikeBody != null)
            {
                bikeBody.simulated = !isPaused;
                bikeBody.interpolation = RigidbodyInterpolation2D.Interpolate;
            }
        }
    }
    
    /// <summary>
    /// Recreates the sources if missing, then loops the engine clip at full volume. Play is called
    /// only when the source is not already playing. Without a clip, nothing plays.
    /// </summary>
    private void PlayBikeSound()
    {
        if (audioSource == null)
        {
            SetupAudio();
        }
        
        if (bikeEngineSound != null && audioSource != null)
        {
            audioSource.clip = bikeEngineSound;
            audioSource.loop = true;
            audioSource.volume = 1.0f;
            
            if (!audioSource.isPlaying)
            {
                audioSource.Play();
            }
        }
    }
    
    private void StopBikeSound()
    {
        if (audioSource != null && audioSource.isPlaying)
        {
            audioSource.Stop();
        }
    }
    
    /// <summary>
    /// Plays the clip once; calling Play again restarts it from the beginning.
    /// </summary>
    private void PlayGameOverSound()
    {
        if (gameOverAudioSource == null)
        {
            SetupAudio();
        }
        
        if (gameOverSound != null && gameOverAudioSource != null)
        {
            gameOverAudioSource.clip = gameOverSound;
            gameOverAudioSource.loop = false;
            gameOverAudioSource.volume = 1.0f;
            gameOverAudioSource.Play();
        }
    }
    
    /// <summary>
    /// Last pass after every other step, so the driver state is cleared again once all components
    /// are back on. In a ResetGame run, ResetState is also called at the start of
    /// ThoroughlyResetBike and again in PerformThoroughReset.
    /// </summary>
    private void EnsureKeyComponentsEnabled(GameObject bike)
    {
        phBikeDriver driver = bike.GetComponent<phBikeDriver>();
        if (driver != null)
        {
            driver.enabled = true;
            driver.ResetState();
        }
        
        phWheelsController wheelController = bike.GetComponent<phWheelsController>();
        if (wheelController != null)
        {
            wheelController.enabled = true;
        }
        
        Collider2D mainCollider = bike.GetComponent<Collider2D>();
        if (mainCollider != null)
        {
            mainCollider.enabled = true;
        }
    }
}
