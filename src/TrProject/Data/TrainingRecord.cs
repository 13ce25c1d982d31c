/*
 * Records one training entry, storing its date as a string so it survives JSON serialization and
 * exposing it as a DateTime through a lazily parsed cache.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 训练记录数据类
    /// </summary>
    [Serializable]
    public class TrainingRecord
    {
        // 日期字段 - 使用字符串格式保存，兼容JsonUtility
        public string TrainingDateStr; // yyyy-MM-dd 格式
        
        [NonSerialized]
        private DateTime? _trainingDate; // 缓存解析后的日期
        
        public DateTime TrainingDate 
        { 
            get 
            { 
                // Parses TrainingDateStr once and caches the result. A missing or unparsable
                // string falls back to today's Beijing date, and that fallback is cached too.
                // Later direct edits to TrainingDateStr are therefore not picked up.
                if (!_trainingDate.HasValue)
                {
                    if (DateTime.TryParse(TrainingDateStr, out DateTime parsedDate))
                    {
                        _trainingDate = parsedDate;
                    }
                    else
                    {
                        _trainingDate = Utils.TrTimeUtil.GetBeijingTime().Date;
                    }
                }
                return _trainingDate.Value;
            }
            set 
            { 
                _trainingDate = value;
                // Writes both the cache and the yyyy-MM-dd string so the two stay consistent.
                TrainingDateStr = value.ToString("yyyy-MM-dd");
            }
        }
        
        public string ProjectName;
        public string TrainingType;
        public int Duration;
    }
}
