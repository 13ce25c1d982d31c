/*
 * A queued item awaiting upload, carrying an id, a type, a payload and its retry state.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 待同步数据类
    /// </summary>
    [Serializable]
    public class PendingSync
    {
        public string Id;
        public string Type;
        public object Data;
        public DateTime Time;
        public long Timestamp;
        public int RetryCount;
        public bool IsSyncing;
        
        /// <summary>
        /// Stamps the creation time both as local time and as Unix milliseconds, and assigns a
        /// fresh GUID as the id.
        /// </summary>
        public PendingSync()
        {
            Time = DateTime.Now;
            Timestamp = new DateTimeOffset(Time).ToUnixTimeMilliseconds();
            Id = System.Guid.NewGuid().ToString();
        }
    }
}
