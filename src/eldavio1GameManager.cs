/*
 * Runs the turntable shooting game's level loop: it swaps four UI panels, gives the turntable
 * controller each level's target count and spin speed, and turns the gun on or off. The gun asks
 * eldavioCanFire before each shot and reports the shot with eldavioOnBulletFired, while each
 * target reports its hit through eldavioOnTargetHit; these two counters decide win or fail. A win
 * raises the level number and waits for the next-level button, while a fail waits for restart,
 * which goes back to level 1. Disabling, destroying, any scene unload or a return to the main
 * scene stop the level, cancel coroutines and disable the gun.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

/// <summary>
/// 子弹打转盘物体游戏主逻辑
/// 负责游戏流程控制、UI管理、关卡管理
/// </summary>
public class eldavio1GameManager : MonoBehaviour
{
    [Header("界面面板")]
    [SerializeField] private GameObject eldavioStartPanel;              // 开始界面面板
    [SerializeField] private GameObject eldavioGamePanel;               // 游戏界面面板
    [SerializeField] private GameObject eldavioWinPanel;                // 胜利界面面板
    [SerializeField] private GameObject eldavioFailPanel;               // 失败界面面板

    [Header("UI元素")]
    [SerializeField] private Button eldavioStartButton;                 // 開始按鈕
    [SerializeField] private Button eldavioNextLevelButton;             // 下一關按鈕
    [SerializeField] private Button eldavioRestartButton;               // 重新開始按鈕
    [SerializeField] private Text eldavioLevelText;                     // 關卡文字
    [SerializeField] private Text eldavioBulletCountText;               // 子彈數量文字

    [Header("游戏对象引用")]
    [SerializeField] private eldavio1TurntableController eldavioTurntable;  // 转盘控制器
    [SerializeField] private eldavio1GunController eldavioGun;             // 枪的控制器

    [Header("音频")]
    [SerializeField] private AudioSource eldavioSfxSource;             // 音效播放器
    [SerializeField] private AudioClip eldavioFailClip;                // 失败音效
    [SerializeField] private AudioClip eldavioWinClip;                 // 胜利音效

    [Header("关卡设置")]
    [SerializeField] [Tooltip("每关的子弹数")]
    private int eldavioBulletsPerLevel = 10;                           // 每关的子弹数

    [SerializeField] [Tooltip("第一关物体数量")]
    private int eldavioInitialTargetCount = 1;                         // 第一关的物体数量

    [SerializeField] [Tooltip("每关增加的物体数量")]
    private int eldavioTargetIncreasePerLevel = 1;                    // 每关增加的物体数量

    [SerializeField] [Tooltip("每关增加的转速倍数")]
    private float eldavioSpeedMultiplierPerLevel = 1.2f;               // 每关增加的转速倍数

    // 私有变量
    private int eldavioCurrentLevel = 1;                               // 当前关卡
    /// <summary>
    /// Lowered by one per reported shot; once it reaches 0, eldavioCanFire refuses further shots.
    /// </summary>
    private int eldavioRemainingBullets;                                // 剩余子弹数
    /// <summary>
    /// Lowered by one per reported hit; reaching 0 wins the level.
    /// </summary>
    private int eldavioRemainingTargets;                               // 剩余物体数
    /// <summary>
    /// Gates every counter update: shots and hits reported while false are ignored, and the delayed
    /// fail check only acts while it is true.
    /// </summary>
    private bool eldavioIsGameRunning;                                  // 游戏是否正在运行

    /// <summary>
    /// 初始化游戏管理器
    /// </summary>
    private void Awake()
    {
        // 设置游戏初始状态为未开始
        eldavioIsGameRunning = false;
        // 初始化关卡数
        eldavioCurrentLevel = 1;
        // 初始化剩余子弹和物体数
        eldavioRemainingBullets = 0;
        eldavioRemainingTargets = 0;

        // 隱藏所有結束面板；開始介面初始可見。
        if (eldavioStartPanel != null)
        {
            // Only the start panel shows until the start button is pressed; eldavioStartLevel
            // hides it afterwards.
            eldavioStartPanel.SetActive(true);
        }
        if (eldavioGamePanel != null)
        {
            eldavioGamePanel.SetActive(false);
        }
        if (eldavioWinPanel != null)
        {
            eldavioWinPanel.SetActive(false);
        }
        if (eldavioFailPanel != null)
        {
            eldavioFailPanel.SetActive(false);
        }

        // 绑定按钮事件
        if (eldavioStartButton != null)
        {
            // RemoveAllListeners drops listeners added from script, not ones set in the Inspector,
            // before the handler is bound.
            eldavioStartButton.onClick.RemoveAllListeners();
            eldavioStartButton.onClick.AddListener(eldavioOnStartButtonClicked);
        }

        if (eldavioNextLevelButton != null)
        {
            eldavioNextLevelButton.onClick.RemoveAllListeners();
            eldavioNextLevelButton.onClick.AddListener(eldavioOnNextLevelButtonClicked);
        }

        if (eldavioRestartButton != null)
        {
            eldavioRestartButton.onClick.RemoveAllListeners();
            eldavioRestartButton.onClick.AddListener(eldavioOnRestartButtonClicked);
        }
    }

    /// <summary>
    /// 订阅场景卸载事件
    /// </summary>
    private void OnEnable()
    {
        // Subscribed while enabled and removed in OnDisable, so a disabled manager ignores scene
        // unloads.
        SceneManager.sceneUnloaded += eldavioHandleSceneUnloaded;
    }

    /// <summary>
    /// 禁用时解除事件订阅并停止游戏
    /// </summary>
    private void OnDisable()
    {
        SceneManager.sceneUnloaded -= eldavioHandleSceneUnloaded;
        // This also cancels a pending fail check, since eldavioStopGame calls StopAllCoroutines.
        eldavioStopGame();
    }

    /// <summary>
    /// 销毁时停止游戏
    /// </summary>
    private void OnDestroy()
    {
        // When an active object is destroyed, Unity runs OnDisable first, so this is a second
        // stop; it only clears the flag, stops coroutines and asks the turntable and gun to stop
        // again.
        eldavioStopGame();
        SceneManager.sceneUnloaded -= eldavioHandleSceneUnloaded;
    }

    /// <summary>
    /// 开始按钮点击事件
    /// </summary>
    private void eldavioOnStartButtonClicked()
    {
        // Extra start clicks while a level is running are ignored, so play is not reset mid-level.
        if (eldavioIsGameRunning)
        {
            return;
        }
        
        eldavioStartGame();
    }

    /// <summary>
    /// 下一关按钮点击事件
    /// </summary>
    private void eldavioOnNextLevelButtonClicked()
    {
        // 隐藏胜利界面
        if (eldavioWinPanel != null)
        {
            // eldavioOnLevelWin has already incremented eldavioCurrentLevel, so the call below plays the
            // next level.
            eldavioWinPanel.SetActive(false);
        }
        
        // 直接开始下一关（关卡数已在胜利时递增）
        eldavioStartLevel(eldavioCurrentLevel);
    }

    /// <summary>
    /// 重新开始按钮点击事件
    /// </summary>
    private void eldavioOnRestartButtonClicked()
    {
        // 隐藏失败界面
        if (eldavioFailPanel != null)
        {
            // eldavioStartLevel hides this panel again, along with the other result panel.
            eldavioFailPanel.SetActive(false);
        }
        
        // 直接开始游戏（eldavioStartGame会重置关卡为1并开始）
        eldavioStartGame();
    }

    /// <summary>
    /// 开始游戏（第一关）
    /// </summary>
    private void eldavioStartGame()
    {
        // Both first start and restart come through here, so progress always goes back to level 1.
        eldavioCurrentLevel = 1;
        eldavioStartLevel(eldavioCurrentLevel);
    }

    /// <summary>
    /// 开始指定关卡（布置场景）
    /// </summary>
    /// <param name="level">关卡数</param>
    private void eldavioStartLevel(int level)
    {
        // 标记游戏已开始
        eldavioIsGameRunning = true;
        
        // 切换UI显示
        if (eldavioStartPanel != null)
        {
            eldavioStartPanel.SetActive(false);
        }
        if (eldavioGamePanel != null)
        {
            eldavioGamePanel.SetActive(true);
        }
        if (eldavioWinPanel != null)
        {
            eldavioWinPanel.SetActive(false);
        }
        if (eldavioFailPanel != null)
        {
            eldavioFailPanel.SetActive(false);
        }

        // 计算本关参数
        eldavioRemainingBullets = eldavioBulletsPerLevel;
        // For example, at level 4 with the defaults this gives 1 + 3 * 1 = 4.
        var targetCount = eldavioInitialTargetCount + (level - 1) * eldavioTargetIncreasePerLevel;
        eldavioRemainingTargets = targetCount;

        // 计算旋转速度（每关增加倍数）
        var rotationSpeed = 30f * Mathf.Pow(eldavioSpeedMultiplierPerLevel, level - 1);

        // 更新UI
        eldavioUpdateLevelText(level);
        eldavioUpdateBulletText();

        // 通知转盘控制器生成物体并开始旋转
        if (eldavioTurntable != null)
        {
            // The turntable first destroys the previous level's targets, then spawns targetCount
            // new ones evenly around its rim.
            eldavioTurntable.eldavioStartLevel(targetCount, rotationSpeed);
        }

        // 启用枪的射击功能
        if (eldavioGun != null)
        {
            // Enabling also clears the gun's shot count, reload state and rotation.
            eldavioGun.eldavioSetEnabled(true);
        }
    }

    /// <summary>
    /// 检查是否可以射击（由sqs1GunController调用）
    /// </summary>
    /// <returns>是否可以射击</returns>
    public bool eldavioCanFire()
    {
        // Both must hold, so a stopped level or an empty magazine blocks the shot before the gun
        // spawns a bullet.
        return eldavioIsGameRunning && eldavioRemainingBullets > 0;
    }

    /// <summary>
    /// 通知游戏管理器子弹已发射
    /// </summary>
    public void eldavioOnBulletFired()
    {
        if (!eldavioIsGameRunning)
        {
            return;
        }

        // The gun calls this only after eldavioCanFire returned true, which keeps the count from
        // going below 0 on that path.
        eldavioRemainingBullets--;
        // The fail check below starts on the shot that empties the magazine: with 10 bullets, the
        // 10th shot starts a 0.5 second wait so that bullet can still land and win.
        eldavioUpdateBulletText();

        // 检查是否子弹用完但物体还没清除
        if (eldavioRemainingBullets <= 0 && eldavioRemainingTargets > 0)
        {
            // 延迟检查，确保最后一个物体有机会被击中
            StartCoroutine(eldavioCheckGameOverAfterDelay(0.5f));
        }
    }

    /// <summary>
    /// 通知游戏管理器物体被击中
    /// </summary>
    public void eldavioOnTargetHit()
    {
        if (!eldavioIsGameRunning)
        {
            return;
        }

        // Each target guards itself with its own flag, so one target reports only once.
        eldavioRemainingTargets--;

        // 检查是否胜利
        if (eldavioRemainingTargets <= 0)
        {
            // For example, with 3 targets the third report takes the count to 0 and ends the level
            // here.
            eldavioOnLevelWin();
        }
    }

    /// <summary>
    /// 关卡胜利
    /// </summary>
    private void eldavioOnLevelWin()
    {
        // Cleared first so that reports arriving during teardown, and any pending fail check, are
        // ignored.
        eldavioIsGameRunning = false;
        
        // 禁用枪的射击
        if (eldavioGun != null)
        {
            eldavioGun.eldavioSetEnabled(false);
        }
        
        // 停止转盘
        if (eldavioTurntable != null)
        {
            // eldavioStopLevel also destroys any remaining targets.
            eldavioTurntable.eldavioStopLevel();
        }

        // 播放胜利音效（使用专门的胜利音效）
        if (eldavioSfxSource != null && eldavioWinClip != null)
        {
            eldavioSfxSource.PlayOneShot(eldavioWinClip);
        }

        // 显示胜利界面
        if (eldavioWinPanel != null)
        {
            eldavioWinPanel.SetActive(true);
        }
        if (eldavioGamePanel != null)
        {
            // The level number is raised after the panels switch, and the next-level button starts
            // that raised level: winning level 2 makes the button start level 3.
            eldavioGamePanel.SetActive(false);
        }
        
        // 关卡数加1，但不立即开始下一关
        eldavioCurrentLevel++;
    }

    /// <summary>
    /// 游戏失败
    /// </summary>
    private void eldavioOnGameFail()
    {
        // Tears down like a win but leaves the level number alone; restart then goes back to level
        // 1.
        eldavioIsGameRunning = false;
        
        // 禁用枪的射击
        if (eldavioGun != null)
        {
            eldavioGun.eldavioSetEnabled(false);
        }
        
        // 停止转盘
        if (eldavioTurntable != null)
        {
            eldavioTurntable.eldavioStopLevel();
        }

        // 播放失败音效
        if (eldavioSfxSource != null && eldavioFailClip != null)
        {
            eldavioSfxSource.PlayOneShot(eldavioFailClip);
        }

        // 显示失败界面
        if (eldavioFailPanel != null)
        {
            eldavioFailPanel.SetActive(true);
        }
        if (eldavioGamePanel != null)
        {
            eldavioGamePanel.SetActive(false);
        }
    }

    /// <summary>
    /// 延迟检查游戏是否结束（用于子弹用完的情况）
    /// </summary>
    /// <param name="delay">延迟时间</param>
    /// <returns>协程</returns>
    private IEnumerator eldavioCheckGameOverAfterDelay(float delay)
    {
        // WaitForSeconds follows Time.timeScale, so the half second is in scaled game time.
        yield return new WaitForSeconds(delay);
        
        // 再次检查子弹和物体数量以及游戏状态
        if (eldavioRemainingBullets <= 0 && eldavioRemainingTargets > 0 && eldavioIsGameRunning)
        {
            // All three conditions are read again after the wait: a win in the meantime clears the
            // running flag, and stopping the game cancels this coroutine outright.
            eldavioOnGameFail();
        }
    }

    /// <summary>
    /// 更新关卡文字
    /// </summary>
    /// <param name="level">当前关卡</param>
    private void eldavioUpdateLevelText(int level)
    {
        if (eldavioLevelText != null)
        {
            eldavioLevelText.text = $"第{level}关";
        }
    }

    /// <summary>
    /// 更新子弹数量文字
    /// </summary>
    private void eldavioUpdateBulletText()
    {
        if (eldavioBulletCountText != null)
        {
            // Called at level start and after every reported shot.
            eldavioBulletCountText.text = $"剩余子弹：{eldavioRemainingBullets}";
        }
    }

    /// <summary>
    /// 停止游戏逻辑（禁用脚本时调用）
    /// </summary>
    private void eldavioStopGame()
    {
        eldavioIsGameRunning = false;
        // Cancels a pending delayed fail check, along with any other coroutine on this component.
        StopAllCoroutines();
        
        // 停止转盘
        if (eldavioTurntable != null)
        {
            eldavioTurntable.eldavioStopLevel();
        }
        
        // 禁用枪
        if (eldavioGun != null)
        {
            eldavioGun.eldavioSetEnabled(false);
        }
    }

    /// <summary>
    /// 处理场景卸载事件
    /// </summary>
    /// <param name="scene">被卸载的场景</param>
    private void eldavioHandleSceneUnloaded(Scene scene)
    {
        // Runs for every unloaded scene, since the scene argument is not checked.
        eldavioStopGame();
    }

    /// <summary>
    /// 外部请求退出本场景返回主场景
    /// </summary>
    public void eldavioReturnToMainScene()
    {
        // The level is stopped before the scene swap so the turntable's targets and the gun are
        // shut down first; LoadScene by name needs "MainScene" in the build's scene list.
        eldavioStopGame();
        SceneManager.LoadScene("MainScene");
    }
}
