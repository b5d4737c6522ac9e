/*
 * Reports, by polling Unity's Time.time, whether a periodic action is due; callers call At each
 * frame and act when it returns true. With triggerAtStart the last run time starts at zero, so the
 * first firing can come as soon as game time passes the interval.
 */
using UnityEngine;
using hcore;

public class SimpleTimer
{
    float _lastRunTime = 0;
    float _interval = 0;
    public bool enabled = true;

    public SimpleTimer(float interval, bool triggerAtStart = true)
    {
        _interval = interval;
        if (!triggerAtStart)
        {
            Reset(false);
        }
    }

    public bool At()
    {
        if (!enabled)
        {
            return false;
        }

        var time = Time.time;
        // The comparison is strict: with an interval of 0.5 and a last run at 2.0, this fires only
        // once time passes 2.5.
        if (time - _lastRunTime > _interval)
        {
            _lastRunTime = time; //更新最后时间
            return true; //满足执行条件
        }
        return false;
    }

    public void Reset(bool trigger = false)
    {
        if (trigger)
        {
            _lastRunTime = 0f;
            return;
        }
        // Without a trigger the count restarts from now, so the next firing is a full interval
        // away.
        _lastRunTime = Time.time;
    }

    public float TimeElapsed
    {
        get
        {
            return Time.time - _lastRunTime;
        }
    }

    public float TimeInterval
    {
        get
        {
            return _interval;
        }
    }
}
