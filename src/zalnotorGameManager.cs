/*
 * Runs a round loop where a picture appears in one of two orientations and the player answers with
 * the up or down button. LoadLevel picks vertical or horizontal at random, takes that sprite from
 * zalnotorLevelData, shows it steadily for 2 seconds with the buttons locked, then blinks it until
 * an answer. A right answer raises the level up to 12 and a wrong one lowers it down to 1; either
 * stops the blink, locks the buttons, triggers audio and UI feedback and reloads after 1.5
 * seconds. The audio and UI singletons are used only when present.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;

public class zalnotorGameManager : MonoBehaviour
{
    [Header("关卡配置")]
    [SerializeField] private zalnotorLevelData levelData;

    [Header("UI引用")]
    [SerializeField] private Image imageDisplay;
    [SerializeField] private Button upButton;
    [SerializeField] private Button downButton;

    [Header("闪烁设置")]
    [SerializeField] private float flashInterval = 0.3f;
    
    private int currentLevel = 1;
    private bool isVertical;
    private bool isPlaying;
    /// <summary>
    /// Handle to the blink loop only; ShowAndFlash and the delayed reload are stopped solely by
    /// StopAllCoroutines.
    /// </summary>
    private Coroutine flashCoroutine;
    
    public static zalnotorGameManager Instance { get; private set; }

    /// <summary>
    /// First instance wins; a later one destroys its own GameObject and leaves Instance untouched.
    /// </summary>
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
        if (upButton != null)
        {
            upButton.onClick.AddListener(OnUpButtonClicked);
        }
        
        if (downButton != null)
        {
            downButton.onClick.AddListener(OnDownButtonClicked);
        }
    }

    public void StartGame()
    {
        currentLevel = 1;
        isPlaying = true;
        LoadLevel(currentLevel);
    }

    private void LoadLevel(int level)
    {
        if (levelData == null || imageDisplay == null)
        {
            Debug.LogError("关卡数据或图片显示组件未设置!");
            return;
        }

        // Stops the previous blink so it cannot toggle the new picture.
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
            flashCoroutine = null;
        }

        // Random.Range on ints excludes the upper bound, so this is 0 or 1, an even chance drawn
        // anew on each load, even when a level repeats.
        isVertical = UnityEngine.Random.Range(0, 2) == 0;

        Sprite levelSprite = levelData.GetLevelSprite(level, isVertical);
        if (levelSprite != null)
        {
            imageDisplay.sprite = levelSprite;
            // Re-shows the image, which a stopped blink may have left hidden.
            imageDisplay.color = Color.white;
            imageDisplay.enabled = true;

            if (zalnotorUIManager.Instance != null)
            {
                zalnotorUIManager.Instance.UpdateLevelText(level);
            }

            StartCoroutine(ShowAndFlash());
        }
        else
        {
            Debug.LogError($"未找到关卡{level}的图片资源!");
        }
    }

    private IEnumerator ShowAndFlash()
    {
        SetButtonsInteractable(false);

        imageDisplay.enabled = true;
        imageDisplay.color = Color.white;
        
        // Two seconds of steady view with the buttons locked before blinking starts.
        yield return new WaitForSeconds(2f);

        SetButtonsInteractable(true);

        flashCoroutine = StartCoroutine(FlashImage());
    }

    private IEnumerator FlashImage()
    {
        // Each cycle hides then shows the image for flashInterval each, 0.6 s in total at 0.3; the
        // loop ends once isPlaying is false.
        while (isPlaying)
        {
            imageDisplay.enabled = false;
            yield return new WaitForSeconds(flashInterval);
            
            imageDisplay.enabled = true;
            yield return new WaitForSeconds(flashInterval);
        }
    }

    private void SetButtonsInteractable(bool interactable)
    {
        if (upButton != null)
        {
            upButton.interactable = interactable;
        }
        
        if (downButton != null)
        {
            downButton.interactable = interactable;
        }
    }

    private void OnUpButtonClicked()
    {
        if (!isPlaying)
            return;
        
        // Up is the right answer for a vertical picture and Down for a horizontal one. This
        // matches the tooltips in zalnotorLevelData.
        if (isVertical)
        {
            OnCorrectAnswer();
        }
        else
        {
            OnWrongAnswer();
        }
    }

    private void OnDownButtonClicked()
    {
        if (!isPlaying)
            return;
        
        if (!isVertical)
        {
            OnCorrectAnswer();
        }
        else
        {
            OnWrongAnswer();
        }
    }

    private void OnCorrectAnswer()
    {
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
            flashCoroutine = null;
        }

        SetButtonsInteractable(false);

        if (zalnotorAudioManager.Instance != null)
        {
            zalnotorAudioManager.Instance.PlaySuccessSound();
        }

        if (zalnotorUIManager.Instance != null)
        {
            zalnotorUIManager.Instance.ShowSuccess();
        }

        currentLevel++;
        
        // Level 12 stays at 12 after a right answer, so the last level repeats.
        if (currentLevel > 12)
        {
            currentLevel = 12;
        }

        StartCoroutine(LoadNextLevelAfterDelay(1.5f));
    }

    private void OnWrongAnswer()
    {
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
            flashCoroutine = null;
        }

        SetButtonsInteractable(false);

        if (zalnotorAudioManager.Instance != null)
        {
            zalnotorAudioManager.Instance.PlayFailSound();
        }

        if (zalnotorUIManager.Instance != null)
        {
            zalnotorUIManager.Instance.ShowFail();
        }

        currentLevel--;
        
        // A wrong answer on level 1 stays at 1; level 5 drops to 4.
        if (currentLevel < 1)
        {
            currentLevel = 1;
        }

        StartCoroutine(LoadNextLevelAfterDelay(1.5f));
    }

    private IEnumerator LoadNextLevelAfterDelay(float delay)
    {
        // The result marker stays visible for the delay, then is hidden before the next picture
        // loads.
        yield return new WaitForSeconds(delay);

        if (zalnotorUIManager.Instance != null)
        {
            zalnotorUIManager.Instance.HideResult();
        }

        LoadLevel(currentLevel);
    }

    /// <summary>
    /// Called by scene cleanup and the UI's return path. Clearing isPlaying also makes the button
    /// handlers ignore clicks, and StopAllCoroutines cancels any pending reveal or reload.
    /// </summary>
    public void StopGame()
    {
        isPlaying = false;
        
        if (flashCoroutine != null)
        {
            StopCoroutine(flashCoroutine);
            flashCoroutine = null;
        }
        
        StopAllCoroutines();
        
        if (imageDisplay != null)
        {
            imageDisplay.enabled = false;
        }
        
        SetButtonsInteractable(false);
    }

    private void OnDestroy()
    {
        if (upButton != null)
        {
            upButton.onClick.RemoveListener(OnUpButtonClicked);
        }
        
        if (downButton != null)
        {
            downButton.onClick.RemoveListener(OnDownButtonClicked);
        }
        
        StopAllCoroutines();
        
        // Cleared only by its owner, so a destroyed duplicate does not unset the live instance.
        if (Instance == this)
        {
            Instance = null;
        }
    }
}
