/*
 * Mirrors the user object from the login response for JsonUtility. PascalCase aliases give
 * read-only access to the raw snake_case fields, while Experience and Level can also be set. The
 * two time strings are parsed on demand with the invariant culture.
 */
using System;
using System.Globalization;

namespace TrProject.Data
{
    /// <summary>
    /// 用户数据（登录响应 data 字段，字段名与服务器 JSON 一致）
    /// </summary>
    [Serializable]
    public class UserData
    {
        public int id;
        public string username;
        public string phone;
        public string expire_time;     // yyyy-MM-dd HH:mm:ss，北京时间
        public string created_at;      // yyyy-MM-dd HH:mm:ss，北京时间
        public int daily_training_minutes;
        public string card_type;
        public int experience;
        public int level;
        public PanelSetting[] panel_settings;

        // 属性别名
        public string Username => username;
        public string Phone => phone;
        public string ExpireTimeStr => expire_time;
        public int DailyTrainingMinutes => daily_training_minutes;
        public string CardType => card_type;

        public int Experience
        {
            get { return experience; }
            set { experience = value; }
        }

        public int Level
        {
            get { return level; }
            set { level = value; }
        }

        /// <summary>
        /// 到期时间；未设置或无法解析时为 DateTime.MinValue（视为已过期）
        /// </summary>
        public DateTime GetExpireTime()
        {
            return ParseTime(expire_time);
        }

        /// <summary>
        /// 注册时间；未设置时为 DateTime.MinValue
        /// </summary>
        public DateTime GetCreatedTime()
        {
            return ParseTime(created_at);
        }

        private static DateTime ParseTime(string value)
        {
            // TryParse fails on null, empty or malformed text, and MinValue is returned instead.
            // No time zone is applied, so the result keeps the stored wall-clock time with an
            // unspecified Kind.
            return DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime time) ? time : DateTime.MinValue;
        }
    }
}
