/*
 * Serializes to a JSON object with a single records array; the list starts empty rather than null.
 */
using System;
using System.Collections.Generic;

namespace TrProject.Data
{
    /// <summary>
    /// 训练记录列表（JsonUtility 只能序列化对象，列表需包一层）
    /// </summary>
    [Serializable]
    public class TrainingRecordList
    {
        public List<TrainingRecord> records = new List<TrainingRecord>();
    }
}
