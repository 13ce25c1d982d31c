/*
 * One sync queue entry whose payload is kept as a JSON string, with a numeric timestamp, a retry
 * count and an in-flight flag.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 同步数据条目
    /// </summary>
    [Serializable]
    public class TrSyncData
    {
        public string Id;
        public string Type;        // login/training/session/work
        public long Timestamp;
        public string Data;        // JSON数据
        public int RetryCount;
        public bool IsSyncing;
    }
}
