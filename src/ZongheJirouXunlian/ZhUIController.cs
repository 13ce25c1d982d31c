/*
 * Switches among a start panel, a game panel and a rest panel, and writes the countdown text for
 * the game and rest timers. Start binds the start button to StartGameAction, which starts the game
 * through ZhGameManager. When all three panels are assigned, Start also shows only the start
 * panel. Each Show method activates one panel and hides the other two. The timer methods show
 * whole seconds rounded up and color the text by the time left. Destroying the controller removes
 * the button's code-added listeners and hides every panel.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using DG.Tweening;

namespace ZongheJirouXunlian
{
    /// <summary>
    /// UI控制器 - 控制左右方案的UI显示
    /// </summary>
    public class ZhUIController : MonoBehaviour
    {
        [Header("面板引用")]
        [SerializeField] private GameObject startPanel;
        [SerializeField] private GameObject gamePanel;
        [SerializeField] private GameObject restPanel;
        
        [Header("开始面板UI")]
        [SerializeField] private Button startButton;
        
        [Header("游戏面板UI")]
        [SerializeField] private TextMeshProUGUI timerText;
        
        [Header("休息面板UI")]
        [SerializeField] private TextMeshProUGUI restTimerText;
        [SerializeField] private TextMeshProUGUI restTipText;
        
        [Header("UI设置")]
        [SerializeField] private Color normalColor = Color.black;
        [SerializeField] private Color warningColor = Color.yellow;
        [SerializeField] private Color dangerColor = Color.red;
        
        private void Start()
        {
            InitializeUI();
        }
        
        private void Update()
        {
            HandleAndroidBackButton();
        }
        
        /// <summary>
        /// 初始化UI
        /// </summary>
        private void InitializeUI()
        {
            // 使用与其他脚本相同的绑定方式
            if (startButton != null)
            {
                // The listener is added at runtime, and CleanupForSceneExit removes it again.
                startButton.onClick.AddListener(OnStartButtonClick);
            }
            else
            {
                Debug.LogError("ZhUIController: startButton 为 null，无法绑定点击事件！");
            }
            
            // 初始化提示文本
            if (restTipText != null)
            {
                restTipText.text = "距离下次训练：";
            }
            
            // 验证关键引用
            ValidatePanels();
        }
        
        /// <summary>
        /// 验证面板引用
        /// </summary>
        private void ValidatePanels()
        {
            if (startPanel == null)
            {
                Debug.LogError("ZhUIController: startPanel 未设置！请在Inspector中设置开始面板引用");
            }
            if (gamePanel == null)
            {
                Debug.LogError("ZhUIController: gamePanel 未设置！请在Inspector中设置游戏面板引用");
            }
            if (restPanel == null)
            {
                Debug.LogError("ZhUIController: restPanel 未设置！请在Inspector中设置休息面板引用");
            }
            
            // 确保初始状态正确
            if (startPanel != null && gamePanel != null && restPanel != null)
            {
                startPanel.SetActive(true);
                gamePanel.SetActive(false);
                restPanel.SetActive(false);
            }
        }
        
        
        /// <summary>
        /// 开始按钮点击事件
        /// </summary>
        private void OnStartButtonClick()
        {
            StartGameAction();
        }

        /// <summary>
        /// 开始游戏动作 - 直接开始游戏
        /// </summary>
        public void StartGameAction()
        {
            // 使用ZhGameManager的单例实例
            if (ZhGameManager.Instance != null)
            {
                // Instance is tried first and the scene search is the fallback. If neither finds a
                // manager, the click does nothing.
                ZhGameManager.Instance.StartGame();
            }
            else
            {
                // 如果单例实例不存在，尝试通过FindObjectOfType查找
                ZhGameManager gameManager = FindObjectOfType<ZhGameManager>();
                if (gameManager != null)
                {
                    gameManager.StartGame();
                }
            }
        }


        // ===== 面板控制方法 =====
        
        /// <summary>
        /// 显示开始面板
        /// </summary>
        public void ShowStartPanel()
        {
            SetPanelActive(startPanel, true);
            SetPanelActive(gamePanel, false);
            SetPanelActive(restPanel, false);
            
            // 确保按钮可以点击
            if (startButton != null)
            {
                // Making the button interactable here lets it be clicked again after a return to
                // the start panel, whatever disabled it earlier.
                startButton.interactable = true;
            }
            else
            {
                Debug.LogError("ZhUIController: startButton 为 null！");
            }
        }
        
        /// <summary>
        /// 显示游戏面板
        /// </summary>
        public void ShowGamePanel()
        {
            SetPanelActive(startPanel, false);
            SetPanelActive(gamePanel, true);
            SetPanelActive(restPanel, false);
        }
        
        /// <summary>
        /// 显示休息面板（用于休息倒计时）
        /// </summary>
        public void ShowRestPanel()
        {
            SetPanelActive(startPanel, false);
            SetPanelActive(gamePanel, false);
            SetPanelActive(restPanel, true);
        }

        
        
        /// <summary>
        /// 设置面板激活状态
        /// </summary>
        /// <param name="panel">面板GameObject</param>
        /// <param name="active">是否激活</param>
        private void SetPanelActive(GameObject panel, bool active)
        {
            // The null check lets the Show methods run with any panel unassigned.
            if (panel != null)
            {
                panel.SetActive(active);
            }
        }
        
        /// <summary>
        /// 更新游戏倒计时显示
        /// </summary>
        /// <param name="timeRemaining">剩余时间</param>
        /// <param name="timerLabel">计时器标签</param>
        public void UpdateGameTimer(float timeRemaining, string timerLabel)
        {
            // 更新游戏面板倒计时
            if (timerText != null)
            {
                // Rounding up means 5.3 s remaining shows 6s in the warning color, while 4.2 s
                // shows 5s in the danger color.
                int seconds = Mathf.CeilToInt(timeRemaining);
                timerText.text = $"{seconds}s";
                
                // 根据剩余时间改变文本颜色
                UpdateTimerColor(timerText, timeRemaining);
            }
        }
        
        /// <summary>
        /// 更新休息倒计时显示
        /// </summary>
        /// <param name="timeRemaining">剩余时间</param>
        /// <param name="timerLabel">计时器标签</param>
        public void UpdateRestTimer(float timeRemaining, string timerLabel)
        {
            // 更新休息面板倒计时
            if (restTimerText != null)
            {
                int seconds = Mathf.CeilToInt(timeRemaining);
                restTimerText.text = $"{seconds}s";
                
                // 根据剩余时间改变文本颜色
                UpdateTimerColor(restTimerText, timeRemaining);
            }
        }
        
        /// <summary>
        /// 根据剩余时间更新计时器颜色
        /// </summary>
        /// <param name="textComponent">文本组件</param>
        /// <param name="timeRemaining">剩余时间</param>
        private void UpdateTimerColor(TextMeshProUGUI textComponent, float timeRemaining)
        {
            if (textComponent == null) return;
            
            // The smallest threshold is checked first, so exactly 5 s gets the danger color and
            // exactly 10 s gets the warning color.
            if (timeRemaining <= 5f)
            {
                textComponent.color = dangerColor;
            }
            else if (timeRemaining <= 10f)
            {
                textComponent.color = warningColor;
            }
            else
            {
                textComponent.color = normalColor;
            }
        }

        // ===== 复位方法 =====
        
        /// <summary>
        /// 重置UI到初始状态
        /// </summary>
        public void ResetUI()
        {
            ShowStartPanel();
            // The fixed texts 60s and 30s are written without reading any timer.
            if (timerText != null) timerText.text = "60s";
            if (restTimerText != null) restTimerText.text = "30s";
            if (timerText != null) timerText.color = normalColor;
            if (restTimerText != null) restTimerText.color = normalColor;
        }

        private void HandleAndroidBackButton()
        {
        }

        // ===== 场景退出清理方法 =====
        
        /// <summary>
        /// 场景退出时清理UI
        /// </summary>
        public void CleanupForSceneExit()
        {
            // 移除按钮事件监听器
            if (startButton != null)
            {
                // RemoveAllListeners removes only listeners added from code, such as the one from
                // InitializeUI; listeners assigned in the Inspector stay.
                startButton.onClick.RemoveAllListeners();
            }
            
            // 隐藏所有面板
            SetPanelActive(startPanel, false);
            SetPanelActive(gamePanel, false);
            SetPanelActive(restPanel, false);
        }
        
        /// <summary>
        /// 对象销毁时清理
        /// </summary>
        private void OnDestroy()
        {
            // Also hides all panels whenever this object is destroyed, including when its scene
            // unloads.
            CleanupForSceneExit();
        }
    }
}
