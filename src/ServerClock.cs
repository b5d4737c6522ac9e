/*
 * Estimates server time in milliseconds by storing a server timestamp together with the
 * TimeUtility.currentTimeMillis reading taken at the same moment, then adding the local time
 * elapsed since then. deltaTime changes only in Update, so CurSerTime and the properties built on
 * it advance only when Update is called.
 */
using System;
using hcore;

public class ServerClock
{
    private long _serverBaseTime;
    private long _LocalBaseTime;
    private long deltaTime;

    private static ServerClock instance;

    public static ServerClock Instance { get { return instance; } }

    public ServerClock()
    {
        // The most recently constructed clock becomes Instance.
        instance = this;

        // Milliseconds since 1970; DateTime ticks count from the year 1.
        DateTime d = DateTime.Now;
        d = d.ToUniversalTime();
        SetServerTime((d.Ticks - DateTime.UnixEpoch.Ticks) / TimeSpan.TicksPerMillisecond);
    }

    public void SetServerTime(long _time)
    {
        _LocalBaseTime = TimeUtility.currentTimeMillis;

        _serverBaseTime = _time;

        Update();
    }

    public long CurSerTime
    {
        get
        {
            return _serverBaseTime + deltaTime;
        }
    }

    public int CurSerTimeSecond
    {
        get
        {
            return (int)(CurSerTime / 1000);
        }
    }

    public DateTime ServerTime
    {
        get
        {
            return TimeUtils.GetDateTime(CurSerTime);
        }
    }

    public void Update()
    {
        // Example: a base set at local reading 500 and an Update at 2500 give deltaTime 2000, so
        // CurSerTime equals the server base plus 2000.
        deltaTime = TimeUtility.currentTimeMillis - _LocalBaseTime;
    }

    public bool IsToday(DateTime day)
    {
        var now = ServerTime;
        return day.Day == now.Day && day.Month == now.Month && day.Year == now.Year;
    }

    public bool IsToday(long time)
    {
        DateTime day = TimeUtils.GetDateTime(time);
        return IsToday(day);
    }

    public float DeltaTime()
    {
        return deltaTime;
    }
}
