/*
 * Keeps one handler list per event class, keyed by the class's hash code, and calls the list that
 * matches a message's runtime type.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using FrameWork.Event;

public class EventDispatcher
{
    public void RegisterHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
        int type = typeof(T).GetHashCode();
        if (eventHandlers.ContainsKey(type))
            (eventHandlers[type] as EventHandler<T>).AddHandler(d);
        else
            eventHandlers.Add(type, new EventHandler<T>(d));
    }

    public void RemoveHandler<T>(EventDelegate<T> d) where T : ModuleEvent
    {
        int type = typeof(T).GetHashCode();
        // Removing for an event class that was never registered does nothing.
        if (eventHandlers.ContainsKey(type))
            (eventHandlers[type] as EventHandler<T>).RemoveHandler(d);
    }

    public void Dispatch(ModuleEvent msg)
    {
        IEventHandler eventHandler = null;
        // The lookup uses the exact runtime type, so handlers registered for a base event class do
        // not receive its subclasses.
        if (eventHandlers.TryGetValue(msg.GetType().GetHashCode(), out eventHandler))
            eventHandler.Dispatch(msg);
    }

    #region Private

    Dictionary<int, IEventHandler> eventHandlers = new Dictionary<int, IEventHandler>();

    #endregion

}
