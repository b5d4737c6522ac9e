using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Per-frame update callbacks and one-shot timers; timers advance on the fixed timestep.
/// </summary>
public class TimerManager : Singleton<TimerManager>
{
	private class TimerInfo
	{
		public Action<object> callback;
		public object param;
		public float time;
	}

	private List<Action> _updates = new List<Action>();
	private List<TimerInfo> _timers = new List<TimerInfo>();

	public void AddUpdate(Action update)
	{
		_updates.Add(update);
	}

	public void RemoveUpdate(Action update)
	{
		_updates.Remove(update);
	}

	public void AddTimer(Action<object> callback, object param, float seconds)
	{
		_timers.Add(new TimerInfo { callback = callback, param = param, time = Time.time + seconds });
	}

	/// <summary>
	/// Runs on a copy, so a callback may remove itself or others; a removed one is skipped.
	/// </summary>
	public void Update()
	{
		foreach (Action update in _updates.ToArray())
		{
			if (_updates.Contains(update))
			{
				update();
			}
		}
	}

	public void FixedUpdate()
	{
		foreach (TimerInfo timer in _timers.ToArray())
		{
			if (Time.time >= timer.time)
			{
				_timers.Remove(timer);
				timer.callback(timer.param);
			}
		}
	}

	/// <summary>
	/// Nothing registers late callbacks yet; MainLogic calls it every frame.
	/// </summary>
	public void LateUpdate()
	{
	}
}
