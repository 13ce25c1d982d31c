/*
 * Carries a player's level and experience as serialized lowercase fields and exposes them through
 * property aliases. Display text and level-up state are derived from the level and the experience
 * still required.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 成长值相关数据
    /// </summary>
    [Serializable]
    public class GrowthData
    {
        /// <summary>
        /// Serialized backing fields; CurrentLevel and Experience below are aliases that read and
        /// write these same values.
        /// </summary>
        public int level;
        public int experience;
        /// <summary>
        /// Experience still needed for the next level; zero or less counts as ready in CanLevelUp
        /// and ProgressPercent.
        /// </summary>
        public int RequiredExp;
        
        // 属性别名
        public int CurrentLevel 
        { 
            get { return level; }
            set { level = value; }
        }
        
        public int Experience 
        { 
            get { return experience; }
            set { experience = value; }
        }
        
        // 扩展属性
        public string LevelName
        {
            get
            {
                // Levels 1 through 10 each map to a fixed display name; any other value, including
                // 0 or 11, gets the fallback name.
                switch (level)
                {
                    case 1: return "纯净之蛋";
                    case 2: return "希望裂痕";
                    case 3: return "生命萌动";
                    case 4: return "破壳新生";
                    case 5: return "自由遨游";
                    case 6: return "茁壮成长";
                    case 7: return "智慧之鲸";
                    case 8: return "梦幻装饰";
                    case 9: return "传说之鲸";
                    case 10: return "护目神鲸";
                    default: return "未知等级";
                }
            }
        }
        
        // 等级描述
        public string LevelDescription
        {
            get
            {
                switch (level)
                {
                    case 1: return "感受你的温暖关怀，正在积蓄成长的力量";
                    case 2: return "因为你的努力而显现希望之光，即将迎来改变";
                    case 3: return "在你的陪伴下充满活力，准备与你第一次见面";
                    case 4: return "感谢你的坚持，我们终于见面了！";
                    case 5: return "跟随你在知识海洋中自由遨游，快乐成长";
                    case 6: return "在你的悉心照顾下茁壮成长，越来越强大";
                    case 7: return "因为你的教导而获得智慧，闪闪发光";
                    case 8: return "你的关爱化作美丽装饰，成为最特别的存在";
                    case 9: return "我们一起创造传说，金光见证友谊";
                    case 10: return "感谢你的坚持，现在我们一起守护光明";
                    default: return "与你一起探索未知的成长奥秘";
                }
            }
        }
        
        /// <summary>
        /// Uses a literal 10 as the ceiling rather than reading GameConfig.MaxLevel, so the two
        /// must be kept in step by hand.
        /// </summary>
        public bool CanLevelUp => level < 10 && RequiredExp <= 0;
        /// <summary>
        /// Only ever 0 or 100: level 10 and above reports 100, otherwise it is 100 when RequiredExp
        /// is zero or less and 0 while any experience is still required.
        /// </summary>
        public float ProgressPercent => level >= 10 ? 100f : (RequiredExp > 0 ? 0f : 100f);
    }
}
