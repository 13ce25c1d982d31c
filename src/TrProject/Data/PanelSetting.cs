/*
 * Serializable per-panel time allowance and scene settings, plus a list wrapper so that a set of
 * them can be deserialized as one object.
 */
using System;
using System.Collections.Generic;

namespace TrProject.Data
{
    /// <summary>
    /// 单个面板设置
    /// </summary>
    [Serializable]
    public class PanelSetting
    {
        public string PanelKey;          // CijijingxiPanel, TuoyizhiPanel等
        public int DailyMinutes;         // 每日时间限制
        public int UsedMinutes;          // 已用时间
        public int RemainingMinutes;     // 剩余时间
        public string SceneMode;         // 场景模式：weekly_random, custom
        public int SceneCount;          // 场景数量
        
        /// <summary>
        /// A panel counts as enabled only when its daily limit is positive.
        /// </summary>
        public bool IsEnabled => DailyMinutes > 0;
        public bool HasRemainingTime => RemainingMinutes > 0;
        /// <summary>
        /// Exact, case-sensitive match; any other mode string, including null, reads as false.
        /// </summary>
        public bool IsWeeklyRandomMode => SceneMode == "weekly_random";
    }
    
    /// <summary>
    /// 面板设置响应列表
    /// </summary>
    [Serializable]
    public class PanelSettingsList
    {
        public List<PanelSetting> settings = new List<PanelSetting>();
    }
}
