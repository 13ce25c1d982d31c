/*
 * Runs the three-choice training round over three Gabor pairs. Call Initialize, then
 * SetGaborPairs, then GenerateNewQuestion, in that order. Each question rebuilds all three pairs
 * with offsets or noise chosen by difficulty and stores which pair is correct. A click arrives
 * through OnPairSelected, which scores it, shows feedback, updates the stats and schedules the
 * next question one second later. Scoring and feedback share the state kept in correctPairIndex
 * and the two counters.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 训练关卡主控制脚本
/// 包含三难度实现、答题逻辑
/// </summary>
public class velvavexTrainingLevel : MonoBehaviour
{
    /// <summary>
    /// 训练难度
    /// </summary>
    public enum Difficulty
    {
        /// <summary>
        /// The integer values are explicit, although the code here only switches on the names.
        /// </summary>
        Easy = 0,
        Medium = 1,
        Hard = 2
    }
    
    [Header("Gabor对引用")]
    private List<velvavexGaborPair> gaborPairs = new List<velvavexGaborPair>();
    
    [Header("当前设置")]
    private Difficulty currentDifficulty;
    /// <summary>
    /// The diameter is kept so every question rebuilds the pairs at the same size. The offsets and
    /// noise are also scaled from it.
    /// </summary>
    private float gaborDiameterMM; // Gabor斑直径
    /// <summary>
    /// Set by each question generator and read by OnPairSelected and ShowFeedback until the next
    /// question replaces it.
    /// </summary>
    private int correctPairIndex;  // 正确Gabor对的索引
    
    [Header("统计数据")]
    private int totalQuestions;
    private int correctAnswers;
    
    /// <summary>
    /// 初始化训练
    /// </summary>
    public void Initialize(Difficulty difficulty, float diameterMM)
    {
        // Only the settings and counters are reset here. The pairs are set by SetGaborPairs and
        // drawn by GenerateNewQuestion.
        currentDifficulty = difficulty;
        gaborDiameterMM = diameterMM;
        totalQuestions = 0;
        correctAnswers = 0;
    }
    
    /// <summary>
    /// 设置Gabor对
    /// </summary>
    public void SetGaborPairs(velvavexGaborPair pair0, velvavexGaborPair pair1, velvavexGaborPair pair2)
    {
        // The list order becomes the pair index: position i is passed to Initialize as i, and
        // clicks report that index back.
        gaborPairs.Clear();
        gaborPairs.Add(pair0);
        gaborPairs.Add(pair1);
        gaborPairs.Add(pair2);
    }
    
    /// <summary>
    /// 生成新题目
    /// </summary>
    public void GenerateNewQuestion()
    {
        // A question made at once (new-question button, new training) drops the one still pending,
        // so the click guard in OnPairSelected does not hold back answers to it.
        CancelInvoke(nameof(GenerateNewQuestion));

        // 重置所有Gabor对的高亮
        foreach (var pair in gaborPairs)
        {
            if (pair != null)
                pair.ResetHighlight();
        }
        
        // 根据难度生成题目
        switch (currentDifficulty)
        {
            // An unlisted difficulty value matches no case, so the pairs keep their previous
            // layout.
            case Difficulty.Easy:
                GenerateEasyQuestion();
                break;
            case Difficulty.Medium:
                GenerateMediumQuestion();
                break;
            case Difficulty.Hard:
                GenerateHardQuestion();
                break;
        }
        
        // 更新UI
        UpdateUI();
    }
    
    /// <summary>
    /// 简单难度
    /// 一个Gabor对大偏移，两个小偏移
    /// </summary>
    private void GenerateEasyQuestion()
    {
        ResetAllHighlights();
        
        // 随机选择哪个是正确的（大偏移）
        correctPairIndex = Random.Range(0, 3);
        
        // 正确答案的偏移量设为Gabor直径的40%
        float bigOffset = gaborDiameterMM * 0.4f;
        
        for (int i = 0; i < 3; i++)
        {
            if (i == correctPairIndex)
            {
                // 正确的Gabor对，设置偏移
                gaborPairs[i].Initialize(i, gaborDiameterMM, bigOffset);
            }
            else
            {
                // 错误的Gabor对，无偏移
                gaborPairs[i].Initialize(i, gaborDiameterMM, 0f);
            }
        }
    }
    
    /// <summary>
    /// 中等难度
    /// 三个Gabor对各有不同偏移（分级梯度）
    /// </summary>
    private void GenerateMediumQuestion()
    {
        ResetAllHighlights();
        
        // 生成三个不等的偏移量，按比例梯度
        float[] offsetRatios = new float[] { 0.15f, 0.35f, 0.6f }; // 三个梯度级别
        
        // 随机打乱顺序
        List<int> indices = new List<int> { 0, 1, 2 };
        // After the shuffle, indices[i] is the offset level for pair i. With {1,2,0} and 10 mm,
        // the offsets are 3.5, 6 and 1.5 mm, and pair 1 holds level 2, the largest.
        ShuffleList(indices);
        
        // 最大偏移对应最正确
        correctPairIndex = indices.IndexOf(2);
        
        // 分配偏移量
        for (int i = 0; i < 3; i++)
        {
            int levelIndex = indices[i];
            float offset = gaborDiameterMM * offsetRatios[levelIndex];
            gaborPairs[i].Initialize(i, gaborDiameterMM, offset);
        }
    }
    
    /// <summary>
    /// 困难难度
    /// 三个Gabor对都带随机噪声，正确对噪声动态调整
    /// </summary>
    private void GenerateHardQuestion()
    {
        ResetAllHighlights();
        
        // 随机选择正确答案
        correctPairIndex = Random.Range(0, 3);
        
        // 基础噪声值（错误对的噪声）
        float baseNoiseMM = gaborDiameterMM * 0.1f;
        
        // 正确答案的噪声（需要区分）
        float targetNoiseMM = gaborDiameterMM * 0.4f;
        
        for (int i = 0; i < 3; i++)
        {
            // 所有对都有噪声
            gaborPairs[i].Initialize(i, gaborDiameterMM, 0f);
            
            if (i == correctPairIndex)
            {
                gaborPairs[i].ApplyRandomNoise(targetNoiseMM);
            }
            else
            {
                gaborPairs[i].ApplyRandomNoise(baseNoiseMM);
            }
        }
    }
    
    /// <summary>
    /// 打乱列表
    /// </summary>
    private void ShuffleList<T>(List<T> list)
    {
        for (int i = list.Count - 1; i > 0; i--)
        {
            // The int Random.Range excludes its maximum, so i + 1 lets an element stay where it
            // is. This makes a Fisher–Yates shuffle.
            int randomIndex = Random.Range(0, i + 1);
            T temp = list[i];
            list[i] = list[randomIndex];
            list[randomIndex] = temp;
        }
    }
    
    /// <summary>
    /// 用户选择了某个Gabor对
    /// </summary>
    public void OnPairSelected(int selectedIndex)
    {
        // Clicks during the 1 s delay are ignored, so each question is counted once and
        // schedules only one new question.
        if (IsInvoking(nameof(GenerateNewQuestion)))
            return;
        // A question is counted on the first accepted click, whether it is right or wrong.
        totalQuestions++;
        
        bool isCorrect = (selectedIndex == correctPairIndex);
        
        if (isCorrect)
        {
            correctAnswers++;
        }
        
        // 显示反馈
        ShowFeedback(selectedIndex, isCorrect);
        
        // 更新UI
        UpdateUI();
        
        // 1秒后生成新题目
        Invoke(nameof(GenerateNewQuestion), 1f);
    }
    
    /// <summary>
    /// 显示反馈
    /// </summary>
    private void ShowFeedback(int selectedIndex, bool isCorrect)
    {
        // 高亮选中的
        if (gaborPairs[selectedIndex] != null)
        {
            // After a wrong answer, two pairs light up: the chosen one in red and the correct one
            // in green.
            gaborPairs[selectedIndex].SetHighlight(isCorrect);
        }
        
        // 如果错了，高亮正确的
        if (!isCorrect && gaborPairs[correctPairIndex] != null)
        {
            gaborPairs[correctPairIndex].SetHighlight(true);
        }
        
        // 获取UI管理器显示反馈
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            uiManager.ShowTrainingFeedback(isCorrect);
        }
        
        // 播放音效反馈
        var audioFeedback = FindObjectOfType<velvavexAudioFeedback>();
        if (audioFeedback != null)
        {
            if (isCorrect)
            {
                audioFeedback.PlayCorrectSound();
            }
            else
            {
                audioFeedback.PlayIncorrectSound();
            }
        }
    }
    
    /// <summary>
    /// 更新UI
    /// </summary>
    private void UpdateUI()
    {
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            // Accuracy is a percentage, so 3 correct out of 4 gives 75. With no questions it is 0,
            // which avoids a division by zero.
            float accuracy = totalQuestions > 0 ? (float)correctAnswers / totalQuestions * 100f : 0f;
            uiManager.UpdateTrainingStats(currentDifficulty, totalQuestions, accuracy);
        }
    }
    
    /// <summary>
    /// 获取统计信息
    /// </summary>
    public (int total, int correct, float accuracy) GetStats()
    {
        // Uses the same percentage formula as UpdateUI, so the returned value matches what the UI
        // shows.
        float accuracy = totalQuestions > 0 ? (float)correctAnswers / totalQuestions * 100f : 0f;
        return (totalQuestions, correctAnswers, accuracy);
    }
    
    /// <summary>
    /// 重置统计
    /// </summary>
    public void ResetStats()
    {
        totalQuestions = 0;
        correctAnswers = 0;
        // The UI is refreshed at once, so it shows zero questions and 0 accuracy.
        UpdateUI();
    }
    
    /// <summary>
    /// 重置所有高亮
    /// </summary>
    private void ResetAllHighlights()
    {
        // Walks the fixed indexes 0 to 2, so SetGaborPairs must have filled the list before a
        // question is generated.
        for (int i = 0; i < 3; i++)
        {
            if (gaborPairs[i] != null)
            {
                gaborPairs[i].ResetHighlight();
            }
        }
    }
}
