/*
 * Holds one difficulty's settings, serializable so they can be edited in the Inspector: name,
 * level, pattern sprite, grid size and spacing, a random wolf range and the round time.
 */
using System;
using UnityEngine;

/// <summary>
/// 难度配置数据 - 定义每个难度的游戏参数
/// </summary>
[Serializable]
public class yqzdlDifficultyData
{
    [Header("难度基本信息")]
    public string difficultyName;        // 难度名称（如:简单、中等、困难）
    public int difficultyLevel;          // 难度等级
    
    [Header("图案配置")]
    public Sprite patternSprite;         // 图案
    
    [Header("网格配置")]
    public int gridRows = 3;             // 网格行数
    public int gridColumns = 3;          // 网格列数
    public float gridSpacing = 2.5f;     // 网格间距
    
    [Header("狼数量配置（随机范围）")]
    public int minWolfCount = 1;         // 最小狼数量
    public int maxWolfCount = 2;         // 最大狼数量
    
    [Header("游戏时间")]
    public float gameTime = 30f;         // 游戏时间（秒）
    
    // 获取随机狼数量
    public int GetRandomWolfCount()
    {
        // The int form of Random.Range excludes its upper bound, so the +1 makes maxWolfCount
        // reachable: the defaults 1 and 2 give either 1 or 2.
        return UnityEngine.Random.Range(minWolfCount, maxWolfCount + 1);
    }
}
