/*
 * Converts between DateTime values and Unix-style timestamps counted from 1970-01-01, finds day
 * bounds and the local time zone offset, and formats second counts as countdown text. Every method
 * is static, and the UTC-based ones all share UTC_BASE as their epoch. The local-clock
 * GetTimeStamp overloads feed IsToday, while GetUTCTimestamp and FromUTCTimestamp form a UTC round
 * trip. Format reads a localized day label through LangConfig.Current.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace QuabeRex.Utils
{
  public class TimeUtil
  {
    /// <summary>
    /// Widens the int to long and uses the same rules as Format.
    /// </summary>
    public static string FormatTime(int time)
    {
      return Format(time);
    }

    [Obsolete("此函数已过时，请使用带有 TimeUnit 参数的重载函数,此函数返回的时间戳加上了本地时区的时间差，是一个无意义的值，禁止再用！请使用GetUTCTimestamp")]
    public static long GetTimeStamp(bool second = true)
    {
      // The subtraction uses the local clock, so the result includes the local UTC offset.
      TimeSpan ts = DateTime.Now - DateTime.Parse("1970-1-1");
      if (second)
      {
        // Convert.ToInt64 rounds to the nearest whole unit instead of truncating.
        return Convert.ToInt64(ts.TotalSeconds);
      }
      else
      {
        return Convert.ToInt64(ts.TotalMilliseconds);
      }
    }

    [Obsolete("此函数返回的时间戳加上了本地时区的时间差，是一个无意义的值，禁止再用！请使用GetUTCTimestamp")]
    public static long GetTimeStamp(TimeUnit timeUnit)
    {
      TimeSpan ts = DateTime.Now - DateTime.Parse("1970-1-1");
      if (timeUnit == TimeUnit.Milliseconds)
      {
        return Convert.ToInt64(ts.TotalMilliseconds);
      }
      else if (timeUnit == TimeUnit.Seconds)
      {
        return Convert.ToInt64(ts.TotalSeconds);
      }
      else
      {
        // Any TimeUnit value other than the two members falls back to milliseconds.
        return Convert.ToInt64(ts.TotalMilliseconds);
      }
    }

    [Obsolete("此函数已过时，请使用带有 TimeUnit 参数的重载函数")]
    public static long GetUTCTimestamp(bool second = false)
    {
      if (second)
      {
        // The second count comes from UtcNow minus the Kind=Utc epoch, so the local time zone has
        // no effect.
        return Convert.ToInt64(DateTime.UtcNow.Subtract(UTC_BASE).TotalSeconds);
      }
      else
      {
        return Convert.ToInt64(DateTime.UtcNow.Subtract(UTC_BASE).TotalMilliseconds);
      }
    }

    public static long GetUTCTimestamp(TimeUnit timeUnit)
    {
      if (timeUnit == TimeUnit.Milliseconds)
      {
        return Convert.ToInt64(DateTime.UtcNow.Subtract(UTC_BASE).TotalMilliseconds);
      }
      else if (timeUnit == TimeUnit.Seconds)
      {
        return Convert.ToInt64(DateTime.UtcNow.Subtract(UTC_BASE).TotalSeconds);
      }
      else
      {
        // Any value outside the two enum members falls back to milliseconds.
        return Convert.ToInt64(DateTime.UtcNow.Subtract(UTC_BASE).TotalMilliseconds);
      }
    }
    /// <summary>
    /// 得到当前UTCTimestamp，单位 s
    /// </summary>
    public static double GetUTCTimestamp()
    {
      return DateTime.UtcNow.Subtract(UTC_BASE).TotalSeconds;
    }

    public static double GetUTCTimestamp(DateTime dt)
    {
      // A value of Kind Utc is left as it is, while Local or Unspecified values are treated as
      // local time and shifted.
      dt = dt.ToUniversalTime();
      return dt.Subtract(UTC_BASE).TotalSeconds;
    }

    public static DateTime FromUTCTimestamp(double timestamp)
    {
      TimeSpan ts = TimeSpan.FromSeconds(timestamp);
      // The result has Kind Utc because UTC_BASE does.
      return UTC_BASE.Add(ts);
    }

    /// <summary>
    /// 获取传入的时间是以1970-01-01为起始点的秒数或者毫秒数
    /// </summary>
    /// <returns>The timestamp UTC.</returns>
    /// <param name="dateTime">DateTime.</param>
    public static long DateTimeUTC2Timestamp(DateTime dateTime, TimeUnit timeUnit = TimeUnit.Seconds)
    {
      DateTime baseTime = new DateTime(1970, 1, 1);
      long stamp = 0;
      if (timeUnit == TimeUnit.Milliseconds)
      {
        // The cast truncates toward zero, unlike the Convert.ToInt64 rounding used in
        // GetUTCTimestamp.
        stamp = (long)(dateTime - baseTime).TotalMilliseconds;
      }
      else
      {
        stamp = (long)(dateTime - baseTime).TotalSeconds;
      }
      return stamp;
    }

    /// <summary>
    /// 获取传入的时间是以1970-01-01为起始点的秒数或者毫秒数
    /// </summary>
    /// <returns>The timestamp UTC.</returns>
    /// <param name="dateTime">DateTime.</param>
    public static long DateTimeLocal2Timestamp(DateTime dateTime, TimeUnit timeUnit = TimeUnit.Seconds)
    {
      // Moving the epoch to local time lets a local dateTime be measured against the same instant.
      DateTime baseTime = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
      long stamp = 0;
      if (timeUnit == TimeUnit.Milliseconds)
      {
        stamp = (long)(dateTime - baseTime).TotalMilliseconds;
      }
      else
      {
        stamp = (long)(dateTime - baseTime).TotalSeconds;
      }
      return stamp;
    }

    /// <summary>
    /// 根据传入的以1970-01-01为起始点的秒数转换为对应的UTC时间
    /// </summary>
    /// <returns>The DateTime UTC.</returns>
    /// <param name="timestamp">时间戳，单位：秒</param>
    public static DateTime Timestamp2DateTimeUTC(long timestamp)
    {
      // The returned DateTime has Kind Unspecified, not Utc.
      return new DateTime(1970, 1, 1).AddSeconds(timestamp);
    }

    /// <summary>
    /// 根据传入的以1970-01-01为起始点的秒数转换为对应的LocalTime时间
    /// </summary>
    /// <returns>The timestamp LocalTime.</returns>
    /// <param name="timestamp">时间戳，单位：秒</param>
    public static DateTime Timestamp2DateTimeLocal(long timestamp)
    {
      return TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1)).AddSeconds(timestamp);
    }

    /// <summary>
    /// 获取传入时间的为当天的开始时间
    /// </summary>
    /// <returns>The day start.</returns>
    /// <param name="dataTime">Data time.</param>
    public static DateTime GetDayStart(DateTime dataTime)
    {
      // Keeps the input's Kind so the result stays in the same clock.
      return new DateTime(dataTime.Year, dataTime.Month, dataTime.Day, 0, 0, 0, dataTime.Kind);
    }

    /// <summary>
    /// 获取传入时间的为当天的结束时间
    /// </summary>
    /// <returns>The day end.</returns>
    /// <param name="dataTime">Data time.</param>
    public static DateTime GetDayEnd(DateTime dataTime)
    {
      // Milliseconds are zero, so the result is just under one second before midnight.
      return new DateTime(dataTime.Year, dataTime.Month, dataTime.Day, 23, 59, 59, dataTime.Kind);
    }

    public static bool IsDayEnd(DateTime dataTime)
    {
      // Ignores milliseconds, so any instant inside the last second of a day matches.
      return dataTime.Hour == 23 && dataTime.Minute == 59 && dataTime.Second == 59;
    }

    public static int GetLocalTimeZone()
    {
      // Only the whole-hour part is kept; an offset of +05:30 gives 5.
      int offset = TimeZone.CurrentTimeZone.GetUtcOffset(DateTime.Now).Hours;
      return offset;
    }

    public static int GetLocalTimeZoneSeconds()
    {
      return GetLocalTimeZone() * 3600;
    }

    [Obsolete("此函数传入的参数seconds为时间戳加上了本地时区的时间差，是一个无意义的值，尽量避免再用！")]
    public static bool IsToday(long seconds)
    {
      long nowSeconds = GetTimeStamp(TimeUnit.Seconds);
      // 得到当前所在的天数
      long nowDay = nowSeconds / 3600 / 24;
      // 得到是第几天
      long otherDay = (seconds) / 3600 / 24;

      // 说明是之前的某天
      if (nowDay > otherDay)
      {
        // A day index equal to today or later returns true.
        return false;
      }

      // 说明是今日
      return true;
    }

    public static string Format(long time)
    {
      // With 90061 seconds this is 1 day 1:01:01, so hour becomes 25 and the output is "25:01:01".
      TimeSpan ts = new TimeSpan(0, 0, (int)time);
      int hour = ts.Hours + ts.Days * 24;
      if (ts.Days >= 2)
      {
        // From 172800 seconds (two days) on, the result is a day count followed by the localized
        // label.
        return ts.Days + " " + LangConfig.Current.GetLangByKey("time.Day.desc", null);
      }
      else
      {
        return string.Format("{0:00}:{1:00}:{2:00}", hour, ts.Minutes, ts.Seconds);
      }
    }

    public static string FormatWithoutHour(int time)
    {
      TimeSpan ts = new TimeSpan(0, 0, time);
      // With 3725 seconds the minute total is 62 and the output is "62:05".
      int hour = ts.Minutes + ts.Hours * 60 + ts.Days * 24 * 60;
      return string.Format("{0:00}:{1:00}", hour, ts.Seconds);
    }

    /// <summary>
    /// Shared epoch for every UTC conversion.
    /// </summary>
    public static DateTime UTC_BASE = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

    public enum TimeUnit
    {
      Seconds = 0,
      Milliseconds,
    }
  }
}
