/*
 * Runs one round of a catch game. Awake shows the start panel, resets the player and wires the
 * start and hold-to-move buttons. pxelStartGame resets the score, swaps panels, enables player
 * input, clears leftovers, then launches two coroutines and looping music. The spawn coroutine
 * drops a random coin or star prefab at random intervals whenever the tracked item list is below
 * the current cap, while the difficulty coroutine raises that cap step by step. Score, running
 * flag, cap and item list are shared by these routines, and StopGameSystems tears them all down on
 * return to the main scene, disable, destroy or any scene unload.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

/// <summary>
/// 控制游戏流转、计分、音频播放以及掉落物生成频率
/// </summary>
public class pxelGameManager : MonoBehaviour
{
    [Header("界面引用")]
    [SerializeField] private GameObject pxelStartPanel;
    [SerializeField] private GameObject pxelGamePanel;
    [SerializeField] private Text pxelScoreText;
    [SerializeField] private Button pxelStartButton;
    [SerializeField] private Button pxelLeftButton;
    [SerializeField] private Button pxelRightButton;
    [SerializeField] [Tooltip("分数显示前缀，可根据字体支持情况自定义")] private string pxelScorePrefix = "分数：";

    [Header("玩家")]
    [SerializeField] private pxelPlayerController pxelPlayer;
    [SerializeField] private Transform pxelPlayerSpawnPoint;
    [SerializeField] [Tooltip("掉落物父级，便于统一清理")] private Transform pxelFallingRoot;

    [Header("掉落物设置")]
    [SerializeField] private List<pxelFallingItem> pxelCoinPrefabs = new List<pxelFallingItem>();
    [SerializeField] private List<pxelFallingItem> pxelStarPrefabs = new List<pxelFallingItem>();
    [SerializeField] private Vector2 pxelSpawnXRange = new Vector2(-6f, 6f);
    [SerializeField] [Tooltip("掉落初始的世界坐标 Y 值")] private float pxelSpawnY = 6.5f;
    [SerializeField] [Tooltip("掉落间隔最小值（会在难度提升后生效）")] private float pxelMinSpawnInterval = 0.6f;
    [SerializeField] [Tooltip("掉落间隔最大值")] private float pxelMaxSpawnInterval = 1.4f;
    [SerializeField] [Tooltip("初始允许的最大同时掉落物数量")] private int pxelInitialMaxConcurrent = 1;
    [SerializeField] [Tooltip("可提升到的最大同时存在掉落物数量")] private int pxelTargetMaxConcurrent = 5;
    [SerializeField] [Tooltip("每次提升允许数量的时间间隔（秒）")] private float pxelConcurrentIncreaseInterval = 8f;
    [SerializeField] [Range(0f, 1f)] [Tooltip("生成星星的概率")] private float pxelStarProbability = 0.35f;

    [Header("音频")]
    [SerializeField] private AudioSource pxelBgmSource;
    [SerializeField] private AudioSource pxelSfxSource;
    [SerializeField] private AudioClip pxelCoinClip;
    [SerializeField] private AudioClip pxelStarClip;

    /// <summary>
    /// Items spawned by this manager that still count against the cap; SpawnOneItem adds them,
    /// pxelUnregisterItem removes one, and ClearAllFallingItems empties the list.
    /// </summary>
    private readonly List<pxelFallingItem> _pxelSpawnedItems = new List<pxelFallingItem>();
    private Coroutine _pxelSpawnRoutine;
    private Coroutine _pxelDifficultyRoutine;
    private int _pxelScore;
    private bool _pxelIsRunning;
    /// <summary>
    /// How many tracked items may exist at once; it starts from pxelInitialMaxConcurrent and only
    /// grows, one step per difficulty tick.
    /// </summary>
    private int _pxelCurrentMaxConcurrent;

    private void Awake()
    {
        _pxelIsRunning = false;
        _pxelScore = 0;
        // Unclamped here; pxelStartGame clamps it again before any spawning happens.
        _pxelCurrentMaxConcurrent = pxelInitialMaxConcurrent;

        if (pxelGamePanel != null)
        {
            pxelGamePanel.SetActive(false);
        }

        if (pxelStartPanel != null)
        {
            pxelStartPanel.SetActive(true);
        }

        UpdateScoreLabel(0);
        BindUiEvents();

        // Places the player at the spawn point before the first round; input stays off until
        // pxelStartGame enables it.
        if (pxelPlayer != null && pxelPlayerSpawnPoint != null)
        {
            pxelPlayer.ResetPlayer(pxelPlayerSpawnPoint.position);
        }
    }

    private void OnEnable()
    {
        // Subscribed while enabled and removed in OnDisable and OnDestroy, so the static scene
        // event does not keep calling into a disabled or destroyed manager.
        SceneManager.sceneUnloaded += HandleSceneUnloaded;
    }

    private void OnDisable()
    {
        SceneManager.sceneUnloaded -= HandleSceneUnloaded;
        StopGameSystems();
    }

    private void OnDestroy()
    {
        // StopGameSystems can run repeatedly: a second call only clears an already empty list and
        // stops stopped music.
        StopGameSystems();
        SceneManager.sceneUnloaded -= HandleSceneUnloaded;
    }

    public void pxelStartGame()
    {
        // Ignores a second start while a round runs, so repeated button clicks cannot restart
        // spawning mid-round.
        if (_pxelIsRunning)
        {
            return;
        }

        _pxelIsRunning = true;
        _pxelScore = 0;
        UpdateScoreLabel(_pxelScore);
        // With defaults 1 and 5 the cap starts at 1; a configured 0 becomes 1 so the spawn loop
        // can spawn at all.
        _pxelCurrentMaxConcurrent = Mathf.Clamp(pxelInitialMaxConcurrent, 1, pxelTargetMaxConcurrent);

        if (pxelStartPanel != null)
        {
            pxelStartPanel.SetActive(false);
        }

        if (pxelGamePanel != null)
        {
            pxelGamePanel.SetActive(true);
        }

        if (pxelPlayer != null && pxelPlayerSpawnPoint != null)
        {
            pxelPlayer.ResetPlayer(pxelPlayerSpawnPoint.position);
            pxelPlayer.SetInputEnabled(true);
        }

        // Removes items left from a previous round before the new spawn loop starts counting
        // against the cap.
        ClearAllFallingItems();

        StartSpawning();
        StartDifficultyRamp();
        PlayBgm();
    }

    public void pxelReturnToMainScene()
    {
        // Stops coroutines and music first; LoadScene by name needs MainScene to be in the build's
        // scene list.
        StopGameSystems();
        SceneManager.LoadScene("MainScene");
    }

    public void pxelHandleCollect(pxelFallingItem item)
    {
        if (item == null)
        {
            return;
        }

        // Adds the item's own ScoreValue, so different prefabs can be worth different amounts.
        _pxelScore += item.ScoreValue;
        UpdateScoreLabel(_pxelScore);
        PlayCollectSfx(item.ItemType);
    }

    public void pxelRegisterSpawnedItem(pxelFallingItem item)
    {
        // The Contains check keeps each item in the list once, so a repeated registration cannot
        // inflate the count used by the spawn cap.
        if (item != null && !_pxelSpawnedItems.Contains(item))
        {
            _pxelSpawnedItems.Add(item);
        }
    }

    public void pxelUnregisterItem(pxelFallingItem item)
    {
        if (item != null)
        {
            // Remove does nothing for an item that is not in the list, so unregistering twice is
            // harmless.
            _pxelSpawnedItems.Remove(item);
        }
    }

    private void StartSpawning()
    {
        // Stopping any previous loop first ensures only one spawn coroutine runs.
        if (_pxelSpawnRoutine != null)
        {
            StopCoroutine(_pxelSpawnRoutine);
        }

        _pxelSpawnRoutine = StartCoroutine(pxelSpawnLoop());
    }

    private IEnumerator pxelSpawnLoop()
    {
        while (_pxelIsRunning && this != null)
        {
            // At the cap this tick spawns nothing, but the wait still happens, so spawning resumes
            // on a later tick once items leave the list.
            if (_pxelSpawnedItems.Count < _pxelCurrentMaxConcurrent)
            {
                SpawnOneItem();
            }
            // The float Random.Range includes both ends; with defaults each wait lies between 0.6
            // and 1.4 seconds.
            float interval = Random.Range(pxelMinSpawnInterval, pxelMaxSpawnInterval);
            yield return new WaitForSeconds(interval);
        }
    }

    private void SpawnOneItem()
    {
        pxelFallingItem prefab = GetRandomPrefab();
        if (prefab == null)
        {
            return;
        }

        // With the default range, items appear anywhere from x = -6 to x = 6 at height pxelSpawnY.
        float spawnX = Random.Range(pxelSpawnXRange.x, pxelSpawnXRange.y);
        Vector3 spawnPosition = new Vector3(spawnX, pxelSpawnY, 0f);
        pxelFallingItem instance = Instantiate(prefab, spawnPosition, Quaternion.identity, pxelFallingRoot);
        pxelFallStyle fallStyle = GetRandomFallStyle();
        // The item is initialized with this manager and a random fall style, then registered at
        // once so it counts toward the cap on the next tick.
        instance.Initialize(this, fallStyle);
        pxelRegisterSpawnedItem(instance);
    }

    private pxelFallingItem GetRandomPrefab()
    {
        // With pxelStarProbability 0.35, a roll of 0.2 picks the star list and a roll of 0.5 picks
        // the coin list.
        List<pxelFallingItem> targetList = Random.value < pxelStarProbability ? pxelStarPrefabs : pxelCoinPrefabs;
        if (targetList == null || targetList.Count == 0)
        {
            // If the chosen list is empty, this falls back to coins, then to stars; nothing spawns
            // only when both lists are empty.
            targetList = pxelCoinPrefabs.Count > 0 ? pxelCoinPrefabs : pxelStarPrefabs;
        }

        if (targetList == null || targetList.Count == 0)
        {
            Debug.LogWarning("pxelGameManager: 未配置掉落物预制体。");
            return null;
        }

        // The int overload excludes the upper bound, so the index always falls inside the list.
        int randomIndex = Random.Range(0, targetList.Count);
        return targetList[randomIndex];
    }

    private void StartDifficultyRamp()
    {
        if (_pxelDifficultyRoutine != null)
        {
            StopCoroutine(_pxelDifficultyRoutine);
        }

        _pxelDifficultyRoutine = StartCoroutine(pxelIncreaseDifficulty());
    }

    private IEnumerator pxelIncreaseDifficulty()
    {
        while (_pxelIsRunning && _pxelCurrentMaxConcurrent < pxelTargetMaxConcurrent && this != null)
        {
            // The 0.5 second floor keeps a zero or negative interval from raising the cap every
            // frame. With defaults 1, 5 and 8, the cap reaches 2 at 8 s, 3 at 16 s, 4 at 24 s and
            // 5 at 32 s, and then the loop exits.
            float waitTime = Mathf.Max(0.5f, pxelConcurrentIncreaseInterval);
            yield return new WaitForSeconds(waitTime);

            // Checked again after the wait because the round may have stopped in the meantime.
            if (!_pxelIsRunning || this == null)
            {
                break;
            }

            _pxelCurrentMaxConcurrent = Mathf.Min(_pxelCurrentMaxConcurrent + 1, pxelTargetMaxConcurrent);
        }

        // Clears the handle when the ramp finishes on its own.
        _pxelDifficultyRoutine = null;
    }

    private pxelFallStyle GetRandomFallStyle()
    {
        float roll = Random.value;
        // A roll below 0.34 gives Straight, from 0.34 to below 0.67 gives Drift, and the rest
        // gives Blink, so each style has roughly one third.
        if (roll < 0.34f)
        {
            return pxelFallStyle.Straight;
        }
        if (roll < 0.67f)
        {
            return pxelFallStyle.Drift;
        }

        return pxelFallStyle.Blink;
    }

    private void PlayBgm()
    {
        if (pxelBgmSource != null && pxelBgmSource.clip != null)
        {
            pxelBgmSource.loop = true;
            pxelBgmSource.Play();
        }
    }

    private void PlayCollectSfx(pxelItemType itemType)
    {
        if (pxelSfxSource == null)
        {
            return;
        }

        // Any item type other than Coin plays the star clip.
        AudioClip clip = itemType == pxelItemType.Coin ? pxelCoinClip : pxelStarClip;
        if (clip != null)
        {
            pxelSfxSource.PlayOneShot(clip);
        }
    }

    private void UpdateScoreLabel(int newScore)
    {
        if (pxelScoreText != null)
        {
            // Pads the score to at least three digits: 7 shows as 007, while 1234 stays 1234.
            pxelScoreText.text = string.Format("{0}{1:000}", pxelScorePrefix, newScore);
        }
    }

    private void HandleSceneUnloaded(Scene scene)
    {
        StopGameSystems();
    }

    private void StopGameSystems()
    {
        _pxelIsRunning = false;
        // Stops both coroutines; the handles are cleared so later starts see no stale routine.
        StopAllCoroutines();
        _pxelSpawnRoutine = null;
        _pxelDifficultyRoutine = null;

        ClearAllFallingItems();

        if (pxelPlayer != null)
        {
            pxelPlayer.SetInputEnabled(false);
        }

        if (pxelBgmSource != null)
        {
            pxelBgmSource.Stop();
        }
    }

    private void BindUiEvents()
    {
        if (pxelStartButton != null)
        {
            // Removing before adding keeps exactly one listener even if binding runs more than
            // once.
            pxelStartButton.onClick.RemoveListener(pxelStartGame);
            pxelStartButton.onClick.AddListener(pxelStartGame);
        }

        if (pxelPlayer != null)
        {
            // Hold buttons are wired only when a player is assigned, since their callbacks are the
            // player's methods.
            ConfigureHoldButton(pxelLeftButton, pxelPlayer.pxelMoveLeftDown, pxelPlayer.pxelMoveLeftUp);
            ConfigureHoldButton(pxelRightButton, pxelPlayer.pxelMoveRightDown, pxelPlayer.pxelMoveRightUp);
        }
    }

    private void ConfigureHoldButton(Button targetButton, UnityAction onDown, UnityAction onUp)
    {
        if (targetButton == null)
        {
            return;
        }

        EventTrigger trigger = targetButton.GetComponent<EventTrigger>();
        if (trigger == null)
        {
            trigger = targetButton.gameObject.AddComponent<EventTrigger>();
        }

        if (trigger.triggers == null)
        {
            trigger.triggers = new List<EventTrigger.Entry>();
        }

        // Press and release come from EventTrigger rather than onClick, which fires only after
        // release, so movement lasts while the button is held. Existing down and up entries are
        // dropped first so repeated setup does not stack callbacks; other event types are kept.
        trigger.triggers.RemoveAll(entry => entry.eventID == EventTriggerType.PointerDown || entry.eventID == EventTriggerType.PointerUp);

        if (onDown != null)
        {
            EventTrigger.Entry downEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerDown };
            downEntry.callback.AddListener(_ => onDown());
            trigger.triggers.Add(downEntry);
        }

        if (onUp != null)
        {
            EventTrigger.Entry upEntry = new EventTrigger.Entry { eventID = EventTriggerType.PointerUp };
            upEntry.callback.AddListener(_ => onUp());
            trigger.triggers.Add(upEntry);
        }
    }

    private void ClearAllFallingItems()
    {
        // Walks backwards and skips entries Unity already reports as destroyed. Destroy takes
        // effect at the end of the frame, so the list is cleared right away instead of waiting for
        // items to unregister.
        for (int i = _pxelSpawnedItems.Count - 1; i >= 0; i--)
        {
            if (_pxelSpawnedItems[i] != null)
            {
                Destroy(_pxelSpawnedItems[i].gameObject);
            }
        }

        _pxelSpawnedItems.Clear();
    }
}
