/*
 * Binds a callback to a context string; notifyObserver forwards a notification to that callback,
 * and compareNotifyContext finds an observer by its context using string equality.
 */
using System;

public class Observer
{
    public Observer(Action<Notification> __notifyMethod, string __notifyContext)
    {
        _notifyMethod = __notifyMethod;
        notifyContext = __notifyContext;
    }

    public void notifyObserver(Notification __notification)
    {
        _notifyMethod(__notification);
    }

    public bool compareNotifyContext(string __notifyContext)
    {
        return notifyContext == __notifyContext;
    }

    private Action<Notification> _notifyMethod;
    public string notifyContext;
}
