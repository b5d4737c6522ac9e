/*
 * Converts between counts from the Unix epoch and local DateTime values, and formats them for
 * display with Chinese labels. The long overload of GetDateTime takes milliseconds and the int
 * overload takes seconds, so the argument's type decides the unit. The relative descriptions
 * compare against ServerClock's server time, not the device clock.
 */
using System;
using UnityEngine;
using hcore;

public static class TimeUtils
{

    /// <summary>
    /// This value has Kind Unspecified, which ToLocalTime treats as UTC. GetTotalSecond and
    /// GetTotalMillisecond subtract it directly, with no time zone conversion.
    /// </summary>
    private static DateTime daStartTime = new DateTime(1970, 1, 1);

    public static int ONEHOURMILSEC = 3600 * 1000;
    public static int ONEMINUTEMILSEC = 60 * 1000;
    public static int ONEDAYMILSEC = 86400 * 1000;

    public static DateTime GetDateTime(long milliseconds)
    {
        // For example, 86400000 ms gives one day after the epoch, shifted into the device's local
        // zone.
        return daStartTime.AddMilliseconds(milliseconds).ToLocalTime();
    }

    public static DateTime GetDateTime(int seconds)
    {
        return daStartTime.AddSeconds(seconds).ToLocalTime();
    }

    /// <summary>
    /// 获取时间的int类型
    /// 通过时间获取int类型
    /// 格式 yyyymmdd
    /// </summary>

    public static int GetDate(DateTime time)
    {
        // Month and day each take two decimal digits; for example, month 3 and day 5 add 305.
        return time.Year * 10000 + time.Month * 100 + time.Day;
    }

    /// <summary>
    /// 从一个时间点获取int秒
    /// </summary>
    public static int GetTotalSecond(DateTime time)
    {
        // The int cast drops fractions and limits results to about 68 years on either side of the
        // epoch.
        return (int)(time - daStartTime).TotalSeconds;
    }

    public static long GetTotalMillisecond(DateTime time)
    {
        return (long)(time - daStartTime).TotalMilliseconds;
    }

    /// <summary>
    /// 获取小时的描述，上午，下午等
    /// </summary>
    public static string GetHourDesc(int hour)
    {
        // Hours 0-10 map to morning, 11-12 to noon, 13-17 to afternoon, and all others to evening.
        if (hour < 11)
        {
            return "上午";
        }
        else if (hour >= 11 && hour <13)
        {
            return "中午";
        }
        else if (hour >= 13 && hour < 18)
        {
            return "下午";
        }
        return "晚上";
    }

    /// <summary>
    /// Picks the first field that differs. A different year gives the full date and a different
    /// month gives month and day. One or two days earlier gives the yesterday or day-before label,
    /// any other day gives month and day, and the same day gives the time only. Minutes are not
    /// zero-padded, so 9:05 prints as 9:5.
    /// </summary>
    public static string GetTimeDesc(long time)
    {
        DateTime nowTime = ServerClock.Instance.ServerTime;
        DateTime reqTime = GetDateTime(time);
        if (nowTime.Year != reqTime.Year)
        {
            return reqTime.Year + "年" + reqTime.Month + "月" + reqTime.Day + "日 " + GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
        }
        if (nowTime.Month != reqTime.Month)
        {
            return reqTime.Month + "月" + reqTime.Day + "日 " + GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
        }
        if (nowTime.Day != reqTime.Day)
        {
            // Days are compared only within the same month, so the last day of the previous month
            // falls under the month branch, not yesterday.
            if (reqTime.Day == nowTime.Day - 1)
            {
                return "昨天 " + GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
            }
            else if (reqTime.Day == nowTime.Day - 2)
            {
                return "前天 " + GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
            }
            return reqTime.Month + "月" + reqTime.Day + "日 " + GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
        }
        return GetHourDesc(reqTime.Hour) + reqTime.Hour + ":" + reqTime.Minute;
    }

    public static string GetTimeDesc1(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Year + "/" + reqTime.Month + "/" + reqTime.Day;
    }

    public static string GetTimeDesc2(long time)
    {
        DateTime nowTime = ServerClock.Instance.ServerTime;
        DateTime reqTime = GetDateTime(time);
        if (nowTime.Year != reqTime.Year)
        {
            return reqTime.Year + "/" + reqTime.Month + "/" + reqTime.Day;
        }
        if (nowTime.Month != reqTime.Month)
        {
            return reqTime.Month + "/" + reqTime.Day;
        }
        if (nowTime.Day != reqTime.Day)
        {
            if (reqTime.Day == nowTime.Day - 1)
            {
                return "昨天";
            }
            else if (reqTime.Day == nowTime.Day - 2)
            {
                return "前天";
            }
            return reqTime.Month + "/" + reqTime.Day;
        }
        // Only the minutes are padded, so this prints 9:05.
        return reqTime.Hour + ":" + reqTime.Minute.ToString().PadLeft(2, '0');
    }

    public static string GetTimeDesc3(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Hour.ToString().PadLeft(2, '0') + ":" + reqTime.Minute.ToString().PadLeft(2, '0');
    }

    public static string GetDateStr(long time)
    {
        DateTime reqTime = GetDateTime(time);
        // Year is an int and the padded month is a string, so + concatenates them: year 2024 with
        // month 3 gives "202403".
        return reqTime.Year + reqTime.Month.ToString().PadLeft(2, '0');
    }

    public static string GetDateStr2(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Year + "." + reqTime.Month + "." + reqTime.Day;
    }

    public static string GetDateStr3(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Year + "-" + reqTime.Month + "-" + reqTime.Day;
    }

    public static string GetDateStr4(long time)
    {
        DateTime reqTime = GetDateTime(time);
        // Gives year, month and day as an eight-digit string, for example "20240305".
        return reqTime.Year + reqTime.Month.ToString().PadLeft(2, '0') + reqTime.Day.ToString().PadLeft(2, '0');
    }

    public static string GetDateStr5(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Month.ToString() + "." + reqTime.Day.ToString();
    }

    public static string GetDateStr6(long time)
    {
        DateTime reqTime = GetDateTime(time);
        return reqTime.Month.ToString() + "-" + reqTime.Day.ToString() + " " + reqTime.Hour.ToString().PadLeft(2, '0') + ":" + reqTime.Minute.ToString().PadLeft(2, '0');
    }

    public static string GetMinuteStr(int second)
    {
        // For example, 125 gives "02:05"; minutes above 99 just take more digits.
        return (second / 60).ToString().PadLeft(2, '0') + ":" + (second % 60).ToString().PadLeft(2, '0');
    }

    public static bool IsSameDay(long time1, long time2)
    {
        DateTime reqTime1 = GetDateTime(time1);
        DateTime reqTime2 = GetDateTime(time2);
        // This compares local calendar days, so two times a minute apart can still fall on
        // different days.
        return reqTime1.Year == reqTime2.Year && reqTime1.DayOfYear == reqTime2.DayOfYear;
    }

    public static bool IsToday(long time1)
    {
        DateTime reqTime = GetDateTime(time1);
        DateTime nowTime = ServerClock.Instance.ServerTime;
        return reqTime.Year == nowTime.Year && reqTime.DayOfYear == nowTime.DayOfYear;
    }
}
