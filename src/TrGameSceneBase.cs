/*
 * Base behaviour for training scenes. On Start it wires the return button and, one frame later,
 * warns if the training manager has no current training type. Each frame it adds elapsed time to a
 * minutes:seconds label and treats Escape like the return button. Returning ends training for the
 * active scene's name and then always loads MainScene, even when no manager exists. Subclasses
 * overriding the virtual methods should call the base versions to keep this behaviour.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;

public class TrGameSceneBase : MonoBehaviour
{
    [Header("Basic UI")]
    [SerializeField] private Button returnButton;
    [SerializeField] private Text timerText;
    
    // 计时相关
    private float gameTime = 0f;
    
    protected virtual void Start()
    {
        // 绑定返回按钮
        if (returnButton != null)
        {
            returnButton.onClick.AddListener(OnReturnClick);
        }
        
        // 检查训练是否已开始
        StartCoroutine(EnsureTrainingStarted());
    }
    
    private System.Collections.IEnumerator EnsureTrainingStarted()
    {
        // Waits one frame so the manager check runs after this frame's Start calls rather than
        // during this one.
        yield return null;

        if (TrTrainingManager.Instance != null)
        {
            // 没有当前训练类型时警告
            if (TrTrainingManager.Instance.CurrentTrainingType == null)
            {
                Debug.LogWarning($"[TrGameSceneBase] 检测到可能的训练丢失，场景: {SceneManager.GetActiveScene().name}");
            }
        }
    }
    
    protected virtual void Update()
    {
        // 更新计时
        gameTime += Time.deltaTime;
        
        // 更新计时器显示
        if (timerText != null)
        {
            // Minutes are not capped at 59. For example, 125.7 seconds shows as 02:05 and 3600
            // seconds as 60:00.
            int minutes = (int)(gameTime / 60);
            int seconds = (int)(gameTime % 60);
            timerText.text = string.Format("训练时间：{0:00}:{1:00}", minutes, seconds);
        }
        
        // 按下返回键时退出训练
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            OnReturnClick();
        }
    }
    
    protected virtual void OnReturnClick()
    {
        // 结束训练
        if (TrTrainingManager.Instance != null)
        {
            string sceneName = UnityEngine.SceneManagement.SceneManager.GetActiveScene().name;
            Debug.Log($"结束训练 - 场景: {sceneName}");
            // The active scene's name identifies which training is being ended.
            TrTrainingManager.Instance.EndTraining(sceneName);
        }
        else
        {
            Debug.LogError("训练管理器未初始化");
        }
        
        // 返回主场景
        UnityEngine.SceneManagement.SceneManager.LoadScene("MainScene");
    }
} 
