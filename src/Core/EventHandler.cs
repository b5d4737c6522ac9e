/*
 * Collects handlers into one multicast delegate, either per event type (EventHandler<T>) or per
 * event id (ModuleEventHandler), and Dispatch runs them in the order they were added. A delegate
 * added twice runs twice, and removing it drops one copy. Once every handler is removed the
 * delegate is null, which Dispatch skips.
 */
using FrameWork.Event;

public interface IEventHandler
{
	void Dispatch(ModuleEvent e);
}

/// <summary>
/// The handlers of one event type.
/// </summary>
public class EventHandler<T> : IEventHandler where T : ModuleEvent
{
	private EventDelegate<T> _handlers;

	public EventHandler(EventDelegate<T> d)
	{
		_handlers = d;
	}

	public void AddHandler(EventDelegate<T> d)
	{
		_handlers += d;
	}

	public void RemoveHandler(EventDelegate<T> d)
	{
		_handlers -= d;
	}

	public void Dispatch(ModuleEvent e)
	{
		if (_handlers != null)
		{
			// The cast throws InvalidCastException when e is not a T.
			_handlers((T)e);
		}
	}
}

namespace FrameWork.Event
{
	public delegate void EventDelegate<T>(T e) where T : ModuleEvent;

	public delegate void ModuleEventDelegate(ModuleEvent e);

	/// <summary>
	/// The handlers registered under one event id.
	/// </summary>
	public class ModuleEventHandler
	{
		private ModuleEventDelegate _handlers;

		public ModuleEventHandler(ModuleEventDelegate d)
		{
			_handlers = d;
		}

		public void AddHandler(ModuleEventDelegate d)
		{
			_handlers += d;
		}

		public void RemoveHandler(ModuleEventDelegate d)
		{
			_handlers -= d;
		}

		public void Dispatch(ModuleEvent e)
		{
			if (_handlers != null)
			{
				_handlers(e);
			}
		}
	}
}
