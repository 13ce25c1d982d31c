using TMPro;
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using DG.Tweening;
#if UNITY_EDITOR
using UnityEditor;
#endif

public class KsUIManager : MonoBehaviour
{
    // UI元素
    [Header("面板")]
    [SerializeField] private GameObject startPanel;
    [SerializeField] private GameObject gamePanel;
    
    [Header("结果反馈")]
    [SerializeField] private GameObject successImage;
    [SerializeField] private GameObject failImage;
    [SerializeField] private float resultDisplayTime = 1.5f;
    
    [Header("动物图标")]
    [SerializeField] private Image leftAnimalIcon;
    [SerializeField] private Image rightAnimalIcon;
    [SerializeField] private Sprite[] animalSprites; // 动物图标精灵数组
    
    [Header("按钮")]
    [SerializeField] private Button startButton;
    [SerializeField] private Button leftAnimalButton;
    [SerializeField] private Button rightAnimalButton;
    
    // 协程计时器，用于停止隐藏结果的协程
    private Coroutine resultDisplayCoroutine;
    
    // 按钮点击防误触计数和冷却
    private bool isProcessingInput = false;
    private float inputCooldown = 0.2f; // 秒
    
    #region Unity生命周期方法
    
    // 在Start中安全初始化UI，而不是在Awake中
    void Start()
    {
        // 验证UI组件引用
        if (!ValidateComponents())
            return;
            
        // 初始化UI状态
        HideResultImages();
        
        // 绑定按钮事件
        SetupButtonEvents();
        
        // 设置按钮动画
        SetupButtonAnimations();
    }
    
    // 添加Android返回键支持
    void Update()
    {
        HandleAndroidBackButton();
    }
    
    // 验证所有必要的UI组件都已设置
    private bool ValidateComponents()
    {
        // panel引用检查
        if (startPanel == null || gamePanel == null)
        {
            Debug.LogError("UI面板未设置，请检查Inspector中的引用设置");
            return false;
        }
        
        // 动物图标引用检查
        if (leftAnimalIcon == null || rightAnimalIcon == null)
        {
            Debug.LogError("动物图标未设置，请检查Inspector中的引用设置");
            return false;
        }
        
        // 动物图标精灵数组检查
        if (animalSprites == null || animalSprites.Length == 0)
        {
            Debug.LogError("动物图标精灵数组为空，请检查Inspector中的设置");
            return false;
        }
        
        // 按钮引用检查
        if (startButton == null || leftAnimalButton == null || rightAnimalButton == null)
        {
            Debug.LogError("按钮未设置，请检查Inspector中的引用设置");
            return false;
        }
        
        return true;
    }
    
    // 隐藏结果图片
    private void HideResultImages()
    {
        if (successImage != null) successImage.SetActive(false);
        if (failImage != null) failImage.SetActive(false);
    }
    
    // 设置按钮事件监听器
    private void SetupButtonEvents()
    {
        // 使用常规方法添加事件监听器
        startButton.onClick.AddListener(OnStartButtonClick);
        leftAnimalButton.onClick.AddListener(OnLeftAnimalButtonClick);
        rightAnimalButton.onClick.AddListener(OnRightAnimalButtonClick);
    }
    
    // 设置按钮动画
    private void SetupButtonAnimations()
    {
        if (KsUIAnimator.Instance != null)
        {
            KsUIAnimator.Instance.SetupButtonAnimation(startButton);
            KsUIAnimator.Instance.SetupButtonAnimation(leftAnimalButton);
            KsUIAnimator.Instance.SetupButtonAnimation(rightAnimalButton);
        }
    }
    
    // 处理Android返回键
    private void HandleAndroidBackButton()
    {
        // 按下返回键时处理
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // 如果当前在游戏界面，则返回主菜单
            if (gamePanel != null && gamePanel.activeSelf)
            {
                ReturnToStartPanel();
                return;
            }
            // 在主菜单界面，退出游戏
            ExitApplication();
        }
    }
    
    // 返回主菜单
    private void ReturnToStartPanel()
    {
        if (KsGameManager.Instance != null)
        {
            KsGameManager.Instance.ExitScene();
        }
        ShowStartPanel(true);
        ShowGamePanel(false);
    }
    
    // 退出游戏
    private void ExitApplication()
    {
        #if UNITY_ANDROID && !UNITY_EDITOR
        Application.Quit();
        #endif
    }
    
    private void OnDestroy()
    {
        // 停止所有协程
        if (resultDisplayCoroutine != null)
        {
            StopCoroutine(resultDisplayCoroutine);
            resultDisplayCoroutine = null;
        }
        
        // 移除按钮事件监听器
        RemoveButtonEvents();
    }
    
    // 移除按钮事件监听器
    private void RemoveButtonEvents()
    {
        if (startButton != null)
            startButton.onClick.RemoveListener(OnStartButtonClick);
            
        if (leftAnimalButton != null)
            leftAnimalButton.onClick.RemoveListener(OnLeftAnimalButtonClick);
            
        if (rightAnimalButton != null)
            rightAnimalButton.onClick.RemoveListener(OnRightAnimalButtonClick);
    }
    
    #endregion
    
    #region UI面板控制
    
    // 显示主界面
    public void ShowStartPanel(bool show)
    {
        if (startPanel != null)
            startPanel.SetActive(show);
    }
    
    // 显示游戏界面
    public void ShowGamePanel(bool show)
    {
        if (gamePanel != null)
            gamePanel.SetActive(show);
    }
    
    #endregion
    
    #region 游戏结果显示
    
    // 显示成功反馈
    public void ShowSuccessImage()
    {
        // 停止之前可能的协程
        if (resultDisplayCoroutine != null)
        {
            StopCoroutine(resultDisplayCoroutine);
        }
        
        // 使用动画管理器进行动画
        if (KsUIAnimator.Instance != null && successImage != null)
        {
            KsUIAnimator.Instance.FadeIn(successImage);
            KsUIAnimator.Instance.StartPulseEffect(successImage.transform, 0.1f, 2f);
        }
        else if (successImage != null)
        {
            successImage.SetActive(true);
        }
        
        if (failImage != null)
        {
            failImage.SetActive(false);
        }
        
        // 启动协程
        resultDisplayCoroutine = StartCoroutine(HideResultImage(resultDisplayTime));
    }
    
    // 显示失败反馈
    public void ShowFailImage()
    {
        // 停止之前可能的协程
        if (resultDisplayCoroutine != null)
        {
            StopCoroutine(resultDisplayCoroutine);
        }
        
        // 使用动画管理器进行动画
        if (KsUIAnimator.Instance != null && failImage != null)
        {
            KsUIAnimator.Instance.FadeIn(failImage);
        }
        else if (failImage != null)
        {
            failImage.SetActive(true);
        }
        
        if (successImage != null)
        {
            successImage.SetActive(false);
        }
        
        // 启动协程
        resultDisplayCoroutine = StartCoroutine(HideResultImage(resultDisplayTime));
    }
    
    // 协程方法：延迟隐藏结果图片
    private IEnumerator HideResultImage(float delay)
    {
        yield return new WaitForSeconds(delay);
        
        if (KsUIAnimator.Instance != null)
        {
            if (successImage != null && successImage.activeSelf)
            {
                KsUIAnimator.Instance.StopPulseEffect(successImage.transform);
                KsUIAnimator.Instance.FadeOut(successImage);
            }
            if (failImage != null && failImage.activeSelf)
                KsUIAnimator.Instance.FadeOut(failImage);
        }
        else
        {
            if (successImage != null) successImage.SetActive(false);
            if (failImage != null) failImage.SetActive(false);
        }
        
        resultDisplayCoroutine = null;
    }
    
    #endregion
    
    #region 动物图标更新
    
    // 更新动物图标
    public void UpdateAnimalIcons(int leftAnimalIndex, int rightAnimalIndex)
    {
        if (leftAnimalIndex >= 0 && leftAnimalIndex < animalSprites.Length && 
            rightAnimalIndex >= 0 && rightAnimalIndex < animalSprites.Length)
        {
            if (leftAnimalIcon != null)
            {
                if (KsUIAnimator.Instance != null)
                {
                    KsUIAnimator.Instance.SwitchIconWithAnimation(leftAnimalIcon, animalSprites[leftAnimalIndex]);
                }
                else
                {
                    leftAnimalIcon.sprite = animalSprites[leftAnimalIndex];
                }
            }
            
            if (rightAnimalIcon != null)
            {
                if (KsUIAnimator.Instance != null)
                {
                    KsUIAnimator.Instance.SwitchIconWithAnimation(rightAnimalIcon, animalSprites[rightAnimalIndex]);
                }
                else
                {
                    rightAnimalIcon.sprite = animalSprites[rightAnimalIndex];
                }
            }
        }
        else
        {
            Debug.LogError($"动物索引超出范围：左侧={leftAnimalIndex}，右侧={rightAnimalIndex}");
        }
    }
    
    #endregion
    
    #region 按钮点击处理
    
    // 带冷却的输入处理
    private IEnumerator ProcessInputWithCooldown(System.Action action)
    {
        isProcessingInput = true;
        
        // 执行按钮操作
        action?.Invoke();
        
        // 等待冷却时间
        yield return new WaitForSeconds(inputCooldown);
        
        isProcessingInput = false;
    }
    
    // 开始按钮点击事件处理
    private void OnStartButtonClick()
    {
        if (isProcessingInput) return;
        
        StartCoroutine(ProcessInputWithCooldown(() => {
            if (KsGameManager.Instance != null)
                KsGameManager.Instance.StartGame();
            else
                Debug.LogError("游戏管理器实例不存在");
        }));
    }
    
    // 左侧动物按钮点击事件处理
    private void OnLeftAnimalButtonClick()
    {
        if (isProcessingInput) return;
        
        StartCoroutine(ProcessInputWithCooldown(() => {
            // 确定点击的是哪个动物
            if (KsGameManager.Instance != null)
            {
                int selectedIndex = System.Array.IndexOf(animalSprites, leftAnimalIcon.sprite);
                KsGameManager.Instance.CheckPlayerChoice(selectedIndex);
            }
            else
            {
                Debug.LogError("游戏管理器实例不存在");
            }
        }));
    }
    
    // 右侧动物按钮点击事件处理
    private void OnRightAnimalButtonClick()
    {
        if (isProcessingInput) return;
        
        StartCoroutine(ProcessInputWithCooldown(() => {
            // 确定点击的是哪个动物
            if (KsGameManager.Instance != null)
            {
                int selectedIndex = System.Array.IndexOf(animalSprites, rightAnimalIcon.sprite);
                KsGameManager.Instance.CheckPlayerChoice(selectedIndex);
            }
            else
            {
                Debug.LogError("游戏管理器实例不存在");
            }
        }));
    }
    
    #endregion
}
