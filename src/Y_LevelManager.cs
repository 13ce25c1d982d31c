/*
 * Turns a level number into difficulty figures: the number of entering and leaving steps in a
 * round, a speed multiplier, a tier from 1 to 5 and a text summary. The game manager calls
 * GetCurrentLevelMoves on entering Playing. GetLevelDescription combines that method with
 * GetDifficultyLevel.
 */
using UnityEngine;

public class Y_LevelManager : MonoBehaviour
{
    [Header("关卡设置")]
    public int maxLevel = 10; // 游戏总共的关卡数
    
    [Header("难度递增设置")]
    public int initialMoveInCount = 1; // 初始移入人数
    /// <summary>
    /// Defaults to 0, so after clamping a level can have no leaving steps at all.
    /// </summary>
    public int initialMoveOutCount; // 初始移出人数
    public int maxMoveInCount = 5; // 最大移入人数
    public int maxMoveOutCount = 5; // 最大移出人数

    /// <summary>
    /// 获取当前关卡的移动规则
    /// </summary>
    /// <param name="level">当前关卡</param>
    /// <param name="moveInCount">输出：移入人数</param>
    /// <param name="moveOutCount">输出：移出人数</param>
    public void GetCurrentLevelMoves(int level, out int moveInCount, out int moveOutCount)
    {
        // 计算移入人数 (随着关卡增加)
        switch (level)
        {
            case 1: // 第1关特殊处理
                moveInCount = 1;
                moveOutCount = 0;
                break;
                
            case 2: // 第2关特殊处理
                moveInCount = 1;
                moveOutCount = 1;
                break;
                
            case 3: // 第3关特殊处理
                moveInCount = 2;
                moveOutCount = 1;
                break;
                
            default: // 3关之后的逻辑
                // From level 4 on, entering steps are level - 1 and leaving steps are level - 2.
                // Level 4 gives 3 and 2; level 7 gives 6 and 5, which the defaults cap to 5 and 5.
                moveInCount = Mathf.Min(level - 1, maxMoveInCount);
                moveOutCount = Mathf.Min(level - 2, maxMoveOutCount);
                break;
        }
        
        // 确保至少有少量移动
        moveInCount = Mathf.Clamp(moveInCount, initialMoveInCount, maxMoveInCount);
        // The clamp also covers levels below 1, which reach the default branch: level 0 gives -1
        // and -2, which become 1 and 0 with the defaults.
        moveOutCount = Mathf.Clamp(moveOutCount, initialMoveOutCount, maxMoveOutCount);
    }
    
    /// <summary>
    /// 获取当前关卡的速度倍率
    /// </summary>
    /// <param name="level">当前关卡</param>
    /// <returns>速度倍率</returns>
    public float GetSpeedMultiplier(int level)
    {
        // 基础速度倍率为1
        float baseSpeed = 1f;
        
        // 每关增加10%的速度
        float speedIncrease = Mathf.Min((level - 1) * 0.1f, 1f);
        
        // The increase is 0.1 per level above 1: level 5 returns 1.4, and from level 11 on the
        // increase is capped, so the result stays 2.
        return baseSpeed + speedIncrease;
    }
    
    /// <summary>
    /// 获取当前关卡的难度级别
    /// </summary>
    /// <param name="level">当前关卡</param>
    /// <returns>难度级别 (1-5)</returns>
    public int GetDifficultyLevel(int level)
    {
        // Two levels per tier: 1-2, 3-4, 5-6 and 7-8, then everything above 8; level 0 and below
        // fall in tier 1.
        if (level <= 2) return 1; // 简单
        if (level <= 4) return 2; // 中等
        if (level <= 6) return 3; // 较难
        if (level <= 8) return 4; // 困难
        return 5; // 极难
    }
    
    /// <summary>
    /// 获取当前关卡的描述
    /// </summary>
    /// <param name="level">当前关卡</param>
    /// <returns>关卡描述</returns>
    public string GetLevelDescription(int level)
    {
        int moveIn, moveOut;
        GetCurrentLevelMoves(level, out moveIn, out moveOut);
        
        string difficulty = "";
        switch (GetDifficultyLevel(level))
        {
            case 1: difficulty = "简单"; break;
            case 2: difficulty = "中等"; break;
            case 3: difficulty = "较难"; break;
            case 4: difficulty = "困难"; break;
            case 5: difficulty = "极难"; break;
        }
        
        // Two lines: the level with its difficulty word, then the numbers of entering and leaving
        // steps.
        return $"第{level}关 - {difficulty}\n移入: {moveIn}次, 移出: {moveOut}次";
    }
} 
