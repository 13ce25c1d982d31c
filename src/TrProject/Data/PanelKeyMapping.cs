/*
 * Translates between short panel keys, panel names and training type names using three fixed
 * dictionaries. GetPanelKey is the tolerant entry point. It tries an exact lookup, then a
 * case-insensitive scan of the same table, then substring rules on the lowercased input, and logs
 * a warning when nothing matches. GetPanelName and GetTrainingType are strict lookups by key,
 * while GetPanelKeyByTrainingType searches the training type names by value.
 */
using System.Collections.Generic;
using UnityEngine;

namespace TrProject.Data
{
    /// <summary>
    /// 面板Key与名称的映射工具
    /// 支持多种命名方式：PanelKey、PanelName、PanelKeyName、训练类型名
    /// </summary>
    public static class PanelKeyMapping
    {
        // PanelKey -> 面板名称映射
        private static readonly Dictionary<string, string> KeyToName = new Dictionary<string, string>
        {
            { "jingxiciji", "CijijingxiPanel" },
            { "tuoyizhi", "TuoyizhiPanel" },
            { "tongshishi", "TongshiPanel" },
            { "litishi", "LitiPanel" },
            { "rongheshi", "RonghePanel" },
            { "tiaojie", "TiaojiePanel" },
            { "naoshijue", "NaoshijuePanel" }
        };
        
        // 面板名称/训练类型名 -> PanelKey 映射（反向映射）
        private static readonly Dictionary<string, string> NameToKey = new Dictionary<string, string>
        {
            { "CijijingxiPanel", "jingxiciji" },
            { "jingxiciji", "jingxiciji" },
            { "TuoyizhiPanel", "tuoyizhi" },
            { "tuoyizhi", "tuoyizhi" },
            { "TongshiPanel", "tongshishi" },
            { "tongshihsipanel", "tongshishi" },  // 兼容大小写
            { "tongshishi", "tongshishi" },
            { "tongshi", "tongshishi" },
            { "litishipanel", "litishi" },  // 兼容大小写
            { "LitishiPanel", "litishi" },
            { "litishi", "litishi" },
            { "liti", "litishi" },
            { "RonghePanel", "rongheshi" },
            { "rongheshipanel", "rongheshi" },  // 兼容大小写
            { "rongheshi", "rongheshi" },
            { "ronghe", "rongheshi" },
            { "TiaojiePanel", "tiaojie" },
            { "tiaojie", "tiaojie" },
            { "NaoshijuePanel", "naoshijue" },
            { "naoshijue", "naoshijue" },
            
            // 兼容旧命名
            { "XiePanel", "tiaojie" },
            { "xietongPanel", "naoshijue" }
        };
        
        // 训练类型名称映射
        private static readonly Dictionary<string, string> KeyToTrainingType = new Dictionary<string, string>
        {
            { "jingxiciji", "精细刺激训练" },
            { "tuoyizhi", "脱抑制训练" },
            { "tongshishi", "同时视训练" },
            { "litishi", "立体视训练" },
            { "rongheshi", "融合视训练" },
            { "tiaojie", "调节训练" },
            { "naoshijue", "脑视觉训练" }
        };
        
        /// <summary>
        /// 根据面板Key获取面板名称
        /// </summary>
        public static string GetPanelName(string panelKey)
        {
            // Exact, case-sensitive lookup; a key not in the table yields null rather than
            // throwing.
            return KeyToName.TryGetValue(panelKey, out var name) ? name : null;
        }
        
        /// <summary>
        /// 根据面板名称或训练类型获取PanelKey
        /// 支持：PanelKey、PanelName、训练类型名
        /// </summary>
        public static string GetPanelKey(string panelName)
        {
            // Null or empty input returns null before any dictionary access.
            if (string.IsNullOrEmpty(panelName))
                return null;
            
            // 精确匹配
            if (NameToKey.TryGetValue(panelName, out var key))
                return key;
            
            // 忽略大小写的模糊匹配
            foreach (var kvp in NameToKey)
            {
                // This second pass lets input such as "TIAOJIEPANEL" resolve even though only
                // "TiaojiePanel" is listed; the first matching entry in enumeration order wins.
                if (string.Equals(kvp.Key, panelName, System.StringComparison.OrdinalIgnoreCase))
                    return kvp.Value;
            }
            
            // 包含匹配（去掉"Panel"后缀或包含关键词）
            string lowerName = panelName.ToLower();
            
            // The substring rules are checked in this order and the first hit wins, so a name
            // containing both "liti" and "ronghe" resolves to litishi.
            if (lowerName.Contains("jingxi") || lowerName.Contains("ciji"))
                return "jingxiciji";
            if (lowerName.Contains("tuoyizhi"))
                return "tuoyizhi";
            if (lowerName.Contains("tongshi"))
                return "tongshishi";
            if (lowerName.Contains("liti"))
                return "litishi";
            if (lowerName.Contains("ronghe"))
                return "rongheshi";
            // && binds tighter than ||, so this reads tiaojie OR (xie AND NOT xietong); a name
            // holding "xietong" skips this branch and reaches the naoshijue check below.
            if (lowerName.Contains("tiaojie") || lowerName.Contains("xie") && !lowerName.Contains("xietong"))
                return "tiaojie";
            if (lowerName.Contains("naoshijue") || lowerName.Contains("xietong"))
                return "naoshijue";
            
            // Reached only when no exact, case-insensitive or substring rule matched; the caller
            // receives null.
            Debug.LogWarning($"[PanelKeyMapping] 无法识别的面板名称: {panelName}");
            return null;
        }
        
        /// <summary>
        /// 根据训练类型名称获取PanelKey
        /// </summary>
        public static string GetPanelKeyByTrainingType(string trainingType)
        {
            // Walks the key-to-type table in its listed order. For each entry it first compares
            // the whole name case-insensitively, then checks whether the input contains that name
            // with "训练" removed. Input holding only the core term therefore still maps to its key.
            foreach (var kvp in KeyToTrainingType)
            {
                if (string.Equals(kvp.Value, trainingType, System.StringComparison.OrdinalIgnoreCase))
                    return kvp.Key;
                
                // 模糊匹配
                if (trainingType.Contains(kvp.Value.Replace("训练", "")))
                    return kvp.Key;
            }
            // No entry matched by either test, so the caller gets null.
            return null;
        }
        
        /// <summary>
        /// 根据PanelKey获取训练类型名称
        /// </summary>
        public static string GetTrainingType(string panelKey)
        {
            // Strict key lookup; an unrecognized key returns null.
            return KeyToTrainingType.TryGetValue(panelKey, out var type) ? type : null;
        }
    }
}
