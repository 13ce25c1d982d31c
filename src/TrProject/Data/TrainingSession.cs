/*
 * A plain serializable record of one training session: start time, project, type, scene and
 * duration.
 */
using System;

namespace TrProject.Data
{
    /// <summary>
    /// 训练会话数据类
    /// </summary>
    [Serializable]
    public class TrainingSession
    {
        public DateTime StartTime;
        public string ProjectName;
        public string TrainingType;
        public string SceneName;
        public int Duration;
    }
}
