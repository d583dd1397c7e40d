/*
 * Computes month and day boundaries, converts between DateTime and Unix-epoch seconds or
 * milliseconds, and builds date-range strings. Each epoch conversion places the Unix epoch on the
 * local clock and measures against it. The conversions therefore assume local wall-clock inputs
 * and return local results.
 */
using System;

namespace FentaZa.Common
{
    /// <summary>
    /// 日期时间辅助类
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// 获取月份的最小时间。比如返回某月的 2012-07-01 00:00:00
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime GetMinValueOfMonth(DateTime dt)
        {
            // The result's Kind is Unspecified whatever dt.Kind was, and the same holds for the
            // other boundary methods.
            return new DateTime(dt.Year, dt.Month, 1, 0, 0, 0, 0);
        }
        /// <summary>
        /// 获取月份的最大时间。比如返回某月的 2012-07-31 23:59:59:999
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime GetMaxValueOfMonth(DateTime dt)
        {
            // DaysInMonth accounts for leap years, so a February date in a leap year yields the
            // 29th at 23:59:59.999.
            int dayCount = DateTime.DaysInMonth(dt.Year, dt.Month);

            return new DateTime(dt.Year, dt.Month, dayCount, 23, 59, 59, 999);
        }

        /// <summary>
        /// 获取日期的最小时间。比如返回 2012-07-04 00:00:00
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime GetMinValueOfDay(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 0, 0, 0, 0);
        }

        /// <summary>
        /// 获取日期的最大时间。比如返回 2012-07-04 23:59:59:999
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static DateTime GetMaxValueOfDay(DateTime dt)
        {
            return new DateTime(dt.Year, dt.Month, dt.Day, 23, 59, 59, 999);
        }



        /// <summary>
        /// 转化为 JavaScript 的时间戳ticks
        /// 
        /// var d =new Date();  var ticks=d.getTime();
        /// </summary>
        /// <param name="dt"></param>
        /// <returns></returns>
        public static double ToTimeStampMilliseconds(DateTime dt)
        {
            // ToLocalTime treats this Unspecified value as UTC, so in a UTC+8 zone startTime is
            // 08:00 on the epoch day. The subtraction ignores Kind, so a UTC dt comes out off by
            // the local offset. In UTC+8, 08:00 local on the following day gives 86,400,000.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (dt - startTime).TotalMilliseconds;
        }



        //将datetime转化为unix时间戳
        public static double ToUnixTimeStamp(this DateTime dt)
        {
            // Uses the same epoch as ToTimeStampMilliseconds but returns seconds, and it can be
            // called as an extension on DateTime.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return (dt - startTime).TotalSeconds;
        }
        /// <summary>
        /// 获取从1970年开始的日期时间
        /// </summary>
        /// <param name="seconds"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromUnixTimeStamp(double seconds)
        {
            // This is the inverse of ToUnixTimeStamp: 0 gives the epoch on the local clock, and
            // 3600 gives one hour later.
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            return startTime.AddSeconds(seconds);
        }
        /// <summary>
        /// 获取从1970年开始的日期时间
        /// </summary>
        /// <param name="milliseconds"></param>
        /// <returns></returns>
        public static DateTime GetDateTimeFromMilliseconds(double milliseconds)
        {
            DateTime startTime = TimeZone.CurrentTimeZone.ToLocalTime(new System.DateTime(1970, 1, 1));
            // The result is local time.
            return startTime.AddMilliseconds(milliseconds);
        }

        /// <summary>
        /// 根据天数，生成可以提交到p4p api的参数
        /// </summary>
        /// <param name="days"></param>
        /// <returns></returns>
        public static string GetDtStr(int days)
        {
            string dt = "";
            // Ranges end yesterday and are inclusive. 7 spans the seven days before today and 30
            // the thirty before, while any other value, including 1 or 0, gives yesterday alone.
            // The result has the form start..end, with each part formatted as yyyy-MM-dd.
            if(days == 7)
            {
                dt = string.Format("{0}..{1}", DateTime.Now.AddDays(-7).ToString("yyyy-MM-dd"), DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            else if(days == 30)
            {
                dt = string.Format("{0}..{1}", DateTime.Now.AddDays(-30).ToString("yyyy-MM-dd"), DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            else
            {
                dt = string.Format("{0}..{1}", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"), DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            return dt;
        }
    }
}
