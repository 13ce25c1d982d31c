/*
 * Handles app-wide housekeeping: a 60 fps target with screen sleep disabled, scene reloads and
 * quitting, and freezing time and audio while the app is paused or unfocused. Each exit path first
 * runs CleanupCurrentScene, which silences the game manager's audio, stops its launcher and
 * destroys live bullets. The Escape key returns to the main scene, or quits when already there.
 */
using UnityEngine.SceneManagement;
using UnityEngine;

public class TcSceneManager : MonoBehaviour
{
    [Header("场景设置")]
    public string mainSceneName = "MainScene";
    
    public static TcSceneManager Instance { get; private set; }
    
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
    
    private void Start()
    {
        Application.targetFrameRate = 60;
        // OnDestroy puts screen sleep back to the system setting.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    
    public void ReturnToMainScene()
    {
        CleanupCurrentScene();
        SceneManager.LoadScene(mainSceneName);
    }
    
    public void RestartCurrentScene()
    {
        CleanupCurrentScene();
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    
    private void CleanupCurrentScene()
    {
        // Stops only the coroutines started by this component.
        StopAllCoroutines();
        
        if (TcGameManager.Instance != null)
        {
            TcGameManager.Instance.isGameActive = false;
            
            if (TcGameManager.Instance.audioManager != null)
            {
                TcGameManager.Instance.audioManager.StopAllAudio();
            }
            
            if (TcGameManager.Instance.launcher != null)
            {
                TcGameManager.Instance.launcher.StopRotation();
            }
        }
        
        // Only objects tagged Bullet are removed here, and the tag must be defined in the project.
        GameObject[] allBullets = GameObject.FindGameObjectsWithTag("Bullet");
        foreach (GameObject bullet in allBullets)
        {
            if (bullet != null)
            {
                Destroy(bullet);
            }
        }
        
        System.GC.Collect();
        // Undoes what a pause leaves behind, so audio is live again in the next scene.
        AudioListener.pause = false;
        AudioListener.volume = 1f;
    }
    
    private void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            // With timeScale at zero, Time.deltaTime is zero, so launcher and obstacle rotation
            // freeze. Taps are blocked by clearing isGameActive, which comes back only for a game
            // that was started.
            Time.timeScale = 0f;
            AudioListener.pause = true;
            
            if (TcGameManager.Instance != null)
            {
                TcGameManager.Instance.isGameActive = false;
            }
        }
        else
        {
            Time.timeScale = 1f;
            AudioListener.pause = false;
            
            if (TcGameManager.Instance != null && TcGameManager.Instance.isGameStarted)
            {
                TcGameManager.Instance.isGameActive = true;
            }
        }
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        // Losing focus is handled as a pause, and regaining it as a resume.
        OnApplicationPause(!hasFocus);
    }
    
    private void OnDestroy()
    {
        CleanupCurrentScene();
        
        if (Instance == this)
        {
            Instance = null;
        }
        
        Time.timeScale = 1f;
        Screen.sleepTimeout = SleepTimeout.SystemSetting;
    }
    
    public void QuitApplication()
    {
        CleanupCurrentScene();
        Application.Quit();
    }
    
    public bool IsMainScene()
    {
        return SceneManager.GetActiveScene().name == mainSceneName;
    }
    
    private void Update()
    {
        // On Android the back button reports as Escape.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            HandleBackButton();
        }
    }
    
    private void HandleBackButton()
    {
        if (!IsMainScene())
        {
            ReturnToMainScene();
        }
        else
        {
            QuitApplication();
        }
    }
}
