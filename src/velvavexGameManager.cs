using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// 核心游戏管理器
/// 负责游戏流程控制，衔接各个模块
/// </summary>
public class velvavexGameManager : MonoBehaviour
{
    [Header("模块引用")]
    public velvavexVisionTest visionTest;
    public velvavexTrainingLevel trainingLevel;
    public velvavexUIManager uiManager;
    
    [Header("Gabor对引用")]
    public velvavexGaborPair gaborPair0;
    public velvavexGaborPair gaborPair1;
    public velvavexGaborPair gaborPair2;
    
    // 测试结果
    [Header("测试结果")]
    private float testedVisionValue; // 实测视力值(0-1)
    private float testedEHeightMM;   // E视标高度
    
    [Header("Gabor斑尺寸限制")]
    private const float MIN_GABOR_DIAMETER_MM = 10f; // 最小Gabor直径
    private const float MAX_GABOR_DIAMETER_MM = 49f; // 最大Gabor直径
    private const float VISION_THRESHOLD = 1f;       // 视力阈值
    
    void Start()
    {
        // 自动查找模块（如果未手动赋值）
        if (visionTest == null)
            visionTest = FindObjectOfType<velvavexVisionTest>();
        if (trainingLevel == null)
            trainingLevel = FindObjectOfType<velvavexTrainingLevel>();
        if (uiManager == null)
            uiManager = FindObjectOfType<velvavexUIManager>();
    }
    
    void OnDestroy()
    {
        
    }
    
    /// <summary>
    /// 视力测试完成，开始训练
    /// </summary>
    public void StartTraining(velvavexTrainingLevel.Difficulty difficulty)
    {
        // 获取视力测试结果
        if (visionTest != null)
        {
            var result = visionTest.GetTestResult();
            testedVisionValue = result.visionValue;
            testedEHeightMM = result.eHeightMM;
        }
        else
        {
            // 模拟数据（用于测试）
            testedVisionValue = 1.0f;
            testedEHeightMM = 2.9f;
        }
        
        // 根据视力计算Gabor斑尺寸
        float gaborDiameter = CalculateGaborDiameter(testedVisionValue, testedEHeightMM);
        
        // 初始化训练关卡
        if (trainingLevel != null)
        {
            trainingLevel.Initialize(difficulty, gaborDiameter);
            trainingLevel.SetGaborPairs(gaborPair0, gaborPair1, gaborPair2);
            trainingLevel.GenerateNewQuestion();
        }
    }
    
    /// <summary>
    /// 计算Gabor斑尺寸
    /// 公式：d_Gabor = d_max - (Visiontest - 0.1) × (d_max - d_min) / 0.9
    /// 当Visiontest≥1时，d_Gabor = d_min
    /// </summary>
    private float CalculateGaborDiameter(float visionValue, float eHeightMM)
    {
        // 如果视力达到或超过1，使用最小尺寸
        if (visionValue >= VISION_THRESHOLD)
        {
            return MIN_GABOR_DIAMETER_MM;
        }
        
        // 如果视力低于0.1，使用最大尺寸
        if (visionValue < 0.1f)
        {
            return MAX_GABOR_DIAMETER_MM;
        }
        
        // 线性插值计算
        float t = (visionValue - 0.1f) / 0.9f;
        return Mathf.Lerp(MAX_GABOR_DIAMETER_MM, MIN_GABOR_DIAMETER_MM, t);
    }
    
    /// <summary>
    /// 重新开始游戏（返回主菜单或重新测试）
    /// </summary>
    public void RestartGame()
    {
        // 重置UI到主菜单
        if (uiManager != null)
        {
            uiManager.ShowMainMenu();
        }
        
        // 重置训练统计
        if (trainingLevel != null)
        {
            trainingLevel.ResetStats();
        }
    }
    
    /// <summary>
    /// 退出游戏
    /// </summary>
    public void QuitGame()
    {
        Application.Quit();
        
        #if UNITY_EDITOR
        UnityEditor.EditorApplication.isPlaying = false;
        #endif
    }
}
