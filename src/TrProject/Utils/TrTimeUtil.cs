/*
 * Produces UTC+8 clock values by shifting UTC DateTime readings by a fixed eight hours, and gives
 * Unix millisecond timestamps taken from the UTC clock. GetBeijingDate builds on GetBeijingTime.
 * Each method that wraps its work in a try logs through TrErrorHandler and returns a substitute
 * value instead of throwing.
 */
using System;
using UnityEngine;

namespace TrProject.Utils
{
    /// <summary>
    /// 时间工具类
    /// 提供统一的北京时间获取功能，确保游戏内时间显示的一致性
    /// </summary>
    public static class TrTimeUtil
    {
        /// <summary>
        /// 北京时间偏移量（小时）
        /// </summary>
        private const int BEIJING_HOUR_OFFSET = 8;

        /// <summary>
        /// 获取当前北京时间
        /// 使用UTC时间加8小时偏移，确保全球玩家看到的都是北京时间
        /// </summary>
        /// <returns>北京时间的DateTime对象</returns>
        public static DateTime GetBeijingTime()
        {
            try
            {
                DateTime utcTime = DateTime.UtcNow;
                // AddHours keeps the Kind as Utc, so the result is still labelled UTC even though
                // its clock reading is UTC+8. For example, 20:00 UTC becomes 04:00 on the next
                // day.
                return utcTime.AddHours(BEIJING_HOUR_OFFSET);
            }
            catch (Exception ex)
            {
                TrErrorHandler.LogError("TrTimeUtil", $"UTC时间获取失败: {ex.Message}，使用本地时间");
                // The fallback is the device's local time, which matches UTC+8 only when the
                // device is set to that zone.
                return DateTime.Now;  // 降级方案
            }
        }
        
        /// <summary>
        /// 获取当前北京日期（不包含时间部分）
        /// </summary>
        /// <returns>北京日期的DateTime对象</returns>
        public static DateTime GetBeijingDate()
        {
            // Date cuts the value to midnight, so the calendar day follows the shifted time: 17:00
            // UTC already counts as the next day.
            return GetBeijingTime().Date;
        }
        
        /// <summary>
        /// 将任意UTC时间转换为北京时间
        /// </summary>
        /// <param name="utcTime">UTC时间</param>
        /// <returns>对应的北京时间</returns>
        public static DateTime ToBeijingTime(DateTime utcTime)
        {
            try
            {
                // The input's Kind is not checked, so any argument is shifted by eight hours. A
                // value near DateTime.MaxValue makes AddHours throw, which is caught below.
                return utcTime.AddHours(BEIJING_HOUR_OFFSET);
            }
            catch (Exception ex)
            {
                TrErrorHandler.LogError("TrTimeUtil", $"时间转换失败: {ex.Message}，返回原始时间");
                return utcTime;
            }
        }
        
        /// <summary>
        /// 获取当前时间戳（用于记录时间推算的基础）
        /// 使用UTC时间确保跨时区玩家的数据一致性
        /// </summary>
        /// <returns>当前时间戳（毫秒）</returns>
        public static long GetTimestamp()
        {
            try
            {
                DateTimeOffset utcNow = DateTimeOffset.UtcNow;
                // Counts whole milliseconds since the Unix epoch.
                return utcNow.ToUnixTimeMilliseconds();
            }
            catch (Exception ex)
            {
                // The fallback subtracts the epoch's ticks and divides by 10000, because one tick
                // is 100 ns, which gives the same millisecond count as the main path.
                TrErrorHandler.LogError("TrTimeUtil", $"时间戳获取失败: {ex.Message}，使用备用计算");
                // 备用方案：手动计算时间戳
                return (DateTime.UtcNow.Ticks - new DateTime(1970, 1, 1).Ticks) / 10000;
            }
        }
    }
}
