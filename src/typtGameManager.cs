/*
 * Runs the level loop of a jumping game. StartGame resets to level 1, and LoadLevel has the
 * platform manager build a row of platforms and spawns the player on the first one with a random
 * target depth. Each button press makes the player jump one or two spacings. When the jump
 * callback fires, CheckJumpResult finds the landing platform and compares depths: an empty landing
 * or a mismatch schedules a restart, landing on the last platform schedules the next level, and
 * any other landing re-enables the buttons. isGameActive and isPlayerMoving gate input throughout.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Collections.Generic;

/// <summary>
/// 跳跃平台游戏管理器
/// </summary>
public class typtGameManager : MonoBehaviour
{
 [Header("UI组件")]
 [SerializeField] private GameObject startPanel;
 [SerializeField] private GameObject gamePanel;
 [SerializeField] private RectTransform platformPanel;
 [SerializeField] private TextMeshProUGUI levelText;
 [SerializeField] private Button startButton;
 [SerializeField] private Button oneStepButton;
 [SerializeField] private Button twoStepButton;
 [SerializeField] private GameObject winObject;
 [SerializeField] private GameObject failObject;
 
 [Header("游戏对象")]
 [SerializeField] private GameObject playerPrefab;
 [SerializeField] private typtPlayerController playerController;
 [SerializeField] private typtPlatformManager platformManager;
 
 [Header("系统组件")]
 [SerializeField] private typtAudioManager audioManager;
 
 [Header("游戏设置")]
 [SerializeField] private float oneStepDistance = 300f;
 [SerializeField] private float twoStepDistance = 600f;

 /// <summary>
 /// 游戏状态
 /// </summary>
 private int currentLevel = 1;
 private bool isGameActive = false;
 private bool isPlayerMoving = false;
 /// <summary>
 /// Last entry of the platform list, set in LoadLevel; only landing on it wins, and it stays null
 /// when fewer than two platforms exist, so then no landing can win.
 /// </summary>
 private typtPlatform finalTargetPlatform;

 /// <summary>
 /// 平台列表
 /// </summary>
 private readonly List<typtPlatform> currentPlatforms = new List<typtPlatform>();

 /// <summary>
 /// Vertical gap between a platform's anchored position and the player standing on it; it is added
 /// when spawning and subtracted in CheckJumpResult so that both compare the same point.
 /// </summary>
 private const float PlayerYOffset = 120f;
 /// <summary>
 /// Largest player-to-platform depth gap that still counts as a match; matching platforms are
 /// generated within 0.01 of the player's depth, so they always pass.
 /// </summary>
 private const float DepthMatchTolerance = 0.02f;

 public static typtGameManager Instance { get; private set; }

 private void Awake()
 {
     // A second manager destroys its own GameObject and leaves the existing Instance in place.
     if (Instance != null && Instance != this)
     {
         Destroy(gameObject);
         return;
     }

     Instance = this;
     // Discards any controller assigned in the Inspector, so the first
     // GeneratePlayerOnInitialPlatform call finds no old player to destroy and spawns from the
     // prefab.
     playerController = null;
 }
 
 private void Start()
 {
     ShowStartPanel();
     
     if (startButton != null)
     {
         startButton.onClick.AddListener(StartGame);
     }
     
     if (oneStepButton != null)
     {
         // Each lambda passes a step count of 1 or 2 to the shared handler, which maps it to a
         // jump distance.
         oneStepButton.onClick.AddListener(() => OnJumpButtonClicked(1));
     }
     
     if (twoStepButton != null)
     {
         twoStepButton.onClick.AddListener(() => OnJumpButtonClicked(2));
     }
     
     if (winObject != null)
     {
         winObject.SetActive(false);
     }
     
     if (failObject != null)
     {
         failObject.SetActive(false);
     }
 }
 
 /// <summary>
 /// 显示开始面板
 /// </summary>
 private void ShowStartPanel()
 {
     if (startPanel != null)
     {
         startPanel.SetActive(true);
     }
     
     if (gamePanel != null)
     {
         gamePanel.SetActive(false);
     }
     
     isGameActive = false;
 }

 /// <summary>
 /// 开始游戏
 /// </summary>
 public void StartGame()
 {
     currentLevel = 1;
     isGameActive = true;
     
     // 切换到游戏面板
     if (startPanel != null)
     {
         startPanel.SetActive(false);
     }
     
     if (gamePanel != null)
     {
         gamePanel.SetActive(true);
     }
     
     // 隐藏胜利和失败面板
     if (winObject != null)
     {
         winObject.SetActive(false);
     }
     
     if (failObject != null)
     {
         failObject.SetActive(false);
     }

     LoadLevel(currentLevel);
 }
 
 /// <summary>
 /// 加载关卡
 /// </summary>
 private void LoadLevel(int level)
 {
     // Re-arms input both for a first load and for the delayed restart or next-level calls, which
     // arrive after HandleGameWin or HandleGameFail cleared these flags.
     isGameActive = true;
     isPlayerMoving = false;
     
     // 更新关卡文本
     if (levelText != null)
     {
         levelText.text = $"第{level}关";
     }
     
     // 生成平台
     int platformCount = CalculatePlatformCount(level);
     // Example: level 1 gives 3 platforms and a target depth drawn from 0.3 to 0.7; level 4 gives
     // 6 platforms and a range of 0.18 to 0.58. The same targetDepth goes to the matching
     // platforms, the first platform and the player, which is what makes a correct path exist.
     float minOverlap = CalculateMinOverlap(level);
     float maxOverlap = CalculateMaxOverlap(level);
     
     // 随机确定目标深度值（0-1之间）
     float targetDepth = Random.Range(minOverlap, maxOverlap);
     
     // SetPlatformParent must run before GeneratePlatforms, which reads the parent chosen there;
     // SetInitialPlatformDepth must run after it, replacing the midpoint depth given to platform
     // 0.
     if (platformManager != null)
     {
         // 设置平台父对象（未提供平台面板时使用平台管理器自身）
         platformManager.SetPlatformParent(platformPanel);
         
         // 生成平台（传入目标深度值和需要匹配的平台数量）
         platformManager.GeneratePlatforms(platformCount, minOverlap, maxOverlap, oneStepDistance, targetDepth, 1);
         
         // 设置初始平台深度为目标深度值，确保与第一个平台匹配
         platformManager.SetInitialPlatformDepth(targetDepth);
     }
     
     // 获取平台列表
     currentPlatforms.Clear();
     if (platformManager != null)
     {
         // GetAllPlatforms returns a copy, so clearing this list later does not touch the
         // manager's own list.
         currentPlatforms.AddRange(platformManager.GetAllPlatforms());
     }

     finalTargetPlatform = null;
     if (currentPlatforms.Count > 1)
     {
         finalTargetPlatform = currentPlatforms[currentPlatforms.Count - 1];
     }
     
     // 生成玩家在初始平台上（使用与初始平台相同的深度值）
     GeneratePlayerOnInitialPlatform(targetDepth);
     
     // 启用按钮
     SetButtonsInteractable(true);
 }

 /// <summary>
 /// 计算平台数量
 /// 新增一个位置就多一个深度值，平台数量要多一个
 /// </summary>
 private int CalculatePlatformCount(int level)
 {
     // 随着关卡增加，平台数量增加
     // 新增一个位置就多一个深度值，平台数量要多一个
     return Mathf.Clamp(3 + (level - 1), 3, 6);
 }
 
 /// <summary>
 /// 计算最小重叠比例
 /// </summary>
 private float CalculateMinOverlap(int level)
 {
     // 目标：平衡难度，确保后续关卡还能保持可玩性
     if (level <= 3)
     {
         // Levels 1 to 3 give 0.3, 0.25 and 0.2. From level 4 the value falls by 0.02 per level
         // (0.18 at level 4) and holds at 0.1 from level 8 on.
         return 0.3f - (level - 1) * 0.05f;
     }
     else
     {
         return Mathf.Max(0.1f, 0.2f - (level - 3) * 0.02f);
     }
 }
 
 /// <summary>
 /// 计算最大重叠比例
 /// </summary>
 private float CalculateMaxOverlap(int level)
 {
     if (level <= 3)
     {
         // Levels 1 to 3 give 0.7, 0.65 and 0.6. From level 4 the value falls by 0.02 per level
         // (0.58 at level 4) and reaches its 0.3 floor at level 18, so the depth range never gets
         // narrower than 0.2.
         return 0.7f - (level - 1) * 0.05f;
     }
     else
     {
         return Mathf.Max(0.3f, 0.6f - (level - 3) * 0.02f);
     }
 }
 
 /// <summary>
 /// 在初始平台上生成玩家
 /// </summary>
 private void GeneratePlayerOnInitialPlatform(float playerDepth)
 {
     // 清理旧玩家，避免重新开始时重复生成
     if (playerController != null)
     {
         GameObject oldPlayer = playerController.gameObject;
         playerController = null;

         if (oldPlayer != null)
         {
             // Only objects in a loaded scene are destroyed, so a reference that points at a
             // prefab asset is just dropped.
             if (oldPlayer.scene.IsValid())
             {
                 if (Application.isPlaying)
                 {
                     Destroy(oldPlayer);
                 }
                 else
                 {
                     DestroyImmediate(oldPlayer, true);
                 }
             }
         }
     }
     
     if (playerPrefab == null)
     {
         Debug.LogError("玩家预制体未设置！");
         return;
     }
     
     typtPlatform initialPlatform = platformManager != null ? platformManager.GetInitialPlatform() : null;
     if (initialPlatform == null)
     {
         Debug.LogError("初始平台不存在！");
         return;
     }

     // Parenting to the platform panel keeps the player in the same anchored coordinate space as
     // the platforms, which CheckJumpResult relies on when it compares positions.
     Transform parent = platformPanel != null ? platformPanel : initialPlatform.transform;

     // 生成玩家预制体
     GameObject playerObj = Instantiate(playerPrefab, parent);
     
     // 获取玩家控制器组件
     playerController = playerObj.GetComponent<typtPlayerController>();
     if (playerController == null)
     {
         Debug.LogError("玩家预制体缺少typtPlayerController组件！");
         if (Application.isPlaying)
         {
             Destroy(playerObj);
         }
         else
         {
             DestroyImmediate(playerObj);
         }
         return;
     }
     
     // 设置玩家初始位置（在平台上方）
     Vector2 platformPos = initialPlatform.GetPosition();
     // Example: a first platform at (-660, 180) puts the player at (-660, 300).
     Vector2 playerPos = new Vector2(platformPos.x, platformPos.y + PlayerYOffset);
     
     RectTransform playerRect = playerController.GetComponent<RectTransform>();
     if (playerRect != null)
     {
         playerRect.anchoredPosition = playerPos;
     }
     
     // 设置玩家深度
     playerController.SetDepth(playerDepth);
     
     playerObj.SetActive(true);
 }
 
 /// <summary>
 /// 跳跃按钮点击事件
 /// </summary>
 private void OnJumpButtonClicked(int steps)
 {
     // Ignores presses after a win or fail and while a jump is still animating.
     if (!isGameActive || isPlayerMoving)
     {
         return;
     }
     
     // 禁用按钮
     SetButtonsInteractable(false);
     
     // 设置玩家移动状态
     isPlayerMoving = true;
     
     // 计算跳跃距离
     float jumpDistance = steps == 1 ? oneStepDistance : twoStepDistance;
     
     // 玩家跳跃
     if (playerController != null)
     {
         // OnJumpComplete runs when the controller's animation ends, after the player has snapped
         // to its final position.
         playerController.Jump(jumpDistance, OnJumpComplete);
     }
 }
 
 /// <summary>
 /// 玩家跳跃完成回调
 /// </summary>
 private void OnJumpComplete()
 {
     isPlayerMoving = false;
     
     // 检查玩家是否落在正确平台上
     CheckJumpResult();
 }
 
 /// <summary>
 /// 检查跳跃结果
 /// </summary>
 private void CheckJumpResult()
 {
     if (playerController == null || currentPlatforms.Count == 0)
     {
         return;
     }
     
     Vector2 playerPos = playerController.GetPosition();
     
     // 找到玩家最近的平台
     typtPlatform targetPlatform = null;
     // Acts as a snap radius: only a platform within 50 units of the player's foot point counts,
     // and each closer one replaces the current choice. A jump of exactly one or two spacings from
     // a platform lands at distance 0 from the target.
     float minDistance = 50f;
     float targetPlatformDepth;
     
     Vector2 playerPosOnPlatform = playerPos - new Vector2(0f, PlayerYOffset);
     
     for (int i = 0; i < currentPlatforms.Count; i++)
     {
         typtPlatform platform = currentPlatforms[i];
         float distance = Vector2.Distance(
             playerPosOnPlatform,
             platform.GetPosition()
         );
         
         if (distance <= minDistance)
         {
             minDistance = distance;
             targetPlatform = platform;
         }
     }

     // No platform in range means the player landed in a gap or past the end of the row, which
     // counts as a fail.
     if (targetPlatform == null)
     {
         HandleGameFail();
         return;
     }

     float playerDepth = playerController.GetDepth();
     targetPlatformDepth = targetPlatform.GetDepth();

     // Example: target depth 0.5 and a landing platform at 0.505 pass; a non-matching platform
     // generated at 0.3 fails.
     if (Mathf.Abs(playerDepth - targetPlatformDepth) > DepthMatchTolerance)
     {
         HandleGameFail();
         return;
     }

     // 只有落在最终目标平台上才算过关
     if (finalTargetPlatform != null && targetPlatform == finalTargetPlatform)
     {
         HandleGameWin();
     }
     else
     {
         // 可以继续跳跃
         SetButtonsInteractable(true);
         // An intermediate matching platform keeps the level going, and the next jump starts from
         // the landing spot.
         isGameActive = true;
     }
 }
 
 /// <summary>
 /// 处理游戏胜利
 /// </summary>
 private void HandleGameWin()
 {
     // Clearing isGameActive blocks presses during the 2-second delay; the buttons also stay
     // disabled until LoadLevel re-enables them.
     isGameActive = false;
     
     // 显示胜利面板
     if (winObject != null)
     {
         winObject.SetActive(true);
     }

     if (audioManager != null)
     {
         audioManager.PlayWinSfx();
     }
     
     // 延迟进入下一关
     Invoke(nameof(LoadNextLevel), 2f);
 }
 
 /// <summary>
 /// 处理游戏失败
 /// </summary>
 private void HandleGameFail()
 {
     // Uses the same 2-second delay as a win, but the delayed call reloads the same level number
     // with freshly randomised platforms and a new depth.
     isGameActive = false;
     
     // 显示失败面板
     if (failObject != null)
     {
         failObject.SetActive(true);
     }

     if (audioManager != null)
     {
         audioManager.PlayFailSfx();
     }
     
     // 延迟重新开始该关
     Invoke(nameof(RestartCurrentLevel), 2f);
 }
 
 /// <summary>
 /// 加载下一关
 /// </summary>
 private void LoadNextLevel()
 {
     // currentLevel has no upper bound; the platform-count and overlap functions clamp the values
     // that grow with it.
     currentLevel++;
     
     // 隐藏胜利面板
     if (winObject != null)
     {
         winObject.SetActive(false);
     }
     
     LoadLevel(currentLevel);
 }
 
 /// <summary>
 /// 重新开始当前关卡
 /// </summary>
 private void RestartCurrentLevel()
 {
     // 隐藏失败面板
     if (failObject != null)
     {
         failObject.SetActive(false);
     }
     
     LoadLevel(currentLevel);
 }
 
 /// <summary>
 /// 设置按钮交互状态
 /// </summary>
 private void SetButtonsInteractable(bool interactable)
 {
     if (oneStepButton != null)
     {
         oneStepButton.interactable = interactable;
     }
     
     if (twoStepButton != null)
     {
         twoStepButton.interactable = interactable;
     }
 }

 /// <summary>
 /// 外部调用：停止所有协程和延迟调用
 /// </summary>
 public void CleanupRuntime()
 {
     // Cancels pending LoadNextLevel or RestartCurrentLevel calls and any coroutines on this
     // component, so no level reloads after teardown.
     StopAllCoroutines();
     CancelInvoke();

     if (playerController != null)
     {
         if (Application.isPlaying)
         {
             Destroy(playerController.gameObject);
         }
         else
         {
             DestroyImmediate(playerController.gameObject);
         }
         playerController = null;
     }

     if (platformManager != null)
     {
         // Destroys the platform objects themselves; currentPlatforms is cleared next so that it
         // holds no destroyed references.
         platformManager.ClearAllPlatforms();
     }

     currentPlatforms.Clear();

     if (audioManager != null)
     {
         audioManager.StopAllAudio();
     }

     isGameActive = false;
     isPlayerMoving = false;
 }
 
 private void OnDestroy()
 {
     // 清理按钮监听
     if (startButton != null)
     {
         // Removes the listeners Start added, including the step lambdas, which can't be removed
         // one by one because no reference to them was kept.
         startButton.onClick.RemoveAllListeners();
     }
     
     if (oneStepButton != null)
     {
         oneStepButton.onClick.RemoveAllListeners();
     }
     
     if (twoStepButton != null)
     {
         twoStepButton.onClick.RemoveAllListeners();
     }
 }
}
