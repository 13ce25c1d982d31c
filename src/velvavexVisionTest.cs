/*
 * Runs a staircase acuity test with a tumbling E, from the largest letter to the smallest. Each
 * level asks three questions with random directions; two correct answers advance to the next
 * level, and fewer end the test. Each question draws the E into a new point-filtered texture at 20
 * pixels per millimetre and hands it to the UI manager along with the level and question counter.
 * Direction indices arrive from the UI. GetTestResult returns the last level passed, or the first
 * row's values when none was.
 */
using UnityEngine;
using System.Collections.Generic;

public class velvavexVisionTest : MonoBehaviour
{
    /// <summary>
    /// The declaration order fixes the integer values 0–3 that AnswerDirection compares incoming
    /// indices against.
    /// </summary>
    private enum EDirection { Up, Down, Left, Right }
    
    /// <summary>
    /// Each row holds the decimal acuity, the E height in mm and the stroke in mm, with the stroke
    /// about one fifth of the height (29.0 → 5.8). Rows rise in acuity, and currentLevelIndex walks
    /// them in that order.
    /// </summary>
    [Header("视力等级定义")]
    // 视力等级配置：key = 视力等级（小数），(EHeight_mm, 笔画宽度_mm)
    private readonly float[][] visionLevels = new float[][]
    {
        new float[] { 0.1f, 29.0f, 5.8f },
        new float[] { 0.2f, 14.5f, 2.9f },
        new float[] { 0.3f, 9.7f, 1.9f },
        new float[] { 0.5f, 5.8f, 1.2f },
        new float[] { 0.8f, 3.6f, 0.7f },
        new float[] { 1.0f, 2.9f, 0.58f },
        new float[] { 1.2f, 2.4f, 0.48f },
        new float[] { 1.5f, 1.9f, 0.39f }
    };
    
    [Header("像素转换参数")]
    private const float MM_TO_PIXEL = 20.0f; // 1mm = 20 像素
    /// <summary>
    /// With the table as it stands every stroke rounds to at least 8 px, so this floor only matters
    /// if smaller levels are added.
    /// </summary>
    private const int MIN_STROKE_PX = 2;     // 笔画最小像素数
    
    [Header("测试参数")]
    private int currentLevelIndex = 0;
    /// <summary>
    /// Counts answered questions in the current level (0–3) and indexes currentLevelDirections.
    /// </summary>
    private int currentQuestionInLevel = 0;
    private const int QUESTIONS_PER_LEVEL = 3;
    private int correctAnswersInLevel = 0;
    
    // 测试结果
    private float testedVisionValue = 0.1f;
    private float testedEHeight = 29.0f;

    public (float visionValue, float eHeightMM) GetTestResult()
    {
        return (testedVisionValue, testedEHeight);
    }
    
    [Header("E字方向")]
    private EDirection currentEDirection;
    /// <summary>
    /// Refilled at the start of each level with one direction per question.
    /// </summary>
    private List<EDirection> currentLevelDirections = new List<EDirection>();
    
    public void StartTest()
    {
        currentLevelIndex = 0;
        currentQuestionInLevel = 0;
        correctAnswersInLevel = 0;
        
        // The stored result is not reset here; the next finish overwrites it.
        ShowNextQuestion();
    }
    
    private void ShowNextQuestion()
    {
        // 每组题目开始时生成3个随机方向
        if (currentQuestionInLevel == 0)
        {
            // Directions are drawn once per level, when the question counter is back at zero.
            GenerateDirectionsForLevel();
        }
        
        // The directions are independent draws, so a level can repeat one, e.g. Up, Up, Left.
        currentEDirection = currentLevelDirections[currentQuestionInLevel];
        float visionValue = visionLevels[currentLevelIndex][0];
        float heightMM = visionLevels[currentLevelIndex][1];
        float strokeWidthMM = visionLevels[currentLevelIndex][2];
        
        GenerateEOptotype(heightMM, strokeWidthMM, currentEDirection);
        
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            uiManager.UpdateVisionTestInfo(visionValue, currentQuestionInLevel + 1, QUESTIONS_PER_LEVEL);
        }
    }
    
    private void GenerateDirectionsForLevel()
    {
        currentLevelDirections.Clear();
        for (int i = 0; i < QUESTIONS_PER_LEVEL; i++)
        {
            // The integer overload of Random.Range excludes its upper bound, giving values 0–3
            // that map onto the four enum members.
            currentLevelDirections.Add((EDirection)Random.Range(0, 4));
        }
    }
    
    /// <summary>
    /// directionIndex must use the same 0..3 order as EDirection. Answers arriving while the next
    /// question's Invoke is still pending are ignored.
    /// </summary>
    public void AnswerDirection(int directionIndex)
    {
        // Both the 0.5 s in-level delay and the 1 s next-level delay invoke ShowNextQuestion, so a
        // second tap during either pause cannot score the same E twice.
        if (IsInvoking("ShowNextQuestion")) return;
        bool isCorrect = (directionIndex == (int)currentEDirection);
        if (isCorrect)
        {
            correctAnswersInLevel++;
        }
        
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            uiManager.ShowAnswerFeedback(isCorrect);
        }
        
        // 立即进入下一步，不再等待
        currentQuestionInLevel++;
        
        if (currentQuestionInLevel >= QUESTIONS_PER_LEVEL)
        {
            // 本组题目做完，评估是否通过
            EvaluateCurrentLevel();
        }
        else
        {
            // 继续当前组的下一题（反馈信息1秒后消失）
            Invoke("ShowNextQuestion", 0.5f);
        }
    }
    
    private void EvaluateCurrentLevel()
    {
        // The pass mark is 2 of 3. Passing 0.5 and then getting 1 of 3 at 0.8 ends with 0.5 and
        // 5.8 mm.
        if (correctAnswersInLevel >= 2)
        {
            // 本组通过（全对或对2个），更新结果为当前等级
            testedVisionValue = visionLevels[currentLevelIndex][0];
            testedEHeight = visionLevels[currentLevelIndex][1];
            
            if (currentLevelIndex < visionLevels.Length - 1)
            {
                // 进入更高难度的组
                currentLevelIndex++;
                currentQuestionInLevel = 0;
                correctAnswersInLevel = 0;
                // The counters are reset before the delayed call, so ShowNextQuestion regenerates
                // directions for the new level.
                Invoke("ShowNextQuestion", 1.0f);
            }
            else
            {
                // 所有组都通过了！
                FinishTest();
            }
        }
        else
        {
            // 本组不达标 (对 0 或 1 个)
            if (currentLevelIndex > 0)
            {
                // 停留在上一组的最高难度
                testedVisionValue = visionLevels[currentLevelIndex - 1][0];
                testedEHeight = visionLevels[currentLevelIndex - 1][1];
            }
            else
            {
                // 连第一组都没达标，给一个基础保底值（即第一组的值）
                testedVisionValue = 0.1f;
                testedEHeight = 29.0f;
            }
            
            // Failing any level ends the test at once; there is no retry at the same level.
            FinishTest();
        }
    }
    
    private void FinishTest()
    {
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            // FinishTest only reports the result and resets no state, so another run begins with
            // StartTest.
            uiManager.OnVisionTestComplete(testedVisionValue, testedEHeight);
        }
    }
    
    private void GenerateEOptotype(float heightMM, float strokeWidthMM, EDirection direction)
    {
        // The texture side comes straight from the letter height, so it spans the full 5-stroke
        // grid of the E.
        int pixelSize = Mathf.RoundToInt(heightMM * MM_TO_PIXEL);
        int pixelStroke = Mathf.Max(MIN_STROKE_PX, Mathf.RoundToInt(strokeWidthMM * MM_TO_PIXEL));
        
        int textureSize = pixelSize;
        // A new Texture2D is created for each question at width equal to height.
        Texture2D texture = new Texture2D(textureSize, textureSize);
        texture.filterMode = FilterMode.Point; // 关键：像素风过滤
        texture.wrapMode = TextureWrapMode.Clamp;
        
        Color[] pixels = new Color[textureSize * textureSize];
        for (int i = 0; i < pixels.Length; i++)
        {
            pixels[i] = Color.white;
        }
        
        // 根据方向绘制E字
        switch (direction)
        {
            // SetPixels fills from the bottom row up, so y = 0 is the bottom edge. With 580 px and
            // a 116 px stroke, the middle bar covers rows 232–347 and columns 0–347 (3/5), leaving
            // the right side open.
            case EDirection.Right:
                // E 开口向右 (标准E)
                // 竖线(左边) -> 3条横线(上下中) -> 没有右边竖线
                DrawVerticalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawHorizontalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawHorizontalLine(pixels, textureSize, textureSize, (textureSize - pixelStroke) / 2, (textureSize + pixelStroke) / 2, 0, textureSize * 3 / 5);
                DrawHorizontalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize, 0, textureSize);
                break;
                
            // Mirror of Right: the spine sits on the right edge and the middle bar runs from
            // column 232 (2/5) to the edge.
            case EDirection.Left:
                // E 开口向左 (水平翻转)
                // 竖线(右边) -> 3条横线 -> 没有左边竖线
                DrawVerticalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize);
                DrawHorizontalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawHorizontalLine(pixels, textureSize, textureSize, (textureSize - pixelStroke) / 2, (textureSize + pixelStroke) / 2, textureSize * 2 / 5, textureSize);
                DrawHorizontalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize, 0, textureSize);
                break;
                
            // Here the bars are vertical. The middle one rises from the bottom bar to 3/5 of the
            // height, leaving the top open.
            case EDirection.Up:
                // E 开口向上 (逆时针旋转90度)
                // 横线(下边) -> 3条竖线(左右中) -> 没有上边横线
                DrawHorizontalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawVerticalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawVerticalLine(pixels, textureSize, textureSize, (textureSize - pixelStroke) / 2, (textureSize + pixelStroke) / 2, 0, textureSize * 3 / 5);
                DrawVerticalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize);
                break;
                
            // The bottom rows are left clear here: the bar sits on the top rows and the middle
            // stroke hangs from 2/5 of the height up to it.
            case EDirection.Down:
                // E 开口向下 (顺时针旋转90度)
                // 横线(上边) -> 3条竖线 -> 没有下边横线
                DrawHorizontalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize);
                DrawVerticalLine(pixels, textureSize, textureSize, 0, pixelStroke);
                DrawVerticalLine(pixels, textureSize, textureSize, (textureSize - pixelStroke) / 2, (textureSize + pixelStroke) / 2, textureSize * 2 / 5, textureSize);
                DrawVerticalLine(pixels, textureSize, textureSize, textureSize - pixelStroke, textureSize);
                break;
        }
        
        texture.SetPixels(pixels);
        // Apply uploads the pixel array to the GPU; until it runs, the RawImage would not show the
        // new pixels.
        texture.Apply();
        
        var uiManager = FindObjectOfType<velvavexUIManager>();
        if (uiManager != null)
        {
            uiManager.DisplayEOptotype(texture);
        }
    }
    
    // 支持部分绘制的横线
    private void DrawHorizontalLine(Color[] pixels, int width, int height, int startY, int endY, int startX = 0, int endX = -1)
    {
        // An end of −1 means the full width. The loops also stop at width and height, so ranges
        // past the edge are clipped; pixels are stored row-major as y × width + x.
        if (endX == -1) endX = width;
        for (int y = startY; y < endY && y < height; y++)
        {
            for (int x = startX; x < endX && x < width; x++)
            {
                pixels[y * width + x] = Color.black;
            }
        }
    }
    
    // 支持部分绘制的竖线
    private void DrawVerticalLine(Color[] pixels, int width, int height, int startX, int endX, int startY = 0, int endY = -1)
    {
        // Same conventions as DrawHorizontalLine with the axes swapped: −1 means full height, and
        // writes are clipped to the texture.
        if (endY == -1) endY = height;
        for (int x = startX; x < endX && x < width; x++)
        {
            for (int y = startY; y < endY && y < height; y++)
            {
                pixels[y * width + x] = Color.black;
            }
        }
    }
}
