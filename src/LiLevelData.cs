/*
 * Stores the levels as a serializable list, where each level is a number plus a list of coloured
 * dots with 2D positions, and can refill that list with eleven built-in layouts. GetLevel scans
 * the list for a matching level number and falls back to the first entry, so it returns null only
 * when the list is empty. CreateDefaultLevels clears the list before adding levels 1 to 11 in
 * order, so any levels set up in the inspector are discarded when it runs. In every built-in
 * level, dots come in same-coloured pairs with consecutive ids, odd then even. Only levels 1 to 3
 * set connectToId on any dot.
 */
using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// 关卡数据容器
/// </summary>
public class LiLevelData : MonoBehaviour
{
    /// <summary>
    /// List order matters: GetLevel returns the first entry whose levelNumber matches, so with
    /// duplicate numbers the later entries are never reached, and index 0 is the fallback for
    /// unknown numbers.
    /// </summary>
    [Header("关卡列表")]
    public List<LevelInfo> levels = new List<LevelInfo>();
    
    /// <summary>
    /// A plain serializable record with no behaviour. In the built-in data, both position
    /// coordinates are whole numbers from -4 to 4.
    /// </summary>
    [System.Serializable]
    public class DotData
    {
        /// <summary>
        /// Unique within one level in the built-in data. Numbering starts at 1 and is restarted in
        /// each level, so an id only identifies a dot together with its level.
        /// </summary>
        public int id;
        public Vector2 position;
        public Color color;
        /// <summary>
        /// Refers to another dot by its id, not by its list index. Dots built without this
        /// initializer keep -1, which is why every dot in levels 4 to 11 has no target.
        /// </summary>
        public int connectToId = -1; // -1 表示无连接目标
    }
    
    [System.Serializable]
    public class LevelInfo
    {
        /// <summary>
        /// The key GetLevel matches on. It does not have to equal the list index plus one, although
        /// the built-in data happens to store levels 1 to 11 in that order.
        /// </summary>
        public int levelNumber; // 关卡号
        /// <summary>
        /// This field has no initializer, so a LevelInfo created without setting dots holds a null
        /// list. Every built-in level assigns a new list here.
        /// </summary>
        public List<DotData> dots; // 该关卡的圆点列表
    }
    
    /// <summary>
    /// 获取指定关卡的数据
    /// </summary>
    public LevelInfo GetLevel(int levelNumber)
    {
        // A linear search in list order, so the cost grows with the number of levels. The first
        // match wins.
        foreach (var level in levels)
        {
            if (level.levelNumber == levelNumber)
            {
                // LevelInfo is a class, so the caller receives the stored object itself, and any
                // change it makes to the dots changes this level's data.
                return level;
            }
        }
        
        // 如果找不到指定关卡，返回第一个关卡
        if (levels.Count > 0)
        {
            // Example: with levels 1 to 11 loaded, GetLevel(12) and GetLevel(0) both return level
            // 1 instead of failing, so callers cannot tell from the result alone that the number
            // was missing.
            return levels[0];
        }
        
        // This is reached only when the list is empty. Callers must check for null before reading
        // dots.
        return null;
    }
    
    /// <summary>
    /// 创建默认关卡数据
    /// </summary>
    public void CreateDefaultLevels()
    {
        // Clearing first means repeated calls give the same eleven levels without duplicates. Any
        // levels assigned in the inspector are lost.
        levels.Clear();
        
        // ==================== 关卡1: 2组圆点（简单模式） ====================
        LevelInfo level1 = new LevelInfo
        {
            levelNumber = 1,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level1.dots.Add(new DotData { id = 1, position = new Vector2(-2, 2), color = Color.red, connectToId = 2 });
        // The second dot of each pair gets no connectToId and keeps -1, so the link is stored on
        // the first dot only.
        level1.dots.Add(new DotData { id = 2, position = new Vector2(0, 2), color = Color.red });
        
        // 第二组：蓝色
        level1.dots.Add(new DotData { id = 3, position = new Vector2(-2, -1), color = Color.blue, connectToId = 4 });
        // This blue pair lies on the row y = -1, below the red pair on the row y = 2.
        level1.dots.Add(new DotData { id = 4, position = new Vector2(2, -1), color = Color.blue });
        
        // Level 1 is complete with two pairs, which makes four dots.
        levels.Add(level1);
        
        // ==================== 关卡2: 3组圆点（中等模式） ====================
        LevelInfo level2 = new LevelInfo
        {
            levelNumber = 2,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level2.dots.Add(new DotData { id = 1, position = new Vector2(-2, 2), color = Color.red, connectToId = 2 });
        // This red pair shares the row y = 2 with its x values mirrored, at -2 and 2.
        level2.dots.Add(new DotData { id = 2, position = new Vector2(2, 2), color = Color.red });
        
        // 第二组：绿色
        level2.dots.Add(new DotData { id = 3, position = new Vector2(-2, 0), color = Color.green, connectToId = 4 });
        // The green pair runs from (-2, 0) down to (-3, -3).
        level2.dots.Add(new DotData { id = 4, position = new Vector2(-3, -3), color = Color.green });
        
        // 第三组：蓝色
        level2.dots.Add(new DotData { id = 5, position = new Vector2(3, 0), color = Color.blue, connectToId = 4 });
        // The first blue dot targets id 4, which belongs to a different dot than the other blue
        // dot with id 6. Targets are looked up by id only, and colour is not involved.
        level2.dots.Add(new DotData { id = 6, position = new Vector2(3, -3), color = Color.blue });
        
        // Level 2 is complete with three pairs, which makes six dots.
        levels.Add(level2);
        
        // ==================== 关卡3: 4组圆点（复杂模式） ====================
        LevelInfo level3 = new LevelInfo
        {
            levelNumber = 3,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level3.dots.Add(new DotData { id = 1, position = new Vector2(-2, 4), color = Color.red, connectToId = 2 });
        // The red pair spans most of the height, from y = 4 down to y = -2.
        level3.dots.Add(new DotData { id = 2, position = new Vector2(-1, -2), color = Color.red });
        
        // 第二组：绿色
        level3.dots.Add(new DotData { id = 3, position = new Vector2(-1, -1), color = Color.green, connectToId = 4 });
        // The green pair runs from (-1, -1) up to (2, 3).
        level3.dots.Add(new DotData { id = 4, position = new Vector2(2, 3), color = Color.green });
        
        // 第三组：蓝色
        level3.dots.Add(new DotData { id = 5, position = new Vector2(0, 2), color = Color.blue, connectToId = 6 });
        // The blue pair sits on adjacent diagonal points, at (0, 2) and (1, 1).
        level3.dots.Add(new DotData { id = 6, position = new Vector2(1, 1), color = Color.blue });
        
        // 第四组：黄色
        level3.dots.Add(new DotData { id = 7, position = new Vector2(0, 1), color = Color.yellow, connectToId = 8 });
        // The yellow pair uses ids 7 and 8, following on from the blue pair's 5 and 6.
        level3.dots.Add(new DotData { id = 8, position = new Vector2(2, 0), color = Color.yellow });
        
        // Level 3 is complete with four pairs, which makes eight dots. It is the last level that
        // sets connectToId.
        levels.Add(level3);
        
        // ==================== 关卡4: 4组圆点（大师模式） ====================
        LevelInfo level4 = new LevelInfo
        {
            levelNumber = 4,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level4.dots.Add(new DotData { id = 1, position = new Vector2(-3, -4), color = Color.red });
        // From this level on, no dot sets connectToId, so every dot here keeps the default of -1.
        level4.dots.Add(new DotData { id = 2, position = new Vector2(1, 4), color = Color.red });
        
        // 第二组：绿色
        level4.dots.Add(new DotData { id = 3, position = new Vector2(-2, -4), color = Color.green });
        // Like the red pair, the green pair runs from the bottom row y = -4 to the top row y = 4,
        // one column further right.
        level4.dots.Add(new DotData { id = 4, position = new Vector2(2, 4), color = Color.green });
        
        // 第三组：蓝色
        level4.dots.Add(new DotData { id = 5, position = new Vector2(-1, -4), color = Color.blue });
        // The blue pair starts on the bottom row and ends at (-1, 0).
        level4.dots.Add(new DotData { id = 6, position = new Vector2(-1, 0), color = Color.blue });
        
        // 第四组：黄色
        level4.dots.Add(new DotData { id = 7, position = new Vector2(-1, -1), color = Color.yellow });
        // The yellow pair uses ids 7 and 8.
        level4.dots.Add(new DotData { id = 8, position = new Vector2(0, 2), color = Color.yellow });
        
        // Level 4 is complete with four pairs, which makes eight dots.
        levels.Add(level4);
        
        // ==================== 关卡5: 5组圆点（挑战模式） ====================
        LevelInfo level5 = new LevelInfo
        {
            levelNumber = 5,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level5.dots.Add(new DotData { id = 1, position = new Vector2(-3, 4), color = Color.red });
        // The red pair runs from (-3, 4) to (1, 0).
        level5.dots.Add(new DotData { id = 2, position = new Vector2(1, 0), color = Color.red });
        
        // 第二组：绿色
        level5.dots.Add(new DotData { id = 3, position = new Vector2(0, 2), color = Color.green });
        // The green pair runs from (0, 2) to (3, 4).
        level5.dots.Add(new DotData { id = 4, position = new Vector2(3, 4), color = Color.green });
        
        // 第三组：蓝色
        level5.dots.Add(new DotData { id = 5, position = new Vector2(2, 3), color = Color.blue });
        // The blue pair sits on vertically adjacent points, at (2, 3) and (2, 2).
        level5.dots.Add(new DotData { id = 6, position = new Vector2(2, 2), color = Color.blue });
        
        // 第四组：黄色
        level5.dots.Add(new DotData { id = 7, position = new Vector2(-3, -3), color = Color.yellow });
        // The yellow pair uses ids 7 and 8.
        level5.dots.Add(new DotData { id = 8, position = new Vector2(-1, -2), color = Color.yellow });
        
        // 第五组：青色（新增）
        level5.dots.Add(new DotData { id = 9, position = new Vector2(-2, 3), color = Color.cyan });
        // The cyan pair adds ids 9 and 10, which brings the dot count to ten.
        level5.dots.Add(new DotData { id = 10, position = new Vector2(3, 3), color = Color.cyan });
        
        // Level 5 is complete with five pairs.
        levels.Add(level5);
        
        // ==================== 关卡6: 5组圆点（大师挑战） ====================
        LevelInfo level6 = new LevelInfo
        {
            levelNumber = 6,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level6.dots.Add(new DotData { id = 1, position = new Vector2(-1, 4), color = Color.red });
        // The red pair runs from (-1, 4) to (3, -3).
        level6.dots.Add(new DotData { id = 2, position = new Vector2(3, -3), color = Color.red });
        
        // 第二组：绿色
        level6.dots.Add(new DotData { id = 3, position = new Vector2(2, 4), color = Color.green });
        // The green pair runs from (2, 4) to (1, 1).
        level6.dots.Add(new DotData { id = 4, position = new Vector2(1, 1), color = Color.green });
        
        // 第三组：蓝色
        level6.dots.Add(new DotData { id = 5, position = new Vector2(-1, 2), color = Color.blue });
        // The blue pair shares the row y = 2, at x = -1 and x = 2.
        level6.dots.Add(new DotData { id = 6, position = new Vector2(2, 2), color = Color.blue });
        
        // 第四组：黄色
        level6.dots.Add(new DotData { id = 7, position = new Vector2(-3, 3), color = Color.yellow });
        // The yellow pair shares the column x = -3, at y = 3 and y = -3.
        level6.dots.Add(new DotData { id = 8, position = new Vector2(-3, -3), color = Color.yellow });
        
        // 第五组：青色（新增）
        level6.dots.Add(new DotData { id = 9, position = new Vector2(-3, 2), color = Color.cyan });
        // The cyan pair uses ids 9 and 10.
        level6.dots.Add(new DotData { id = 10, position = new Vector2(-1, 3), color = Color.cyan });
        
        // Level 6 is complete with five pairs, which makes ten dots.
        levels.Add(level6);
        
        // ==================== 关卡7: 7组圆点（超级挑战） ====================
        LevelInfo level7 = new LevelInfo
        {
            levelNumber = 7,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level7.dots.Add(new DotData { id = 1, position = new Vector2(-4, 4), color = Color.red });
        // The red pair stretches between opposite corners, from (-4, 4) to (3, -3).
        level7.dots.Add(new DotData { id = 2, position = new Vector2(3, -3), color = Color.red });
        
        // 第二组：绿色
        level7.dots.Add(new DotData { id = 3, position = new Vector2(-3, 2), color = Color.green });
        // The green pair shares the column x = -3.
        level7.dots.Add(new DotData { id = 4, position = new Vector2(-3, -3), color = Color.green });
        
        // 第三组：蓝色
        level7.dots.Add(new DotData { id = 5, position = new Vector2(-2, -3), color = Color.blue });
        // The blue pair runs from (-2, -3) to (-1, 0).
        level7.dots.Add(new DotData { id = 6, position = new Vector2(-1, 0), color = Color.blue });
        
        // 第四组：黄色
        level7.dots.Add(new DotData { id = 7, position = new Vector2(0, 4), color = Color.yellow });
        // The yellow pair runs from (0, 4) to (-2, 1).
        level7.dots.Add(new DotData { id = 8, position = new Vector2(-2, 1), color = Color.yellow });
        
        // 第五组：青色（新增）
        level7.dots.Add(new DotData { id = 9, position = new Vector2(4, 4), color = Color.cyan });
        // The cyan pair shares the column x = 4.
        level7.dots.Add(new DotData { id = 10, position = new Vector2(4, 0), color = Color.cyan });
        
        // 第六组：品红色
        level7.dots.Add(new DotData { id = 11, position = new Vector2(1, 3), color = new Color(1f, 0f, 1f) });
        // No named Color constant is used here, so this colour is built directly from its red,
        // green and blue components.
        level7.dots.Add(new DotData { id = 12, position = new Vector2(3, -2), color = new Color(1f, 0f, 1f) });
        
        // 第七组：白色
        level7.dots.Add(new DotData { id = 13, position = new Vector2(1, 2), color = new Color(1f, 1f, 1f) });
        // The components (1, 1, 1) give the same value as Color.white.
        level7.dots.Add(new DotData { id = 14, position = new Vector2(0, 2), color = new Color(1f, 1f, 1f) });
        
        // Level 7 is complete with seven pairs, which makes fourteen dots, the most of any
        // built-in level.
        levels.Add(level7);
        
        // ==================== 关卡8: 6组圆点（极限挑战） ====================
        LevelInfo level8 = new LevelInfo
        {
            levelNumber = 8,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level8.dots.Add(new DotData { id = 1, position = new Vector2(-3, 4), color = Color.red });
        // The red pair runs from (-3, 4) to (-2, -1).
        level8.dots.Add(new DotData { id = 2, position = new Vector2(-2, -1), color = Color.red });
        
        // 第二组：绿色
        level8.dots.Add(new DotData { id = 3, position = new Vector2(-3, 3), color = Color.green });
        // The green pair runs from (-3, 3) to (0, 1).
        level8.dots.Add(new DotData { id = 4, position = new Vector2(0, 1), color = Color.green });
        
        // 第三组：蓝色
        level8.dots.Add(new DotData { id = 5, position = new Vector2(-3, 2), color = Color.blue });
        // The blue pair runs from (-3, 2) to (-1, 3).
        level8.dots.Add(new DotData { id = 6, position = new Vector2(-1, 3), color = Color.blue });
        
        // 第四组：黄色
        level8.dots.Add(new DotData { id = 7, position = new Vector2(-4, -2), color = Color.yellow });
        // The yellow pair runs from (-4, -2) to (2, 2).
        level8.dots.Add(new DotData { id = 8, position = new Vector2(2, 2), color = Color.yellow });
        
        // 第五组：青色（新增）
        level8.dots.Add(new DotData { id = 9, position = new Vector2(-2, -2), color = Color.cyan });
        // The cyan pair uses ids 9 and 10.
        level8.dots.Add(new DotData { id = 10, position = new Vector2(2, 1), color = Color.cyan });
        
        // 第六组：品红色（新增）
        level8.dots.Add(new DotData { id = 11, position = new Vector2(-2, 4), color = new Color(1f, 0f, 1f) });
        // The magenta pair uses the same component-built colour as in level 7.
        level8.dots.Add(new DotData { id = 12, position = new Vector2(2, 3), color = new Color(1f, 0f, 1f) });
        
        // Level 8 is complete with six pairs, which makes twelve dots.
        levels.Add(level8);
        
        // ==================== 关卡9: 6组圆点（专家模式） ====================
        LevelInfo level9 = new LevelInfo
        {
            levelNumber = 9,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level9.dots.Add(new DotData { id = 1, position = new Vector2(-3, 4), color = Color.red });
        // The red pair shares the column x = -3, running from the top row to the bottom row.
        level9.dots.Add(new DotData { id = 2, position = new Vector2(-3, -4), color = Color.red });
        
        // 第二组：绿色
        level9.dots.Add(new DotData { id = 3, position = new Vector2(-2, 2), color = Color.green });
        // The green pair runs from (-2, 2) to (-1, -4).
        level9.dots.Add(new DotData { id = 4, position = new Vector2(-1, -4), color = Color.green });
        
        // 第三组：蓝色
        level9.dots.Add(new DotData { id = 5, position = new Vector2(-1, 4), color = Color.blue });
        // The blue pair runs from (-1, 4) to (3, -4).
        level9.dots.Add(new DotData { id = 6, position = new Vector2(3, -4), color = Color.blue });
        
        // 第四组：黄色
        level9.dots.Add(new DotData { id = 7, position = new Vector2(0, 4), color = Color.yellow });
        // The yellow pair shares the column x = 0.
        level9.dots.Add(new DotData { id = 8, position = new Vector2(0, -2), color = Color.yellow });
        
        // 第五组：青色
        level9.dots.Add(new DotData { id = 9, position = new Vector2(1, 1), color = Color.cyan });
        // The cyan pair runs from (1, 1) to (3, 3).
        level9.dots.Add(new DotData { id = 10, position = new Vector2(3, 3), color = Color.cyan });
        
        // 第六组：品红色
        level9.dots.Add(new DotData { id = 11, position = new Vector2(1, 4), color = new Color(1f, 0f, 1f) });
        // The magenta pair uses ids 11 and 12.
        level9.dots.Add(new DotData { id = 12, position = new Vector2(3, 2), color = new Color(1f, 0f, 1f) });
        
        // Level 9 is complete with six pairs, which makes twelve dots.
        levels.Add(level9);
        
        // ==================== 关卡10: 5组圆点（大师挑战版） ====================
        LevelInfo level10 = new LevelInfo
        {
            levelNumber = 10,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level10.dots.Add(new DotData { id = 1, position = new Vector2(-4, 4), color = Color.red });
        // The first dot of every pair in this level sits on the top row y = 4, with the two dots
        // of each pair mirrored around x = 0.
        level10.dots.Add(new DotData { id = 2, position = new Vector2(4, 4), color = Color.red });
        
        // 第二组：绿色
        level10.dots.Add(new DotData { id = 3, position = new Vector2(-3, 4), color = Color.green });
        // The green pair is mirrored at x = -3 and x = 3.
        level10.dots.Add(new DotData { id = 4, position = new Vector2(3, 4), color = Color.green });
        
        // 第三组：蓝色
        level10.dots.Add(new DotData { id = 5, position = new Vector2(-2, 4), color = Color.blue });
        // The blue pair is mirrored at x = -2 and x = 2.
        level10.dots.Add(new DotData { id = 6, position = new Vector2(2, 4), color = Color.blue });
        
        // 第四组：黄色
        level10.dots.Add(new DotData { id = 7, position = new Vector2(-1, 4), color = Color.yellow });
        // The yellow pair is mirrored at x = -1 and x = 1.
        level10.dots.Add(new DotData { id = 8, position = new Vector2(1, 4), color = Color.yellow });
        
        // 第五组：青色
        level10.dots.Add(new DotData { id = 9, position = new Vector2(0, 4), color = Color.cyan });
        // This is the only dot in level 10 that is not on the top row. It sits directly below its
        // partner at (0, 4).
        level10.dots.Add(new DotData { id = 10, position = new Vector2(0, 1), color = Color.cyan });
        
        // Level 10 is complete with five pairs, which makes ten dots.
        levels.Add(level10);
        
        // ==================== 关卡11: 6组圆点（传奇挑战） ====================
        LevelInfo level11 = new LevelInfo
        {
            levelNumber = 11,
            dots = new List<DotData>()
        };
        
        // 第一组：红色
        level11.dots.Add(new DotData { id = 1, position = new Vector2(-3, 4), color = Color.red });
        // Level 11 uses the same positions, colours and ids as level 9, pair for pair.
        level11.dots.Add(new DotData { id = 2, position = new Vector2(-3, -4), color = Color.red });
        
        // 第二组：绿色
        level11.dots.Add(new DotData { id = 3, position = new Vector2(-2, 2), color = Color.green });
        // The green pair matches level 9's green pair.
        level11.dots.Add(new DotData { id = 4, position = new Vector2(-1, -4), color = Color.green });
        
        // 第三组：蓝色
        level11.dots.Add(new DotData { id = 5, position = new Vector2(-1, 4), color = Color.blue });
        // The blue pair runs from (-1, 4) to (3, -4).
        level11.dots.Add(new DotData { id = 6, position = new Vector2(3, -4), color = Color.blue });
        
        // 第四组：黄色
        level11.dots.Add(new DotData { id = 7, position = new Vector2(0, 4), color = Color.yellow });
        // The yellow pair shares the column x = 0.
        level11.dots.Add(new DotData { id = 8, position = new Vector2(0, -2), color = Color.yellow });
        
        // 第五组：青色
        level11.dots.Add(new DotData { id = 9, position = new Vector2(1, 1), color = Color.cyan });
        // The cyan pair uses ids 9 and 10.
        level11.dots.Add(new DotData { id = 10, position = new Vector2(3, 3), color = Color.cyan });
        
        // 第六组：品红色
        level11.dots.Add(new DotData { id = 11, position = new Vector2(1, 4), color = new Color(1f, 0f, 1f) });
        // The magenta pair uses ids 11 and 12.
        level11.dots.Add(new DotData { id = 12, position = new Vector2(3, 2), color = new Color(1f, 0f, 1f) });
        
        // Level 11 is complete, which ends the built-in set at eleven levels.
        levels.Add(level11);
    }
}
